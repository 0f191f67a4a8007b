/*
 * Runs a maze mini-game inside a pop-up: a heroine, moved by drag or device tilt, walks a grid
 * built from a fixed 48-cell table, collects keys that open gates, avoids a patrolling guard and
 * reaches a finish cell. OnShow calls StartGame, which activates the children, builds the map,
 * cells and added components once, fades the scene in and schedules InitPlayers two seconds later;
 * the input handlers move her only after that. Each finished step comes back through
 * CinderellaMoveFinished, which opens gates and plays voice lines, and a catch resets the board
 * through RestartGame. OnClose or the close button calls EndGame, which fades out, and FinishGame
 * then removes the added components and clears the flags so the next show rebuilds everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CinderellaMaze : PopUpBase 
{
	public UnityEngine.Material atlasMaterial = null;
	public string atlasTextureName = string.Empty;
	public GameObject Cinderella = null;
	public GameObject Guard = null;
	
	/// <summary>
	/// Used both to build the map and as the drag threshold in GetDragDirection, where a drag must
	/// move more than half of it.
	/// </summary>
	public float mazeCellSize = 1f;
	/// <summary>
	/// Columns of the grid; together with mazeHeight it must match the 48 entries of cellsDatas,
	/// which is read as cellsDatas[row * mazeWidth + column].
	/// </summary>
	public int mazeWidth = 8;
	public int mazeHeight = 6;
	
	// Must have the same length
	public GameObject mazeBG;
	/// <summary>
	/// Indexed in collection order by keysCount, not by the key cell, so the first key found hides
	/// Keys[0] and Gates[0] whichever key it was.
	/// </summary>
	public GameObject[] Keys;
	public GameObject[] Gates;
	
    public GameObject particleEffect;
    
	/// <summary>
	/// Index 0 is read by PlayIntroSound and index 1 by PlayOutroSound, so at least two names are
	/// needed.
	/// </summary>
	public string[] mazeAutoPlaySounds;
	public string[] mazeGatesSounds;
	public string[] mazeGuardSounds;
	
	public string keyFoundSound = null;
	public string cinderellaCatchedSound = null;
	public string cinderellaFinishedSound = null;
	
	private Vector3 cinderellaInitialScale;
	private Vector3 guardInitialScale;
	
	/// <summary>
	/// Number of keys collected since the last start or catch; it is also the index of the next key
	/// and gate visual to hide.
	/// </summary>
	private int keysCount = 0;
	
	private CinderellaMazeObject[] keysObjects;
	private CinderellaMazeObject[] gatesObjects;
	
	/// <summary>
	/// Guards MainInitialization so components are added only once per show; FinishGame clears it
	/// so the next StartGame rebuilds them.
	/// </summary>
	private bool isInitialized = false;
	/// <summary>
	/// Set by InitPlayers; On_Drag and On_Slope ignore input until it is true.
	/// </summary>
	private bool isPlayersInited = false;
	/// <summary>
	/// Makes PlayGuardSound pause her movement only the first time the guard line plays; only
	/// FinishGame clears it, so a catch does not.
	/// </summary>
	private bool isGuardSoundPlayed = false;

	private CinderellaPlayer cinderella = null;
	private CinderellaPlayer guard = null;
	
	private CinderellaMazeObject cinderellaGO = null;
	private CinderellaMazeObject guardGO = null;
	
	[SerializeField]
    public CinderellaAnimation cinderellaMouthAnim = null;
	[SerializeField]
    public CinderellaAnimation cinderellaEyesAnim = null;
    [SerializeField]
    public CinderellaAnimation guardMouthAnim = null;
	[SerializeField]
    public CinderellaAnimation guardEyesAnim = null;
	
	/// <summary>
	/// Kept so the previous voice clip can be unloaded before the next is loaded and when the game
	/// finishes; sfxSound does the same for effects.
	/// </summary>
	private AudioClip speechSound = null;
	private AudioClip sfxSound = null;

#region Maze description
	/// <summary>
	/// Row-major table of 6 rows by 8 columns, read at index row * mazeWidth + column; for example
	/// cell (2,6) is entry 2 * 8 + 6 = 22. The two indexes of each entry are read by this class
	/// only for KEY cells: the first is the gate the key opens, the second the pregate cell cleared
	/// with it. The three keys at (0,7), (2,6) and (3,0) open gates (4,7), (1,5) and (0,2).
	/// </summary>
	private MazeTypes.CellData[] cellsDatas = new MazeTypes.CellData[]
	{
		/* 1row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.START, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.PREGATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (0,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(4,7), new MazeTypes.Index(3,7)), // (0,7)
		/* 2row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.PREGATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (1,7)
		/* 3row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(1,5), new MazeTypes.Index(1,4)), // (2,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (2,7)
		/* 4row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0,2), new MazeTypes.Index(0,1)), // (3,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.PREGATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (3,7)
		/* 5row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.PREGUARD, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE3, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (4,7)
		/* 6row */
		new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,0)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,1)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,2)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,3)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,4)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,5)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE5, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)), // (5,6)
		new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.FINISH, new MazeTypes.Index(0,0), new MazeTypes.Index(0,0)) // (5,7)
	};
