/*
 * Runs a tap-in-sequence puzzle: the targets of queueEvents must be tapped in the order held in
 * order, which Awake leaves as is or shuffles. While playing, Run calls PlayQueueOnTap every
 * frame, and it reads BookObject.lastTapedObject. A correct tap plays the expected event and
 * advances. A wrong tap plays an error event and, with countIncorrect, also advances. Past the
 * last step, CheckEntry decides: Matched completes the event, and NotMatch plays notMatchEvent and
 * resets for another try.
 */
using System;
using UnityEngine;
using System.Collections;

public class EventPrincessBell : EventBase {
    enum MatchState {
        Matched,
        NotMatch,
        InProgress
    }

    public EventBase[] queueEvents;
    MatchState match = MatchState.InProgress;
    public EventBase[] hints;
    public float[] hintDelays;
    public EventBase[] errorEvents;
    public EventBase notMatchEvent;
    public bool isDynamicOrder = false;
    public bool playWithoutQueue = false;
    public bool countIncorrect = true;
    public bool isPigs = false;
    public int maxIndexToWQ = 0;
    [HideInInspector]
    public int[] order;
    int currentEvent = 0;
    int matchCount = 0;
    GKObject checkedObject;

    void Awake() {
        order = new int[queueEvents.Length];
        for (int i = 0; i < order.Length; i++) {
            order[i] = i;
        }
        if (isDynamicOrder) {
            System.Random r = new System.Random();
            int t = 0;
            int max = queueEvents.Length;
            for (int i = 0; i < order.Length; i++) {
                // Next excludes its upper bound, so each position swaps with an index from 0 to
                // max-2; with three events the partner is always 0 or 1.
                int ii = r.Next(0, max - 1);
                t = order[ii];
                order[ii] = order[i];
                order[i] = t;
            }
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        Reset();
    }

    /// <summary>
    /// Clearing lastTapedObject also keeps a tap made before this attempt from counting in it.
    /// </summary>
    public void Reset() {
        currentEvent = 0;
        matchCount = 0;
        match = MatchState.InProgress;
        BookObject.lastTapedObject = null;
    }

    protected override void OnPlay() {
        time = -1;
        StartCoroutine("Run");
    }

    protected override void OnStop() {
        StopCoroutine("Run");
    }

    IEnumerator Run() {
        do {
            if (!isPlaying)
                break;
            if (match == MatchState.InProgress) {
                PlayQueueOnTap();
                yield return new WaitForSeconds(0);
            } else if (match == MatchState.NotMatch) {
                if (notMatchEvent != null) {
                    notMatchEvent.sender = this;
                    notMatchEvent.Play();
                }
                Reset();
                yield return new WaitForSeconds(0);
            } else {
                Reset();
                Complete();
                break;
            }
        } while (currentEvent < queueEvents.Length + 1);
    }

    protected void PlayQueueOnTap() {
        if (queueEvents.Length > currentEvent) {
            if (BookObject.lastTapedObject != null) {
                // Only the latest tap is checked, against the target of the event at the current
                // step of order.
                if (queueEvents[order[currentEvent]].target == BookObject.lastTapedObject.gk) {
                    PlayEvent(queueEvents[order[currentEvent]]);
                    if (hints.Length > currentEvent) {
                        CancelInvoke("PlayHint");
                        hints[currentEvent].Stop(false);
                    }
                    matchCount++;
                    currentEvent++;
                } else if (playWithoutQueue) {
                    for (int i = 0; i < queueEvents.Length; i++) {
                        if (queueEvents[order[i]].target == BookObject.lastTapedObject.gk) {
                            // A tap on a later step below maxIndexToWQ jumps ahead and counts
                            // skipped steps as matched. Example: at step 0 with maxIndexToWQ 3,
                            // tapping step 2's target plays it and leaves currentEvent and
                            // matchCount at 3.
                            if (i < maxIndexToWQ && i >= currentEvent) {
                                currentEvent = i;
                                for (int j = 0; j <= currentEvent; j++) {
                                    if (hints.Length > currentEvent) {
                                        hints[j].Stop(false);
                                    }
                                }
                                PlayEvent(queueEvents[order[currentEvent]]);
                                currentEvent++;
                                matchCount = currentEvent;
                                break;
                            } else if (isPigs) {
                                if (errorEvents.Length > currentEvent) {
                                    PlayEvent(errorEvents[currentEvent]);
                                }
                            }
                        }
                    }
                } else {
                    // A counted wrong tap on a queued target uses up the step without raising
                    // matchCount, so CheckEntry later reports NotMatch.
                    if (countIncorrect) {
                        for (int i = 0; i < queueEvents.Length; i++) {
                            if (queueEvents[i].target == BookObject.lastTapedObject.gk) {
                                CancelInvoke("PlayHint");
                                currentEvent++;
                                break;
                            }
                        }
                    }
                    
                    if (errorEvents.Length > currentEvent) {
                        PlayEvent(errorEvents[currentEvent]);
                    }
                }
                // The hint for the new step is scheduled after its hintDelays entry, or 1 s by
                // default. The tap is then cleared so it is handled once.
                float delay = 1.0f;
                if (hintDelays.Length > currentEvent) {
                    delay = hintDelays[currentEvent];
                }
                if (hints.Length > currentEvent) {
                    Invoke("PlayHint", delay);
                }
                BookObject.lastTapedObject = null;
            }
        } else {
            CheckEntry();
        }
    }
    protected void PlayHint() {
        PlayEvent(hints[currentEvent]);
    }
    protected void PlayEvent(EventBase evt) {
        evt.sender = this;
        evt.Play();
    }

    private void CheckEntry() {
        // Example: with four events, four correct taps give matchCount 4 and Matched, while one
        // counted wrong tap leaves 3 and NotMatch.
        if (matchCount >= queueEvents.Length) {
            foreach (EventBase evt in hints) {
                evt.Stop(false);
            }
            match = MatchState.Matched;
        } else {
            match = MatchState.NotMatch;
        }
    }
}
