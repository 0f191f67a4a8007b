/*
 * Runs the main menu of a single book in several languages. Awake raises one full-screen cover,
 * picked by the stored "Launch" value. When the notification center reports that screen adaption
 * is complete, that cover fades out and ShowMenu builds the menu for the current language.
 * ShowMenu records each element's resting position and scale, parks the elements off screen and
 * wires their tap handlers, then Open animates them back in. Reading-mode taps store a mode string
 * in BookStorePrefs, and LoadBook then fades in a cover and switches scenes. The settings tap
 * passes through a parental gate before Close hands over to the options menu.
 */
using UnityEngine;
using ParentControl;

[System.Serializable]
public class MenuLocationRu {
    public string language;
    public GKObject ReadToMe;
    public GKObject AutoPlay;
    public GKObject ReadMySelf;
    public GKObject Cock;
    
    
    public GKObject Policy;
    public GKObject Restore;
}

public class BookMainMenuRu: MonoBehaviour {
    /// <summary>
    /// Full-screen covers. Awake shows one of them based on the "Launch" pref: 1 gives whitePixel,
    /// 2 gives treePixel and any other value gives loaderPixel. LoadBook also reuses loaderPixel as
    /// the fade before the scene change.
    /// </summary>
    public GKObject loaderPixel; 
    public GKObject whitePixel;
    public GKObject treePixel;
    
    public GameObject titleContainer;

    public MenuLocationRu[] locations;

    public UIManagerRu uimanager;

    /// <summary>
    /// Resting scales captured in ShowMenu. Open squashes each element relative to these values and
    /// then settles it back to exactly these values.
    /// </summary>
    private Vector3 menuScale;
    private Vector3 fenceScale;
    private Vector3 logoScale;
    private Vector3 houseScale;
	
   // footer menu
    public GKObject fence;
    public GKObject flower;
    public GKObject menu;
    public GKObject house;
    public GKObject settingsAndroid;
    public GKObject settingsIOS;
    public GKMusic music;
   
    GKObject cock;
    GKObject logo;

    /// <summary>
    /// Resting local positions captured in ShowMenu before the elements are moved off screen, and
    /// the targets Open tweens to. cock_pos belongs to the Cock button's parent, because the parent
    /// is the transform that gets animated.
    /// </summary>
    Vector3 cock_pos;
    Vector3 fence_pos;
    Vector3 logo_pos;
    Vector3 menu_pos;
    Vector3 games_pos;
    Vector3 house_pos;
    
    /// <summary>
    /// Chosen in ShowMenu. When several locations share a language, the last one wins. ShowMenu
    /// reads its members right after the selection loop, so locations must contain an entry for the
    /// current language.
    /// </summary>
    private MenuLocationRu currentMenu;
   
    // slide shows
    public SlidingBookShelf bookShelf;
   
    public ContinueMenuRu continueMenu;
   
    public OptionsMenuRu optionsMenu;
    
    // Settings menu
    public SoundSettingsHandler soundSettings;
    
    Texture2D logoTexture;
    
    /// <summary>
    /// The observer is registered by method name, so the "OnScreenAdaptionComplete" string must
    /// match the method below. That notification is what starts the menu.
    /// </summary>
    void OnEnable() {
        Singleton<NotificationCenter>.instance.AddObserver(this,
                                                           "OnScreenAdaptionComplete");
    }
    
    /// <summary>
    /// Mirrors the branches in Awake and fades out the same cover: the white one over 0.5 s, the
    /// others over 2 s. Each cover is deactivated when its fade ends. ShowMenu is called at once,
    /// so the entrance animation plays while the cover is still fading.
    /// </summary>
    void OnScreenAdaptionComplete() {
        if (Singleton<BookStorePrefs>.instance.GetInt("Launch") == 1) {
            Singleton<iOSBinding>.instance.Log("OnScreenAdaptionComplete whitePixel");
            Tween.OpacityTo(whitePixel, 
                            "to", 0f, 
                            "time", 0.5f, 
                            "oncomplete", new TweenCallback(delegate() { 
                                whitePixel.gameObject.SetActive(false);
                            })); 
        } else if (Singleton<BookStorePrefs>.instance.GetInt("Launch") == 2) {
            Singleton<iOSBinding>.instance.Log("OnScreenAdaptionComplete treePixel");
            Tween.OpacityTo(treePixel, 
                            "to", 0f, 
                            "time", 2f, 
                            "oncomplete", new TweenCallback(delegate() { 
                                treePixel.gameObject.SetActive(false);
                            }));
        } else {
            Singleton<iOSBinding>.instance.Log("OnScreenAdaptionComplete loaderPixel");
            Tween.OpacityTo(loaderPixel, 
                            "to", 0f, 
                            "time", 2f, 
                            "oncomplete", new TweenCallback(delegate() { 
                                loaderPixel.gameObject.SetActive(false);
                            }));
        }
        ShowMenu();
    }
    