#endregion
	
	private CinderellaMap map = null;
	/// <summary>
	/// Indexed [row, column], that is [mazeHeight, mazeWidth]; it holds the live cell state that
	/// collected keys and opened gates change.
	/// </summary>
	private CinderellaCell[,] cellsMap = null;	
	/// <summary>
	/// Rotating positions into mazeGatesSounds and mazeGuardSounds; they persist across catches and
	/// restarts.
	/// </summary>
	private int mazeGateSoundCounter = 0;
	private int mazeGuardSoundCounter = 0;

#region Initialization methods
	/// <summary>
	/// Fades every key and gate visual in over 0.3 seconds; it walks Keys.Length, so Gates must be
	/// at least as long.
	/// </summary>
	private void ShowMazeObjects()
	{
		for (int i = 0; i < Keys.Length; ++i)
		{
			keysObjects[i].Show(0.3f);
			gatesObjects[i].Show(0.3f);
		}
	}
	
	/// <summary>
	/// Same walk as ShowMazeObjects with a near-zero duration, so the visuals vanish at once before
	/// the fade-in.
	/// </summary>
	private void HideMazeObjects()
	{
		for (int i = 0; i < Keys.Length; ++i)
		{
			keysObjects[i].Hide(0.001f);
			gatesObjects[i].Hide(0.001f);
		}
	}
	
	private void InitPlayers()
	{
		// Runs only when MainInitialization has added both player components; otherwise nothing
		// starts and input stays blocked.
		if (cinderella != null && guard != null)
		{
			// The guard gets the same map and cells, starts at (5,6), where MainInitialization
			// placed it, and is given its catch target right away.
			cinderella.Init(map, cellsMap);
			// From [5,6] to [5,0]
			guard.Init(map, cellsMap, new MazeTypes.Index(5,6), new MazeTypes.Index(5,0), 2f);
			guard.StartCatching(cinderella);
	
			if (cinderellaEyesAnim != null) {
	            cinderella.eyesAnimation = cinderellaEyesAnim;
	        }
	        if (guard.eyesAnimation != null) {
	            guard.eyesAnimation = guardEyesAnim;
	        }
	        if (cinderellaMouthAnim != null) {
	            cinderella.mouthAnimation = cinderellaMouthAnim;
	        }
	        if (guard.mouthAnimation != null) {
	            guard.mouthAnimation = guardMouthAnim;
	        }
	        
        	// These calls dereference the animation fields directly, so all of them must be
        	// assigned in the inspector.
        	cinderellaEyesAnim.ResetAnimation();
        	cinderellaMouthAnim.Hide();
        	
        	guardEyesAnim.ResetAnimation();

			// A duration of -1 is passed to keep the eye animations running without a set end.
			StartCoroutine(cinderellaEyesAnim.AnimateForATime(-1f));
			StartCoroutine(guardEyesAnim.AnimateForATime(-1f));
			
			// From here the drag and tilt handlers may move her.
			isPlayersInited = true;
			
			PlayIntroSound();
		}	
	}
	
    private void InitMazeObjects()
	{
	 	// Adds a fresh CinderellaMazeObject to each key and gate each time the game initializes;
	 	// FinishGame destroys them through SelfDestroy.
	 	for (int i = 0; i < Keys.Length; ++i)
		{
			keysObjects[i] = Keys[i].AddComponent<CinderellaMazeObject>();
			gatesObjects[i] = Gates[i].AddComponent<CinderellaMazeObject>();
            keysObjects[i].particleEffect = particleEffect;
            gatesObjects[i].particleEffect = particleEffect;
		}
	}

	private void HideGameObjects()
	{
		for (int i = 0; i < Keys.Length; ++i)
		{
			keysObjects[i].Hide(0.3f);
			gatesObjects[i].Hide(0.3f);
		}
	}
	
    /// <summary>
    /// Fades only a renderer whose material has a _TintColor property; otherwise it returns at once
    /// without running onComplete. Alpha is interpolated from its starting value toward targetAlpha
    /// as the remaining time falls: with time 1 and a start alpha of 0.2 fading to 1, half a second
    /// in the ratio is 0.5 and alpha is 0.6.
    /// </summary>
    private IEnumerator FadeTo(GameObject target, float targetAlpha, float time, Action onComplete = null) 
    {
        if(target.renderer == null || 
           !target.renderer.material.HasProperty("_TintColor"))
            yield break;

        Color tempColor = target.renderer.material.GetColor("_TintColor");
        float originAlpha = tempColor.a;
        float originalTime = time;
        
        while(time >= 0)
        {
            // Lerp runs from targetAlpha at ratio 0 to originAlpha at ratio 1, so the shrinking
            // ratio moves the colour toward the target.
            tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime);
            target.renderer.material.SetColor("_TintColor", tempColor);

            time -= Time.deltaTime;
            yield return null;
        }
 
        if(onComplete != null)
           onComplete();
    }

	/// <summary>
	/// Starts a FadeTo and a further RecursiveFadeTo for each child, so every descendant fades at
	/// the same time, while this call only waits out the duration and then runs onComplete. The
	/// root itself is not faded, only what lies below it.
	/// </summary>
	private IEnumerator RecursiveFadeTo(Transform trans, float targetAlpha, float time, Action onComplete = null)
	{
		// Subtrees named MazeObjects or Players are left out of a fade-in, since they appear
		// through Show calls, but they do fade out with the rest.
		if (trans.gameObject.name == "MazeObjects" || trans.gameObject.name == "Players")
		{
			if (targetAlpha != 0) yield break;
		}
		
		int childCount = trans.childCount;

		if (childCount > 0) 
		{
			for (int i = 0; i < childCount; ++i)
			{
				Transform childTrans = trans.GetChild(i);
				
				StartCoroutine(FadeTo(childTrans.gameObject, targetAlpha, time, null));
				StartCoroutine(RecursiveFadeTo(childTrans, targetAlpha, time, null));
			}
		}
		
		// Waiting here makes onComplete fire about once the full duration has passed, however deep
		// the hierarchy.
		while((time -= Time.deltaTime) >= 0)
		{
			yield return null;
		}
		
		if(onComplete != null)
           onComplete();
	}
	
	/// <summary>
	/// Builds the map, the live cells from cellsDatas and the components added to the player and
	/// key and gate objects; StartGame runs it once per show.
	/// </summary>
	private void MainInitialization()
	{
		map = new CinderellaMap(mazeWidth, mazeHeight, mazeCellSize);
		cellsMap = new CinderellaCell[mazeHeight, mazeWidth];		
		
		// She starts at row 1, column 0 and the guard at row 5, column 6; RestartGame puts her
		// back at the same cell.
		Cinderella.transform.localPosition = map.GetPosition(1,0, -0.2f);
		Guard.transform.localPosition = map.GetPosition(5,6, -0.2f);
		
		// Captured here so FinishGame can restore the scales after the game.
		cinderellaInitialScale = Cinderella.transform.localScale;
		guardInitialScale = Guard.transform.localScale;
		
		keysObjects = new CinderellaMazeObject[Keys.Length];
		gatesObjects = new CinderellaMazeObject[Gates.Length];

		for (int i = 0; i < mazeHeight; ++i)
		{
			for (int j = 0; j < mazeWidth; ++j)
			{				
				// Every cell copies its type, object type and key indexes from the table entry at
				// row * mazeWidth + column.
				CinderellaCell cellInstance = new CinderellaCell(
					cellsDatas[i * mazeWidth + j].CellType, 
																 cellsDatas[i * mazeWidth + j].MazeObjectType, 
																 new MazeTypes.Index(i, j), 
																 cellsDatas[i * mazeWidth + j].GateIndex,
																 cellsDatas[i * mazeWidth + j].PreGateIndex);

				cellsMap[i,j] = cellInstance;
				
				// Gate cells start closed; the key that names a gate opens it.
				if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.GATE)
				{
					cellsMap[i,j].Close();
				}
			}
		}
		
		if (Cinderella != null) 
		{
			cinderella = Cinderella.AddComponent<CinderellaPlayer>();
			cinderellaGO = Cinderella.AddComponent<CinderellaMazeObject>();
            cinderellaGO.particleEffect = particleEffect;

			// Each initialization adds a new player component, so this handler is attached once to
			// each new component.
			cinderella.MoveFinished += CinderellaMoveFinished;
		}
		
		if (Guard != null)
		{
			guard = Guard.AddComponent<CinderellaPlayer>();
			guardGO = Guard.AddComponent<CinderellaMazeObject>();
            guardGO.particleEffect = particleEffect;
				
			guard.Catched += GuardCatchedCinderella;
		}
		
		InitMazeObjects();
	}
