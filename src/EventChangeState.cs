/*
 * Moves a BookObject's currentState one step per delay inside a coroutine, from startState up to
 * the target or back down when it is already past it. When not animated, it jumps to the target
 * after one delay instead, and then completes. time is saved and set to -1 during the run so the
 * base class schedules no timed Complete; Complete restores it.
 */
using UnityEngine;
using System.Collections;

public class EventChangeState : EventBase {
	

	public BookObject bo;
	public bool toogle;
	public int startState;
	public int moveToState;
	public float stateDelay; // delay between states
	
	private int toState;
	private float delay; // delay between states
	private float oldTime;
	
	public bool animated = true;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Every enable resets the object to state 0.
		bo.currentState = 0;
	}
	protected override void OnPlay()
	{
		// A target outside the state list falls back to state 0.
		toState = moveToState < 0 || moveToState >= bo.states.Count ? 0 : moveToState;
		
		// Without stateDelay, half a second is spread over all states: 5 states give 0.1 s per
		// step.
		delay = stateDelay!=0 ? stateDelay : 0.5f/bo.states.Count;

		oldTime = time;

		if (time <= 0)
			time = -1;

		StartCoroutine("Run");
	}

	protected override void OnStop()
	{
		StopCoroutine("Run");
	}

	private IEnumerator Run()
	{
		if (bo == null)
			yield break;

		if (!gameObject.activeInHierarchy)
			yield break;

		if (animated)
		{
			if (startState < 0)
				startState = 0;
			
			// With toogle the test is strict, so an object already at the target runs backwards
			// instead.
			if ((toogle && bo.currentState < toState) || (!toogle && bo.currentState <= toState))
			{
				// left - right
				if (bo.currentState != startState)
					bo.currentState = startState;
				
				while (bo.currentState < toState)
				{							
					bo.currentState++;					
					yield return new WaitForSeconds(delay);
				}
			}
			else
			{
				// right - left
				if (bo.currentState != toState)
					bo.currentState = toState;

				while (bo.currentState > startState)
				{
					bo.currentState--;					
					yield return new WaitForSeconds(delay);				
				}
			}
		}
		else
		{
			if (delay>0)
				yield return new WaitForSeconds(delay);			
			bo.currentState = toState;
		}

		Complete();
	}

	public override void Complete ()
	{
		time = oldTime;
		base.Complete ();
	}
}
