// Stand-in for GameKit's GKResolutionAdapter: tells which screen class the device has, from Screen's size.
using UnityEngine;

public class GKResolutionAdapter : MonoBehaviour
{
	public enum Resolution { iphone, ipad }

	// A 4:3 screen is the iPad layout; every other shape uses the phone layout.
	public static Resolution resolution
	{
		get { return Mathf.Abs((float)Screen.width / Screen.height - 4f / 3f) < 0.05f ? Resolution.ipad : Resolution.iphone; }
	}
}