#endregion
	
#region Game methods
	public void StartGame()
	{
        // Activates the children first, so the objects touched below are live.
        SetActivity(true);

		if (!isInitialized) 
		{
			MainInitialization();
			isInitialized = true;
		}

		// The board is reset on each show: key count zero, players and maze objects hidden at
		// once, then a one-second fade-in.
		keysCount = 0;

		cinderellaGO.Hide(0.001f);
		guardGO.Hide(0.001f);

		HideMazeObjects();
	
		// After the fade completes the players and visuals fade in, and InitPlayers runs two
		// seconds later through Invoke by name, so renaming that method would break the call.
		StartCoroutine(RecursiveFadeTo(gameObject.transform, 1, 1.0f, delegate() {
			cinderellaGO.Show(0.3f);
			guardGO.Show(0.3f);

			ShowMazeObjects();

			Invoke("InitPlayers", 2f);
		}));
	}

	public void EndGame()
	{
		if (Cinderella.GetComponent<AudioSource>() != null)
			Cinderella.audio.Stop();
			
		// Stops the running fades, eye animations and any pending InitPlayers or Played call
		// before the fade-out starts.
		StopAllCoroutines();
		CancelInvoke();

		StartCoroutine(RecursiveFadeTo(gameObject.transform, 0.0f, 1.0f, delegate() {
			FinishGame();
         }));
	}	

	private void FinishGame()
	{
		// Destroys only the CinderellaPlayer components, not the Cinderella and Guard objects, so
		// they can be reused on the next show.
		Destroy(cinderella);
		Destroy(guard);

		foreach (var mazeObject in keysObjects) 
		{
			mazeObject.SelfDestroy();
		}
		foreach (var mazeObject in gatesObjects) 
		{
			mazeObject.SelfDestroy();
		}
		cinderellaGO.SelfDestroy();
		guardGO.SelfDestroy();
		
		// Clearing these makes the next StartGame run MainInitialization again and makes the guard
		// line pause her movement once more.
		isInitialized = false;
		isPlayersInited = false;
		isGuardSoundPlayed = false;

		// Reset scales
		Cinderella.transform.localScale  = cinderellaInitialScale;
		Guard.transform.localScale = guardInitialScale;
		
		// isClosed is inherited from PopUpBase.
		isClosed = true;
        SetActivity(false);

		if (speechSound != null) {
			AssetBundleManager2.instance.unloadAsset(speechSound);
		}
		if (sfxSound != null) {
			AssetBundleManager2.instance.unloadAsset(sfxSound);
		}
		
		StopAllCoroutines();
	}
	
	private void OnCloseButtonTap(GKBase self, int tapcount)
	{
		EndGame();
	}
	
	/// <summary>
	/// Called after a catch. It puts the heroine back on (1,0) and restores every cell's object
	/// type from the table, so collected keys and cleared pregates return, and closes the gates again.
	/// </summary>
	private void RestartGame()
	{
		cinderella.ResetAtPosition(map.GetPosition(1, 0, -0.2f));
		
		for (int i = 0; i < mazeHeight; ++i)
		{
			for (int j = 0; j < mazeWidth; ++j)
			{ 
				if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.GATE)
				{
					cellsMap[i,j].Close();
					// Only gate cells have IsVisited cleared here; other cells keep theirs.
					cellsMap[i,j].IsVisited = false;
				}
				
				// Restoring types from the table turns collected keys and the pregates cleared
				// with them back into KEY and PREGATE cells.
				cellsMap[i,j].MazeObjectType = cellsDatas[i * mazeWidth + j].MazeObjectType;
			}
		}

		ShowMazeObjects();

		// Reset together with ShowMazeObjects, so the next key found hides the first visuals
		// again.
		keysCount = 0;
		guard.StartCatching(cinderella);
	}
