/*
 * Plays one of a BookObject's talk animations by spawning a copy of the scene's TalkAnimate
 * template. When the book shows bubbles and soundName is set, it also looks up text for the sound
 * and shows it in a TalkTooltip copy beside the object. Stopping stops the animation and hides the
 * bubble.
 */
using UnityEngine;

public class EventTalkAnimate : EventBase 
{
	TalkAnimate ta;

	public BookObject bo;

	public int animationIndex;

	public float stateDelay;
	
	public float animationDelay;

	TalkTooltip tt;

	string text;

    GKObject targetObject1;

    #region TalkToolTip
    private Vector3 deltaPosition = Vector3.zero;

    private Side side = Side.auto;

    private float addWidth = 0;
    private float addHeight = 0;
    private float scale = 1;

    enum Side
    {
        auto,
        left,
        right
    }
    #endregion

    protected override bool GetObjectShowState ()
    {
        if(bo != null)
            return bo.visible;
        return true;
    }

	protected override void OnPlay ()
	{
        if (Book.currentBook.withBubles && soundName!=string.Empty && bo != null)
        {
            // Each bubles row holds the sound name at index 0 and the text at index 2. Without a
            // match, text keeps its previous value.
            for(int i=0;i<BooksManager.instance.bubles.GetLength(0);i++)
                if (BooksManager.instance.bubles[i][0] == soundName)
                {
                    text = BooksManager.instance.bubles[i][2];
                    break;
                }

            deltaPosition = new Vector3(0, 0, 1);
            targetObject1 = bo.gameObject.GetComponent<GKObject>();
            GameObject ttcopy = GameObject.Instantiate(BookScene.instance.talkTooltip.gameObject) as GameObject;
            ttcopy.SetActiveRecursively(true);
            tt = ttcopy.GetComponent<TalkTooltip>();
            // The anchor uses the x of the right edge and the negated top y of the mesh bounds,
            // scaled by the absolute lossy x scale. Example: center (0.2, 0.1) and size (0.4, 0.6)
            // at scale 1 give (0.4, 0, -0.4), and adding (0, 0, 1) makes (0.4, 0, 0.6).
            Vector3 deltaPos = new Vector3(targetObject1.mesh.bounds.center.x + Mathf.Abs(targetObject1.mesh.bounds.size.x) / 2,
                                           0,
                                            -targetObject1.mesh.bounds.center.y - targetObject1.mesh.bounds.size.y / 2) * Mathf.Abs(targetObject1.transform.lossyScale.x) + deltaPosition;

            if(side == Side.auto)
            {
                tt.side = TalkTooltip.Side.right;
                // If the anchor lies past world x 1.4, the bubble flips left, anchored at the
                // bounds' left edge minus deltaPosition.x.
                if(targetObject1.transform.position.x + deltaPos.x  > 1.4f)
                {
                    tt.side = TalkTooltip.Side.left;
                    deltaPos.x = (targetObject1.mesh.bounds.center.x - Mathf.Abs(targetObject1.mesh.bounds.size.x) / 2) * Mathf.Abs(targetObject1.transform.lossyScale.x) - deltaPosition.x;
                }
            }else
                tt.side = side == Side.left ? TalkTooltip.Side.left : TalkTooltip.Side.right;
            tt.ShowText1( targetObject1.transform, deltaPos, text ,addWidth, addHeight );
        }

		if(!ignoreStopFromEvents)
        {
		    StopAllEventsOfType(typeof(EventTalkTooltip));
		    StopAllEventsOfType(typeof(EventTalkAnimate));
            StopAllEventsOfType(typeof(EventStateAnimation));
            StopAllEventsOfType(typeof(EventDialog));
		}

		if(bo == null)
			return;
		if (BookScene.instance == null)
			return;
			
		GameObject talkAnimate = GameObject.Instantiate(BookScene.instance.talkAnimate.gameObject) as GameObject;
		talkAnimate.SetActiveRecursively(true);
		ta = talkAnimate.GetComponent<TalkAnimate>();
        // animationIndex must be a valid index into bo.animations. Only positive delays override,
        // and zero keeps the animation's own values.
        ta.boAnimation = bo.animations[animationIndex];
        if(stateDelay > 0)
            ta.boAnimation.stateDelay = stateDelay;
        if(animationDelay > 0)
            ta.boAnimation.animationDelay = animationDelay;
        ta.Play();
	}
	
	protected override void OnStop ()
	{
		if(ta != null)
			ta.Stop();
		ta = null;
		
		if (tt != null)
			tt.HideText();
		tt = null;
	}
	public override void StopAllEventsOfType (System.Type t)
	{
		// Skips this event and its sender, and stops only playing events of exactly type t that do
		// not ignore stops.
		for (int i = playingEvents.Count - 1; i >= 0; i--) 
		{
			if(playingEvents[i] != null && playingEvents[i] != this)
			if(sender == null || sender != playingEvents[i])
			if(playingEvents[i].GetType() == t && !playingEvents[i].ignoreStopFromEvents && playingEvents[i].isPlaying)
				playingEvents[i].Stop(false);
		}
	}
}
