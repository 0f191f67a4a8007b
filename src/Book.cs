/*
 * Runs an interactive page-flipping book in a Unity scene. Start picks a read mode from stored
 * prefs, and Initialize builds the page objects from locale page descriptions, splitting them into
 * free and full sequences by lock and A/B-test state. Each frame, Update tilts the camera from
 * accelerometer or head-tracking input, raycasts touches onto page contents, objects and the book,
 * and drives finger or automatic flips through the Cover's pages_progress (page flips) and
 * progress (cover flips). When a flip settles, OnPageFlipped updates narration, music, the scene
 * or top view, analytics and the saved page; OnPageFlipCanceled restores that state after a
 * snap-back. GotoPage, OnLeft, OnRight and CloseBook start automatic flips by setting the flags
 * Update reads, and the purchase paths swap the pages array between the free and full sequences.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One component owns the active page sequence and all flip, touch and camera state. Flips are not
/// run as coroutines; Update reads the is_* flags every frame and advances the Cover's progress
/// values until they reach a rest value.
/// </summary>
public class Book : MonoBehaviour {
	private const float kAccelerometerMinStep = 0.02f;
	private const float kAccelerometerNoiseAttenuation = 3.0f;
	/// <summary>
	/// Set to this instance in OnEnable and cleared in OnDisable, so it is non-null only while a
	/// book is enabled.
	/// </summary>
	public static Book currentBook;
	public string xmlFileName;
	public bool withBubles;
	public Camera rayCamera;
	public Camera guiCamera;
	public Cover cover;
	public BookScene scene;
	public Transform cameraGo;
	public Transform cameraRotationGo;
	public bool isActive;
	public bool interactionAllowed = true;
	public bool isCameraActive = true;
	public UIManager uimanager;
	public ParticleSystem flippingParticles;
	public CoreMusic defaultMusic;
	/// <summary>
	/// pages is the active sequence that currentPage indexes. Initialize fills freePages and
	/// fullPages and points pages at one of them, and the purchase paths later swap between them.
	/// scenes holds preexisting scene pages that description entries are matched to by trimmed
	/// name.
	/// </summary>
	public Page[] pages;
	public Page[] freePages;
	public Page[] fullPages;
	public Page[] scenes;
	public int currentPage = 0;
	public ReadMode readMode;

	[HideInInspector]
	public bool is_flipping;
	[HideInInspector]
	public bool is_flipping_by_finger;
	[HideInInspector]
	public bool is_cover_flipping;
	[HideInInspector]
	public bool is_auto_flip;
	[HideInInspector]
	public bool is_rot_drag;
	[HideInInspector]
	public int flip_target_page;
	[HideInInspector]
	public int cover_flip_side;
	[HideInInspector]
	public bool touchsEnabled = true;
	[HideInInspector]
	public bool is_finger_flipping_allowed = true;
	public CoreMusic currentMusic;

	private Vector3 flip_start_point;
	/// <summary>
	/// camera_rotaion is the smoothed rotation applied to the camera. camera_target_rotation is the
	/// rotation-drag offset, which decays back toward zero each frame.
	/// </summary>
	private Vector3 camera_rotaion = Vector3.zero;
	private Vector3 camera_target_rotation = Vector3.zero;
	private Vector3 rot_drag_position;
	private Vector3 down_position;
	private Vector3 mouse_down_position;
	private GKObject down_object;
	private BookObject mouse_down_object;
	private float mouse_down_time;
	private float mdowntime;
	private bool dragndrop = false;
	private Vector3 dragndrop_position;
	private Vector3 dragndrop_mouse_position;
	private BookObject dragndrop_object;
	private float dragndrop_distance;
	private Contents touchingContents;
	/// <summary>
	/// Finger-flip tracking. flipPrevPos is the last hit x, and flipSpeed is the smoothed signed
	/// drag speed that decides, on release, whether the page completes or falls back.
	/// </summary>
	private float flipPrevPos;
	private float flipSpeed;
	/// <summary>
	/// When true, a canceled flip replays OnPageFlipped for the same page so narration and music
	/// start again.
	/// </summary>
	private bool voiceStopped = true;
	private Page contentsPage;
	/// <summary>
	/// prefFlipPage is the page whose delayed flip sound is pending. lastFlippedPage keeps the
	/// sound from repeating for the same target.
	/// </summary>
	private int prefFlipPage;
	private int lastFlippedPage;

	/// <summary>
	/// Orders hits nearest-first, so Update handles the closest collider first and can stop at the
	/// first one it acts on.
	/// </summary>
	public static int CompareHits(RaycastHit l, RaycastHit r) {
		return l.distance.CompareTo(r.distance);
	}

	public event OnPageFlipped onPageFlipped;
	public event OnSceneOpened onSceneOpened;

	public string bookID;

	/// <summary>
	/// Runs at the start of every flip. Instead of stopping narration at once, it schedules
	/// StopVoice, which keeps deferring until the flip is 20% done, so a flip pulled back early
	/// leaves the voice playing.
	/// </summary>
	private void OnPageFlipStart(int currentPage, int targetPage, bool isCover) {

		Invoke ("StopVoice", 0.5f);

		// In readWithoutStop mode OnPageFlipped schedules OnRight after the voice ends. Cancelling
		// it here keeps that pending auto-advance from firing during a flip started by other
		// means.
		if (readMode == ReadMode.readWithoutStop) {
			// cancel auto read in OnRight method
			CancelInvoke("OnRight");
		}

		// For a cover flip, fades out the UI element on the side the cover leaves from.
		// OnPageFlipped fades it back in when isPrevCover is set.
		if (isCover) {	
			Tween.OpacityTo(cover.flip_side == Cover.FlipSide.left2right ? uimanager.left : uimanager.right, "to", 0, "time", 0.25f, "activate", true);
		}
	}

	protected CoreAudio readVoice;

	/// <summary>
	/// Polls every 0.5 s until the page flip passes 20%, then stops, unloads and drops the
	/// narration. For example, at pages_progress 0.15 it reschedules itself, and at 0.3 it stops
	/// the voice and sets voiceStopped.
	/// </summary>
	public void StopVoice() {
		if (cover.pages_progress < 0.2f) {
			Invoke ("StopVoice", 0.5f);
		} else {
			if (readVoice != null) {
				readVoice.Stop();
				readVoice.Unload(false);
				voiceStopped = true;
				readVoice = null;
			}
		}
	}

	/// <summary>
	/// Runs when a page or cover flip returns to where it started. It cancels any pending
	/// StopVoice, and if the voice had already been stopped it re-activates the same page. Passing
	/// !isCover as isPrevCover makes a canceled page flip also restore the side UI opacity.
	/// </summary>
	private void OnPageFlipCanceled(int page, bool isCover) {
		CancelInvoke ("StopVoice");
		if( voiceStopped )
		{
			OnPageFlipped( page, page, !isCover, isCover );
		}
	}
	
	/// <summary>
	/// Settles the book on currentPage after a flip, cancel replay or ActivateCurrentPage. It
	/// handles the one-time-read charge, analytics milestones, narration, music, the camera view,
	/// the super bonus check and saving the position, in that order. The narration is set before
	/// the music block because the music choice depends on whether readVoice is non-null.
	/// </summary>
	private void OnPageFlipped(int previousPage, int currentPage, bool isPrevCover, bool isCover) {

		// Reaching a page whose name contains "content" during an active one-time read of the
		// current book charges the one-time coins. Clearing IsOneTimeReading and
		// OneTimeReadingBook makes this charge happen once.
		if (pages [currentPage].name.Contains ("content"))
		{
			if (Singleton<ABTestPushParser>.instance.IsOneTimeRead())
			{
				if (Singleton<ABTestPushParser>.instance.IsOneTimeReading && Singleton<ABTestPushParser>.instance.OneTimeReadingBook == Singleton<BooksManager>.instance.currentBook)
				{
					Singleton<ABTestPushParser>.instance.IsOneTimeReading = false;
					Singleton<ABTestPushParser>.instance.OneTimeReadingBook = string.Empty;
					Singleton<UserData>.instance.increaseSpentCoins(Singleton<ABTestPushParser>.instance.OneTimeReadCoins);
				}
			}
		}
		
		CancelInvoke ("StopVoice");
		if (onPageFlipped != null) {
			onPageFlipped (pages [currentPage].leftTextureName);
		}

		// Skips re-activations (same page) and cover flips, so the rate page is counted only when
		// a page flip lands on it.
		if (previousPage != currentPage && !isCover) {
			if (pages[currentPage].name == "Page-rate") {
				Singleton<Analytics>.instance.LogEvent("Pages.RateUs(Showed)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
			}
		}

		interactionAllowed = true;

		// Opening index 2 starts continuous-reading tracking and arms the first-chapter event
		// below.
		if (currentPage == 2) {
			first_page_open = true;
			readingBookContinuously = true;
		}

		string bookName = CoreText.sharedObject().getTextWithLocale(Singleton<BooksManager>.instance.currentBook, "en");

		// The completion event needs readingBookContinuously, which the next check clears on any
		// flip that is not a single step forward. For example, 2→3→4 keeps it and 4→2 clears it.
		// Because this check runs before that reset, the flip that lands on the last page is
		// judged only by the earlier flips.
		if (currentPage == pages.Length - 1) {
			if (readingBookContinuously) {
				Singleton<Analytics>.instance.LogEvent ("Reading Book Complete: " + bookName, AnalyticsType.APPSFLYER);
			}
		}

		if (previousPage != currentPage - 1) {
			readingBookContinuously = false;
		}

		// Moving forward off a scene page after page 2 was opened logs the first-chapter event
		// once, since first_page_open is cleared here.
		if (previousPage > 0 && currentPage > previousPage) {
			if( pages[previousPage].isScene && first_page_open ) {
				first_page_open = false;
				Singleton<Analytics>.instance.LogEvent ("Reading First Chapter Complete: " + bookName, AnalyticsType.APPSFLYER);
			}
		}

		// Stops and unloads the previous page's narration before the new page's voice is assigned.
		if (readVoice != null) {
			readVoice.Stop();
			readVoice.Unload(false);
			readVoice = null;
		}

		// Narration loads from "<currentBook>/<readVoiceName>" if it is not loaded yet, and plays
		// unless the mode is readMySelf. In readMySelf mode the voice is still assigned, which
		// counts as a voice page for the music choice. In readWithoutStop mode OnRight is
		// scheduled 0.25 s after the audio length, chaining pages into continuous reading.
		if (!String.IsNullOrEmpty(pages[currentPage].readVoiceName) && !isCover) {
			readVoice = pages[currentPage].readVoice;
			if (!readVoice.IsAudioLoaded) {
				readVoice.Load(Singleton<BooksManager>.instance.currentBook + "/" + pages[currentPage].readVoiceName, pages[currentPage].gameObject, true);
			}
			if (readVoice != null && readMode != ReadMode.readMySelf) {
				readVoice.Play();
				voiceStopped = false;
				if (readMode == ReadMode.readWithoutStop ) {
					Invoke ("OnRight", readVoice.AudioLength + 0.25f);
				}
			}
		}


		// Pages with narration stop any music. Otherwise the page's own music, or else
		// defaultMusic, replaces the current track after a 0.75 stop with a callback. Inside that
		// callback currentMusic keeps pointing at the old track until the stop completes.
		if (readVoice != null) {
			if (currentMusic != null) {
				currentMusic.Stop(3);
				currentMusic = null;
			}
		} else if (pages[currentPage].music != null && currentMusic != pages[currentPage].music) {
			if (currentMusic == null) {
				currentMusic = pages[currentPage].music;
				pages[currentPage].music.Play();
			} else {
				currentMusic.Stop(() => {
					pages[currentPage].music.Play();
					currentMusic = pages[currentPage].music;
				}, 0.75f);
			}
		} else if (currentMusic != defaultMusic) {
			if (currentMusic == null) {
				defaultMusic.Play();
				currentMusic = defaultMusic;
			} else {
				currentMusic.Stop(() => {
					defaultMusic.Play();
					currentMusic = defaultMusic;
				}, 0.75f);
			}
		}

		// Scene pages raise onSceneOpened, switch to the front view and initialize the scene.
		// Other pages use the top view, where Update's tilt gain eases to 0.
		if (pages[currentPage].isScene) {
			if (onSceneOpened != null) {
				onSceneOpened();
			}
			uimanager.Switch2FrontView();
			scene.InitScene(pages[currentPage]);
		} else {
			uimanager.Switch2TopView();
		}

		// If either side's contents report an in-app item and the super bonus is enabled, the
		// bonus window opens, which on standalone continues into StartBuyInApp.
		bool hasInAppOnPage = false;
		if( pages[currentPage].isLeftContents ) {
			hasInAppOnPage |= pages[currentPage].leftContents.hasInApp();
		}
		if( pages[currentPage].isRightContents ) {
			hasInAppOnPage |= pages[currentPage].rightContents.hasInApp();
		}
		if (hasInAppOnPage && SuperBonusWindowManager.instance.isSuperBonusEnabled()) {
			GetSuperBonus();
		}
			
		// Saves the position for the next open. Landing on the last page stores 0, so the book
		// restarts from the beginning.
		Singleton<BookStorePrefs>.instance.SetInt("currentPage", currentPage >= pages.Length - 1 ? 0 : currentPage);

		// Fades back in whichever side element is not fully opaque, which is the one
		// OnPageFlipStart faded for the cover flip.
		if (isPrevCover) {
			Tween.OpacityTo (uimanager.right.opacity != 1 ? uimanager.right : uimanager.left, "to", 1, "time", 0.25f, "activate", true);
		}
	}

	/// <summary>
	/// Re-runs page activation for the current page without a flip. Setting voiceStopped first
	/// makes OnPageFlipped start the page's narration and music anew.
	/// </summary>
	public void ActivateCurrentPage() {
		voiceStopped = true;
		OnPageFlipped (currentPage, currentPage, false, false);
	}

	/// <summary>
	/// Acts only while the current page is "Page-rate". It rebuilds pages without that entry and
	/// steps currentPage back so it indexes the page before it. For example, 10 pages with current
	/// 7 become 9 pages with current 6.
	/// </summary>
	public void removeRatePage() {
		if (pages [currentPage].name == "Page-rate") {
			List<Page> array = new List<Page>();
			for (int i = 0; i < pages.Length; i++) {
				if (currentPage != i) {
					array.Add(pages[i]);
				}
			}
			pages = array.ToArray();
			currentPage--;
		}
	}

	/// <summary>
	/// If the current page is "buy_book", only that entry is removed and currentPage steps back
	/// one. Otherwise every "buy_book" entry is removed and currentPage keeps its value.
	/// </summary>
	public void removeBuyBookPages() {
		List<Page> buyBookPages = new List<Page> ();
		if (pages [currentPage].name == "buy_book") {
			for (int i = 0; i < pages.Length; i++) {
				if (currentPage != i) {
					buyBookPages.Add (pages [i]);
				}
			}
			currentPage--;
		} else {
			for (int i = 0; i < pages.Length; i++) {
				if (pages [i].name != "buy_book") {
					buyBookPages.Add (pages [i]);
				}
			}
		}
		pages = buyBookPages.ToArray ();
	}

	/// <summary>
	/// Unlocks the current book. In one-time-read or locked-weekly mode it drops the buy page and
	/// restores the contents page's right texture from oldRrightTextureName, which Initialize saved
	/// before overlaying the purchase art, then flags the cover as changed. In open-chapters mode
	/// StartBuyInApp extends the sequence and flips forward instead. Coins are deducted
	/// unconditionally here; BuyInApp checks the balance before calling.
	/// </summary>
	public void OpenBook(BookDescr currentBook) {
		bool isBookLocked = currentBook != null && !currentBook.isPreOpen && !currentBook.isFree;

		if (Singleton<ABTestPushParser>.instance.IsOneTimeRead() || currentBook.isWeeklyOpen && isBookLocked) {
			removeBuyBookPages ();
			contentsPage.IsRTextureFromResources = false;
			contentsPage.IsLTextureFromResources = false;
			Destroy (contentsPage.rightContents);
			contentsPage.rightContents = null;
			contentsPage.unloadLeftTextures();
			contentsPage.unloadRightTextures ();
			contentsPage.rightTextureName = currentBook.sceneName + "/" + oldRrightTextureName;
			cover.changed = true;
		}
		else if (Singleton<ABTestPushParser>.instance.IsOpenChapters())
		{
			StartBuyInApp();
		}
		currentBook.isFree = true;
		currentBook.isWeeklyOpen = false;
		Singleton<BooksManager>.instance.UpdateBook(currentBook, false, true);
		Singleton<UserData>.instance.AddCoins(-currentBook.coinsCost);
		isActive = true;
		uimanager.ShowAllButtons ();
		Singleton<Analytics>.instance.LogEvent ("Unlock", currentBook.sceneName, currentBook.coinsCost.ToString(), AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);
		Singleton<Analytics>.instance.LogEvent ("Coins", "Unlock", (-currentBook.coinsCost).ToString(), AnalyticsType.HISTORY);
		Singleton<Analytics>.instance.LogEvent ("bookPurchased", AnalyticsType.AMAZON);
	}
		
	/// <summary>
	/// Blocks interaction and hides the buttons for the whole purchase flow. Every path through the
	/// callbacks below ends by restoring isActive and the buttons, either directly or through
	/// OpenBook.
	/// </summary>
	public void BuyInApp() {
		isActive = false;
		uimanager.HideAllButtons();
		BookDescr currentBook = Singleton<BooksManager>.instance.GetCurrentBook ();
		if( Singleton<UserData>.instance.getCoins() >= currentBook.coinsCost ) {

			OpenBook(currentBook);			

		} else {
			// Purchases go through the parental-control gate first. On success, coins are offered
			// only when the in-app list is non-empty, and the buttons return when that alert
			// closes. On failure the buttons return at once.
			Singleton<PCManager>.instance.ShowAlertParentControl (
				EnvironmentType.INSIDE_BOOK,
				true, 
				()=>{
					if( Singleton<BooksManager>.instance.inAppList.Count > 0 ) {
						// The close action clears itself after running, so it does not fire again
						// for a later alert.
						AlertKiosk.closeAction = ()=>{
							isActive = true;
							uimanager.ShowAllButtons();
							AlertKiosk.closeAction = null;
						};
						Singleton<BuyCoinsManager>.instance.ShowAlertBuyCoins (EnvironmentType.INSIDE_BOOK, true);
					} else {
						isActive = true;
						uimanager.ShowAllButtons();
					}
				},
				()=> {
					isActive = true;
					uimanager.ShowAllButtons();
				}
			);
		}
	}

	/// <summary>
	/// Returns false on any platform whose name lacks "standalone". On standalone it reads the pref
	/// "Book_is_Free", defaulting to 1, so the book counts as free until something stores 0. The
	/// setter writes 1 or 0 on any platform.
	/// </summary>
	public bool isFree {
		get {
			Platforms platform = PlatformsManager.sharedObject ().GetDefaultPlatform();
			if(!platform.name.ToLower().Contains("standalone")) {
				return false;
			}
			if (Singleton<BookStorePrefs>.instance.GetInt ("Book_is_Free", 1) == 1) {
				return true;
			}
			return false;
		}
		set {
			if (value) {
				Singleton<BookStorePrefs>.instance.SetInt ("Book_is_Free", 1);
			} else {
				Singleton<BookStorePrefs>.instance.SetInt ("Book_is_Free", 0);
			}
		}
	}

	/// <summary>
	/// Does nothing outside standalone. It clears the free flag, blocks interaction and slides the
	/// bonus window in from (0,-7,-5) to (0,0,-5) at 0.75 scale. The window can close through the
	/// callback passed to show or through the 0.5 s loader callback, and each route hides it,
	/// destroys the manager and continues into StartBuyInApp.
	/// </summary>
	public void GetSuperBonus() {
		
		Platforms platform = PlatformsManager.sharedObject ().GetDefaultPlatform();
		if(!platform.name.ToLower().Contains("standalone")) {
			return;
		}

		isFree = false;
		isActive = false;
		SuperBonusWindowManager manager = SuperBonusWindowManager.instance;
		manager.initSuperBonus (uimanager.gameObject, new Vector3 (0, -7, -5));
		manager.show (new Vector3 (0, 0, -5), new Vector3 (.75f, .75f, 1f), () => {
			uimanager.hideLoaderPixel ();
			manager.hide (new Vector3 (0, -7, -5), () => {
				Singleton<iOSBinding>.instance.Log("HIDE manager");
				isActive = true;
				manager.Destroy();
				StartBuyInApp ();				
			});
		});
		uimanager.showLoaderPixel (0.5f, () => {
			uimanager.hideLoaderPixel ();
			manager.hide (new Vector3 (0, -7, -5), () => {
				Singleton<iOSBinding>.instance.Log("HIDE manager1");
				manager.Destroy();
				StartBuyInApp ();				
			});
		});
	}

	/// <summary>
	/// Builds a transitional sequence so the flip after purchase lands on the first newly unlocked
	/// page. For example, with freePages [A,B,buy], currentPage 2 and fullPages [A,B,C,D], the page
	/// before is B, and C is inserted at index 3 to give [A,B,buy,C]. OnRight then flips to C.
	/// isActive is set first because OnRight refuses to flip while inactive.
	/// </summary>
	private void StartBuyInApp() {
		isActive = true;
		Page currentPageObj = pages [currentPage - 1];
		Singleton<iOSBinding>.instance.Log ("Page: " + currentPageObj.name);
		List<Page> pagesList = new List<Page> ();
		for (int i = 0; i < freePages.Length; i++) {
			pagesList.Add (freePages [i]);
		}
		for (int i = 0; i < fullPages.Length; i++) {
			if (fullPages [i] == currentPageObj) {
				pagesList.Insert (currentPage + 1, fullPages [i + 1]);
				break;
			}
		}
		pages = pagesList.ToArray ();
		OnRight();
		StartCoroutine (CompleteBuyInApp ());	
	}


	/// <summary>
	/// Waits until the flip started by StartBuyInApp finishes, then switches pages to fullPages and
	/// re-indexes currentPage to the same Page object there. In the example above C is found at
	/// index 2. If the page is not in fullPages, currentPage keeps its old value.
	/// </summary>
	private IEnumerator CompleteBuyInApp()
	{
		while (is_flipping) {
			yield return null;		
		}
		uimanager.hideLoaderPixel ();
		Page newCurrentPage = pages [currentPage];
		pages = fullPages;
		for (int i = 0; i < pages.Length; i++) {
			if (pages [i] == newCurrentPage) {
				currentPage = i;
				break;
			}
		}
	}

	/// <summary>
	/// Fallback when no page descriptions load: two empty placeholder pages followed by every scene
	/// page, all reparented under the first scene's parent.
	/// </summary>
	void initTestPages() {
		List<Page> res = new List<Page>();
		res.Add(testPage("Z-test1"));
		res.Add(testPage("Z-test2"));
		for (int i= 0; i<scenes.Length; i++) {
			res.Add (scenes [i]);
		}
		for( int i = 0; i < res.Count; i++ ) {
			res[i].transform.parent = scenes[0].transform.parent;
		}
		pages = res.ToArray();
	}

	private Page testPage( string name) {
		GameObject obj = new GameObject(name);
        Page page = obj.AddComponent<Page>();
        return page;
	}

	private string afterRateTexturePrefix = string.Empty;
	private string afterRateLeftTexture = string.Empty;
	private PageDescr pageBuyBook;
	private ContentsDescr afterRateContentDescr;
	private ContentsDescr contentsContentDescr;
	private string contentsTextureNormal = String.Empty;
	private string contentsTextureHover = String.Empty;

	/// <summary>
	/// Builds the purchase page description. As a side effect it sets contentsTextureNormal,
	/// contentsTextureHover and contentsContentDescr, which Initialize uses for the contents page,
	/// so it must run before Initialize's page loop. Texture sets are chosen by A/B mode and the
	/// weekly flag, with coinsCost below 3000 selecting the 2000 art. For example, "en" in
	/// open-chapters mode, not weekly, cost 2500 gives right texture
	/// "en/chapter_limit/3/right_2000".
	/// </summary>
	private PageDescr GetBuyBookPageDescr ()
	{
		string langCode = LanguagesManager.sharedObject().currentLanguage;

		BookDescr book = Singleton<BooksManager>.instance.GetCurrentBook ();
		PageDescr pageRate = null;
			
		pageRate = new PageDescr ();
		pageRate.name = "buy_book";

		afterRateTexturePrefix = string.Empty;
		if (Singleton<ABTestPushParser>.instance.IsOpenChapters())
		{
			if (!book.isWeeklyOpen)
			{
				if (book == null || book.coinsCost < 3000)
				{
					afterRateTexturePrefix = langCode + "/chapter_limit/3/right_2000";
					contentsTextureNormal = langCode + "/chapter_limit/1/right_2000";
					contentsTextureHover = langCode + "/chapter_limit/1/right_2000_hover";
				}
				else
				{
					afterRateTexturePrefix = langCode + "/chapter_limit/3/right_3000";
					contentsTextureNormal = langCode + "/chapter_limit/1/right_3000";
					contentsTextureHover = langCode + "/chapter_limit/1/right_3000_hover";
				}

				afterRateLeftTexture = langCode + "/chapter_limit/3/left";
			} else
			{
				if (book == null || book.coinsCost < 3000)
				{
					afterRateTexturePrefix = langCode + "/chapter_limit/2/right_2000";
					contentsTextureNormal = langCode + "/chapter_limit/1/right_2000";
					contentsTextureHover = langCode + "/chapter_limit/1/right_2000_hover";
				}
				else
				{
					afterRateTexturePrefix = langCode + "/chapter_limit/2/right_3000";
					contentsTextureNormal = langCode + "/chapter_limit/1/right_3000";
					contentsTextureHover = langCode + "/chapter_limit/1/right_3000_hover";
				}

				afterRateLeftTexture = langCode + "/chapter_limit/2/left";
			}

		} else if (Singleton<ABTestPushParser>.instance.IsOneTimeRead() || Singleton<ABTestPushParser>.instance.IsWeeklyBooks())
		{
			if (book == null || book.coinsCost < 3000)
			{
				afterRateTexturePrefix = langCode + "/chapter_limit/2/right_2000";
				contentsTextureNormal = langCode + "/chapter_limit/1/right_2000";
				contentsTextureHover = langCode + "/chapter_limit/1/right_2000_hover";
			}
			else
			{
				afterRateTexturePrefix = langCode + "/chapter_limit/2/right_3000";
				contentsTextureNormal = langCode + "/chapter_limit/1/right_3000";
				contentsTextureHover = langCode + "/chapter_limit/1/right_3000_hover";
			}

			afterRateLeftTexture = langCode + "/chapter_limit/2/left";
		}

		pageRate.scene = false;
		pageRate.withRightContents = true;
		pageRate.rightTexture = afterRateTexturePrefix;
		pageRate.readVoice = string.Empty;
		pageRate.leftTexture = afterRateLeftTexture;
		
		afterRateContentDescr = new ContentsDescr ();
		afterRateContentDescr.width = 768;
		afterRateContentDescr.height = 1152;
		afterRateContentDescr.texture = afterRateTexturePrefix + "_hover";
		
		contentsContentDescr = new ContentsDescr ();
		contentsContentDescr.width = 768;
		contentsContentDescr.height = 1152;
		contentsContentDescr.texture = contentsTextureHover;
		
		// One tap region of 590×250 at left 88, top 845 on a 768×1152 page, carrying inappID
		// "buy-inapp" with no target page. The same item list is shared by the buy page and the
		// contents overlay.
		ContentItem item = new ContentItem ();
		item.top = 845;
		item.left = 88;
		item.height = 250;
		item.width = 590;
		item.inappID = "buy-inapp";
		item.targetPage = -1;
		
		List<ContentItem> items = new List<ContentItem> ();
		items.Add (item);
		
		afterRateContentDescr.items = items;
		contentsContentDescr.items = items;		
		
		pageRate.rightContents = afterRateContentDescr;
		return pageRate;
		
	}

	private bool isFlipSoundPlayed = true;
	private Vector3 acc = Vector3.zero;
	private Vector3 accLimit;
	private float accCurAngle = 0f;
	private string oldRrightTextureName = String.Empty;

	/// <summary>
	/// Builds every Page from the locale descriptions and assigns freePages, fullPages and the
	/// starting pages array. Description flags, lock state and A/B mode decide which list each page
	/// joins. isAdv marks the standalone platform, where read-mode pages are dropped and "Page-adv"
	/// pages are kept.
	/// </summary>
	void Initialize() {
		bool isAdv = false;
		Platforms platform = PlatformsManager.sharedObject ().GetDefaultPlatform();
		BookDescr currentBook = Singleton<BooksManager>.instance.GetCurrentBook ();
		bool isBookLocked = currentBook != null && !currentBook.isPreOpen && !currentBook.isFree;

		if(platform.name.ToLower().Contains("standalone")) {
			isAdv = true;
		}

		string file = Singleton<BookStorePrefs>.instance.GetString ( "BookPages");

		file = xmlFileName;

		// Page descriptions for the current locale come from xmlFileName.
		List<PageDescr> pagesDescrs =  PagesManager.getCurrentLocalePages(file) ;
		
		int sceneCounter = 0;
		int openPagesCount = 0;

		// && binds tighter than ||, so this branch runs for any one-time read or for a weekly book
		// that is still locked; the buy page is appended in both cases. In open-chapters mode the
		// buy page is appended and openPagesCount is set. A count of 3 means all scenes but one
		// stay open, and any other count is used as is.
		if (Singleton<ABTestPushParser>.instance.IsOneTimeRead() || currentBook.isWeeklyOpen && isBookLocked)
		{
			pageBuyBook = GetBuyBookPageDescr();
			
			pagesDescrs.Add(pageBuyBook);
			
		}
		else if (Singleton<ABTestPushParser>.instance.IsOpenChapters())
		{
			pageBuyBook = GetBuyBookPageDescr();
			
			pagesDescrs.Add(pageBuyBook);

			if (Singleton<ABTestPushParser>.instance.OpenChaptersCount == 3)
			{
				openPagesCount = scenes.Length - 1;
			}
			else 
			{
				openPagesCount = Singleton<ABTestPushParser>.instance.OpenChaptersCount;
			}
		}

		if (pagesDescrs == null || pagesDescrs.Count == 0) {
			initTestPages();
		} else {
			List<Page> freePagesList = new List<Page>();
			List<Page> fullPagesList = new List<Page>();

			List<Page> allPages = new List<Page> ();
			Page targetPage = null;
			for (int i = 0; i < pagesDescrs.Count; i++) {

				PageDescr pageDescr = pagesDescrs[i];
				// Non-scene descriptions get a new GameObject with a Page component, parented
				// beside the scenes. Scene descriptions reuse the scene Page whose trimmed name
				// matches.
				if( !pageDescr.scene ) {
					GameObject obj = new GameObject(pageDescr.name);
            		targetPage = obj.AddComponent<Page>();
					obj.transform.parent = scenes[0].transform.parent;
				} else {
					string curName = pageDescr.name.ToString().Trim();
					for( int j = 0; j < scenes.Length; j++ ) {
						string sceneName = scenes[j].name.ToString().Trim();
						if( sceneName.Equals(curName) ) {
							targetPage = scenes[j];
							break;
						}
					}
				}

				// For a locked book, the contents page shows the purchase overlay. Its original
				// right texture is saved for OpenBook, the texture and tap contents are swapped
				// in, and the page is kept in contentsPage. Buy pages load both textures from
				// resources.
				if ((Singleton<ABTestPushParser>.instance.IsOneTimeRead() && isBookLocked) || (currentBook.isWeeklyOpen && isBookLocked))
				{
					if (pageDescr.name.Contains ("content"))
					{
						pageDescr.withRightContents = true;
						oldRrightTextureName = pageDescr.rightTexture;
						pageDescr.rightTexture = contentsTextureNormal;
						pageDescr.rightContents = contentsContentDescr;
						
						targetPage.InitPageFromDescr (pageDescr, this, false, true);
						targetPage.IsRTextureFromResources = true;
						targetPage.IsLTextureFromResources = false;
						contentsPage = targetPage;
					}
					else if (pageDescr.name.Contains ("buy_book"))
					{
						targetPage.InitPageFromDescr (pageDescr, this, true, true);
						targetPage.IsRTextureFromResources = true;
						targetPage.IsLTextureFromResources = true;
						pageDescr.isFull = true;
					}
					else {
						targetPage.InitPageFromDescr(pageDescr, this);
					}
				} else if (Singleton<ABTestPushParser>.instance.IsOpenChapters())
				{
					if (pageDescr.name.Contains ("buy_book"))
					{
						targetPage.InitPageFromDescr (pageDescr, this, true, true);
						targetPage.IsRTextureFromResources = true;
						targetPage.IsLTextureFromResources = true;
					}
					else {
						targetPage.InitPageFromDescr(pageDescr, this);
					}
				}
				else {
					targetPage.InitPageFromDescr(pageDescr, this);
				}
				
				// On standalone, read-mode pages are left out of every list.
				if (isAdv && targetPage.isReadMode) continue;
				// The rate page stays only while "IsRated_v.1.0.0" is absent. For a user who has
				// rated or bought, with a downloaded promo app and the language "ru", it is
				// replaced by "PageAdv-rate". That page copies the rate page's settings but uses
				// the app's textures and a tap region that opens app_url.
				if (pageDescr.name == "Page-rate") {
					AppDescr currentApp = Singleton<AppPagesAdvManager>.instance.CurrentApp;
					if (Singleton<BookStorePrefs>.instance.HasKey ("IsRated_v.1.0.0") || Singleton<BookStorePrefs>.instance.HasKey ("isBuyer")) {
						if(currentApp != null && currentApp.isPagesDownloaded() && LanguagesManager.sharedObject().currentLanguage == "ru") {
							string lang = LanguagesManager.sharedObject().currentLanguage;
							PageDescr pageRate = new PageDescr();
							pageRate.name = "PageAdv-rate";
							pageRate.isFree = pageDescr.isFree;
							pageRate.isFull = pageDescr.isFull;
							pageRate.scene = pageDescr.scene;
							pageRate.withLeftContents = pageDescr.withLeftContents;
							pageRate.withRightContents = pageDescr.withRightContents;
							pageRate.textHighlight = pageDescr.textHighlight;
							pageRate.withContents = pageDescr.withContents;
							pageRate.withTextHighlight = pageDescr.withTextHighlight;
							pageRate.leftContents = pageDescr.leftContents;
							pageRate.readVoice = pageDescr.readVoice;
							pageRate.resourcesPath = pageDescr.resourcesPath;
							
							pageRate.rightContents = pageDescr.rightContents;
							pageRate.leftTexture = pageDescr.leftTexture;
							
							pageRate.rightTexture = currentApp.normal_fileName;
							ContentsDescr rightContents = new ContentsDescr();
							rightContents.width = 768;
							rightContents.height = 1152;
							rightContents.texture = currentApp.hover_fileName;
							ContentItem item = new ContentItem();
							item.top = 845;
							item.left = 88;
							item.height = 250;
							item.width = 590;
							item.inappID = string.Empty;
							item.url = currentApp.app_url;
							item.targetPage = -1;
							List<ContentItem> itemlist = new List<ContentItem>();
							itemlist.Add(item);
							rightContents.items = itemlist;
							pageRate.rightContents = rightContents;
							targetPage.InitPageFromDescr(pageRate, this, false, true);
							targetPage.IsRTextureFromResources = true;
							targetPage.IsLTextureFromResources = false;
							targetPage.name = "PageAdv-rate";
							allPages.Add(targetPage);
							if (pageDescr.isFree) {
								freePagesList.Add(targetPage);
							}
							if (pageDescr.isFull) {
								fullPagesList.Add(targetPage);
							}
						} else {
							if( !Singleton<BookStorePrefs>.instance.HasKey ("IsRated_v.1.0.0")) {
								allPages.Add(targetPage);
								if (pageDescr.isFree) {
									freePagesList.Add(targetPage);
								}
								if (pageDescr.isFull) {
									fullPagesList.Add(targetPage);
								}
							}
						}
					} else {
						if( !Singleton<BookStorePrefs>.instance.HasKey ("IsRated_v.1.0.0")) {
							allPages.Add(targetPage);
							if (pageDescr.isFree) {
								freePagesList.Add(targetPage);
							}
							if (pageDescr.isFull) {
								fullPagesList.Add(targetPage);
							}
						}
					}
				} else {
					// Pages named "Page-adv" are kept only on standalone.
					if( pageDescr.name == "Page-adv" && !isAdv ){
						continue;
					}
					allPages.Add(targetPage);

					// Here free membership is positional and pageDescr.isFree is ignored. A page
					// is free while fewer than openPagesCount scenes have passed, plus the buy
					// page. For example, with openPagesCount 2, everything up to and including the
					// second scene is free and later pages are not.
					if (Singleton<ABTestPushParser>.instance.IsOpenChapters() && (!currentBook.isWeeklyOpen || !isBookLocked))
					{
						if (sceneCounter < openPagesCount)
						{
							freePagesList.Add(targetPage);
						}
						else if (targetPage.name.Contains("buy_book"))
						{
							freePagesList.Add(targetPage);
						}

						if (pageDescr.scene)
						{
							sceneCounter++;
						}
					}
					else if (pageDescr.isFree) 
					{
						freePagesList.Add(targetPage);
					}

					if (pageDescr.isFull) {
						fullPagesList.Add(targetPage);
					}
				}
			}
	
			freePages = freePagesList.ToArray();
			fullPages = fullPagesList.ToArray();	
			// && binds tighter than ||. The free sequence is used on standalone when isFree holds,
			// or for a locked open-chapters book that is not weekly; otherwise the full sequence
			// is used.
			if (isAdv && isFree || isBookLocked && Singleton<ABTestPushParser>.instance.IsOpenChapters() && !currentBook.isWeeklyOpen)
			{
				pages = freePages;
			}
			else
			{
				pages = fullPages;
			}
		}

	}

	private bool first_page_open;
	private bool readingBookContinuously;

	/// <summary>
	/// Players coming from either menu use the stored "BookReadMode" string, keeping the inspector
	/// value if none matches. Others get readWithoutStop when "autoPageFlip" is 1 and readToMe
	/// otherwise. The mode must be set before Initialize.
	/// </summary>
	void Start() {
		if( Singleton<BookStorePrefs>.instance.HasKey("isFromEuroMenu") || Singleton<BookStorePrefs>.instance.HasKey("isFromRussianMenu")) {
			if(Singleton<BookStorePrefs>.instance.GetString("BookReadMode") == "ReadToMe") {
				readMode = ReadMode.readToMe;
			}
			if(Singleton<BookStorePrefs>.instance.GetString("BookReadMode") == "ReadWithoutStop") {
				readMode = ReadMode.readWithoutStop;
			}
			if(Singleton<BookStorePrefs>.instance.GetString("BookReadMode") == "ReadMySelf") {
				readMode = ReadMode.readMySelf;
			}
		} else {
			if( Singleton<BookStorePrefs>.instance.GetInt("autoPageFlip") == 1 ) {
				readMode = ReadMode.readWithoutStop;
			} else {
				readMode = ReadMode.readToMe;
			}
		}

		Initialize();
		bookID = Singleton<BookStorePrefs>.instance.GetString ( "currentBookId");
	}

	/// <summary>
	/// Pairs with OnEnable: clears the static reference, resets ad-page seen state and unsubscribes
	/// the alert handler.
	/// </summary>
	void OnDisable() {
		currentBook = null;
		Singleton<AdPagesManager>.instance.ResetIsSeen ();
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
	}
	
	public void unloadAllResources() {
		cover.unloadAllResources();
		for( int i = 0; i < pages.Length; i++ ) {
			pages[i].unloadAllResources();
		}
	}

	void OnEnable() {
		currentBook = this;
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
	}

	/// <summary>
	/// Adds the head-tracking receiver whose static state Update reads to steer the camera.
	/// </summary>
	void Awake() {
		gameObject.AddComponent<HeadTrackingReceiver>();
	}

	/// <summary>
	/// Calls alternate between two phases through isFlipSoundPlayed. The first phase snapshots the
	/// cover progress and, for a new page, schedules a second call 0.2 s later. The second phase
	/// plays the turn sound only if progress rose by less than 0.1 since the snapshot, the target
	/// is not the current page, and the sound has not already played for it. For example, a
	/// snapshot of 0.30 followed by 0.36 plays the sound, while 0.45 skips it.
	/// </summary>
	void playFlipSound(int flipPage) {
		if (isFlipSoundPlayed) {
			prevCoverProgress = cover.pages_progress;
			isFlipSoundPlayed = false;
			if (prefFlipPage != flipPage) {
				prefFlipPage = flipPage;
				Invoke ("playFlipSound1", 0.2f);
			}
		} else {
			isFlipSoundPlayed = true;
			if (flipPage == currentPage || cover.pages_progress <= prevCoverProgress || lastFlippedPage == flipPage) {
				return;
			}
			if (Mathf.Abs (cover.pages_progress - prevCoverProgress) >= 0.1f) {
				return;
			}
			lastFlippedPage = flipPage;
			string flipVoice = "music/page_turn";
			pages[flipPage].playFlipVoice (flipVoice);
		}
	}

	void playFlipSound1() {
		playFlipSound (prefFlipPage);
	}
		
	float prevCoverProgress = 0f;
	
	/// <summary>
	/// Camera motion runs whenever the camera is active, even when the book is inactive. Touch
	/// handling, flip animation, drag-and-drop, taps and flip completion follow only while
	/// isActive.
	/// </summary>
	void Update () {
		if (Time.frameCount % 30 == 0) {
			System.GC.Collect();
		}

		if (!isCameraActive) {
			return;
		}
		// In the Initial and Front views, accelerometer samples are remapped to camera axes and
		// low-pass filtered into acc. Each sample moves acc a fixed fraction of the way toward it.
		// While head tracking reports tracking, its position scaled by 5 replaces acc outright.
		if (uimanager.cameraView == UIManager.CameraView.Initial || uimanager.cameraView == UIManager.CameraView.Front) {
			float k = 0.076730795f;
			foreach( AccelerationEvent evnt in Input.accelerationEvents) {
				Vector3 target = new Vector3( -evnt.acceleration.y, -evnt.acceleration.x, evnt.acceleration.z );
				acc = target * k + acc * ( 1f - k );
			}
			if( HeadTrackingReceiver.isAvailable && HeadTrackingReceiver.lastEvent != null && HeadTrackingReceiver.lastEvent.isTracking) {
				Vector3 target = new Vector3( HeadTrackingReceiver.lastEvent.y, HeadTrackingReceiver.lastEvent.x, HeadTrackingReceiver.lastEvent.z );
				acc = target * 5.0f;
			}
		}
		if (uimanager.cameraView == UIManager.CameraView.Initial) {
			acc.x = Mathf.Clamp (acc.x, -0.2f, 0.3f);
			acc.y = Mathf.Clamp (acc.y, -0.4f, 0.4f);
		}
		// The tilt gain eases toward 7 in the Initial view, 0 in the Top view (which cancels tilt)
		// and 20 otherwise, closing 2×deltaTime of the gap each frame.
		float targetAcc;
		if (uimanager.cameraView == UIManager.CameraView.Initial) {
			targetAcc = 7f;
		} else if (uimanager.cameraView == UIManager.CameraView.Top) {
			targetAcc = 0f;
		} else {
			targetAcc = 20f;
		}
		accCurAngle += (targetAcc - accCurAngle) * (Time.deltaTime * 2);
		// Maps acc to a target pitch and yaw. Pitch is clamped to [-15,-2] before the drag offset
		// is added and to [-15,25] after, and yaw is clamped to [-15,15]. For example, in the Top
		// view the gain is 0, so _acc.x becomes -(10-0) = -10 and the pitch is -10 plus the drag
		// pitch.
		Vector3 _acc = acc;
		_acc *= accCurAngle;
		_acc.x += 10f;
		_acc.y *= 1.5f;
		_acc.x = -( _acc.x - ( accCurAngle / 2 ) );
		Vector3 targetRot = new Vector3 (Mathf.Clamp(_acc.x, -15f, -2f), Mathf.Clamp(camera_target_rotation.y + _acc.y, -15f, 15f));
		targetRot = new Vector3( Mathf.Clamp( camera_target_rotation.x + targetRot.x, -15, 25f), targetRot.y, targetRot.z);
		// The drag offset decays at 3×deltaTime and the applied rotation chases the target at
		// 25×deltaTime, so tilt follows closely while drags spring back.
		camera_target_rotation -= camera_target_rotation * ( Time.deltaTime * 3 );
		camera_rotaion = camera_rotaion + ( targetRot - camera_rotaion) * (Time.deltaTime * 25 );
		// With the "acceleration" pref off, the camera holds a fixed 350° pitch.
		if( Singleton<BookStorePrefs>.instance.GetInt("acceleration") == 1 ) {
			cameraRotationGo.localEulerAngles = camera_rotaion;
		} else {
			cameraRotationGo.localEulerAngles = new Vector3( 350f, 0f, 0f );
		}
		// The camera's x follows a quarter of the book's center x, so the view recenters as the
		// cover opens or closes.
		Vector3 cameraPos = cameraGo.localPosition;
		cameraPos.x = cover.book_center.x / 4f;
		cameraGo.localPosition = cameraPos;

		if (!isActive) {
			return;
		}
		// The press position and time feed the tap test. On release, any page contents still being
		// touched get OnFingerOut.
		if( Input.GetMouseButtonDown( 0 )) {
			mouse_down_position = Input.mousePosition;
			mdowntime = Time.realtimeSinceStartup;
		} else if( Input.GetMouseButtonUp( 0 )) {
			if( touchingContents != null ) {
				touchingContents.OnFingerOut();
				touchingContents = null;
			}
		}

		// While a rotation drag is held, the pointer offset divided by 10 sets the drag rotation,
		// clamped to pitch [-20,25] and yaw [-35,35]. For example, 200 px to the right gives a yaw
		// of 20.
		if( Input.GetMouseButton (0) && is_rot_drag ) {
			Vector3 currentPos = Input.mousePosition;
			Vector3 deltaPos = (currentPos - rot_drag_position) / 10;
			camera_target_rotation = new Vector3(Mathf.Clamp(-deltaPos.y, -20,25), Mathf.Clamp(deltaPos.x, -35, 35));			
		} else if( Input.GetMouseButton (0) || Input.GetMouseButtonUp( 0 )) {
			// The GUI ray only reports whether the finger is over a GUI collider, which blocks
			// finger flips. World hits up to distance 2000 are walked nearest-first.
			Ray ray = rayCamera.ScreenPointToRay( Input.mousePosition );
			Ray guiRay = guiCamera.ScreenPointToRay( Input.mousePosition );

			bool fingerOnGui = Physics.Raycast( guiRay );
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach( RaycastHit hit in Physics.RaycastAll( ray, 2000 ) ) {
				hits.Add(hit);
			}
			hits.Sort(new Comparison<RaycastHit>(CompareHits));
			foreach( RaycastHit hit in hits ) {
				// A press on book objects or the backdrop while a scene is active starts a
				// rotation drag, handled by the branch above from the next frame.
				if( hit.collider.tag == "BookObject" || hit.collider.name == "Book" || hit.collider.name == "Background") {
					if (scene.isActive && Input.GetMouseButtonDown (0)) {
						is_rot_drag = true;
						rot_drag_position = Input.mousePosition;					
					}
				}
				// Page contents respond only with the cover open. The hit is brought into the
				// collider's frame, then w and h become 0–1 coordinates measured from the left and
				// top edges. A hit at the collider center gives w = h = 0.5, and one on the top
				// edge gives h = 0.
				if( cover.progress == 0 && ( hit.collider.tag == "LeftPage" || hit.collider.tag == "RightPage")) {
					MeshCollider collider = hit.collider as MeshCollider;
					Transform t = collider.transform;
					Vector3 point = hit.point;
					Vector3 normalPoint = new Vector3( point.x / t.lossyScale.x, point.y / t.lossyScale.y, point.z / t.lossyScale.z ) - t.localPosition;
					float w = 0.5f + ( -collider.bounds.center.x + normalPoint.x) / collider.bounds.size.x;
					float h = 0.5f + ( collider.bounds.center.y - normalPoint.y ) / collider.bounds.size.y;
					Page page = pages[currentPage];
					Contents contents;
					if( hit.collider.tag == "LeftPage") {
						contents = page.leftContents;
					} else {
						contents = page.rightContents;
					}
					if( contents != touchingContents && touchingContents != null ) {
						touchingContents.OnFingerOut();
					}
					touchingContents = contents;
					if( touchingContents != null ) {
						if (Input.GetMouseButton (0)) {
							touchingContents.OnTouch( w, h );					
						} else if( Input.GetMouseButtonUp (0)) {
							// A release counts as a tap when the pointer moved less than a quarter
							// of the screen width and the press lasted under 0.5 s. On a 1024 px
							// wide screen that means under 256 px.
							if ((Input.mousePosition - mouse_down_position).magnitude < Screen.width / 4 && Time.realtimeSinceStartup - mdowntime < 0.5f) {
								touchingContents.OnTap(w, h);
							}
						}
					}
				} else if( hit.collider.tag == "Book" && !scene.isActive ) {
					Vector3 roughPoint = hit.point;
					// A finger flip starts only off the GUI, with no flip running, on the page
					// area (|x| from 0.3 to 4, |y| under 2.5, which leaves out the spine), once
					// horizontal drag exceeds 7 px. The hit's side sets the direction. An open
					// book flips to the neighbouring page, or flips the cover at either end; a
					// closed cover flips only when dragged toward opening.
					if (!fingerOnGui && is_finger_flipping_allowed && !is_flipping && !is_cover_flipping &&
                        ( Mathf.Abs(roughPoint.x) < 4 && Mathf.Abs(roughPoint.x) > 0.3f && Mathf.Abs(roughPoint.y) < 2.5f)) {
						float magX = Mathf.Abs(mouse_down_position.x - Input.mousePosition.x);
						if (magX > 7f) {
							flip_start_point = roughPoint;
							cover.flip_side = ( roughPoint.x < 0 ? Cover.FlipSide.left2right : Cover.FlipSide.right2left );
							if (cover.progress == 0) {
								if ((cover.flip_side == Cover.FlipSide.left2right) && currentPage > 0 ||
									(cover.flip_side == Cover.FlipSide.right2left && currentPage < pages.Length - 1)) {
									flip_target_page = currentPage + (cover.flip_side == Cover.FlipSide.right2left ? 1 : -1);
									is_flipping = true;
									is_flipping_by_finger = true;
								} else {
									is_cover_flipping = true;
									is_flipping_by_finger = true;
								}
							} else if (cover.progress == 1f && cover.flip_side == Cover.FlipSide.right2left || 
								cover.progress == -1 && cover.flip_side == Cover.FlipSide.left2right) {
								is_cover_flipping = true;
								is_flipping_by_finger = true;
							}
							flipPrevPos = roughPoint.x;
							flipSpeed = 0;

							is_auto_flip = false;
							OnPageFlipStart(currentPage, flip_target_page, cover.progress == 0f && is_cover_flipping);
						}
					}

					// flipSpeed weights the new movement 0.9 and is positive toward the flip
					// direction. Progress is the drag distance divided by the start point's
					// distance from the spine, then eased and clamped. For example, a
					// right-to-left drag starting at x 2 and moving to x 1 gives raw 0.5 times
					// (0.5+0.5×0.75²) = 0.39.
					if (is_flipping && is_flipping_by_finger) {
						flipSpeed = flipSpeed * 0.1f + ((cover.flip_side == Cover.FlipSide.left2right) ? 1 : -1) * (roughPoint.x - flipPrevPos) * 0.9f;
						flipPrevPos = roughPoint.x;

						float newPagesProgress = (flip_start_point.x - roughPoint.x) / Mathf.Abs(flip_start_point.x);
						newPagesProgress = Mathf.Clamp01((cover.flip_side == Cover.FlipSide.left2right ? -1 : 1) * newPagesProgress * (0.5f + 0.5f * Mathf.Pow(1 - Mathf.Abs(newPagesProgress) / 2f, 2)));
						cover.pages_progress = newPagesProgress;
					}
					// Cover progress runs from 0 to 1 on page 0 and from -1 to 0 elsewhere, with
					// drag scaled by 0.6. For example, on page 0 a right-to-left drag from x 2 to
					// x 1 gives 1 − 0.6×0.5 = 0.7.
					if (is_cover_flipping && is_flipping_by_finger) {
						float coverProgress;
						if (currentPage == 0) {
							coverProgress = Mathf.Clamp01((cover.flip_side == Cover.FlipSide.left2right ? 0 : 1) - 0.6f * (flip_start_point.x - roughPoint.x) / Mathf.Abs(flip_start_point.x));
						} else {
							coverProgress = -1f + Mathf.Clamp01((cover.flip_side == Cover.FlipSide.left2right ? 0 : 1) - 0.6f * (flip_start_point.x - roughPoint.x) / Mathf.Abs(flip_start_point.x));
						}
						cover.progress = coverProgress;
					}
					// Hitting the book consumes the ray, so farther colliders are ignored.
					break;
				} else if (hit.collider.gameObject.GetComponent<BookObject>() != null && Input.GetMouseButtonDown(0)) {
					GKObject gko = hit.collider.gameObject.GetComponent<GKObject>() as GKObject;
					if (gko.PointOpaque( hit )) {
						down_position = Input.mousePosition;
						down_object = gko;
						mouse_down_object = gko.gameObject.GetComponent<BookObject>();
						mouse_down_object.MouseDown();
						
						mouse_down_time = Time.realtimeSinceStartup;
						if (mouse_down_object.dragndrop) {
							is_rot_drag = false;
							dragndrop = true;
							Tween.Stop(mouse_down_object.transform);
							dragndrop_object = mouse_down_object;
							dragndrop_position = dragndrop_object.transform.localPosition;
							dragndrop_distance = hit.distance;
							dragndrop_mouse_position = hit.point;
						}
						break;
					}
				}
			}
		} else {
			// With no press or release this frame, rotation drag ends and the finger lets go of
			// any flip, so the completion code below takes over.
			if( is_rot_drag ) {
				is_rot_drag = false;
			}
			is_flipping_by_finger = false;
		}

		// Automatic page flips advance one unit per second. After a finger release, a slow drag
		// (smoothed speed under 0.05) settles around 0.6, and anything faster completes. For
		// example, a release at 0.5 with speed 0 gives sign(−0.1), so the page rolls back to 0 and
		// the flip is canceled.
		if (!is_flipping_by_finger) {
			if (is_flipping && is_auto_flip) {
				cover.pages_progress = Mathf.Clamp01(cover.pages_progress + Time.deltaTime);
				playFlipSound(flip_target_page);
			} else if (is_flipping) {
				if (cover.pages_progress < 0.8f) {
					playFlipSound(flip_target_page);
				}
				float flipSign = flipSpeed < 0.05f ? Mathf.Sign(cover.pages_progress - 0.6f) : 1f;
				cover.pages_progress = Mathf.Clamp01(cover.pages_progress + Time.deltaTime * flipSign);
			}
			// Automatic cover steps are scaled by cover_flip_side and clamped to [0,1] while
			// further pages exist and progress is non-negative, otherwise to [-1,0]. After a
			// release, the cover settles around 0.6 on page 0 and around −0.6 elsewhere.
			if (is_cover_flipping) {
				if( is_auto_flip ) {
					if( cover.progress >= 0 && currentPage < pages.Length - 1 ) {
						cover.progress = Mathf.Clamp01(cover.progress + cover_flip_side * Time.deltaTime * (is_auto_flip ? 1f : Mathf.Sign(cover.progress - 0.6f)));
					} else if( cover.progress >= 0 && ( cover.flip_side == Cover.FlipSide.left2right ) ) {
						cover.progress = Mathf.Clamp( cover.progress + cover_flip_side * Time.deltaTime * (is_auto_flip ? 1f : Mathf.Sign(cover.progress - 0.6f)), -1, 0);
					} else {
						cover.progress = Mathf.Clamp( cover.progress + cover_flip_side * Time.deltaTime * (is_auto_flip ? 1f : Mathf.Sign(-cover.progress - 0.6f)), -1, 0);
					}
				} else if( currentPage == 0 ) {
					cover.progress = (currentPage == 0 ? 1 : -1) * Mathf.Clamp01(cover.progress + Time.deltaTime * (is_auto_flip ? 1f : Mathf.Sign(cover.progress - 0.6f)));
				} else {
					cover.progress = -Mathf.Clamp01(-cover.progress + Time.deltaTime * (is_auto_flip ? 1f : Mathf.Sign(-cover.progress - 0.6f)));
				}
			}
		}

		// The dragged object follows the point at its original hit distance along the current ray.
		// The world offset is divided by the parent's x scale, and ray z maps to local −y. On
		// release OnDrop receives the start position.
		if (dragndrop) {
			if (Input.GetMouseButton (0)) {
				Ray ray = rayCamera.ScreenPointToRay( Input.mousePosition );
				Vector3 newDeltaPos = ( ray.origin + ray.direction * dragndrop_distance - dragndrop_mouse_position ) / dragndrop_object.transform.parent.localScale.x;
				dragndrop_object.transform.localPosition = dragndrop_position + new Vector3( newDeltaPos.x, -newDeltaPos.z, 0);
			} else {
				dragndrop_object.OnDrop( dragndrop_position );
				dragndrop = false;
			}
		}

		// Object taps use the same distance and time rule as contents taps. The press state is
		// cleared on every release.
		if (Input.GetMouseButtonUp (0) && down_object != null) {
			if ((Input.mousePosition - down_position).magnitude < Screen.width / 4 && Time.realtimeSinceStartup - mouse_down_time < 0.5f) {
				mouse_down_object.Tap();
			}
			mouse_down_object = null;
			down_object = null;
		}

		// During a page flip, particles follow the flipping corner and begin emitting between 10%
		// and 90% progress. book_progress blends the layout values of the current and target pages
		// by flip progress.
		if (is_flipping) {
			flippingParticles.transform.localPosition = cover.flip_page_corner_center;
			flippingParticles.transform.localEulerAngles = new Vector3( 0, 0, cover.flip_page_angle );
			if (!flippingParticles.enableEmission) {
				if (cover.pages_progress > 0.1f && cover.pages_progress < 0.9f) {
					flippingParticles.enableEmission = true;
				}
			}
			if (!flippingParticles.isPlaying) {
				flippingParticles.Play();
			}
			cover.book_progress = Mathf.Lerp(getBookProgressForPage(currentPage), getBookProgressForPage(flip_target_page), cover.pages_progress);
			if (!is_flipping_by_finger) {
				
				// A released or automatic flip at rest ends here, and one at 0 reports a cancel
				// with currentPage unchanged.
				if (cover.pages_progress == 0 || cover.pages_progress == 1) {
					flippingParticles.enableEmission = false;
					is_flipping = false;
					if (cover.pages_progress == 0f) {
						OnPageFlipCanceled(currentPage, false);
					}
				}
			}
			// Commits the flip. Finger flips are disabled on scene pages, and voiceStopped is set
			// so OnPageFlipped starts the new page's narration.
			if (cover.pages_progress == 1) {
				flippingParticles.enableEmission = false;
				int prevPage = currentPage;
				currentPage = flip_target_page;
				is_finger_flipping_allowed = !pages[currentPage].isScene;
				is_flipping = false;
				voiceStopped = true;
				OnPageFlipped(prevPage, currentPage, false, false);
			}
		} 
			// A cover flip ends when progress reaches a rest value. Without a finger, resting
			// where the drag direction started counts as a cancel; reaching the opposite rest
			// value counts as completed. Completion calls OnPageFlipped with previous page −1,
			// isPrevCover true when the cover is now open, and isCover true when it is closed.
			if (is_cover_flipping) {
				bool isCoverCanceled = false;
				if (currentPage == 0) {
					if (!is_flipping_by_finger) {
						if (cover.flip_side == Cover.FlipSide.left2right && cover.progress == 0) {
							is_cover_flipping = false;
							isCoverCanceled = true;
						} else if (cover.flip_side == Cover.FlipSide.right2left && cover.progress == 1) {
							is_cover_flipping = false;
							isCoverCanceled = true;
						}

					}
				
					if (cover.progress == 1 && cover.flip_side == Cover.FlipSide.left2right) {
						is_cover_flipping = false;
					} else if (cover.progress == 0 && cover.flip_side == Cover.FlipSide.right2left) {
						is_cover_flipping = false;
					}
				} else {
					if (!is_flipping_by_finger) {
						if (cover.flip_side == Cover.FlipSide.left2right && cover.progress == -1) {
							is_cover_flipping = false;
							isCoverCanceled = true;
						} else if (cover.flip_side == Cover.FlipSide.right2left && cover.progress == 0) {
							is_cover_flipping = false;
							isCoverCanceled = true;
						}
					}
				
					if (cover.progress == 0 && cover.flip_side == Cover.FlipSide.left2right) {
						is_cover_flipping = false;
					} else if (cover.progress == -1 && cover.flip_side == Cover.FlipSide.right2left) {
						is_cover_flipping = false;
					}
				}
				if( !is_cover_flipping ) {
					voiceStopped = true;
					if( isCoverCanceled ) {
						OnPageFlipCanceled( currentPage, cover.progress != 0f );
					} else {
						OnPageFlipped( -1, currentPage, ( cover.progress == 0f ), cover.progress != 0f );
					}
				}
			}
	}

	/// <summary>
	/// Layout value Cover blends during flips: 0 for the first page, 0.25 for the second, 1 for the
	/// last and 0.5 otherwise. Scene pages are checked first and give 0.5 even at those positions.
	/// For example, in a 5-page book, page 4 gives 1 and page 2 gives 0.5.
	/// </summary>
	public float getBookProgressForPage( int page ) {
		if( pages[ page ].isScene) {
			return 0.5f;
		} else if (page == 0) {
			return 0f;
		} else if( page == 1 ) {
			return 0.25f;
		} else if( page == pages.Length - 1 ) {
			return 1f;
		} else {
			return 0.5f;
		}
	}

	/// <summary>
	/// In open-chapters mode an index past the end becomes the last page. The jump is refused while
	/// inactive, during an automatic flip, mid-flip between 0.1 and 0.9, or while the cover is
	/// between rest values. interactionAllowed stays false until OnPageFlipped sets it again.
	/// </summary>
	public bool GotoPage(int page) {
		if (Singleton<ABTestPushParser>.instance.IsOpenChapters())
		{
			if (page >= pages.Length)
			{
				page = pages.Length - 1;
			}
		}
		
		if (!isActive || (is_flipping && is_auto_flip) || (is_flipping && cover.pages_progress > 0.1f && cover.pages_progress < 0.9f) || (cover.progress != 1 && cover.progress != 0 && cover.progress != -1)) {
			return false;
		}
		interactionAllowed = false;
		// With the cover closed, currentPage jumps directly to the target and the cover opens
		// automatically, stepping −1 from page 0 and +1 from the back.
		if( cover.progress != 0 ) {
			is_cover_flipping = true;
			is_flipping_by_finger = false;
			is_auto_flip = true;
			cover_flip_side = (currentPage == 0 ? -1 : 1);
			currentPage = page;
			cover.book_progress = getBookProgressForPage(currentPage);
			if( cover.progress > 0 ) {
				cover.flip_side = Cover.FlipSide.right2left;
			} else {
				cover.flip_side = Cover.FlipSide.left2right;				
			}
			OnPageFlipStart(currentPage, flip_target_page, cover.progress == 0f && is_cover_flipping);
			return true;
		} else {
			flip_target_page = page;
			if (flip_target_page == currentPage) {
				interactionAllowed = true;
				return false;
			}
			// An active scene closes first, and DoGotoPage runs by name as its callback, so the
			// method name must not change.
			if( scene.isActive ) {
				uimanager.isActive = false;
				scene.Close(true, this, "DoGotoPage");
			} else {
				DoGotoPage();
			}
			return true;
		}
	}

	/// <summary>
	/// Runs a single automatic flip straight to flip_target_page, leftward when the target index is
	/// lower. Progress starts just above zero.
	/// </summary>
	public void DoGotoPage() {
		uimanager.isActive = true;
		is_flipping_by_finger = false;
		is_flipping = true;
		is_auto_flip = true;
		cover.flip_side = (flip_target_page < currentPage) ? Cover.FlipSide.left2right : Cover.FlipSide.right2left;
		cover.pages_progress = 0.001f;
		OnPageFlipStart(currentPage, flip_target_page, cover.progress == 0f && is_cover_flipping);
	}

	/// <summary>
	/// Starts an automatic left-to-right cover flip with side 1. flip_target_page is left as it
	/// was.
	/// </summary>
	public void CloseBook() {
		is_cover_flipping = true;
		is_flipping = true;
		is_flipping_by_finger = false;
		cover_flip_side = 1;
		is_auto_flip = true;
		cover.flip_side = Cover.FlipSide.left2right;
		Singleton<iOSBinding>.instance.Log ("OnPageFlipStart called");
		OnPageFlipStart(currentPage, 0, is_cover_flipping);

	}

	/// <summary>
	/// Targets the first page flagged as book contents. The next method targets the page after it.
	/// Both return false when inactive or when no contents page exists.
	/// </summary>
	public bool GotoContents() {
		if (isActive) {
			for (int i = 0; i < pages.Length; i++) {
				if (pages[i].isBookContents) {
					return GotoPage (i);
				}
			}
		}
		return false;
	}

	public bool GotoFirstPageAfterContents() {
		if (isActive) {
			for (int i = 0; i < pages.Length; i++) {
				if (pages[i].isBookContents) {
					return GotoPage (i + 1);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same refusal rules as GotoPage, plus interactionAllowed, which blocks repeated presses until
	/// a flip settles. An active scene closes first, calling OnLeft2 by name.
	/// </summary>
	public bool OnLeft() {
		Invoke ("StopVoice", 0.5f);
		if (!interactionAllowed || !isActive || (is_flipping && is_auto_flip) || (is_flipping && cover.pages_progress > 0.1f && cover.pages_progress < 0.9f) || (cover.progress != 1 && cover.progress != 0 && cover.progress != -1)) {
			return false;
		}
		interactionAllowed = false;
		if( scene.isActive ) {
			scene.Close(true, this, "OnLeft2");
		} else {
			OnLeft2();
		}
		return true;
	}
	
	/// <summary>
	/// Turns a press into an automatic flip: a page flip to currentPage−1 when the book is open and
	/// not on the first page, otherwise a cover flip with side 1.
	/// </summary>
	public void OnLeft2() {
		cover.flip_side = Cover.FlipSide.left2right;
		if (cover.progress == 0) {
			if ((cover.flip_side == Cover.FlipSide.left2right) && currentPage > 0 ||
				(cover.flip_side == Cover.FlipSide.right2left && currentPage < pages.Length - 1)) {
				flip_target_page = currentPage - 1;
				is_flipping = true;
				is_flipping_by_finger = true;
			} else {
				is_cover_flipping = true;
				is_flipping_by_finger = true;
			}
		} else {
			is_cover_flipping = true;
			is_flipping_by_finger = true;
		}
		if (is_cover_flipping) {
			cover_flip_side = 1;
			is_flipping_by_finger = false;
			is_auto_flip = true;
		}
		
		if (is_flipping) {
			is_flipping_by_finger = false;
			cover.pages_progress = 0.001f;
			is_auto_flip = true;
		}
		OnPageFlipStart(currentPage, flip_target_page, cover.progress == 0f && is_cover_flipping);
	}

	/// <summary>
	/// Also invoked by name from the readWithoutStop narration timer and from StartBuyInApp, so its
	/// refusal conditions apply there too.
	/// </summary>
	public bool OnRight() {
		Invoke ("StopVoice", 0.5f);
		if (!interactionAllowed || !isActive || (is_flipping && is_auto_flip) || (is_flipping && cover.pages_progress > 0.1f && cover.pages_progress < 0.9f) || (cover.progress != 1 && cover.progress != 0 && cover.progress != -1)) {
			return false;
		}
		interactionAllowed = false;
		if( scene.isActive ) {
			scene.Close(true, this, "OnRight2");
		} else {
			OnRight2();
		}
		return true;
	}

	/// <summary>
	/// Mirrors OnLeft2: flips to currentPage+1 when open and not on the last page, otherwise flips
	/// the cover with side −1.
	/// </summary>
	public void OnRight2() {
		cover.flip_side = Cover.FlipSide.right2left;
		if (cover.progress == 0) {
			if ((cover.flip_side == Cover.FlipSide.left2right) && currentPage > 0 ||
				(cover.flip_side == Cover.FlipSide.right2left && currentPage < pages.Length - 1)) {
				flip_target_page = currentPage + 1;

				is_flipping = true;
			} else {
				is_cover_flipping = true;
			}
		} else {
			is_cover_flipping = true;
		}
		
		if (is_cover_flipping) {
			cover_flip_side = -1;
			is_flipping_by_finger = false;
			is_auto_flip = true;
		}
		
		if (is_flipping) {
			is_flipping_by_finger = false;
			cover.pages_progress = 0.001f;
			is_auto_flip = true;
		}
		OnPageFlipStart(currentPage, flip_target_page, cover.progress == 0f && is_cover_flipping);
	}


	/// <summary>
	/// Shows a one-button alert with the localized connection title, text and OK label.
	/// </summary>
	private void ShowConnectionProblemAlert() {
		CoreText text = CoreText.sharedObject();
		string title = text.getCurrentLocale( "main_connection_title" );
		string body = text.getCurrentLocale( "main_connection_text" );
		string[] buttons = new string[]{ text.getCurrentLocale( "main_buycoins_ok" ) };
		EtceteraAndroid.showAlert( title, body, buttons[0] );
	}
	
	protected void alertButtonClicked( string text ) {
	}

}