#endregion
	
#region Callbacks
	/// <summary>
	/// Receives the cell she reached and the cell she left, and acts on the reached cell's current
	/// object type, which earlier pickups may have changed.
	/// </summary>
	private void CinderellaMoveFinished(MazeTypes.Index atIndex, MazeTypes.Index fromIndex)
	{
		if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.KEY)
		{
			MazeTypes.Index gateIndex = cellsMap[atIndex.i,atIndex.j].GateIndex;
			MazeTypes.Index preGateIndex = cellsMap[atIndex.i,atIndex.j].PreGateIndex;

			// Opens the gate named by this key's table entry.
			cellsMap[gateIndex.i,gateIndex.j].Open();
			
			keysObjects[keysCount].Hide(0.3f);
			gatesObjects[keysCount].Hide(0.3f);
		
			++keysCount;

			// Turning both cells SIMPLE stops the key from being taken twice and the pregate voice
			// line from playing again after the gate opens.
			cellsMap[atIndex.i,atIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
			cellsMap[preGateIndex.i,preGateIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
			
			PlaySound(keyFoundSound);
            // The smile starts only when no mouth animation is running, so it does not cut into a
            // voice line.
            if (!cinderellaMouthAnim.isAnimating) {
            	StartCoroutine(cinderellaMouthAnim.ShowHideSmile(2f));
            }
		}
		else if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.FINISH)
		{
			PlaySound(cinderellaFinishedSound);
			
			// PlayOutroSound replaces speechSound first, so the delay below uses the outro clip's
			// length.
			PlayOutroSound();
			
			Invoke("Played", speechSound.length);
		}
		else if (cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.PREGATE)
		{
			cinderellaMouthAnim.HideSmile();
			PlayGateSound();
		}
        else if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.PREGUARD 
			     && GetDragDirection(map.GetPosition(fromIndex.i,fromIndex.j, 0), 
			                    map.GetPosition(atIndex.i,atIndex.j, 0),
				                mazeCellSize) == MazeTypes.Direction.UP)						               
        {
			cinderellaMouthAnim.HideSmile();
			PlayGuardSound();
		}
	}
	
	private void GuardCatchedCinderella(CinderellaPlayer guard)
	{
		PlaySound(cinderellaCatchedSound);	
		
		// Plays the catch effect on this object's audio source, then resets the board and sets the
		// guard chasing again.
		RestartGame();
	}
