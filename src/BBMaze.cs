/*
 * Runs a maze pop-up: showing it builds a grid of cells from a fixed table, adds player and
 * maze-object components to the Otec and Roza objects, fades the background in and, two seconds
 * after the fade, starts accepting moves. Otec moves by dragging it or by tilting the device, and
 * both inputs become one of four directions. After each move the cell's object type decides the
 * reaction: FINISH pauses and invokes Played, SIMPLE plays the next wrong-way line, and KEY
 * becomes SIMPLE and plays the next right-way line. Closing fades everything out, then removes the
 * added components, unloads clips and restores scales, so the next show rebuilds from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BBMaze : PopUpBase
{
  
  #region Inspector Variables
  
  /// <summary>
  /// Side of one cell in local units, used to build the map and passed with each drag to
  /// CinderellaMaze.GetDragDirection.
  /// </summary>
  public float mazeCellSize = 1f;
  /// <summary>
  /// mazeWidth times mazeHeight must not exceed the 48 entries of cellsDatas, which is read row by
  /// row with this width.
  /// </summary>
  public int mazeWidth = 8;
  public int mazeHeight = 6;
  public Material atlasMaterial = null;
  public Texture2D atlas = null;
  public GameObject MazeBg;
  public GameObject Otec;
  public GameObject Roza;
  public string otecIntroSound = "";
  public string otecOutroSound = "";
  
  #endregion
  
  #region Private Variables
  
  /// <summary>
  /// Row-major cell table: entry i * mazeWidth + j describes row i, column j. With width 8, the
  /// FINISH entry at position 15 is row 1, column 7, and the KEY entries at 28 and 31 are row 3,
  /// columns 4 and 7. Every gate and pre-gate index here is (0, 0). The table itself is not
  /// changed, and RestartGame copies object types back from it.
  /// </summary>
  private MazeTypes.CellData[] cellsDatas = new MazeTypes.CellData[]{
    new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.FINISH, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE12, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE4, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE9, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE2, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE7, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE6, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
    new MazeTypes.CellData(MazeTypes.CellType.TYPE8, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0))
  };
  /// <summary>
  /// Player component added to Otec by MainInitialization and destroyed in FinishGame; it is null
  /// before the first StartGame, which the input handlers check.
  /// </summary>
  private CinderellaPlayer otec;
  private CinderellaMazeObject otecMO;
  private CinderellaMazeObject rozaMO;
  /// <summary>
  /// Voice clip last loaded onto Otec's AudioSource; each sound method unloads the previous one
  /// through AssetBundleManager2 before loading the next, and FinishGame unloads whatever is left.
  /// </summary>
  private AudioClip speechSound;
  /// <summary>
  /// Same one-clip rule for the AudioSource on this pop-up's own object, filled by PlaySound.
  /// </summary>
  private AudioClip sfxSound;
  public GameObject showParticleEffect;
  
  /// <summary>
  /// Set after MainInitialization and cleared by FinishGame, so each show after a close rebuilds
  /// the map and components.
  /// </summary>
  private bool isInitialized = false;
  /// <summary>
  /// True only from InitPlayers until FinishGame; the drag and tilt handlers do nothing while it is
  /// false.
  /// </summary>
  private bool isPlayersInited = false;
  
  private CinderellaMap map;
  private CinderellaCell[,] cellsMap;
  
  /// <summary>
  /// Scales recorded on setup and put back in FinishGame, so the next MainInitialization records
  /// the same starting values again.
  /// </summary>
  private Vector3 otecInitialScale;
  private Vector3 rozaInitialScale;

	[SerializeField]
	public CinderellaAnimation otecMouthAnim = null;
	[SerializeField]
	public CinderellaAnimation otecEyesAnim = null;

  /// <summary>
  /// Next index into wrongWaysSounds or rightWaysSounds; each counter wraps to 0 once it reaches
  /// its array's length, giving 0, 1, 2, 0 for three sounds.
  /// </summary>
  private int wrongWaysCounter;
  private int rightWaysCounter;
  
  public string[] wrongWaysSounds;
  public string[] rightWaysSounds;

  #endregion
  
  #region BaseMethods
  
  /// <summary>
  /// Subscribes only when Otec is assigned, while OnDisable and OnDestroy always unsubscribe;
  /// removing a handler that was never added leaves a C# event unchanged.
  /// </summary>
  private void OnEnable()
  {
    if (Otec != null)
    {
      // подписываемся на изменение тача
      EasyTouch.On_Drag += On_Drag;
      EasyTouch.On_TouchStart += On_TouchStart;
      AccInput.OnSlope += On_Slope;
    }
  }
  
  private void OnDisable()
  {
    // отписываемся на изменение тача
    EasyTouch.On_Drag -= On_Drag;
    EasyTouch.On_TouchStart -= On_TouchStart;
    AccInput.OnSlope -= On_Slope;
  }
  
  /// <summary>
  /// The events are static, so unsubscribing here keeps them from holding on to a destroyed pop-up.
  /// </summary>
  private void OnDestroy()
  {
    // отписываемся на изменение тача
    EasyTouch.On_Drag -= On_Drag;
    EasyTouch.On_TouchStart -= On_TouchStart;
    AccInput.OnSlope -= On_Slope;
  }
  
  #endregion
  
  #region TouchEvents
  
  // Обработка изменения тача
  private void On_Drag(Gesture gesture){
    // если качнулиОтца
    if (gesture.pickObject == Otec && otec != null && isPlayersInited){
      // направление перемещения
      MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
      // если можно двигаться
      if (otec.isMoving == false){
        // координата тача
        Vector3 touchPoint = gesture.GetTouchToWordlPoint(-0.1f);
        // получить направление из тача
        dir = CinderellaMaze.GetDragDirection(transform.InverseTransformPoint(touchPoint), otec.Position, mazeCellSize);
        
        // The touch is first brought into this object's local space to compare with otec.Position.
        // The direction may be UNKNOWN and is passed on as is, with 4 as the second argument
        // against 2.5 for tilt.
        otec.Move(dir, 4);
      }
    }
  }
  
  // Обработка изменения тача
  private void On_TouchStart(Gesture gesture){
    if (gesture.pickObject == MazeBg && otec != null && isPlayersInited){
    }
  }

  private void On_Slope(Vector3 direction) {

    if (otec != null && isPlayersInited) {
      // direction of moving
      MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
      // if player can move
      if (otec.isMoving == false) {
        // The tilt vector is treated as a touch point relative to the origin with a cell size of
        // 0.25, so one axis must pass 0.125. Acceleration (0.3, -0.1, z) gives dx 0.3 over dy 0.1
        // and RIGHT, while (0.1, 0.05, z) gives UNKNOWN. The z component is ignored.
        dir = GetDragDirection(direction, Vector3.zero, 0.25f);
        otec.Move(dir, 2.5f);
      }
    }
  }
  
  #endregion

  #region PrivateMethods
  
  /// <summary>
  /// Called from OnShow: activates the three objects, runs the one-time setup, hides both maze
  /// objects almost at once, then fades the background in.
  /// </summary>
  public void StartGame(){
    SetMazeAcive(true);
    
    if (!isInitialized) {
      MainInitialization();
      isInitialized = true;
    }
    
    // hide all objects
    otecMO.Hide(0.001f);
    rozaMO.Hide(0.001f);
    
    // Alpha is forced to 0 first so the fade-in always starts from transparent, whatever value the
    // material was left at.
    Color tempColor = MazeBg.renderer.material.GetColor("_TintColor");
    tempColor.a = 0;
    MazeBg.renderer.material.SetColor("_TintColor", tempColor);
    
    StartCoroutine(FadeTo(MazeBg,1,1,delegate {
      // show objects - anim
      otecMO.Show(0.3f);
      rozaMO.Show(0.3f);
      
      // InitPlayers runs two seconds after the fade ends, so input is ignored for about three
      // seconds after showing; EndGame cancels this call if the pop-up closes first.
      Invoke("InitPlayers", 2f);
    }));
  }
  
  public void EndGame() {
    // Stopping coroutines and pending Invoke calls keeps InitPlayers, Played, or a running fade or
    // mouth animation from firing during the fade-out.
    StopAllCoroutines();
    CancelInvoke();

    if (Otec.GetComponent<AudioSource>() != null) {
      Otec.audio.Stop();
    }

    // Only the background fade calls FinishGame. FadeTo skips its callback for a target without a
    // renderer or _TintColor, so MazeBg needs both for the close to complete.
    StartCoroutine(FadeTo(MazeBg,0,1,delegate {
      FinishGame();
    }));

    StartCoroutine(FadeTo(Otec,0,1));
    StartCoroutine(FadeTo(Roza,0,1));

    Transform otecTransform = Otec.transform;
    
    // Otec's children fade too, since FadeTo changes only the target's own material.
    for (int i = 0; i < otecTransform.childCount; ++i) {
      GameObject go = otecTransform.GetChild(i).gameObject;

			iOSBinding.instance.Log(go.name);
      StartCoroutine(FadeTo(go,0,1));
    }
  }
  
  private void FinishGame() {
    // destroy other objects
    Object.Destroy(otec);
    otecMO.SelfDestroy();
    rozaMO.SelfDestroy();
    
    isInitialized = false;
    isPlayersInited = false;
    
    // Restored before the next MainInitialization reads them again as the initial scales.
    Otec.transform.localScale = otecInitialScale;
    Roza.transform.localScale = rozaInitialScale;
    
    if (speechSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
      speechSound = null;
    }
    if (sfxSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);
      sfxSound = null;
    }
    
    // Otec's AudioSource is removed; the sound methods add a new one whenever there is none.
    Object.Destroy(Otec.audio);
    
    isClosed = true;
    
    SetMazeAcive(false);
  }
  
  private void SetMazeAcive(bool state)
  {
    MazeBg.SetActive(state);
    Otec.SetActive(state);
    Roza.SetActive(state);
  }
  
  private void MainInitialization()
  {
    // cellsMap is indexed [row, column], with rows up to mazeHeight and columns up to mazeWidth,
    // matching the table's row-major order.
    map = new CinderellaMap(mazeWidth, mazeHeight, mazeCellSize);
    cellsMap = new CinderellaCell[mazeHeight, mazeWidth];

    // Start cell (2, 0) of the map; RestartGame uses the same position.
    Otec.transform.localPosition = map.GetPosition(2, 0, -0.2f);
    
    otecInitialScale = Otec.transform.localScale;
    rozaInitialScale = Roza.transform.localScale;
    
    for (int i = 0; i < mazeHeight; ++ i) {
      for (int j = 0; j < mazeWidth; ++ j) {
        CinderellaCell cell = new CinderellaCell(cellsDatas[i * mazeWidth + j].CellType, cellsDatas[i * mazeWidth + j].MazeObjectType, new MazeTypes.Index(i, j), cellsDatas[i * mazeWidth + j].GateIndex, cellsDatas[i * mazeWidth + j].PreGateIndex);
        cellsMap[i, j] = cell;
      }
    }

    if (Otec != null) {
      // StartGame calls otecMO and rozaMO right after this method, so Otec and Roza are required
      // in the inspector.
      otec = Otec.AddComponent<CinderellaPlayer>();
      otecMO = Otec.AddComponent<CinderellaMazeObject>();
      otecMO.particleEffect = showParticleEffect;
      // Each completed step reports its cell here; the handler goes away with the component in
      // FinishGame.
      otec.MoveFinished += OtecMoveFinished;
		}
    
    if (Roza != null) {
      rozaMO = Roza.AddComponent<CinderellaMazeObject>();
      rozaMO.particleEffect = showParticleEffect;
    }
  }
  
  /// <summary>
  /// Invoked by name two seconds after the fade-in: hands the map and cells to the player, then
  /// enables input before the intro line starts.
  /// </summary>
  private void InitPlayers()
  {
    if (otec != null) {
      otec.Init(map, cellsMap);

      if (otecEyesAnim != null)
      {
        otec.eyesAnimation = otecEyesAnim;
      }
      if (otecMouthAnim != null)
      {
        otec.mouthAnimation = otecMouthAnim;
      }
			otecEyesAnim.ResetAnimation();
			otecMouthAnim.Hide();
			// A negative time makes AnimateForATime loop the eyes until the coroutine is stopped,
			// as EndGame does with StopAllCoroutines.
			StartCoroutine(otecEyesAnim.AnimateForATime(-1f));
      isPlayersInited = true;
      PlayIntroSound();
		}
  }
  
  #endregion
  
  #region Coroutine methods
  


  /// <summary>
  /// Lerps the _TintColor alpha from its current value to targetAlpha over time seconds, since time
  /// / originalTime falls from 1 to 0. With alpha 0, target 1 and time 1, after 0.25 s the factor
  /// is 0.75 and the alpha is 0.25. onComplete runs only after the loop, and the early exit skips
  /// it.
  /// </summary>
  IEnumerator FadeTo(GameObject target,float targetAlpha, float time, System.Action onComplete = null)
  {
    // Check for null renderer or not having a proper shader.
    if(target.renderer == null || !target.renderer.material.HasProperty("_TintColor")){
      yield break;
    }

    Color tempColor = target.renderer.material.GetColor("_TintColor");
    float originAlpha = tempColor.a;
    float originalTime = time;
    
    while (time >= 0) {
      tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime);
      target.renderer.material.SetColor("_TintColor", tempColor);
      
      time -= Time.deltaTime;
      yield return null;
    }
    
    if (onComplete != null) {
      onComplete();
    }
  }
  
  #endregion
  
  #region MazeEvents
  
  /// <summary>
  /// Reacts to the cell Otec stopped on. FINISH pauses the player and invokes Played after one
  /// second. SIMPLE plays a wrong-way line. KEY becomes SIMPLE, so a second visit counts as wrong,
  /// and plays a right-way line. GATE cells get no reaction.
  /// </summary>
  private void OtecMoveFinished(MazeTypes.Index atIndex, MazeTypes.Index fromIndex)
  {
    if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.FINISH) {
      otec.PauseMove(2);
      Invoke("Played", 1f);
    }
    else if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.SIMPLE) {
      PlayWrongWaySound();
    }
    else if (cellsMap[atIndex.i,atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.KEY) {
      cellsMap[atIndex.i,atIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
      PlayRightWaySound();
    }
  }
  
  #endregion
  
  #region Events
  /// <summary>
  /// PopUpBase hooks: showing starts the game and closing starts the fade-out.
  /// </summary>
  protected override void OnShow()
  {
    StartGame();
  }
  
  protected override void OnClose()
  {
    EndGame();
  }
  
  #endregion
  
  #region DragControl
  
  /// <summary>
  /// Returns the player to the start cell and copies every object type back from cellsDatas,
  /// undoing KEY cells turned into SIMPLE.
  /// </summary>
  private void RestartGame() {
    otec.ResetAtPosition(map.GetPosition(2, 0, -0.2f));
    
    for (int i = 0; i < mazeHeight; ++ i) {
      for (int j = 0; j < mazeWidth; ++ j) {
        cellsMap[i,j].MazeObjectType = (MazeTypes.MazeObjectType)cellsDatas[i * mazeWidth + j].MazeObjectType;
      }
    }
  }
  
  /// <summary>
  /// Chooses the axis with the larger offset once either offset passes half a cell, else UNKNOWN.
  /// With cellSize 1 and the player at (0, 0), a touch at (0.7, 0.2) gives RIGHT and (0.3, -0.4)
  /// gives UNKNOWN. (0.6, -0.6) is a tie that takes the vertical branch and gives DOWN. Positive y
  /// means UP.
  /// </summary>
  static public MazeTypes.Direction GetDragDirection(Vector3 touchPoint, Vector3 playerPosition, float cellSize)
  {
    MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;
    float dx = 0;
    float dy = 0;
    dx = Mathf.Abs(touchPoint.x - playerPosition.x);
    dy = Mathf.Abs(touchPoint.y - playerPosition.y);
    
    if (dx > cellSize / 2 || dy > cellSize / 2) {
      if (dx > dy) {
        if (playerPosition.x > touchPoint.x) {
          dir = MazeTypes.Direction.LEFT;
        } else {
          dir = MazeTypes.Direction.RIGHT;
        }
      } else {
        if (playerPosition.y > touchPoint.y) {
          dir = MazeTypes.Direction.DOWN;
        } else {
          dir = MazeTypes.Direction.UP;
        }
      }
    } else {
      dir = MazeTypes.Direction.UNKNOWN;
    }
    
    return dir;
  }

  #endregion
  
  #region Sound
  
  /// <summary>
  /// Plays a clip on this object's own AudioSource, adding it on first use and unloading the
  /// previous sfx clip so only one is held.
  /// </summary>
  private void PlaySound(string soundName)
  {
    if (base.gameObject.GetComponent<AudioSource>() == null) {
      base.gameObject.AddComponent<AudioSource>();
    }
    
    base.gameObject.audio.Stop();

    if (sfxSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);
    }
    
		// The as cast leaves sfxSound null when the loaded asset is not an AudioClip.
		sfxSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;

    base.gameObject.audio.clip = this.sfxSound;
    base.gameObject.audio.Play();
  }
	
	/// <summary>
	/// Same load-and-play pattern on Otec's AudioSource, with the mouth animated for the clip's
	/// length.
	/// </summary>
	private void PlayIntroSound()
	{
    if (Otec.GetComponent<AudioSource>() == null) {
      Otec.AddComponent<AudioSource>();
    }
    
    Otec.audio.Stop();

    if (speechSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
    }

    speechSound = AssetBundleManager2.instance.LoadResouce(otecIntroSound) as AudioClip;

    Otec.audio.clip = this.speechSound;
    Otec.audio.Play();
		
		otecMouthAnim.ResetAnimation();
		StartCoroutine(otecMouthAnim.AnimateForATime(speechSound.length));
  }
	
	private void PlayWrongWaySound()
	{
		// The wrap comes before the read, so the index stays in range for any non-empty
		// wrongWaysSounds; the counter advances only after playback starts.
		if(wrongWaysCounter >= wrongWaysSounds.Length){
			wrongWaysCounter=0;
		}
    if (Otec.GetComponent<AudioSource>() == null) {
      Otec.AddComponent<AudioSource>();
    }
    
    Otec.audio.Stop();
    
    if (speechSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
    }
    
    speechSound = AssetBundleManager2.instance.LoadResouce(wrongWaysSounds[wrongWaysCounter]) as AudioClip;
    
    Otec.audio.clip = this.speechSound;
    Otec.audio.Play();
		
		otecMouthAnim.ResetAnimation();
		StartCoroutine(otecMouthAnim.AnimateForATime(speechSound.length));
		wrongWaysCounter++;
  }
	
	private void PlayRightWaySound()
	{
		// Same rotation as the wrong-way lines, over rightWaysSounds.
		if(rightWaysCounter >= rightWaysSounds.Length){
			rightWaysCounter=0;
		}
    if (Otec.GetComponent<AudioSource>() == null) {
      Otec.AddComponent<AudioSource>();
    }
    
    Otec.audio.Stop();
    
    if (speechSound != null) {
      AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
    }
    
    speechSound = AssetBundleManager2.instance.LoadResouce(rightWaysSounds[rightWaysCounter]) as AudioClip;
    
    Otec.audio.clip = this.speechSound;
    Otec.audio.Play();
		
		otecMouthAnim.ResetAnimation();
		StartCoroutine(otecMouthAnim.AnimateForATime(speechSound.length));
		rightWaysCounter++;
  }

	#endregion

}
