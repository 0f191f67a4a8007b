/*
 * Opens and closes one page. InitScene activates the page, sorts its objects, staggers their
 * appearance and schedules StartScene, which plays start events and re-enables book and UI input.
 * Close stops events and music, hides objects in reverse order and returns how long that takes, so
 * callers can time what follows.
 */
using System;
using UnityEngine;

public class BookScene : MonoBehaviour {
	public static BookScene instance;
	public UIManager uimanager;
	public Book book;
	[HideInInspector]
	public Page page;
	
	public InfoTooltip infoTooltip;
	public TalkTooltip talkTooltip;
	public TalkAnimate talkAnimate;
	public StateAnimate stateAnimate;
	
	public bool isActive = false;
	private GameObject flip;
	private CoreAudio flipVoice;
	
	/// <summary>
	/// Sorts by index ascending; for equal indexes, the object with the higher world y comes first.
	/// </summary>
	public static int CompareObjectsZ(BookObject l, BookObject r)
	{
		if(l.index == r.index)
			return r.transform.position.y.CompareTo(l.transform.position.y);
		else
			return l.index.CompareTo(r.index);
	}

	public void InitScene(Page page)
	{
		book.isActive = false;
		instance = this;
		this.page = page;
		CustomFunctions.SetActiveRecursively(this.page.gameObject, true);
		uimanager.isActive = false;
		// Starting at 0.75, each shown object appears 0.1 after the previous one. Hidden ones do
		// not advance the timer, so three shown objects make StartScene run at 1.05.
		float timer = 0.75f;
 		System.Array.Sort(page.objects, CompareObjectsZ);
		for(int i = 0; i < page.objects.Length; ++i)
		{
			page.objects[i].Appear(timer);
			if(page.objects[i].defaultShow)
				timer += 0.1f;
		}

		if(page != null && page.initEvents != null)
		{
			foreach(EventBase e in page.initEvents)
			{
				e.Play();
			}
		}

		Invoke("StartScene", timer);

		isActive = true;
	}

	public void playFlipVoice()
	{
		if(flipVoice==null)
		{
			flipVoice = new CoreAudio();
			flip = new GameObject("flipScene");
			flip.transform.parent = transform;
			flipVoice.Load("ru/sounds/Music/scene_open22", flip);
		}

		if(!flipVoice.isPlaying)
			flipVoice.Play();
	}
	
	///Scene opened
	private void StartScene()
	{
		if(page != null && page.startEvents != null)
		{
			foreach(EventBase e in page.startEvents)
			{
				e.Play();
			}
		}

		book.isActive = true;
		uimanager.isActive = true;
	}
	
	private void DisableScene()
	{
		CustomFunctions.SetActiveRecursively(page.gameObject, false);
		page = null;
	}

	public void Close(bool swith2Top, MonoBehaviour callbackObject, string callbackMethod)
	{
		float openTime = Close();
		book.isActive = false;
		Invoke("DisableScene", openTime + 0.7f);
		if(swith2Top)
			uimanager.Invoke("Switch2TopView", openTime);
		callbackObject.Invoke(callbackMethod, openTime + (swith2Top ? 0.75f : 0.25f));
	}

	public float Close()
	{
		if(!isActive)	return 0f;
		
		isActive = false;
		
		// Iterating from the end keeps the loop valid if Stop removes entries from playingEvents.
		for(int i = EventBase.playingEvents.Count - 1; i >= 0; i--)
			EventBase.playingEvents[i].Stop(true);
		if(book.currentMusic != null)
			book.currentMusic.Stop(3f);
		
		float delay = 0f;
		for (int i = page.objects.Length - 1; i >= 0; --i)
		{
			page.objects[i].Hide(delay);
			delay += 0.1f;
		}

		// With four objects the hides start at 0, 0.1, 0.2 and 0.3, delay ends at 0.4, and 0.5 is
		// returned.
		return delay + 0.1f;
	}
}
