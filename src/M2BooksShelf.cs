/*
 * Runs a horizontally scrolling shelf of promo books. Awake creates one page object per promo
 * book, laid out side by side and centred, adds a collider spanning the shelf and shifts the shelf
 * to its right-hand limit. Start then turns each page into an M2BookItem. EasyTouch drags slide
 * the shelf within its limits, and on release it snaps by whole book widths. Tapping a book shows
 * an alert banner, which disables touch and hides the menu button until it closes or fails. The
 * menu button or Escape loads the main menu through "SceneLoader".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ParentControl;

public class M2BooksShelf : MonoBehaviour {
    
    public AlertAdvBanner alertBanner;
    
    public Vector2 bookOffset = Vector2.zero;
    public Vector2 booksize = Vector2.zero;
    public Vector2 shadowsize = Vector2.zero;
    public Vector3 bookScale = Vector3.zero;
    public Camera mainCamera;
    public string btnClickSound;
    
    /// <summary>
    /// A fractional count leaves part of the next book visible at the screen edge.
    /// </summary>
    public float booksPerPage = 3.5f;   
    public Texture2D bookShadow;
    
    public GKObject menu;
    public GKObject loaderPixel;
    
    private List<BookDescr> books = new List<BookDescr>();
    private ArrayList pages = new ArrayList();
    private ArrayList positions = new ArrayList();
    
    private float screenWidth;
    private float screenHeight;
    private float bookWidth;
    private float totalBooksWidth;
    
    private Transform cachedTransform;
    private Vector3 offset;
    private Vector3 dragBeginPos;
    private Vector3 dragEndPos;
    private Vector3 moveToPos;
    
    private float maxXSlideDistance;
    
    /// <summary>
    /// Derives world sizes from the orthographic camera. The aspect is always the long side over
    /// the short side, so screenWidth is the landscape width. Example: size 5 and 16:9 give a
    /// height of 10 and a width of 17.78. At 3.5 books per page, bookWidth is 5.08, and with 6
    /// books the total is 30.48, so maxXSlideDistance is (30.48 − 17.78)/2 = 6.35. When the books
    /// are narrower than the screen, the limit is negative.
    /// </summary>
    private void InitSizes() {
        float screenAspect = 0;
        if (Screen.width > Screen.height) {
             screenAspect = (float)Screen.width / (float)Screen.height;            
        }
        else {
             screenAspect = (float)Screen.height / (float)Screen.width;
        }      
        
        screenHeight = mainCamera.orthographicSize * 2.0f;
        screenWidth = screenHeight * screenAspect;
      
        bookWidth = screenWidth / booksPerPage;   
        // books.Count is used here, so Awake has to fill the list before calling this method.
        totalBooksWidth = bookWidth * books.Count;
        maxXSlideDistance = 	(totalBooksWidth - screenWidth) / 2;
    }
    
    void Awake() {
        cachedTransform = gameObject.transform;
        
        foreach (BookDescr book in  Singleton<BooksManager>.instance.GetPromoBooks()) {
            books.Add(book);
        }

        InitSizes();
        
        for (int index = 0; index < books.Count; index++) {      
            GameObject pageObj = new GameObject("Page_" + index);
            // Centres the row on the shelf: page 0 sits at half a book width minus half the total
            // width.
            Vector3 pos = new Vector3(bookWidth*(index+0.5f) - totalBooksWidth/2 , 0, 0);
            pageObj.transform.parent = gameObject.transform;
            pageObj.transform.localPosition = pos + new Vector3(bookOffset.x, bookOffset.y, 0);
            
            pages.Add(pageObj);
            
            positions.Add(pos);
        }

        // Add BoxCollider to this GO that spans all shelf area.
        BoxCollider col = gameObject.AddComponent<BoxCollider>();
        // A collider covering the whole shelf lets a drag that starts between books still report a
        // pickObject. Its height is fixed at 4.
        col.size = new Vector3(totalBooksWidth, 4.0f, 0.1f);
        col.center  = new Vector3(0, bookOffset.y, 0);
        
        gameObject.transform.Translate(maxXSlideDistance, 0, 0);
        gameObject.layer = LayerMask.NameToLayer("ScrollItemsLayer");
    }
    
    /// <summary>
    /// Unity runs Start after Awake, so every page exists by now. The loader cover stays opaque for
    /// 2.5 s, then fades over 1 s, and touches are enabled only when that fade ends.
    /// </summary>
    void Start() {
        for (int index = 0; index < books.Count; index++) {      
            
            M2BookItem bItem = (pages[index] as GameObject).AddComponent<M2BookItem>();
            bItem.OnTap += OnBookTap;
            
            bItem.Initialise(books[index]);
            bItem.Build(bookShadow, booksize, shadowsize);
            // Scale is applied after Build so it covers the cover and shadow children too.
            bItem.gameObject.transform.localScale = bookScale;
        }
        
        loaderPixel.opacity = 1f;
        CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
        Tween.OpacityTo(loaderPixel, 
                        "to", 0f, 
                        "time", 1.0f,               
                        "delay", 2.5f, 
                        "oncomplete", new TweenCallback(delegate() { 
                            CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, false);
                            Singleton<iOSBinding>.instance.enableAllTouches();
                        })); 
    }
    
    void Update() {
        if ( Input.GetKeyDown(KeyCode.Escape) ) {
          // Escape, which includes the Android back button, loads the main menu at once, without
          // the 1 s fade that the menu tap uses.
          loadLevel();
        }
    } 

    private void OnBookTap(BookDescr book) {
        Singleton<iOSBinding>.instance.Log("OnBookTap");
        alertBanner.Show(book, true);
    }
    
    /// <summary>
    /// Every subscription made here is removed in RemoveAllEvents. Banner failure is treated the
    /// same as closing the banner.
    /// </summary>
    void OnEnable() {
        EasyTouch.On_DragStart += On_DragStart;
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragEnd += On_DragEnd;  
        menu.onTap += OnMenuTap;
        alertBanner.onOpen += OnAlertBannerOpen;
        alertBanner.onClose += OnAlertBannerClose;
        alertBanner.onFailed += OnAlertBannerClose;
    }
    
    void OnParentCtrlOpen() {
        menu.opacity = 0f;
        CustomFunctions.SetActiveRecursively(menu.gameObject, false);
    }
    
    /// <summary>
    /// Re-enables touch and fades the menu button back in.
    /// </summary>
    private void OnAlertBannerClose() {
        EasyTouch.SetEnabled(true);
        Singleton<iOSBinding>.instance.Log("ShowMenu");
        ShowMenu();
    }
    
    /// <summary>
    /// Disables EasyTouch so the shelf cannot be dragged or tapped behind the banner, and fades the
    /// menu button out.
    /// </summary>
    private void OnAlertBannerOpen() {
        EasyTouch.SetEnabled(false);
        Singleton<iOSBinding>.instance.Log("HideMenu");
        HideMenu();
    }

    /// <summary>
    /// The cover fades in over 1 s and the scene loads at 1.1 s, so the screen is already covered
    /// when it switches. Disabling touches blocks repeated taps in between.
    /// </summary>
    void OnMenuTap(GKBase self, int tapCount) {
        CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
        Tween.OpacityTo(loaderPixel, "to", 1f, "time", 1f);
        Invoke("loadLevel", 1.1f);
        Singleton<iOSBinding>.instance.disableAllTouches();
    }
    
    void HideMenu() {
        menu.opacity = 1f;
        Tween.OpacityTo(menu, 
                        "to", 0f, 
                        "time", 0.5f, 
                        "oncomplete", new TweenCallback(delegate() { 
                            CustomFunctions.SetActiveRecursively(menu.gameObject, false);
                        })); 
    }
    
    void ShowMenu() {
        CustomFunctions.SetActiveRecursively(menu.gameObject, true);
        Tween.OpacityTo(menu, 
                        "to", 1f, 
                        "time", 0.5f);
    }
    
    void loadLevel() {
        // The loader scene reads SceneToLoad, so the value is saved before the level changes.
        Singleton<BookStorePrefs>.instance.SetString("SceneToLoad", "MainMenu");
        Singleton<BookStorePrefs>.instance.Save();
        Application.LoadLevel ("SceneLoader");
    }
    
    void OnDisable() {
        RemoveAllEvents();
    }
    void OnDestroy() {
        RemoveAllEvents();
    }
    
    private void RemoveAllEvents() {
        EasyTouch.On_DragStart -= On_DragStart;
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragEnd -= On_DragEnd;
        menu.onTap -= OnMenuTap;
        alertBanner.onOpen -= OnAlertBannerOpen;
        alertBanner.onClose -= OnAlertBannerClose;
        alertBanner.onFailed -= OnAlertBannerClose;
    }
    
    /// <summary>
    /// Only the first finger counts, and only when something was hit. Stopping iTween cancels any
    /// snap still running so it does not fight the drag. offset keeps the grabbed point under the
    /// finger.
    /// </summary>
    void On_DragStart(Gesture gesture) {
        if (gesture.pickObject != null) {
            if (gesture.fingerIndex != 0) return;
            iTween.Stop(gameObject);
            dragBeginPos = cachedTransform.position;
            offset = cachedTransform.position - gesture.GetTouchToWordlPoint(-0.1f, false);
        }
    }
    
    void On_Drag(Gesture gesture) {
        if (gesture.pickObject != null) {
            if (gesture.fingerIndex != 0) return;
            // A drag may overshoot each limit by half a book width. On_DragEnd then snaps the
            // shelf back to the limit.
            if (gesture.GetTouchToWordlPoint(-0.1f, false).x + offset.x > (maxXSlideDistance + bookWidth/2))
                return;
            if (gesture.GetTouchToWordlPoint(-0.1f, false).x + offset.x < -(maxXSlideDistance + bookWidth/2))
                return;
            
            cachedTransform.position = new Vector3(gesture.GetTouchToWordlPoint(-0.1f, false).x + offset.x,
                                                   cachedTransform.position.y,
                                                   cachedTransform.position.z);
        }
    }
    
    protected void playBtnClickMusic(GameObject obj) {
        CoreAudio clickAudio = new CoreAudio();
        clickAudio.AudioLoop = false;
        clickAudio.Load(btnClickSound, obj, false);
        clickAudio.Play();
    }
    
    /// <summary>
    /// Chooses where the shelf snaps when the finger lifts. Past a limit, it goes to that limit.
    /// After a move of at least bookWidth/20, it shifts from the drag start by the rounded number
    /// of book widths, at least 1, clamped to the limit. Otherwise it returns to the drag start.
    /// Example: with bookWidth 5.08, a 7-unit left drag gives 7/5.08 ≈ 1.38, which rounds to 1, so
    /// the shelf ends at start − 5.08. A 0.5-unit drag rounds to 0 and is raised to 1. Each snap
    /// tweens over 1 s.
    /// </summary>
    void On_DragEnd(Gesture gesture) {
        if (gesture.pickObject != null) {
            if (gesture.fingerIndex != 0) return;
            dragEndPos = cachedTransform.position;
            
            float distance = Vector3.Distance(dragBeginPos, dragEndPos);
            float minShiftDistance = bookWidth / 20;
            float bookShelfStep = bookWidth;
            
            // When we move left
            if (dragBeginPos.x > dragEndPos.x) {
                if (dragEndPos.x < -maxXSlideDistance) {
                    moveToPos = new Vector3(-maxXSlideDistance, 
                                            dragEndPos.y,
                                            dragEndPos.z);
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
                else if (distance >= minShiftDistance) {
                    int serieOfshift = Mathf.RoundToInt((distance / bookShelfStep)); 
                    if (serieOfshift == 0)
                        serieOfshift = 1;
                    float endShiftPos = dragBeginPos.x - serieOfshift * bookShelfStep;
                    if (endShiftPos < -maxXSlideDistance) {
                        endShiftPos = -maxXSlideDistance;
                    }
                    moveToPos = new Vector3(endShiftPos, dragEndPos.y, dragEndPos.z);
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
                else {
                    moveToPos = dragBeginPos;
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
            } // When we move right
            else {
                // An unchanged x also lands in this branch. The distance is then 0, because
                // On_Drag changes only x, so the shelf returns to where the drag began.
                if (dragEndPos.x > maxXSlideDistance) {
                    moveToPos = new Vector3(maxXSlideDistance, 
                                            dragEndPos.y,
                                            dragEndPos.z);
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
                else if (distance >= minShiftDistance) {
                    int serieOfshift = Mathf.RoundToInt((distance / bookShelfStep)); 
                    if (serieOfshift == 0)
                        serieOfshift = 1;
                    float endShiftPos = dragBeginPos.x + serieOfshift * bookShelfStep;
                    if (endShiftPos > maxXSlideDistance) {
                        endShiftPos = maxXSlideDistance;
                    }
                    moveToPos = new Vector3(endShiftPos, dragEndPos.y, dragEndPos.z);
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
                else {
                    moveToPos = dragBeginPos;
                    iTween.MoveTo(gameObject, moveToPos, 1);
                }
            }        
        }
    }
}
