/*
 * Small dialog for when there are not enough coins, with a buy button on the left and a free coins
 * button on the right. It slides in over a background texture that fades. Show writes the missing
 * coin count into the localized text, sets whether the right button is visible and lays out the
 * grid and both tables again. It also saves gkpixel's tap handler and removes it, so taps behind
 * the dialog do nothing. Hide slides it away, and when the position tween ends it runs the left or
 * right callback, or, after a tap on the pixel, only restores the background and the tap handler.
 */
using UnityEngine;
using System;

public class AlertSmallInform : UnityEngine.MonoBehaviour
{
	public AlertBase baseAlert;
	
	public UILabel text;

	public UILabel buyCoinsText;
	public UILabel getFreeCoinsText;

	public UIButton leftButton;
    public UIButton rightButton;
	
	public UITexture pixel;
	
	public Action onLeftButton;
    public Action onRightButton;
	
	public GKObject gkpixel;
	
	public UIGrid buttonsGrid;
	public UITable buyCoinsTable;
	public UITable getFreeCoinsTable;
	
	private EventDelegate onLeftButtonPress;
    private EventDelegate onRightButtonPress;
	private TweenPosition tp;
	
	private CoreText sharedText;
	
	/// <summary>
	/// Saved in Show and written back to gkpixel.onTap when the dialog finishes hiding, then
	/// cleared.
	/// </summary>
	private GKTapEvent tempGkEvent;
	
	protected LanguagesManager manager;
	
	private void Awake()
	{
		manager = LanguagesManager.sharedObject();
		sharedText = CoreText.sharedObject();
		
		pixel.gameObject.SetActive(false);
        UIEventTrigger trigger = pixel.gameObject.GetComponent<UIEventTrigger>();
        if (trigger != null)
        {
            // When the pixel has a UIEventTrigger, tapping it dismisses the dialog without running
            // either button callback.
            trigger.onClick.Add(new EventDelegate(() =>
			{
                Hide();
            }));
        }
		
		// Runs as tp's finish handler after Hide, so onLeftButton fires once the slide-out is
		// done; it then removes itself from tp so that the next plain Hide does not fire it.
		onLeftButtonPress = new EventDelegate(() =>
		{
			if (onLeftButton != null) onLeftButton();
			pixel.gameObject.SetActive(false);
			tp.RemoveOnFinished(onLeftButtonPress);
			gkpixel.onTap = tempGkEvent;
			tempGkEvent = null;
		});
		
		onRightButtonPress = new EventDelegate(() =>
		{
			if (onRightButton != null) onRightButton();
			pixel.gameObject.SetActive(false);
			tp.RemoveOnFinished(onRightButtonPress);
			gkpixel.onTap = tempGkEvent;
			tempGkEvent = null;
		});
		
		leftButton.onClick.Add(new EventDelegate(() =>
		{
			Hide(onLeftButtonPress);
		}));
		
		rightButton.onClick.Add(new EventDelegate(() =>
		{
			Hide(onRightButtonPress);
		}));
	}
	
	public void Show(int notEnoughCoins)
	{
		baseAlert.playBgMusic();
		
		// "@COINS" becomes the missing amount, so 20 puts "20" into the text.
		text.text = sharedText.getCurrentLocale("alert_not_enough_coins_text").Replace("@COINS", notEnoughCoins.ToString());
		buyCoinsText.text = sharedText.getCurrentLocale("alert_not_enough_coins_buy_text");
		getFreeCoinsText.text = sharedText.getCurrentLocale("alert_not_enough_coins_getfree_text");
		// The free-coins button is hidden inside a book or for English; otherwise it is shown.
		if(Book.currentBook != null || manager.currentLanguage == "en")
		{
			rightButton.gameObject.SetActive(false);
		}
		else
		{
			rightButton.gameObject.SetActive(true);
		}
		
		// The layouts are refreshed after the right button is toggled and the labels change, so
		// the grid closes the gap of a hidden button and the tables fit the new text.
		buttonsGrid.repositionNow = true;
		buttonsGrid.Reposition();
		buyCoinsTable.repositionNow = true;
		buyCoinsTable.Reposition();
		getFreeCoinsTable.repositionNow = true;
		getFreeCoinsTable.Reposition();
		
		tempGkEvent = gkpixel.onTap;
		gkpixel.onTap = null;
		
		pixel.gameObject.SetActive(true);
		pixel.alpha = 0;
		TweenAlpha.Begin(pixel.gameObject, 0.5f, 1);
		// Slides to y 0 at z 350 in 0.5 seconds; Hide moves it to y -6000 at the same z.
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
			// Declared before it is assigned so the lambda can remove itself from tp once it has
			// run; here the tap handler is restored without checking for null.
			EventDelegate hidePixel = null;
			hidePixel = new EventDelegate(() =>
			{
				pixel.alpha = 0;
				pixel.gameObject.SetActive(false);
				gkpixel.onTap = tempGkEvent;
				tempGkEvent = null;

				if(hidePixel != null)
				tp.RemoveOnFinished(hidePixel);
			});
			
			tp.SetOnFinished(hidePixel);
		}
	}
}
