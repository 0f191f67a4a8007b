/*
 * Slides a UI element between its starting local position and that position plus moveOffset. Each
 * move is tweened and guarded by isMoving, so a call made while a tween runs is ignored, not
 * queued.
 */
using System.Collections;
using UnityEngine;

public class ButtonMove : MonoBehaviour
{
    private Vector3 originPosition;
    private Vector3 finalPosition;
    public Vector2 moveOffset;
    private bool isMoving;

    /// <summary>
    /// Both positions are captured 0.1 s after start. Until then both targets are Vector3.zero. For
    /// example, origin (1,2,0) with offset (0.5,-1) gives a final position of (1.5,1,0). The z
    /// value is kept.
    /// </summary>
    private IEnumerator Start ()
    {
        yield return new WaitForSeconds (0.1f);
        originPosition = this.transform.localPosition;
        this.finalPosition = new Vector3 (this.originPosition.x + this.moveOffset.x, this.originPosition.y + this.moveOffset.y, this.originPosition.z);
    }

    public void MoveTo (float time)
    {
        // Does nothing when the element is already at the target.
        if (!this.isMoving && this.transform.localPosition != this.finalPosition) {
            this.isMoving = true;
            Tween.MoveTo (this.gameObject, "position", this.finalPosition, "time", time, "oncomplete", new TweenCallback (() => {
                this.isMoving = false;
            }));
        }
    }

    public void MoveBack (float time)
    {
        if (!this.isMoving && this.transform.localPosition != this.originPosition) {
            this.isMoving = true;
            Tween.MoveTo (this.gameObject, "position", this.originPosition, "time", time, "oncomplete", new TweenCallback (() => {
                this.isMoving = false;
            }));
        }
    }
}
