/*
 * Detects when the target has been dropped near positionToDrag. On finger release it measures the
 * distance from the target's local position. Within precision, it marks the BookObject to stay
 * where dropped, plays itself and sets isPlayed. Playing starts every active event in
 * eventsToStart. The release handler is attached only in onDrag mode and is detached again on
 * disable.
 */
using UnityEngine;

public class EventDragedToPlace : EventBase
{
    public Vector3 positionToDrag;
    public float precision;
    public EventBase[] eventsToStart;

    private BookObject bObject;
    private float initialZ;

    [HideInInspector]
    public bool isPlayed = false;

    protected override void OnEnable()
    {
        // bObject is read only when target is set.
        bObject = target != null ? target.GetComponent<BookObject>() : null;
        isPlayed = false;
        if (startOn == StartOn.onDrag && target != null)
            target.onFingerUp += OnFingerUp;            
    }
    protected override void OnDisable()
    {
        if (startOn == StartOn.onDrag && target != null)
        {
            bObject.dontRelease = false;
            target.onFingerUp -= OnFingerUp;
        }
    }


    protected override void OnPlay()
    {
        foreach(EventBase e in eventsToStart)
        {
            if(e.gameObject.activeInHierarchy)
                e.Play();
        }
    }

    private void OnFingerUp(GKBase self)
    {
        float dist = Vector3.Distance(positionToDrag, target.transform.localPosition);
        // Example: with precision 0.5, a drop 0.3 units away counts as placed, while 0.5 or more
        // sets dontRelease back to false.
        if(dist < precision)
        {
            bObject.dontRelease = true;
            Play();
            isPlayed = true;
        }else
        {
            bObject.dontRelease = false;
        }
    }

    public override void Complete()
    {
        base.Complete();
    }
    public override void Stop(bool pageClosing = false)
    {
        base.Stop(false);
    }


}
