/*
 * Gives stopEvents to clouds and shows them on play; stopping does nothing.
 */
using UnityEngine;

public class EventShowMinds : EventBase {
    public MindClouds clouds;
    public EventBase[] stopEvents;

    protected override void OnPlay() {
        clouds.stopEvents = stopEvents;
        clouds.Show();
    }
    protected override void OnStop() {
    }
}
