/*
 * Tweens targetObject to opacity over tweenTime, which also sets the event's duration; a zero
 * tweenTime first makes it fully transparent.
 */
using UnityEngine;

public class EventSetOpacity : EventBase {
    public GKObject targetObject;
    public float tweenTime;
    public float opacity = 1.0f;

    protected override void OnPlay() {
        time = tweenTime;
        if (tweenTime == 0) {
            targetObject.opacity = 0.0f;
        }
        if (targetObject != null) {
            Tween.OpacityTo(targetObject, "time", tweenTime, "to", opacity);
        }
    }
}
