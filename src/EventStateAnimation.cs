/*
 * Plays a frame range of a BookObject's states by spawning a copy of the scene's StateAnimate
 * template, configured with the frame range and delays. Stopping the event stops that copy. Unless
 * ignoreStopFromEvents is set, playing first stops running talk, tooltip, dialog and state
 * animation events. Its show state follows the BookObject's visibility, or is true when there is
 * none.
 */
using UnityEngine;

public class EventStateAnimation : EventBase 
{
    public BookObject bo;

	StateAnimate sa;
    
    public int startFrame;
    public int endFrame;
    public float frameDelay;
    public float animDelay;

    protected override bool GetObjectShowState ()
    {
        if(bo != null)
            return bo.visible;
        return true;
    }

	protected override void OnPlay ()
	{
        if(!ignoreStopFromEvents)
        {
            StopAllEventsOfType(typeof(EventTalkTooltip));
            StopAllEventsOfType(typeof(EventTalkAnimate));
            StopAllEventsOfType(typeof(EventStateAnimation));
            StopAllEventsOfType(typeof(EventDialog));
            StopAllEventsOfType(typeof(EventInfoTooltip));
        }

		// The stop pass above still runs when no BookObject is set. Only the spawn is skipped.
		if(bo == null)
            return;
                
        GameObject talkAnimate = GameObject.Instantiate(BookScene.instance.stateAnimate.gameObject) as GameObject;
        talkAnimate.SetActiveRecursively(true);
        sa = talkAnimate.GetComponent<StateAnimate>();
        sa.startFrame = startFrame;
        sa.endFrame = endFrame;
        sa.bookObject = bo;
        sa.frameDelay = frameDelay;
        sa.animationDelay = animDelay;
        sa.Play();
	}
	
	protected override void OnStop ()
	{
		if(sa != null)
			sa.Stop();
		sa = null;
	}
}