    /// <summary>
    /// Unity runs Awake before OnEnable, so the cover is fully opaque before the notification that
    /// removes it can arrive.
    /// </summary>
    private void Awake() {
        if (Singleton<BookStorePrefs>.instance.GetInt("Launch") == 1) {
            Singleton<iOSBinding>.instance.Log("Awake whitePixel");
            whitePixel.gameObject.SetActive(true);
            whitePixel.opacity = 1;
        } else if (Singleton<BookStorePrefs>.instance.GetInt("Launch") == 2) {
            Singleton<iOSBinding>.instance.Log("Awake treePixel");
            treePixel.gameObject.SetActive(true);
            treePixel.opacity = 1;
        } else {
            Singleton<iOSBinding>.instance.Log("Awake loaderPixel");
            loaderPixel.gameObject.SetActive(true);
            loaderPixel.opacity = 1;
        }
    }

    private void ShowMenu() {
        // Defaults the read mode to "ReadToMe" on first run and saves it, so the key is set even
        // if no mode button is tapped.
        if (!Singleton<BookStorePrefs>.instance.HasKey("BookReadMode")) {
            Singleton<BookStorePrefs>.instance.SetString("BookReadMode", "ReadToMe");
            Singleton<BookStorePrefs>.instance.Save();
        }
        foreach (MenuLocationRu location in locations) {
            if (location.language == LanguagesManager.sharedObject().currentLanguage) {
                currentMenu = location;
            }
        }
        
        string lang = LanguagesManager.sharedObject().currentLanguage;
        // Loads the title image from the current language's folder joined with the book's title
        // image path. The logo is sized at 75% of the texture's pixel size, so an 800×400 texture
        // gives a 600×300 logo.
        logoTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(
                        CustomFunctions.CombinePath(new string[] {lang, 
                            Singleton<BooksManager>.instance.titleImagePath})) as Texture2D;
        logo = GameKitChild.CreateMobileDicedObject(titleContainer.transform,
                            "Logo",
                            logoTexture,
                            GameKit.Anchor.TopCenter,
                            logoTexture.width * 0.75f,                          
                            logoTexture.height * 0.75f);            
        
        logo.gameObject.layer = LayerMask.NameToLayer("GUI");
        cock = currentMenu.Cock;
        Singleton<iOSBinding>.instance.enableAllTouches();
        
        // Resting poses must be read before the lines below move the elements away, or Open would
        // tween to the off-screen values.
        cock_pos = cock.transform.parent.localPosition;
        fence_pos = fence.transform.localPosition;
        logo_pos = logo.transform.localPosition;
        menu_pos = menu.transform.localPosition;
        house_pos = house.transform.localPosition;

        menuScale = menu.gameObject.transform.localScale;
        fenceScale = fence.gameObject.transform.localScale;
        logoScale = logo.gameObject.transform.localScale;
        houseScale = house.gameObject.transform.localScale;
        
       // animations 
        cock.transform.parent.localPosition = new Vector3(8f, 0f, 0f);
        // Entrance start poses: the Cock parent at x 8, the fence and menu below, the house and
        // logo above, and the flower rotated 90°. Close tweens to largely the same literal poses.
        fence.transform.localPosition = new Vector3(3.56f, -13f, 0f);
        flower.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        house.transform.localPosition = new Vector3(0f, 7f, 7f);
        logo.transform.localPosition = new Vector3(0f, 13f, 0f);
        menu.transform.localPosition = new Vector3(-6.24f, -17f, 0f);
        
        // Only the Android settings button gets a tap handler and is shown; the iOS one is hidden.
        settingsAndroid.onTap += OnSettingsTap;
        CustomFunctions.SetActiveRecursively(settingsIOS.gameObject, false);
        CustomFunctions.SetActiveRecursively(settingsAndroid.gameObject, true);
        
        CustomFunctions.SetActiveRecursively(currentMenu.AutoPlay.gameObject, true);
        CustomFunctions.SetActiveRecursively(currentMenu.Cock.gameObject, true);
        CustomFunctions.SetActiveRecursively(currentMenu.ReadMySelf.gameObject, true);
        CustomFunctions.SetActiveRecursively(currentMenu.ReadToMe.gameObject, true);
        // Each run of ShowMenu adds one more subscription per button. It runs once for each
        // screen-adaption notification this object receives.
        currentMenu.ReadToMe.onTap +=  OnReadToMeTap;
        currentMenu.AutoPlay.onTap += OnAutoPlayTap;
        currentMenu.ReadMySelf.onTap += OnReadMySelfTap;
        currentMenu.Cock.onTap += OnCockTap;
        Open();
    }

