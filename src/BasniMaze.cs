/*
 * Runs a pop-up maze mini-game on a grid of cells (8 by 6 by default). The player character is
 * steered by dragging it or tilting the device, two hunters chase it, and reaching the finish cell
 * plays an effect and calls Played. OnShow calls StartGame, which activates the scene pieces and,
 * on first use, builds the map and attaches CinderellaPlayer and CinderellaMazeObject components.
 * It then fades the background in and, two seconds after that fade completes, calls InitPlayers to
 * start the chase and the intro speech; input handlers stay idle until InitPlayers sets
 * isPlayersInited. A catch by either hunter calls RestartGame, and OnClose calls EndGame, whose
 * fade-out ends in FinishGame, which removes the added components and resets all state so the next
 * StartGame initializes again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BasniMaze : PopUpBase
{
	public Material atlasMaterial;
	public Texture2D atlas;
	
	public GameObject MazeBg;
	public GameObject Hole;
	public GameObject Mouse;
	public GameObject Kaban;
	public GameObject Medved;
	public GameObject Lion;
	
	/// <summary>
	/// Resource names passed to AssetBundleManager2.LoadResouce; the three princ clips are played
	/// on the Mouse object's AudioSource.
	/// </summary>
	public string princIntroSound;
	public string princOutroSound;
	public string princOnHalfWay;
	public string bgSound;
	
	/// <summary>
	/// Per-round counters; FinishGame and RestartGame both set them, together with swordCollected,
	/// kustiDestroyed, kustiDestroyTapCount, isSwordInHands and isHalfWayPlayed, back to their
	/// initial values.
	/// </summary>
	int preKustiCounter = 0;
	int mechVzyatCounter = 0;
	int zverUbitCounter = 0;
	
	/// <summary>
	/// Currently loaded clips. Each is unloaded through AssetBundleManager2 before it is replaced
	/// and again in FinishGame, so this class holds at most one speech clip and one effect clip.
	/// </summary>
	AudioClip speechSound;
	AudioClip sfxSound;
	
	/// <summary>
	/// MainInitialization gives each of these objects a CinderellaMazeObject stored at the same
	/// index in swordsMO, and EndGame fades them all out.
	/// </summary>
	public GameObject[] objectsOnPopUn;
	public GameObject showParticleEffect;
	public GameObject bloodParticleEffect;
	public GameObject greenParticleEffect;

	
	/// <summary>
	/// MainInitialization overwrites these with the objects' current scales and FinishGame writes
	/// them back, so values set in the inspector do not survive the first start; volkInitialScale
	/// belongs to Lion.
	/// </summary>
	public Vector3 princInitialScale;
	public Vector3 kabanInitialScale;
	public Vector3 medvedInitialScale;
	public Vector3 volkInitialScale;
	
	
	/// <summary>
	/// Components added at runtime by MainInitialization and destroyed in FinishGame; they are null
	/// until the first StartGame.
	/// </summary>
	CinderellaPlayer mouse;
	CinderellaPlayer kaban;
	CinderellaPlayer medved;
	CinderellaPlayer lion;
	
	CinderellaMazeObject mouseMO;
	CinderellaMazeObject kabanMO;
	CinderellaMazeObject medvedMO;
	CinderellaMazeObject lionMO;
	
	CinderellaMazeObject[] swordsMO;
	
	/// <summary>
	/// isInitialized gates MainInitialization; isPlayersInited keeps drag and tilt input inactive
	/// until InitPlayers has run.
	/// </summary>
	bool isInitialized = false;
	bool isPlayersInited = false;
	int swordCollected = 0;
	int kustiDestroyed = 0;
	int kustiDestroyTapCount = 0;
	bool isSwordInHands = false;

	/// <summary>
	/// Rebuilt on every MainInitialization; cellsMap is indexed [row, column], with rows running
	/// from 0 to mazeHeight-1.
	/// </summary>
	CinderellaMap map;
	CinderellaCell[,] cellsMap;
	
	/// <summary>
	/// mazeWidth * mazeHeight must not exceed the 48 entries in cellsDatas, because cells are read
	/// at i * mazeWidth + j.
	/// </summary>
	public float mazeCellSize = 1;
	public int mazeWidth = 8;
	public int mazeHeight = 6;
	
	/// <summary>
	/// Row-major cell table: entry i * mazeWidth + j describes row i, column j. With width 8, the
	/// KEY entry at position 39 is row 4, column 7, and the FINISH entry at position 47 is row 5,
	/// column 7, the cell Lion is placed on. Every gate index here is (0,0).
	/// </summary>
	MazeTypes.CellData[] cellsDatas =
	{
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		//2 row
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE1, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		//4 row
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE3, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
		
		new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.FINISH, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)),
	};
	
	private void OnEnable()
	{
		// Handlers are hooked only when Mouse is assigned; the removals in OnDisable and OnDestroy
		// are harmless when they were never added.
		if (Mouse != null)
		{
			EasyTouch.On_Drag += On_Drag;
			EasyTouch.On_TouchStart += On_TouchStart;
			AccInput.OnSlope += On_Slope;
		}
	}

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

	/// <summary>
	/// A drag acts only on the Mouse object itself and only after InitPlayers; while a step is in
	/// progress the drag is ignored rather than queued.
	/// </summary>
	private void On_Drag(Gesture gesture)
	{
		if (gesture.pickObject == Mouse && mouse != null && isPlayersInited)
		{
			MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
			if (!mouse.isMoving)
			{
				// The touch is projected at depth -0.1 and converted into this transform's local
				// space before it is compared with mouse.Position. CinderellaMaze.GetDragDirection
				// belongs to another class; it is not the helper defined below.
				Vector3 pos = gesture.GetTouchToWordlPoint(-0.1f, true);
				dir = CinderellaMaze.GetDragDirection(transform.InverseTransformPoint(pos), mouse.Position, mazeCellSize);
				mouse.Move(dir, 4f);
			}
		}
	}

	private void On_TouchStart(Gesture gesture)
	{
	}
	
	/// <summary>
	/// Tilt input treats the slope vector as an offset from the origin with cellSize 0.25, so an
	/// axis must exceed 0.125 to count. For example, (0.2, -0.05) gives RIGHT and (0.05, 0.1) gives
	/// UNKNOWN.
	/// </summary>
	private void On_Slope(Vector3 direction)
	{
		if (mouse != null && isPlayersInited)
		{
			MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
			if (!mouse.isMoving)
			{
				dir = GetDragDirection(direction, Vector3.zero, .25f);
				// Tilt moves pass 2.5 as the second argument, where drags pass 4.
				mouse.Move(dir, 2.5f);
			}
		}
	}
	
	/// <summary>
	/// Called through PopUpBase when the pop-up opens; OnClose leads to EndGame in the same way.
	/// </summary>
	protected override void OnShow()
	{
		StartGame();
	}
	
	protected override void OnClose()
	{
		EndGame();
	}
	
	public void StartGame()
	{
		SetMazeAcive(true);
		// MainInitialization runs once per open-close cycle, because FinishGame clears
		// isInitialized.
		if (!isInitialized)
		{
			MainInitialization();
			isInitialized = true;
		}
		// Everything is hidden almost at once and revealed only after the background fade
		// completes.
		mouseMO.Hide(0.001f);
		kabanMO.Hide(0.001f);
		medvedMO.Hide(0.001f);
		lionMO.Hide(0.001f);
		
		HideMazeObjects(0.001f);
		StartCoroutine(FadeTo(Hole, 1, 1));
		// The reveal and the delayed InitPlayers run only from this callback, and FadeTo skips the
		// callback when MazeBg lacks a renderer with _TintColor. In that case the characters are
		// never shown and input never becomes active.
		StartCoroutine(FadeTo(MazeBg, 1, 1,
		delegate
		{
			Singleton<iOSBinding>.instance.Log("lion.Show()");
			mouseMO.Show(0.3f);
			kabanMO.Show(0.3f);
			medvedMO.Show(0.3f);
			lionMO.Show(0.3f);
			
			ShowMazeObjects();
			// Invoke calls by name, so renaming InitPlayers breaks the start without any error;
			// CancelInvoke in EndGame stops it if the pop-up closes within these two seconds.
			Invoke("InitPlayers", 2);
		}));
	}
	
	public void EndGame()
	{
		// Stops any pending fades, the eye-animation coroutines started by InitPlayers, and any
		// scheduled InitPlayers or Played before the fade-out begins.
		StopAllCoroutines();
		CancelInvoke();
		StartCoroutine(FadeTo(Hole, 0, 1));
		// FinishGame, and with it all cleanup, runs only when this MazeBg fade completes, about
		// one second later.
		StartCoroutine(FadeTo(MazeBg, 0, 1,
		delegate
		{
			FinishGame();
		}));
		// Fades every direct child of each character; the character objects themselves keep their
		// alpha.
		Transform tr = Mouse.transform;
		for (int i = 0; i < tr.childCount; ++i)
		{
			GameObject o = tr.GetChild(i).gameObject;
			StartCoroutine(FadeTo(o, 0, 1));
		}
		tr = Medved.transform;
		for (int i = 0; i < tr.childCount; ++i)
		{
			GameObject o = tr.GetChild(i).gameObject;
			StartCoroutine(FadeTo(o, 0, 1));
		}
		tr = Kaban.transform;
		for (int i = 0; i < tr.childCount; ++i)
		{
			GameObject o = tr.GetChild(i).gameObject;
			StartCoroutine(FadeTo(o, 0, 1));
		}
		tr = Lion.transform;
		for (int i = 0; i < tr.childCount; ++i)
		{
			GameObject o = tr.GetChild(i).gameObject;
			StartCoroutine(FadeTo(o, 0, 1));
		}
		foreach (GameObject o in objectsOnPopUn)
		{
			StartCoroutine(FadeTo(o, 0, 1));
		}
	}
	
	/// <summary>
	/// Destroy removes only the added CinderellaPlayer components, not the character objects; each
	/// CinderellaMazeObject handles its own removal through SelfDestroy. Clearing isInitialized
	/// makes the next StartGame rebuild the map and attach fresh components.
	/// </summary>
	private void FinishGame()
	{
		Destroy(mouse);
		Destroy(medved);
		Destroy(kaban);
		Destroy(lion);
		
		foreach (CinderellaMazeObject swo in swordsMO)
		{
			swo.SelfDestroy();
		}
		mouseMO.SelfDestroy();
		medvedMO.SelfDestroy();
		kabanMO.SelfDestroy();
		lionMO.SelfDestroy();
		
		isInitialized = false;
		isPlayersInited = false;
		isHalfWayPlayed = false;
		swordCollected = 0;
		isSwordInHands = false;
		kustiDestroyed = 0;
		kustiDestroyTapCount = 0;
		mechVzyatCounter = 0;
		preKustiCounter = 0;
		zverUbitCounter = 0;
		
		// Restores the scales captured in MainInitialization.
		Mouse.transform.localScale = princInitialScale;
		Kaban.transform.localScale = kabanInitialScale;
		Medved.transform.localScale = medvedInitialScale;
		Lion.transform.localScale = volkInitialScale;
		if (speechSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
			speechSound = null;
		}
		if (sfxSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);
			sfxSound = null;
		}
		// Removes the AudioSource that speech playback added to Mouse; the play methods add a new
		// one when they next need it.
		Destroy(Mouse.audio);
		
		isClosed = true;
		
		SetMazeAcive(false);
		// Cancels any fades still running, such as child fades started in the same frame as the
		// MazeBg fade.
		StopAllCoroutines();
	}

	/// <summary>
	/// Each of these objects must be assigned, because they are dereferenced without checks.
	/// </summary>
	private void SetMazeAcive(bool state)
	{
		MazeBg.SetActive(state);
		Hole.SetActive(state);
		Mouse.SetActive(state);
		Kaban.SetActive(state);
		Medved.SetActive(state);
		Lion.SetActive(state);
		foreach (GameObject o in objectsOnPopUn)
		{
			o.SetActive(state);
		}
	}

	/// <summary>
	/// Characters are placed on their start cells before their scales are recorded. These cell
	/// pairs match the Index values given to CinderellaPlayer.Init and the positions used again in
	/// RestartGame.
	/// </summary>
	private void MainInitialization()
	{
		map = new CinderellaMap(mazeWidth, mazeHeight, mazeCellSize);
		cellsMap = new CinderellaCell[mazeHeight, mazeWidth];
		
		Mouse.transform.localPosition 		= map.GetPosition(0, 0, -0.2f);
		Kaban.transform.localPosition		= map.GetPosition(3, 0, -0.2f);
		Medved.transform.localPosition		= map.GetPosition(1, 4, -0.2f);
		Lion.transform.localPosition		= map.GetPosition(5, 7, -0.2f);
		
		princInitialScale = Mouse.transform.localScale;
		kabanInitialScale = Kaban.transform.localScale;
		medvedInitialScale = Medved.transform.localScale;
		volkInitialScale = Lion.transform.localScale;
		
		swordsMO = new CinderellaMazeObject[objectsOnPopUn.Length];
		
		// Cells are built row by row from cellsDatas; only EMPTY cells are closed here, so KEY
		// and FINISH cells keep whatever state CinderellaCell gives them on construction.
		for (int i = 0; i < mazeHeight; ++i)
		{
			for (int j = 0; j < mazeWidth; ++j)
			{
				// Each cell gets its grid Index (i, j) from the loop; the data entry supplies only
				// the cell type, the object type and the gate indexes.
				CinderellaCell cell =
					new CinderellaCell(cellsDatas[i * mazeWidth + j].CellType, cellsDatas[i * mazeWidth + j].MazeObjectType,
										new MazeTypes.Index(i, j), 
										cellsDatas[i * mazeWidth + j].GateIndex, 
										cellsDatas[i * mazeWidth + j].PreGateIndex);
				
				cellsMap[i, j] = cell;
				
				if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.EMPTY)
				{
					cellsMap[i, j].Close();
				}
			}
		}

		// StartGame uses mouseMO, kabanMO, medvedMO and lionMO without checks, so all four
		// character objects must be assigned despite these null checks.
		if (Mouse != null)
		{
			mouse = Mouse.AddComponent<CinderellaPlayer>();
			mouseMO = Mouse.AddComponent<CinderellaMazeObject>();
			mouseMO.particleEffect = showParticleEffect;
			// Only the player reports finished moves, and that is how the FINISH cell is detected.
			mouse.MoveFinished += PrincMoveFinished;
		}

		if (Kaban != null)
		{
			kaban = Kaban.AddComponent<CinderellaPlayer>();
			kabanMO = Kaban.AddComponent<CinderellaMazeObject>();
			kabanMO.particleEffect = showParticleEffect;
			kabanMO.bloodEffect = bloodParticleEffect;
			// Both hunters' Catched events restart the round; Lion gets no handler and never
			// starts catching.
			kaban.Catched += BeastCatchedPrinc;
		}

		if (Medved != null)
		{
			medved = Medved.AddComponent<CinderellaPlayer>();
			medvedMO = Medved.AddComponent<CinderellaMazeObject>();
			medvedMO.particleEffect = showParticleEffect;
			medvedMO.bloodEffect = bloodParticleEffect;
			medved.Catched += BeastCatchedPrinc;
		}
		
		if (Lion != null)
		{
			lion = Lion.AddComponent<CinderellaPlayer>();
			lionMO = Lion.AddComponent<CinderellaMazeObject>();
			lionMO.particleEffect = showParticleEffect;
			lionMO.bloodEffect = bloodParticleEffect;
		}

		// swordsMO[i] pairs with objectsOnPopUn[i]; ShowMazeObjects and HideMazeObjects rely on
		// MainInitialization having filled this array.
		for (int i = 0; i < objectsOnPopUn.Length; ++i)
		{
			swordsMO[i] = objectsOnPopUn[i].AddComponent<CinderellaMazeObject>();
			swordsMO[i].particleEffect = showParticleEffect;
		}
	}
	
	/// <summary>
	/// Optional animations: hunter1 goes to kaban and hunter2 to medved, and each one is skipped
	/// when unassigned.
	/// </summary>
	[SerializeField]
	public CinderellaAnimation mouseMouthAnim = null;
	
	[SerializeField]
	public CinderellaAnimation mouseEyesAnim = null;
	[SerializeField]
	public CinderellaAnimation hunter1EyesAnim = null;
	[SerializeField]
	public CinderellaAnimation hunter2EyesAnim = null;
	[SerializeField]
	public CinderellaAnimation lionEyesAnim = null;
	
	bool isHalfWayPlayed = false;
	
	/// <summary>
	/// Runs through Invoke two seconds after the reveal. If any of the four players is missing,
	/// nothing happens and input stays disabled. kaban and medved get start indexes matching where
	/// MainInitialization placed them, plus a second index and 1.2 that are passed on to
	/// CinderellaPlayer; mouse and lion get no explicit index.
	/// </summary>
	private void InitPlayers()
	{
		if (mouse != null && kaban != null && medved != null && lion != null)
		{
			mouse.Init(map, cellsMap);
			kaban.Init(map, cellsMap, new MazeTypes.Index(3, 0), new MazeTypes.Index(1, 2), 1.2f);
			medved.Init(map, cellsMap, new MazeTypes.Index(1, 4), new MazeTypes.Index(2, 7), 1.2f);
			lion.Init(map, cellsMap);
			
			kaban.StartCatching(mouse);
			medved.StartCatching(mouse);
		
			if (mouseEyesAnim != null) mouse.eyesAnimation = mouseEyesAnim;
			if (mouseMouthAnim != null) mouse.mouthAnimation = mouseMouthAnim;
			
			if (lionEyesAnim != null) lion.eyesAnimation = lionEyesAnim;
			
			if (hunter1EyesAnim != null) kaban.eyesAnimation = hunter1EyesAnim;
			if (hunter2EyesAnim != null) medved.eyesAnimation = hunter2EyesAnim;


			if (mouseEyesAnim != null) mouseEyesAnim.ResetAnimation();
			if (lionEyesAnim != null) lionEyesAnim.ResetAnimation();
			if (hunter1EyesAnim != null) hunter1EyesAnim.ResetAnimation();
			if (hunter2EyesAnim != null) hunter2EyesAnim.ResetAnimation();
			
			// The mouth stays hidden until a speech clip animates it.
			if (mouseMouthAnim != null) mouseMouthAnim.Hide();
			
			// These eye animations run as coroutines on this component, so the StopAllCoroutines
			// call in EndGame ends them.
			if (mouseEyesAnim != null) StartCoroutine(mouseEyesAnim.AnimateForATime(-1));
			if (lionEyesAnim != null) StartCoroutine(lionEyesAnim.AnimateForATime(-1));
			if (hunter1EyesAnim != null) StartCoroutine(hunter1EyesAnim.AnimateForATime(-1));
			if (hunter2EyesAnim != null) StartCoroutine(hunter2EyesAnim.AnimateForATime(-1));
			
			// Set before the intro so input already works while the intro plays.
			isPlayersInited = true;
			
			PlayIntroSound();
		}
	}
	
	private void ShowMazeObjects()
	{
		for (int i = 0; i < swordsMO.Length; ++i)
		{
			swordsMO[i].Show(0.3f);
		}
	}

	private void HideMazeObjects(float time)
	{
		for (int i = 0; i < swordsMO.Length; ++i)
		{
			swordsMO[i].Hide(time);
		}
	}
	
	/// <summary>
	/// Fades the alpha of the material's _TintColor from its current value to targetAlpha over time
	/// seconds, one step per frame. time counts down, so Lerp(target, origin, time/originalTime)
	/// starts at the origin; fading 0 to 1 over 1 s with 0.25 s left gives 0.75. Without a renderer
	/// or _TintColor it ends at once and onComplete is not called.
	/// </summary>
	IEnumerator FadeTo(GameObject target, float targetAlpha, float time, Action onComplete = null)
	{
		if (target.renderer == null || !target.renderer.material.HasProperty("_TintColor")) 
		{
			yield break;
		}

		Color tempColor = target.renderer.material.GetColor("_TintColor");
		float originAlpha = tempColor.a;
		
		float originalTime = time;
		
		while (time >= 0)
		{
			tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime) ;
			target.renderer.material.SetColor("_TintColor", tempColor);
			time -= Time.deltaTime;
			yield return null;
		}
		if (onComplete != null) onComplete();
	}

	/// <summary>
	/// Only a stop on a FINISH cell matters; with the table above that cell is row 5, column 7,
	/// where Lion stands. The effect is parented to the mouse and scaled four times, every
	/// character is hidden, and Played is invoked by name half a second later.
	/// </summary>
	private void PrincMoveFinished(MazeTypes.Index atIndex, MazeTypes.Index fromIndex)
	{
		if (cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.FINISH)
		{
			Singleton<iOSBinding>.instance.Log("FINISH!");
			GameObject go = (GameObject)Instantiate(showParticleEffect, Vector3.zero, mouse.transform.rotation);
			go.transform.parent = mouse.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale *= 4;
			mouseMO.SetRecursive(go.transform, 5000);
			mouseMO.Hide(0.3f);
			lionMO.Hide(0.3f);
			kabanMO.Hide(0.3f);
			medvedMO.Hide(0.3f);
			Invoke("Played", .5f);
		}
	}

	/// <summary>
	/// A hunter's catch resets the round without closing the pop-up.
	/// </summary>
	private void BeastCatchedPrinc(CinderellaPlayer beast)
	{
		RestartGame();
	}
	
	/// <summary>
	/// Used when a hunter catches the player. It puts every character back on its start cell and
	/// restores each cell's object type from cellsDatas; EMPTY cells are also closed again and
	/// marked as not visited.
	/// </summary>
	private void RestartGame()
	{
		mouse.ResetAtPosition(map.GetPosition(0, 0, -0.2f));
		kaban.ResetAtPosition(map.GetPosition(3, 0, -0.2f));
		medved.ResetAtPosition(map.GetPosition(1, 4, -0.2f));
		lion.ResetAtPosition(map.GetPosition(5, 7, -0.2f));

		for (int i = 0; i < mazeHeight; ++i)
		{
			for (int j = 0; j < mazeWidth; ++j)
			{
				if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.EMPTY)
				{
					cellsMap[i, j].Close();
					cellsMap[i, j].IsVisited = false;
				}
				// Every cell's object type is restored, not only on EMPTY cells, so any cell
				// changed during play returns to its table value.
				cellsMap[i, j].MazeObjectType = cellsDatas[i * mazeWidth + j].MazeObjectType;
			}
		}
		
		mechVzyatCounter = 0;
		preKustiCounter = 0;
		zverUbitCounter = 0;
		// The swords reappear with the same 0.3 s show used at start.
		ShowMazeObjects();

		swordCollected = 0;
		isSwordInHands = false;
		kustiDestroyed = 0;
		kustiDestroyTapCount = 0;
		isHalfWayPlayed = false;

		kabanMO.Show(0.3f);
		medvedMO.Show(0.3f);
		lionMO.Show(0.3f);
		// Unlike InitPlayers, a restart calls StartPatrol before StartCatching on both hunters.
		kaban.StartPatrol();
		medved.StartPatrol();
		kaban.StartCatching(mouse);
		medved.StartCatching(mouse);
	}
	
	/// <summary>
	/// Chooses the larger axis of the offset between player and point, but only once either axis
	/// exceeds half a cell. With cellSize 1, point (1.2, 0.3) and player (0, 0): deltaX 1.2 exceeds
	/// 0.5 and 0.3, and player x is not greater, so the result is RIGHT. Equal deltas fall to the
	/// vertical branch, and both within half a cell give UNKNOWN. Only x and y are compared.
	/// </summary>
	public static MazeTypes.Direction GetDragDirection(Vector3 touchPoint, Vector3 playerPosition, float cellSize)
	{
		MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;

		float deltaX = 0;
		float deltaY = 0;

	
		deltaX = Mathf.Abs(touchPoint.x - playerPosition.x);
		deltaY = Mathf.Abs(touchPoint.y - playerPosition.y);
		if (deltaX > (cellSize / 2) || deltaY > (cellSize / 2))
		{
			if (deltaX > deltaY)
			{
				if (playerPosition.x > touchPoint.x)
				{
					dir = MazeTypes.Direction.LEFT;
				}
				else
				{
					dir = MazeTypes.Direction.RIGHT;
				}
			}
			else
			{
				if (playerPosition.y > touchPoint.y)
				{
					dir = MazeTypes.Direction.DOWN;
				}
				else
				{
					dir = MazeTypes.Direction.UP;
				}
			}
		}
		else
		{
			dir = MazeTypes.Direction.UNKNOWN;
		}

		return dir;
	}
	
	/// <summary>
	/// Plays an effect clip on this object's own AudioSource, separate from the speech source on
	/// Mouse, so effects and speech can overlap. The previous effect clip is unloaded first; the
	/// new one is loaded by name and cast with as, so a resource that is not a clip leaves the
	/// source with a null clip.
	/// </summary>
	private void PlaySound(string soundName)
	{
		if (base.gameObject.GetComponent<AudioSource>() == null) base.gameObject.AddComponent<AudioSource>();
		
		base.gameObject.audio.Stop();
		
		if (sfxSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);
		}
		
		sfxSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;
		
		base.gameObject.audio.clip = sfxSound;
		base.gameObject.audio.Play();
	}
	
	/// <summary>
	/// Follows the same steps as PlayIntroSound with the half-way clip; the clip's length is read,
	/// so princOnHalfWay must name an AudioClip.
	/// </summary>
	private void PlayHalfPath()
	{
		if (Mouse.GetComponent<AudioSource>() == null) Mouse.AddComponent<AudioSource>();
		
		Mouse.audio.Stop();
		
		if (speechSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
		}
		
		speechSound = AssetBundleManager2.instance.LoadResouce(princOnHalfWay) as AudioClip;
		
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		if (mouseMouthAnim != null)
		{
			mouseMouthAnim.ResetAnimation();
			StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
		}
	}
	
	/// <summary>
	/// Stops any current speech, swaps the loaded speech clip for princIntroSound and animates the
	/// mouth for exactly the clip's length. speechSound.length is read without a check, so the
	/// resource must load as an AudioClip.
	/// </summary>
	private void PlayIntroSound()
	{
		if (Mouse.GetComponent<AudioSource>() == null) Mouse.AddComponent<AudioSource>();
		
		Mouse.audio.Stop();
		
		if (speechSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
		}
		
		speechSound = AssetBundleManager2.instance.LoadResouce(princIntroSound) as AudioClip;
		
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		if (mouseMouthAnim != null)
		{
			mouseMouthAnim.ResetAnimation();
			StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
		}
	}
	
	/// <summary>
	/// Besides playing the outro clip, it pauses the player's movement and schedules Played for the
	/// clip's length, so Played runs when the speech ends.
	/// </summary>
	private void PlayOutroSound()
	{
		if (Mouse.GetComponent<AudioSource>() == null) Mouse.AddComponent<AudioSource>();
		
		Mouse.audio.Stop();
		
		if (speechSound != null) 
		{
			AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
		}
		
		speechSound = AssetBundleManager2.instance.LoadResouce(princOutroSound) as AudioClip;
		
		Mouse.audio.clip = speechSound;
		Mouse.audio.Play();
		
		if (mouseMouthAnim != null) mouseMouthAnim.ResetAnimation();
		mouse.PauseMove(speechSound.length);
		if (mouseMouthAnim != null) StartCoroutine(mouseMouthAnim.AnimateForATime(speechSound.length));
		
		Invoke("Played", speechSound.length);
	}
}
