/*
 * Shakes moveObject's position and rotateObject's local rotation by tweening them alternately to
 * the start value plus and then minus addPosition and addRotation. shake re-invokes itself every
 * deltaTime until the count taken from the event's time runs out or the event stops. Stopping
 * cancels the chain and, with saveDafault, tweens both objects back to the values recorded at
 * play.
 */
using UnityEngine;

public class EventShake : EventBase {
    public GameObject moveObject;
    public GameObject rotateObject;

    public Vector3 addPosition;
    public Vector3 addRotation;
    Vector3 targetPosition;
    Vector3 targetRotation;
    int addDirection = 1;
    int shakingCount;

    public float deltaTime;

    public bool saveDafault = true;

    public bool rotate = true;
    public bool move = true;
	
	protected override void OnPlay() {
        if (deltaTime < 0.01f) {
            deltaTime = 0.01f;
        }

        if (move) {
            targetPosition = moveObject.transform.position;
        }

        if (rotate) {
            targetRotation = rotateObject.transform.localRotation.eulerAngles;
        }

        // Example: time 1 and deltaTime 0.05 give 20 half-swings. Clamping deltaTime to at least
        // 0.01 keeps this division from being by zero.
        shakingCount = (int)(time / deltaTime);
        shake();
	}

    void shake() {
        shakingCount--;
        if (move) {
            Tween.MoveTo(moveObject, "position", targetPosition + addDirection * addPosition, "time", deltaTime);
        }
        if (rotate) {
            Tween.RotateTo(rotateObject, "rotation", targetRotation + addDirection * addRotation, "time", deltaTime);
        }
        addDirection *= -1;
        if (shakingCount > 0 && isPlaying) {
            this.Invoke("shake", deltaTime);
        }
    }

    protected override void OnStop() {
        isPlaying = false;
        CancelInvoke("shake");
        if (saveDafault) {
            if (rotate && rotateObject != null) {
                Tween.Stop(rotateObject);
                Tween.RotateTo(rotateObject, "rotation", targetRotation, "time", deltaTime);
            }
            if (move && moveObject != null) {
                Tween.Stop(moveObject);
                Tween.MoveTo(moveObject, "position", targetPosition, "time", deltaTime);
            }
        }
    }
}
