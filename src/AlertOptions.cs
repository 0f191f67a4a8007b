/*
 * Settings alert for the main menu: it localizes its labels and holds the auto page-flip switch,
 * sound settings, language marks, and buttons for sign-in, rating, privacy policy, book
 * re-download and a VKontakte login toggle. Start attaches the tap handlers once. OnEnable hooks
 * the base open/close events and the Android native-alert callback, and OnDisable unhooks them.
 * OnOpen refreshes texts and layout and snapshots the switch; OnClose stores the switch in
 * BookStorePrefs. On Android the register button asks through a native dialog, which
 * alertButtonClicked answers.
 */
using UnityEngine;
using System;
using VK;


public class AlertOptions : AlertBase {
 
	public MainMenu main;
	
	public GKText informText;
	
	public GKText gktitle;
	public GKText gkflippage;
	public GKText gkmyvoice;
	public GKText gkrestore;
	public GKText gkpolicy;
	public GKText gkauthenticate;
	public GKText gkauthenticatewsh;
	public GKText gkrate;
	public GKText redownloadtxt;
    public GKText vkLoginLogouttext;

	public GKObject restore;
	public GKObject rate;
	public GKObject policy;
	public GKObject authenticate;
	public GKObject redownloadbooks;
    public GKObject vkLoginLogout;

	public Switcher autoFlip;

	public LanguageItem[] languages;
	public SoundSettingsHandler soundSettings;
	public GameObject mark;

	protected LanguagesManager manager;
	protected string oldLanguge;

	/// <summary>
	/// messageTitle, messageText and buttonTitles are filled by the register tap and reused in
	/// alertButtonClicked, where buttonTitles[0] identifies the confirm button by its text.
	/// </summary>
	[HideInInspector]
	public string messageTitle;
	[HideInInspector]
	public string messageText;
	[HideInInspector]
	public string[] buttonTitles;
	/// <summary>
	/// Set to 1 by the register tap so alertButtonClicked only reacts to the native dialog that
	/// this alert raised.
	/// </summary>
	private int pressedButtonIndex;



	/// <summary>
	/// Switch value captured in OnOpen; OnClose logs an analytics event only when the current value
	/// differs from it.
	/// </summary>
	private bool prevSwitchValue;

	/// <summary>
	/// Runs once after the first OnEnable, so the handlers from handleTaps are attached a single
	/// time for the component's life. The VKontakte init callback is empty, and nothing here waits
	/// for it.
	/// </summary>
	void Start() {
        VKApi.testMode = false;

        if (!VKontakte.IsInitialized)
        {
            VKontakte.Init(() => { });
        }

        manager = LanguagesManager.sharedObject ();
		
		handleTaps ();
        
        // The switch is on only when the stored "autoPageFlip" value is exactly 1; a missing key
        // or any other value leaves it off.
        if (Singleton<BookStorePrefs>.instance.HasKey("autoPageFlip") && Singleton<BookStorePrefs>.instance.GetInt("autoPageFlip") == 1)
            autoFlip.isOn = true;
        else
            autoFlip.isOn = false;
        
        
    }

