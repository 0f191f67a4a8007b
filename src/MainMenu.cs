/*
 * Runs the main menu scene as a paged book shelf. Four book slots show one page of the book list,
 * and arrows, dots and an idle hint coroutine turn pages with a hide-then-show animation. A tapped
 * book is routed to buying, downloading or opening its scene. From Start, CheckAlertsOrder walks a
 * fixed chain of up to ten startup steps, and each step's alert or action calls it again when
 * finished so the next step runs. Flags in BookStorePrefs carry state across launches and scenes,
 * and the static mainMenu reference lives from Awake until loadLevel clears it before leaving the
 * scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour
{
	/// <summary>
	/// Glow overlays that GlowLeft and GlowRight pulse to hint that the shelf can be paged;
	/// IdleBooks hides them whenever it starts or ends.
	/// </summary>
	public GameObject leftArrowGlow;
	public GameObject rightArrowGlow;

	/// <summary>
	/// Startup alerts driven by the CheckAlertsOrder chain; each one calls back into the chain
	/// through its onComplete, onClose or onSuccess hook.
	/// </summary>
	public AlertAppInstallInform appInstallInform;
	public AlertKiosk           alertKiosk;
	public AlertInviteBonus     alertInviteBonus;
	public AlertRegistrationInform alertRegInform;
	public AlertFreeCoins         alertFreeCoins;
	public AlertAdvBanner         alertAdvBanner;
	public AlertTapJoy			  tapJoyAlert;
	public AlertNoAdvForTapJoy	  tapJoyNoAdv;
	public AlertTapJoySuccess	  tapJoyAlertSuccess;
	
	/// <summary>
	/// Parallel arrays for SetRightTextures: material i receives the texture named by
	/// MainMenuAtlasesNames[i], so the names array must be at least as long as the materials array.
	/// </summary>
	public Material[]		MainMenuMaterials;
	public string[] 		MainMenuAtlasesNames;

	public SoundSettingsHandler soundSettins;
	/// <summary>
	/// The four on-screen book slots; slot n always shows bookDescrs[(currentOffset * booksPerPage
	/// + n) % count].
	/// </summary>
	public MainMenuBookItem book1;
	public MainMenuBookItem book2;
	public MainMenuBookItem book3;
	public MainMenuBookItem book4;
	public static BookDescr selectedBook;
	public MainMenuBuyAllButton buyAllbutton;
	/// <summary>
	/// Page indicator dots; Awake gives dot i the page offset i, and Start decides how many of them
	/// are visible.
	/// </summary>
	public MainMenuDot[] dots;
	
	/// <summary>
	/// Full-screen overlay faded out after the scene opens and faded back in before a book scene
	/// loads.
	/// </summary>
	public GKObject loaderPixel;
	public GKObject whitePixel;
	
	public GKObject leftButton;
	public GKObject rightButton;

	public GKObject buyCoins;
	public GKObject buyCoinsAndroid;
	public GKObject parentControl;
	public GKObject parentControlAndroid;
	public GKObject astronom_ru;
	public GKObject astronom_en;
	public GKObject telescope;
	public GKObject buyBooks;
	
	public BuyCoinsGlow buyCoinsGlow;
	
	/// <summary>
	/// Index of the page on screen, kept in the range 0..maxOffset by the arrow and dot handlers.
	/// </summary>
	private int currentOffset;
	/// <summary>
	/// Last valid page index, computed in Awake as pages minus one; 10 books give pages of 4, so
	/// RoundBy(10,4)=12 and 12/4-1=2.
	/// </summary>
	private int maxOffset;
	
	/// <summary>
	/// Books in display order as rebuilt by GetBooks; the same list instance is cleared and
	/// refilled on every rebuild.
	/// </summary>
	[HideInInspector]
	public List<BookDescr> bookDescrs;
	
	/// <summary>
	/// Guard against overlapping page turns: it is set when a turn starts and cleared only when the
	/// show animation completes.
	/// </summary>
	private bool isButtonPressed = false;
	
	public AlertContinue        continueAlert; 
	public AlertBonus           bonusAlert;
	public AlertThankYou        thankYou;
	public AlertDailyBonus      dailyBonusAlert;
	public AlertBuyBook2        buyBookAlert;
	public AlertBuyCoins2       buyCoinsAlert;
	public AlertBuyCoinsNew		buyCoinsAlert2;
	public AlertOptions         options;
	public AlertInternetRequired internetRequired;
	public AlertConnection      connection;
	public AlertDownloadBook    alertDownload;
	public AlertConnectionError alertConnectionError;
	public AlertOpenStandAloneBook standAloneBookAlert;
	public AlertOffer offerAllert;
	public AlertCristmassBonus cristmasAlert;
	public AlertOpenBooks alertOpenBooks;
	
	[HideInInspector]
	public CoinsView coins;
	/// <summary>
	/// Cached CoreAudio for the intro or voice clip played by CallPlayEvents; StopTreeAnimation
	/// stops it when the user acts.
	/// </summary>
	public AlertBuyAll2Buttons alert2Buttons;
	
	public TreeAnim treeAmination;
	
	protected CoreAudio audioClip;
	
	public string introSound;
	public string introMusic;
	public string bgMusic;
	public string bgSfxMusic;
	public string mouseTapMusic;
	public string leavesSound;
	public string btnClickSound;
	public string[] rndAutoPlaySound;
	
	protected string selectedBookId;
	protected string sceneForOpen;
	
	/// <summary>
	/// Set once setDailyBonus has run for this scene.
	/// </summary>
	protected bool dailyBonusChecked = false;
	
	/// <summary>
	/// Tracks whether the finger has left the astronomer button since the last press; the
	/// finger-down handlers reset it.
	/// </summary>
	protected bool isFingerOut;
		
	protected GameObject        backgroundMusic;
	protected CoreAudio         backgroundMusicClip;
	
	protected GameObject        backgroundSfxMusic;
	protected CoreAudio         backgroundSfxMusicClip;	
	
	[HideInInspector]
	public CoreAudio dragonMusic;
	
	[HideInInspector]
	public CoreAudio owlMusic;
	
	[HideInInspector]
	public CoreAudio houseMusic;
	
	[HideInInspector]
	public CoreAudio gnomMusic;
	
	/// <summary>
	/// Reset to -1 in Awake; when it equals 0, CallPlayEvents stays silent and setDailyBonus skips
	/// the bonus.
	/// </summary>
	public static int auth_type = -1;
	
	/// <summary>
	/// Static handle to the live menu; ShowGUIButtons and HideGUIButtons read their objects through
	/// it, and loadLevel sets it back to null.
	/// </summary>
	public static MainMenu mainMenu;
	
	public string inAppID;

	/// <summary>
	/// Seconds used by every page hide/show animation and by the GUI fade tweens.
	/// </summary>
	const float openCloseAnimationTime = 0.5f;
	const int booksPerPage = 4;
	
	/// <summary>
	/// Stays true until the user (or the idle hint itself) presses an arrow; IdleBooks loops only
	/// while it holds.
	/// </summary>
	private bool isNothingDone = true;
	private int k;
	/// <summary>
	/// Step counter for CheckAlertsOrder; it is incremented before dispatch, so the first call runs
	/// step 1 and calls after step 10 do nothing.
	/// </summary>
	private int currentAlertToShow = 0;
	private bool showBanner = false;
	/// <summary>
	/// Set by HideGUIButtons and cleared by ShowGUIButtons so the idle hint waits while the GUI is
	/// hidden.
	/// </summary>
	private bool isIdleBooksPaused = false;
	
	/// <summary>
	/// Handle to the running WaveGlow coroutine so SetItemsByOffset can stop it before starting a
	/// fresh one for the new page.
	/// </summary>
	private IEnumerator booksBlink;
	
	private Texture2D buy_Button_NormalTexture;
	private Texture2D buy_Button_HoverTexture;
	private GameObject parent_BuyButton;
	private GKObject hoverBuyAll;
	
	/// <summary>
	/// Pulses the left glow for at least the given time: each pass fades in for 1 s and out for 1
	/// s, so time 5 runs three passes (elapsed 2, 4, 6) before the overlay is hidden.
	/// </summary>
	private IEnumerator GlowLeft(float time) 
	{
		float timeElapsed = 0.0f;
		leftArrowGlow.SetActive(true);
		while(timeElapsed < time) 
		{ 
			float timeStart = Time.time;
			TweenAlpha.Begin(leftArrowGlow, 1.0f, 1.0f);
			yield return new WaitForSeconds(1.0f);
			TweenAlpha.Begin(leftArrowGlow, 1.0f, 0.0f);
			yield return new WaitForSeconds(1.0f);
			// Elapsed time is measured in real game time rather than by counting passes, so a
			// stalled frame still counts toward the limit.
			timeElapsed += Time.time - timeStart;
		}
		leftArrowGlow.SetActive(false);
		yield break;
	}
	
	
	/// <summary>
	/// Mirror of GlowLeft for the right arrow overlay, with the same two-second pass and stop rule.
	/// </summary>
	private IEnumerator GlowRight(float time) 
	{
		float timeElapsed = 0.0f;
		rightArrowGlow.SetActive(true);
		while(timeElapsed < time) 
		{ 
			float timeStart = Time.time;
			TweenAlpha.Begin(rightArrowGlow, 1.0f, 1.0f);
			yield return new WaitForSeconds(1.0f);
			TweenAlpha.Begin(rightArrowGlow, 1.0f, 0.0f);
			yield return new WaitForSeconds(1.0f);
			timeElapsed += Time.time - timeStart;
		}
		rightArrowGlow.SetActive(false);
		yield break;
	}
	
	/// <summary>
	/// Idle hint loop: every five seconds it glows one arrow and then turns the page that way
	/// itself, alternating right and left until the user acts.
	/// </summary>
	private IEnumerator IdleBooks() 
	{
		leftArrowGlow.SetActive(false);
		rightArrowGlow.SetActive(false);
		
		// The flag is written by both arrow handlers, including the presses this loop makes
		// itself, so after one automatic turn later menu visits skip the hint entirely.
		if(Singleton<BookStorePrefs>.instance.HasKey("mainMenuArrowPressed"))
		{
			yield break;
		}
		
		while(isNothingDone)
		{
			yield return new WaitForSeconds(5);
			// Each wait point parks the hint while the GUI is hidden, and isNothingDone is
			// re-checked after every wait so a user press ends the loop promptly.
			while(isIdleBooksPaused) {yield return null;}
			if(isNothingDone)
			{
				yield return StartCoroutine(GlowRight(5.0f));
			}
			else {break;}
			while(isIdleBooksPaused) {yield return null;}
			if(isNothingDone)
			{
				// The handler clears isNothingDone, so it is set back to true at once to keep an
				// automatic press from ending the hint.
				OnRightButtonPressed(null, 1);
				isNothingDone = true;
			}
			else {break;}
			while(isIdleBooksPaused) {yield return null;}
			yield return new WaitForSeconds(5);
			while(isIdleBooksPaused) {yield return null;}
			if(isNothingDone)
			{
				yield return StartCoroutine(GlowLeft(5.0f));
			}
			else {break;}
			while(isIdleBooksPaused) {yield return null;}
			if(isNothingDone)
			{
				OnLeftButtonPressed(null, 1);
				isNothingDone = true;
			}
			else {break;}
		}
		leftArrowGlow.SetActive(false);
		rightArrowGlow.SetActive(false);
	}

	/// <summary>
	/// Points every main menu material's main texture at the matching atlas loaded through
	/// AssetBundleManager2 from the "mainmenuatlases/2048/" path.
	/// </summary>
	private void SetRightTextures()
	{
		string texturesPath ="mainmenuatlases";
		
		texturesPath = texturesPath + "/2048/";
		
		for(int i=0; i<MainMenuMaterials.Length; i++)
		{
			Debug.Log("SetRightTextures"+texturesPath+MainMenuAtlasesNames[i]);
			MainMenuMaterials[i].SetTexture("_MainTex", Singleton<AssetBundleManager2>.instance.LoadResouce(texturesPath+MainMenuAtlasesNames[i]) as Texture2D);
		}	
	}

	/// <summary>
	/// Fades the parent-control buttons and coin counter back in and resumes the idle hint; the
	/// coin glow starts only after the counter fade completes.
	/// </summary>
	public void ShowGUIButtons() 
	{
		Tween.OpacityTo(mainMenu.parentControl, "to", 1, "time", openCloseAnimationTime);
		Tween.OpacityTo(mainMenu.parentControlAndroid, "to", 1, "time", openCloseAnimationTime);
		
		isIdleBooksPaused = false;
		
		mainMenu.coins.setOpacityTo(1, openCloseAnimationTime, 0, () => buyCoinsGlow.Show());
	}
	
	/// <summary>
	/// Counterpart of ShowGUIButtons: it pauses the idle hint first, then fades the same controls
	/// out and hides the coin glow when the fade ends.
	/// </summary>
	public void HideGUIButtons() 
	{		
		isIdleBooksPaused = true;
		
		Tween.OpacityTo(mainMenu.parentControl, "to", 0, "time", openCloseAnimationTime);
		Tween.OpacityTo(mainMenu.parentControlAndroid, "to", 0, "time", openCloseAnimationTime);
		
		mainMenu.coins.setOpacityTo(0, openCloseAnimationTime, 0, () => buyCoinsGlow.Hide());
	}
	
	/// <summary>
	/// The steps run in order: the book list must exist before maxOffset, page setup and the dot
	/// handlers use it, and setEventsHandlers assigns coins for later use.
	/// </summary>
	void Awake()
	{
		StartCoroutine(IdleBooks());			
		
		string platformParams = "-andr";
		// Builds the bonus key from the platform suffix and the current language, for example
		// "m4-christmas-bonus-andr-en" for English.
		string superBonus_buy_param = string.Format("m4-christmas-bonus{0}-{1}", platformParams, LanguagesManager.sharedObject().currentLanguage);
		
		SuperBonusWindowManager.instance.checkSuperBonus(superBonus_buy_param);
		
		GetBooks();
			
		// With 8 books RoundBy returns 8 and maxOffset is 1 (two pages); with 9 it returns 12 and
		// maxOffset is 2.
		maxOffset = RoundBy(bookDescrs.Count, booksPerPage) / booksPerPage - 1;
				
		SetItemsByOffset(currentOffset);
		StartCoroutine(ShowItems());
				
		int offset = 0;
		foreach (MainMenuDot dot in dots)
		{
			dot.offset = offset++;
			dot.OnTap += OnDotTap;
		}
		
		book1.OnPressed += OnBookTap;
		book2.OnPressed += OnBookTap;
		book3.OnPressed += OnBookTap;
		book4.OnPressed += OnBookTap;
		buyAllbutton.OnPressed += OnBuyAllTap;
		
		soundSettins.SetUpVolumeSettings();
		
		mainMenu = this;
		
		audioClip = new CoreAudio();

		whitePixel.opacity = 0f;
		CustomFunctions.SetActiveRecursively(whitePixel.gameObject, false);
		
		loaderPixel.opacity = 1f;
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		// The loader overlay stays opaque for 2 s, fades over 1.3 s, and only then re-enables
		// input, so touches are blocked while the menu first appears.
		Tween.OpacityTo(loaderPixel, "to", 0f, "time", 1.3f, "delay", 2f, "oncomplete", () => 
		{		
			CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, false);
			Singleton<iOSBinding>.instance.enableAllTouches();
		});	
		
		auth_type = -1;
		
		loadBackgroundMusic(Singleton<BookStorePrefs>.instance.GetInt("Launch"));
		
		dailyBonusChecked = false;
		
		setEventsHandlers();
	}
	
	/// <summary>
	/// Rebuilds bookDescrs in four groups, pre-open, weekly-open, free, then the rest, keeping each
	/// group in the order BooksManager returned.
	/// </summary>
	private void GetBooks()
	{
		List<BookDescr> enabledBooksList = Singleton<BooksManager>.instance.GetEnabledBooks(true);
		
		List<BookDescr> tempDescrBooks = new List<BookDescr>();
		List<BookDescr> tempWeeklyBooks = new List<BookDescr>();
		List<BookDescr> tempFreeBooks = new List<BookDescr>();
		List<BookDescr> tempBooks = new List<BookDescr>();
		
		// The checks are an else-if chain, so a book that is both pre-open and free lands only in
		// the pre-open group.
		foreach(BookDescr bookDesr in enabledBooksList)
		{
			if(bookDesr.isPreOpen)
			{
				tempDescrBooks.Add(bookDesr);
			}
			else if(bookDesr.isWeeklyOpen)
			{
				tempWeeklyBooks.Add(bookDesr);
			}
			else if(bookDesr.isFree)
			{
				tempFreeBooks.Add(bookDesr);				
			}
			else
			{
				tempBooks.Add(bookDesr);
			}
		}
		
		if(bookDescrs != null)
		{
			bookDescrs.Clear();
		}
		else
		{
			bookDescrs = new List<BookDescr>();
		}
		
		foreach(BookDescr bookDesr in tempDescrBooks)
		{
			bookDescrs.Add(bookDesr);	
		}
		foreach(BookDescr bookDesr in tempWeeklyBooks)
		{
			bookDescrs.Add(bookDesr);	
		}				
		foreach(BookDescr bookDesr in tempFreeBooks)
		{
			bookDescrs.Add(bookDesr);	
		}
		foreach(BookDescr bookDesr in tempBooks)
		{
			bookDescrs.Add(bookDesr);	
		}		
	}

	/// <summary>
	/// Two modes. Normally it queues every free, not yet downloaded, non-coming-soon and
	/// non-standalone book and continues the chain afterwards. When the DownloadBookAlert flag is
	/// 1, it clears the flag, queues only the book whose productId matches currentBookId, and opens
	/// that book once downloaded.
	/// </summary>
	private void DownloadBooks()
	{
		List<BookDescr> booksToDownload = new List<BookDescr>();
		if (Singleton<BookStorePrefs>.instance.GetInt("DownloadBookAlert") != 1)
		{
			foreach(BookDescr bookDescr in bookDescrs)
			{
				// Coming-soon and standalone books are never queued here, because they have no
				// content package to fetch.
				if(bookDescr.isFree && !bookDescr.isDownloaded && !bookDescr.isComingSoon && !bookDescr.isStandAlone)
				{
					booksToDownload.Add(bookDescr);
				}
			}		
			alertDownload.SetBooksToDownload(booksToDownload);
			BooksDownloading(false);
		}
		else
		{
			Singleton<BookStorePrefs>.instance.SetInt("DownloadBookAlert", 0);
			foreach(BookDescr bookDescr in bookDescrs)
			{
				if (bookDescr.productId == Singleton<BookStorePrefs>.instance.GetString("currentBookId"))
				{
					booksToDownload.Add(bookDescr);
					break;
				}
			}
			alertDownload.SetBooksToDownload(booksToDownload);
			BooksDownloading(true);
		}
	}
	
	/// <summary>
	/// Step 8 of the alert chain. On the first load, or when a single-book download is pending, it
	/// starts DownloadBooks, which resumes the chain itself. Otherwise it moves to the next step
	/// and clears a set Launch flag.
	/// </summary>
	private void Downl()
	{
			if (BookLoader.firstLoad)
			{
				showBanner = true;
			}
			
		if (BookLoader.firstLoad || Singleton<BookStorePrefs>.instance.GetInt("DownloadBookAlert") == 1)
		{
			// firstLoad is cleared before downloading, so later visits to this scene take the else
			// branch.
			BookLoader.firstLoad = false;
			DownloadBooks();
		}
		else
		{
			CheckAlertsOrder();
			
			if (Singleton<BookStorePrefs>.instance.GetInt("Launch") == 1)
			{
				Singleton<BookStorePrefs>.instance.SetInt("Launch", 0);
				Singleton<BookStorePrefs>.instance.Save();
			}
		}
	}

	/// <summary>
	/// Step 9: a registered user (positive user id) who has not yet seen the registration thanks
	/// gets it once; the flag is stored when the alert completes.
	/// </summary>
	private void ShowThanksAlert()
	{
			k = Singleton<UserData>.instance.getUserID();
			if ((k > 0) && (!Singleton<BookStorePrefs>.instance.HasKey("ThanksShowed")))
				{					
					alertInviteBonus.onComplete = () => {
						Singleton<BookStorePrefs>.instance.SetInt("ThanksShowed", 1);
						Singleton<BookStorePrefs>.instance.Save();
						CheckAlertsOrder();
					};
					alertInviteBonus.Show(true, InviteBonusType.REGISTRATION_BONUS);
				}
				else
				{
					CheckAlertsOrder();
				}
	}
	
	/// <summary>
	/// Step 4: awards install bonuses one app at a time. Each bonus stores the app's name, coins
	/// and package for the alert, and on completion marks the app installed and rescans. The chain
	/// moves on only when a scan finds no newly installed app.
	/// </summary>
	private void ShowAppInstallBonus()
	{
		foreach (AppDescr tempApp in Singleton<AppsInstallsStorage>.instance.AppList)
		{
			// Copied into a loop-local variable so the completion lambda below captures this app
			// rather than the loop variable.
			AppDescr item = tempApp;
			if (!item.isInstalled && CustomFunctions.IsAppInstalled(item.package_name))
			{
				Singleton<BookStorePrefs>.instance.SetString("APP_INSTALL_APPNAME", item.app_name);
				Singleton<BookStorePrefs>.instance.SetInt("APP_INSTALL_COINS_BONUS", item.install_bonus);
				Singleton<BookStorePrefs>.instance.SetString("APP_INSTALL_APP_PACKAGE", item.package_name);
				
				Singleton<BookStorePrefs>.instance.Save();
				
				alertInviteBonus.onComplete = () => 
				{
					
					Singleton<AppsInstallsStorage>.instance.SetAppAsInstalled(item);
					ShowAppInstallBonus();
				};
				
				alertInviteBonus.Show(true, InviteBonusType.APP_INSTALL_BONUS);
				return;
			}	
		}
		
		CheckAlertsOrder();
	}
	
	/// <summary>
	/// Step 5: shows the sender invite bonus if flagged, otherwise the receiver bonus, and when
	/// either alert completes the chain resumes.
	/// </summary>
	private void ShowAlertInviteBonus()
	{
		if (Singleton<BookStorePrefs>.instance.HasKey("ShowSenderBonusAlert"))
		{
			alertInviteBonus.onComplete = () => { 
			CheckAlertsOrder(); };
			alertInviteBonus.Show(true, InviteBonusType.SENDER_BONUS);
		} 
		else if (Singleton<BookStorePrefs>.instance.HasKey("ShowReceiverBonusAlert"))
		{
			alertInviteBonus.onComplete = () => { 
			CheckAlertsOrder(); };
			alertInviteBonus.Show(true, InviteBonusType.RECEIVER_BONUS);
		} else
		{
			CheckAlertsOrder();
		}
	}

	/// <summary>
	/// Step 2: shows the registration prompt once, only to users with no user id; the key is
	/// deleted before the prompt opens so a later launch does not show it again.
	/// </summary>
	private void ShowRegInformAlert()
	{
	       if (Singleton<BookStorePrefs>.instance.HasKey("ShowRegInformAlert") && Singleton<UserData>.instance.userID <= 0)
	       {
			Singleton<BookStorePrefs>.instance.DeleteKey("ShowRegInformAlert");
			Singleton<BookStorePrefs>.instance.Save();

			AlertCallback callback = () => 
			{
				CheckAlertsOrder();
			};
			
			alertRegInform.onClose += callback;
			alertRegInform.Open(true);
	       } else
		{
			CheckAlertsOrder();
		}
	}

	/// <summary>
	/// Step 10, the last one: offers to continue reading only when the notFromScene flag is 1;
	/// otherwise it calls the chain once more, which runs no further step.
	/// </summary>
	private void ShowContinueAlert()
	{
		if (Singleton<BookStorePrefs>.instance.GetInt("notFromScene") == 1)
		{
			setContinue();
			return;
		} else
		{
			CheckAlertsOrder();
		}
	}
	
	/// <summary>
	/// Dispatches the next startup step. Every branch either opens something whose callback calls
	/// back here or calls back here directly, so the steps run strictly one after another.
	/// </summary>
	private void CheckAlertsOrder()
	{
		Singleton<iOSBinding>.instance.Log("CheckAlertsOrder " + currentAlertToShow);		
		
		// A pending buy-book request overrides the chain: the flag is cleared and, if its book is
		// in the list, the book flow opens and the step counter is left unchanged.
		if(Singleton<BookStorePrefs>.instance.GetInt("showBuyBookAlert") == 1)
		{
			Singleton<BookStorePrefs>.instance.SetInt("showBuyBookAlert", 0);
			foreach (BookDescr bd in bookDescrs)
			{
				if (bd.productId == Singleton<BookStorePrefs>.instance.GetString("showBuyBookAlertBookId"))
				{
					loadCurrentBook(bd);
					return;
				}
			}
		}
		
		currentAlertToShow++;
		switch (currentAlertToShow)
		{
			case 1: 
			{
					appInstallInform.onComplete = () => 
					{
						CheckAlertsOrder();
					};
					appInstallInform.Show();
				break;
				}
			case 2:	ShowRegInformAlert();
				break;
			case 3 :
				{
					// The default of 1 makes a missing key count as already shown, so this alert
					// appears only after the flag has been explicitly set to 0.
					if (Singleton<BookStorePrefs>.instance.GetInt("isAlretShowed", 1) == 0)
					{
						if (alertOpenBooks != null)
						{
							
							alertOpenBooks.Open(true);
							alertOpenBooks.onClose += () => 
							{
								CheckAlertsOrder();
							};
							
							Singleton<BookStorePrefs>.instance.SetInt("isAlretShowed", 1);
							Singleton<BookStorePrefs>.instance.Save();
						}
					}
					else
					{
						CheckAlertsOrder();
					}
					break;
				}
			case 4 : ShowAppInstallBonus();
				break;
			case 5 : ShowAlertInviteBonus();
				break;
			case 6 : setDailyBonus();
				break;
			case 7 : CallPlayEvents();
				break;
			case 8 : Downl();
				break;
			case 9 : ShowThanksAlert();
				break;
			case 10 : ShowContinueAlert();
				break;
		}
	}

	/// <summary>
	/// Step 7: plays either the first-launch intro voice or a rotating greeting and animates the
	/// tree for the clip's length, then schedules the next step after that same length.
	/// </summary>
	public void CallPlayEvents()
	{
		Singleton<iOSBinding>.instance.Log("CallPlayEvents()");
		// Both early returns leave the chain without scheduling another step.
		if (AlertBase.isOtherAlertOpen)
		{
			return;
		}
		if (auth_type == 0)
		{
			return;
		}
		LanguagesManager lm = LanguagesManager.sharedObject();
		string playSound = null;
		
		// IsIntroPlayed is only tested for presence, so storing 0 is enough to mark the intro as
		// played.
		if (!Singleton<BookStorePrefs>.instance.HasKey("IsIntroPlayed"))
		{
			playSound = CustomFunctions.CombinePath(new string[] { lm.currentLanguage, introSound });
			Singleton<BookStorePrefs>.instance.SetInt("IsIntroPlayed", 0);
			Singleton<BookStorePrefs>.instance.Save();
		}
		else
		{	
			if (Singleton<BookStorePrefs>.instance.GetInt("notFromScene") == 0)
			{
				if (rndAutoPlaySound != null)
				{
					if (rndAutoPlaySound.Length > 1)
					{
						int rnd = 0;
						// For Russian the index advances by one but skips 1 and wraps at Length.
						// With Length 4: a first run plays 0 and stores 1, then the next runs play
						// 2, 3, 0, 2 and so on.
						if (lm.currentLanguage == "ru")
						{
							if (rndAutoPlaySound.Length > 0)
							{
								if (Singleton<BookStorePrefs>.instance.HasKey("AppOpenSoundIndex"))
								{
									rnd = Singleton<BookStorePrefs>.instance.GetInt("AppOpenSoundIndex");
									rnd++;
									
									if (rnd == 1)
									{
										rnd++;
									}
									
									if (rnd >= rndAutoPlaySound.Length)
									{
										rnd = 0;
									}
									
									Singleton<BookStorePrefs>.instance.SetInt("AppOpenSoundIndex", rnd);
									Singleton<BookStorePrefs>.instance.Save();
								}
								else
								{
									Singleton<BookStorePrefs>.instance.SetInt("AppOpenSoundIndex", 1);
									Singleton<BookStorePrefs>.instance.Save();
								}
							}
						}
						else
						{
							// For other languages the index alternates 0 and 1: a first run stores
							// 0 and plays 0, then the next run plays 1, then 0.
							if (rndAutoPlaySound.Length >= 2)
							{
								if (Singleton<BookStorePrefs>.instance.HasKey("AppOpenSoundIndex"))
								{
									rnd = Singleton<BookStorePrefs>.instance.GetInt("AppOpenSoundIndex") == 0 ? 1 : 0;
									Singleton<BookStorePrefs>.instance.SetInt("AppOpenSoundIndex", rnd);
									Singleton<BookStorePrefs>.instance.Save();
								}
								else
								{
									Singleton<BookStorePrefs>.instance.SetInt("AppOpenSoundIndex", 0);
									Singleton<BookStorePrefs>.instance.Save();
								}
							}
						}
						
						playSound = CustomFunctions.CombinePath(new string[] {lm.currentLanguage, rndAutoPlaySound[rnd]});
					}
				}
				
			}
		}
		
		if (audioClip != null && !audioClip.isPlaying)
		{
			audioClip.Load(playSound, gameObject, false);
			Debug.Log("playing " + playSound);
			audioClip.AudioLoop = false;
			audioClip.Play();
			treeAmination.StartAnimation();
			treeAmination.Invoke("CompleteAnimation", audioClip.AudioLength);
		}

		// Delaying the next step by the clip length keeps later alerts from opening over the
		// voice.
		Invoke("CheckAlertsOrder", audioClip.AudioLength);
	}
	
	/// <summary>
	/// Lays out paging controls from the book count, refreshes the shelf and coins, then starts the
	/// alert chain 2.7 s after the scene appears.
	/// </summary>
	void Start()
	{
		buyBooks.gameObject.SetActive(Singleton<BooksManager>.instance.getAdvBannerBooksCount() > 0);
		
		Singleton<DownloadBinding>.instance.stopAdvDownloading = false;
		// Up to 4 books fit one page, so the arrows and dots are hidden. Up to 8 books need two
		// dots, which are moved closer because the third is hidden. More books use every dot.
		if (bookDescrs.Count <= booksPerPage)
		{
			if (leftButton != null && rightButton != null)
			{
				leftButton.gameObject.SetActive(false);
				rightButton.gameObject.SetActive(false);
			} 
			
			if (dots != null)
			{
				CustomFunctions.SetActiveRecursively(MainMenuDot.parent, false);
			}
		}
		else if (bookDescrs.Count <= booksPerPage*2)
		{
			dots[0].Initialize();
			dots[1].Initialize();
			dots[2].SetActive(false);
			
			Vector3 tempVector = dots[0].gameObject.transform.localPosition;
			dots[0].gameObject.transform.localPosition = new Vector3(-0.12f, tempVector.y, tempVector.z);
			dots[1].gameObject.transform.localPosition = new Vector3(0.9f, tempVector.y, tempVector.z);
		}
		else
		{
			foreach (MainMenuDot dot in dots)
			{
				dot.Initialize();	
			}	
		}
		
		telescope.opacity = 0.0f;
		dots[0].SetActive(true);
		UpdateBuyAllButton();		

		mainMenu = this;
		EnvironmentBase.isBlocked = false;
		
		k = -1;
		OnBooksUpdated();
		
		Debug.Log("CheckOrder 2.7");
		Invoke("CheckAlertsOrder", 2.7f);
	}
	
	private void OnBookTap(BookDescr book)
	{
		Singleton<iOSBinding>.instance.Log("OnBookPressed" + book.sceneName);
			
		StopTreeAnimation();
		loadCurrentBook(book);		
	}
	
	/// <summary>
	/// Picks the buy-all button state. When in-app coin packs exist, it offers the pack that covers
	/// the shortfall: unbought price 300 with 120 coins gives a shortfall of 180 passed to
	/// GetRightInApp. Without packs, it chooses between the buy-all offers and a download-all
	/// action.
	/// </summary>
	private void UpdateBuyAllButton()
	{
		float totalBuyedPrice   = Singleton<BooksManager>.instance.totalBuyedPrice;
		float totalUnbuyedPrice = Singleton<BooksManager>.instance.totalUnbuyedPrice;
		float allInAppPrice	    = Singleton<BooksManager>.instance.buyAllInAppPrice;
		int undawnloadedCount = Singleton<BooksManager>.instance.getUndownloadedBooksCount();
		if (Singleton<BooksManager>.instance.inAppList.Count > 0)
		{
			int defecite = (int)totalUnbuyedPrice - Singleton<UserData>.instance.getCoins();
			PurchasableItem item = Singleton<BooksManager>.instance.GetRightInApp(defecite);
			
			int seesionID = Singleton<BookStorePrefs>.instance.GetInt("HistorySessionID");
			// From the third history session on, Russian users see the free-coins state instead of
			// a coin pack.
			if (seesionID >= 3 && LanguagesManager.sharedObject().currentLanguage == "ru")
			{
				buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.FREE_COINS);
			} else
			{
				if (defecite <= 0 || item == null)
				{
					buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.HIDEN);
				}
				else
				{
					buyAllbutton.SetState(item);
				}
			}
		}
		else
		{
			buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.HIDEN);
			if (bookDescrs != null)
			{
				// Nothing bought yet gives the discounted offer; otherwise buy-all shows only
				// while the unbought books cost at least as much as the buy-all price.
				if(totalBuyedPrice == 0f)
				{
					buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.BUY_ALL_30);
				}
				else if(totalUnbuyedPrice >= allInAppPrice)
					{
						buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.BUY_ALL);
					}
					else if(totalUnbuyedPrice < allInAppPrice)
						{
							buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.HIDEN);
						}
			}
			// Checked last so it overrides the states above: with everything bought and more than
			// one book left to download, the button offers download-all unless the pref reads
			// "Hide".
			if(totalUnbuyedPrice == 0f && undawnloadedCount > 1 && Singleton<BookStorePrefs>.instance.GetString("DownloadAllShow") != "Hide")
			{
				Singleton<BookStorePrefs>.instance.SetString("DownloadAllShow", "Showed");
				Singleton<BookStorePrefs>.instance.Save();
				buyAllbutton.SetState(MainMenuBuyAllButton.BuyAllSate.DOWNLOAD_ALL);
			}
		}	
	}

	/// <summary>
	/// Buys a coin pack behind the parental gate. It needs a connection, and the screen stays
	/// blocked until one of the billing callbacks runs.
	/// </summary>
	private void BuyRightInAppp(PurchasableItem inApp)
	{
		playBtnClickMusic(buyAllbutton.gameObject);
		StopTreeAnimation();
		Singleton<PCManager>.instance.ShowAlertParentControl(EnvironmentType.BOOKSTORE,
			true,
			() =>
			{
				if (Singleton<iOSBinding>.instance.hasInternetConnection())
				{
					EtceteraAndroid.showProgressDialog(string.Empty,string.Empty);
					
					buyBookAlert.blockScreen(true);
					// The first and fourth billing callbacks both credit the coins, flagged
					// verified and unverified; the second and third only unblock the screen.
					Singleton<Billing>.instance.Purchase(inApp.Id,
					                                        () => OnBuyRightInAppSuccess(inApp,true),
					                                        () => OnBuyRightInAppFail(),
					                                        () => OnBuyRightInAppFail(),
					                                        () => OnBuyRightInAppSuccess(inApp,false)
					                                        );
				}
				else
				{
					alertConnectionError.onSuccess = null;
					alertConnectionError.onFailed = null;
					alertConnectionError.Open();
				}
			},
			() =>
			{
			}
		);
	}
	
	/// <summary>
	/// Credits the pack's coins whether or not the purchase was verified; the flag only selects
	/// whether analytics records a purchase or a verification-failure event.
	/// </summary>
	private void OnBuyRightInAppSuccess(PurchasableItem inApp, bool verified)
	{
		buyBookAlert.blockScreen(false);
		Singleton<iOSBinding>.instance.Log("========= buyFeature");
		Singleton<UserData>.instance.AddCoins(inApp.coinsCost);
		Singleton<iOSBinding>.instance.Log("inApp.usdPrice: " + inApp.usdPrice);
		
		if (verified)
			Singleton<Analytics>.instance.LogPurchase("Buy Coins", inApp.usdPrice, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
		else
		    Singleton<Analytics>.instance.LogEvent("Buy Coins", "verification fail", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
		Singleton<Analytics>.instance.LogEvent(inApp.abTestConversionEvent,AnalyticsType.AMAZON);
	}
	
	private void OnBuyRightInAppFail()
	{
		buyBookAlert.blockScreen(false);
	}

	/// <summary>
	/// Buys the buy-all in-app behind the parental gate, with the same connection check and screen
	/// blocking as BuyRightInAppp.
	/// </summary>
	private void BuyAllBooks(string inAppID)
	{
		Singleton<iOSBinding>.instance.Log("========= "+inAppID);
		playBtnClickMusic(buyAllbutton.gameObject);
		StopTreeAnimation();
		Singleton<PCManager>.instance.ShowAlertParentControl(
			EnvironmentType.BOOKSTORE,
			true,
			() =>
			{
				Singleton<iOSBinding>.instance.Log("========= onSuccess");
				if (Singleton<iOSBinding>.instance.hasInternetConnection())
				{
					Singleton<iOSBinding>.instance.Log("========= hasInternetConnection");

					EtceteraAndroid.showProgressDialog(string.Empty,string.Empty);

					buyBookAlert.blockScreen(true);
					Singleton<Billing>.instance.Purchase(inAppID,
					                                     () => OnBuyAllSuccess(),
					                                     () => OnBuyAllFail(),
					                                     () => OnBuyAllFail(),
					                                     () => OnBuyAllSuccess());
				}
				else
				{
					alertConnectionError.onSuccess = null;
					alertConnectionError.onFailed = null;
					alertConnectionError.Open();
				}
		},
			() =>
			{
				
		}
		);		
	}
	
	/// <summary>
	/// Marks the buy-all product as owned under the key held in the inAppID field, which
	/// OnBuyAllTap sets before the purchase starts, then tells BooksManager and queues the newly
	/// available free downloads.
	/// </summary>
	private void OnBuyAllSuccess()
	{
		buyBookAlert.blockScreen(false);
		Singleton<iOSBinding>.instance.Log("========= buyFeature");
		
		Singleton<Analytics>.instance.LogPurchase("Buy Book", Singleton<BooksManager>.instance.buyAllInAppUSDPrice, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
		
		Singleton<BooksManager>.instance.UpdateNotify();
		Singleton<BookStorePrefs>.instance.SetInt(inAppID, 1);
		Singleton<BookStorePrefs>.instance.Save();
		DownloadBooks();
	}
	
	private void OnBuyAllFail()
	{
		buyBookAlert.blockScreen(false);
	}
	
	/// <summary>
	/// Routes a buy-all tap by button state. CRISTMAS and FREE_COINS open the kiosk tab behind the
	/// parental gate. With in-app packs, it buys the pack chosen in UpdateBuyAllButton. Otherwise
	/// the button state picks buy-all, download-all, or an external store page for the hidden
	/// state.
	/// </summary>
	private void OnBuyAllTap(MainMenuBuyAllButton.BuyAllSate state, PurchasableItem inApp)
	{
		if (inApp != null)
		{
			Singleton<Analytics>.instance.LogEvent("MainMenu BuyAll tap", "buy", inApp.coinsCost.ToString(), AnalyticsType.HISTORY);
		}
		
		if (state == MainMenuBuyAllButton.BuyAllSate.CRISTMAS)
		{
			Singleton<Analytics>.instance.LogEvent("Gift from MainMenu(Pressed)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
			
			Singleton<PCManager>.instance.ShowAlertParentControl (
				EnvironmentType.BOOKSTORE,
				true,
				() =>
				{
					alertKiosk.Show(true, AlertKioskTabType.BUY_COINS, EnvironmentType.BOOKSTORE);
				},
				() =>
				{
			}
			);
			
		} else if (state == MainMenuBuyAllButton.BuyAllSate.FREE_COINS)
		{
			Singleton<PCManager>.instance.ShowAlertParentControl (
				EnvironmentType.BOOKSTORE,
				true,
				() =>
				{
					alertKiosk.Show(true, AlertKioskTabType.FREE_COINS, EnvironmentType.BOOKSTORE);
					Singleton<Analytics>.instance.LogEvent("show FreeCoins", "from", "Main menu", AnalyticsType.LOCALYTICS | AnalyticsType.HISTORY);
				},
				() =>
				{
			}
			);
		} else
		{
			Singleton<iOSBinding>.instance.Log("BuyAllPressed");
			if (Singleton<BooksManager>.instance.inAppList.Count > 0)
			{
				if (inApp == null)
				{
					return;
				}
				BuyRightInAppp(inApp);
			}
			else
			{
				switch(state)
				{
					case MainMenuBuyAllButton.BuyAllSate.BUY_ALL : { 
						Singleton<Analytics>.instance.LogEvent("Buy.AllBooks_After_1-2_Bought.Clicked", AnalyticsType.FLURRY);
						inAppID = Singleton<BooksManager>.instance.buyAllInAppID;
						BuyAllBooks(inAppID);									
						break;
					}
					case MainMenuBuyAllButton.BuyAllSate.BUY_ALL_30 : { 
						Singleton<Analytics>.instance.LogEvent("Buy_All_Books_Clicked(Discount 20%)", AnalyticsType.FLURRY);
						inAppID = Singleton<BooksManager>.instance.buyAllInAppID;
						BuyAllBooks(inAppID);
						break;
					}
					case MainMenuBuyAllButton.BuyAllSate.DOWNLOAD_ALL : 
						DownloadBooks(); break;
					case MainMenuBuyAllButton.BuyAllSate.HIDEN : 
					{
						Singleton<PCManager>.instance.ShowAlertParentControl(EnvironmentType.BOOKSTORE, true,
							
							() =>
							{
								Singleton<Analytics>.instance.LogEvent("MainMenu.ADV_M4(Clicked)", AnalyticsType.FLURRY);	
								Application.OpenURL("https://play.google.com/store/apps/details?id=com.alsanix.bookstore4");
							},
							
							() =>
							{
							}
						);
						
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reacts to BooksManager updates: it syncs the coin counter, rebuilds the list and refreshes
	/// the current page's slots in place without the page animation, then re-evaluates the buy-all
	/// button.
	/// </summary>
	private void OnBooksUpdated()
	{
		Singleton<iOSBinding>.instance.Log("OnBooksUpdated" + coins);
		if(coins != null)
		{
			coins.currentCoins = Singleton<UserData>.instance.getCoins();
		}
		
		// The slot checks let this run safely from Start and from update events even when slots
		// are not assigned.
		if(book1 != null && book2 != null && book3 != null && book4 !=null)
		{
			GetBooks();
			book1.Refresh(GetBookAt(currentOffset * booksPerPage + 0));
			book2.Refresh(GetBookAt(currentOffset * booksPerPage + 1));
			book3.Refresh(GetBookAt(currentOffset * booksPerPage + 2));
			book4.Refresh(GetBookAt(currentOffset * booksPerPage + 3));
		
			UpdateBuyAllButton();
		}
	}
	
	/// <summary>
	/// Endless loop that, for each slot whose book still needs attention, waits 0.75 s and glows it
	/// in and out twice (about 3.75 s per book); when no book qualifies it yields once per frame.
	/// </summary>
	public IEnumerator WaveGlow()
	{
		while (true)
		{
			if (IsNeedToGlow(book1.bookDescr))
			{
				yield return new WaitForSeconds(0.75f);
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book1.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book1.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book1.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book1.glowObj));
			}
			
			if (IsNeedToGlow(book2.bookDescr))
			{
				yield return new WaitForSeconds(0.75f);
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book2.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book2.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book2.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book2.glowObj));				
			}
			
			if (IsNeedToGlow(book3.bookDescr))
			{
				yield return new WaitForSeconds(0.75f);
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book3.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book3.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book3.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book3.glowObj));				
			}
			
			if (IsNeedToGlow(book4.bookDescr))
			{
				yield return new WaitForSeconds(0.75f);
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book4.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book4.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowIn (0.75f, book4.glowObj));
				yield return StartCoroutine(CustomFunctions.GlowOut (0.75f, book4.glowObj));				
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Jumps to a tapped dot's page. Offsets beyond maxOffset are clamped, and tapping the current
	/// page only releases the guard.
	/// </summary>
	private void OnDotTap(int offset)
	{
		Singleton<Analytics>.instance.LogEvent("MainMenu dot tap", AnalyticsType.HISTORY);
		if (!isButtonPressed)
		{
			isButtonPressed = true;
		
			if (offset > maxOffset)
			{
				offset = maxOffset;
				isButtonPressed = false;
			}
			if (currentOffset != offset)
			{
				currentOffset = offset;
				PlayLeavesSound();
				StartCoroutine(ExecuteCoroutine
				(
					HideItems, 
					() =>
					 {
								SetItemsByOffset(currentOffset);
								StartCoroutine(ExecuteCoroutine
								 (
									ShowItems,
									() => 
									{isButtonPressed = false;}
								 ));
					 }
									
				));
						
				// The dot is activated at once, before the page animation finishes.
				dots[currentOffset].SetActive(true);
			}
			else {isButtonPressed = false;}
		}
	}
	
	/// <summary>
	/// Opens the coin kiosk behind the parental gate; the tap does nothing further when no in-app
	/// packs are configured.
	/// </summary>
	public void OnBuyCoinsTap(GKBase self, int count)
	{
		StopTreeAnimation();
		if (Singleton<BooksManager>.instance.inAppList.Count > 0)
		{	
			Singleton<PCManager>.instance.ShowAlertParentControl (
				EnvironmentType.BOOKSTORE, 
				true,
				() =>
				{
					alertKiosk.Show(true, AlertKioskTabType.BUY_COINS, EnvironmentType.BOOKSTORE);
				},
				() =>
				{
				}
			);
		}
		else
		{
		}
	}
	
	private void OnParentControlTap(GKBase self, int count)
	{
		playBtnClickMusic(self.gameObject);
		StopTreeAnimation();
		Singleton<PCManager>.instance.ShowAlertParentControl (
			EnvironmentType.BOOKSTORE, 
			true,
			() =>
			{
				options.Open(true);
			},
			() =>
			{
			}
		);
	}
	
	/// <summary>
	/// A book glows while it is pre-open or weekly-open and its scene has no IsVisited_ key yet.
	/// </summary>
	private bool IsNeedToGlow(BookDescr bDescr)
	{
		return (bDescr.isPreOpen || bDescr.isWeeklyOpen) && !Singleton<BookStorePrefs>.instance.HasKey("IsVisited_" + bDescr.sceneName);
	}
	 
	/// <summary>
	/// Wraps indices with modulo, so a short last page repeats books from the start: 10 books on
	/// page 2 show indices 8, 9, 0, 1. It needs at least one book, because the modulo by a zero
	/// count throws.
	/// </summary>
	private BookDescr GetBookAt(int index)
	{
		return bookDescrs[index % bookDescrs.Count];
	}
	 
	/// <summary>
	/// Reads currentOffset rather than its argument, so callers must update currentOffset before
	/// calling.
	/// </summary>
	private void SetItemsByOffset(int offset)
	{
		book1.Initialize(GetBookAt(currentOffset * booksPerPage + 0));
		book2.Initialize(GetBookAt(currentOffset * booksPerPage + 1));
		book3.Initialize(GetBookAt(currentOffset * booksPerPage + 2));
		book4.Initialize(GetBookAt(currentOffset * booksPerPage + 3));
		
		// Only one WaveGlow may run; it is stopped and the glows zeroed before the new page's loop
		// starts.
		if (booksBlink != null)
		{
			StopCoroutine(booksBlink);
			booksBlink = null;
		}
		
		book1.glowObj.opacity = 0;
		book2.glowObj.opacity = 0;
		book3.glowObj.opacity = 0;
		book4.glowObj.opacity = 0;
		
		booksBlink = WaveGlow();
		StartCoroutine(booksBlink);
	}
	
	/// <summary>
	/// Starts all four hide animations together and waits only on the fourth; all share the same
	/// duration, so they finish together.
	/// </summary>
	private IEnumerator HideItems()
	{
		StartCoroutine(book1.Hide(openCloseAnimationTime));
		StartCoroutine(book2.Hide(openCloseAnimationTime));
		StartCoroutine(book3.Hide(openCloseAnimationTime));
		yield return StartCoroutine(book4.Hide(openCloseAnimationTime));
		yield break;
	}
	
	private IEnumerator ShowItems()
	{
		StartCoroutine(book1.Show(openCloseAnimationTime));
		StartCoroutine(book2.Show(openCloseAnimationTime));
		StartCoroutine(book3.Show(openCloseAnimationTime));
		yield return StartCoroutine(book4.Show(openCloseAnimationTime));
		yield break;
	}
	
	protected void PlayLeavesSound()
	{
		CoreAudio coreAudio = new CoreAudio();
		coreAudio.AudioLoop = false;
		coreAudio.Load(leavesSound, leftButton.gameObject, false);
		coreAudio.Play();
	}

	/// <summary>
	/// Rounds up to the next multiple: RoundBy(10,4) gives 10-2+4=12, RoundBy(8,4) gives 8, and
	/// RoundBy(0,4) gives 0.
	/// </summary>
	private int RoundBy(int num, int multi)
	{
		int remdr = num % multi;
		if(remdr == 0)
		{
			return num;
		}
		return (num - remdr + multi);
	}
		
	/// <summary>
	/// Also reached from IdleBooks with a null sender. Any call ends the idle hint and persists the
	/// arrow-pressed flag, even when a turn is already in progress.
	/// </summary>
	private void OnLeftButtonPressed(GKBase self, int tapCount)
	{
		isNothingDone = false;
		
		Singleton<BookStorePrefs>.instance.SetInt("mainMenuArrowPressed", 1);
		Singleton<BookStorePrefs>.instance.Save();
		
		Singleton<Analytics>.instance.LogEvent("MainMenu Left pressed", AnalyticsType.HISTORY);
		
		if(!isButtonPressed)
		{
			isButtonPressed = true;
			playBtnClickMusic(rightButton.gameObject);
			// Steps back with wrap-around: adding maxOffset modulo the page count equals
			// subtracting one, so with maxOffset 2 page 0 goes to 2 and page 1 to 0.
			currentOffset = (currentOffset + maxOffset) % (maxOffset + 1);
			
			if(currentOffset < 0)
			{
				currentOffset = 0;
				isButtonPressed = false;
			}
			else
			{
				// Touches stay disabled from the start of the hide animation until the show
				// animation completes.
				Singleton<iOSBinding>.instance.disableAllTouches();
				PlayLeavesSound();
				StartCoroutine(ExecuteCoroutine
				(
					HideItems, 
					() =>
					 {
						SetItemsByOffset(currentOffset);
						StartCoroutine(ExecuteCoroutine
						 (
							ShowItems,
							() => 
							{
								isButtonPressed = false;
								Singleton<iOSBinding>.instance.enableAllTouches();
							}
						 ));
					 }
									
				));
			}
			dots[currentOffset].SetActive(true);
		}
	}
	
	/// <summary>
	/// Mirror of OnLeftButtonPressed that steps forward, with the same flag, guard and touch
	/// blocking.
	/// </summary>
	private void OnRightButtonPressed(GKBase self, int tapCount)
	{
		isNothingDone = false;
		
		Singleton<BookStorePrefs>.instance.SetInt("mainMenuArrowPressed", 1);
		Singleton<BookStorePrefs>.instance.Save();
		
		Singleton<Analytics>.instance.LogEvent("MainMenu Right pressed", AnalyticsType.HISTORY);
		
		if(!isButtonPressed)
		{
			isButtonPressed = true;
			playBtnClickMusic(rightButton.gameObject);
			// Forward wrap: with maxOffset 2 the pages go 0, 1, 2, 0.
			currentOffset = (currentOffset + 1) % (maxOffset + 1);
			
			if (currentOffset > maxOffset)
			{
				currentOffset = maxOffset;
				isButtonPressed = false;
			}
			else
			{
				PlayLeavesSound();
				Singleton<iOSBinding>.instance.disableAllTouches();
				StartCoroutine(ExecuteCoroutine
				(
					HideItems, 
					() =>
					 {
						SetItemsByOffset(currentOffset);
						StartCoroutine(ExecuteCoroutine
						 (
							ShowItems,
							() => 
							{
								isButtonPressed = false;
								Singleton<iOSBinding>.instance.enableAllTouches();
							}
						 ));
						}
									
				));
			}
			dots[currentOffset].SetActive(true);
		}
	}
	
	/// <summary>
	/// Runs an optional coroutine to completion and then an optional callback; the page-turn
	/// handlers nest it to chain hide, re-initialise and show.
	/// </summary>
	private IEnumerator ExecuteCoroutine(System.Func<IEnumerator> action = null, System.Action oncomplete = null)
	{
		if (action != null)
			yield return StartCoroutine(action());
		if (oncomplete != null)
			oncomplete();
		yield break;
	}
	
	/// <summary>
	/// Event subscriptions are tied to enable and disable so a disabled menu receives no taps,
	/// download notices or book updates.
	/// </summary>
	private void OnEnable()
	{
		leftButton.onTap += OnLeftButtonPressed;
		rightButton.onTap += OnRightButtonPressed;
		
		alertDownload.onDownloaded += OnBookDownloaded;
        
		if (Singleton<BooksManager>.instance != null)
		{
			Singleton<BooksManager>.instance.OnUpdated += OnBooksUpdated;
		}
	}
	
	private void OnDisable()
	{
		leftButton.onTap -= OnLeftButtonPressed;
		rightButton.onTap -= OnRightButtonPressed;

		alertDownload.onDownloaded -= OnBookDownloaded;

		if (Singleton<BooksManager>.instance != null)
		{
			Singleton<BooksManager>.instance.OnUpdated -= OnBooksUpdated;
		}
	}
	
	private void OnDestroy()
	{
		leftButton.onTap -= OnLeftButtonPressed;
		rightButton.onTap -= OnRightButtonPressed;
		
		if (Singleton<BooksManager>.instance != null)
		{
			Singleton<BooksManager>.instance.OnUpdated -= OnBooksUpdated;
		}
		
	}
	
	/// <summary>
	/// Persists the selected book, target scene and environment for the loader scene, then stops
	/// pending invokes and coroutines so no alert step or glow runs during the switch.
	/// </summary>
	protected void loadLevel()
	{		
		AlertBase.isOtherAlertOpen = false;		
		Singleton<BookStorePrefs>.instance.SetString("currentBookId", selectedBookId);
		Singleton<BookStorePrefs>.instance.SetString("SceneToLoad", sceneForOpen);
		Singleton<BookStorePrefs>.instance.SetString("EnvironmentToLoad", "Environment");
				
		Singleton<BookStorePrefs>.instance.Save();
		
		mainMenu = null;
		
		CancelInvoke();
		StopAllCoroutines();
				
		Application.LoadLevel("SceneLoader");
	}
		
	/// <summary>
	/// Opens a book from its descriptor. It logs first-read and read counts, fades the loader in
	/// over 1 s, sets Environment to 1, and loads the scene 1.1 s later, after the fade.
	/// </summary>
	public void loadBook(BookDescr item)
	{
		if(!Singleton<BookStorePrefs>.instance.HasKey("ReadFirstBook"))
		{
			Singleton<BookStorePrefs>.instance.SetInt("ReadFirstBook", 1);	
			Singleton<BookStorePrefs>.instance.Save();
			Singleton<Analytics>.instance.LogEvent("Book_First_Clicked", "read", item.sceneName, AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
		}
		Singleton<Analytics>.instance.LogEvent("Books_Most_Read", "all",  item.sceneName, AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);	
		
		Singleton<iOSBinding>.instance.disableAllTouches();
			
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		loaderPixel.opacity = 0f;
		Tween.OpacityTo(loaderPixel, "to", 1f, "time", 1f);
		
		selectedBookId = item.productId;
		sceneForOpen = item.sceneName;
		
		Singleton<BookStorePrefs>.instance.SetInt("Environment", 1);
		Singleton<BookStorePrefs>.instance.DeleteKey("isFromEuroMenu");
		Singleton<BookStorePrefs>.instance.Save();
		
		Invoke("loadLevel", 1.1f);
	}
	
	/// <summary>
	/// Opens a named level directly; the name serves as both book id and scene, and Environment is
	/// set to 0 instead of 1.
	/// </summary>
	public void loadBook(string levelName)
	{
		Singleton<iOSBinding>.instance.Log("load level by Name: "+levelName);
				
		Singleton<iOSBinding>.instance.Log("level name "+levelName);
		Singleton<iOSBinding>.instance.disableAllTouches();
		
		loaderPixel.opacity = 0f;
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		Tween.OpacityTo(loaderPixel, "to", 1f, "time", 1f);		
		selectedBookId = levelName;
		sceneForOpen = levelName;

		Singleton<BookStorePrefs>.instance.SetInt("Environment", 0);
		
		Invoke("loadLevel", 1.1f);
	}
	
	/// <summary>
	/// Re-downloads every downloadable book, downloaded or not, from the options screen. Ad
	/// downloading is paused, and cancel, success or failure each return the user to options.
	/// </summary>
	public void reDownload()
	{
		List<BookDescr> booksToDownload = new List<BookDescr>();
		
		foreach (BookDescr bookDescr in bookDescrs)
		{
			if(!bookDescr.isComingSoon && !bookDescr.isStandAlone)
			{
				booksToDownload.Add(bookDescr);
			}
		}
		
		if (booksToDownload.Count == 0)
		{
			return;
		}
		
		alertDownload.SetBooksToDownload(booksToDownload);
		Singleton<DownloadBinding>.instance.downloadAgain = true;
		Singleton<DownloadBinding>.instance.stopAdvDownloading = true;
		alertDownload.onCancel = () => {
			Singleton<BooksManager>.instance.UpdateNotify();
			options.Open(true);
		};
		alertDownload.onSuccess = () => 
		{
			Singleton<DownloadBinding>.instance.stopAdvDownloading = false;				
			options.Open(true);
		};
		alertDownload.onFailed = () => 
		{
			alertDownload.Close();
			alertConnectionError.onSuccess = () => {
				options.Open(true);
			};
			Singleton<DownloadBinding>.instance.stopAdvDownloading = false;	
			alertConnectionError.Open();
		};
		     	
		alertDownload.Open(true);
	}

	/// <summary>
	/// Marks the matching book, matched by name, as downloaded in the local list and passes the
	/// update to BooksManager.
	/// </summary>
	private void OnBookDownloaded(BookDescr book)
	{
		Singleton<iOSBinding>.instance.Log("OnBookDownloaded " + book.name);
		foreach(BookDescr bd in bookDescrs)
		{
			if (bd.name == book.name)
			{
				Singleton<iOSBinding>.instance.Log("if(bd.name == book.name) " + bd.name + " " + book.name);
				bd.isDownloaded = true;
				Singleton<BooksManager>.instance.UpdateBook(bd, true, true);
				break;
			}
		}
	}
	
	/// <summary>
	/// Opens the download alert for the queued books. With none queued, it just advances the chain.
	/// When loading is true, success opens the first downloaded book; otherwise it continues the
	/// alert chain.
	/// </summary>
	private void BooksDownloading(bool loading = true)
	{
		if(alertDownload.GetCountBooksToDownload() == 0)
		{
			CheckAlertsOrder();
			return;
		}
		
		StopTreeAnimation();
		
		// Ad downloading is paused while books download and resumed on success or failure.
		Singleton<DownloadBinding>.instance.stopAdvDownloading = true;
		alertDownload.onCancel = () => {
			Singleton<BooksManager>.instance.UpdateNotify();
			CheckAlertsOrder();
		};
		alertDownload.onSuccess = () => {
			if(loading)
			{
				loadBook(alertDownload.GetDownloadedBook(0));
			}
			else
			{
				CheckAlertsOrder();
			}
			
			Singleton<BooksManager>.instance.UpdateNotify();
			Singleton<DownloadBinding>.instance.stopAdvDownloading = false;
		};
		alertDownload.onFailed = () => 
		{
			alertDownload.Close();
			alertConnectionError.onSuccess = () => {
				CheckAlertsOrder();
			};
			Singleton<DownloadBinding>.instance.stopAdvDownloading = false;	
			alertConnectionError.Open();
		};
			
		alertDownload.Open(true);
	}

	/// <summary>
	/// Decides how a tapped book opens. A standalone book leads through an alert and the parental
	/// gate to its external link. A paid book goes through the buy alert, then downloads or opens.
	/// A free book opens if downloaded and is downloaded first otherwise.
	/// </summary>
	protected void loadCurrentBook(BookDescr item)
	{
		if (item.isStandAlone)
		{
			standAloneBookAlert.Show(true, () => {
				Singleton<PCManager>.instance.ShowAlertParentControl (
				EnvironmentType.BOOKSTORE, 
				true,
				() =>
				{
					Application.OpenURL(item.standAloneUrl);
				},
				() =>
				{
				}
			);
			});
			return;
		}
				
		if (!item.isFree)
		{
			buyBookAlert.bookItem = item;

			buyBookAlert.onSuccess = () => 
			{
				if(!item.isDownloaded)
				{
					alertDownload.SetBooksToDownload(item);
					BooksDownloading(true);	
				}
				else
				{
					loadBook(item);
				}
			};
			
			buyBookAlert.onFailed += () => 
			{
			};
			
			Singleton<Analytics>.instance.LogEvent("Buy book screen view", "book", CoreText.sharedObject().getTextWithLocale(item.sceneName , "en"), AnalyticsType.LOCALYTICS | AnalyticsType.GA);
			buyBookAlert.Open(true);			
		}
		else if(item.isFree && item.isDownloaded)
		{
			loadBook(item);
		}
		else if(item.isFree && !item.isDownloaded)
		{
			alertDownload.SetBooksToDownload(item);
			BooksDownloading(true);	
		}
	}
	
	/// <summary>
	/// Each click plays on a fresh CoreAudio bound to the given object, so rapid clicks can
	/// overlap.
	/// </summary>
	protected void playBtnClickMusic(GameObject obj)
	{
		CoreAudio coreAudio = new CoreAudio();
		coreAudio.AudioLoop = false;
		coreAudio.Load(btnClickSound, obj, false);
		coreAudio.Play();
	}
	
	/// <summary>
	/// Wires the visible controls: the Android parent-control button, the coin counter chosen by
	/// whether in-app packs exist, the astronomer button for the current language, and the
	/// book-shelf shortcut.
	/// </summary>
	protected void setEventsHandlers()
	{
		isFingerOut = true;
		
		parentControlAndroid.onTap += OnParentControlTap;
		CustomFunctions.SetActiveRecursively(parentControl.gameObject, false);
		
		// With in-app packs the Android coin button is used and the other hidden, and the reverse
		// otherwise; coins is taken from whichever stays visible.
		if (Singleton<BooksManager>.instance.inAppList.Count > 0)
		{
			buyCoinsAndroid.onTap += OnBuyCoinsTap;
			CustomFunctions.SetActiveRecursively(buyCoins.gameObject, false);
			coins = buyCoinsAndroid.gameObject.GetComponent<CoinsView>();
		}
		else
		{
			buyCoins.onTap += OnBuyCoinsTap;
			CustomFunctions.SetActiveRecursively(buyCoinsAndroid.gameObject, false);
			coins = buyCoins.gameObject.GetComponent<CoinsView>();
		}		
		
		
		astronom_ru.gameObject.SetActive(false);
		astronom_en.gameObject.SetActive(false);
		
		// The telescope fades in while a finger is down on the astronomer and fades out on
		// release, leaving or tapping; a tap opens the "scroll" level.
		if (LanguagesManager.sharedObject().currentLanguage == "ru")
		{
			astronom_ru.gameObject.SetActive(true);
			astronom_ru.onFingerDown += (GKBase a) => 
			{
				isFingerOut = false;
				Tween.OpacityTo(telescope, "to", 1.0f, "time", 0.2f);
			};
			
			astronom_ru.onFingerUp += (GKBase a) => 
			{
				isFingerOut = true;
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
			};
			
			astronom_ru.onTap += (GKBase a, int b) =>
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				playBtnClickMusic(astronom_ru.gameObject);
				Singleton<Analytics>.instance.LogEvent("StarDust.Play(Clicked)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				loadBook("scroll");
			};
			
			astronom_ru.onFingerOut += (GKBase a) => 
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				if (isFingerOut == true)
					return;
				isFingerOut = true;	
			};

			astronom_ru.onFingerDown += (GKBase a) => 
			{
				isFingerOut = false;
				Tween.OpacityTo(telescope, "to", 1.0f, "time", 0.2f);
			};
			
			astronom_ru.onFingerUp += (GKBase a) => 
			{
				isFingerOut = true;
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
			};
			
			astronom_ru.onTap += (GKBase a, int b) =>
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				playBtnClickMusic(astronom_ru.gameObject);
				Singleton<Analytics>.instance.LogEvent("StarDust.Play(Clicked)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				loadBook("scroll");
			};
			
			astronom_ru.onFingerOut += (GKBase a) => 
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				if (isFingerOut == true)
				return;
				isFingerOut = true;
			};
		}
		else
		{
			astronom_en.gameObject.SetActive(true);
			astronom_en.onFingerDown += (GKBase a) => 
			{
				isFingerOut = false;
				Tween.OpacityTo(telescope, "to", 1.0f, "time", 0.2f);
			};
			
			astronom_en.onFingerUp += (GKBase a) => 
			{
				isFingerOut = true;
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
			};
			
			astronom_en.onTap += (GKBase a, int b) =>
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				playBtnClickMusic(astronom_en.gameObject);
				Singleton<Analytics>.instance.LogEvent("StarDust.Play(Clicked)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				loadBook("scroll");
			};
			
			astronom_en.onFingerOut += (GKBase a) => 
			{
				Tween.OpacityTo(telescope, "to", 0.0f, "time", 0.5f);
				if (isFingerOut == true)
				return;
				isFingerOut = true;				
			};
		}
		
		buyBooks.onTap += (GKBase a, int b) =>
		{
			playBtnClickMusic(buyBooks.gameObject);
			loadBook("M2BookShelf");
		};
	}
	
	/// <summary>
	/// Offers to resume reading when a saved page is non-zero and the saved id is not "NA". If no
	/// listed book has that id, it returns without advancing the chain; otherwise it resets
	/// isContinueRead and moves on.
	/// </summary>
	protected void setContinue()
	{
		string id = Singleton<BookStorePrefs>.instance.GetString("continueBookId");
		
		if(Singleton<BookStorePrefs>.instance.GetInt("continueBookPage") != 0 && id != "NA")
		{
			BookDescr loadItem = null;
			foreach (BookDescr bookDescr in bookDescrs)
			{
				if(bookDescr.productId == id)
				{
					loadItem = bookDescr;
					break;
				}
			}
			if (loadItem == null)
			{
				return;
			}
	        continueAlert.bookItem = loadItem;
						
			showBanner = false;
			continueAlert.Open(true);
			continueAlert.onYes = () =>
	        {
	            Singleton<Analytics>.instance.LogEvent("ContinueReading(Clicked)", "book", loadItem.name, AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
	            loadBook(loadItem);
	        };
		}
		else
		{
			Singleton<BookStorePrefs>.instance.SetInt("isContinueRead", 0);
			Singleton<BookStorePrefs>.instance.Save();
			CheckAlertsOrder();
		}
	}
	
	/// <summary>
	/// Step 6: shows the daily bonus when the server date is past the stored date. On first use it
	/// stores yesterday's date and shows the bonus only if IsOneTimeRead allows. If the bonus is
	/// not shown, a sync runs 3 s later and the chain advances.
	/// </summary>
	protected void setDailyBonus()
	{
		bool showDailyBonus = false;
		
		DateTime lastDate, now = ServerDateTime.GetDateFromServer();
		
		if (Singleton<BookStorePrefs>.instance.HasKey("DailyBonusDate"))
		{
			lastDate = DateTime.Parse(Singleton<BookStorePrefs>.instance.GetString("DailyBonusDate"));
	        if (now.Date > lastDate.Date) 
	        	showDailyBonus = true;    
	        	
		}
		else
		{
			// Storing yesterday's date means any later check, even on the same day, finds today
			// past the stored day.
			Singleton<BookStorePrefs>.instance.SetString("DailyBonusDate", now.AddDays(-1).Date.ToString());
			Singleton<BookStorePrefs>.instance.Save();
			
			if(Singleton<ABTestPushParser>.instance.IsOneTimeRead())
			{
				showDailyBonus = true;
				
			}else{
				showDailyBonus = false;
			}
		}
		if (showDailyBonus == true && auth_type != 0)
		{
			dailyBonusAlert.onSuccess = () => 
			{
				CheckAlertsOrder();
			};
			
			showBanner = false;
			dailyBonusAlert.Show(true);
		}
		else
		{
			Invoke("InvokeSyncWithParse", 3);
			CheckAlertsOrder();
		}
		
		dailyBonusChecked = true;
	}
	
	/// <summary>
	/// Starts the looping ambient sound at once. On a launch flagged 1 it plays the intro music
	/// once and switches to the looping background music after the intro's length; otherwise the
	/// loop starts immediately.
	/// </summary>
	protected void loadBackgroundMusic(int launch)
	{
		if(backgroundMusic == null)
		{
			backgroundMusic = new GameObject("backgroundMusic");
		}
		// Both audio holders are parented to the menu so they are destroyed with it.
		backgroundMusic.transform.parent = gameObject.transform;
		if(backgroundMusicClip == null)
		{
			backgroundMusicClip = new CoreAudio(true);
		}
		
		if(backgroundSfxMusic == null)
		{
			backgroundSfxMusic = new GameObject("backgroundSfxMusic");
		}
		backgroundSfxMusic.transform.parent = gameObject.transform;
		if(backgroundSfxMusicClip == null)
		{
			backgroundSfxMusicClip = new CoreAudio(true);
		}
		
		backgroundSfxMusicClip.Load(bgSfxMusic, backgroundSfxMusic, false);
		backgroundSfxMusicClip.AudioLoop= true;
		backgroundSfxMusicClip.Play();
		
		if(launch == 1)
		{
			backgroundMusicClip.Load(introMusic, backgroundMusic, false);
			backgroundMusicClip.AudioLoop= false;
			backgroundMusicClip.Play();
			Invoke("playBackgroundMusic", backgroundMusicClip.AudioLength);			
		}
		else
		{
			playBackgroundMusic();
		}
	}
	
	protected void playBackgroundMusic()
	{
		if(backgroundMusicClip != null)
		{
			backgroundMusicClip.Load(bgMusic, backgroundMusic, false);
			backgroundMusicClip.AudioLoop= true;
			backgroundMusicClip.Play();
		}
	}
	
	/// <summary>
	/// Ends the tree animation and silences the voice clip when the user acts; if the clip was
	/// still playing, the alert chain is advanced at once.
	/// </summary>
	private void StopTreeAnimation()
	{
		if(treeAmination != null)
		{
			treeAmination.CompleteAnimation();				
			if(audioClip.isPlaying)
			{
				CheckAlertsOrder();
			}			
		}
		if(audioClip != null)
		{
			audioClip.Stop();
		}
	}
	
	/// <summary>
	/// Shows a dimming overlay by fading it from 0 to the given opacity over 0.3 s, attaching the
	/// optional tap handler.
	/// </summary>
	public void showPixel(float opacity, GKObject pixel, GKTapEvent onClick)
	{
		if (onClick != null)
			pixel.onTap += onClick;
		pixel.gameObject.SetActive(true);
		pixel.opacity = 0f;
		Tween.OpacityTo(pixel, "to", opacity, "time", 0.3f);
	}
	
	/// <summary>
	/// Detaches the handler given to showPixel and deactivates the overlay only after its fade-out
	/// completes.
	/// </summary>
	public void hidePixel(GKObject pixel, GKTapEvent onClick)
	{
		if (onClick != null)
			pixel.onTap -= onClick;
		Tween.OpacityTo(pixel, "to", 0, "time", 0.3f, "oncomplete",
				 () => CustomFunctions.SetActiveRecursively(pixel.gameObject, false));
	}
	
	public void Update()
	{
		// The Escape key, the Android back button under Unity, quits the application from the
		// menu.
		if (Input.GetKeyUp (KeyCode.Escape))
		{
			Application.Quit();
		}		
	}

	/// <summary>
	/// Invoked by name from setDailyBonus so the BooksManager sync starts on a delay as a coroutine
	/// owned by this menu.
	/// </summary>
	private void InvokeSyncWithParse()
	{
		StartCoroutine(Singleton<BooksManager>.instance.SyncWithParse());
	}
}
