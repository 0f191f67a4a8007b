/*
 * Makes a tree talk when its object is pressed and released. Each accepted tap plays the next
 * entry of onTapSounds, under the current language folder, on a fresh CoreAudio instance, and runs
 * the Eyes and Speak clips until the sound ends. SayOnBuy plays the parentsGateSounds in sequence
 * through a coroutine in the same way. CompleteAnimation resets both clips, stops the audio and
 * cancels pending Invokes; Update calls it every frame while blocked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class TreeAnim : EnvironmentBase {
	public GameObject go;

	private bool click = false;
	public bool clicked = false;

	/// <summary>
	/// Set to OnTreeTap in Start, so a release over go calls that method through this field.
	/// </summary>
	public TreeTap onTreeTap;
	private int currentSound = 0;

	public string[] parentsGateSounds;
	protected CoreAudio audioClip;
	public string[] onTapSounds;

	private AnimationFrames[] af;
	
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

	void Start(){
		currentSound = 0;
		this.onTreeTap = OnTreeTap;

		System.Random rand = new System.Random();
		string tempString = string.Empty;
		int i = onTapSounds.Length;

		// Reorders onTapSounds once at start by swapping each position with a randomly drawn one,
		// so the tap order is shuffled per run. With a single sound, Next(0, 0) returns 0 and
		// nothing moves.
		for(int t = 0; t < onTapSounds.Length; t++) {
			int j = rand.Next(0, i-1);
			tempString = onTapSounds[j];
			onTapSounds[j] = onTapSounds[t];
			onTapSounds[t] = tempString;
		}
		af = go.GetComponents<AnimationFrames>();
	}

	void updateTree () {
		foreach (AnimationFrames item in af) {
			if (item.AnimationName == "Eyes"){
				item.resetAnimation();
			}
			if (item.AnimationName == "Speak"){
				item.resetAnimation();
				item.playStop = true;
				item.loop = true;
			}
		}
	}
	
	void Update () {
		if (isBlocked){
			CompleteAnimation();
			return;
		}

		if (Input.GetMouseButtonDown(0)) {			
			if (chekTap()){
				foreach (AnimationFrames item in af) {
					if (item.isAnimated){
						// Only a running Speak clip blocks a new press; Eyes running alone does
						// not.
						if (item.AnimationName == "Speak")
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
				if (this.onTreeTap != null){
					this.onTreeTap();
				}
				clicked = true;
			}
			click = false;
		}
	}
	protected void OnTreeTap() {

		audioClip = new CoreAudio ();

		LanguagesManager manager = LanguagesManager.sharedObject ();

		// currentSound wraps to 0 after the last entry, so taps cycle through the shuffled list. A
		// null or empty list makes taps silent.
		if (onTapSounds != null && onTapSounds.Length > currentSound) {
			string path = CustomFunctions.CombinePath (manager.currentLanguage, onTapSounds [currentSound]);

			audioClip.Load (path, gameObject, false);
			if (audioClip != null) {
				audioClip.AudioLoop = false;
				audioClip.Play ();
				StartAnimation ();
				// CompleteAnimation is scheduled for the clip's length, which ends the Speak loop
				// set in updateTree when the sound finishes.
				Invoke ("CompleteAnimation", audioClip.AudioLength);
				
				currentSound++;

				if (onTapSounds.Length <= currentSound) {
					currentSound = 0;
				}
			}
		}
	}

	public void SayOnBuy() {
		StartCoroutine(sayOnBuy());
	}
	
	protected System.Collections.IEnumerator sayOnBuy() {
		audioClip = new CoreAudio ();
		LanguagesManager manager = LanguagesManager.sharedObject ();

		if (parentsGateSounds != null) {
			foreach (string str in parentsGateSounds) {
				string soundPath = CustomFunctions.CombinePath (manager.currentLanguage, str);
				
				audioClip.Load (soundPath, gameObject, false);
				if (audioClip != null) {
					audioClip.AudioLoop = false;
					audioClip.Play ();
					StartAnimation ();
					Invoke ("CompleteAnimation", audioClip.AudioLength);
					
					// The coroutine waits out each clip's length before loading the next path into
					// the same CoreAudio object.
					yield return new WaitForSeconds (audioClip.AudioLength);
				}
			}
		}
	}

	public void StartAnimation(){
		updateTree();
	}

	public void CompleteAnimation(){
		foreach (AnimationFrames item in af) {
			if (item.AnimationName == "Eyes"){
				item.resetAnimation();
			}
			if (item.AnimationName == "Speak"){
				item.resetAnimation();
			}
		}
		if (audioClip != null) {
			audioClip.Stop ();
		}
		// CancelInvoke with no arguments drops every pending Invoke on this component, including a
		// CompleteAnimation scheduled for a later sound.
		CancelInvoke ();
	}
}
