/*
 * Moves targetObject along positions as a chain of straight segments. MoveByPath snaps it to the
 * first point, then runs MoveTo for each consecutive pair and waits for each to finish.
 * isMovingByPath blocks a second play while a path runs, and stopping clears it and stops all
 * coroutines.
 */
using UnityEngine;
using System.Collections;

public class EventMoveByPath : EventBase {
	public Vector3[] positions;
	public float moveTime = 1.0f;
    public GKObject targetObject;

    private int currentPosIndex;
    private bool isMovingByPath = false;

	protected override void OnPlay() {
		if (!isMovingByPath) {
			if ((positions.Length < 1) || (targetObject == null)) {
				return;
			}
			time = moveTime;
			StartCoroutine(MoveByPath(moveTime));
		}
	}
	protected override void OnStop() {
		base.OnStop();
		isMovingByPath = false;
		StopAllCoroutines();
	}

	private IEnumerator MoveByPath(float totalTime) {
		isMovingByPath = true;
		targetObject.gameObject.transform.localPosition = positions[0];
		currentPosIndex = 1;
		// The time is split by the number of points, not segments: 4 points and moveTime 2 give
		// 0.5 s per segment and 1.5 s of motion over three segments.
		float deltaTime = totalTime / positions.Length;

		for (int i = currentPosIndex; i < positions.Length; i++) {
			yield return StartCoroutine(MoveTo(positions[i - 1], positions[i], deltaTime));
		}
		
		isMovingByPath = false;
	}

	private IEnumerator MoveTo(Vector3 currentPos, Vector3 pos, float times) {
		float moveSpeed = 1.0f / times;
		float distance = 0.0f;
		while (distance < 1.0f) {
			distance += Time.deltaTime * moveSpeed;
			targetObject.transform.localPosition = Vector3.Lerp(currentPos, pos, distance);
			yield return null;
		}
	}
}
