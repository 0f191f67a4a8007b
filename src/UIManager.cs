/*
 * Drives the book-reading scene's UI around a Book. It covers camera moves between top and front
 * views, the menu, contents, left and right buttons, a full-screen loader overlay, and the return
 * to a menu scene. Button taps are gated by two flags. isActive is cleared during transitions and
 * set again when tweens or timers finish. isButtonPressed is set by disableButtons and cleared by
 * enableButtons. Much of the sequencing relies on MonoBehaviour.Invoke timers and tween completion
 * callbacks. Reading progress and navigation intent are passed between scenes through
 * BookStorePrefs keys.
 */
using System;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// None holds only until the first view switch, and lets Switch2TopView snap the camera instead
    /// of animating it.
    /// </summary>
    public enum CameraView:int {
        None,
        Initial,
        Top,
        Front
    }

    /// <summary>
    /// Paired by index with Materials. Awake reads Materials[i] for every texture name, so
    /// Materials must be at least as long.
    /// </summary>
    public string[] TextureNames;
    public Material[] Materials;
    
	public Camera rayCamera;
    public GameObject cameraWrapper;
    public Book book;
    public GKObject menu;
    public GKObject contents;
    public GKObject left;
    public GKObject right;
    public GKObject loaderPixel;
    [HideInInspector]
    public UIManager.CameraView cameraView;
    [HideInInspector]
    public bool isButtonPressed;
    /// <summary>
    /// One-shot callback for a tap on the loader overlay. It is cleared after it runs.
    /// </summary>
    private Action onLoaderClicked;
    private string btnClickSound = "music/sfx/click";
    public bool isActive = true;

    /// <summary>
    /// Clears the saved continue position, then picks the loader scene from one-shot preference
    /// flags. The Euro flag is checked before the Russian flag, and each flag is deleted once used.
    /// With neither flag set, it falls back to SceneLoader with MainMenu. Every branch stores
    /// SceneToLoad, saves, activates "Pages", unloads textures and then loads.
    /// </summary>
    private void loadLevel ()
    {
        Singleton<BookStorePrefs>.instance.SetInt ("continueBookPage", 0);
        Singleton<BookStorePrefs>.instance.SetString ("continueBookId", "NA");
        if (Singleton<BookStorePrefs>.instance.HasKey ("isFromEuroMenu")) {
            Singleton<BookStorePrefs>.instance.DeleteKey ("isFromEuroMenu");
            Singleton<BookStorePrefs>.instance.SetString ("SceneToLoad", "EuroMenu");
            Singleton<BookStorePrefs>.instance.Save ();
            
            GameObject pages = GameObject.Find ("Pages");
            CustomFunctions.SetActiveRecursively (pages, true);
            
            unloadAllResources ();
            
            Application.LoadLevel ("EuroLoader");
        }
        else if (Singleton<BookStorePrefs>.instance.HasKey ("isFromRussianMenu")) {
            Singleton<BookStorePrefs>.instance.DeleteKey ("isFromRussianMenu");
            Singleton<BookStorePrefs>.instance.SetString ("SceneToLoad", "RussianMenu");
            Singleton<BookStorePrefs>.instance.Save ();
            
            GameObject pages = GameObject.Find ("Pages");
            CustomFunctions.SetActiveRecursively (pages, true);
            
            unloadAllResources ();
            
            Application.LoadLevel ("RussianLoader");
        }
        else {
            Singleton<BookStorePrefs>.instance.SetString ("SceneToLoad", "MainMenu");
            Singleton<BookStorePrefs>.instance.Save ();
			
			GameObject pages = GameObject.Find ("Pages");
            CustomFunctions.SetActiveRecursively (pages, true);
			
            unloadAllResources ();
            
            Application.LoadLevel ("SceneLoader");
        }
    }

    private void Update ()
    {
        // GetKey is true on every frame while the key is held. Repeat taps are stopped by the menu
        // handler's isActive and isButtonPressed checks.
        if (Input.GetKey (KeyCode.Escape)) {
            menu.OnTap (1);
        }
    }

    /// <summary>
    /// Nulls each material's texture after unloading it, so the null check in Awake loads it again
    /// next time.
    /// </summary>
    private void unloadAllResources ()
    {
        book.unloadAllResources ();
        for (int i = 0; i < Materials.Length; i ++) {
            Singleton<AssetBundleManager2>.instance.unloadAsset (Materials [i].mainTexture);
            Materials [i].mainTexture = null;
        }
    }
    
    /// <summary>
    /// Loads an atlas texture from the current book's asset bundle into each material that has
    /// none.
    /// </summary>
    private void Awake ()
    {
        for (int i = 0; i < TextureNames.Length; i ++) {
            Singleton<iOSBinding>.instance.Log("****** " + Singleton<BooksManager>.instance.currentBook + "_atlas/" + TextureNames [i]);
            if (Materials [i].GetTexture ("_MainTex") == null) {
                Materials [i].SetTexture("_MainTex", Singleton<AssetBundleManager2>.instance.GetResource(Singleton<BooksManager>.instance.currentBook + "_atlas/" + TextureNames[i]) as Texture2D);
            }
        }
        
        // lang is empty here, so the key is the lowercased standalone book name plus
        // "-superbonus". For example, "Fox" gives "fox-superbonus".
        string lang = string.Empty;
        string superBonuskey = Singleton<BooksManager>.instance.standAloneBook.ToLower() + "-superbonus" + lang;
        SuperBonusWindowManager.instance.checkSuperBonus(superBonuskey);
    }
    
    private void OnDisable ()
    {
        unloadAllResources ();
    }

    /// <summary>
    /// Scales the right button up to 1.2 and down to 0.8 over 0.5 s each. It then calls itself
    /// again from the completion callback, so it loops until the tween is stopped.
    /// </summary>
    void ResizeButtons ()
    {
        Tween.ScaleTo (right, "x", 1.2f, "y", 1.2f, "time", 0.5f, "oncomplete", new TweenCallback (() => {
            Tween.ScaleTo (right, "x", 0.8f, "y", 0.8f, "time", 0.5f, "oncomplete", new TweenCallback (() => {
                ResizeButtons ();
            }));
        }));
    }
    
    private void onSceneOpened ()
    {
    }

    private void Start ()
    {
        // Acceleration is stored as off and turned back on 3 s later through the prefs.
        disableAcceleration ();
        book.onSceneOpened += onSceneOpened;
        Invoke ("enableAcceleration", 3f);
        // All four buttons start hidden. The view switch below fades them in.
        menu.gameObject.SetActive (false);
        contents.gameObject.SetActive (false);
        left.gameObject.SetActive (false);
        right.gameObject.SetActive (false);
        menu.onTap += delegate(GKBase sender,int index) {
            // First gate: the tap is ignored while cover pages are between closed and open, while
            // the UI or book is inactive, or while interaction is disallowed.
            if ((book.cover.pages_progress != 0f && book.cover.pages_progress != 1f) ||
                !isActive ||
                !book.interactionAllowed ||
                !book.isActive) {
                return;
			}
            // Second gate: the tap is ignored during auto-flips, during a page flip that is
            // measurably under way (progress within 0.00001 of neither end), or while the cover is
            // not exactly at -1, 0 or 1.
            if (!book.isActive || book.is_flipping && book.is_auto_flip || book.is_flipping && book.cover.pages_progress > 0.00001f && book.cover.pages_progress < 0.99999f ||
                (book.cover.progress != 1f && book.cover.progress != 0f && book.cover.progress != -1f)) {
                return;
            }
            
            if (isButtonPressed) {
                return;
            }
            // A negative time schedules no re-enable, so buttons stay locked until enableButtons
            // is called.
            disableButtons(-1);
            CoreAudio audio = new CoreAudio ();
            audio.AudioLoop = false;
            audio.Load(btnClickSound, menu.gameObject, false);
            audio.Play ();
            OnMenu ();
        };

        contents.onTap += delegate(GKBase sender,int index) {
            if (!isActive || !book.interactionAllowed) {
                return;
            }
            
            if (isButtonPressed) {
                return;
            }
            disableButtons(0.5f);
            book.GotoContents ();
        };

        left.onTap += delegate(GKBase sender,int index) {
            if (!isActive) {
                return;
            }
            
            if (isButtonPressed) {
                return;
            }
            disableButtons(0.5f);
            book.OnLeft ();
        };
		
        right.onTap += delegate(GKBase sender,int index) {
            if (!isActive) {
                return;
            }
            
            if (isButtonPressed) {
                return;
            }
            disableButtons(0.5f);
			book.OnRight();
        };
        
        // Runs the pending callback once and then drops it, so a later tap does nothing until
        // showLoaderPixel sets a new one.
        loaderPixel.onTap += ((GKBase a, int b) => {
            if (this.onLoaderClicked != null) {
                this.onLoaderClicked();
            }
            this.onLoaderClicked = null;
        });

		Switch2TopView ();
        Resources.UnloadUnusedAssets ();
        // The overlay starts opaque and waits 2.5 s before fading out over 1 s. Touches are only
        // enabled after that, about 3.5 s in. Then the book either resumes the saved position or
        // opens at page 0.
        loaderPixel.opacity = 1;
        CustomFunctions.SetActiveRecursively (loaderPixel.gameObject, true);
        Tween.OpacityTo (loaderPixel, "to", 0f, "time", 1f, "delay", 2.5f, "oncomplete", new TweenCallback (() => {
            CustomFunctions.SetActiveRecursively (loaderPixel.gameObject, false);
            Singleton<iOSBinding>.instance.enableAllTouches();
            if (Singleton<BookStorePrefs>.instance.GetInt ("isContinueRead") == 1) {
                StartRead (book.readMode, true);
            }
            else {
                book.GotoPage (0);
            }
        }));
    }

    private void enableAcceleration ()
    {
        Singleton<BookStorePrefs>.instance.SetInt ("acceleration", 1);
        Singleton<BookStorePrefs>.instance.Save ();
    }

    private void disableAcceleration ()
    {
        Singleton<BookStorePrefs>.instance.SetInt ("acceleration", 0);
        Singleton<BookStorePrefs>.instance.Save ();
    }
    
    /// <summary>
    /// A null onClick keeps any callback that is already pending. The overlay always fades in from
    /// 0 to the given opacity over 0.3 s.
    /// </summary>
    public void showLoaderPixel (float opacity, Action onClick)
    {
        if (onClick != null) {
            this.onLoaderClicked = onClick;
        }
        this.loaderPixel.gameObject.SetActive(true);
        this.loaderPixel.opacity = 0f;
        Tween.OpacityTo (this.loaderPixel, "to", opacity, "time", 0.3f);
    }
    
    public void hideLoaderPixel ()
    {
        Tween.OpacityTo (this.loaderPixel, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback (() => {
            CustomFunctions.SetActiveRecursively (this.loaderPixel.gameObject, false);
        }));
    }

    public void enableButtons ()
    {
        isButtonPressed = false;
        Singleton<iOSBinding>.instance.enableAllTouches();
    }

    /// <summary>
    /// With a positive time, enableButtons runs after that many seconds. For example, 0.5 means
    /// taps are blocked for half a second.
    /// </summary>
    public void disableButtons (float time)
    {
        if (time > 0) {
            Invoke ("enableButtons", time);
        }
        isButtonPressed = true;
        Singleton<iOSBinding>.instance.disableAllTouches();
    }

    /// <summary>
    /// Polls through Invoke until the book is at page 0 with the cover closed. From a later page it
    /// goes to page 0 and retries after 1 s, or 1.5 s if that page is a scene. While the cover is
    /// open it flips left, unless a flip is already running, and retries every 0.2 s. Once cover
    /// progress reaches 1, it fades the overlay to opaque over 1 s and calls loadLevel at 1.1 s,
    /// after the fade. isActive stays false throughout.
    /// </summary>
    public void OnMenu ()
    {
        isActive = false;
        if (book.currentPage > 0) {
            float delay = 1;
            if (book.pages [book.currentPage].isScene) {
                delay += 0.5f;
            }
            book.GotoPage (0);
            Invoke ("OnMenu", delay);
        }
        else {
            if (book.cover.progress != 1) {
                if (!book.is_flipping && !book.is_cover_flipping) {
                    book.OnLeft ();
                }
                Invoke ("OnMenu", 0.2f);
            }
            else {
                Singleton<Analytics>.instance.LogEvent("Close", "book", Singleton<BooksManager>.instance.currentBook, AnalyticsType.HISTORY, false);
                book.StopVoice ();
                CustomFunctions.SetActiveRecursively (loaderPixel.gameObject, true);
                Tween.OpacityTo (loaderPixel, "to", 1f, "time", 1f);
                Invoke ("loadLevel", 1.1f);
            }
        }
    }
    
    public void StartRead (ReadMode readMode, bool continueRead)
    {
        disableButtons(0.5f);
        // A saved page beyond the last index falls back to page 2. For example, 10 pages with a
        // saved page of 12 gives 2.
        int page = continueRead ? Singleton<BookStorePrefs>.instance.GetInt ("continueBookPage", 0) : 0;
        if (page > book.pages.Length - 1) 
		{
			page = 2;
		}
		
        // The continue data is cleared here, so a later launch does not resume this same position
        // unless it is saved again.
        Singleton<BookStorePrefs>.instance.SetInt ("continueBookPage", 0);
        Singleton<BookStorePrefs>.instance.SetString ("continueBookId", "NA");
        Singleton<BookStorePrefs>.instance.SetInt ("isContinueRead", 0);
        Singleton<BookStorePrefs>.instance.Save ();
		
        isActive = false;
		book.isActive = true;
        book.interactionAllowed = true;
        book.readMode = readMode;
        // A page other than 0 picks the camera view from the page's scene flag. The 0-to-0 ValueTo
        // acts as a 1 s timer before the page is shown.
        if (page != 0) {
            if (book.pages[page].isScene) {
                Switch2FrontView();
            }
            else {
                Switch2TopView();
            }
            Tween.ValueTo ("time", 1f, "from", 0, "to", 0, "oncomplete", new TweenCallback (() => {
                if (page == book.currentPage) {
                    book.ActivateCurrentPage ();
                }
                else {
                    book.GotoPage (page);
                }
            }));
        }
        else {
            // Page 0 either skips to the first page after the contents, in readWithoutStop mode,
            // or opens the contents.
            Invoke ("Switch2TopView", 0.5f);
            if (readMode == ReadMode.readWithoutStop){
                book.Invoke ("GotoFirstPageAfterContents", 0.5f);
            } else {
                book.Invoke ("GotoContents", 0.5f);
            }
        }
    }

    private void Activate ()
    {
        isActive = true;
    }

    /// <summary>
    /// The first switch, from None, uses time 0, so the camera snaps. When the view is already Top
    /// it only reactivates the book and sets isActive after the same delay. iPad resolution uses
    /// its own camera position. Activate runs when the camera move ends.
    /// </summary>
    public void Switch2TopView ()
    {
        float time = 1f;
        if (cameraView == CameraView.None) {
            time = 0;
        }
        if (cameraView == CameraView.Top) {
            book.isActive = true;
            Invoke ("Activate", time);
            return;
        }
        cameraView = CameraView.Top;
        if (menu.opacity == 0) {
            Tween.OpacityTo (menu, "to", 1, "activate", true, "recursively", true);
            Tween.OpacityTo (contents, "to", 1, "activate", true, "recursively", true);
        }
        ShowLeftRightButtons ();
        if (GKResolutionAdapter.resolution == GKResolutionAdapter.Resolution.ipad) {
            Tween.MoveTo (cameraWrapper, "position", new Vector3 (0, 1.8f, -10), "time", time);
            Tween.RotateTo (cameraWrapper, "rotation", new Vector3 (10, 0, 0), "time", time);
        }
        else {
            Tween.MoveTo (cameraWrapper, "position", new Vector3 (0.05f, 1.8f, -8.8f), "time", time);
            Tween.RotateTo (cameraWrapper, "rotation", new Vector3 (10, 0, 0), "time", time);
        }
        book.isActive = true;
        Invoke ("Activate", time);
    }

    /// <summary>
    /// Unlike the top view, this neither sets book.isActive nor schedules Activate. isActive comes
    /// back through ShowLeftRightButtons' completion callback.
    /// </summary>
    public void Switch2FrontView ()
    {
        if (cameraView == CameraView.Front) {
            return;
        }
        cameraView = CameraView.Front;
        if (menu.opacity == 0) {
            Tween.OpacityTo (menu, "to", 1, "activate", true, "recursively", true);
            Tween.OpacityTo (contents, "to", 1, "activate", true, "recursively", true);
        }
        ShowLeftRightButtons ();
        float time = 1f;
        Tween.MoveTo (cameraWrapper, "position", new Vector3 (0, -9.6f, -4.7f), "time", time);
        Tween.RotateTo (cameraWrapper, "rotation", new Vector3 (290, 0, 0), "time", time);
    }

    /// <summary>
    /// Despite the name, it fades in all four buttons. Colliders, exact opacity and isActive are
    /// set only when the right button's tween completes.
    /// </summary>
    public void ShowLeftRightButtons ()
    {
        Tween.OpacityTo (menu, "to", 1, "activate", true, "recursively", true);
        Tween.OpacityTo (contents, "to", 1, "activate", true, "recursively", true);
        Tween.OpacityTo (left, "to", 1, "activate", true, "recursively", true);
        Tween.OpacityTo (right, "to", 1, "activate", true, "recursively", true, "oncomplete", new TweenCallback (() => {
            this.menu.GetComponent<Collider>().enabled = true;
            this.contents.GetComponent<Collider>().enabled = true;
            this.left.GetComponent<Collider>().enabled = true;
            this.right.GetComponent<Collider>().enabled = true;
            this.menu.opacity = 1;
            this.contents.opacity = 1;
            this.left.opacity = 1;
            this.right.opacity = 1;
            isActive = true;
        }));
    }

    /// <summary>
    /// Colliders are disabled at once, so taps stop during the fade-out. Buttons already at opacity
    /// 0 are skipped.
    /// </summary>
    public void HideLeftRightButtons ()
    {
        if (left.opacity != 0) {
            left.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (left, "to", 0, "activate", true, "recursively", true);
        }
        if (right.opacity != 0) {
            right.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (right, "to", 0, "activate", true, "recursively", true);
        }
    }

    /// <summary>
    /// Stops running tweens first, so any fade-out in progress cannot overwrite the fade-in.
    /// </summary>
    public void ShowAllButtons ()
    {
        isActive = true;
        Tween.Stop (menu);
        Tween.Stop (contents);
        Tween.Stop (right);
        Tween.Stop (left);
        Tween.OpacityTo (menu, "to", 1, "activate", true, "recursively", true, "oncomplete", new TweenCallback (() => {
            this.menu.GetComponent<Collider>().enabled = true;
            this.menu.opacity = 1;
            isActive = true;
        }));
        Tween.OpacityTo (contents, "to", 1, "activate", true, "recursively", true, "oncomplete", new TweenCallback (() => {
            this.contents.GetComponent<Collider>().enabled = true;
            this.contents.opacity = 1;
            isActive = true;
        }));
        Tween.OpacityTo (left, "to", 1, "activate", true, "recursively", true, "oncomplete", new TweenCallback (() => {
            this.left.GetComponent<Collider>().enabled = true;
            this.left.opacity = 1;
            isActive = true;
        }));
        Tween.OpacityTo (right, "to", 1, "activate", true, "recursively", true, "oncomplete", new TweenCallback (() => {
            this.right.GetComponent<Collider>().enabled = true;
            this.right.opacity = 1;
            isActive = true;
        }));
    }

    /// <summary>
    /// isActive is cleared before the fades, so every tap handler rejects input straight away.
    /// </summary>
    public void HideAllButtons ()
    {
        isActive = false;
        if (menu.opacity != 0) {
            Tween.Stop (menu);
            this.menu.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (menu, "to", 0, "activate", true, "recursively", true);
        }
        if (contents.opacity != 0) {
            Tween.Stop (contents);
            this.contents.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (contents, "to", 0, "activate", true, "recursively", true);
        }
        if (left.opacity != 0) {
            Tween.Stop (left);
            this.left.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (left, "to", 0, "activate", true, "recursively", true);
        }
        if (right.opacity != 0) {
            Tween.Stop (right);
            this.right.GetComponent<Collider>().enabled = false;
            Tween.OpacityTo (right, "to", 0, "activate", true, "recursively", true);
        }
    }
    
    /// <summary>
    /// Positions in the last two pages count as finished and reset the progress. For example, with
    /// 20 pages, pages 18 and 19 reset while page 17 is saved with the book ID.
    /// </summary>
    private void OnApplicationQuit ()
    {
        if (book.currentPage >= book.pages.Length - 2) {
            Singleton<BookStorePrefs>.instance.SetInt ("continueBookPage", 0);
            Singleton<BookStorePrefs>.instance.SetString ("continueBookId", "NA");
        }
        else {
            Singleton<BookStorePrefs>.instance.SetInt ("continueBookPage", book.currentPage);
            Singleton<BookStorePrefs>.instance.SetString ("continueBookId", book.bookID);
        }
        Singleton<BookStorePrefs>.instance.Save ();
    }
}