    /// <summary>
    /// Refreshes every label from CoreText for the current language. manager is fetched again when
    /// null because Unity calls OnEnable, which calls this method, before Start has assigned it.
    /// </summary>
    protected void changeLocale () {
		if (manager == null) {
            manager = LanguagesManager.sharedObject ();
		}
		
		changeLanguageView (manager.currentLanguage);
		
		CoreText sharedText = CoreText.sharedObject ();
		gktitle.text = sharedText.getCurrentLocale ("main_options_title");
		gktitle.ForceUpdateMesh ();

		gkflippage.text = sharedText.getCurrentLocale ("main_options_flip");
		gkflippage.ForceUpdateMesh ();

		gkpolicy.text = sharedText.getCurrentLocale ("main_options_policy");
		gkpolicy.ForceUpdateMesh ();

		redownloadtxt.text = sharedText.getCurrentLocale ("main_options_redownload");
		redownloadtxt.ForceUpdateMesh ();

        informText.text = sharedText.getCurrentLocale("main_options_regdescr_text");
		informText.ForceUpdateMesh ();

        // Only the "ru" language keeps the VKontakte toggle, labelled by the current login state;
        // every other language deactivates the button.
        if (manager.currentLanguage == "ru")
        {
            if (VKontakte.IsLoggedIn)
            {
                vkLoginLogouttext.text = sharedText.getCurrentLocale("main_alert_options_vklogout");
            }
            else
            {
                vkLoginLogouttext.text = sharedText.getCurrentLocale("main_alert_options_vklogin");
            }
            vkLoginLogouttext.ForceUpdateMesh();
        }
        else
        {
            vkLoginLogout.gameObject.SetActive(false);
        }

		gkrate.text = sharedText.getCurrentLocale ("main_options_rate_googleplay");
		gkrate.ForceUpdateMesh ();

        // A positive userID selects the restore label, matching the branch the authenticate tap
        // handler takes for the same test (sync instead of registration).
        if (Singleton<UserData>.instance.userID > 0)
        {
            gkauthenticate.text = sharedText.getCurrentLocale("main_buycoins_authentication_restore_btn");
            gkauthenticate.ForceUpdateMesh();
        }
        else
        {
            gkauthenticate.text = sharedText.getCurrentLocale("main_buycoins_authentication_btn");
            gkauthenticate.ForceUpdateMesh();
        }
    }
	
	void OnEnable () {
		
		// Labels and the switch are refreshed here as well as in OnOpen, so they are correct even
		// before the alert's open event fires.
		changeLocale();
				
		if (Singleton<BookStorePrefs>.instance.HasKey("autoPageFlip") == true && Singleton<BookStorePrefs>.instance.GetInt("autoPageFlip") == 1)
			autoFlip.isOn = true;
		else
			autoFlip.isOn = false;
		
		// Paired with the removals in OnDisable, so each enable/disable cycle leaves a single
		// handler on each event.
		onOpen += OnOpen;
		onClose += OnClose;
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
	}

	protected void OnOpen () {
		changeLocale();
		Singleton<Analytics>.instance.LogEvent("Show settings",AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY,false);
		// oldLanguge and prevSwitchValue snapshot the state at open time for later comparison.
		oldLanguge = manager.currentLanguage;
		prevSwitchValue = autoFlip.isOn;
        soundSettings.Init ();
		authenticate.gameObject.SetActive(true);
	
		mark.SetActive (false);
		
		// The "ru" branch is the layout in which changeLocale keeps the VKontakte button. It
		// places re-download, rate and policy 1.37 units apart starting at y 0.9. Other languages
		// start at y 0.6 with about 1.9 units between buttons.
		if (manager.currentLanguage == "ru") {
			redownloadbooks.transform.localPosition = new Vector3 (-3.88f, 0.9f, -0.1f);
			rate.transform.localPosition = new Vector3 (-3.88f, -0.47f, -0.1f);
			policy.transform.localPosition = new Vector3(-3.88f, -1.84f, -0.1f);
		}else{
			redownloadbooks.transform.localPosition = new Vector3 (-3.88f, 0.6f, -0.1f);
			rate.transform.localPosition = new Vector3 (-3.88f, -1.317f, -0.1f);
            policy.transform.localPosition = new Vector3(-3.88f, -3.19f, -0.1f);
		}
	}

