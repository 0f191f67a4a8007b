/*
 * Plays one entry of eventsToStart chosen uniformly, since integer Random.Range excludes its upper
 * bound; an inactive pick plays nothing.
 */
using System;
using UnityEngine;

public class EventStartRandomEvent : EventBase {
    public EventBase[] eventsToStart;

    protected override void OnPlay() {
        if (eventsToStart.Length > 0) {
            int index = UnityEngine.Random.Range(0,eventsToStart.Length);
            if (eventsToStart[index].gameObject.activeInHierarchy) {
                eventsToStart[index].Play();
            }
        }
    }
}