#endregion

#region Utility methods
	/// <summary>
	/// Acts on the children only, so this component and its handlers keep running while the maze is
	/// hidden.
	/// </summary>
	private void SetActivity(bool activity) {
		int childCount = transform.childCount;

		if (childCount > 0) {
			for (int i = 0; i < childCount; ++i) {
				Transform child = transform.GetChild(i);
				CustomFunctions.SetActiveRecursively(child.gameObject, activity);			
			}
		}

		if (activity) {
			cinderellaMouthAnim.Hide();
		}
	}
#endregion

#region PopUp implementation
    protected override void OnShow() {
        StartGame();
    }

    protected override void OnClose() {
        EndGame();
    }
#endregion

#region Input control
	/// <summary>
	/// Picks the axis with the larger offset from the player to the touch point, and UNKNOWN when
	/// both offsets are within half a cell. For example, a touch at (1.2, 0.3) with the player at
	/// (0, 0) and cell size 1 gives xDiff 1.2, above 0.5 and above yDiff 0.3, and the touch is to
	/// the right, so RIGHT. Equal offsets choose the vertical axis; z is ignored.
	/// </summary>
	public static MazeTypes.Direction GetDragDirection(Vector3 touchPoint, Vector3 playerPosition, float cellSize)
	{
		MazeTypes.Direction direction = MazeTypes.Direction.UNKNOWN;
		
		float xDiff = 0f;
		float yDiff = 0f;
		
		xDiff = Mathf.Abs(touchPoint.x - playerPosition.x);
		yDiff = Mathf.Abs(touchPoint.y - playerPosition.y);

		if (xDiff > cellSize / 2 || yDiff > cellSize / 2) {
			if (xDiff > yDiff) {
				if (playerPosition.x > touchPoint.x) {
					direction = MazeTypes.Direction.LEFT;
				}
				else {
					direction = MazeTypes.Direction.RIGHT;
				}
			}
			else {
				if (playerPosition.y > touchPoint.y) {
					direction = MazeTypes.Direction.DOWN;
				}
				else {
					direction = MazeTypes.Direction.UP;
				}
			}
		}
		else {
			direction = MazeTypes.Direction.UNKNOWN;
		}
		
		return direction;
	}
	
	private void OnEnable()
	{
        if (atlasMaterial != null)
		{
			// The atlas texture is loaded from the asset bundle under the current book's folder
			// whenever the pop-up is enabled.
			atlasMaterial.mainTexture = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "/" + atlasTextureName) as Texture2D;
		}
		
		if (Cinderella != null)
		{
			// Input handlers are attached only when a heroine object is assigned; OnDisable and
			// OnDestroy remove them under the same condition.
			EasyTouch.On_SimpleTap += new EasyTouch.SimpleTapHandler(On_SimpleTap);	
			EasyTouch.On_Drag += new EasyTouch.DragHandler(On_Drag);
			
			AccInput.OnSlope += On_Slope;
		}
		
		// Keeps the maze hidden until StartGame activates it.
		SetActivity(false);
	}
	
	private void OnDisable()
	{
		if (Cinderella != null)
		{
			// A new delegate over the same target and method compares equal, so this removes the
			// handler added in OnEnable; removing one already removed does nothing.
			EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);	
			EasyTouch.On_Drag -= new EasyTouch.DragHandler(On_Drag);

			AccInput.OnSlope -= On_Slope;
		}
	}
	
	private void OnDestroy()
	{
		if (Cinderella != null)
		{
			EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);
			EasyTouch.On_Drag -= new EasyTouch.DragHandler(On_Drag);
			
			AccInput.OnSlope -= On_Slope;
		}	
	}

	private void On_SimpleTap(Gesture gesture)
	{
	}
	
	private void On_Drag(Gesture gesture)
	{
		// Only drags that start on the heroine move her, and only after InitPlayers has run.
		if (gesture.pickObject == Cinderella && cinderella != null && isPlayersInited) 
		{
			MazeTypes.Direction direction = MazeTypes.Direction.UNKNOWN;

			// Drags while she is still moving are ignored, so each step finishes before the next
			// is chosen.
			if (!cinderella.isMoving) {
				Vector3 touchPoint = gesture.GetTouchToWordlPoint(-0.1f, true);
				// The touch is turned into this object's local space before it is compared with
				// her position.
				touchPoint = transform.InverseTransformPoint(touchPoint);

        		direction = GetDragDirection(touchPoint, cinderella.Position, mazeCellSize);
				cinderella.Move(direction, 4.0f);
			}
		}	
	}
	
	private void On_Slope(Vector3 direction)
	{
		if (cinderella != null && isPlayersInited)
		{
			MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;

			if (!cinderella.isMoving) {
				// The tilt vector is measured from zero with a cell size of 0.25, so a tilt must
				// exceed 0.125 on one axis: (0.1, -0.3) gives yDiff 0.3, larger than xDiff, and a
				// negative y, so DOWN.
				dir = GetDragDirection(direction, Vector3.zero, 0.25f);
				cinderella.Move(dir, 2.5f);
			}
		}
	}
