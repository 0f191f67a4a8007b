/*
 * Alternates between two heads of a dragon on each accepted press and release over go. Each tap
 * loads one of two sounds into the shared MainMenu.mainMenu.dragonMusic player and plays it after
 * a short Invoke delay. It also restarts the head clips so that either Head2 or Head3 gets
 * playStop. currenHead flips after every call, so taps cycle center, right, center.
 */
using UnityEngine;


public class GorinichAnim : EnvironmentBase{
	public GameObject go;
	
	private bool click = false;
	public bool clicked = false;

	public string centerHeadMusic;
	public string rightHeadMusic;
	
	private AnimationFrames[] af;
	
	/// <summary>
	/// 0 selects the center head, Head2 with centerHeadMusic; any other value selects Head3 with
	/// rightHeadMusic.
	/// </summary>
	protected int currenHead = 0;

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

	private void playSound(){
		MainMenu.mainMenu.dragonMusic.AudioLoop = false;
		MainMenu.mainMenu.dragonMusic.Play();
	}
		
	void updateGorinich () {
		// isBlocked is checked here rather than in Update, so while blocked a tap still sets
		// clicked but changes nothing else.
		if (isBlocked)
			return;

		if (MainMenu.mainMenu.dragonMusic == null) {
			MainMenu.mainMenu.dragonMusic = new CoreAudio();
		}

		if (currenHead == 0){
			MainMenu.mainMenu.dragonMusic.Load (centerHeadMusic, this.gameObject, false);
			
			// playSound plays whatever is loaded when it fires: 0.1 s later for the center head,
			// 0.5 s later for the right.
			Invoke ("playSound", 0.1f);
		} else {			
			MainMenu.mainMenu.dragonMusic.Load (rightHeadMusic, this.gameObject, false);
						
			Invoke ("playSound", 0.5f);
		}
		
		foreach (AnimationFrames item in af) {
			
			if (item.AnimationName == "Stand"){
				item.resetAnimation();
			}
			
			switch (currenHead){
			case 0: {
				if (item.AnimationName == "Head2"){
					item.resetAnimation();
					item.playStop = true;
				}
				if (item.AnimationName == "Head3"){
					item.resetAnimation();
				}
				break;
			}
			default: {
				if (item.AnimationName == "Head2"){
					item.resetAnimation();
				}
				if (item.AnimationName == "Head3"){
					item.resetAnimation();
					item.playStop = true;
				}
				break;
			}
			}
		}
		
		currenHead = (currenHead == 1) ? 0 : 1;
	}
		
	void Update () {
		if (Input.GetMouseButtonDown(0)) {			
			if (chekTap()){
				foreach (AnimationFrames item in af) {
					if (item.isAnimated){
						// Only a running Head2 or Head3 blocks a press; other clips such as Stand
						// may still be playing.
						if (item.AnimationName != "Head2" && item.AnimationName != "Head3")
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
				updateGorinich();
				clicked = true;
			}
			click = false;
		}
	}
}
