/*
 * Runs the startup splash, then hands control to the next scene. Start sets input and frame rate,
 * picks the title object by language and calls StartAndroid. In loader mode the logo fades in with
 * an optional sound. settalelogo fires three seconds later by name, picks a title by platform
 * name, and ShowTaleLogo chains fades that end in OnMovieFinish. OnMovieFinish sets up managers
 * and launch analytics through initPrefs. It then either loads a standalone book scene directly,
 * or fades the camera background to black so that LoadMainMenu can pass control to the scene
 * loader through the SceneToLoad preference.
 */
using UnityEngine;
using System.Collections;
#pragma warning disable 1591
	

public class BookLoader : MonoBehaviour 
{
	public Camera camera;
	
    public GKObject logo;
    public GKObject logoTitle;
    /// <summary>
    /// Chosen in Start from taleTitleRus or taleTitleEng by language, so StartAndroid and
    /// settalelogo must run after that choice.
    /// </summary>
    private GKObject taleTitle;
    public GKObject tale;
    public GKObject taleTitleRus;
    public GKObject taleTitleEng;
    public GKObject taleTitleM4;
    public GKObject taleLogoM4;
    /// <summary>
    /// When true, the full splash sequence runs. When false, StartAndroid only fades the tale
    /// objects out, and nothing in this class moves on to OnMovieFinish.
    /// </summary>
    public bool isLoader;
    public static bool firstLoad = true;

    public AudioSource splahSound;

    /// <summary>
    /// Unity runs this as a coroutine. All the work happens before the single yield, in the first
    /// frame.
    /// </summary>
    IEnumerator Start()
	{
        Singleton<iOSBinding>.instance.enableLogging = true;
        Singleton<Analytics>.instance.SetCurrencyCode("USD"); 
        
        
        // Single touch and a 30 fps cap are set here, before any splash tween starts.
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 30;
        Singleton<iOSBinding>.instance.disableAllTouches();
        // Only the exact code "ru" picks the Russian title; every other language falls back to
        // English.
        if (LanguagesManager.sharedObject().currentLanguage == "ru")
        {
            taleTitle = taleTitleRus;
        }
        else
        {
            taleTitle = taleTitleEng;
        }
        StartAndroid();
        yield return null;

	}

    private void initPrefs()
    {
        Singleton<BooksManager>.instance.Init();
        ABTestPushParser abpush = Singleton<ABTestPushParser>.instance;
        ParseConstants inst = Singleton<ParseConstants>.instance;
        AppsInstallsStorage appsInstallsStorage = Singleton<AppsInstallsStorage>.instance;
        AppListManager appListManager = Singleton<AppListManager>.instance;
        AppPagesAdvManager appPageManager = Singleton<AppPagesAdvManager>.instance;

        Singleton<Billing>.instance.Init();

		// A stored "Showed" state becomes "Hide" on every launch; any other value is left as it
		// is.
		if (Singleton<BookStorePrefs>.instance.GetString("DownloadAllShow") == "Showed")
		{
			Singleton<BookStorePrefs>.instance.SetString("DownloadAllShow", "Hide");
		}

		// This class writes 1 here, while the scene loaders in this document write 0 in their
		// Start, so the stored value shows which of the two ran last.
		Singleton<BookStorePrefs>.instance.SetInt("notFromScene",1);
		Singleton<BookStorePrefs>.instance.Save();

        string currentVersion = PlatformsManager.sharedObject().GetDefaultPlatform().bundleVersion;
        // With no AppVersion key this counts as a first launch. Otherwise a different stored
        // version is logged as two separate events, old and new, and an equal version logs
        // nothing.
        if (!Singleton<BookStorePrefs>.instance.HasKey("AppVersion"))
        {
            // setting App Version info to Localytics
            Singleton<Analytics>.instance.LogEvent("First Launch", "version", currentVersion, AnalyticsType.LOCALYTICS, false);
        }
        else
        {
            string savedVersion = Singleton<BookStorePrefs>.instance.GetString("AppVersion");
            if (savedVersion != currentVersion)
            {
                // setting App Version info to Localytics
                Singleton<Analytics>.instance.LogEvent("Update App", "prev_version", savedVersion, AnalyticsType.LOCALYTICS, false);
                Singleton<Analytics>.instance.LogEvent("Update App", "current_version", currentVersion, AnalyticsType.LOCALYTICS, false);
            }

            
        }

        // AnalyticsType values are combined with bitwise OR, so one call reports to several
        // targets at once.
        Singleton<Analytics>.instance.LogScreen("MainMenu", AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);
        Singleton<Analytics>.instance.LogEvent("App Launches", AnalyticsType.LOCALYTICS | AnalyticsType.FB | AnalyticsType.GA, false);
    }

