/*
 * Drives a start menu with two panels. The main panel holds three reading-mode buttons plus the
 * options and amazon buttons. The settings panel holds language, policy and restore buttons, and
 * the per-language entries come from MenuLocation objects. Awake records each button's authored
 * scale and fades out a launch cover, and Start shows the current language's main entries and
 * grows them in. Options runs parent control, whose success starts OpenSettings, while the
 * settings back event starts OpenMain; each coroutine collapses one panel, waits a second, then
 * grows the other. Reading-mode taps store the chosen mode in BookStorePrefs and fade to the
 * EuroLoader scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Menu state lives in isOpen and isPCOpen, which OpenMainMenu, CloseMainMenu and the tap handlers
/// check before acting; currentMenuLocation picks which language's buttons the tweens move.
/// </summary>
public class UIManagerEn : MonoBehaviour {
    /// <summary>
    /// One entry per language, keyed by its language string in locationsDic, so two entries with
    /// the same language make Dictionary.Add throw in Awake. Only the first entry's button scales
    /// are sampled as resting scales for every language.
    /// </summary>
    [SerializeField]
    public MenuLocation[] locations;  
    private Dictionary<string,MenuLocation> locationsDic;
    public BookAdapter bookAdapter;
    public GKObject loaderPixel, whitePixel, treePixel;
    Vector3 menuScale, fenceScale, logoScale;
    /// <summary>
    /// Resting scales read in Awake while the objects still have their authored size; open tweens
    /// overshoot from them and settle back to them, and close tweens overshoot from them before
    /// shrinking to zero.
    /// </summary>
    Vector3 readScale, read2meScale, read_myselfScale, optionsScale, titleScale, rusLangBtnScale, engLangBtnScale, policyBtnScale, restoreBtnScale, mainShadowScale, restoreShadowScale, policyShadowScale, amazonScale;

    public GKObject options, rusLangBtn, engLangBtn, shadow, restoreShadow, policyShadow, amazon;

    public GKMusic music;
    public EuroMenuSettings soundSettings;

    public SlidingBookShelf bookShelf;

    /// <summary>
    /// isOpen stops repeated OpenMainMenu or CloseMainMenu calls from replaying their tweens;
    /// isPCOpen is true between the OnPCOpen and OnPCClose notifications and makes the tap handlers
    /// return early.
    /// </summary>
    bool isOpen, isPCOpen;
    public EuroMenuSettings settings;
    /// <summary>
    /// Gets five objects per location in Awake; SwitchToLocale passes a copy of it to SetRightRQ
    /// whenever the visible entries change.
    /// </summary>
    public List<BookObject> objectForRQ;
    private ReadMode mode;

    private SettingsMenuState state;
    private float time = 0;

    /// <summary>
    /// Escape quits from this menu whatever panel or shelf state is showing.
    /// </summary>
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

	/// <summary>
	/// Must run before Start: SwitchToLocale in Start zeroes the main buttons' scales, so the
	/// resting scales have to be captured here first.
	/// </summary>
	void Awake () {
        if (!BookStorePrefs.instance.HasKey("MusicVolume"))
            BookStorePrefs.instance.SetFloat("MusicVolume", 1f);
        if (!BookStorePrefs.instance.HasKey("SoundVolume"))
            BookStorePrefs.instance.SetFloat("SoundVolume", 1f);

        // The Launch value picks the cover: 1 fades the white cover out in 0.5 s, 2 fades the tree
        // cover out in 2 s, and any other value uses the loader cover over 2 s. Each cover
        // deactivates itself when its fade ends.
        if(BookStorePrefs.instance.GetInt("Launch") == 1) {
            whitePixel.gameObject.SetActive(true);
            whitePixel.opacity = 1f;
            Tween.OpacityTo(whitePixel, "to", 0f, "time", 0.5f, "oncomplete", (TweenCallback)delegate { whitePixel.gameObject.SetActive(false); }); 
        }
        else if(BookStorePrefs.instance.GetInt("Launch") == 2) {
            treePixel.gameObject.SetActive(true);
            treePixel.opacity = 1f;
            Tween.OpacityTo(treePixel, "to", 0f, "time", 2f, "oncomplete", (TweenCallback)delegate { treePixel.gameObject.SetActive(false); });
        }
        else {
            loaderPixel.gameObject.SetActive(true);
            loaderPixel.opacity = 1f;
            Tween.OpacityTo(loaderPixel, "to", 0f, "time", 2f, "oncomplete", (TweenCallback) delegate { loaderPixel.gameObject.SetActive(false); }); 
        }

        Input.multiTouchEnabled = false;
        // The frame-rate cap is global in Unity, so it stays in effect for scenes loaded later.
        Application.targetFrameRate = 30;

        // Seeds the read mode only on first run; the reading taps overwrite it later.
        if (!BookStorePrefs.instance.HasKey("BookReadMode"))
            BookStorePrefs.instance.SetString("BookReadMode", "ReadToMe");

        iOSBinding.instance.Log("========== DisableAllTouches");
        iOSBinding.instance.enableAllTouches();
        restoreShadow.opacity = 0;
        policyShadow.opacity = 0;
        locationsDic = new Dictionary<string, MenuLocation>();
        // Policy and restore taps are hooked once per location here, while the three reading
        // buttons are hooked and unhooked in SetMainActiveStatus as the language changes.
        foreach (MenuLocation location in locations) {
            locationsDic.Add(location.language, location);
            objectForRQ.Add(location.AutoPlay.GetComponent<BookObject>());
            objectForRQ.Add(location.ReadToMe.GetComponent<BookObject>());
            objectForRQ.Add(location.ReadMySelf.GetComponent<BookObject>());
            objectForRQ.Add(location.Policy.GetComponent<BookObject>());
            objectForRQ.Add(location.Restore.GetComponent<BookObject>());
            location.Policy.button.onTap += PolicyTap;
            location.Restore.button.onTap += RestoreTap;
        }
        // Only locations[0] is sampled, so every language's buttons return to these scales; an
        // empty locations array throws here.
        readScale = locations[0].AutoPlay.gameObject.transform.localScale;
        read2meScale = locations[0].ReadToMe.gameObject.transform.localScale;
        read_myselfScale = locations[0].ReadMySelf.gameObject.transform.localScale;
        policyBtnScale = locations[0].Policy.gameObject.transform.localScale;
        restoreBtnScale = locations[0].Restore.gameObject.transform.localScale;
        optionsScale = options.gameObject.transform.localScale;
        rusLangBtnScale = rusLangBtn.gameObject.transform.localScale;
        engLangBtnScale = engLangBtn.gameObject.transform.localScale;
        amazonScale = amazon.gameObject.transform.localScale;
        mainShadowScale = shadow.transform.localScale;
        restoreShadowScale = restoreShadow.transform.localScale;
        policyShadowScale = policyShadow.transform.localScale;
        // The language buttons start collapsed and stay so until OpenSettingsMenu grows them.
        rusLangBtn.gameObject.transform.localScale = Vector3.zero;
        engLangBtn.gameObject.transform.localScale = Vector3.zero;
        // Invoke calls the shelf's CloseShelf method by name after one second.
        bookShelf.Invoke("CloseShelf", 1f);
    }

    /// <summary>
    /// Sorts the array in place by ascending index, with ties broken by higher world y first. It
    /// then hands out consecutive SetRQ values from 3301: an object's gk and gkText share one
    /// number, and each of its states gets the next. For two objects with two states each, the
    /// first gets 3301 and states 3302 and 3303, and the second gets 3304 and states 3305 and 3306.
    /// Every touched object's opacity is forced to 1.
    /// </summary>
    void SetRightRQ(BookObject[] objects) {
        System.Array.Sort(objects, delegate(BookObject left, BookObject right) {
            int result;
            if (left.index == right.index)
                result = right.transform.position.y.CompareTo(left.transform.position.y);
            else
                result = left.index.CompareTo(right.index);
            return result;
        }
        );

        int RQNumber = 0;
        for (int i =0; i < objects.Length; i++) {
            RQNumber++;
            if (objects[i].gk != null) {
                objects[i].gk.SetRQ(3300 + RQNumber);
                objects[i].gk.opacity = 1f;
            }
            if (objects[i].gkText != null) {
                objects[i].gkText.SetRQ(3300 + RQNumber);
                objects[i].gkText.opacity = 1f;
            }
            foreach (GKObject obj in objects[i].states) {
                RQNumber++;
                obj.opacity = 1f;
                obj.SetRQ(3300 + RQNumber);
            }
        }
    }


    /// <summary>
    /// The order matters. SwitchToLocale(true) activates and collapses the main entries,
    /// CloseSettingsMenu(0) collapses the settings buttons at once, and OpenMainMenu(0.5) grows the
    /// main entries over about one second. Music starts 2.5 s later.
    /// </summary>
    void Start() {
        SwitchToLocale(true);
        CloseSettingsMenu(0.0f);
        OpenMainMenu(0.5f);
        iOSBinding.instance.enableAllTouches();
        Invoke("MusicPlay", 2.5f);
    }

    /// <summary>
    /// With true, the three reading entries are activated, their pressed-state visuals hidden,
    /// their tap handlers added and their scale set to zero so an open tween can grow them. With
    /// false, they are deactivated and the handlers removed.
    /// </summary>
    void SetMainActiveStatus(MenuLocation menu, bool status) {
        menu.ReadToMe.gameObject.SetActiveRecursively(status);
        menu.AutoPlay.gameObject.SetActiveRecursively(status);
        menu.ReadMySelf.gameObject.SetActiveRecursively(status);
        if (status) {
            menu.ReadToMe.buttonOver.gameObject.SetActiveRecursively(false);
            menu.AutoPlay.buttonOver.gameObject.SetActiveRecursively(false);
            menu.ReadMySelf.buttonOver.gameObject.SetActiveRecursively(false);
            menu.ReadToMe.button.onTap += Read2MeTap;
            menu.AutoPlay.button.onTap += ReadTap;
            menu.ReadMySelf.button.onTap += ReadMySelf;
            menu.ReadToMe.gameObject.transform.localScale = Vector3.zero;
            menu.AutoPlay.gameObject.transform.localScale = Vector3.zero;
            menu.ReadMySelf.gameObject.transform.localScale = Vector3.zero;
        }
        else {
            menu.ReadToMe.button.onTap -= Read2MeTap;
            menu.AutoPlay.button.onTap -= ReadTap;
            menu.ReadMySelf.button.onTap -= ReadMySelf;
        }
    }

    /// <summary>
    /// Only activates entries and resets pressed visuals; no tap wiring is needed because policy
    /// and restore taps were added once in Awake.
    /// </summary>
    void SetSettingsActiveStatus(MenuLocation menu, bool status) {
        menu.Policy.gameObject.SetActiveRecursively(status);
        menu.Restore.gameObject.SetActiveRecursively(status);
        iOSBinding.instance.Log("SetSettingsActiveStatus " + status);
        if (status) {
            menu.Policy.buttonOver.gameObject.SetActiveRecursively(false);
            menu.Restore.buttonOver.gameObject.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Set by SwitchToLocale; all open and close tweens target its buttons, so it must be set
    /// before OpenMainMenu runs, which Start ensures.
    /// </summary>
    [HideInInspector]
    public MenuLocation currentMenuLocation;
    
    /// <summary>
    /// Looks up the current language's location, and a language with no entry throws
    /// KeyNotFoundException. For that location it shows either the main or the settings entries,
    /// leaving the other set as it was, and every other language gets both sets turned off. Then
    /// the book adapter, if assigned, refreshes and the SetRQ order is reapplied.
    /// </summary>
    void SwitchToLocale(bool isMain) {
        var currentLanguage = LanguagesManager.sharedObject().currentLanguage;
        currentMenuLocation = locationsDic[currentLanguage];

        foreach (MenuLocation location in locations) {
            if (location == currentMenuLocation) {
                if (isMain)
                    SetMainActiveStatus(location, true);
                else
                    SetSettingsActiveStatus(location, true);
            }
            else {
                SetMainActiveStatus(location, false);
                SetSettingsActiveStatus(location, false);
            }
        }
        if (bookAdapter != null)
            bookAdapter.UpdateBook();

        SetRightRQ(objectForRQ.ToArray());
    }

    /// <summary>
    /// Mirrors OnDisable; the two notification names match the handler methods below.
    /// </summary>
    void OnEnable() {
        bookShelf.OnOpen += OnParentControlOpen;
        bookShelf.OnClose += OnParentControlClose;
        options.onTap += OptionsTap;
        amazon.onTap += AmazonTap;
        settings.onBackPressed += OnBackPressed;
        rusLangBtn.onTap += OnRusLangPressed;
        engLangBtn.onTap += OnEngLangPressed;
        settings.onBookPressed += OnBookPressed;
        NotificationCenter.instance.AddObserver(this, "OnPCOpen");
        NotificationCenter.instance.AddObserver(this, "OnPCClose");
    }

    void OnDisable() {
        bookShelf.OnOpen -= OnParentControlOpen;
        bookShelf.OnClose -= OnParentControlClose;
        options.onTap -= OptionsTap;
        amazon.onTap -= AmazonTap;
        settings.onBackPressed -= OnBackPressed;
        rusLangBtn.onTap -= OnRusLangPressed;
        engLangBtn.onTap -= OnEngLangPressed;
        settings.onBookPressed -= OnBookPressed;
        NotificationCenter.instance.RemoveObserver(this, "OnPCOpen");
        NotificationCenter.instance.RemoveObserver(this, "OnPCClose");
    }

    /// <summary>
    /// Repeats OnDisable's event removals; removing a handler that is not subscribed has no effect,
    /// so running after OnDisable changes nothing.
    /// </summary>
    void OnDestroy() {
        bookShelf.OnOpen -= OnParentControlOpen;
        bookShelf.OnClose -= OnParentControlClose;
        options.onTap -= OptionsTap;
        amazon.onTap -= AmazonTap;
        settings.onBackPressed -= OnBackPressed;
        rusLangBtn.onTap -= OnRusLangPressed;
        engLangBtn.onTap -= OnEngLangPressed;
        settings.onBookPressed -= OnBookPressed;
    }
    /// <summary>
    /// Disables the current language's reading and options buttons, stops the shelf's blink and
    /// sets isPCOpen so the tap guards ignore input.
    /// </summary>
    void OnPCOpen() {
        iOSBinding.instance.Log("OnPCOpen");
        OnParentControlOpen();
        bookShelf.breakBlink = true;
        isPCOpen = true;
    }
    /// <summary>
    /// Undoes OnPCOpen: buttons re-enabled, shelf blink allowed again, tap guards released.
    /// </summary>
    void OnPCClose() {
        iOSBinding.instance.Log("OnPCClose");
        OnParentControlClose();
        bookShelf.breakBlink = false;
        isPCOpen = false;
    }
    /// <summary>
    /// Back from settings: the coroutine collapses settings and reopens the main panel.
    /// </summary>
    void OnBackPressed() {
        StartCoroutine(OpenMain());
    }

    /// <summary>
    /// Acts only when the language actually changes; SwitchToLocale(false) then shows the new
    /// language's settings entries and hides every other language's.
    /// </summary>
    void OnRusLangPressed(GKBase self, int count) {
        iOSBinding.instance.Log("OnRusLangPressed");
        if (LanguagesManager.sharedObject().currentLanguage != "ru") {
            LanguagesManager.sharedObject().setCurrentLanguage("ru");
            SwitchToLocale(false);
        }
    }
    void OnEngLangPressed(GKBase self, int count) {
        iOSBinding.instance.Log("OnEngLangPressed");
        if (LanguagesManager.sharedObject().currentLanguage != "en") {
            LanguagesManager.sharedObject().setCurrentLanguage("en");
            SwitchToLocale(false);
        }
    }

    /// <summary>
    /// Same guard as the reading taps, so nothing happens while the shelf is open or moving or
    /// parent control is showing.
    /// </summary>
    void OnBookPressed() {
        if (bookShelf.currentState == ShelfState.OPEN || bookShelf.currentState == ShelfState.INPROGRESS || isPCOpen)
            return;
        iOSBinding.instance.Log("OnBookPressed");
        LoadBook();
    }

    /// <summary>
    /// Same ordering as the comparator in SetRightRQ: ascending index, with the higher y first on
    /// equal index. With both at index 1, l at y 2 and r at y 5 gives 5.CompareTo(2) = 1, so r
    /// sorts before l.
    /// </summary>
    public static int CompareObjectsZ(BookObject l, BookObject r) {
        int result;
        if (l.index == r.index)
            result = r.transform.position.y.CompareTo(l.transform.position.y);
        else
            result = l.index.CompareTo(r.index);
        return result;
    }

    void EnableTouches() {
        iOSBinding.instance.Log("========== EnableAllTouches");
    }
    /// <summary>
    /// Set while a fade to the loader runs, so repeated taps start only one load.
    /// </summary>
    bool isBookLoading = false;
    /// <summary>
    /// Blocks touches and fades the loader cover in over 2 s. Only after the fade does it write the
    /// hand-off keys and save them, so the EuroLoader scene can read them when it loads.
    /// </summary>
    void LoadBook() {
        if (isBookLoading) return;
        isBookLoading = true;
        iOSBinding.instance.disableAllTouches();
        loaderPixel.gameObject.SetActiveRecursively(true);
        loaderPixel.opacity = 0f;
        Tween.OpacityTo(loaderPixel, "to", 1f, "time", 2f, "oncomplete", (TweenCallback)delegate {
            BookStorePrefs.instance.SetInt("Environment", 1);
            BookStorePrefs.instance.SetString("SceneToLoad", BooksManager.instance.standAloneBook);
            BookStorePrefs.instance.SetString("EnvironmentToLoad", "Environment");
            BookStorePrefs.instance.SetInt("isFromEuroMenu", 1);
            BookStorePrefs.instance.Save();
            Application.LoadLevel("EuroLoader");
            isBookLoading = false;
        });  
    }

    /// <summary>
    /// Same fade as LoadBook but without the loading flag or touch block; it names the AmazonShelf
    /// scene and does not write the Environment keys.
    /// </summary>
    void LoadAmazonShelf() {
        loaderPixel.gameObject.SetActiveRecursively(true);
        loaderPixel.opacity = 0f;
        Tween.OpacityTo(loaderPixel, "to", 1f, "time", 2f, "oncomplete", (TweenCallback)delegate {
            BookStorePrefs.instance.SetString("SceneToLoad", "AmazonShelf");
            BookStorePrefs.instance.SetInt("isFromEuroMenu", 1);
            BookStorePrefs.instance.Save();
            Application.LoadLevel("EuroLoader"); 
        });  
    }

    /// <summary>
    /// Here SingleBookReadMode 2 goes with ReadToMe. The other two handlers pair 3 with
    /// ReadWithoutStop and 1 with ReadMySelf, and both keys are saved before LoadBook starts its
    /// fade.
    /// </summary>
    void Read2MeTap(GKBase self, int count) {
        if (bookShelf.currentState == ShelfState.OPEN || bookShelf.currentState == ShelfState.INPROGRESS || isPCOpen)
            return;
        BookStorePrefs.instance.SetInt("SingleBookReadMode",2);
        BookStorePrefs.instance.SetString("BookReadMode", "ReadToMe");
        BookStorePrefs.instance.Save();

        LoadBook();
    }

    void ReadTap(GKBase self, int count) {
        if (bookShelf.currentState == ShelfState.OPEN || bookShelf.currentState == ShelfState.INPROGRESS || isPCOpen)
            return;
        BookStorePrefs.instance.SetInt("SingleBookReadMode",3);
        BookStorePrefs.instance.SetString("BookReadMode", "ReadWithoutStop");
        BookStorePrefs.instance.Save();

        LoadBook();
    }

    void ReadMySelf(GKBase self, int count) {
        if (bookShelf.currentState == ShelfState.OPEN || bookShelf.currentState == ShelfState.INPROGRESS || isPCOpen)
            return;
        BookStorePrefs.instance.SetInt("SingleBookReadMode",1);
        BookStorePrefs.instance.SetString("BookReadMode", "ReadMySelf");
        BookStorePrefs.instance.Save();

        LoadBook();
    }

    void AmazonTap(GKBase self, int count) {
        LoadAmazonShelf();
    }

    /// <summary>
    /// Only the matching language's buttons are disabled; SwitchToLocale has already made every
    /// other language's entries inactive. The options button is shared and is disabled once, inside
    /// the matching iteration.
    /// </summary>
    void OnParentControlOpen() {
        foreach (MenuLocation location in locations) {
            if (location.language == LanguagesManager.sharedObject().currentLanguage) {
                iOSBinding.instance.Log("OnParentControlOpen" + LanguagesManager.sharedObject().currentLanguage);
                location.AutoPlay.GetComponent<GKButton>().enabled = false;
                location.ReadToMe.GetComponent<GKButton>().enabled = false;
                location.ReadMySelf.GetComponent<GKButton>().enabled = false;
                options.gameObject.GetComponent<GKButton>().enabled = false;
            }
        }
    }

    void OnParentControlClose() {
        foreach (MenuLocation location in locations) {
            if (location.language == LanguagesManager.sharedObject().currentLanguage) {
                iOSBinding.instance.Log("OnParentControlClose" + LanguagesManager.sharedObject().currentLanguage);
                location.AutoPlay.GetComponent<GKButton>().enabled = true;
                location.ReadToMe.GetComponent<GKButton>().enabled = true;
                location.ReadMySelf.GetComponent<GKButton>().enabled = true;
                options.gameObject.GetComponent<GKButton>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Settings open only through parent control's success callback; the second callback is empty,
    /// so the other outcome leaves the main panel as it is.
    /// </summary>
    void OptionsTap(GKBase self, int count) {
        if (bookShelf.currentState == ShelfState.OPEN || bookShelf.currentState == ShelfState.INPROGRESS || isPCOpen)
            return;
        ParentControl.ParentControlManager.instance.ShowParentControl(EnvironmentType.EURO,
         (() => {
             StartCoroutine(OpenSettings());
         }), (() => {}), false);
    }

    /// <summary>
    /// Opens a fixed privacy page through the system URL handler.
    /// </summary>
    void PolicyTap(GKBase self, int count) {
        iOSBinding.instance.Log("PolicyTap");
        Application.OpenURL("http://www.storybooks.example/ru/privacy/");
    }

    /// <summary>
    /// Both restore callbacks write Book_is_Free as 0 and save, so either outcome leaves the same
    /// stored value.
    /// </summary>
    void RestoreTap(GKBase self, int count) {
        iOSBinding.instance.Log("RestoreTap");
        Billing.instance.Restore((PurchaseEvent e) => {
            BookStorePrefs.instance.SetInt("Book_is_Free", 0);
            BookStorePrefs.instance.Save();
        }, (PurchaseEvent e) => {
            BookStorePrefs.instance.SetInt("Book_is_Free", 0);
            BookStorePrefs.instance.Save();
        });
    }

    /// <summary>
    /// The shadow grows and fades in over 2×time. Each button first overshoots over time, for
    /// example AutoPlay to 1.1× width and 1.5× height, then settles to its resting scale over
    /// another time. With time 0.5, everything finishes after 1 s.
    /// </summary>
    public void OpenMainMenu(float time) {
        if (isOpen)
            return;
        isOpen = true;
        Tween.ScaleTo(shadow, "x", mainShadowScale.x, "y", mainShadowScale.y, "time", time * 2f); 
        Tween.OpacityTo(shadow, "to", 1f, "time", time * 2f); 

        Tween.ScaleTo(currentMenuLocation.AutoPlay.button, "x", readScale.x * 1.1f, "y", readScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.AutoPlay.button, "x", readScale.x, "y", readScale.y, "time", time);
            });

        Tween.ScaleTo(currentMenuLocation.ReadToMe.button, "x", read2meScale.x * 1.3f, "y", read2meScale.y * 1.2f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.ReadToMe.button, "x", read2meScale.x, "y", read2meScale.y, "time", time);
            });

        Tween.ScaleTo(currentMenuLocation.ReadMySelf.button, "x", read_myselfScale.x * 1.4f, "y", read_myselfScale.y * 1.2f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.ReadMySelf.button, "x", read_myselfScale.x, "y", read_myselfScale.y, "time", time);
            });


        Tween.ScaleTo(options, "x", optionsScale.x * 1.1f, "y", optionsScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(options, "x", optionsScale.x, "y", optionsScale.y, "time", time);
            });

        Tween.ScaleTo(amazon, "x", amazonScale.x * 1.1f, "y", amazonScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(amazon, "x", amazonScale.x, "y", amazonScale.y, "time", time);
           });
        // Scheduled at 1.5 s, after the 1 s of tweens that a time of 0.5 produces.
        Invoke("EnableTouches", 1.5f);
    }

    void MusicPlay() {
        music.Play();
    }

    /// <summary>
    /// Mirrors OpenMainMenu: the same overshoot, then down to zero, while the shadow shrinks and
    /// fades out over 2×time. The isOpen check makes a second call do nothing.
    /// </summary>
    public void CloseMainMenu(float time) {
        if (!isOpen)
            return;
        isOpen = false;
        Tween.ScaleTo(shadow, "x", 0, "y", 0, "time", time * 2f); 
        Tween.OpacityTo(shadow, "to", 0f, "time", time * 2f); 


        Tween.ScaleTo(currentMenuLocation.AutoPlay.button, "x", readScale.x * 1.1f, "y", readScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.AutoPlay.button, "x", 0f, "y", 0f, "time", time);
            });

        Tween.ScaleTo(currentMenuLocation.ReadToMe.button, "x", read2meScale.x * 1.3f, "y", read2meScale.y * 1.2f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.ReadToMe.button, "x", 0f, "y", 0f, "time", time);
            });

        Tween.ScaleTo(currentMenuLocation.ReadMySelf.button, "x", read_myselfScale.x * 1.4f, "y", read_myselfScale.y * 1.2f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.ReadMySelf.button, "x", 0f, "y", 0f, "time", time);
            });

        Tween.ScaleTo(options, "x", optionsScale.x * 1.1f, "y", optionsScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(options, "x", 0f, "y", 0f, "time", time);
            });

        Tween.ScaleTo(amazon, "x", amazonScale.x * 1.1f, "y", amazonScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(amazon, "x", 0f, "y", 0f, "time", time);
            });
    }

    /// <summary>
    /// Has no open flag, so callers sequence it. The two language buttons are shared by all
    /// languages, while Policy and Restore come from currentMenuLocation.
    /// </summary>
    void OpenSettingsMenu(float time) {
        Tween.ScaleTo(restoreShadow, "x", restoreShadowScale.x, "y", restoreShadowScale.y, "time", time * 2f); 
        Tween.OpacityTo(restoreShadow, "to", 1f, "time", time * 2f);
        Tween.ScaleTo(policyShadow, "x", policyShadowScale.x, "y", policyShadowScale.y, "time", time * 2f); 
        Tween.OpacityTo(policyShadow, "to", 1f, "time", time * 2f);
    
        Tween.ScaleTo(rusLangBtn, "x", rusLangBtnScale.x * 1.1f, "y", rusLangBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(rusLangBtn, "x", rusLangBtnScale.x, "y", rusLangBtnScale.y, "time", time);
            });

        Tween.ScaleTo(engLangBtn, "x", engLangBtnScale.x * 1.1f, "y", engLangBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(engLangBtn, "x", engLangBtnScale.x, "y", engLangBtnScale.y, "time", time);
            });

        Tween.ScaleTo(currentMenuLocation.Policy.button, "x", policyBtnScale.x * 1.1f, "y", policyBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.Policy.button, "x", policyBtnScale.x, "y", policyBtnScale.y, "time", time);
            });
        
        Tween.ScaleTo(currentMenuLocation.Restore.button, "x", restoreBtnScale.x * 1.1f, "y", restoreBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.Restore.button, "x", restoreBtnScale.x, "y", restoreBtnScale.y, "time", time);
            });
    }
    /// <summary>
    /// Start calls this with 0, so the settings buttons collapse immediately; the overshoot step
    /// still runs, but with zero duration.
    /// </summary>
    void CloseSettingsMenu(float time) {
        Tween.ScaleTo(restoreShadow, "x", 0, "y", 0, "time", time * 2f); 
        Tween.OpacityTo(restoreShadow, "to", 0f, "time", time * 2f);
        Tween.ScaleTo(policyShadow, "x", 0, "y", 0, "time", time * 2f); 
        Tween.OpacityTo(policyShadow, "to", 0f, "time", time * 2f);

        Tween.ScaleTo(rusLangBtn, "x", rusLangBtnScale.x * 1.1f, "y", rusLangBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(rusLangBtn, "x", 0f, "y", 0f, "time", time);
            });

        Tween.ScaleTo(engLangBtn, "x", engLangBtnScale.x * 1.1f, "y", engLangBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(engLangBtn, "x", 0f, "y", 0f, "time", time);
            });
    
        Tween.ScaleTo(currentMenuLocation.Policy.button, "x", policyBtnScale.x * 1.1f, "y", policyBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.Policy.button, "x", 0f, "y", 0f, "time", time);
            });
        
        Tween.ScaleTo(currentMenuLocation.Restore.button, "x", restoreBtnScale.x * 1.1f, "y", restoreBtnScale.y * 1.5f, "time", time, "oncomplete",
            (TweenCallback)delegate {
                Tween.ScaleTo(currentMenuLocation.Restore.button, "x", 0f, "y", 0f, "time", time);
            });
    }

    /// <summary>
    /// Collapses the main panel (1 s with time 0.5) and shows the settings object. It then waits 1
    /// s so the collapse ends before the settings buttons grow.
    /// </summary>
    IEnumerator OpenSettings() {
        bookShelf.HideShelf();
        SwitchToLocale(false);
        CloseMainMenu(0.5f);
        settings.showSettings();
       
        yield return new WaitForSeconds(1.0f);
        OpenSettingsMenu(0.5f);
    }
    /// <summary>
    /// Reverse of OpenSettings; the shelf closes by Invoke after 1 s, about when the main panel
    /// starts to grow.
    /// </summary>
    IEnumerator OpenMain() {
        bookShelf.Invoke("CloseShelf", 1f);
        SwitchToLocale(true);
        CloseSettingsMenu(0.5f);

        yield return new WaitForSeconds(1.0f);
        OpenMainMenu(0.5f);
    }
}
