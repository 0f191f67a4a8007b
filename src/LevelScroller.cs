/*
 * Runs a paged level-select screen and the switch into and out of a star-connecting puzzle. On the
 * first Update it builds one page per tale from an SQLite Statistics table and one banner page per
 * promo book, lays them side by side under this object, and adds a row of page dots. Drags move
 * this object sideways, and DragEnd snaps it one page over or back to the current page. Tapping a
 * level stores tale_id and level_id in BookStorePrefs, and loadStarDust then fades the scroller
 * out and spawns a StarDustScene. backTap reverses this, sometimes animating coins or opening
 * alertWin, and calls loadScroll. currentPage indexes pagesPositions in reverse, so the page and
 * dot in view are always pagesNumber - 1 - currentPage.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class LevelScroller : MonoBehaviour
{
	public Camera ortoMainCamera;
	public Camera CameraDust;
	/// <summary>
	/// backTap animates next, coin, coins, littleCoin and littleCoins after a level: coin and
	/// littleCoin are used when difficulty is 0, and coins with three littleCoins when it is 1.
	/// </summary>
	public GKObject next;
	public GKObject coin;
	public GKObject coins;
	public GKObject littleCoin;
	/// <summary>
	/// Must hold at least three entries, since backTap hides indices 0 to 2.
	/// </summary>
	public GKObject[] littleCoins;

	public string layerName;
	public Material material;
	public Mesh[] meshStars;
	/// <summary>
	/// Set in OnEnable to the number of tale levels plus the number of promo books. Every page, dot
	/// and position array is sized from it, and promo pages take the last promoBooks.Count indices.
	/// </summary>
	private int pagesNumber;

	/// <summary>
	/// nItemsPerRow * nItemsPerColumn gives the items per page (6 by default) and fixes the grid
	/// built in CalculateItemsPositions.
	/// </summary>
	public int nItemsPerRow = 3;
	public int nItemsPerColumn = 2;
	public float itemWidth = 2.8f;
	public float itemHeight = 2.1f;
	public float verticalMargin = 0.1f;
	public float horizontalMargin = 0.1f;
	public Texture2D starAtlas;
	public GKText itemGkText;
	public float verticalOffset;
	public float horizontalOffset;
	public Texture2D pageDotChecked;
	public Texture2D pageDotUnchecked;
	public float dotsVerticalOffset;
	public float dotsHorizontalOffset;
	public float dotWidth = 0.375f;
	public float dotHeight = 0.375f;
	public float dotsInnerSpace = 0.15f;
	
	public GKText taleNameText;
	/// <summary>
	/// Localized short tale names, filled once in the first Update and indexed by page index; promo
	/// pages past its end have no entry.
	/// </summary>
	private string[] talesNames;
	public Material matForLines;
	public GKObject loaderPixel;
	
	/// <summary>
	/// Lets the one-time setup at the end of Update run only on the first frame, after OnEnable has
	/// set pagesNumber.
	/// </summary>
	private bool first = true;
	/// <summary>
	/// Holds every level item GameObject so loadScroll can refresh their state through
	/// UpdateItemsState.
	/// </summary>
	private ArrayList itemsList = new ArrayList();
	/// <summary>
	/// Defaults that CalculateSizes overwrites from the camera: height becomes twice the
	/// orthographic size and width follows the screen aspect ratio.
	/// </summary>
	private float contentViewWidth = 10.24f;
	private float contentViewHeight = 7.68f;
	
	public GKObject home;
	public GKObject read;
	public GKObject restart;
	public GKObject back;
	public GKObject help;
	public GKObject tutLine;
	public GKObject tutPoint;
	public GKObject tutPlaced;
	public GKObject pixel;

	public GKObject difficulty_easy;
	public GKObject difficulty_hard;
	private GameObject gameOb;
	/// <summary>
	/// Static; loadStarDust and the alert branches of backTap set it true, and backTap's first step
	/// sets it false.
	/// </summary>
	public static bool showHalo;
	public AlertWin alertWin;
	
	/// <summary>
	/// pages[i] is the page for tale i or, for the last promoBooks.Count indices, a promo banner
	/// page.
	/// </summary>
	private GameObject[] pages;
	private float pageWidth;
	private float pageHeight;
	private float contentWidth;
	private float contentHeight;
	/// <summary>
	/// Gap between the container and the touch point at drag start, so the content keeps its grab
	/// point while following the finger.
	/// </summary>
	private Vector3 offset;
	/// <summary>
	/// Container position at drag start; On_DragEnd compares it with dragEndPos to pick the snap
	/// direction.
	/// </summary>
	private Vector3 dragBeginPos;
	private Vector3 dragEndPos;
	private Vector3 moveToPos;
	/// <summary>
	/// Half the content width minus half the view width, which equals pagesPositions[pagesNumber -
	/// 1].x, the container x that shows page 0. For 4 pages of width 10.24 it is 20.48 - 5.12 =
	/// 15.36.
	/// </summary>
	private float maxSlideHorizontalDistance;
	private int itemsOnLastPage;
	private int nItemsPerPage;
	/// <summary>
	/// Index into pagesPositions for the container. Page j is centered when the container sits at
	/// pagesPositions[pagesNumber - 1 - j], so the page in view is pagesNumber - 1 - currentPage.
	/// </summary>
	private int currentPage;
	/// <summary>
	/// Element i has x = contentViewWidth * (i + 0.5) - contentWidth / 2, which is symmetric around
	/// 0. For 4 pages of 10.24 this gives -15.36, -5.12, 5.12 and 15.36. The same values serve as
	/// page local positions and as snap targets for the container.
	/// </summary>
	private Vector3[] pagesPositions;
	private Transform cachedTransform;
	/// <summary>
	/// Page-local item centers for one page's grid, stored at index row * nItemsPerRow + column.
	/// </summary>
	private Vector3[] itemsLocalPositions;
	
	protected GameObject backgroundMusic;
	protected GameObject backgroundNoise;
	protected CoreAudio backgroundMusicClip;
	protected CoreAudio backgroundNoiseClip;
	public string bgMusic;
	public string bgNoise;
	protected GameObject clickMusic1;
	protected CoreAudio clickClip;
	public string clickMusic;
	public string pickLevelSound;
	
	/// <summary>
	/// Fetched from BooksManager in OnEnable; entry k is shown on page pagesNumber -
	/// promoBooks.Count + k.
	/// </summary>
	private List<BookDescr> promoBooks;
	public ButtonMove readBtn;
	public ButtonMove difficultyEasyBtn;
	public ButtonMove difficultyHardBtn;
	public GKButton iWantBtn;
	public GKText bannerText;
	private Color initColor;
	private Texture2D initTexture;
	/// <summary>
	/// One "more levels" GKText per promo page, in promo order, so its index is the page index
	/// minus (pagesNumber - promoBooks.Count).
	/// </summary>
	private ArrayList bannersText = new ArrayList();
	
	/// <summary>
	/// Each call creates a new CoreAudio on this object and plays the sound once; an empty path
	/// plays nothing.
	/// </summary>
	protected void ClickMusic(string path)
	{
		if (path != string.Empty)
		{
			CoreAudio clip = new CoreAudio();
			clip.AudioLoop = false;
			clip.Load(path, this.gameObject, false);
			clip.Play();
		}
	}
	
	/// <summary>
	/// Creates the click holder object and its CoreAudio only when they are missing, keeps the
	/// holder under this object, then plays the click once.
	/// </summary>
	protected void loadClickSound()
	{
		if (clickMusic1 == null)
		{
			clickMusic1 = new GameObject("clickMusic");
		}
		clickMusic1.transform.parent = this.gameObject.transform;
		if (clickClip == null)
		{
			clickClip = new CoreAudio();
		}
		
		
		clickSound();
	}
	
	/// <summary>
	/// Loads clickMusic again on every call before playing; nothing plays until loadClickSound has
	/// created clickClip.
	/// </summary>
	protected void clickSound()
	{
		if (clickClip != null)
		{
			
			clickClip.Load(clickMusic, clickMusic1, false);
			clickClip.AudioLoop = false;
			clickClip.Play();
		}
	}
	
	/// <summary>
	/// Creates the music and noise holder objects and their CoreAudio instances once, keeps both
	/// under this object, then starts playback.
	/// </summary>
	protected void loadBackgroundMusic()
	{
		if (backgroundMusic == null)
		{
			backgroundMusic = new GameObject("backgroundMusic");
		}
		backgroundMusic.transform.parent = this.gameObject.transform;
		if (backgroundMusicClip == null)
		{
			backgroundMusicClip = new CoreAudio(true);
		}
		
		if (backgroundNoise == null)
		{
			backgroundNoise = new GameObject("backgroundNoise");
		}
		backgroundNoise.transform.parent = this.gameObject.transform;
		if (backgroundNoiseClip == null)
		{
			backgroundNoiseClip = new CoreAudio(true);
		}
		
		playBackgroundMusic();
	}
	
	/// <summary>
	/// Both tracks are set to loop and play together, each on its own child object.
	/// </summary>
	protected void playBackgroundMusic()
	{
		if (backgroundMusicClip != null)
		{
			
			backgroundMusicClip.Load(bgMusic,backgroundMusic, false);
			backgroundMusicClip.AudioLoop = true;
			backgroundMusicClip.Play();
		}
		
		if (backgroundNoiseClip != null)
		{
			
			backgroundNoiseClip.Load(bgNoise,backgroundNoise, false);
			backgroundNoiseClip.AudioLoop = true;
			backgroundNoiseClip.Play();
		}
	}
	
	/// <summary>
	/// pagesNumber has to be known before the first Update runs CalculateSizes and InitializePages,
	/// so it is set here. EasyTouch events are subscribed here and removed in OnDisable and
	/// OnDestroy.
	/// </summary>
	void OnEnable()
	{
		promoBooks = Singleton<BooksManager>.instance.GetPromoBooks();
		loadBackgroundMusic();
		pagesNumber = StarDustScene.levels.Count + promoBooks.Count; 

		EasyTouch.On_Cancel += On_Cancel;
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchUp += On_TouchUp;
		EasyTouch.On_SimpleTap += On_SimpleTap;
		EasyTouch.On_DragStart += On_DragStart;
		EasyTouch.On_Drag += On_Drag;
		EasyTouch.On_DragEnd += On_DragEnd;
		
		// Right after backTap, the back tap turns off the restart and next colliders so they
		// cannot be hit during the exit animation; the tween callbacks inside backTap turn them
		// back on.
		back.onTap += delegate (GKBase a, int b) {
			ClickMusic(clickMusic);
			backTap();
			restart.collider.enabled = false;
			next.collider.enabled = false;
		};
	}
	
	/// <summary>
	/// Leaves a puzzle. It pushes the dust camera back to z -100 over 1.5 s and fades out the
	/// tutorial hints on tale 0, levels 0 and 1. It then takes one of two paths: an alert path, or
	/// a normal return to the scroller.
	/// </summary>
	public void backTap()
	{
		Rotate.isScroll = true;
		showHalo = false;
		
		// loadStarDust brings this camera back to z 0.
		iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", -100));
		if (BookStorePrefs.instance.GetInt("tale_id") == 0) {
			if (BookStorePrefs.instance.GetInt("level_id") == 0 ||
				BookStorePrefs.instance.GetInt("level_id") == 1) {
				Tween.OpacityTo(
					tutPoint,
					"to", 0,
					"time", 1f,
					"oncomplete", new TweenCallback(delegate {
						CustomFunctions.SetActiveRecursively(tutPoint.gameObject, false);						
					})
				);
				Tween.OpacityTo(
					tutLine,
					"to", 0,
					"time", 1f,
					"oncomplete", new TweenCallback(delegate {
						CustomFunctions.SetActiveRecursively(tutLine.gameObject, false);
					})
				);
			} 
		}
		
		// && binds tighter than ||, so the test is true in two cases: level 5 of the last tale is
		// completed and no Give20 key exists yet, or any level is completed while LastHard is 1.
		// This path ends in alertWin.Open instead of going back to the scroller.
		if (BookStorePrefs.instance.GetInt("tale_id") == StarDustScene.levels.Count-1 && BookStorePrefs.instance.GetInt("level_id") == 5 && Rotate.levelComplete && !BookStorePrefs.instance.HasKey("Give20") || Rotate.levelComplete && BookStorePrefs.instance.GetInt("LastHard") == 1)
		{
			// Difficulty 0 animates coin and littleCoin; any other value animates coins and
			// littleCoins 0 to 2. The steps run in order: fade next over 0.8 s, drop the coin to y
			// -10 in 0.5 s, fade pixel over 0.5 s, then fade restart and back and open the alert.
			if (BookStorePrefs.instance.GetInt("difficulty") == 0)
			{
				Tween.OpacityTo(
					next,
					"to", 0,
					"time", 0.8f,
					"oncomplete", new TweenCallback(delegate {
						Tween.MoveTo(
							coin,
							"y", -10,
							"time", 0.5f,
							"oncomplete", new TweenCallback(delegate {
								CustomFunctions.SetActiveRecursively(littleCoin.gameObject, false);
								
								Tween.OpacityTo(
									pixel,
									"time", 0.5f,
									"to", 0,
									"oncomplete", new TweenCallback(delegate {
									restart.collider.enabled = true;
									next.collider.enabled = true;
										CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
										Tween.OpacityTo(restart, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate {
											CustomFunctions.SetActiveRecursively(restart.gameObject, false);
										}));
										Tween.OpacityTo(back, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate {
											CustomFunctions.SetActiveRecursively(back.gameObject, false);
										}));
										
										Rotate.isScroll = true;
										iOSBinding.instance.Log("--- Alert opens1");
										alertWin.Open(true);
									})
								);						
								// These lines run as soon as the coin drop ends, while pixel is
								// still fading. Clearing Rotate.levelComplete keeps a later
								// backTap from taking this path again for the same result.
								CustomFunctions.SetActiveRecursively(next.gameObject, false);
								showHalo = true;
								Rotate.nextTap = false;
								Rotate.levelComplete = false;
								next.GetComponent<GKButton>().enabled = true;
							})
						);
					})
				);
			}
			else
			{
				Tween.OpacityTo(
					next,
					"to", 0,
					"time", 0.8f,
					"oncomplete", new TweenCallback(delegate {
						Tween.MoveTo(
							coins,
							"y", -10,
							"time", 0.5f,
							"oncomplete", new TweenCallback(delegate {
								for (int i = 0; i < 3; i++)
								{
									CustomFunctions.SetActiveRecursively(littleCoins[i].gameObject, false);
								}
								
								Tween.OpacityTo(
									pixel,
									"time", 0.5f,
									"to", 0,
									"oncomplete", new TweenCallback(delegate {
										CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
										restart.collider.enabled = true;
										next.collider.enabled = true;
										Tween.OpacityTo(restart, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate {
											CustomFunctions.SetActiveRecursively(restart.gameObject, false);
										}));
										Tween.OpacityTo(back, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate {
											CustomFunctions.SetActiveRecursively(back.gameObject, false);
										}));
										
										Rotate.isScroll = true;
										iOSBinding.instance.Log("--- Alert opens1");
										alertWin.Open(true);
									})
								);
							
								CustomFunctions.SetActiveRecursively(next.gameObject, false);
								showHalo = true;
								Rotate.nextTap = false;
								Rotate.levelComplete = false;
								next.GetComponent<GKButton>().enabled = true;
							})
						);
					})
				);
				
			}
		} else {
		// Normal return to the scroller. When next is showing, the finished level's coins are
		// cleared first; otherwise the scroller returns only when coin and coins both already sit
		// at y -10.
		iOSBinding.instance.Log("=== BackTap()");
		Rotate.nextTap = false;
		if (next.gameObject.activeInHierarchy)
		{
			iOSBinding.instance.Log("=== BackTap() 1");
			if (BookStorePrefs.instance.GetInt("difficulty") == 0)
			{
				Tween.OpacityTo(
					next,
					"to", 0,
					"time", 0.8f,
					"oncomplete", new TweenCallback(delegate {
						Tween.MoveTo(
							coin,
							"y", -10,
							"time", 0.5f,
							"oncomplete", new TweenCallback(delegate {
								next.collider.enabled = true;
								restart.collider.enabled = true;
								back.collider.enabled = true;
								CustomFunctions.SetActiveRecursively(littleCoin.gameObject, false);
								Tween.OpacityTo(
									pixel,
									"time", 0.5f,
									"to", 0,
									"oncomplete", new TweenCallback(delegate {
										CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
									})
								);
								CustomFunctions.SetActiveRecursively(next.gameObject, false);
							})
						);
					})
				);
				                    
			}
			else
			{
				Tween.OpacityTo(
					next,
					"to", 0,
					"time", 0.8f,
					"oncomplete", new TweenCallback(delegate {
						Tween.MoveTo(
							coins,
							"y", -10,
							"time", 0.5f,
							"oncomplete", new TweenCallback(delegate {
								next.collider.enabled = true;
								restart.collider.enabled = true;
								back.collider.enabled = true;
								for (int i = 0; i < 3; i++)
								{
									CustomFunctions.SetActiveRecursively(littleCoins[i].gameObject, false);
								}
								Tween.OpacityTo(
									pixel,
									"time", 0.5f,
									"to", 0,
									"oncomplete", new TweenCallback(delegate {
										CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
									})
								);
								CustomFunctions.SetActiveRecursively(next.gameObject, false);
							})
						);
					})
				);
			}
			
			// loadScroll runs after 1 s, alongside the 1 s fade of restart and back. When each
			// fade ends, restart is replaced by read and back by home, each fading in over 0.5 s.
			base.Invoke("loadScroll", 1.0f);
			Tween.OpacityTo(
				restart,
				"time", 1.0f,
				"to", 0,
				"oncomplete", new TweenCallback(delegate {
					next.collider.enabled = true;
					back.collider.enabled = true;
					restart.collider.enabled = true;
					CustomFunctions.SetActiveRecursively(restart.gameObject, false);
					CustomFunctions.SetActiveRecursively(read.gameObject, true);
					read.opacity = 0.0f;
					Tween.OpacityTo(read, "time", 0.5f, "to", 1);
				})
			);
			Tween.OpacityTo(
				back, 
				"time", 1.0f,
				"to", 0,
				"oncomplete", new TweenCallback(delegate {
					CustomFunctions.SetActiveRecursively(back.gameObject, false);
					CustomFunctions.SetActiveRecursively(home.gameObject, true);	
					home.opacity = 0.0f;				
					Tween.OpacityTo(home, "time", 0.5f, "to", 1);
				}
			)); 
			
		}
		else if (coin.transform.position.y == -10)
		{
			if (coins.transform.position.y == -10)
			{
				base.Invoke("loadScroll", 1.0f);
				Tween.OpacityTo(
					restart,
					"time", 1.0f,
					"to", 0,
					"oncomplete", new TweenCallback(delegate {
						next.collider.enabled = true;
						back.collider.enabled = true;
						restart.collider.enabled = true;
					CustomFunctions.SetActiveRecursively(restart.gameObject, false);
						CustomFunctions.SetActiveRecursively(read.gameObject, true);
						read.opacity = 0.0f;
						Tween.OpacityTo(read, "time", 0.5f, "to", 1);
					})
				);
				Tween.OpacityTo(
					back, 
					"time", 1.0f,
					"to", 0,
					"oncomplete", new TweenCallback(delegate {
						back.collider.enabled = true;
						CustomFunctions.SetActiveRecursively(back.gameObject, false);
						CustomFunctions.SetActiveRecursively(home.gameObject, true);	
						home.opacity = 0.0f;				
						Tween.OpacityTo(home, "time", 0.5f, "to", 1);
					})
				); 
			
			}
		}
		}
		
	}
	
	/// <summary>
	/// Removing a handler that was never added has no effect on a C# event, so running both this
	/// and OnDestroy causes no error.
	/// </summary>
	void OnDisable()
	{		
		EasyTouch.On_Cancel -= On_Cancel;
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;
		EasyTouch.On_SimpleTap -= On_SimpleTap;
		EasyTouch.On_DragStart -= On_DragStart;
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_DragEnd -= On_DragEnd;
	}	
	
	void OnDestroy()
	{	
		EasyTouch.On_Cancel -= On_Cancel;
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;
		EasyTouch.On_SimpleTap -= On_SimpleTap;
		EasyTouch.On_DragStart -= On_DragStart;
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_DragEnd -= On_DragEnd;
	}	
	
	/// <summary>
	/// A cancelled touch on an item clears the pressed look that On_TouchStart set.
	/// </summary>
	void On_Cancel(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0 && gesture.pickObject.tag == "item")
			{
				ScrollItem item = gesture.pickObject.GetComponent<ScrollItem>();
				item.UnsetActive();
			}
		}
	}
	
	/// <summary>
	/// Pressing on a page, item or banner pauses any iTween snap on this object; On_TouchUp resumes
	/// it and On_DragStart stops it.
	/// </summary>
	void On_TouchStart(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				if (gesture.pickObject.tag == "page" || gesture.pickObject.tag == "item" || gesture.pickObject.tag == "banner")
				{
					iTween.Pause(this.gameObject);
				}
				
				if (gesture.pickObject.tag == "item")
				{
					ScrollItem item = gesture.pickObject.GetComponent<ScrollItem>();
					item.SetActive();
				}
			}
		}
	}
	
	/// <summary>
	/// Mirrors On_TouchStart: resumes the paused snap and releases the pressed item.
	/// </summary>
	void On_TouchUp(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				if (gesture.pickObject.tag == "page" || gesture.pickObject.tag == "item" || gesture.pickObject.tag == "banner")
				{
					iTween.Resume(this.gameObject);
				}
				
				if (gesture.pickObject.tag == "item")
				{
					ScrollItem item = gesture.pickObject.GetComponent<ScrollItem>();
					item.UnsetActive();
				}
			}
		}
	}
	
	/// <summary>
	/// Restores the scroller after a puzzle. pagesPositions[pagesNumber - 1 - t] centers page t, so
	/// the container jumps straight to the stored tale; the dots and currentPage are set to match.
	/// Items then refresh their state, and everything loadStarDust faded out fades back in over 1
	/// s.
	/// </summary>
	public void loadScroll()
	{
		GameObject levelLine = GameObject.Find("Box");
		// Destroy takes effect at the end of the frame, so childCount and the indices stay stable
		// while this loop runs.
		for (int i = 0; i < levelLine.transform.childCount; i++)
			Destroy(levelLine.transform.GetChild(i).gameObject);
		this.gameObject.transform.position = pagesPositions[pagesNumber - 1 - BookStorePrefs.instance.GetInt("tale_id")];
		(dots[pagesNumber - 1 - currentPage] as GameObject).renderer.material.mainTexture = pageDotUnchecked;
		(dots[BookStorePrefs.instance.GetInt("tale_id")] as GameObject).renderer.material.mainTexture = pageDotChecked;
		currentPage = pagesNumber - 1 - BookStorePrefs.instance.GetInt("tale_id");
		
		// talesNames holds only tale entries, so tale_id has to be below
		// StarDustScene.shortNames.Count.
		taleNameText.text = talesNames[BookStorePrefs.instance.GetInt("tale_id")];
		taleNameText.ForceUpdateMesh();
		UpdateItemsState();
		Rotate.tutorial = false;
		Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate {
			CustomFunctions.SetActiveRecursively(pixel.gameObject, false);					
		}));
		CustomFunctions.SetActiveRecursively(help.gameObject, false);
		
		// Both indicators are activated, but only the one for the current difficulty is faded in;
		// the other keeps whatever opacity it had.
		if (BookStorePrefs.instance.GetInt("difficulty") == 0)
		{
			CustomFunctions.SetActiveRecursively(difficulty_easy.gameObject, true);
			CustomFunctions.SetActiveRecursively(difficulty_hard.gameObject, true);
			Tween.OpacityTo(
				difficulty_easy,
				"time", 1f,
				"to", 1
			);
		}
		else
		{
			CustomFunctions.SetActiveRecursively(difficulty_hard.gameObject, true);
			CustomFunctions.SetActiveRecursively(difficulty_easy.gameObject, true);
			Tween.OpacityTo(
				difficulty_hard,
				"time", 1f,
				"to", 1
			);
		}

		iTween.FadeTo(dotsContainer.gameObject, iTween.Hash("alpha", 1, "time", 1f));

		// Each page child is faded with "includechildren" false, and its own children are then
		// handled one by one. Children named itemsText are GKText labels faded with
		// Tween.OpacityTo; all other children use iTween.FadeTo.
		for (int i = 0; i < pages.Length; i++)
		{
			for (int j = 0; j < pages[i].transform.childCount; j++)
			{
				iTween.FadeTo(
					pages[i].transform.GetChild(j).gameObject, 
					iTween.Hash(
						"alpha", 1, 
						"time", 1f, 
						"includechildren", false)
				);
				
				GameObject k = pages[i].transform.GetChild(j).gameObject;
				for (int l = 0; l < k.transform.childCount; l++)
				{
					if (k.transform.GetChild(l).name == "itemsText")
					{
						Tween.OpacityTo(
							k.transform.GetChild(l).GetComponent<GKText>(),
							"time", 1f,
							"to", 1
						);
					}
					else 
					{
						iTween.FadeTo(
							k.transform.GetChild(l).gameObject, 
							iTween.Hash(
								"alpha", 1, 
								"time", 1f)
						);
					}
				}
			}
		}
		
		// Turns gestures back on after loadStarDust turned them off.
		EasyTouch.SetEnabled(true);
		Tween.OpacityTo(
			taleNameText,
			"time", 1f,
			"to", 1
		);
	}
	
	/// <summary>
	/// dotsContainer is static and sits beside this object rather than under it, so it has to be
	/// switched separately.
	/// </summary>
	void turnOff()
	{
		CustomFunctions.SetActiveRecursively(this.gameObject, false);
		CustomFunctions.SetActiveRecursively(LevelScroller.dotsContainer, false);
	}
	
	void turnOn()
	{
		CustomFunctions.SetActiveRecursively(this.gameObject, true);
		CustomFunctions.SetActiveRecursively(LevelScroller.dotsContainer, true);
	}
	
	/// <summary>
	/// Starts a puzzle for the stored tale_id and level_id. It blocks touches for 1 s, swaps read
	/// for restart and home for back, and fades out the difficulty indicator, dots, pages and tale
	/// name before turning EasyTouch off.
	/// </summary>
	protected void loadStarDust()
	{
		disableTouch();
		Invoke("enableTouch", 1f);
		ClickMusic(pickLevelSound);
		
		Tween.OpacityTo(
			read,
			"time", 0.5f,
			"to", 0,
			"oncomplete", new TweenCallback(delegate {
				CustomFunctions.SetActiveRecursively(read.gameObject, false);
				CustomFunctions.SetActiveRecursively(restart.gameObject, true);
				restart.opacity = 0;
				Tween.OpacityTo(
					restart, 
					"time", 0.5f,
					"to", 1
				);
			})
		);
		Tween.OpacityTo(
			home,
			"time", 0.5f,
			"to", 0,
			"oncomplete", new TweenCallback(delegate {
				CustomFunctions.SetActiveRecursively(home.gameObject, false);
				CustomFunctions.SetActiveRecursively(back.gameObject, true);
				back.opacity = 0;
				Tween.OpacityTo(
					back, 
					"time", 0.5f,
					"to", 1
				);
			})
		);
		back.opacity = 1;
		restart.opacity = 1;
		if (BookStorePrefs.instance.GetInt("difficulty") == 0)
		{
			Tween.OpacityTo(
				difficulty_easy,
				"time", 1f,
				"to", 0,
				"oncomplete", new TweenCallback(delegate {
					CustomFunctions.SetActiveRecursively(difficulty_easy.gameObject, false);
					CustomFunctions.SetActiveRecursively(difficulty_easy.gameObject, false);
				})
			);
		}
		else
		{
			Tween.OpacityTo(
				difficulty_hard,
				"time", 1f,
				"to", 0,
				"oncomplete", new TweenCallback(delegate {
					CustomFunctions.SetActiveRecursively(difficulty_hard.gameObject, false);
					CustomFunctions.SetActiveRecursively(difficulty_easy.gameObject, false);
				})
			);
		}
		
		
		
		iTween.FadeTo(dotsContainer.gameObject, iTween.Hash("alpha", 0, "time", 1f));
		
		// скрываем контент
		for (int i = 0; i < pages.Length; i++)
		{
			// Same structure as the fade-in in loadScroll, but fading to alpha 0.
			for (int j = 0; j < pages[i].transform.childCount; j++)
			{
				iTween.FadeTo(
					pages[i].transform.GetChild(j).gameObject, 
					iTween.Hash(
						"alpha", 0, 
						"time", 1f, 
						"includechildren", false)
				);
				
				GameObject k = pages[i].transform.GetChild(j).gameObject;
				for (int l = 0; l < k.transform.childCount; l++)
				{
					if (k.transform.GetChild(l).name == "itemsText")
					{
						Tween.OpacityTo(
							k.transform.GetChild(l).GetComponent<GKText>(),
							"time", 1f,
							"to", 0
						);
					}
					else 
					{
						iTween.FadeTo(
							k.transform.GetChild(l).gameObject, 
							iTween.Hash(
								"alpha", 0, 
								"time", 1f)
						);
					}
				}
			}
		}
		
		EasyTouch.SetEnabled(false);
		Tween.OpacityTo(
			taleNameText,
			"time", 1f,
			"to", 0
		);
		
		// Resets the Rotate statics for a new puzzle and removes the previous puzzle's objects
		// under Box. A new StarDustScene is then created on a fresh GameObject.
		Rotate.first = true;
		
		Rotate.startTime = Time.time; 
		GameObject levelLine = GameObject.Find("Box");
		levelLine.transform.eulerAngles = new Vector3(0, 0, 0);
		for (int i = 0; i < levelLine.transform.childCount; i++)
			Destroy(levelLine.transform.GetChild(i).gameObject);

		Rotate.levelComplete = false;


		Rotate.xDeg = 0.0f;
		Rotate.yDeg = 0.0f;	
		Rotate.d1 = Vector3.zero;
		Rotate.dragging = false;
		Rotate.colCount = 0;
		GameObject firstTap = new GameObject();
		StarDustScene scene = firstTap.AddComponent<StarDustScene>();
		Color matColor = matForLines.color;

		// Connection lines get alpha 0 on difficulty 0 and 0.5 otherwise. The scene receives this
		// same matForLines instance, so the alpha carries over.
		if (BookStorePrefs.instance.GetInt("difficulty") == 0)
		{
			matColor.a = 0;
		}
		else
		{
			matColor.a = 0.5f;
		}
		matForLines.color = matColor;

		scene.matForLines = matForLines;
		// The scene reads the picture number from CurrentPicture, then draws the stars and
		// connects them, in that order.
		scene.GetPointsForLevel(BookStorePrefs.instance.GetInt("CurrentPicture"));
		scene.DrawStars();
		scene.ConnectStarsOnTheScene();
		// The first two levels of tale 0 are tutorials. tutPoint, tutLine and tutPlaced get fixed
		// positions for each of those levels, and Rotate.t1 and Rotate.t2 receive the screen
		// positions of tutPoint and tutPlaced.
		if (BookStorePrefs.instance.GetInt("tale_id") == 0)
		{
			if (BookStorePrefs.instance.GetInt("level_id") == 0 ||
				BookStorePrefs.instance.GetInt("level_id") == 1) {
				Rotate.tutorial = true;
				if (BookStorePrefs.instance.GetInt("level_id") == 0)
				{
					tutPoint.transform.position = new Vector3(0.76f, -2.53f, -2);
					tutLine.transform.position = new Vector3(2f, -1.18f, -1.5f);
					tutLine.transform.eulerAngles = new Vector3(0, 0, 80);
					tutPlaced.transform.position = new Vector3(3.23f, 0.17f, -2);
				}
				else
				{
					tutPoint.transform.position = new Vector3(-3.043f, 0.77f, -2);
					tutLine.transform.position = new Vector3(-1.93f, -0.68f, -1.5f);
					tutLine.transform.eulerAngles = new Vector3(0, 0, 340);
					tutPlaced.transform.position = new Vector3(-0.81f, -2.13f, -2);
				}
				// Uses Camera.main, so the screen points depend on that camera's transform at this
				// moment.
				Rotate.t1 = Camera.main.WorldToScreenPoint(tutPoint.transform.position);
				Rotate.t2 = Camera.main.WorldToScreenPoint(tutPlaced.transform.position);
				CustomFunctions.SetActiveRecursively(tutPoint.gameObject, true);
				tutPoint.opacity = 0;
				Tween.OpacityTo(
					tutPoint,
					"to", 1,
					"time", 1f,
					"delay", .5f
				);
				CustomFunctions.SetActiveRecursively(tutLine.gameObject, true);
				tutLine.opacity = 0;
				Tween.OpacityTo(
					tutLine,
					"to", 1,
					"time", 1f,
					"delay", .5f
				);
			}
		}
		
		StarDustScene.GenerateRotation();
		iOSBinding.instance.Log(StarDustScene.rotX+"\t"+StarDustScene.rotY);
		showHalo = true;
		// The dust camera returns to z 0 after a 1 s delay, while the scroller content is still
		// fading out.
		iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0f, "delay", 1));
		Rotate.isScroll = false;
	}
	
	/// <summary>
	/// Sets the line alpha from the Box rotation, only while its z angle is below 10. Angles above
	/// 180 fold to 360 - a, so 350 counts as 10. The alpha is then 1 / sqrt(x² + y²): x 30 and y 40
	/// give 1 / 50 = 0.02. With both angles 0, the float division yields infinity.
	/// </summary>
	private void setAlfa()
	{
		GameObject levelLine = GameObject.Find("Box");
		float angleX = levelLine.transform.eulerAngles.x;
		float angleY = levelLine.transform.eulerAngles.y;
		if (levelLine.transform.eulerAngles.z < 10)
		{
			Color m = matForLines.color;
			
			float angle;
			float tAngleX = angleX;
			float tAngleY = angleY;
			if (tAngleX > 180)
				tAngleX = 360 - tAngleX;
			
			if (tAngleY > 180)
				tAngleY = 360 - tAngleY;
			
			angle = Mathf.Sqrt((Mathf.Pow(tAngleX, 2) + Mathf.Pow(tAngleY, 2)));
			
			m.a = 1f/(angle);
			matForLines.color = m;
		}
	}
	
	/// <summary>
	/// Decides what happens for the book on the visible page, StarDustScene.bookDescr[pagesNumber -
	/// 1 - currentPage]. isLocked becomes true when any user book with that productId is marked
	/// isFree.
	/// </summary>
	protected void loadBookScene()
	{
		bool isLocked = false;
		for (int i = 0; i < UserData.instance.userBooks.Count; i++)
		{
			if (UserData.instance.userBooks[i].productId == StarDustScene.bookDescr[pagesNumber - 1 - currentPage].productId
				&& UserData.instance.userBooks[i].isFree)
			{
				isLocked = true;
			}
		}
		
		iOSBinding.instance.Log(isLocked);
			
		
		// When isLocked is true, a downloaded book goes to SceneLoader with the environment keys
		// set, and one not yet downloaded sets DownloadBookAlert and goes to the main menu. When
		// it is false, the main menu is told to show the buy alert for that productId.
		if (isLocked)
		{
			
			BookStorePrefs.instance.SetString("currentBookId", StarDustScene.bookDescr[pagesNumber - 1 - currentPage].productId);
			
			BookStorePrefs.instance.SetString("SceneToLoad", 
				StarDustScene.bookDescr[pagesNumber - 1 - currentPage].sceneName);
			
			if (StarDustScene.bookDescr[pagesNumber - 1 - currentPage].isDownloaded)
			{
				BookStorePrefs.instance.SetInt("Environment", 1);
				BookStorePrefs.instance.SetString("EnvironmentToLoad", "Environment");
				BookStorePrefs.instance.Save();
				Application.LoadLevel("SceneLoader");
			}
			else
			{
				BookStorePrefs.instance.SetInt("DownloadBookAlert", 1);
				BookStorePrefs.instance.Save();
				loadMainScene();
			}
		}
		else
		{
			BookStorePrefs.instance.SetInt("showBuyBookAlert", 1);
			BookStorePrefs.instance.SetString("showBuyBookAlertBookId", StarDustScene.bookDescr[pagesNumber - 1 - currentPage].productId);
			BookStorePrefs.instance.Save();
			loadMainScene();
		}
		
	}
	
	/// <summary>
	/// Disables touches and fades loaderPixel to full opacity over 1 s. loadBookScene is invoked
	/// 0.1 s after the fade ends, so the scene switch happens behind the cover.
	/// </summary>
	protected void loadBook()
	{	
		iOSBinding.instance.disableAllTouches();
				
		loaderPixel.opacity = 0;
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		Tween.OpacityTo(
			loaderPixel,
			"to", 1.0f,
			"time", 1.0f
		);
		
		Invoke("loadBookScene", 1.1f);
	}
	
	/// <summary>
	/// Writes SceneToLoad and saves the prefs before switching to SceneLoader.
	/// </summary>
	protected void loadMainScene()
	{
		BookStorePrefs.instance.SetString("SceneToLoad", "MainMenu");
		BookStorePrefs.instance.Save();
		Application.LoadLevel("SceneLoader");
	}
	
	/// <summary>
	/// Uses the same cover fade as loadBook, then calls loadMainScene.
	/// </summary>
	protected void loadMain()
	{
		
		iOSBinding.instance.disableAllTouches();
				
		loaderPixel.opacity = 0;
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		Tween.OpacityTo(
			loaderPixel,
			"to", 1.0f,
			"time", 1.0f
		);
		
		Invoke("loadMainScene", 1.1f);
	}
	
	private void enableTouch()
	{
		iOSBinding.instance.enableAllTouches();
	}
	
	private void disableTouch()
	{
		iOSBinding.instance.disableAllTouches();
	}
	
	/// <summary>
	/// The scene starts with loaderPixel opaque. After a 2.5 s delay it fades out over 1.2 s, so
	/// touches come back about 3.7 s after Awake.
	/// </summary>
	void Awake()
	{
		Resources.UnloadUnusedAssets();
		loaderPixel.opacity = 1;
		CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, true);
		Tween.OpacityTo(
			loaderPixel,
			"to", 0.0f,
			"time", 1.2f,
			"delay", 2.5f,
			"oncomplete", new TweenCallback(() => {
			CustomFunctions.SetActiveRecursively(loaderPixel.gameObject, false);
			iOSBinding.instance.enableAllTouches();
		}));
	}
	
	/// <summary>
	/// Handles taps by the picked object's tag: an item starts a puzzle, a dot jumps to its page,
	/// and a banner starts the promo flow.
	/// </summary>
	void On_SimpleTap(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				if (gesture.pickObject.tag == "item")
				{
					ScrollItem item = gesture.pickObject.GetComponent<ScrollItem>();
					// Taps on items of type CLOSED_TO_PLAY are ignored.
					if (item.Type != ItemTypes.CLOSED_TO_PLAY)
					{

						// The page in view is the tale id stored for the puzzle, and the item
						// number is the level id.
						BookStorePrefs.instance.SetInt("tale_id", pagesNumber - 1 - currentPage);
						BookStorePrefs.instance.SetInt("level_id", item.ItemNumber);
						BookStorePrefs.instance.Save();
						loadStarDust();
					}
				}
				else if (gesture.pickObject.tag == "dot")
				{
					// Dots are kept in page order, so clickedIndex is a page index and the
					// container moves to pagesPositions[pagesNumber - 1 - clickedIndex]. With 4
					// pages, tapping dot 1 targets pagesPositions[2] and sets currentPage to 2.
					int clickedIndex = dots.IndexOf(gesture.pickObject);
					iTween.MoveTo(this.gameObject, pagesPositions[pagesNumber - 1 - clickedIndex], 1.0f);
					
					(dots[pagesNumber - 1 - currentPage] as GameObject).renderer.material.mainTexture = pageDotUnchecked;
					(dots[clickedIndex] as GameObject).renderer.material.mainTexture = pageDotChecked;
					currentPage = pagesNumber - 1 - clickedIndex;
					
					// currentPage >= promoBooks.Count means the page in view, pagesNumber - 1 -
					// currentPage, is below pagesNumber - promoBooks.Count, so it is a tale page
					// and the read and difficulty buttons move back. On a promo page they move in,
					// and that page's text mesh is rebuilt.
					if (currentPage >= promoBooks.Count)
					{
						readBtn.MoveBack(0.5f);
						difficultyEasyBtn.MoveBack(0.5f);
						difficultyHardBtn.MoveBack(0.5f);
					}
					else
					{
						readBtn.MoveTo(0.5f);
						difficultyEasyBtn.MoveTo(0.5f);
						difficultyHardBtn.MoveTo(0.5f);
						(bannersText[clickedIndex - (pagesNumber - promoBooks.Count)] as GKText).ForceUpdateMesh();
					}
					
					// The tale name fades out over 0.2 s and is replaced only when the page has a
					// tale name; on promo pages it stays faded out.
					Tween.OpacityTo(
						taleNameText, 
						"to", 0, 
						"time", 0.2f,
						"oncomplete", new TweenCallback(delegate {
                            if (clickedIndex < talesNames.Length)
							{
								taleNameText.text = talesNames[clickedIndex];
								taleNameText.ForceUpdateMesh();
								
								
								
								Tween.OpacityTo(
									taleNameText, 
									"to", 1, 
									"time", 0.2f
								);
							}
							
						})
					);
				}
				else if (gesture.pickObject.tag == "banner")
				{
					// Banners are named "Banner" plus their page index, so promoBooks.Count -
					// pagesNumber + number gives the promo index. With 5 pages and 2 promos,
					// Banner3 maps to promo 0.
					int number = int.Parse(gesture.pickObject.name.Replace("Banner", string.Empty));
					
					OnBannerTap(promoBooks[promoBooks.Count - pagesNumber + number].name);
				}
			}
		}
	}
	
	void home_Tap(GKBase bs, int countNumber)
	{
		ClickMusic(clickMusic);
		loadMain();
	}
	
	void read_Tap(GKBase bs, int countNumber)
	{
		ClickMusic(clickMusic);
		loadBook();
	}
	
	/// <summary>
	/// Toggles difficulty between 0 and 1, cross-fades the two indicators over 0.5 s and saves the
	/// prefs. In Update only difficulty_easy is given this handler.
	/// </summary>
	void difficulty_Tap(GKBase bs, int countNumber)
	{
		
		ClickMusic(clickMusic);
		if (BookStorePrefs.instance.GetInt("difficulty") == 1)
		{
			BookStorePrefs.instance.SetInt("difficulty", 0);
			Tween.OpacityTo(
				difficulty_hard,
				"to", 0,
				"time", 0.5f
			);
			
			Tween.OpacityTo(
				difficulty_easy,
				"to", 1,
				"time", 0.5f
			);
			
		}
		else
		{
			BookStorePrefs.instance.SetInt("difficulty", 1);
			Tween.OpacityTo(
				difficulty_hard,
				"to", 1,
				"time", 0.5f
			);
			
			Tween.OpacityTo(
				difficulty_easy,
				"to", 0,
				"time", 0.5f
			);
		}
		BookStorePrefs.instance.Save();
	}
	
	/// <summary>
	/// Stopping iTween drops any running snap, so the finger takes over from the current position.
	/// </summary>
	void On_DragStart(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				if (gesture.pickObject.tag == "page" || gesture.pickObject.tag == "item" || gesture.pickObject.tag == "banner")
				{
					iTween.Stop(this.gameObject);
					
					dragBeginPos = cachedTransform.position;
					offset = cachedTransform.position - gesture.GetTouchToWordlPoint(-0.1f);
				}
			}
		}
	}
	
	void On_Drag(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				if (gesture.pickObject.tag == "page" || gesture.pickObject.tag == "item" || gesture.pickObject.tag == "banner")
				{
					// Only x follows the finger, while y and z stay fixed, so the distance
					// measured in On_DragEnd is purely horizontal.
					cachedTransform.position = new Vector3(gesture.GetTouchToWordlPoint(-0.1f).x + offset.x, cachedTransform.position.y, cachedTransform.position.z);
				}
			}
		}
	}
	
	/// <summary>
	/// Snaps after any finger-0 drag that has a picked object. A leftward drag lowers currentPage,
	/// bringing a later page into view; a rightward drag raises it. Past
	/// ±maxSlideHorizontalDistance the container jumps to the far end. A drag no longer than
	/// contentViewWidth / 20 (0.512 for a 10.24 view) snaps back to the current page.
	/// </summary>
	void On_DragEnd(Gesture gesture)
	{
		if (gesture.pickObject != null)
		{
			if (gesture.fingerIndex == 0)
			{
				dragEndPos = cachedTransform.position;
				
				int prevPage = currentPage;
				
				float dragDeltaHoriz = Vector3.Distance(dragBeginPos, dragEndPos);
				
				if (dragBeginPos.x > dragEndPos.x)
				{
					if (dragEndPos.x < -maxSlideHorizontalDistance)
					{
						currentPage = 0;
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
					else if (dragDeltaHoriz > contentViewWidth / 20)
					{
						// Decrements and then clamps at 0.
						if ((currentPage -= 1) < 0)
							currentPage = 0;
						
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
					else
					{
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
				}
				else 
				{
					if (dragEndPos.x > maxSlideHorizontalDistance)
					{
						currentPage = pagesPositions.Length - 1;
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
					else if (dragDeltaHoriz > contentViewWidth / 20)
					{
						// Increments and then clamps at the last index.
						if ((currentPage += 1) >= pagesPositions.Length)
							currentPage = pagesPositions.Length - 1;
						
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
					else
					{
						moveToPos = pagesPositions[currentPage];
						                                     
						iTween.MoveTo(this.gameObject, moveToPos, 1.0f);
					}
				}
				
				// Dots, tale name and buttons update only when the page actually changed. The dot
				// indices are the page indices pagesNumber - 1 - prevPage and pagesNumber - 1 -
				// currentPage.
				if (prevPage != currentPage)
				{
					(dots[pagesNumber - 1 - prevPage] as GameObject).renderer.material.mainTexture = pageDotUnchecked;
					(dots[pagesNumber - 1 - currentPage] as GameObject).renderer.material.mainTexture = pageDotChecked;
					Tween.OpacityTo(
						taleNameText, 
						"to", 0, 
						"time", 0.2f,
						"oncomplete", new TweenCallback(delegate {
							if (pagesNumber - 1 - currentPage < talesNames.Length)
							{
								taleNameText.text = talesNames[pagesNumber - 1 - currentPage];
								taleNameText.ForceUpdateMesh();
								Tween.OpacityTo(
									taleNameText, 
									"to", 1, 
									"time", 0.2f
								);
							}
							
						})
					);
					
					// Same test as in On_SimpleTap. Here the page index is pagesNumber - 1 -
					// currentPage, so the bannersText index is that value minus (pagesNumber -
					// promoBooks.Count).
					if (currentPage >= promoBooks.Count)
					{
						readBtn.MoveBack(0.5f);
						difficultyEasyBtn.MoveBack(0.5f);
						difficultyHardBtn.MoveBack(0.5f);
					}
					else
					{
						readBtn.MoveTo(0.5f);
						difficultyEasyBtn.MoveTo(0.5f);
						difficultyHardBtn.MoveTo(0.5f);
						(bannersText[pagesNumber - 1 - currentPage - (pagesNumber - promoBooks.Count)] as GKText).ForceUpdateMesh();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// On Escape, this acts like the back button when back is shown with its collider on, and like
	/// the home button otherwise. Rotate.allPassed triggers backTap once and is then cleared.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (back.gameObject.activeInHierarchy && back.gameObject.collider.enabled)
			{
				
				ClickMusic(clickMusic);
				backTap();
				restart.collider.enabled = false;
				next.collider.enabled = false;
			}
			else
			{
				home_Tap(home, 1);	
			}
		}
		
		if (Rotate.allPassed)
		{
			backTap();
			Rotate.allPassed = false;
		}
		
		// Everything below runs once, on the first frame.
		if (!first)
			return;
			
		first = false;

		difficulty_easy.onTap += difficulty_Tap;
		home.onTap += home_Tap;
		read.onTap += read_Tap;
		
		// talesNames has to be filled before InitializePages, which shows talesNames[0].
		CoreText ctext = CoreText.sharedObject();
		talesNames = new string[StarDustScene.shortNames.Count];
		for(int i=0;i<StarDustScene.shortNames.Count;i++)
		{
			talesNames[i] = ctext.getCurrentLocale(StarDustScene.shortNames[i]);
		}
		
		// Stores difficulty 0 when no difficulty key exists yet.
		if (!BookStorePrefs.instance.HasKey("difficulty"))
		{
			BookStorePrefs.instance.SetInt("difficulty", 0);
		}

		// Hides whichever indicator does not match the stored difficulty.
		if (BookStorePrefs.instance.GetInt("difficulty") == 0)
		{
			Tween.OpacityTo(
				difficulty_hard,
				"to", 0,
				"time", 0.1f
			);
		}
		else
		{
			Tween.OpacityTo(
				difficulty_easy,
				"to", 0,
				"time", 0.1f
			);
		}
			
		
		// InitializeDots, InitializePages and the drag handlers all read cachedTransform, so it is
		// set first. CalculateSizes has to run before CalculateItemsPositions, which reads
		// pageWidth and pageHeight.
		cachedTransform = this.transform;
		
		
		
		CalculateSizes();
		CalculateItemsPositions();
		InitializeDots();
		InitializePages();
	}
	
	/// <summary>
	/// Derives view and page sizes from the orthographic camera and the screen. An orthographicSize
	/// of 3.84 on a 1024 by 768 screen gives a 10.24 by 7.68 view; with 0.1 margins each page is
	/// 10.04 by 7.48. pageWidth + 2 * horizontalMargin equals the view width, so contentWidth is
	/// pagesNumber * contentViewWidth.
	/// </summary>
	private void CalculateSizes()
	{
		nItemsPerPage = nItemsPerRow * nItemsPerColumn;
		
		contentViewHeight = ortoMainCamera.orthographicSize * 2;
		contentViewWidth = (float)Screen.width / (float)Screen.height * contentViewHeight;
		
		pageWidth = contentViewWidth - horizontalMargin * 2;
		pageHeight = contentViewHeight - verticalMargin * 2;
		
		// The product has nItemsPerPage as a factor, so the remainder is 0 and itemsOnLastPage
		// becomes nItemsPerPage. For 5 pages at 3 by 2, 90 % 6 = 0, so the result is 6.
		if ((pagesNumber * nItemsPerPage * nItemsPerRow % nItemsPerPage) == 0)
		{
			itemsOnLastPage = nItemsPerPage;
		}
		else
		{
			itemsOnLastPage = (pagesNumber * nItemsPerPage * nItemsPerRow % nItemsPerPage);
		}
		
		// Starts at the last index, which shows page 0 and matches the start position set in
		// InitializePages.
		currentPage = pagesNumber - 1;
		
		contentWidth = pageWidth * pagesNumber + pagesNumber * horizontalMargin * 2;
		maxSlideHorizontalDistance = contentWidth / 2 - contentViewWidth / 2;
	}
	
	/// <summary>
	/// Centers a grid on the page. A 10.04 by 7.48 page split into 3 by 2 cells of 3.347 by 3.74
	/// puts row 0, column 0 at x -3.347, y 1.87 and row 1 at y -1.87; row 0 is the top row.
	/// </summary>
	private void CalculateItemsPositions()
	{
		itemsLocalPositions = new Vector3[nItemsPerPage];
		
		for (int i = 0; i < nItemsPerColumn; i++)
		{
			for (int j = 0; j < nItemsPerRow; j++)
			{
				float offsetX = j * (pageWidth / nItemsPerRow); // левый край контента
				offsetX += (pageWidth / nItemsPerRow) / 2; // середина контента
				
				float offsetY = pageHeight - (pageHeight / nItemsPerColumn); // верхний край контента
				offsetY -= i * (pageHeight / nItemsPerColumn); // высота контента
				offsetY += (pageHeight / nItemsPerColumn) / 2; // середина контента
				
				offsetX -= pageWidth / 2; // координата X левого края контента
				offsetY -= pageHeight / 2; // координата Y нижнего края контента
				
				itemsLocalPositions[i * nItemsPerRow + j] = new Vector3(offsetX, offsetY, -0.1f);
			}
		}
	}
	
	/// <summary>
	/// Page dot objects in page order; dot i belongs to page i.
	/// </summary>
	private ArrayList dots;
	/// <summary>
	/// Public and static; each call to InitializeDots replaces it.
	/// </summary>
	public static GameObject dotsContainer;
	
	/// <summary>
	/// Builds one quad per page inside a container that shares this object's parent and scale, then
	/// shifts the container by the dot offsets.
	/// </summary>
	private void InitializeDots()
	{
		dotsContainer = new GameObject("Dots");
		dotsContainer.transform.parent = cachedTransform.parent;
		dotsContainer.transform.localScale = cachedTransform.localScale;
		
		dots = new ArrayList(pagesNumber);
		
		for (int i = 0; i < pagesNumber; i++)
		{
			GameObject dot = GameObject.CreatePrimitive(PrimitiveType.Quad);
			NewMesh(dot, dotWidth, dotHeight);
			
			dot.transform.parent = dotsContainer.transform;
			dot.transform.localScale = dotsContainer.transform.localScale;
			dot.name = "dot" + i.ToString();
			dot.tag = "dot";
			
			dot.renderer.material.shader = material.shader;
			dot.renderer.material.color = new Color(1, 1, 1, 1);
			dot.layer = LayerMask.NameToLayer(layerName);
			
			// Reading renderer.material above gives each dot its own material instance, so
			// sharedMaterial here affects only this dot. Dot 0 starts checked because page 0 is
			// shown first.
			if (i != 0)
				dot.renderer.sharedMaterial.mainTexture = pageDotUnchecked;
			else
				dot.renderer.sharedMaterial.mainTexture = pageDotChecked;
			
			BoxCollider colliderDot = dot.GetComponent<BoxCollider>();
			colliderDot.size = new Vector3(dotWidth, dotHeight, 0.1f);
			
			// The dots are centered on the container. With the default step dotWidth +
			// dotsInnerSpace = 0.525, 4 dots sit at -0.7875, -0.2625, 0.2625 and 0.7875.
			dot.transform.localPosition = new Vector3((dotWidth + dotsInnerSpace) * (i + 0.5f) - (dotWidth + dotsInnerSpace) * pagesNumber / 2, 0, -0.2f);
			dots.Add(dot);
		}
		
		dotsContainer.transform.position += new Vector3(dotsHorizontalOffset, dotsVerticalOffset, 0);
	}
	
	private void UpdateItemsState()
	{
		foreach (GameObject item in itemsList)
		{
			ScrollItem scrollItem = item.GetComponent<ScrollItem>();
			scrollItem.UpdateState();
		}
	}
	
	/// <summary>
	/// Places the container so page 0 is in view, then builds the tale pages with their level items
	/// and the promo pages with their banners.
	/// </summary>
	private void InitializePages()
	{
		cachedTransform.position = new Vector3(maxSlideHorizontalDistance + horizontalOffset, verticalOffset, -0.1f);
		
		SqliteDatabase sqlDB = new SqliteDatabase("stardustDB1.sqlite");
		taleNameText.text = talesNames[0] ;
		taleNameText.ForceUpdateMesh();
		
		pages = new GameObject[pagesNumber];
		pagesPositions = new Vector3[pagesNumber];
		if (pagesNumber > 0)
		{
			string query;
			for (int i = 0; i < pagesNumber - promoBooks.Count; i++)
			{
				pages[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
				NewMesh(pages[i], contentViewWidth, pageHeight);
				
				pages[i].transform.parent = cachedTransform;
				pages[i].transform.localScale = cachedTransform.localScale;
				pages[i].tag = "page";
				pages[i].layer = LayerMask.NameToLayer(layerName);
				
				BoxCollider pageCollider = pages[i].GetComponent<BoxCollider>();
				pageCollider.size = new Vector3(contentViewWidth, pageHeight, 0.05f);
				
				pagesPositions[i] = new Vector3(contentViewWidth * (i + 0.5f) - contentWidth / 2, 0, 0);
				pages[i].transform.localPosition = pagesPositions[i];
				
				// Tale pages keep only their BoxCollider as a drag hit area; DestroyImmediate
				// removes the mesh components at once.
				DestroyImmediate(pages[i].GetComponent<MeshFilter>());
				DestroyImmediate(pages[i].GetComponent<MeshRenderer>());
				pages[i].name = "Page" + i.ToString();
				
				if (i == (pagesNumber - 1) && itemsOnLastPage < nItemsPerPage)
				{
					for (int j = 0; j < itemsOnLastPage; j++)
					{
						// Each level needs a Statistics row for tale i and level j; level_type
						// from the first row gives the item type.
						query = "SELECT * FROM Statistics WHERE tale_id = " + i + " AND level_id = " + j;
						DataTable dt = sqlDB.ExecuteQuery(query);
						
						ItemTypes itemtype = (ItemTypes)(int)dt[0]["level_type"];
						
						GameObject item = GameObject.CreatePrimitive(PrimitiveType.Quad); // приходится создавать примитив, поскольку плагин некорректно работает с объектами без рендерера
						
						item.transform.parent = pages[i].transform;
						// Items are scaled to 0.13 of the page scale, so the itemWidth * 5 by
						// itemHeight * 5 collider covers about 1.82 by 1.365 at unit page scale.
						item.transform.localScale = pages[i].transform.localScale * .13f;
						item.transform.localPosition = itemsLocalPositions[j];
						item.name = "item" + (j + 1);
						item.tag = "item";
						
						item.renderer.material.shader = material.shader;
						item.renderer.material.color = new Color(1, 1, 1, 1);
						item.layer = LayerMask.NameToLayer(layerName);

						BoxCollider colliderItem = item.GetComponent<BoxCollider>();
						colliderItem.size = new Vector3(itemWidth * 5, itemHeight * 5, 0.1f);
						
						ScrollItem itemScript = item.gameObject.AddComponent<ScrollItem>();
						// The label is the item's overall number: with 6 items per page, page 1,
						// item 0 shows "7".
						itemScript.InitializeScrollItem(i, j, itemtype, layerName, (nItemsPerRow * nItemsPerColumn * i + j + 1).ToString(), starAtlas);
						itemScript.BuildItem(itemWidth, itemHeight, itemGkText.gameObject, material.shader, meshStars);
						itemsList.Add(item);
					}
				}
				else
				{
					for (int j = 0; j < itemsOnLastPage; j++)
					{
						query = "SELECT * FROM Statistics WHERE tale_id = " + i + " AND level_id = " + j;
						DataTable dt = sqlDB.ExecuteQuery(query);
						
						ItemTypes itemtype = (ItemTypes)(int)dt[0]["level_type"];
						
						GameObject item = GameObject.CreatePrimitive(PrimitiveType.Quad); // приходится создавать примитив, поскольку плагин некорректно работает с объектами без рендерера
						
						item.transform.parent = pages[i].transform;
						item.transform.localScale = pages[i].transform.localScale * .13f;
						item.transform.localPosition = itemsLocalPositions[j];
						item.name = "item" + (j + 1);
						item.tag = "item";
						
						item.renderer.material.shader = material.shader;
						item.renderer.material.color = new Color(1, 1, 1, 1);
						item.layer = LayerMask.NameToLayer(layerName);
						
						BoxCollider colliderItem = item.GetComponent<BoxCollider>();
						colliderItem.size = new Vector3(itemWidth * 5, itemHeight * 5, 0.1f);
						
						ScrollItem itemScript = item.gameObject.AddComponent<ScrollItem>();
						itemScript.InitializeScrollItem(i, j, itemtype, layerName, (nItemsPerRow * nItemsPerColumn * i + j + 1).ToString(), starAtlas);
						itemScript.BuildItem(itemWidth, itemHeight, itemGkText.gameObject, material.shader, meshStars);
						itemsList.Add(item);
					}
				}
			}
			
			// Promo pages take the last promoBooks.Count indices. Each is an empty object with its
			// own BoxCollider, an 8.06 by 5.16 banner quad placed slightly in front, a cloned want
			// button and a cloned "more levels" text.
			for (int i = pagesNumber - promoBooks.Count; i < pagesNumber; i++)
			{
				pages[i] = new GameObject();
				pages[i].transform.parent = cachedTransform;
				pages[i].transform.localScale = cachedTransform.localScale;
				pages[i].tag = "page";
				pages[i].layer = LayerMask.NameToLayer(layerName);
				
				pagesPositions[i] = new Vector3(contentViewWidth * (i + 0.5f) - contentWidth / 2, 0, 0);
				pages[i].transform.localPosition = pagesPositions[i];
				
				BoxCollider pageCollider = pages[i].AddComponent<BoxCollider>();
				pageCollider.size = new Vector3(contentViewWidth, pageHeight, 0.05f);
				
				// Banner
				GameObject banner = GameObject.CreatePrimitive(PrimitiveType.Quad);
				float meshWidth = 8.06f;
				float meshHeight = 5.16f;
				NewMesh(banner, meshWidth, meshHeight);

				banner.transform.parent = pages[i].transform;
				banner.transform.localScale = pages[i].transform.localScale;
				banner.transform.localPosition = Vector3.zero;
				banner.transform.Translate(0, 0, -0.01f);
				banner.tag = "banner";
				banner.layer = LayerMask.NameToLayer(layerName);
				
				BoxCollider colliderBanner = banner.GetComponent<BoxCollider>();
				colliderBanner.size = new Vector3(meshWidth, meshHeight, 0.05f);
				
				// WantIt button
				GKButton wantBtn = Instantiate(iWantBtn) as GKButton;
				wantBtn.gameObject.transform.parent = pages[i].transform;
				wantBtn.gameObject.transform.localPosition = new Vector3(2.06f, -1.9f, -0.1f);
				// The bannerText template gets this book's outline before it is cloned, and the
				// clone then receives the same values again.
				bannerText.outlineColor = promoBooks[i - (pagesNumber - promoBooks.Count)].strokeColor.getColor();
				bannerText.outlineWidth = promoBooks[i - (pagesNumber - promoBooks.Count)].strokeColor.W;
				bannerText.ForceUpdateMesh();
				
				// More levels text
				GKText moreText = Instantiate(bannerText) as GKText;
				CustomFunctions.SetActiveRecursively(moreText.gameObject, true);
				moreText.gameObject.transform.parent = pages[i].transform;
				moreText.gameObject.transform.localPosition = new Vector3(2.06f, -0.5f, -0.1f);
				CoreText text = CoreText.sharedObject();
				moreText.text = text.getCurrentLocale("more_levels");
				moreText.outlineColor = promoBooks[i - (pagesNumber - promoBooks.Count)].strokeColor.getColor();
				moreText.outlineWidth = promoBooks[i - (pagesNumber - promoBooks.Count)].strokeColor.W;
				moreText.gameObject.layer = LayerMask.NameToLayer("GUI");
				moreText.ForceUpdateMesh();
				
				bannersText.Add(moreText);
				
				// The name is copied into a local declared inside the loop, so each button's
				// closure keeps its own book instead of the last one.
				string bookName = promoBooks[i - (pagesNumber - promoBooks.Count)].name;
				
				wantBtn.button.onTap += delegate(GKBase self, int tapCount)
				{
					OnBannerTap(bookName);
				};
				
				banner.renderer.material.shader = material.shader;
				banner.renderer.material.color = new Color(1, 1, 1, 1);
				
				LanguagesManager languageManager = new LanguagesManager();
				// The banner texture path is prefixed with the current language and loaded through
				// AssetBundleManager2.
				string path = CustomFunctions.CombinePath(languageManager.currentLanguage, promoBooks[i - (pagesNumber - promoBooks.Count)].starDustBannerPath);
				banner.renderer.sharedMaterial.mainTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(path) as Texture2D;
				
				pages[i].name = "Page" + i.ToString();
				// On_SimpleTap parses this index back out of the banner's name.
				banner.name = "Banner" + i.ToString();
			}
		}
	}
	
	/// <summary>
	/// Blocks gestures and hides home while the parental control alert is open. Both answers turn
	/// gestures back on and fade home in; the confirming answer also logs an analytics event and
	/// opens the store page.
	/// </summary>
	private void OnBannerTap(string bookName)
	{
		iOSBinding.instance.Log("bookName: " + bookName);
		
		EasyTouch.SetEnabled(false);
		Tween.OpacityTo(home, "to", 0, "time", 0.5f);
		
		Singleton<PCManager>.instance.ShowAlertParentControl(EnvironmentType.BOOKSTORE, true, delegate {
			// Action Yes
			iOSBinding.instance.Log("Url open");
			
			Singleton<Analytics>.instance.LogEvent("M4_adv.WANT(Clicked)", "Star_Dust", bookName, AnalyticsType.FLURRY, false);
			
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.alsanix.bookstore4");
			
			EasyTouch.SetEnabled(true);
			Tween.OpacityTo(home, "to", 1, "time", 0.25f);
		},
		// Action No
		delegate {
			EasyTouch.SetEnabled(true);
			Tween.OpacityTo(home, "to", 1, "time", 0.25f);
		});
	}

	/// <summary>
	/// Replaces a GameObject's mesh with a quad of the given size, centered on its origin, whose
	/// UVs cover the whole texture. The vertices run top-left, top-right, bottom-right,
	/// bottom-left, and triangles (0,1,2) and (2,3,0) wind clockwise seen from negative z, Unity's
	/// front-face order. A size of 8.06 by 5.16 puts the corners at ±4.03, ±2.58. The object must
	/// already have a MeshFilter.
	/// </summary>
	public static Mesh NewMesh(GameObject g, float meshWidth, float meshHeight)
	{
		MeshFilter filter = g.GetComponent<MeshFilter>();
		Vector2 size = new Vector2(meshWidth, meshHeight);
		
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] {
				new Vector3(size.x / 2.0f * -1, size.y / 2.0f, 0), 		// Top Left
				new Vector3(size.x / 2.0f, size.y / 2.0f, 0), 			// Top Right
				new Vector3(size.x / 2.0f, size.y / 2.0f * -1, 0), 		// Bottom Right
				new Vector3(size.x / 2.0f * -1, size.y / 2.0f * -1, 0), // Bottom Left
		};

		mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
		
		Vector2[] UVs = new Vector2[4];
		UVs[0] = new Vector2(0, 1.0f);		// Top Left
		UVs[1] = new Vector2(1.0f, 1.0f);	// Top Right
		UVs[2] = new Vector2(1.0f, 0);		// Bottom Right
		UVs[3] = new Vector2(0, 0);			// Bottom Left
		
		mesh.uv = UVs;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		filter.mesh = mesh;

		return mesh;
	}

}
