/*
 * Steps BookObjects through their states, one object at a time. Each step increments the current
 * object's currentState, moves on to the next object once that state reaches the last index, and
 * plays the next non-null entry of events. With auto off, every play does one step inside
 * OnBeforePlay. That step is accepted only from the current object's senderEvents entry when one
 * exists, and it plays the object's audio, setting time to the clip length. With auto on, a
 * coroutine steps every animationDelay seconds and then stops. Loop restarts the objects and
 * events from the first.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EventStateRotate : EventBase 
{
	public EventBase[] senderEvents;
	public BookObject[] objects;
	public EventBase[] events;
	public float animationDelay;
	public bool auto = false;
	public bool loop = false;
	int currentObject = 0;
	int currentEvent = 0;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		Reset ();
	}
	
	public void Reset(){
		currentObject = 0;
		currentEvent = 0;
	}
	
	protected override bool OnBeforePlay ()
	{
		if(auto)
			return true;
		
		if(currentObject < objects.Length)
		{
            if(senderEvents.Length > 0)
            if(senderEvents.Length > currentObject && senderEvents[currentObject] != sender)
                return false;

			BookObject bo = objects[currentObject];

			// Example: an object with 3 states at state 0 goes to 1, then to 2, which is the last
			// index, so the following step moves to the next object.
			bo.currentState ++;
			if(bo.currentState >= bo.states.Count-1)
			{
				currentObject++;
				if(currentObject >= objects.Length && loop)
				{
					currentObject = 0;
					currentEvent = 0;
				}
			}

			if(currentEvent < events.Length)
			{
                if(events[currentEvent] != null)
				    events[currentEvent].Play();
				currentEvent ++;
			}

            if(bo.audio)
            {
                bo.audio.Play();
                time = bo.audio.clip.length;
            }

		}
		return false;
	}
	
	protected override void OnPlay ()
	{
		time = -1;
		StartCoroutine ("Run");
	}
	
	protected override void OnStop ()
	{
		StopCoroutine ("Run");
	}
	
	IEnumerator Run()
	{
		do
		{
			while(currentObject < objects.Length)
			{
				if(!isPlaying)
					yield break;
				BookObject bo = objects[currentObject];

				bo.currentState ++;
				if(bo.currentState >= bo.states.Count-1)
				{
					currentObject++;
					if(currentObject >= objects.Length && loop)
					{
						currentObject = 0;
						currentEvent = 0;
					}
				}

				if(currentEvent < events.Length)
				{
                    if(events[currentEvent] != null)
				        events[currentEvent].Play();
					currentEvent ++;
				}
				
				yield return new WaitForSeconds(animationDelay);
			}
		}while(loop);
		
		Stop (false);
	}
}
