/*
 * Moves a GameObject through positions in order with linear tweens, each leg taking an equal share
 * of moveTime, and can also rotate and scale it over the whole moveTime. Durations under about
 * 0.01 seconds apply the final values at once instead of tweening. Setting time to moveTime makes
 * a running EventSequence wait for the move before its next event.
 */
using UnityEngine;

public class EventMove: EventBase
{
    public Vector3[] positions;
    public Vector3 rot;
    public Vector3 scl;
    public bool _rotate_;
    public bool _scale_;
    public GameObject targetObject;
    int curPositionIndex = 0;
    float deltaTime = 0;
    public float moveTime = 1.0f;

    #region implemented abstract members of EventBase

    protected override void OnPlay ()
    {
        if (targetObject == null)
        {
            targetObject = target.gameObject;
        }
        curPositionIndex = 0;
        time = moveTime;
        if (_rotate_)
        {
            if (moveTime > 0.01f)
            {
                Tween.RotateTo(targetObject, "rotation", rot, "time", moveTime);
            }
            else
            {
                targetObject.transform.localEulerAngles = rot;
            }
        }
        if(_scale_)
        {
            if (moveTime > 0.01f)
            {
                Tween.ScaleTo(targetObject, "scale", scl, "time", moveTime);
            }
            else
            {
                targetObject.transform.localScale = scl;
            }
        }
        if (positions.Length < 1 || targetObject == null)
            return;
        // Example: moveTime 2 with four positions gives 0.5 seconds per leg.
        deltaTime = moveTime / positions.Length;
        if (moveTime < 0.01f)
        {
            targetObject.transform.localPosition = positions[positions.Length - 1];
            Complete();
        }
        else
            nextMove();
    }

    protected void nextMove()
    {
        // Each tween's completion callback advances the index and recurses. The chain calls
        // Complete after the last point, or as soon as isPlaying is false.
        if (curPositionIndex < positions.Length && isPlaying)
        {
            Tween.MoveTo (targetObject, "position", positions [curPositionIndex], "easy", Tween.Ease.Linear, "time", deltaTime, "oncomplete", new TweenCallback(delegate() {
                curPositionIndex ++;
                nextMove ();
            }));
        }
        else
        {
            Complete();
        }
    }

    public override void Complete ()
    {
        base.Complete ();
    }

    #endregion

}