#endregion

#region Sound and animation methods
	/// <summary>
	/// Voice clips rotate in array order and wrap: with three names they play 0, 1, 2, 0. The array
	/// needs at least one name, since index 0 is read after wrapping.
	/// </summary>
	private void PlayGateSound()
	{
		if (mazeGateSoundCounter >= mazeGatesSounds.Length)
		{
			mazeGateSoundCounter = 0;
		}
		
		// Voice lines play on the heroine's own audio source, added on first use, and effects on
		// this object's, so a voice line and an effect can overlap while each source stops its
		// previous clip.
		if (Cinderella.GetComponent<AudioSource>() == null) {
			Cinderella.AddComponent<AudioSource>();
		}

		Cinderella.audio.Stop();
		
		// The previous voice clip is unloaded before the next is loaded from the current book's
		// sounds folder.
		if (speechSound != null) {
			AssetBundleManager2.instance.unloadAsset(speechSound);
		}
		speechSound = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "_sounds/" + mazeGatesSounds[mazeGateSoundCounter]) as AudioClip;
		Cinderella.audio.clip = speechSound;
		Cinderella.audio.Play();

        cinderellaMouthAnim.ResetAnimation();
        // Her mouth animates for exactly the clip's length.
        StartCoroutine(cinderellaMouthAnim.AnimateForATime(speechSound.length));

		mazeGateSoundCounter++;
	}
	
	private void PlayGuardSound()
	{
		if (mazeGuardSoundCounter >= mazeGuardSounds.Length)
		{
			mazeGuardSoundCounter = 0;
		}
		
		if (Cinderella.GetComponent<AudioSource>() == null) {
			Cinderella.AddComponent<AudioSource>();
		}
		
		Cinderella.audio.Stop();

		if (speechSound != null) {
			AssetBundleManager2.instance.unloadAsset(speechSound);
		}
		speechSound = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "_sounds/" + mazeGuardSounds[mazeGuardSoundCounter]) as AudioClip;
		Cinderella.audio.clip = speechSound;
		Cinderella.audio.Play();

	    cinderellaMouthAnim.ResetAnimation();
		// Only the first guard line since the last show pauses her movement for the clip's length;
		// later ones play while she keeps moving.
		if (!isGuardSoundPlayed) {
			cinderella.PauseMove(speechSound.length);	
        }
        StartCoroutine(cinderellaMouthAnim.AnimateForATime(speechSound.length));
		
		mazeGuardSoundCounter++;
		isGuardSoundPlayed = true;
	}

	/// <summary>
	/// Plays the first auto-play clip when the players start and animates her mouth for its length,
	/// without pausing movement.
	/// </summary>
	private void PlayIntroSound()
	{
		if (Cinderella.GetComponent<AudioSource>() == null) {
			Cinderella.AddComponent<AudioSource>();
		}
		
		Cinderella.audio.Stop();
		
		if (speechSound != null) {
			AssetBundleManager2.instance.unloadAsset(speechSound);
		}
		speechSound = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "_sounds/" + mazeAutoPlaySounds[0]) as AudioClip;
		Cinderella.audio.clip = speechSound;
		Cinderella.audio.Play();

	    cinderellaMouthAnim.ResetAnimation();
		StartCoroutine(cinderellaMouthAnim.AnimateForATime(speechSound.length));
	}
	
	private void PlayOutroSound()
	{
		if (Cinderella.GetComponent<AudioSource>() == null) {
			Cinderella.AddComponent<AudioSource>();
		}
		
		Cinderella.audio.Stop();
		
		if (speechSound != null) {
			AssetBundleManager2.instance.unloadAsset(speechSound);
		}
		speechSound = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "_sounds/" + mazeAutoPlaySounds[1]) as AudioClip;
		Cinderella.audio.clip = speechSound;
		Cinderella.audio.Play();

	    cinderellaMouthAnim.ResetAnimation();
		// Her movement is paused for the whole outro, and Played is scheduled once the clip ends.
		cinderella.PauseMove(speechSound.length);
		
		StartCoroutine(cinderellaMouthAnim.AnimateForATime(speechSound.length));
		
		Invoke("Played", speechSound.length);
	}

	/// <summary>
	/// Loads the named effect from the current book's sounds folder onto this object's own audio
	/// source, stopping and unloading the previous effect first.
	/// </summary>
	private void PlaySound(string soundName)
	{
		if (gameObject.GetComponent<AudioSource>() == null) {
			gameObject.AddComponent<AudioSource>();
		}
		
		gameObject.audio.Stop();
		
		if (sfxSound != null) {
			AssetBundleManager2.instance.unloadAsset(sfxSound);
		}
		sfxSound = AssetBundleManager2.instance.GetResource(BooksManager.instance.currentBook + "_sounds/" + soundName) as AudioClip;
		gameObject.audio.clip = sfxSound;
		gameObject.audio.Play();
	}
#endregion
}
