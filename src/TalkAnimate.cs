/*
 * Cycles a BOAnimation's CurrentState on a coroutine. The default state is shown while
 * CurrentState is at or past states.Count and hidden otherwise, with animationDelay or stateDelay
 * between steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TalkAnimate : MonoBehaviour 
{
	[HideInInspector]
	public BOAnimation boAnimation;

	[HideInInspector]
	public bool loop = true;
	
	bool isPlaying = false;
	
	public void Play()
	{
		if(boAnimation == null)
			return;
		isPlaying = true;
		boAnimation.ActivateDefaultState(false);
		StartCoroutine("Run");
	}
	
	public void Stop()
	{
		isPlaying = false;
		StopCoroutine("Run");

		boAnimation.ActivateDefaultState(true);
        // Leaves CurrentState at states.Count, the value Run treats as the default state, then
        // destroys this GameObject.
        boAnimation.CurrentState = boAnimation.states.Count;

        Object.Destroy(this.gameObject);
	}
	
	IEnumerator Run ()
	{
		do
		{
			if(isPlaying == false)
				yield break;
			
			boAnimation.CurrentState++;
			
			if(boAnimation.CurrentState < boAnimation.states.Count)
			{
				boAnimation.ActivateDefaultState(false);
				yield return new WaitForSeconds (boAnimation.stateDelay);
			}
			else
			{
				boAnimation.ActivateDefaultState(true);
				yield return new WaitForSeconds (boAnimation.animationDelay);
			}
		}while(loop);
	}
}
