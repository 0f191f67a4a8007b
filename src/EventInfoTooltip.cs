/*
 * Shows a cloned InfoTooltip above or below with localized shortText, and plays an optional voice
 * whose clip length becomes the event's time. On stop it stops the voice and hides the text.
 * Starting one stops other playing talk and info tooltips.
 */
using UnityEngine;

public class EventInfoTooltip : EventBase {
	
	public enum Position{top,bottom};
	public Position position;
	public string infoText;
	public string shortText;
	private string text;
	public GKMusic infoVoice;
	
	private InfoTooltip tt;
	
	protected override void OnPlay()
	{
		StopAllEventsOfType(typeof(EventTalkTooltip));
		StopAllEventsOfType(typeof(EventInfoTooltip));
		
		Vector3 pos;
		if(position == Position.top)
			pos = new Vector3(0,1.25f);
		else
			pos = new Vector3(0,-5.15f);
		
		GameObject g = Instantiate(BookScene.instance.infoTooltip.gameObject) as GameObject;
		
		CustomFunctions.SetActiveRecursively(g,true);
		
		tt = g.GetComponent<InfoTooltip>();
		tt.position = pos;
		
		text = CoreText.sharedObject().getCurrentLocale(shortText);
		// Texts of one character or less are never shown, and the same test guards HideText.
		if(text != null && text.Length>1) tt.ShowText(text);
		
		if(infoVoice!=null)
		{
			infoVoice.Play();
			// Base Play reads time after OnPlay, so this sets when Complete fires.
			time = infoVoice.audio.clip.length;
		}
	}

	protected override void OnStop ()
	{
		if(tt!=null)
		{
			if(infoVoice!=null)
				infoVoice.Stop();
			if(text!=null && text.Length>1) tt.HideText();
			tt = null;
		}
	}
}
