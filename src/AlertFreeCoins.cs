/*
 * Shows a list of free-coin tasks, one row per descriptor set in the inspector, and sends each
 * row's button to a handler. Show opens the alert and calls UpdateJobList, which builds the rows
 * on the first call and on later calls recomputes each row's state and text in place. On Android,
 * registration goes through a native two-button dialog whose answer comes back through
 * alertButtonClicked and is matched by button title; other platforms open the registration page at
 * once. The invite and VK group tasks close this alert first and continue from the close callback,
 * and a successful group join shows the bonus alert, which reopens this one when it completes.
 */
using UnityEngine;
using System.Collections.Generic;
using VK;

public class AlertFreeCoins : AlertBase
{
	public UILabel title;

	public AlertBuyCoins2 alertBuyCoins;
	public AlertVkInvitefriends recommendToFriends;
	public AlertInviteBonus inviteBonus;

	public GameObject itemPrefab;
	public UIGrid grid;

	/// <summary>
	/// Inspector-configured descriptors; one row is created for each, in array order, on the first
	/// Show.
	/// </summary>
	[SerializeField]
	public AlertFreeCoinsItemDescr[] items;

	/// <summary>
	/// Holds the localized OK and Cancel titles of the last registration dialog, because
	/// alertButtonClicked identifies the clicked button only by its text.
	/// </summary>
	string[] buttonTitles;
	/// <summary>
	/// Set to 1 by OnRegistrationClick; alertButtonClicked acts only when it is 1, which ties the
	/// native dialog's answer to the registration request.
	/// </summary>
	int pressedButtonIndex;

	private List<AlertFreeCoinsItem> itemList = new List<AlertFreeCoinsItem>();

	string logPrefix = "AlertFreeCoins ";

	public override void OnAwake ()
	{
		Debug.Log(logPrefix + "OnAwake");
		// Turns off VK API test mode and initializes the VK SDK once, with an empty completion
		// callback.
		VKApi.testMode = false;
		if ( ! VKontakte.IsInitialized)
		{
			VKontakte.Init(() => { });
		}

		base.OnAwake ();

		CoreText coreText = CoreText.sharedObject ();
		title.text = coreText.getCurrentLocale ("main_alert_freecoins_title");

	}

	void OnDestroy ()
	{

	}

	void OnEnable ()
	{
		Debug.Log(logPrefix + "OnEnable");
		// The handler is attached only while the component is enabled, and OnDisable removes the
		// same handler.
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;

	}

	public void BuyCoins ()
	{
		// The purchase alert opens from the callback passed to Close, so it appears only after
		// this alert has closed.
		Close (() => {
			Debug.Log("OnBuyCoinsClick");
			if (alertBuyCoins != null)
			{
				alertBuyCoins.Show (true, EnvironmentType.BOOKSTORE);
			}

		});
	}

	void OnDisable ()
	{
		Debug.Log(logPrefix + "OnDisable");
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
	}

	public void Show (bool withPixel)
	{
		Debug.Log(logPrefix + "Show");
		Open (withPixel);

		// The rows are refreshed on every Show, so stored progress such as a user ID or the
		// group-join flag is read again each time the alert opens.
		UpdateJobList ();

		Analytics.instance.LogEvent("FreeCoinsView",
											AnalyticsType.LOCALYTICS | AnalyticsType.HISTORY);
	}

	private void UpdateJobList ()
	{
		Debug.Log (logPrefix + "UpdateJobList");

		// After the first call the rows already exist, so they are reused and only their
		// descriptors are recomputed instead of new clones being added.
		if (itemList.Count > 0)
		{
			foreach (AlertFreeCoinsItem itemClone in itemList)
			{
				UpdateDescrItem(itemClone.currentDescr, itemClone);
				itemClone.Refresh();
			}

			grid.repositionNow = true;
			grid.Reposition();
		}
		else
		{
			foreach (AlertFreeCoinsItemDescr item in items) {

				// AddChild instantiates the prefab under the grid, and scale and position are
				// reset so that Reposition lays out each row from a known origin.
				GameObject itemClone = NGUITools.AddChild (grid.gameObject, itemPrefab);
				AlertFreeCoinsItem clonedItem = itemClone.GetComponent<AlertFreeCoinsItem> ();

				grid.AddChild (itemClone.transform);
				itemClone.transform.localScale = Vector3.one;
				itemClone.transform.localPosition = Vector3.zero;

				// The handler is bound through Init, which ignores later calls, so the handler
				// chosen on this first pass stays fixed.
				UpdateDescrItem(item, clonedItem);

				clonedItem.Refresh();

				itemList.Add (clonedItem);
			}

			grid.repositionNow = true;
			grid.Reposition();
		}
	}

	/// <summary>
	/// Sets the descriptor's state from stored progress, rebuilds its text with a default cost of
	/// 500 and binds the matching click handler. REGISTRATION is hidden once userID is above 0,
	/// VKGROUP_JOIN is hidden once the vkgroupjoined key exists, and INVITE_FRIENDS is always
	/// shown. A job type without a case leaves the row's state, text and handler as they were.
	/// </summary>
	void UpdateDescrItem (AlertFreeCoinsItemDescr item, AlertFreeCoinsItem itemClone)
	{
		switch (item.job) {

		case FreeCoinJob.REGISTRATION:

			if (UserData.instance.userID > 0) {
				item.state = JobState.HIDE;
			} else {
				item.state = JobState.SHOW;
			}
			item.Refresh("500");
			itemClone.Init(item, OnRegistrationClick);
			break;

		case FreeCoinJob.INVITE_FRIENDS:

			item.state = JobState.SHOW;
			item.Refresh("500");
			itemClone.Init(item, OnInviteFriendsClick);
			break;

		case FreeCoinJob.VKGROUP_JOIN:

			if (Singleton<BookStorePrefs>.instance.HasKey("vkgroupjoined"))
			{
				item.state = JobState.HIDE;
			}
			else
			{
				item.state = JobState.SHOW;
			}
			item.Refresh("500");
			itemClone.Init(item, OnJoinToVKGoupClick);
			break;

		}
	}

