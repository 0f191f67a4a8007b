/*
 * Promo code entry alert. Tapping the field opens the on-screen keyboard. Update copies the text
 * upper-cased and capped at 16 characters into the field label, and lifts the alert while the
 * keyboard is active. Hiding the alert opens the buy-coins or the bonus alert depending on
 * isSuccess.
 */
using UnityEngine;
public class AlertPromo : AlertBase {
	
	public GKObject enter;
	public GKObject promoField;
	public GKText fieldText;
	public GKText gktitle;
	public GKText gkok;
	
	public AlertBonus bonus;
	
    public AlertBuyCoins buyCoins;
	
	protected string titleError;
	protected string messageError;
	protected string[] buttonTitles;
	protected TouchScreenKeyboard keyboard;
	protected bool gkTextHidden;
	protected bool isSuccess;
    protected bool keyboardOpen;
	
	void Start () {
		isHide = true;
		promoField.onTap += delegate(GKBase a, int b) {
			Singleton<iOSBinding>.instance.Log ("keyboard called");
			// The keyboard is created once, seeded with the field's current text, and only
			// reactivated on later taps.
			if (keyboard == null)
					keyboard = TouchScreenKeyboard.Open(fieldText.text, TouchScreenKeyboardType.ASCIICapable, false, false, false);
			if (keyboard.active == false)
				keyboard.active = true;
		};
		
		enter.onTap += delegate(GKBase a, int b) {
			playBtnClickMusic();
		};
		
		onHide += OnHide;
	}
	
	/// <summary>
	/// After the base hide, isSuccess picks the next alert: buy-coins when false, bonus when true.
	/// OnEnable resets it to false.
	/// </summary>
	public override void Hide() {
		base.Hide ();
		if (isSuccess == false)
            buyCoins.Open(false);
		else
			bonus.Open (false);
	}

	protected void OnHide () {
		if (keyboard != null)
			keyboard.active = false;
	}
	
	void OnEnable () {
        keyboardOpen = false;
		isSuccess = false;
		
		CoreText sharedText = CoreText.sharedObject ();
		
		gktitle.text = sharedText.getCurrentLocale ("main_promo_title");
		gktitle.ForceUpdateMesh ();
		
		gkok.text = sharedText.getCurrentLocale ("main_promo_ok");
		gkok.ForceUpdateMesh ();
		
	}
	
	void OnDisable () {
	}
	
	void Update () {
		
		if (keyboard != null) {
			// keyboardOpen records the last seen keyboard state, so the alert moves up 1 unit once
			// when the keyboard appears and back down once when it goes.
			if (keyboard.active == true && keyboardOpen == false)
            {
				Tween.MoveTo(gameObject, "y", transform.position.y + 1.0f, "time", 0.01f);
				keyboardOpen = true;
			}
			else if (keyboard.active == false && keyboardOpen == true)
            {
				Tween.MoveTo(gameObject, "y", transform.position.y - 1.0f, "time", 0.01f);
				keyboardOpen = false;
			}
            
            
            if (keyboard.text.Equals(string.Empty) == false && gkTextHidden == true)
				CustomFunctions.SetActiveRecursively(fieldText.gameObject,true);
			
			// Runs only when the upper-cased input differs from the label; typing "promo12" shows
			// "PROMO12". Input over 16 characters is cut back on the keyboard itself, and an empty
			// input hides the label and sets gkTextHidden.
			if (keyboard.text.ToUpper().Equals(fieldText.text) == false)
			{
				if (keyboard.text.Length > 16)
				   keyboard.text = keyboard.text.Substring(0, 16);
				fieldText.mesh = null;
				fieldText.text = keyboard.text.ToUpper();
				fieldText.ForceUpdateMesh();
				if (keyboard.text.Equals(string.Empty)) {
					CustomFunctions.SetActiveRecursively(fieldText.gameObject,false);
					gkTextHidden = true;
				}
                else if (gkTextHidden)
                {
					gkTextHidden = false;
					CustomFunctions.SetActiveRecursively(fieldText.gameObject,true);
				}
			}
		}
	}
}
