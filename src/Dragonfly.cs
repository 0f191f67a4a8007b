/*
 * Marks itself unblocked at start, then resets and flags with playStop every AnimationFrames clip
 * on daf.
 */
using UnityEngine;

public class Dragonfly : EnvironmentBase {

	public GameObject daf;

	void Start () {
		isBlocked = false;

		foreach (AnimationFrames item in daf.GetComponents<AnimationFrames>()) {
			item.resetAnimation();
			item.playStop = true;
		}
	}
}
