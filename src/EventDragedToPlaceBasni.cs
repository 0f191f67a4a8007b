/*
 * Registers itself as the drag handler of the target's BookObject when set to start on drag. When
 * the drag ends, it checks whether the target's local x and y lie within precision of
 * positionToDrag, ignoring z. If they do, it plays, which plays each active event in
 * eventsToStart, and sets isPlayed, which enabling clears again.
 */
using UnityEngine;

public class EventDragedToPlaceBasni : EventBase
{
    public Vector3 positionToDrag;
    public float precision;
    BookObject bObject;
    public EventBase[] eventsToStart;
    float initialZ;

    [HideInInspector]
    public bool isPlayed = false;

    protected override void OnEnable()
    {
        bObject = target != null ? target.GetComponent<BookObject>() : null;
        isPlayed = false;
        if (startOn == StartOn.onDrag && target != null)
        {
            bObject.dragEvent = this;
            bObject.eventDrag = true;
        }
    }
    protected override void OnDisable()
    {
        if (startOn == StartOn.onDrag && target != null)
        {
            bObject.eventDrag = false;
            bObject.dragEvent = null;
        }
    }
    protected override void OnPlay()
    {
        foreach (EventBase e in eventsToStart)
        {
            if (e.gameObject.activeInHierarchy)
            {
                e.Play();
            }
        }
    }
    public void OnFinishDrag()
    {
        // Example: a target at (3, 4) with positionToDrag at (0, 0) is at distance 5, so a
        // precision of 5 fails because the test is strict.
        float dist = Vector2.Distance(new Vector2(positionToDrag.x, positionToDrag.y), new Vector2(target.transform.localPosition.x, target.transform.localPosition.y));
        if (dist < precision)
        {
            Play();
            isPlayed = true;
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
