/*
 * Shows a bonus reward alert and animates the granting of coins. Show fills the labels according
 * to the bonus type, reads the amount from stored prefs or remote constants, deletes the pref keys
 * that carried a pending bonus, and detaches the background pixel's tap handler. StartGiveBonus
 * runs a chain of NGUI tweens (the chest squashes, swaps to the open chest, and a coin pops up and
 * falls), where each finish handler starts the next stage and the last one starts CountUserCoins.
 * That coroutine counts the label up to the new total, then closes the alert, calls onComplete,
 * restores the tap handler and only then adds the coins to UserData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AlertInviteBonus : AlertBase
{
	public UILabel text;
	public UILabel title;

	public UILabel title_coins;

	public GameObject popUpCoinContainer;
	public UILabel popUpCoin;

	public UILabel userCoins;

	public UISprite openChest;
	public UISprite closedChest;

	public string coinsFallSound;
	public string chestOpenSound;

	protected CoreAudio soundCoin;
	int coinsToGive;

	/// <summary>
	/// Stores the pixel's tap handler while the alert is open; Show clears it, so a pixel tap does
	/// nothing until the close callback restores it.
	/// </summary>
	GKTapEvent tempPixelTap;

	/// <summary>
	/// Invoked in the close callback before the coins are added; callers set it before Show so that
	/// their own alert reopens afterwards.
	/// </summary>
	public Action onComplete;

	/// <summary>
	/// Set once the first tween has started and cleared by CountUserCoins before closing, so a
	/// second StartGiveBonus during the animation exits at once.
	/// </summary>
	bool isBonusGiving;

	public void Show(bool withPixel, InviteBonusType type)
	{
		Debug.Log ("AlertInviteBonus " + type);

		tempPixelTap = pixel.onTap;
		pixel.onTap = null;
		Open (withPixel);
		CoreText coreText = CoreText.sharedObject ();
		popUpCoin.gameObject.SetActive(false);
		openChest.gameObject.SetActive(false);
		closedChest.gameObject.SetActive(true);

		if (type == InviteBonusType.SENDER_BONUS)
		{
			string friendName = Singleton<BookStorePrefs>.instance.GetString("SenderBonusFriendName");
			int friendsCount = Singleton<BookStorePrefs>.instance.GetInt("SenderBonusFriendsCount");
			// When no explicit count was stored, the amount is friendsCount times the VKBonus
			// constant, which itself defaults to 500. Example: 3 friends with no stored count and
			// VKBonus 500 give 1500.
			coinsToGive = Singleton<BookStorePrefs>.instance.GetInt("SenderBonusCoinsCount", friendsCount * ParseConstants.instance.GetInt("VKBonus", 500));
			string coinsString = coinsToGive.ToString();

			title_coins.text = coinsString + "!";
			popUpCoin.text = coinsString;

			title.text = coreText.getCurrentLocale ("main_alert_invite1_bonus_title");

			// Names one friend and counts the rest: with friendsCount 3 the text shows 2 plus the
			// case-inflected word from GetFriendsWithCase, while 1 or fewer uses the one-friend
			// text.
			if ((friendsCount - 1) <= 0)
			{
				text.text = coreText.getCurrentLocale ("main_alert_invite1_onefriend_bonus_text").Replace ("@FRIEND", friendName);
			} else
			{
				text.text = coreText.getCurrentLocale ("main_alert_invite1_bonus_text").Replace("@FRIEND", friendName).Replace("@NUMBER", (friendsCount - 1).ToString() + " " + coreText.getCurrentLocale(CustomFunctions.GetFriendsWithCase(friendsCount - 1)));
			}

			// Deletes the pending sender bonus data and saves, so the prefs no longer hold it.
			Singleton<BookStorePrefs>.instance.DeleteKey("ShowSenderBonusAlert");
			Singleton<BookStorePrefs>.instance.DeleteKey("SenderBonusFriendName");
			Singleton<BookStorePrefs>.instance.DeleteKey("SenderBonusFriendsCount");
			Singleton<BookStorePrefs>.instance.DeleteKey("SenderBonusCoinsCount");
			Singleton<BookStorePrefs>.instance.Save();
		}
		else if (type == InviteBonusType.RECEIVER_BONUS)
		{
			// Falls back to a default name and 500 coins when no receiver data was stored.
			string friendName = Singleton<BookStorePrefs>.instance.GetString("ReceiverBonusFriendName", "Alex");
			int coins = Singleton<BookStorePrefs>.instance.GetInt("ReceiverBonusCoinsCount", 500);
			coinsToGive = coins;
			string coinsString = coinsToGive.ToString();

			popUpCoin.text = coinsString;
			title_coins.text = coinsString + "!";

			title.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_title");
			text.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_text").Replace("@FRIEND", friendName).Replace("@NUMBER", coinsString);

			Singleton<BookStorePrefs>.instance.DeleteKey("ShowReceiverBonusAlert");
			Singleton<BookStorePrefs>.instance.DeleteKey("ReceiverBonusFriendName");
			Singleton<BookStorePrefs>.instance.DeleteKey("ReceiverBonusCoinsCount");
			Singleton<BookStorePrefs>.instance.Save();
		}
		else if (type == InviteBonusType.REGISTRATION_BONUS)
		{
			coinsToGive = ParseConstants.instance.GetInt("regBonus", 500);
			string coinsString = coinsToGive.ToString();
			popUpCoin.text = coinsString;
			title_coins.text = coinsString + "!";

			title.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_title");
			text.text = coreText.getCurrentLocale ("main_bonus_subtitle").Replace ("@NUMBER", coinsString);
		}
		else if (type == InviteBonusType.VIDEO_ADV_BONUS)
		{
			coinsToGive = ParseConstants.instance.GetInt("videoAdvBonus", 100);
			string coinsString = coinsToGive.ToString ();

			title_coins.text = coinsString + "!";
			popUpCoin.text = coinsString;

			title.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_title");
			text.text = coreText.getCurrentLocale ("main_video_adv_bonus_text").Replace ("@NUMBER", coinsString);
		}
		else if (type == InviteBonusType.VKGROUP_JOIN_BONUS)
		{
			coinsToGive = ParseConstants.instance.GetInt("VKGroupJoinBonus", 500);
			string coinsString = coinsToGive.ToString ();

			title_coins.text = coinsString + "!";
			popUpCoin.text = coinsString;

			title.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_title");
			text.text = coreText.getCurrentLocale ("main_vkgroup_bonus_text").Replace ("@NUMBER", coinsString);
		}
		else if (type == InviteBonusType.APP_INSTALL_BONUS)
		{
			string appName = Singleton<BookStorePrefs>.instance.GetString("APP_INSTALL_APPNAME");
			coinsToGive = Singleton<BookStorePrefs>.instance.GetInt("APP_INSTALL_COINS_BONUS");
			string appPackage = Singleton<BookStorePrefs>.instance.GetString("APP_INSTALL_APP_PACKAGE");
			string coinsString = coinsToGive.ToString();

			title_coins.text = coinsString + "!";
			popUpCoin.text = coinsString;

			title.text = coreText.getCurrentLocale ("main_alert_invite2_bonus_title");
			text.text = coreText.getCurrentLocale ("main_appInstall_bonus_text").Replace("@NUMBER", coinsString).Replace("@APPNAME", appName);

			Singleton<BookStorePrefs>.instance.DeleteKey("APP_INSTALL_APPNAME");
			Singleton<BookStorePrefs>.instance.DeleteKey("APP_INSTALL_COINS_BONUS");
			Singleton<BookStorePrefs>.instance.DeleteKey("APP_INSTALL_APP_PACKAGE");

			// After the pending install keys are deleted, this per-package flag is what keeps the
			// record that this app's bonus was granted.
			Singleton<BookStorePrefs>.instance.SetInt("installed_" + appPackage, 1);
			Singleton<BookStorePrefs>.instance.Save();
		}

		// Shows the balance before the bonus, which CountUserCoins later animates up to the new
		// total.
		userCoins.text = UserData.instance.getCoins().ToString();

	}

	public void StartGiveBonus ()
	{
		StartCoroutine(GiveBonus());
	}

	IEnumerator GiveBonus ()
	{
		if (isBonusGiving)
		{
			yield break;
		}

		TweenScale tweenChestUpScale = new TweenScale();
		TweenScale tweenChestDownScale = new TweenScale();
		TweenPosition tweenCoinMoveUp = new TweenPosition();
		TweenPosition tweenCoinMoveDown = new TweenPosition();
		TweenAlpha tweenCoinsAlphaOut = new TweenAlpha();

		EventDelegate onClosedChestScaleUpFinish = new EventDelegate();
		EventDelegate onOpenChestScaleDownFinish = new EventDelegate();
		EventDelegate onPopUpCoinMoveUpFinish = new EventDelegate();
		EventDelegate onPopUpCoinMoveDownFinish = new EventDelegate();
		EventDelegate onCoinsAlphaOutFinish = new EventDelegate();

		// Replaced with the coin container's real position when the coin appears, and written back
		// after the fade-out so the next run starts from the same place.
		Vector3 popUpCoinInitialPosition = Vector3.one;

		onCoinsAlphaOutFinish = new EventDelegate(delegate
		{
			popUpCoinContainer.transform.localPosition = popUpCoinInitialPosition;
			tweenCoinsAlphaOut.RemoveOnFinished(onCoinsAlphaOutFinish);
			tweenCoinMoveDown.RemoveOnFinished(onPopUpCoinMoveDownFinish);
		});

		onPopUpCoinMoveDownFinish = new EventDelegate(delegate
		{

			PlayCoinsFallSouns();

			StartCoroutine(CountUserCoins(coinsToGive));
		});

		onPopUpCoinMoveUpFinish = new EventDelegate(delegate
		{
			// The coin falls over 0.8 s while a separate fade starts after a 1.5 s delay; the
			// fall's finish handler plays the sound and starts the counting.
			tweenCoinMoveDown = TweenPosition.Begin(popUpCoinContainer, 0.8f, new Vector3(-76, -1161, 0));
			tweenCoinMoveDown.method = UITweener.Method.EaseIn;

			tweenCoinsAlphaOut = TweenAlpha.Begin(popUpCoin.gameObject, 0.3f, 0);
			tweenCoinsAlphaOut.delay = 1.5f;
			tweenCoinsAlphaOut.SetOnFinished(onCoinsAlphaOutFinish);

			tweenCoinMoveUp.RemoveOnFinished(onPopUpCoinMoveUpFinish);
			tweenCoinMoveDown.SetOnFinished(onPopUpCoinMoveDownFinish);
		});

		onOpenChestScaleDownFinish = new EventDelegate(delegate
		{
			closedChest.transform.localScale = Vector3.one;
			popUpCoin.gameObject.SetActive(true);
			popUpCoinInitialPosition = popUpCoinContainer.transform.localPosition;

			// The coin rises over 0.7 s after a 0.7 s delay, giving the chest time to settle.
			tweenCoinMoveUp = TweenPosition.Begin(popUpCoinContainer, 0.7f, new Vector3(345, 680, 0));
			tweenCoinMoveUp.method = UITweener.Method.EaseIn;
			tweenCoinMoveUp.delay = 0.7f;

			tweenChestUpScale.RemoveOnFinished(onOpenChestScaleDownFinish);
			tweenCoinMoveUp.SetOnFinished(onPopUpCoinMoveUpFinish);
		});

		onClosedChestScaleUpFinish = new EventDelegate(delegate
		{
			closedChest.gameObject.SetActive(false);
			// The open chest takes over the squashed scale of the closed one, so the swap does not
			// jump before it tweens back to one in 0.3 s.
			openChest.gameObject.transform.localScale = closedChest.transform.localScale;
			openChest.gameObject.SetActive(true);

			PlayChestOpenSound ();

			tweenChestDownScale = TweenScale.Begin(openChest.gameObject, 0.3f, Vector3.one);

			tweenChestUpScale.RemoveOnFinished(onClosedChestScaleUpFinish);
			tweenChestDownScale.SetOnFinished(onOpenChestScaleDownFinish);
		});

		popUpCoin.alpha = 1;

		// Starts the chain with a 0.3 s squash to (0.7, 1.3, 1); everything after this runs from
		// tween finish callbacks, so the coroutine ends here without waiting.
		tweenChestUpScale = TweenScale.Begin(closedChest.gameObject, 0.3f, new Vector3(0.7f, 1.3f, 1));
		tweenChestUpScale.SetOnFinished(onClosedChestScaleUpFinish);

		isBonusGiving = true;
	}
	
	/// <summary>
	/// The target is clamped to the range 0 to MAX_COINS_COUNT, and the label moves in steps of one
	/// thirteenth of the gap, never smaller than 1 in magnitude. Example: start 200, add 500: step
	/// = 500 / 13 = 38, so the label shows 238, 276 and so on up to 694, and the 14th tick sets 700
	/// because the remaining gap of 6 is no larger than the step.
	/// </summary>
	IEnumerator CountUserCoins (int coinsToAdd)
	{
		int startValue = UserData.instance.getCoins();
		int endValue = Mathf.Clamp(startValue + coinsToAdd, 0, UserData.MAX_COINS_COUNT);

		int step = (endValue - startValue)/13;

		if (step == 0)
		{
			if (startValue > endValue)
			{
				step = -1;
			}
			else
			{
				step = 1;
			}
		}

		int countValue = startValue;

		while (countValue != endValue)
		{
			if (Mathf.Abs(endValue - countValue) > Mathf.Abs(step))
			{
				countValue += step;
			}
			else
			{
				countValue = endValue;
			}

			userCoins.text = countValue.ToString();

			yield return new WaitForSeconds(0.01f);
		}

		// Keeps the final value on screen for 1.5 s before closing.
		yield return new WaitForSeconds(1.5f);

		isBonusGiving = false;
		Close (() =>{
			if (onComplete != null)
			{
				onComplete();
			}

			pixel.onTap = tempPixelTap;
			// AddCoins receives coinsToAdd itself, not the clamped difference shown by the label.
			UserData.instance.AddCoins (coinsToAdd);
			BooksManager.instance.UpdateNotify ();
		});
	}

	/// <summary>
	/// Both sound helpers create one shared CoreAudio on first use and reload it with the clip name
	/// before each play, attached to the title's GameObject and not looping.
	/// </summary>
	void PlayChestOpenSound ()
	{
		// if no audio object
		if (soundCoin == null)
		{
			soundCoin = new CoreAudio ();
		}

		soundCoin.Load(chestOpenSound, title.gameObject, false);
		soundCoin.AudioLoop = false;

		soundCoin.Play ();
	}

	void PlayCoinsFallSouns ()
	{
		if (soundCoin == null)
		{
			soundCoin = new CoreAudio ();
		}
		
		soundCoin.Load(coinsFallSound, title.gameObject, false);
		soundCoin.AudioLoop = false;
		
		soundCoin.Play ();
	}
}