	protected void OnClose () {
        // The main menu coin counter is re-read from UserData every time this alert closes.
        MainMenu.mainMenu.coins.currentCoins = Singleton<UserData>.instance.getCoins();
        // The switch is stored as 1 or 0, and Save runs after the optional analytics event, so the
        // preference is written even when the value did not change.
        Singleton<BookStorePrefs>.instance.SetInt ("autoPageFlip", autoFlip.isOn ? 1 : 0);
		if (prevSwitchValue != autoFlip.isOn) {
            Singleton<Analytics>.instance.LogEvent("Turn pages: ", "autoFlip", autoFlip.isOn ? "true" : "false", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
		}
		
		Singleton<BookStorePrefs>.instance.Save ();
		
		Singleton<BooksManager>.instance.UpdateNotify ();
	}
	
	void OnDisable () {
		onOpen -= OnOpen;
		onClose -= OnClose;
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
    }
	
	
	/// <summary>
	/// Attaches the tap handlers. Start is the only caller, and each extra call would add another
	/// copy of every delegate.
	/// </summary>
	protected void handleTaps(){

        for (int i=0;i<languages.Length;i++){
            LanguageItem lang = languages [i];
            lang.Icon.onTap += delegate(GKBase sender, int tapCount) {
            };
		}

        // Users with userID > 0 get a sync through BooksManager. Others are sent to registration:
        // on Android after a native confirm dialog whose result arrives in alertButtonClicked,
        // elsewhere by opening the browser at once.
        GKTapEvent authenticateDelegate = delegate(GKBase self, int tapCount)
        {
            playBtnClickMusic();

            if (Singleton<UserData>.instance.userID > 0)
            {
                Singleton<BooksManager>.instance.SyncUser();
            }
            else
            {
                pressedButtonIndex = 1;

                CoreText sharedText = CoreText.sharedObject();

                messageTitle = sharedText.getCurrentLocale("main_buycoins_message_title");
                messageText = sharedText.getCurrentLocale("main_buycoins_message");
                // Index 0 is the confirm title and index 1 the cancel title; alertButtonClicked
                // compares the clicked text against index 0.
                buttonTitles = new string[] { sharedText.getCurrentLocale("main_buycoins_ok"), sharedText.getCurrentLocale("main_buycoins_cancel") };

                LanguagesManager languageManager = LanguagesManager.sharedObject();
                string scheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
                string promoID = Singleton<ConstantsManager>.instance.GetConstant("GalsarelPromoID");

                // The same registration address, built from the language code, the promo constant
                // and the URL scheme, is logged here and opened below or in alertButtonClicked.
                Singleton<iOSBinding>.instance.Log("http://www.zenrelio.com/" + languageManager.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + scheme);

                if (Application.platform == RuntimePlatform.Android)
                {
                    EtceteraAndroid.showAlert(messageTitle, messageText, buttonTitles[0], buttonTitles[1]);
                }
                else
                {
                    UnityEngine.Application.OpenURL("http://www.zenrelio.com/" + languageManager.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + scheme);
                }

            }

        };

		authenticate.onTap += authenticateDelegate;

		rate.onTap += delegate(GKBase sender, int tapCount) {
			playBtnClickMusic();
			
            Singleton<Analytics>.instance.LogEvent("Rate Us from settings",AnalyticsType.FLURRY|AnalyticsType.LOCALYTICS|AnalyticsType.GA,false);
			UnityEngine.Application.OpenURL(Singleton<BooksManager>.instance.rateUsUrl);
		
		};
	
		// The privacy address is built per language with String.Format; for language "en" the path
		// becomes "en/privacy/" under the site root.
		policy.onTap += delegate(GKBase sender, int tapCount) {
			playBtnClickMusic();
            Singleton<Analytics>.instance.LogEvent("Privacy policy",AnalyticsType.FLURRY|AnalyticsType.LOCALYTICS|AnalyticsType.GA,false);
			LanguagesManager lm = LanguagesManager.sharedObject();
			string url = String.Format("http://www.zenrelio.com/{0}/{1}", lm.currentLanguage, "privacy/");
			UnityEngine.Application.OpenURL(url);
		};
		
		// Closes this alert with no callback, then asks MainMenu to re-download all books.
		redownloadbooks.onTap += delegate(GKBase sender, int tapCount) {
            Singleton<Analytics>.instance.LogEvent("Re-download All Books",AnalyticsType.FLURRY|AnalyticsType.LOCALYTICS|AnalyticsType.GA,false);
			playBtnClickMusic();
			Close(null);
			MainMenu.mainMenu.reDownload();
		};

        // Toggles the VKontakte session. Logging out clears the cached friends dictionary and
        // flips the label at once. Logging in flips the label only in the success callback, and
        // the failure callback is null, so a failed login leaves the label unchanged.
        vkLoginLogout.onTap += delegate (GKBase sender, int tapCount) {

            CoreText sharedText = CoreText.sharedObject();

            Debug.Log("Alert Options  vkLoginLogout.onTap");

            if (VKontakte.IsLoggedIn)
            {
                Debug.Log("Alert Options VKontakte.Logout()");
                VKontakte.Logout();
                Singleton<VKFriendsManager>.instance.friendsDic.Clear();
                vkLoginLogouttext.text = sharedText.getCurrentLocale("main_alert_options_vklogin");
                vkLoginLogouttext.ForceUpdateMesh();
            }
            else
            {
                Debug.Log("Alert Options VKontakte.Login()");
                Singleton<VKFriendsManager>.instance.Login(
                    () => {
                        Debug.Log("Alert Options VKontakte.Login() success");
                        vkLoginLogouttext.text = sharedText.getCurrentLocale("main_alert_options_vklogout");
                        vkLoginLogouttext.ForceUpdateMesh();
                    }, null
                );
            }
	        
		};

    }

	protected void changeLanguageView (int languageIndex) {
	}
	
	/// <summary>
	/// Fades the blocking pixel over 0.3 seconds. Blocking resets opacity to 0 and activates the
	/// pixel before fading to 1. Unblocking fades to 0 and deactivates it only when the tween
	/// completes. Nothing happens when blockPixel is null.
	/// </summary>
	public override void blockScreen (bool block) {
        
        if (blockPixel != null) {
            
            if (block) {
                blockPixel.opacity = 0;
                CustomFunctions.SetActiveRecursively (blockPixel.gameObject, true);
                Tween.OpacityTo(blockPixel, "to", 1, "time", 0.3f);
            }
            else {
                Tween.OpacityTo(blockPixel, "to", 0, "time", 0.3f, "oncomplete", (TweenCallback)delegate {
                    blockPixel.opacity = 0;
                    CustomFunctions.SetActiveRecursively (blockPixel.gameObject, false);
				});
            }
        }
	}

    /// <summary>
    /// Each item's ActiveIcon is shown only when its Name equals languageName, so an unknown name
    /// leaves every mark hidden.
    /// </summary>
    protected void changeLanguageView(string languageName)
    {
        for (int i = 0; i < languages.Length; i++)
        {
            languages[i].ActiveIcon.gameObject.SetActive(languages[i].Name == languageName);
        }
    }

	/// <summary>
	/// Handles the Android native alert only when pressedButtonIndex is 1. Confirming opens the
	/// registration page, logs the event and quits the application; any other button only logs the
	/// cancel.
	/// </summary>
	protected void alertButtonClicked (string text) {
        if (pressedButtonIndex == 1) {

            if(text.Equals(buttonTitles[0])) {

                LanguagesManager languageManager = LanguagesManager.sharedObject();
                string scheme = Singleton<ConstantsManager>.instance.GetConstant ("urlScheme");
                string promoID = Singleton<ConstantsManager>.instance.GetConstant ("GalsarelPromoID");

                UnityEngine.Application.OpenURL("http://www.zenrelio.com/" + languageManager.currentLanguage + "/log_in/?action=register&promo=" + promoID + "&scheme=" + scheme);
                    Singleton<Analytics>.instance.LogEvent("registration",AnalyticsType.LOCALYTICS|AnalyticsType.APPSFLYER|AnalyticsType.GA,false);
                    Application.Quit();


            }
            else {
                  Singleton<iOSBinding>.instance.Log("Go to site to the register canceled" );
            }
           
        }


       
    }

	private void ApplicationQuit () {
		Application.Quit();
	}

}
