/*
 * Parent gate alert that spells out three different random digits as localized words and expects
 * them entered on a digit pad. OnEnable draws the code and resets progress, and OnOpen calls it
 * again on every open. Outside a book, a correct entry hides the alert, and OnHide then runs
 * onSuccess. Inside a book, OnClose runs onSuccess only after a correct entry and onFailed
 * otherwise. A wrong entry draws a new code.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlertParentControl : AlertBase {
	
	public GKText gktitle;
	
	public GKText gksubtitle;
	
	public GKText gkcode;
	
	public GKText gkanswer;
	
	public GKObject[] numbers;
	
	public AlertOptions options;
	
	/// <summary>
	/// When true, a correct code does not hide the alert; success is reported from OnClose instead.
	/// </summary>
	public bool isInsideBook;
	
	protected int[] codeNumbers;
	
	protected int choiceNumber;
	
	protected int count;
	
	protected bool isRight;
	
	public string digitTapSound = "music/sfx/numbers";
	
	public string buyBookSpeechSound = "music/sfx/book_buy";
	
	public bool withFace = false;
	
	public string alertBgWithFace;
	
	public Vector2 scaleWithBg = Vector2.zero;
	
	public AnimatedTreeOnAlert animatedTree;
	
	public AlertCallback onSuccess;
	public AlertCallback onFailed;
	
	/// <summary>
	/// Plays digitTapSound once through a new CoreAudio instance per tap; an empty path disables
	/// the sound.
	/// </summary>
	protected void playClickMusic () {
		
		if (digitTapSound != string.Empty) {
            CoreAudio sound = new CoreAudio ();
			sound.AudioLoop = false;
			sound.Load (digitTapSound, gameObject, false);
			sound.Play ();
		}
	}
	
	/// <summary>
	/// Maps a digit 0–9 to its localization key and returns the localized word; codeNumbers only
	/// ever holds values in that range.
	/// </summary>
	protected string getStringRepresentNumber (int number) {
		string returnValue = string.Empty;
		switch (number) {
		case 1:
			returnValue = "main_parentcontrol_one";
			break;
		case 2:
			returnValue = "main_parentcontrol_two";
			break;
		case 3:
			returnValue = "main_parentcontrol_three";
			break;
		case 4:
			returnValue = "main_parentcontrol_four";
			break;
		case 5:
			returnValue = "main_parentcontrol_five";
			break;
		case 6:
			returnValue = "main_parentcontrol_six";
			break;
		case 7:
			returnValue = "main_parentcontrol_seven";
			break;
		case 8:
			returnValue = "main_parentcontrol_eight";
			break;
		case 9:
			returnValue = "main_parentcontrol_nine";
			break;
		case 0:
			returnValue = "main_parentcontrol_zero";
			break;
		}
		
		CoreText sharedText = CoreText.sharedObject ();
		return sharedText.getCurrentLocale (returnValue);
	}

	void Start () {
		handleNumbersTap ();
	}

	void OnEnable () {
		isRight = true;
		count = 0;
		
		CoreText sharedText = CoreText.sharedObject ();
		
		gktitle.text = sharedText.getCurrentLocale ("main_parentcontrol_title");
		gktitle.ForceUpdateMesh ();
		
		gksubtitle.text = sharedText.getCurrentLocale ("main_parentcontrol_subtitle");
		gksubtitle.ForceUpdateMesh ();
		
		// Digits are drawn without replacement from 0..9, so all three differ. For example,
		// indices 4, 6 and 0 give 4, then 7 (the list shifts after 4 is removed), then 0. These
		// show as " four, seven, zero" in the current language.
		codeNumbers = new int[3];
		
		System.Random rand = new System.Random ();
		
		gkcode.text = string.Empty;

		List<int> preList = new List<int>();
		for(int i = 0;i <= 9; i++){
			preList.Add(i);
		}
		for (int i=0; i<codeNumbers.Length; ++i) {
			int rIdx = rand.Next(0,preList.Count);
			codeNumbers[i] = preList[rIdx];
			preList.RemoveAt(rIdx);
			gkcode.text += ((i == 0) ? string.Empty : ",") + " " + getStringRepresentNumber (codeNumbers [i]);
		}			

		gkcode.ForceUpdateMesh ();
		
		gkanswer.text = string.Empty;
		gkanswer.ForceUpdateMesh ();
		
		// Removing before adding keeps exactly one subscription of each handler, because OnOpen
		// calls OnEnable again while the handlers are already subscribed.
		onOpen -= OnOpen;
		onHide -= OnHide;
		onClose -= OnClose;
		onOpen += OnOpen;
		onHide += OnHide;
		onClose += OnClose;
		
	}
	
	void OnDisable () {
		onOpen -= OnOpen;
		onHide -= OnHide;
        onClose -= OnClose;
	}
	
	
	protected void OnOpen () {
		OnEnable ();
        if ((animatedTree != null) && withFace)
        {
			animatedTree.EyesAnimationStart ();
			animatedTree.SayAnimationStart (buyBookSpeechSound);
		}

        Singleton<NotificationCenter>.instance.PostNotification(this, "OnPCOpen");
	}
	
	/// <summary>
	/// Hiding follows a correct entry outside a book, so success is reported here, then cleared so
	/// it fires once. It also stops the face animation and unloads the base texture.
	/// </summary>
	protected void OnHide () {
        Singleton<iOSBinding>.instance.Log("APC Hide");
        if (onSuccess != null)
        {
			onSuccess();
			onSuccess = null;
		}
        if ((animatedTree != null) && withFace)
        {
            animatedTree.StopAnimations();
			withFace = false;
		}
		
		if (texture != null) {
			Resources.UnloadAsset (texture);
			texture = null;
		}
        Singleton<NotificationCenter>.instance.PostNotification(this, "OnPCClose");
		
	}
	
	/// <summary>
	/// onFailed runs on every close that is not a completed correct entry inside a book. Unlike
	/// onSuccess, it is not cleared.
	/// </summary>
	protected void OnClose () {
		if (isInsideBook && isRight && count == 3) {
            if (onSuccess != null)
            {
				onSuccess();
				onSuccess = null;
			}			
		} else if (onFailed != null){
			onFailed();
		}
		if ((animatedTree != null) && withFace) {
			animatedTree.StopAnimations ();
			withFace = false;
		}
		
		if (texture != null) {
			Resources.UnloadAsset (texture);
			texture = null;
		}
        Singleton<NotificationCenter>.instance.PostNotification(this, "OnPCClose");
	}
	
	/// <summary>
	/// The tapped object's position in numbers is taken as its digit, so numbers[i] must be the
	/// button for digit i. Taps after the third are ignored until the code is redrawn.
	/// </summary>
	protected void handleNumbersTap () {
		for (int i=0; i<numbers.Length; ++i) {
			GKObject number = numbers [i];
			if (number != null) {
				number.onTap += delegate(GKBase sender, int tapCount) {
					
					if (count >= codeNumbers.Length) {
						return;
					}
					
					playClickMusic ();
					
					choiceNumber = System.Array.IndexOf (numbers, number);
					// isRight stays true only while every digit so far has matched; one wrong
					// digit keeps it false until OnEnable resets it.
					isRight &= (choiceNumber == codeNumbers [count]);
					
					gkanswer.text += "*";
					
					gkanswer.ForceUpdateMesh ();
					++count;
					if (count == codeNumbers.Length) {
						// Outside a book, a correct code hides the alert; inside a book, a correct
						// code waits for the alert to close; any failed attempt redraws the code.
						if (isRight && count != 0 && false == isInsideBook) {
							Tween.OpacityTo(pixel, "to", 0f, "time", moveTime, "oncomplete", (TweenCallback)delegate {
								if (pixel != null) {
									CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
								}
							});
							Hide();
						}
						else if (!(isRight && isInsideBook))
							OnEnable ();
					}
				};
			}
		}
	}
}
