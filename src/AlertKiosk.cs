/*
 * Shows the coin store alert with tabs for buying coins, getting free coins and opening books. It
 * decides which tabs and whether the coin counter are visible from the environment it was opened
 * in and the current language. Show stores the environment, opens the alert, initialises the three
 * content tabs, refreshes the view and then turns on the tab that was asked for. UpdateView reads
 * the stored envType, so it has to run after Show sets it. The Close methods close the kiosk first
 * and start their follow-up (VK login and group join, invite alert, connection error alert) only
 * from the close callback, and several follow-ups reopen the kiosk on the free coins tab.
 */
using UnityEngine;
using System;
using VK;

public class AlertKiosk : AlertBase
{
	#region Kiosk tab UI refs
	
	public AlertConnectionError alertConnectionError;
	public AlertVkInvitefriends recommendToFriends;
	public AlertInviteBonus inviteBonus;
	
	public UILabel userCoinsText;
	
	public UITable tabsHeader;
	public UILabel buyCoinsTabText;
	public UILabel openBooksTabText;
	
	[HideInInspector]
	public Book bookInstance;
	
	[SerializeField]
	public AlertKioskTab[] tabs;
	
	public BuyCoinsContentTab buyCoinsTab;
	public FreeCoinsTab freeCoinsTab;
	public OpenBooksContentTab openBooksTab;
	
	[HideInInspector]
	public EnvironmentType envType;
	#endregion
	
	//Don't remove! static variable
	public static System.Action closeAction = null;
	
	protected LanguagesManager manager;
	protected CoreText textManager;
	
	/// <summary>
	/// Added to onClose in OnAwake and removed in OnDestroy. It runs closeAction when one is set
	/// and then asks BooksManager to update its notifications.
	/// </summary>
	AlertCallback closeCallBack = delegate() {
		if(closeAction!=null)closeAction();
		Singleton<BooksManager>.instance.UpdateNotify();
	};
	
    private string logPrefix = "AlertKiosk ";

    private void Log(string message)
    {
        Debug.Log(logPrefix + message);
    }
	
	public override void OnAwake()
	{
		manager = LanguagesManager.sharedObject();
		textManager = CoreText.sharedObject();


		// Test mode is switched off before any kiosk request, and Init is called only when the VK
		// SDK is not yet initialised, with an empty completion callback.
		VKApi.testMode = false;
		
        buyCoinsTabText.text = textManager.getCurrentLocale("alert_kios_buycoins_tab_text");
        openBooksTabText.text = textManager.getCurrentLocale("alert_kios_openbooks_tab_text");
		if(!VKontakte.IsInitialized)
        VKontakte.Init(()=>{
		});
		
		onClose += closeCallBack;
	}
	
	private void OnDestroy()
	{
		onClose -= closeCallBack;
	}
	
	/// <summary>
	/// Only tabs whose type matches get their toggle on and their content active; every other tab
	/// is switched off. Unlike Show, this leaves the visibility of the tab buttons alone.
	/// </summary>
	public void SwitchTab(AlertKioskTabType typeToSwitch)
    {
        Debug.Log("SwitchTab "+typeToSwitch);
        foreach (AlertKioskTab tab in tabs)
        {
            if (tab.type == typeToSwitch)
            {
                tab.toggleButton.value = true;
                tab.content.SetActive(true);
            }
            else
            {
				tab.toggleButton.value = false;
                tab.content.SetActive(false);
            }
        }
    }
	
	public void Show(bool withPixel, AlertKioskTabType tabType, EnvironmentType env = EnvironmentType.BOOKSTORE)
	{
		// Stored first because UpdateView, called below, branches on envType.
		envType = env;
		
		Open(withPixel);
		//init
		buyCoinsTab.Init();
		
		freeCoinsTab.Init();
		openBooksTab.Init();
		
		UpdateView();

        // Each tab is turned on or off by its type, and the free coins tab button is then hidden
        // inside a book, or in the bookstore when the language is "en". Hiding deactivates only
        // the button object, not the tab content.
        foreach (AlertKioskTab tab in tabs)
        {
            if (tab.type == tabType)
            {
                tab.toggleButton.value = true;
				Log(tabType.ToString());
                tab.content.SetActive(true);
            }
            else
            {
				tab.toggleButton.value = false;
                tab.content.SetActive(false);
            }
			
			//NOTE KIOSK Ads iOS Google Policies violation
			if(envType == EnvironmentType.INSIDE_BOOK && tab.type == AlertKioskTabType.FREE_COINS)
			{	
				tab.toggleButton.gameObject.SetActive(false);
			}
			else if( envType == EnvironmentType.BOOKSTORE && tab.type == AlertKioskTabType.FREE_COINS && manager.currentLanguage == "en")
			{
				tab.toggleButton.gameObject.SetActive(false);
			}
        }
	}
	
