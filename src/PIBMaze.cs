/*
 * Runs a tile-maze mini-game inside a pop-up: OnShow activates the scene, builds a grid from the
 * fixed cellsDatas table on first use and fades in, then after a delay initialises the two players
 * and starts spoken hints. Drag gestures on the Mouse object and device tilt both become a
 * MazeTypes.Direction that is passed to the mouse player's Move. When a mouse move ends on the
 * FINISH cell, an effect plays and Played is invoked. OnClose stops timers, fades everything out
 * and, once MazeBg's fade ends, FinishGame destroys the added components and resets state so the
 * next show rebuilds from scratch. Speech clips are loaded and unloaded through
 * AssetBundleManager2, and only one clip is held at a time in speechSound and one in sfxSound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PIBMaze : PopUpBase
{	
	#region VARIABLES	
	#region INSPECTOR voids
	public Material atlasMaterial;
	public Texture2D atlas;
	public GameObject MazeBg;
	public GameObject Hole;
	public GameObject Mouse;
    public GameObject Lion;
	public string princIntroSound;
	public string princOutroSound;
	public string[] helpSpeech;
	public string bgSound;
	private int preKustiCounter = 0;
	private int mechVzyatCounter = 0;
	private int zverUbitCounter = 0;
	private AudioClip speechSound;
	private AudioClip sfxSound;
	#endregion
	
	#region	PUBLIC voids
	/// <summary>
	/// Each entry gets a CinderellaMazeObject in MainInitialization, stored at the same index in
	/// swordsMO, and is activated, faded and shown together with the maze.
	/// </summary>
	public GameObject[] objectsOnPopUn;
	public GameObject showParticleEffect;
	public GameObject bloodParticleEffect;
	public GameObject greenParticleEffect;
	/// <summary>
	/// Overwritten in MainInitialization with Mouse's scale at that moment and written back to
	/// Mouse in FinishGame; volkInitialScale does the same for Lion.
	/// </summary>
	public Vector3 princInitialScale;
	public Vector3 kabanInitialScale;
	public Vector3 medvedInitialScale;
	public Vector3 volkInitialScale;
	/// <summary>
	/// mazeWidth * mazeHeight must not exceed the 48 entries of cellsDatas, because cells are read
	/// from it as row * mazeWidth + column.
	/// </summary>
	public float mazeCellSize = 1f;
	public int mazeWidth = 8; 
	public int mazeHeight = 6;
	#endregion
	
	#region PRIVATE voids
	
	
	/// <summary>
	/// Selects the helpSpeech entry PlayHalfPath plays next; it starts at 2 and EndGame sets it
	/// back to 2, so each session's first hint is helpSpeech[1].
	/// </summary>
	private int order = 2;
	
	private CinderellaPlayer mouse, lion;
	
	private CinderellaMazeObject mouseMO, lionMO;
	
	private CinderellaMazeObject[] swordsMO;
	
	/// <summary>
	/// Guards MainInitialization so the components are added once per session; FinishGame clears
	/// it.
	/// </summary>
	private bool isInitialized  = false;
	/// <summary>
	/// Input handlers ignore drags and tilts until InitPlayers sets this, about two seconds after
	/// the fade-in completes.
	/// </summary>
	private bool isPlayersInited  = false;
	
	/// <summary>
	/// These tallies are zeroed by both FinishGame and RestartGame.
	/// </summary>
	private int swordCollected = 0;
	private int kustiDestroyed = 0;
	private int kustiDestroyTapCount = 0;
	private bool isSwordInHands = false;

	private CinderellaMap map;
	
	/// <summary>
	/// Indexed [row, column], so its first dimension is mazeHeight.
	/// </summary>
	private CinderellaCell[,] cellsMap;
	
	
	/// <summary>
	/// Read row-major as i * mazeWidth + j, so with the default 8 x 6 grid, entry 47 (row 5, column
	/// 7) is the only FINISH cell and every other entry is SIMPLE; the blank lines inside the list
	/// are not row boundaries.
	/// </summary>
	private MazeTypes.CellData[] cellsDatas = new MazeTypes.CellData[] {
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE9, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE2, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE1, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE12, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE8, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE3, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, 	MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE8, 	MazeTypes.MazeObjectType.FINISH, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
	};
	#endregion
	/// <summary>
	/// InitPlayers and the speech methods call ResetAnimation, Hide or AnimateForATime on these
	/// directly, so they need to be assigned.
	/// </summary>
	[SerializeField] public CinderellaAnimation mouseMouthAnim;
	[SerializeField] public CinderellaAnimation mouseEyesAnim;
	[SerializeField] public CinderellaAnimation lionEyesAnim;
	
	private bool isHalfWayPlayed = false;
	
	#endregion
	#region START/UPDATE voids
	/// <summary>
	/// Subscribes to touch and tilt events only when Mouse is assigned, because both handlers read
	/// Mouse.
	/// </summary>
	private void OnEnable()
	{
		
		if(Mouse != null)
		{
			EasyTouch.On_Drag += On_Drag;
			EasyTouch.On_TouchStart += On_TouchStart;
			
			AccInput.OnSlope += On_Slope;
		}
	}
	
	/// <summary>
	/// Unsubscribes whether or not OnEnable subscribed; removing a handler that is not attached
	/// leaves a C# event unchanged.
	/// </summary>
	private void OnDisable()
	{
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_TouchStart -= On_TouchStart;
		
		AccInput.OnSlope -= On_Slope;
	}
		
	private void OnDestroy()
	{
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_TouchStart -= On_TouchStart;
		
		AccInput.OnSlope -= On_Slope;
	}
	#endregion 
	
	#region GESTURE METHODS
	/// <summary>
	/// A drag is handled only when the picked object has Mouse's name, the players are initialised
	/// and the mouse is not already moving, so each move has to finish before another is queued.
	/// </summary>
	private void On_Drag(Gesture gesture)
	{
		if(gesture.pickObject.name == Mouse.name && mouse != null && isPlayersInited)
		{
		
			MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
			if(!mouse.isMoving)
			{
				Vector3 point = gesture.GetTouchToWordlPoint(-0.1f, true);	
				
				// The touch point is converted into this object's local space before it is
				// compared with mouse.Position; the resulting direction and 4 are passed to Move.
				dir = CinderellaMaze.GetDragDirection(transform.InverseTransformPoint(point), mouse.Position, mazeCellSize);
				mouse.Move(dir, 4f);
			}
		}
	}
	
	private void On_TouchStart(Gesture gesture)
	{
		
	}
	
    /// <summary>
    /// Tilt follows the same path as dragging but passes the raw tilt vector against the origin,
    /// with 2.5 as Move's second argument.
    /// </summary>
    private void On_Slope(Vector3 direction)
    {
		
		if(mouse != null && isPlayersInited)
		{
			MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
			if(!mouse.isMoving)
			{
				// With a threshold of 0.25, a tilt component must exceed 0.125; for example (0.3,
				// -0.1) gives dx 0.3 against dy 0.1, which returns RIGHT.
				dir = GetDragDirection(direction, Vector3.zero, .25f);
				mouse.Move(dir, 2.5f);
			}
		}
    }
    #endregion
	
	
	#region LOGIC METOHDS	 
	/// <summary>
	/// Both pop-up hooks hand off directly, so showing and closing always start and end a full game
	/// session.
	/// </summary>
	protected override void OnShow()
	{
		StartGame();
	}
	
	protected override void OnClose ()
	{
		EndGame();
	}
	
	IEnumerator Delay(float delay)
	{
		yield return new WaitForSeconds(delay);
	}
	
	/// <summary>
	/// The players and pickups are hidden almost instantly, then shown only after MazeBg's
	/// one-second fade completes; FadeTo skips its callback when MazeBg has no renderer with
	/// _TintColor, and in that case nothing appears.
	/// </summary>
	public void StartGame()
	{
		SetMazeAcive(true);
		
		if(!isInitialized)
		{
			MainInitialization();			
			isInitialized = true;
		}
		mouseMO.Hide(0.001f);
		lionMO.Hide(0.001f);
		HideMazeObjects(0.001f);
		
		StartCoroutine(FadeTo(Hole, 1f, 1f, null));
		StartCoroutine(FadeTo(MazeBg, 1f, 1f, () => 
		{
			Singleton<iOSBinding>.instance.Log("lion.Show()");
			mouseMO.Show(0.3f);
			lionMO.Show(0.3f);
			
			ShowMazeObjects();
			
			
			// Invoke calls the method by its name string, so renaming InitPlayers requires
			// changing this string too.
			Invoke("InitPlayers", 2f);
		}));
	}
	
	/// <summary>
	/// Stopping coroutines and pending invokes first keeps the hint loop, a queued InitPlayers or a
	/// queued Played from firing during teardown.
	/// </summary>
	public void EndGame()
	{
		StopAllCoroutines();
		CancelInvoke();
		
		
		StartCoroutine(FadeTo(Hole, 0f, 1f, null));
		// Teardown of components and state is deferred until MazeBg has faded out, through this
		// callback into FinishGame.
		StartCoroutine(FadeTo(MazeBg, 0f, 1f, () => 
		{
			FinishGame();
		}));
		
		Mouse.SetActive(false);
		Transform container = Mouse.transform;
		for(int i = 0; i < container.childCount; i++)
		{
			GameObject child =  container.GetChild(i).gameObject;
			StartCoroutine(FadeTo(child, 0f, 1f, null));
		}
		for(int i = 0; i < container.childCount; i++)
		{
			GameObject child =  container.GetChild(i).gameObject;
			StartCoroutine(FadeTo(child, 0f, 1f, null));
		}
		
		for(int i = 0; i < container.childCount; i++)
		{
			GameObject child =  container.GetChild(i).gameObject;
			StartCoroutine(FadeTo(child, 0f, 1f, null));
		}
		
		container = Lion.transform;
		for(int i = 0; i < container.childCount; i++)
		{
			GameObject child =  container.GetChild(i).gameObject;
			StartCoroutine(FadeTo(child, 0f, 1f, null));
		}
		
		foreach(GameObject go in objectsOnPopUn)
		{
			StartCoroutine(FadeTo(go, 0f, 1f, null));
		}
		
		order = 2;
		
	}
	
	/// <summary>
	/// Undoes MainInitialization and InitPlayers so the next StartGame builds a fresh map, fresh
	/// components and fresh counters; it expects swordsMO, mouseMO and lionMO to exist.
	/// </summary>
	private void FinishGame()
	{
		// Removes the CinderellaPlayer components added in MainInitialization; the GameObjects
		// themselves stay.
		Destroy(mouse);
		Destroy(lion);
		
		foreach(CinderellaMazeObject mo in swordsMO)
		{
			mo.SelfDestroy();
		}
		mouseMO.SelfDestroy();
		lionMO.SelfDestroy();
		
		// Clearing isInitialized makes the next StartGame call MainInitialization again.
		isInitialized = false;
		isPlayersInited = false;
		isHalfWayPlayed = false;
		
		swordCollected = 0;
		isSwordInHands = false;
		kustiDestroyed = 0;
		kustiDestroyTapCount = 0;
		mechVzyatCounter = 0;
		preKustiCounter	= 0;
		zverUbitCounter = 0;
		
		Mouse.transform.localScale	= princInitialScale;
		Lion.transform.localScale	= volkInitialScale;
		
		if(speechSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(speechSound);
			speechSound = null;
		}
		
		if(sfxSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(sfxSound);
			sfxSound = null;
		}
		
		// Removes the AudioSource that the speech methods add to Mouse on demand; they add a new
		// one when next needed.
		Destroy(Mouse.audio);
		
		isClosed = true;
		SetMazeAcive(false);	
		StopAllCoroutines();		
	}
	
	/// <summary>
	/// Toggles every scene object of the game as one set.
	/// </summary>
	private void SetMazeAcive(bool state)
	{
		MazeBg.SetActive(state);
		Hole.SetActive(state);
		
		Mouse.SetActive(state);
		Lion.SetActive(state);
		
		foreach(GameObject go in objectsOnPopUn)
		{
			go.SetActive(state);
		}
	}
	
	/// <summary>
	/// Builds the map and cell grid from cellsDatas, places both characters, records their scales
	/// and attaches player and maze-object components to Mouse, Lion and each object in
	/// objectsOnPopUn.
	/// </summary>
	private void MainInitialization()
	{
		map = new CinderellaMap(mazeWidth, mazeHeight, mazeCellSize);
		
		cellsMap = new CinderellaCell[mazeHeight, mazeWidth];
		
		// Mouse starts at map position (0, 1) and Lion at (5, 7), both with a depth of -0.2.
		Mouse.transform.localPosition = map.GetPosition(0, 1, -0.2f);
		Lion.transform.localPosition = map.GetPosition(5, 7, -0.2f);
		
		// Captured here so FinishGame can restore the scales after any changes made during play.
		princInitialScale	= Mouse.transform.localScale;
		volkInitialScale	= Lion.transform.localScale;

		
		swordsMO = new CinderellaMazeObject[objectsOnPopUn.Length];
		
		for(int i = 0; i < mazeHeight; i++)
		{
			for(int j = 0; j < mazeWidth; j++)
			{
				// Flat index example: row 2, column 3 with width 8 reads cellsDatas[19].
				CinderellaCell c = new CinderellaCell(cellsDatas [i * mazeWidth + j].CellType,
										cellsDatas [i * mazeWidth + j].MazeObjectType,
										new MazeTypes.Index(i, j),
										cellsDatas [i * mazeWidth + j].GateIndex,
										cellsDatas [i * mazeWidth + j].PreGateIndex);
				cellsMap[i, j] = c;
				// Only EMPTY cells are closed, so the FINISH cell is left as built.
				if(cellsDatas [i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.EMPTY)
				{
					cellsMap[i, j].Close();
				}
			}
		}
		
		if(Mouse != null)
		{
			mouse = Mouse.AddComponent<CinderellaPlayer>();			
			mouseMO = Mouse.AddComponent<CinderellaMazeObject>();
			mouseMO.particleEffect = showParticleEffect;
			// Only the mouse reports finished moves; PrincMoveFinished checks for the FINISH cell
			// there.
			mouse.MoveFinished += PrincMoveFinished;
		}
		
		if(Lion != null)
		{
			lion = Lion.AddComponent<CinderellaPlayer>();
			lionMO = Lion.AddComponent<CinderellaMazeObject>();
			lionMO.particleEffect = showParticleEffect;
			lionMO.bloodEffect = bloodParticleEffect;
		}
		
		for(int i = 0; i < objectsOnPopUn.Length; i++)
		{
			// swordsMO[i] belongs to objectsOnPopUn[i], so both arrays keep the same order.
			swordsMO[i] = objectsOnPopUn[i].AddComponent<CinderellaMazeObject>();
			swordsMO[i].particleEffect = showParticleEffect;
		}
	}
	
	/// <summary>
	/// Runs about two seconds after the fade-in; it needs both player components, then gives each
	/// one the shared map and cellsMap.
	/// </summary>
	private void InitPlayers()
	{
		if(mouse != null 
			&& lion != null)
		{
			mouse.Init(map, cellsMap);
			lion.Init(map, cellsMap);
			
			if (mouseEyesAnim != null) {
				mouse.eyesAnimation = mouseEyesAnim;
			}
			
			if ( mouseMouthAnim != null) {
				mouse.mouthAnimation = mouseMouthAnim;
			}
			
			if (lionEyesAnim != null) {
				lion.eyesAnimation = lionEyesAnim;
			}
			
			
			
			// These calls use the animation fields directly, whether or not the null checks above
			// assigned them.
			mouseEyesAnim.ResetAnimation();
			lionEyesAnim.ResetAnimation();
			mouseMouthAnim.Hide();
			StartCoroutine(mouseEyesAnim.AnimateForATime(-1));
			StartCoroutine(lionEyesAnim.AnimateForATime(-1));
			
				
			// Input is accepted from here on, and the intro speech and the hint timer start
			// immediately after.
			isPlayersInited = true;
			PlayIntroSound();
			StartCoroutine(Wait());
		}
	}
	
	/// <summary>
	/// Plays a hint every 11 seconds and reschedules itself until isPlayed is set; EndGame's
	/// StopAllCoroutines also ends it.
	/// </summary>
	private IEnumerator Wait ()
	{
		yield return new WaitForSeconds(11);
		
		PlayHalfPath();
		
		if(!isPlayed)
		{
			StartCoroutine(Wait());
		}
	}
	
	
	private void ShowMazeObjects()
	{
		for(int i = 0; i < swordsMO.Length; i++)
		{
			swordsMO[i].Show(0.3f);
		}
	}
	
	private void HideMazeObjects(float time)
	{
		for(int i = 0; i < swordsMO.Length; i++)
		{
			swordsMO[i].Hide(time);
		}
	}
	
	/// <summary>
	/// Fades _TintColor alpha from its current value to targetAlpha over time seconds, then runs
	/// onComplete; with no renderer or no _TintColor it exits at once and onComplete is never
	/// called.
	/// </summary>
	IEnumerator FadeTo(GameObject target, float targetAlpha, float time, System.Action onComplete = null)
    {
		if(target.renderer == null || !target.renderer.material.HasProperty("_TintColor"))
		{
			yield break;
		}
        Color tempColor = target.renderer.material.GetColor("_TintColor");
        float originAlpha = tempColor.a;
		
        float originalTime = time;
        while (time >= 0)
        {
            // The fraction falls from 1 toward 0, so alpha moves from originAlpha to targetAlpha;
            // for time 1 and origin 0, at 0.25 s remaining alpha is Lerp(1, 0, 0.25) = 0.75 when
            // fading in to 1.
            tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time/originalTime);
            target.renderer.material.SetColor("_TintColor", tempColor);
            time -= Time.deltaTime;
            yield return null;
        }
		
		if(onComplete != null)
			onComplete();
		yield break;
    }

	/// <summary>
	/// Called after each mouse move with the cell reached; only the FINISH cell triggers an
	/// outcome.
	/// </summary>
	private void PrincMoveFinished(MazeTypes.Index atIndex, MazeTypes.Index fromIndex)
	{
		if(cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.FINISH)
		{
			Singleton<iOSBinding>.instance.Log("FINISH!");
			
			// The effect is parented to the mouse, centred on it and enlarged fourfold so it shows
			// at the mouse's position.
			GameObject go = (GameObject)Instantiate(showParticleEffect, Vector3.zero, mouse.transform.rotation);
			
			go.transform.parent = mouse.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale *= 4f;
			
			mouseMO.SetRecursive(go.transform, 5000);
			mouseMO.Hide(0.3f);
			lionMO.Hide(0.3f);
			// The half-second delay lets the 0.3-second hides play out before Played runs.
			Invoke("Played", 0.5f);
			
		}
	}
	
	/// <summary>
	/// Any catch leads straight to RestartGame.
	/// </summary>
	private void BeastCatchedPrinc(CinderellaPlayer beast)
	{
		RestartGame();
	}
	
	/// <summary>
	/// Resets positions, cells, counters and pickups without destroying components, so play
	/// continues in the same session.
	/// </summary>
	private void RestartGame()
	{
		mouse.ResetAtPosition(map.GetPosition(0, 0, -0.2f));
		lion.ResetAtPosition(map.GetPosition(5, 7, -0.2f));
		for(int i = 0; i < mazeHeight; i++)
		{
			for(int j = 0; j < mazeWidth; j++)
			{
				// Cells whose table entry is EMPTY are closed again and unvisited, and every
				// cell's MazeObjectType is restored from the table, undoing changes made during
				// play.
				if(cellsDatas [i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.EMPTY)
				{
					cellsMap[i, j].Close();
					cellsMap[i, j].IsVisited = false;
				}
				
					cellsMap[i, j].MazeObjectType = cellsDatas [i * mazeWidth + j].MazeObjectType;
			}
		}
		
		mechVzyatCounter = 0;
		preKustiCounter	= 0;
		zverUbitCounter = 0;
		
		ShowMazeObjects();
		swordCollected = 0;
		isSwordInHands = false;
		kustiDestroyed = 0;
		kustiDestroyTapCount = 0;
		isHalfWayPlayed = false;
		
		lionMO.Show(0.3f);
	}
	
	/// <summary>
	/// Picks the dominant axis between two points, and returns UNKNOWN unless one offset exceeds
	/// half a cell; for cellSize 1, touch (1.2, 0.3) and player (0, 0), dx 1.2 beats dy 0.3, which
	/// gives RIGHT.
	/// </summary>
	public static MazeTypes.Direction GetDragDirection(Vector3 touchPoint, Vector3 playerPosition, float cellSize)
	{
		MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
		
		float dx = 0;
		float dy = 0;
		dx = Mathf.Abs(touchPoint.x - playerPosition.x);
		dy = Mathf.Abs(touchPoint.y - playerPosition.y);
		
		if(dx > cellSize / 2 || dy > cellSize / 2)
		{
			// When dx equals dy the vertical branch wins.
			if(dx > dy)
			{
				if(playerPosition.x > touchPoint.x)
				{
					dir = MazeTypes.Direction.LEFT;
				}else
				{
					dir = MazeTypes.Direction.RIGHT;
				}
			}else
			{
				if(playerPosition.y > touchPoint.y)
				{
					dir = MazeTypes.Direction.DOWN;
				}else
				{
					dir = MazeTypes.Direction.UP;
				}
			}
		}else
		{
			dir = MazeTypes.Direction.UNKNOWN;
		}
		
		return dir;
	}
	
	/// <summary>
	/// Plays a one-shot clip on this object, unloading the previous sfxSound first so only one is
	/// held.
	/// </summary>
	private void PlaySound(string soundName)
	{
		if(this.gameObject.GetComponent<AudioSource>() == null)
		{
			this.gameObject.AddComponent<AudioSource>();
		}
		
		this.gameObject.audio.Stop();
		
		if(sfxSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(this.sfxSound);
		}
		
		this.sfxSound = Singleton<AssetBundleManager2>.instance.LoadResouce(soundName) as AudioClip;
			
		
		this.gameObject.audio.clip = sfxSound;
		this.gameObject.audio.Play();
	}
	
	
	/// <summary>
	/// Plays the next hint clip on Mouse and drives the mouth animation for its length; order
	/// cycles 2, 3, 1, so the clips go helpSpeech[1], [2], [0] and repeat, which requires at least
	/// three entries.
	/// </summary>
	private void PlayHalfPath()
	{
		if(Mouse.GetComponent<AudioSource>() == null)
		{
			Mouse.AddComponent<AudioSource>();
		}
		
		Mouse.audio.Stop();
		
		if(speechSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(this.speechSound);
		}
		
		switch(order)
		{
			case 1:
					// Hint clips are loaded from currentLanguage + "/" + currentBook + "_sounds/"
					// + clip name.
					speechSound = Singleton<AssetBundleManager2>.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage +
																					  "/" + 
																					  Singleton<BooksManager>.instance.currentBook +
																					  "_sounds/" + 
																					  helpSpeech[0]) as AudioClip;
				order = 2;
			break;
			
			case 2: 
					speechSound = Singleton<AssetBundleManager2>.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage +
																					  "/" + 
																					  Singleton<BooksManager>.instance.currentBook +
																					  "_sounds/" + 
																					  helpSpeech[1]) as AudioClip;
					order = 3;
			break;
			
			case 3: 
					speechSound = Singleton<AssetBundleManager2>.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage +
																					  "/" + 
																					  Singleton<BooksManager>.instance.currentBook +
																					  "_sounds/" + 
																					  helpSpeech[2]) as AudioClip;
				order = 1;
			break;
		}
		
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		mouseMouthAnim.ResetAnimation();
		// The mouth animation runs for the clip's length, so the clip must have loaded.
		StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
	}	
	
	/// <summary>
	/// Same load-and-play steps as PlayHalfPath, but for princIntroSound.
	/// </summary>
	private void PlayIntroSound()
	{
		if(Mouse.GetComponent<AudioSource>() == null)
		{
			Mouse.AddComponent<AudioSource>();
		}
		
		Mouse.audio.Stop();
		
		if(speechSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(this.speechSound);
		}
		
		speechSound = Singleton<AssetBundleManager2>.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage +
																		  "/" + 
																		  Singleton<BooksManager>.instance.currentBook +
																		  "_sounds/" + 
																		  princIntroSound) as AudioClip;
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		mouseMouthAnim.ResetAnimation();
		StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
	}
	
	private void PlayOutroSound()
	{
		if(Mouse.GetComponent<AudioSource>() == null)
		{
			Mouse.AddComponent<AudioSource>();
		}
		
		Mouse.audio.Stop();
		
		if(speechSound != null)
		{
			Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(this.speechSound);
		}
		
		// Unlike the intro and hints, the outro name is passed to LoadResouce without the language
		// and book prefix.
		speechSound = Singleton<AssetBundleManager2>.instance.LoadResouce(princOutroSound) as AudioClip;
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		mouseMouthAnim.ResetAnimation();
		// The mouse is paused for the clip's length, and Played is then invoked by name after the
		// same length.
		mouse.PauseMove(speechSound.length);
		
		StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
		Invoke("Played", speechSound.length);
	}
	
	#endregion
}
