/*
 * Shows a localized speech bubble beside a GKObject. The text comes from CoreText for shortText,
 * and an empty result shows nothing. A TalkTooltip copy is placed at the right edge of the
 * object's mesh bounds. Unless side forces a side, it flips to the left edge when that point lies
 * past world x 1.4. Playing first stops talk, tooltip, dialog and state animation events, and
 * stopping hides the bubble.
 */
using UnityEngine;

public class EventTalkTooltip : EventBase 
{
	public string text;

	public string shortText;

    #region TalkToolTip
    public Vector3 deltaPosition = Vector3.zero;

    public enum Side
    {
		auto,
        left,
        right
    }
	public Side side = Side.auto;
    public float addWidth = 0;
    public float addHeight = 0;
    public float scale = 1;
	public GKObject targetObject;
    #endregion

	TalkTooltip tt;

	protected override void OnPlay ()
	{
		StopAllEventsOfType(typeof(EventTalkTooltip));
		StopAllEventsOfType(typeof(EventTalkAnimate));
        StopAllEventsOfType(typeof(EventStateAnimation));
        StopAllEventsOfType(typeof(EventDialog));
        StopAllEventsOfType(typeof(EventInfoTooltip));

		text = CoreText.sharedObject().getCurrentLocale(shortText);

		if(text == string.Empty)
			return;

		// Falls back to the event's target, which must then be a GKObject. The result is kept for
		// later plays.
		if(targetObject == null)
			targetObject = (GKObject)target;
		GameObject ttcopy = GameObject.Instantiate(BookScene.instance.talkTooltip.gameObject) as GameObject;
		ttcopy.SetActiveRecursively(true);
		tt = ttcopy.GetComponent<TalkTooltip>();
		Vector3 deltaPos = new Vector3(targetObject.mesh.bounds.center.x + Mathf.Abs(targetObject.mesh.bounds.size.x) / 2,
									   0,
									    -targetObject.mesh.bounds.center.y - targetObject.mesh.bounds.size.y / 2) * Mathf.Abs(targetObject.transform.lossyScale.x) + deltaPosition;

		if(side == Side.auto)
		{
			tt.side = TalkTooltip.Side.right;
			if(targetObject.transform.position.x + deltaPos.x  > 1.4f)
			{
				tt.side = TalkTooltip.Side.left;
				deltaPos.x = (targetObject.mesh.bounds.center.x - Mathf.Abs(targetObject.mesh.bounds.size.x) / 2) * Mathf.Abs(targetObject.transform.lossyScale.x) - deltaPosition.x;
			}
		}else
			tt.side = side == Side.left ? TalkTooltip.Side.left : TalkTooltip.Side.right;
		tt.ShowText1( targetObject.transform, deltaPos, text ,addWidth, addHeight );
	}
	
	protected override void OnStop ()
	{
		if (tt != null)
			tt.HideText();
		tt = null;
	}
}
