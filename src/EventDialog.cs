/// <summary>
/// Before running the inherited sequence, stops playing tooltip, talk, state-animation, dialog and
/// info events, unless it ignores stops itself.
/// </summary>
public class EventDialog : EventSequence {
	
	protected override void OnPlay()
	{
		if(!ignoreStopFromEvents)
		{
			StopAllEventsOfType(typeof(EventTalkTooltip));
			StopAllEventsOfType(typeof(EventTalkAnimate));
			StopAllEventsOfType(typeof(EventStateAnimation));
			StopAllEventsOfType(typeof(EventDialog));
			StopAllEventsOfType(typeof(EventInfoTooltip));
		}
		
		base.OnPlay();
	}
}
