/*
 * Moves a BookObject to position and also records it as its initialPosition.
 */
using UnityEngine;

public class EventReplace: EventBase 
{
	public Vector3 position;
	public BookObject bOb;
	protected override void OnPlay ()
	{
		bOb.transform.localPosition = position;
		bOb.initialPosition = position;
	}
}