    public void Hide()
	{
		// With clear flags set to Nothing, the camera stops clearing the screen before the loader
		// object is destroyed.
		camera.clearFlags = CameraClearFlags.Nothing;
        Destroy( gameObject );
	}

    /// <summary>
    /// Reached at the end of ShowTaleLogo's fade chain. Prefs and analytics are set up and Launch=1
    /// is saved first. Then every running tween is stopped, so no splash fade carries over into the
    /// scene change.
    /// </summary>
    public void OnMovieFinish() {
        initPrefs();

        Singleton<BookStorePrefs>.instance.SetInt("Launch", 1);
        Singleton<BookStorePrefs>.instance.Save();
        Tween.StopAll();

        Platforms pd = PlatformsManager.sharedObject().GetDefaultPlatform();
        // Platform names are matched by lowercase substring, so for example "Standalone_ru" takes
        // this branch. Such builds skip the fade: the book's menu scene loads if all its zips are
        // already extracted, otherwise the downloader scene loads.
        if (pd.name.ToLower().Contains ("standalone"))
        {
            var list = SingleBookDownloader.GetItemsToDownload(Singleton<BooksManager>.instance.standAloneBook, Singleton<BooksManager>.instance.zipsDownloadLocalUrl);
            if (SingleBookDownloader.IsAllZipsExtracted(list)) {
                Application.LoadLevelAsync(Singleton<BooksManager>.instance.menuType.ToString());
            } else {
                Application.LoadLevelAsync("SingleBookDownloader");
            }
            return;
        }
        
        // Fades camera.backgroundColor from its current value to black over one second. iTween
        // calls cameraBgColorCallBack and LoadMainMenu by name, so renaming either method silently
        // breaks the fade or the hand-off.
        iTween.ValueTo(gameObject, iTween.Hash(
                                    "from", camera.backgroundColor, 
                                    "to", Color.black, 
                                    "time", 1.0f,
                                    "onupdatetarget", gameObject,
                                    "onupdate", "cameraBgColorCallBack",
                                    "easetype", iTween.EaseType.linear,
                                    "onComplete", "LoadMainMenu",
                                    "onCompleteTarget", gameObject));
        
    }

    public void LoadMainMenu() 
    {
        // The scene loaders in this document read SceneToLoad to decide what to load, so it is
        // saved before switching to the loader scene.
        Singleton<BookStorePrefs>.instance.SetString("SceneToLoad", "MainMenu");
        Singleton<BookStorePrefs>.instance.Save();

        Application.LoadLevel("SceneLoader");
    }

    /// <summary>
    /// Update target for the background fade; newValue is the interpolated color for the current
    /// frame.
    /// </summary>
    public void cameraBgColorCallBack(Color newValue)
    {
        camera.backgroundColor = newValue;
    }