    /// <summary>
    /// isButtonPressed drops the tap during another button's lockout. Shelf blinking pauses while
    /// the parental gate is shown. If the gate succeeds, buttons are locked for 0.5 s, this menu
    /// closes and the options menu opens for the same language entry. If it is dismissed, blinking
    /// resumes.
    /// </summary>
    private void OnSettingsTap(GKBase self, int tapCount) {
        if (uimanager.isButtonPressed)
            return;  
        bookShelf.setPauseBlink(true);
        Singleton<ParentControlManager>.instance.ShowParentControl(EnvironmentType.RUSSIAN,
            delegate() {  
                          uimanager.disableButtons();
                          uimanager.Invoke("enableButtons", 0.5f);
                          Close();
                          optionsMenu.Open(currentMenu); },
            delegate() { bookShelf.setPauseBlink(false); },
            false);           
    }
    
    /// <summary>
    /// Each of the three read-mode handlers follows the same steps. It checks the lockout, locks
    /// the buttons, saves its mode string, schedules enableButtons by name 0.5 s later and starts
    /// LoadBook. AutoPlay stores "ReadWithoutStop".
    /// </summary>
    private void OnReadMySelfTap(GKBase self, int tapCount) {
        if (uimanager.isButtonPressed)
            return;
        uimanager.disableButtons();
        Singleton<BookStorePrefs>.instance.SetString("BookReadMode", "ReadMySelf");
        Singleton<BookStorePrefs>.instance.Save();
        uimanager.Invoke("enableButtons", 0.5f);
        LoadBook();
    }

    private void OnAutoPlayTap(GKBase self, int tapCount) {
        if (uimanager.isButtonPressed)
            return;
        uimanager.disableButtons();
        Singleton<BookStorePrefs>.instance.SetString("BookReadMode", "ReadWithoutStop");
        Singleton<BookStorePrefs>.instance.Save();
        uimanager.Invoke("enableButtons", 0.5f);
        LoadBook();
    }

    private void OnReadToMeTap(GKBase self, int tapCount) {
        if (uimanager.isButtonPressed)
            return;
        uimanager.disableButtons();
        Singleton<BookStorePrefs>.instance.SetString("BookReadMode", "ReadToMe");
        Singleton<BookStorePrefs>.instance.Save();
        uimanager.Invoke("enableButtons", 0.5f);
        LoadBook();
    }
    
    /// <summary>
    /// Opens the shelf after 0.3 s. Unlike the other buttons, this one does not check
    /// isButtonPressed.
    /// </summary>
    private void OnCockTap(GKBase self, int tapCount) {
        bookShelf.Invoke("OpenShelf", 0.3f);
    }

    /// <summary>
    /// Fades loaderPixel from transparent to opaque over 2 s, and only then writes the hand-off
    /// prefs for the loader scene. Save runs before LoadLevel so the next scene can read them.
    /// </summary>
    private void LoadBook() {
        // Prepare loading screen.
        CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
        loaderPixel.opacity = 0f;
        Tween.OpacityTo(loaderPixel, 
                        "to", 1f, 
                        "time", 2f, 
                        "oncomplete", new TweenCallback(delegate() {
                            Singleton<BookStorePrefs>.instance.SetInt("Environment", 1);
                            Singleton<BookStorePrefs>.instance.SetString("SceneToLoad",
                                                                         Singleton<BooksManager>.instance.standAloneBook);
                            Singleton<BookStorePrefs>.instance.SetString("EnvironmentToLoad",
                                                                         "Environment");
                            Singleton<BookStorePrefs>.instance.SetInt("isFromRussianMenu", 1);
                            Singleton<BookStorePrefs>.instance.Save();
                            Application.LoadLevel("RussianLoader");
                        }));       
    }

