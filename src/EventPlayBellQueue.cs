/*
 * Replays an EventPrincessBell puzzle in its stored order as a demonstration. For each step it
 * marks itself as sender, either simulates a tap on the target's BookObject or plays its audio,
 * plays the queued event, and waits half a second. At the end it completes and resets the puzzle.
 */
using UnityEngine;
using System.Collections;

public class EventPlayBellQueue : EventBase {
    public EventPrincessBell queueEvent;
    public bool withTap;

    protected override void OnPlay() {
        time = -1;
        StartCoroutine("Run");
    }
    protected override void OnStop() {
        StopCoroutine("Run");
    }

    IEnumerator Run() {
        for (int i = 0; i < queueEvent.queueEvents.Length; i++) {
            queueEvent.queueEvents[queueEvent.order[i]].sender = this;
            var bobj = queueEvent.queueEvents[queueEvent.order[i]].target.GetComponent<BookObject>();
            if (withTap) {
                if (bobj != null) {
                  bobj.Tap();
                }
                // Clearing lastTapedObject right after Tap keeps the simulated tap from being read
                // as input by the puzzle, which matches taps through that field.
                BookObject.lastTapedObject = null;
            } else {
                if (bobj != null && bobj.audio != null) {
                    bobj.audio.Play();
                }
            }
            queueEvent.queueEvents[queueEvent.order[i]].Play();
            yield return new WaitForSeconds(0.5f);
        }
        Complete();
    }

    public override void Complete() {
        base.Complete();
        queueEvent.Reset();
    }
}
