/*
 * Plays one talk animation of bo when any of several tap targets is tapped. Enabling subscribes
 * OnTap to each target, and disabling unsubscribes and unloads audioClip when hasAudio is false.
 * On play it stops other playing tooltip, talk, state-animation and dialog events unless
 * ignoreStopFromEvents is set. It then clones the scene's talkAnimate template, gives it bo's
 * animation at animationIndex with any positive delay overrides, and plays it. Stopping stops that
 * clone and drops it.
 */
using System;
using UnityEngine;

public class EventMultiTargetTalkAnimate : EventBase {
    TalkAnimate ta;
    public BookObject bo;
    public int animationIndex;
    public float stateDelay;
    public float animationDelay;
    public GKBase[] targets;

    /// <summary>
    /// Visibility follows bo when it is set; with no bo the object counts as shown.
    /// </summary>
    protected override bool GetObjectShowState()
    {
        if (bo != null)
        {
            return bo.visible;
        }
        return true;
    }

    protected override void OnEnable() {
        if (startOn == EventBase.StartOn.onTap && targets.Length > 0) {
			foreach (GKBase target in targets) {
                target.onTap += new GKTapEvent(OnTap);
            }
        }
    }
    protected override void OnDisable() {
        if (startOn == EventBase.StartOn.onTap && targets.Length > 0) {
			foreach (GKBase target in targets) {
            	target.onTap -= new GKTapEvent(OnTap);
			}
        }
        if (audioClip != null && !hasAudio) {
            audioClip.Unload(true);
        }
    }
    protected override void OnTap(GKBase self, int tapCount) {
        // Taps during playback are ignored, so repeated taps do not restart the animation.
        if (!isPlaying) {
            Play();
        }
    }
    protected override void OnPlay() {
        if (!ignoreStopFromEvents) {
            StopAllEventsOfType(typeof(EventTalkTooltip));
            StopAllEventsOfType(typeof(EventTalkAnimate));
            StopAllEventsOfType(typeof(EventStateAnimation));
            StopAllEventsOfType(typeof(EventDialog));
        }

        if (disableTargetTap) {
			foreach (GKBase target in targets) {
           		target.onTap -= new GKTapEvent(OnTap);
			}
        }
        
        if (bo == null) {
            return;
        }
        if (BookScene.instance == null) {
            return;
        }

        GameObject newGo = Instantiate(BookScene.instance.talkAnimate.gameObject) as GameObject;
        CustomFunctions.SetActiveRecursively(newGo, true);
        ta = newGo.GetComponent<TalkAnimate>();
        ta.boAnimation = bo.animations[animationIndex];
        if (stateDelay > 0) {
            ta.boAnimation.stateDelay = stateDelay;
        }
        if (animationDelay > 0) {
            ta.boAnimation.animationDelay = animationDelay;
        }
        ta.Play();
    }

    protected override void OnStop() {
        if (ta != null) {
            ta.Stop();
        }
        ta = null;
    }

	public override void StopAllEventsOfType(Type t) {
		// Walks the shared playingEvents list backwards, skipping this event and its sender. It
		// stops playing events whose type is exactly t, so subclasses are not matched, unless they
		// ignore stops from events.
		for (int i = playingEvents.Count - 1; i >= 0; i--) {
			if (playingEvents[i] != null && playingEvents[i] != this) {
				if (sender == null || sender != playingEvents[i]) {
					if (playingEvents[i].GetType() == t && !playingEvents[i].ignoreStopFromEvents && playingEvents[i].isPlaying) {
						playingEvents[i].Stop (false);
					}
				}
			}
		}
	}
}