	/// <summary>
	/// Refreshes the coin label and hides the open books tab button when openBooksTab reports
	/// empty. It then sets the visibility of the coin counter's parent: shown inside a book, and
	/// otherwise shown only for "en" (for example, the bookstore with "ru" hides it). The header
	/// table is repositioned last so that hidden buttons leave no gap.
	/// </summary>
	public void UpdateView()
	{
		UpdateUserCoins();
		
		if(openBooksTab.isEmpty)
		{
			foreach (AlertKioskTab tab in tabs)
			{
				if (tab.type == AlertKioskTabType.OPEN_BOOKS)
				{
					tab.toggleButton.gameObject.SetActive(false);
				}
			}
		}
		

        if (envType == EnvironmentType.INSIDE_BOOK)
        {
			if(userCoinsText != null)
			{
				userCoinsText.gameObject.transform.parent.gameObject.SetActive(true);
			}
			
            // Inside a book, the free coins content is also deactivated directly, not only its tab
            // button.
            freeCoinsTab.gameObject.SetActive(false);
        }
        else
        {
			if(userCoinsText != null && manager.currentLanguage != "en")
			{
				userCoinsText.gameObject.transform.parent.gameObject.SetActive(false);
			}
			else if(userCoinsText != null)
			{
				userCoinsText.gameObject.transform.parent.gameObject.SetActive(true);
			}
        }
        tabsHeader.repositionNow = true;
		tabsHeader.Reposition();
	}
	
	#region Invite friends
	
	/// <summary>
	/// Once the kiosk has closed, this logs into VK through VKFriendsManager, and the group join
	/// runs only from the login success callback; the second argument is null.
	/// </summary>
	public void CloseVkGroupBonus()
    {
        Close(() =>
        {
			Singleton<VKFriendsManager>.instance.Login(()=>{
			JoinToGalsarelVKGroup();
		},null);
        });
    }
	
	public void CloseInviteFriends()
	{
		Close(()=>
			{
				Debug.Log("OnInviteFriendsClick");
				if(recommendToFriends != null) recommendToFriends.Show(true);
			});
	}
	
	/// <summary>
	/// In the bookstore, the main menu's error alert is reused with both callbacks cleared. Inside
	/// a book, the current book is deactivated and its buttons are hidden. Then this kiosk's own
	/// error alert is opened at 0.65 scale with its own hide and show positions, and its onSuccess
	/// reactivates the book and shows the buttons again.
	/// </summary>
	public void CloseNoConnection()
	{
		Close(()=>
			{
				if(envType == EnvironmentType.BOOKSTORE)
				{
					MainMenu.mainMenu.alertConnectionError.onSuccess = null;
					MainMenu.mainMenu.alertConnectionError.onFailed = null;
					MainMenu.mainMenu.alertConnectionError.Open();
				}
				else
				{
					Book.currentBook.isActive = false;
					Book.currentBook.uimanager.HideAllButtons();
					alertConnectionError.gameObject.SetActive(true);
					alertConnectionError.transform.localScale = new Vector3(0.65f, 0.65f, 1);
					alertConnectionError.hidePosition = -16f;
					alertConnectionError.showPosition = -0.42f;
					AlertErrorCallback m = delegate() {
								Book.currentBook.isActive = true;
								Book.currentBook.uimanager.ShowAllButtons();
							};
					alertConnectionError.onSuccess = m;
					alertConnectionError.onFailed = null;
					alertConnectionError.Open();
				}
			});
	}
	
	/// <summary>
	/// The join callback receives an error object that is null on success. On error, the kiosk
	/// reopens in bookstore mode on the free coins tab. On success, the bonus alert is shown first,
	/// the kiosk reopens when that alert completes, and "vkgroupjoined" is saved as 1 in
	/// BookStorePrefs.
	/// </summary>
	public void JoinToGalsarelVKGroup()
	{
		VKApi.JoinToGroup(54569747,(error)=>{
				Debug.Log("VKApi.JoinToGroup success "+error);
				if(error != null)
				{
					Show(true, AlertKioskTabType.FREE_COINS, EnvironmentType.BOOKSTORE);
					Debug.Log(error.errorCode);
					Debug.Log(error.errorMessage);
				}
				else
				{
					inviteBonus.onComplete = ()=>{
					Show(true, AlertKioskTabType.FREE_COINS, EnvironmentType.BOOKSTORE);};
					inviteBonus.Show(true,InviteBonusType.VKGROUP_JOIN_BONUS);
					Singleton<BookStorePrefs>.instance.SetInt ("vkgroupjoined", 1);
					Singleton<BookStorePrefs>.instance.Save();
			   }	
		});
    }
	
	#endregion
	
	#region SDK
	
	void onAdStartedEvent()
	{
	}

	/// <summary>
	/// When an ad ends, the video ad bonus alert is shown, and when it completes the kiosk reopens
	/// in bookstore mode on the free coins tab.
	/// </summary>
	void onAdEndedEvent()
	{
		inviteBonus.onComplete = ()=>{
		Show(true,AlertKioskTabType.FREE_COINS, EnvironmentType.BOOKSTORE);};
		inviteBonus.Show(true,InviteBonusType.VIDEO_ADV_BONUS);
	}

	void onAdViewedEvent(double watched, double length)
	{
	}

	void onCachedAdAvailableEvent()
	{
	}
	
	#endregion
	
	#region Private methods
	
	/// <summary>
	/// Copies the coin count from UserData into the label, and skips this when the label is not
	/// assigned.
	/// </summary>
	private void UpdateUserCoins()
	{
		if (userCoinsText != null)
		{
			userCoinsText.text = Singleton<UserData>.instance.getCoins().ToString();
		}
	}
	
	#endregion
}
