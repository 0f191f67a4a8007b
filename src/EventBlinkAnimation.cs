/*
 * Delays the inherited talk animation by a random start delay. The delay is picked once from
 * animationDelay or the animation's own delay, then reused on later plays.
 */
using UnityEngine;

public class EventBlinkAnimation : EventTalkAnimate {
	
	public float startDelay = -1;
	
	protected override void OnPlay()
	{
		if(startDelay<0)
		{
			if(animationDelay>0)
				startDelay = UnityEngine.Random.Range(0,(int)animationDelay*100)/100f;
			else
				startDelay = UnityEngine.Random.Range(0,(int)bo.animations[animationIndex].animationDelay*100)/100f;
		}
		
		Invoke("baseOnPlay",startDelay);
	}
	
	private void baseOnPlay()
	{
		base.OnPlay();
	}
}
