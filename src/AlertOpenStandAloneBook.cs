/*
 * Shows a localized yes/no prompt. Show stores the yes callback and opens the alert. Both buttons
 * play the click and background music; Yes closes with the stored callback and No closes with
 * none.
 */
using UnityEngine;
using static GameKit;

public class AlertOpenStandAloneBook : AlertBase
{
	public GKText mainText;
	public GKText yesText;
	public GKText noText;
	
	public GKObject Yes;
	public GKObject No;
	
	System.Action onYesTap;
	
	void OnEnable()
	{
		CoreText ct = CoreText.sharedObject();

		mainText.text = ct.getCurrentLocale("main_alert_standalonebook_text");
		yesText.text = ct.getCurrentLocale("main_alerttapjoy_yestext");
		noText.text = ct.getCurrentLocale("main_alerttapjoy_notext");
	
		mainText.ForceUpdateMesh();
		yesText.ForceUpdateMesh();
		noText.ForceUpdateMesh();
	
		Yes.onTap += OnYesTap;
		No.onTap += OnNoTap;
	}
	
	public void Show(bool withpixel, System.Action onYesTap = null)
	{
		this.onYesTap = onYesTap;
		
		Open(withpixel);	
	}
	
	void OnDisable()
	{
		// Assigning null removes every handler on these buttons, including ones added by other
		// code, and OnEnable subscribes again.
		Yes.onTap = null;
		No.onTap = null;
	}
	
	void OnDestroy()
	{
		Yes.onTap = null;
		No.onTap = null;
	}
	
	void OnYesTap(GKBase self, int tapCount)
	{
		playBtnClickMusic();
		playBgMusic();
		Close(onYesTap);
	}
	
	void OnNoTap(GKBase self, int tapCount)
	{
		playBtnClickMusic();
		playBgMusic();
		Close(null);
	}
}
