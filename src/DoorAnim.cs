/*
 * Toggles a door each time the object in go is pressed and released, restarting its
 * AnimationFrames clips by name. It plays the ps particles on opening and stops them on closing.
 * Update pairs the press and release through click, then calls updateDoor, which flips open.
 * Between taps, Update watches the frames of the Open and Close clips to reset the Light clip.
 */
using UnityEngine;


public class DoorAnim : EnvironmentBase {
	public GameObject go;

	private bool click = false;
	public bool clicked = false;

	public GameObject ps;

	/// <summary>
	/// Names the action of the next tap, not the door's current state: it starts true, so the first
	/// tap opens.
	/// </summary>
	private bool open = true;

	private bool shutdownlight = false;
	private bool turnonlight = false;

	public bool chekTap()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit)) {
			GameObject tappedObject = hit.collider.gameObject;
			if (tappedObject == go) {
				return true;
			}
			return false;
		}
		return false;
	}

	void updateDoor () {
		AnimationFrames[] af = go.GetComponents<AnimationFrames>();
				
		foreach (AnimationFrames item in af) {
			if (open){
				if (item.AnimationName == "Open"){
					item.resetAnimation();
					item.playStop = true;
					ps.GetComponent<ParticleSystem>().Play();
				}
				if (item.AnimationName == "Close"){
					item.resetAnimation();
				}
			} else {
				if (item.AnimationName == "Open"){
					item.resetAnimation();
				}
				if (item.AnimationName == "Close"){
					item.resetAnimation();
					item.playStop = true;
					ps.GetComponent<ParticleSystem>().Stop();
				}
			}
		}

		open = !open;
	}

	void Update () {
		if (isBlocked)
			return;

		if (open){
			foreach (AnimationFrames item in go.GetComponents<AnimationFrames>()) {
				// Frame 8 of Close latches shutdownlight, and frame 3 of Open latches turnonlight.
				// The Light clip is reset in the same loop if it comes later in the component
				// order, otherwise on the next frame.
				if (item.AnimationName == "Close" && item.curFrame == 8){
					shutdownlight = true;
				}
				if (item.AnimationName == "Light" && shutdownlight){
					item.resetAnimation();
					shutdownlight = false;
				}
			}
		} else {
			foreach (AnimationFrames item in go.GetComponents<AnimationFrames>()) {
				if (item.AnimationName == "Open" && item.curFrame == 3){
					turnonlight = true;
				}
				if (item.AnimationName == "Light" && turnonlight){
					item.resetAnimation();
					item.playStop = true;
					turnonlight = false;
				}
			}
		}
				
		if (Input.GetMouseButtonDown(0)) {
			if (chekTap()){
				foreach (AnimationFrames item in go.GetComponents<AnimationFrames>()) {
					// Any running clip except Light makes the press do nothing.
					if (item.isAnimated){
						if (item.AnimationName == "Light")
							continue;
						return;
					}
				}
				click = true;
			} else {
				click = false;
				clicked = false;
			}
		}

		if (Input.GetMouseButtonUp(0) && click){
			if (chekTap()){
				updateDoor();
				clicked = true;
			}
			click = false;
		}
	}
}
