/*
 * While playing, swings a GKObject's z rotation to finishAngle and back to startAngle, taking
 * moveTime each way. The swing repeats every two moveTime periods until the event stops.
 */
using UnityEngine;
using System.Collections;

public class EventRotateHand: EventBase
{
	public float startAngle;
	public float finishAngle;
	public float moveTime;
	public GKObject gk;
	bool rotate = false;
	protected override void OnPlay ()
	{
		rotate = true;
		StartCoroutine ("Run");
	}
	protected override void OnStop ()
	{
		rotate = false;
		StopCoroutine ("Run");
	}
	IEnumerator Run()
	{
		while(rotate)
		{
			Tween.RotateTo(gk, "z", finishAngle, "time", moveTime, "oncomplete", new TweenCallback(delegate() {
				// The flag is checked again so that a stop during the outward swing skips the
				// return.
				if(rotate)
				Tween.RotateTo (gk, "z", startAngle, "time", moveTime);
			}));
			yield return new WaitForSeconds(moveTime*2);
		}
	}
}
