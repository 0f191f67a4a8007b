/*
 * Each frame reads the accelerometer, caps its length at one and passes it to OnSlope subscribers.
 */
using UnityEngine;

public class AccInput : MonoBehaviour {

	public static event System.Action<Vector3> OnSlope;

	private Vector3 direction;

	void Update() {

		direction = Vector3.zero;

		direction = Input.acceleration;

		if (direction.sqrMagnitude > 1f) {
			direction.Normalize();
		}

		if (OnSlope != null) {
			OnSlope(direction);
		}
	}

}
