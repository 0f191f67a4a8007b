/*
 * Switches the game objects of other events on or off. With start context this happens on play,
 * and with stop context on stop. With interval the objects are set on play and set to the opposite
 * on stop. When deactivating on play, events still playing are stopped first.
 */
using UnityEngine;

public class EventBaseActivation : EventBase {
	
	public enum ActivationContext {start,stop,interval};
	public EventBase[] events;
	public ActivationContext context;
	public bool activation;

	protected override void OnPlay()
	{		
		if(context == ActivationContext.start || context == ActivationContext.interval)
		{
			foreach(EventBase eb in events)
			{
				if(eb.isPlaying && !activation)
					eb.Stop();
				CustomFunctions.SetActiveRecursively(eb.gameObject,activation);
			}
		}
	}
	
	protected override void OnStop()
	{		
		if(context == ActivationContext.stop)
		{
			foreach(EventBase eb in events)
				CustomFunctions.SetActiveRecursively(eb.gameObject,activation);
		}
		else if(context == ActivationContext.interval)
		{
			foreach(EventBase eb in events)
				CustomFunctions.SetActiveRecursively(eb.gameObject,!activation);
		}
	}
}
