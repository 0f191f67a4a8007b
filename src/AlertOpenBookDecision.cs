/*
 * Confirmation dialog that asks whether to spend a number of coins to open a book, sliding in and
 * out over a background texture that fades. Show fills in the localized texts, saves gkpixel's
 * current tap handler and removes it, then fades the pixel in. Hide slides the dialog off, and
 * when the position tween ends it runs the yes or no callback, or only restores the saved state.
 * The yes and no delegates are built once in Awake and reused on every Hide.
 */
using UnityEngine;
using System;

public class AlertOpenBookDecision : UnityEngine.MonoBehaviour
{
	public AlertBase baseAlert;
	
	public UILabel text;
	public UIButton yesButton;
	public UIButton noButton;
	
	public UITexture pixel;
	
	public Action onYesButton;
	public Action onNoButton;
	
	public GKObject gkpixel;
	
	public UIGrid buttonsGrid;
	
	public UILabel yesText;
	public UILabel noText;
	
	private EventDelegate onYesButtonPress;
	private EventDelegate onNoButtonPress;
	private TweenPosition tp;
	
	private CoreText sharedText;
	
	/// <summary>
	/// Holds gkpixel's tap handler while the dialog is up, so taps on the object behind it do
	/// nothing; it is put back and cleared when the dialog finishes hiding.
	/// </summary>
	private GKTapEvent tempGkEvent;
	
	private void Awake()
	{
		sharedText = CoreText.sharedObject();
		
		pixel.gameObject.SetActive(false);
        // When the pixel has a UIEventTrigger, tapping it dismisses the dialog without running
        // either callback.
        UIEventTrigger trigger = pixel.gameObject.GetComponent<UIEventTrigger>();
        if (trigger != null)
        {
            trigger.onClick.Add(new EventDelegate(() =>
			{
                Hide();
            }));
        }
		
		// Runs as the finish handler of the hide tween, so the user callback fires after the
		// slide-out; it then removes itself from tp so that a later plain Hide does not run it
		// again.
		onYesButtonPress = new EventDelegate(() =>
		{
			if (onYesButton != null) onYesButton();
			pixel.gameObject.SetActive(false);
			tp.RemoveOnFinished(onYesButtonPress);
			gkpixel.onTap = tempGkEvent;
			tempGkEvent = null;
		});
		
		onNoButtonPress = new EventDelegate(() =>
		{
			if (onNoButton != null) onNoButton();
			pixel.gameObject.SetActive(false);
			tp.RemoveOnFinished(onNoButtonPress);
			gkpixel.onTap = tempGkEvent;
			tempGkEvent = null;
		});
		
		yesButton.onClick.Add(new EventDelegate(() =>
		{
			Hide(onYesButtonPress);
		}));
		
		noButton.onClick.Add(new EventDelegate(() =>
		{
			Hide(onNoButtonPress);
		}));
	}
	
	public void Show(int coinsToSpend)
	{
		baseAlert.playBgMusic();
		
		// "@COINS" in the localized text becomes the count, so 30 puts "30" in its place.
		text.text = sharedText.getCurrentLocale("alert_openbook_decision_text").Replace("@COINS", coinsToSpend.ToString());
		yesText.text = sharedText.getCurrentLocale("alert_openbook_decision_ok_text");
		noText.text = sharedText.getCurrentLocale("alert_openbook_decision_no_text");

		buttonsGrid.repositionNow = true;
		buttonsGrid.Reposition();
		
		tempGkEvent = gkpixel.onTap;
		gkpixel.onTap = null;
		
		pixel.gameObject.SetActive(true);
		pixel.alpha = 0;
		TweenAlpha.Begin(pixel.gameObject, 0.5f, 1);
		// Slides to y 0 at z 350 in 0.5 seconds; Hide sends it to y -6000 at the same z.
		TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(0, 0f, 350f));
	}
	
	public void Hide(EventDelegate onFinished = null)
	{
		baseAlert.playBgMusic();
		
		pixel.alpha = 1;
		TweenAlpha.Begin(pixel.gameObject, 0.5f, 0);
		tp = TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(0, -6000f, 350f));
		
		if (onFinished != null)
		{
			tp.SetOnFinished(onFinished);
		}
		else
		{
			// hidePixel is declared before it is assigned so the lambda can remove itself from tp.
			// The tap handler is restored only if one was saved.
			EventDelegate hidePixel = null;
			hidePixel = new EventDelegate(() =>
			{
				pixel.alpha = 0;
				pixel.gameObject.SetActive(false);
				if (tempGkEvent != null)
				{
					gkpixel.onTap = tempGkEvent;
					tempGkEvent = null;
				}

				if(hidePixel != null)
				tp.RemoveOnFinished(hidePixel);
			});
			
			tp.SetOnFinished(hidePixel);
		}
	}
}
