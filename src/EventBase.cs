/*
 * Base component for scripted page events. Play checks the show state and the shared block
 * counter. It then stops and starts linked events, asks OnBeforePlay, registers in the static
 * playingEvents list, starts audio and schedules Complete after time seconds. Stop cancels the
 * timer and audio, leaves the list, releases the block and plays onStop events unless the page is
 * closing. Complete is Stop followed by the onComplete and stopOnComplete chains. Subclasses hook
 * in through OnPlay, OnStop, OnBeforePlay and GetObjectShowState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventBase : MonoBehaviour {
	
	public enum StartOn {none,onTap,onDrag};
	public string soundName;
	public bool soundLoop;
	public bool isMusic;
	public EventBase[] stopOnStart;
	public EventBase[] onStart;
	public EventBase[] onComplete;
	public EventBase[] stopOnComplete;
	public EventBase[] onStop;
	public GKBase target;
	public StartOn startOn;
	public float time;
	public bool ignoreStopFromEvents;
	public bool disableTargetTap;
	public bool blockOtherEvents;
	[HideInInspector]
	public bool ignogeBlock;
	public bool isPlaying;
	[HideInInspector]
	public EventBase sender;
	
	protected CoreAudio audioClip;
	protected bool hasAudio;
	
	/// <summary>
	/// Shared by every event instance; StopAllEventsOfType scans it.
	/// </summary>
	public static List<EventBase> playingEvents = new List<EventBase>();
	
	/// <summary>
	/// Counts playing events that have blockOtherEvents set; while above zero, Play refuses events
	/// without ignogeBlock.
	/// </summary>
	public static int block = 0;

	public virtual void StopAllEventsOfType(System.Type t)
	{
		// Walks backwards because Stop removes the entry from this list during the loop.
		for(int i=playingEvents.Count-1; i>=0; i--)
		{
			// The exact-type comparison skips subclasses: stopping EventTalkAnimate leaves
			// EventBlinkAnimation instances playing.
			if(playingEvents[i]!=null && playingEvents[i]!=this && playingEvents[i].GetType()==t && !playingEvents[i].ignoreStopFromEvents)
				playingEvents[i].Stop();
		}
	}
	
	public virtual void Play()
	{
		if(isPlaying)
			return;
		
		if(!GetObjectShowState())
			return;
		
		if(block>0 && !ignogeBlock)
			return;

		// Linked events are stopped and started before OnBeforePlay, so they run even when this
		// event is then refused.
		StopEventsOnStart();
		StartEventsOnStart();

		if(OnBeforePlay())
		{
			isPlaying = true;
			if(blockOtherEvents)
				block++;
			if(disableTargetTap && target!=null)
				target.onTap -= OnTap;
			playingEvents.Add(this);
			
			// An attached AudioSource takes priority over soundName; a non-looping clip stretches
			// time, for example time 2 and a 3.5 s clip give 3.5.
			if(audio)
			{
				hasAudio = true;
				audio.Play();
				if(!audio.loop && audio.clip!=null)
					time = Mathf.Max(audio.clip.length,time);
			}
			else if(!string.IsNullOrEmpty(soundName))
			{
				hasAudio = false;
				audioClip = new CoreAudio(isMusic);
				audioClip.Load(Singleton<BooksManager>.instance.currentBook+"_sounds/"+soundName,gameObject,true);
				if(audioClip!=null)
				{
					audioClip.AudioLoop = soundLoop;
					audioClip.Play();
					if(!audioClip.AudioLoop)
					{
						// A loaded sound replaces time with its length, or with -1 when looping,
						// so the event then runs until stopped.
						time = audioClip.AudioLength;
					}else{
						time = -1;
					}
				}
			}
			
			OnPlay();
			
			// A negative time schedules nothing, so Complete comes only from outside.
			if(time>=0)
				Invoke("Complete",time);
			else if(time==0)
				Complete();
		}
		else
		{
			OnComplete();
		}
	}
	public virtual void Stop(bool pageClosing = false)
	{
		if(!isPlaying)
			return;
		
		sender = null;
		
		if(audioClip!=null)
			audioClip.Stop();
		if(audio!=null)
			audio.Stop();
		
		// Dropping the pending Complete keeps a stopped event from completing later.
		CancelInvoke();
		
		playingEvents.Remove(this);
		isPlaying = false;
		if(blockOtherEvents)
			block--;
		
		OnStop();

		// pageClosing suppresses the onStop chain so closing a page does not start further events.
		if(!pageClosing)
		{
			foreach(EventBase eb in onStop)
			{
				eb.sender = this;
				eb.Play();
			}
		}
	}
	public virtual void Complete()
	{
		// Stop runs first, so onStop events fire before onComplete ones.
		Stop();
		OnComplete();
	}
	
	protected virtual void OnEnable()
	{
		if(startOn == StartOn.onTap && target!=null)
			target.onTap += OnTap;
	}
	protected virtual void OnDisable()
	{
		if(startOn == StartOn.onTap && target!=null)
			target.onTap -= OnTap;
		
		// Only sounds loaded through soundName are unloaded; hasAudio marks the
		// attached-AudioSource case.
		if(audioClip!=null && !hasAudio)
			audioClip.Unload(true);
	}
	
	protected virtual void OnTap (GKBase self, int tapCount)
	{
		// Taps are ignored while playing or when there is no active book.
		if(!isPlaying && Book.currentBook!=null && Book.currentBook.isActive)
			Play();
	}
	
	protected void StopEventsOnStart()
	{
		foreach(EventBase eb in stopOnStart)
		{
			if(eb.isPlaying)
			{
				eb.sender = this;
				eb.Stop();
			}
		}
	}
	protected void StartEventsOnStart()
	{
		foreach(EventBase eb in onStart)
		{
			eb.sender = this;
			eb.Play();
		}
	}
	/// <summary>
	/// A refused play also passes through here.
	/// </summary>
	protected void OnComplete()
	{
		foreach(EventBase eb in onComplete)
		{
			eb.sender = this;
			eb.Play();
		}
		foreach(EventBase eb in stopOnComplete)
		{
			if(eb.isPlaying)
			{
				eb.sender = this;
				eb.Stop();
			}
		}
	}
	
	protected virtual bool OnBeforePlay()
	{
		if(ignogeBlock)
			return true;

		if(block>0)
			return false;
		else
			return true;
	}
	protected virtual void OnPlay(){}
	protected virtual void OnStop(){}
	
	protected virtual bool GetObjectShowState()
	{
		return true;
	}
	
}
