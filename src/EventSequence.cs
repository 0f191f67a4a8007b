/*
 * With auto on, plays the events in sequence one after another, waiting each event's time in
 * seconds before the next, and repeats while loop is set. Complete follows the last pass. With
 * auto off, OnBeforePlay instead starts just the next event and returns false, wrapping to the
 * start when loop is set. With runOnce set, OnBeforePlay returns false after the first play since
 * enable.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EventSequence : EventBase 
{
	public EventBase[] sequence;
	public bool loop = false;
	public bool auto = true;
	public bool runOnce = false;
	int currentEvent = 0;
	bool toBeStarted = false;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		Reset ();
	}
	
	public void Reset(){
		currentEvent = 0;
		toBeStarted = false;
	}
	
	protected override bool OnBeforePlay ()
	{
		if (runOnce)
		{
			if (toBeStarted)
				return false;
			toBeStarted = true;
		}
		
		if(auto)
			return true;
		
		if(currentEvent < sequence.Length)
		{
			sequence[currentEvent].Play();
			currentEvent ++;
		}
		if(loop && currentEvent >= sequence.Length)
			currentEvent = 0;
		return false;
	}
	
	protected override void OnPlay ()
	{
		time = -1;
		if(gameObject.activeInHierarchy)
			StartCoroutine ("Run");
	}
	
	protected override void OnStop ()
	{
		StopCoroutine ("Run");
		foreach(EventBase evt in sequence)
			evt.Stop (false);
	}
	
	IEnumerator Run()
	{
		do
		{
			foreach(EventBase evt in sequence)
			{
				// Checked before each event so a stop ends the run between events.
				if(!isPlaying)
					yield break;

				evt.sender = this;

				evt.Play();

				yield return new WaitForSeconds(evt.time);
			}
		}while(loop);
		
		Complete ();
	}
}