    void StartAndroid(){
        // The loader branch zeroes every splash object's opacity, so nothing shows before
        // setamayalogo fades the logo in. settalelogo runs after three seconds, which leaves two
        // seconds of full logo after its one-second fade.
        if (isLoader)
        {
            logo.opacity = 0;
            tale.opacity = 0;
            logoTitle.opacity = 0;
            taleTitle.opacity = 0;
            taleTitleM4.opacity = 0;
            taleLogoM4.opacity = 0;
            setamayalogo();
            if (splahSound != null)
            {
                splahSound.Play();
            }
            Invoke("settalelogo", 3.0f);
        }
        else
        {
            // Here the tale and its title start fully visible, and setOnInit fades them out.
            logo.opacity = 0;
            tale.opacity = 1;
            logoTitle.opacity = 0;
            taleTitle.opacity = 1;
            setOnInit();   
        }
    }
    protected void setamayalogo()
    {
        CustomFunctions.SetActiveRecursively(logo.gameObject, true);

        // Stopping running tweens first keeps an older opacity tween from fighting the new
        // one-second fade to full.
        Tween.Stop(logo);
        Tween.Stop(logoTitle);

        Tween.OpacityTo(logo, "to", 1f, "time", 1f);
        Tween.OpacityTo(logoTitle, "to", 1f, "time", 1f);
    }

    /// <summary>
    /// The parameters shadow the fields of the same names, so tale and taleTitle here are the
    /// arguments, while logo and logoTitle are fields. Timeline: logo out 0–1 s, tale in 1–2 s,
    /// hold 1 s, tale out 3–4 s, then OnMovieFinish. Only the title tween at each stage carries the
    /// callback; both tweens at a stage last equally long.
    /// </summary>
    private void ShowTaleLogo(GKObject tale, GKObject taleTitle)
    {
        taleTitle.gameObject.SetActive(true);

        Tween.Stop(logo);
        Tween.Stop(logoTitle);

        Tween.OpacityTo(logo, "to", 0f, "time", 1f);
        Tween.OpacityTo(logoTitle, "to", 0f, "time", 1, "oncomplete", new TweenCallback(delegate()
        {
            CustomFunctions.SetActiveRecursively(tale.gameObject, true);

            Tween.Stop(tale);
            Tween.Stop(taleTitle);

            Tween.OpacityTo(tale, "to", 1f, "time", 1f);
            Tween.OpacityTo(taleTitle, "to", 1f, "time", 1, "oncomplete", new TweenCallback(delegate()
            {
                Tween.Stop(logo);
                Tween.Stop(logoTitle);

                // The logo is deactivated only once it is fully transparent and the tale is fully
                // shown.
                CustomFunctions.SetActiveRecursively(logo.gameObject, false);

                Tween.Stop(tale);
                Tween.Stop(taleTitle);

                Tween.OpacityTo(tale, "to", 0f, "time", 1, "delay", 1);
                Tween.OpacityTo(taleTitle, "to", 0f, "time", 1, "delay", 1, "oncomplete", new TweenCallback(delegate {
                    Tween.Stop(tale);
                    Tween.Stop(taleTitle);
                    CustomFunctions.SetActiveRecursively(tale.gameObject, false);
                    OnMovieFinish();
                }));
            }));
        }));


    }

    /// <summary>
    /// The title is picked by exact, case-sensitive platform name. Andr_ru_M2 uses the
    /// language-based taleTitle from Start, while Android_en_M3 and any unmatched name use the
    /// English title.
    /// </summary>
    protected void settalelogo()
    {
        Platforms pd = PlatformsManager.sharedObject().GetDefaultPlatform();
        if (pd.name == "Andr_ru_M4")
        {
            ShowTaleLogo(tale, taleTitleM4);
            return;
        }
        if (pd.name == "Andr_ru_M4_b1")
        {
            ShowTaleLogo(tale, taleTitleRus);
            return;
        }
        if (pd.name == "Andr_ru_M2")
        {
            ShowTaleLogo(tale, taleTitle);
            return;
        }
        if (pd.name == "Android_en_M3")
        {
            ShowTaleLogo(tale, taleTitleEng);
            return;
        }

        ShowTaleLogo(tale, taleTitleEng);
    }

    protected void setOnInit()
    {
        // The tale is activated first so its fade is visible. After a one-second delay, it and its
        // title fade out over half a second.
        CustomFunctions.SetActiveRecursively(tale.gameObject, true);
        Tween.Stop(tale);
        Tween.Stop(taleTitle);

        Tween.OpacityTo(tale, "to", 0f, "time", 0.5f, "delay", 1);
        Tween.OpacityTo(taleTitle, "to", 0f, "time", 0.5f, "delay", 1);
    }
}
