/*
 * Holds a GameMedal reference; playing adds nothing to base behaviour.
 */
using UnityEngine;

public class EventGame : EventBase {

	public GameMedal gm;

	protected override void OnPlay()
	{
	}
}
