/*
 * Drives a mouse that shuttles across the pop-up and plays the game's sounds. SpawnMouse creates
 * the mouse under "PIB". Update starts a move whenever isLeft or isRight is set, and each move's
 * completion sets the opposite flag. Static missCount, raised by FallDownScript, and isCought, set
 * by HatCollider, are polled every frame for sounds and hiding. Sound paths join the current
 * language, the current book and a clip name.
 */
using UnityEngine;
using System.Collections;
using System;

public class MouseSpawner : MonoBehaviour {

	public Transform mousePrefab;
	public static MouseSpawner _ptr;
	private Transform mouse;
	public bool isLeft = true;
	public bool isRight;
	bool isBack;
	bool isForward;

	float mouseSpeed = 1f;
	/// <summary>
	/// Restart positions after hiding: a mouse about to run left starts at x 6.8, one about to run
	/// right at x -7.9.
	/// </summary>
	Vector3 startPosToLeft = new Vector3(6.8f, -5.1f,-1.45f);
	Vector3 startPosToRight = new Vector3(-7.9f, -5.1f, -1.45f);

	private bool toHideLeft;
	private bool toHideRight;
	public static int missCount;
	public static bool isCought;
	public string hatMissSound;
	public string mouseSound;
	public string mouseCaughtSound;
	public string[] pussMissSpeach;
	private bool delay;

	void Awake(){
		_ptr = this;
	}


	// Use this for initialization
	void Start () {
		toHideLeft = false;
	}
	
	// Update is called once per frame
	void Update () {
	
		if(FallDownScript.isDestroyed){
			FallDownScript.isDestroyed = false;
			PlaySound(LanguagesManager.sharedObject().currentLanguage+"/"+Singleton<BooksManager>.instance.currentBook+"_sounds/"+hatMissSound);
			// The miss sound plays on every miss, but a voice line plays only when no hide is
			// pending and none played in the last 3 seconds (see Delay).
			if(!toHideLeft && !toHideRight && !delay){
				PlayVoice(LanguagesManager.sharedObject().currentLanguage+"/"+Singleton<BooksManager>.instance.currentBook+"_sounds/"+
				          pussMissSpeach[UnityEngine.Random.Range(0, 3)]);
				delay = true;
				StartCoroutine(Delay());
			}
		}

		if(isCought){
			isCought = false;
			PlaySound(LanguagesManager.sharedObject().currentLanguage+"/"+Singleton<BooksManager>.instance.currentBook+"_sounds/"+mouseCaughtSound);
		}
		// At 4 misses the next leftward run ends hidden, and Wait then raises missCount to 5 so
		// this test stops firing. At 9 misses a rightward run hides, and Wait resets missCount to
		// 0, restarting the cycle.
		if(missCount == 4)
			toHideLeft = true;
		else if(missCount == 9)
			toHideRight = true;

		// The flag is cleared before the move so the tween starts only once; its completion sets
		// the next flag.
		if(mouse)
			if(isLeft){
				isLeft=false;
				moveToLeft(mouse);
			} else if(isRight){
				isRight=false;
				moveToRight(mouse);
			}
	}

	protected void PlayVoice(string path)
	{
		CoreAudio voice = new CoreAudio();
		voice.AudioLoop = false;
		voice.Load(path, this.gameObject, false);
		voice.Play();
	}

	protected void PlaySound(string path)
	{
		// A throwaway object carries each sound and is destroyed after one second, while voices
		// load onto this object.
		GameObject t = new GameObject();
		CoreAudio voice = new CoreAudio();
		voice.AudioLoop = false;
		voice.Load(path, t, false);
		voice.Play();
		Destroy(t, 1.0f);
	}


	private IEnumerator Wait(Transform trans, string dir) {
		yield return new WaitForSeconds(2);
		if(dir == "left"){
			toHideLeft = false;
			isRight = true;
			missCount++;
		} else {
			toHideRight = false;
			isLeft = true;
			missCount = 0;
		}
	}

	private IEnumerator Delay() {
		yield return new WaitForSeconds(3);
		delay = false;
	}


	private void moveToLeft(Transform trans){
		trans.gameObject.SetActive(true);
		// Runs left to x -7.6 in mouseSpeed seconds. On arrival it either hides, waiting two
		// seconds at startPosToRight, or flips x scale to -0.9 and sets isRight.
		Tween.MoveTo(trans, "position", new Vector3(-7.6f,-5f,-2),"time", mouseSpeed, "ease", Tween.Ease.Linear, 
		             "oncomplete", ()=>{
			
			if(toHideLeft){
				PlaySound(LanguagesManager.sharedObject().currentLanguage+"/"+Singleton<BooksManager>.instance.currentBook+"_sounds/"+mouseSound);
				trans.gameObject.SetActive(false);
				trans.localPosition = startPosToRight;
				Singleton<iOSBinding>.instance.Log ("HIDE_____");
				StartCoroutine(Wait(trans, "left"));
				trans.transform.localScale = new Vector3(-0.9f, trans.localScale.y, trans.localScale.z);
			}else{
				isRight=true;
				trans.transform.localScale = new Vector3(-0.9f, trans.localScale.y, trans.localScale.z);
			}
		});
	}
	
	private void moveToRight(Transform trans){
		trans.gameObject.SetActive(true);
		// Mirror of moveToLeft: it ends at x 7.9, hides to startPosToLeft or flips scale to 0.9
		// and sets isLeft.
		Tween.MoveTo(trans, "position", new Vector3(7.9f,-5.0f,-2),"time", mouseSpeed, "ease", Tween.Ease.Linear, "oncomplete", ()=>{
			if(toHideRight){
				PlaySound(LanguagesManager.sharedObject().currentLanguage+"/"+Singleton<BooksManager>.instance.currentBook+"_sounds/"+mouseSound);
				trans.gameObject.SetActive(false);
				trans.localPosition = startPosToLeft;

				Singleton<iOSBinding>.instance.Log ("HIDE_____");
				StartCoroutine(Wait(trans, "right"));
				trans.transform.localScale = new Vector3(0.9f,trans.localScale.y, trans.localScale.z);
			}else{
				isLeft=true;
				trans.transform.localScale = new Vector3(0.9f, trans.localScale.y, trans.localScale.z);
			}
		});
	}


	private void moveBack(){

	}
	private void moveForward(){
		
	}
	public static void SpawnMouse(){
		// Requires Awake to have set _ptr and an object named "PIB" to parent under.
		Transform mouse = (Transform) Instantiate(_ptr.mousePrefab, _ptr.transform.position, _ptr.transform.rotation);
		mouse.gameObject.transform.parent = GameObject.Find("PIB").gameObject.transform;
		_ptr.mouse = mouse;
	}
	public static void destroyMouse(){
		if (_ptr.mouse != null) {
			Destroy(_ptr.mouse.gameObject);
			
		} 
		// The direction flags are reset so the next spawned mouse runs left; missCount and the
		// hide flags are left unchanged.
		_ptr.isLeft = true;
		_ptr.isRight = false;
		
	}

}
