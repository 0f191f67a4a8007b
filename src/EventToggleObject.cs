/*
 * Shows, hides or toggles a BookObject with the chosen appear type, passing the event's time
 * along. Toggle decides from the object's current visible flag. GetObjectShowState returns true
 * here regardless of the object.
 */
using UnityEngine;

public class EventToggleObject: EventBase {
	public enum Action { toggle, hide, show }
	public Action action;

	public BookObject bookObject;
	public BookObject.AppearType animationType = BookObject.AppearType.opacity;
	public bool hideChildrens = true;
	
	protected override void OnPlay ()
	{
		if(bookObject != null)
		{
			if(action == Action.show)
			{
				bookObject.Show(0, animationType, time);
			}
			else if(action == Action.hide)
			{
				bookObject.HideWithAppearType(0, animationType, hideChildrens, time, false);
			}else
			{
				if(bookObject.visible)
					bookObject.HideWithAppearType(0, animationType, hideChildrens, time, false);
				else
					bookObject.Show(0, animationType, time);
			}
		}
	}

	protected override bool GetObjectShowState ()
	{
		return true;
	}
}
