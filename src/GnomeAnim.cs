/*
 * Plays a gnome routine when the object in go is pressed and released, pairing the two through the
 * click flag. A release restarts six named clips, setting playStop only on Kolokolchik and
 * StandUp. It also starts a three-part sound chain on the shared MainMenu.mainMenu.gnomMusic
 * player: out, then stay, then in. Each step is scheduled with Invoke from the length of the clip
 * before it.
 */
using UnityEngine;


public class GnomeAnim : EnvironmentBase{
	public GameObject go;
	
	public string outMusic;
	public string inMusic;
	public string stayMusic;

	private bool click = false;
	public bool clicked = false;

	/// <summary>
	/// Filled once in Start, so AnimationFrames components added to go later are not seen.
	/// </summary>
	private AnimationFrames[] af;

	public void Start(){
		af = go.GetComponents<AnimationFrames>();
	}
	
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

	void updateGnome () {
		foreach (AnimationFrames item in af) {
			if (item.AnimationName == "Kolokolchik"){
				item.resetAnimation();
				item.playStop = true;
			}
			if (item.AnimationName == "Stand"){
				item.resetAnimation();
			}
			if (item.AnimationName == "HideHands"){
				item.resetAnimation();
			}
			if (item.AnimationName == "SitDown"){
				item.resetAnimation();
			}
			if (item.AnimationName == "ShowHands"){
				item.resetAnimation();
			}
			if (item.AnimationName == "StandUp"){
				item.resetAnimation();
				item.playStop = true;
			}
		}
	}
	
	void Update () {
		if (isBlocked)
			return;

		if (Input.GetMouseButtonDown(0)) {			
			if (chekTap()){
				foreach (AnimationFrames item in af) {
					// A clip of any name still running makes the press do nothing, leaving click
					// as it was.
					if (item.isAnimated){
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
				playAnimationMusicOut();
				updateGnome();
				clicked = true;
			}
			click = false;
		}
	}

	protected void playAnimationMusicOut(){
		if (MainMenu.mainMenu.gnomMusic == null) {
			MainMenu.mainMenu.gnomMusic = new CoreAudio();
		}
		
		MainMenu.mainMenu.gnomMusic.Load(outMusic, this.gameObject, false);
		MainMenu.mainMenu.gnomMusic.AudioLoop = false;
		MainMenu.mainMenu.gnomMusic.Play();
		// The next step waits the clip's length plus half a second, so after a 2 s out clip the
		// stay sound starts 2.5 s later. AudioLength is read after Load, so it is the out clip's
		// length.
		Invoke("playAnimationMusicStay", MainMenu.mainMenu.gnomMusic.AudioLength + 0.5f);
	}

	protected void playAnimationMusicStay(){
		if (MainMenu.mainMenu.gnomMusic == null) {
			MainMenu.mainMenu.gnomMusic = new CoreAudio();
		}
		
		MainMenu.mainMenu.gnomMusic.Load(stayMusic, this.gameObject, false);
		MainMenu.mainMenu.gnomMusic.AudioLoop = false;
		MainMenu.mainMenu.gnomMusic.Play();
		// The pause before the in sound is longer, 2.3 s past the end of the stay clip.
		Invoke("playAnimationMusicIn", MainMenu.mainMenu.gnomMusic.AudioLength + 2.3f);
	}


	protected void playAnimationMusicIn(){
		if (MainMenu.mainMenu.gnomMusic == null) {
			MainMenu.mainMenu.gnomMusic = new CoreAudio();
		}
		
		MainMenu.mainMenu.gnomMusic.Load(inMusic, this.gameObject, false);
		MainMenu.mainMenu.gnomMusic.AudioLoop = false;
		MainMenu.mainMenu.gnomMusic.Play();
	}
}
