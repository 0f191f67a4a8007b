// Stand-in for the Amazon Fire phone head-tracking receiver: this device has no head tracking.
using UnityEngine;

public class HeadTrackingEvent
{
	public bool isTracking;
	public float x;
	public float y;
	public float z;
}

public class HeadTrackingReceiver : MonoBehaviour
{
	public static bool isAvailable
	{
		get { return false; }
	}

	public static HeadTrackingEvent lastEvent
	{
		get { return null; }
	}
}