	void OnRegistrationClick ()
	{
		Debug.Log(logPrefix + "OnRegistrationClick");

		playBtnClickMusic ();

		// Marks the registration dialog as pending so that alertButtonClicked acts on its answer.
		pressedButtonIndex = 1;

		CoreText coreText = CoreText.sharedObject ();

		string title = coreText.getCurrentLocale ("main_buycoins_message_title");
		string message = coreText.getCurrentLocale ("main_buycoins_message");
		buttonTitles = new string[] { coreText.getCurrentLocale ("main_buycoins_ok"), coreText.getCurrentLocale ("main_buycoins_cancel") };

		LanguagesManager lm = LanguagesManager.sharedObject ();

		string urlScheme = ConstantsManager.instance.GetConstant ("urlScheme");
		string promoID = ConstantsManager.instance.GetConstant ("GalsarelPromoID");

		iOSBinding.instance.Log("http://www.storybooks.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + urlScheme);

		// On Android, the page opens only after the user confirms in the native alert; elsewhere
		// it opens at once with the current language, the promo constant and the URL scheme.
		if(Application.platform == RuntimePlatform.Android)
		{
			EtceteraAndroid.showAlert(title, message, buttonTitles[0], buttonTitles[1]);
		}
		else
		{
			Application.OpenURL ("http://www.storybooks.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + urlScheme);
		}

	}

	void OnInviteFriendsClick ()
	{
		Debug.Log(logPrefix + "OnInviteFriendsClick");

		Close (() => {
			Debug.Log("OnInviteFriendsClick");
			if (recommendToFriends != null)
			{
				recommendToFriends.Show (true);
			}
		});
	}

	void OnJoinToVKGoupClick ()
	{
		Debug.Log(logPrefix + "OnJoinToVKGoupClick");

		// After the close, logs in through VKFriendsManager and attempts the group join only from
		// the login success callback.
		Close (() => {
			Debug.Log (logPrefix + "On Close Delegate");
			VKFriendsManager.instance.Login(() => {
				Debug.Log (logPrefix + "On VKFriendsManager.instance.Login success");
				JoinToGalsarelVKGroup();
			});
		});
	}

	void JoinToGalsarelVKGroup ()
	{
		Debug.Log (logPrefix + "JoinToGalsarelVKGroup");

		// The callback receives a VK.Error: a non-null value means failure and simply reopens this
		// alert, while null means success.
		VKApi.JoinToGroup (54569747, (VK.Error obj) => {
			Debug.Log ("VKApi.JoinToGroup success " + obj);
			if (obj != null)
			{
				Show(true);
				Debug.Log(obj.errorCode);
				Debug.Log(obj.errorMessage);
			}
			else
			{
				// The bonus alert reopens this list through onComplete, and the vkgroupjoined key
				// written below makes UpdateDescrItem hide the group row on that reopen.
				inviteBonus.onComplete = () => {
					Show(true);
				};
				inviteBonus.Show(true, InviteBonusType.VKGROUP_JOIN_BONUS);
				Singleton<BookStorePrefs>.instance.SetInt("vkgroupjoined", 1);
				Singleton<BookStorePrefs>.instance.Save();
			}

		});
	}

	protected void alertButtonClicked(string text)
	{
		//if we are trying to register via browser
		if (pressedButtonIndex == 1)
		{

			// On OK, opens the registration page, logs the registration event and quits the app;
			// any other button only logs the cancel.
			if (text.Equals(buttonTitles[0]))
			{
				LanguagesManager lm = LanguagesManager.sharedObject ();
				string urlScheme = ConstantsManager.instance.GetConstant ("urlScheme");
				string promoID = ConstantsManager.instance.GetConstant ("GalsarelPromoID");

				Application.OpenURL("http://www.storybooks.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + urlScheme);
				Singleton<Analytics>.instance.LogEvent("registration",
														AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.GA);
				Application.Quit();
			}
			else
			{
				iOSBinding.instance.Log("Go to site to the register canceled");
			}
		}
	}

	private void onAdStartedEvent()
	{
		Debug.Log (logPrefix + "onAdStartedEvent");
	}

	private void onAdEndedEvent()
	{
		Debug.Log (logPrefix + "onAdEndedEvent");
		// Shows the video-ad bonus and reopens this list once the bonus alert completes.
		inviteBonus.onComplete = () => {
			Show(true);
		};
		inviteBonus.Show(true, InviteBonusType.VIDEO_ADV_BONUS);
	}

	private void onAdViewedEvent(double watched, double length)
	{
		Debug.Log (logPrefix + "onAdEndedEvent");
	}

	private void onCachedAdAvailableEvent()
	{
		Debug.Log (logPrefix + "onCachedAdAvailableEvent");
	}
}
