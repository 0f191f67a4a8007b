/*
 * Tweens the BookObject's y rotation to its localRotation.y plus angleY over 0.3 seconds.
 */
using UnityEngine;

public class EventRotateObject: EventBase 
{
	public float angleY;
	public BookObject bo;
	protected override void OnPlay ()
	{
		Tween.RotateTo(bo.gameObject, "y", bo.gameObject.transform.localRotation.y + angleY, "time", 0.3f);
	}
	protected override void OnStop ()
	{
	}
}