    /// <summary>
    /// Plays the entrance: each element moves to its captured position while squashed, then
    /// restores its scale in a 0.25 s second tween. The logo and house squash to x×0.9 and y×1.1,
    /// the fence the same, and the menu to ×0.8 and ×1.2. Start times are staggered: logo and house
    /// at 0 s, fence at 0.25 s, and menu, flower and Cock at 0.5 s. The last 0.5 s moves therefore
    /// end at 1.0 s.
    /// </summary>
    public void Open() {
        soundSettings.Init();
        // uimanager.house is a separate object from this class's house field.
        uimanager.house.gameObject.SetActive(true);
        float delay = 0f;
        
        Tween.MoveTo(logo, "position", logo_pos, "time", 0.75f, "delay", delay);
        Tween.ScaleTo(
                  logo,
                  "x", logoScale.x * 0.9f,
                  "y", logoScale.y * 1.1f,
                  "time", 0.5f,
                  "delay", delay,
                  "oncomplete", new TweenCallback(
                                    delegate() {
                                        // Second stage, started when the 0.5 s squash ends,
                                        // returning to the captured scale.
                                        Tween.ScaleTo(
                                                  logo,
                                                  "x", logoScale.x * 1f,
                                                  "y", logoScale.y * 1f,
                                                  "time", 0.25f
                                                  );
                                    }));
        
        Tween.MoveTo(house, "position", house_pos, "time", 0.75f, "delay", delay);
        Tween.ScaleTo(
                  house,
                  "x", houseScale.x * 0.9f,
                  "y", houseScale.y * 1.1f,
                  "time", 0.5f,
                  "delay", delay,
                  "oncomplete", new TweenCallback(
                                    delegate() {
                                        Tween.ScaleTo(
                                                  house,
                                                  "x", houseScale.x * 1f,
                                                  "y", houseScale.y * 1f,
                                                  "time", 0.25f
                                                  );
                                    }));
        
        Tween.MoveTo(fence, "position", fence_pos, "time", 0.5f, "delay", delay + 0.25f);
        Tween.ScaleTo(
                  fence,
                  "x", fenceScale.x * 0.9,
                  "y", fenceScale.y * 1.1,
                  "time", 0.5f,
                  "delay", delay + 0.25f,                 
                  "oncomplete", new TweenCallback(
                                    delegate() {  
                                        Tween.ScaleTo(
                                                  fence,
                                                  "x", fenceScale.x,
                                                  "y", fenceScale.y,
                                                  "time", 0.25f
                                                  );
                                    }));    
                                    
        Tween.MoveTo(menu, "position", menu_pos, "time", 0.5f, "delay", delay + 0.5f);
        Tween.ScaleTo(
                  menu,
                  "x", menuScale.x * 0.8f,
                  "y", menuScale.y * 1.2f,
                  "time", 0.5f,
                  "delay", delay + 0.5f,
                  "oncomplete", new TweenCallback(
                                    delegate() {
                                        Tween.ScaleTo(
                                                  menu,
                                                  "x", menuScale.x,
                                                  "y", menuScale.y,
                                                  "time", 0.25f
                                                  );
                                    }));
        
        Tween.RotateTo(
                  flower, 
                  "rotation", new Vector3(0f, 0f, 0f), 
                  "time", 0.5f, 
                  "delay", delay + 0.5f);
                  
        Tween.MoveTo(cock.transform.parent, "position", cock_pos, "time", 0.5f, "delay", delay + 0.5f);
        
        // Both are scheduled at 1 s, matching the end of the last move tween, so the shelf closes
        // and touches return only once the menu has settled.
        bookShelf.Invoke("CloseShelf", 1f);
        Invoke("EnableTouches", 1f);
    }
    
    /// <summary>
    /// Touches are re-enabled globally. uimanager buttons are re-enabled here only on the iPhone
    /// player; elsewhere only the scheduled enableButtons calls in the tap handlers restore them.
    /// </summary>
    private void EnableTouches() {
        GKTouchManager.EnableAllTouches();       
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            uimanager.enableButtons();       
    }
    
    /// <summary>
    /// Exit animation toward literal off-screen poses; the house ends at (0,1,7) and the menu at y
    /// -19. Only the menu is squashed. The shelf is hidden immediately rather than on a delay.
    /// </summary>
    public void Close() {       
        float delay = 0f;
            
        Tween.MoveTo(logo, "position", new Vector3(0f, 13f, 0f), "time", 0.75f, "delay", delay + 0.5f);                
        Tween.MoveTo(house, "position", new Vector3(0f, 1f, 7f), "time", 0.75f, "delay", delay + 0.01f);
        Tween.MoveTo(fence, "position", new Vector3(3.56f, -13f, 0f), "time", 0.5f, "delay", delay + 0.25f);
         
        Tween.MoveTo(menu, "position", new Vector3(-6.24f, -19f, 0f), "time", 0.5f, "delay", delay);
        Tween.ScaleTo(
                  menu,
                  "x", menuScale.x * 0.8f,
                  "y", menuScale.y * 1.2f,
                  "time", 0.5f,
                  "delay", delay
                  ); 
        // Delayed by 0.5 s so it starts exactly when the squash above ends, restoring the menu's
        // resting scale.
        Tween.ScaleTo(
                  menu,
                  "x", menuScale.x * 1f,
                  "y", menuScale.y * 1f,
                  "time", 0.25f,
                  "delay", delay + 0.5f
                  );
        bookShelf.HideShelf();                
        Tween.RotateTo(
                  flower, 
                  "rotation", new Vector3(0f, 0f, 90f), 
                  "time", 0.5f, 
                  "delay", delay + 0.25f);
        
        Tween.MoveTo(cock.transform.parent, "position", new Vector3(8f, 0f, 0f), "time", 0.5f, "delay", delay);
    }
    
    /// <summary>
    /// On Android the back button arrives as Escape, so pressing it quits the application.
    /// </summary>
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
}  
