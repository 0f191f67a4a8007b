/*
 * Runs a popup maze mini-game: a prince is dragged or tilted through a grid built from the
 * cellsDatas table, picks up swords on KEY cells, swings them at bushes on PREGATE cells to open
 * the linked GATE cell, and uses them to kill three chasing beasts. OnShow calls StartGame, which
 * fades the scene in, builds the grid and adds player and maze-object components once through
 * MainInitialization, and calls InitPlayers two seconds later to enable input. The movement and
 * catch events of those components drive PrincMoveFinished and BeastCatchedPrinc, and a catch
 * without a well-timed swing calls RestartGame. OnClose calls EndGame, which fades out and then
 * calls FinishGame to remove the components and reset all state so the next StartGame rebuilds.
 * Speech plays on the Princ object's AudioSource and effects on this object's, each slot holding
 * one loaded clip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SBMaze : PopUpBase
{
    public MazeHint hint;
    public Material atlasMaterial;
    public Texture2D atlas;

    public GameObject MazeBg;
    public GameObject Princ;
    public GameObject Kaban;
    public GameObject Medved;
    public GameObject Volk;

    public string princIntroSound;
    public string princOutroSound;
    public string princOnHalfWay;

    public string bgSound;
    public string mechVzyat;
    public string kabanUbit;
    public string medvedUbit;
    public string volkUbit;
    public string kustiUbrani;
    public string vzmahMechom;

    public string[] preKustiSounds;
    public string[] vzyalMechSounds;
    public string[] ubilZveryaSounds;

    /// <summary>
    /// Next-clip indexes for the three speech arrays. The first two wrap back to zero past the
    /// array end, while zverUbitCounter instead stops playback at the end. RestartGame and
    /// FinishGame zero all three.
    /// </summary>
    private int preKustiCounter = 0;
    private int mechVzyatCounter = 0;
    private int zverUbitCounter = 0;

    //Audio
    private AudioClip speechSound;
    /// <summary>
    /// Each field holds the one clip currently loaded for its slot, speech or effects. Loading a
    /// new clip first unloads the previous one, and FinishGame unloads whatever remains.
    /// </summary>
    private AudioClip sfxSound;

    public GameObject[] Swords;
    public GameObject[] Kusti;

    public GameObject showParticleEffect;
    public GameObject bloodParticleEffect;
    public GameObject greenParticleEffect;

    public Vector3 princInitialScale;
    public Vector3 kabanInitialScale;
    public Vector3 medvedInitialScale;
    public Vector3 volkInitialScale;

    /// <summary>
    /// mazeWidth times mazeHeight must not exceed the 48 entries of cellsDatas, because
    /// MainInitialization and RestartGame read entry i * mazeWidth + j for every cell.
    /// </summary>
    public float mazeCellSize = 1;
    public int mazeWidth = 8;
    public int mazeHeight = 6;

    private CinderellaPlayer princ;
    private CinderellaPlayer kaban;
    private CinderellaPlayer medved;
    private CinderellaPlayer volk;

    private CinderellaMazeObject princMO;
    private CinderellaMazeObject kabanMO;
    private CinderellaMazeObject medvedMO;
    private CinderellaMazeObject volkMO;

    private CinderellaMazeObject[] swordsMO;
    private CinderellaMazeObject[] kustiMO;

    /// <summary>
    /// Set only when the Volk beast is killed, and while set PlayUbilZveryaSound plays nothing.
    /// </summary>
    private bool lastBeast = false;
    /// <summary>
    /// isInitialized guards the one-time MainInitialization and is cleared by FinishGame;
    /// isPlayersInited gates the drag, tap and tilt handlers and is set at the end of InitPlayers.
    /// </summary>
    private bool isInitialized = false;
    private bool isPlayersInited = false;
    /// <summary>
    /// swordCollected and kustiDestroyed index the Swords and Kusti arrays in the order the objects
    /// are taken or cleared. kustiDestroyTapCount counts swings at the current bush, and the second
    /// swing clears it.
    /// </summary>
    private int swordCollected = 0;
    private int kustiDestroyed = 0;
    private int kustiDestroyTapCount = 0;

    /// <summary>
    /// Set by picking up a sword and cleared by killing a beast or a round reset. Clearing a bush
    /// leaves it set. isHintShowed limits the hint to the first pickup after each enable.
    /// </summary>
    private bool isSwordInHands = false;
    private bool isHintShowed = false;

    /// <summary>
    /// Indexed [row i, column j], matching the row-major order of cellsDatas.
    /// </summary>
    private CinderellaMap map;
    private CinderellaCell[,] cellsMap;

    /// <summary>
    /// Row-major layout, eight entries per row: entry i * 8 + j describes cell (i, j). The third
    /// argument is the gate a PREGATE cell opens: (1,4) opens its right neighbour (1,5), (1,7) its
    /// left neighbour (1,6), and (5,2) its right neighbour (5,3). KEY cells (1,1), (3,1) and (5,4)
    /// hold swords, (0,7) is FINISH and (2,5) is START. RestartGame rereads this table to restore
    /// cell types.
    /// </summary>
    private MazeTypes.CellData[] cellsDatas =
    {
        new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE9,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.FINISH, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE7,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE14, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE3,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.PREGATE, new MazeTypes.Index(1, 5), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE6,  MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.PREGATE,  new MazeTypes.Index(1, 6), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE3,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.START, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE6,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE4,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE4,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE8,  MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE8,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE11, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE9 , MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE6,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE3,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE4,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE5,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE10, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE8,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE5,  MazeTypes.MazeObjectType.PREGATE,  new MazeTypes.Index(5, 3), new MazeTypes.Index(0, 0)),

        new MazeTypes.CellData(MazeTypes.CellType.TYPE6,  MazeTypes.MazeObjectType.GATE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE15, MazeTypes.MazeObjectType.KEY, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE13, MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0)),
        new MazeTypes.CellData(MazeTypes.CellType.TYPE6,  MazeTypes.MazeObjectType.SIMPLE, new MazeTypes.Index(0, 0), new MazeTypes.Index(0, 0))
    };

    /// <summary>
    /// InitPlayers hands the eyes and mouth animations to the prince's player component.
    /// princSwordAnim is set to idle 1 while a sword is held and to idle 0 otherwise.
    /// </summary>
    [SerializeField] public CinderellaAnimation princMouthAnim;
    [SerializeField] public CinderellaAnimation princEyesAnim;
    [SerializeField] public CinderellaAnimation princSwordAnim;

    /// <summary>
    /// Lets the half-way line play only on the first arrival at the START cell in each round.
    /// </summary>
    private bool isHalfWayPlayed = false;

    /// <summary>
    /// Handlers are added only when Princ is assigned. Resetting isHintShowed here lets the hint
    /// appear again on the first sword pickup after each re-enable.
    /// </summary>
    private void OnEnable()
    {
        if (Princ != null)
        {
            EasyTouch.On_Drag += On_Drag;
            EasyTouch.On_TouchStart += On_TouchStart;
            AccInput.OnSlope += On_Slope;
            hint.onHintTap += OnHintTap;
        }

        isHintShowed = false;
    }

    /// <summary>
    /// Removing a handler that was never added does nothing on a C# event, so this unconditional
    /// removal matches the conditional subscription. OnDestroy repeats the same removal.
    /// </summary>
    private void OnDisable()
    {
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_TouchStart -= On_TouchStart;
        AccInput.OnSlope -= On_Slope;
        hint.onHintTap -= OnHintTap;
    }

    private void OnDestroy()
    {
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_TouchStart -= On_TouchStart;
        AccInput.OnSlope -= On_Slope;
        hint.onHintTap -= OnHintTap;
    }

    /// <summary>
    /// A drag moves the prince only when the drag starts on Princ, the players are initialised, the
    /// hint is closed and the prince is not already moving. The touch is converted into this
    /// object's local space so it can be compared with princ.Position, and the direction comes from
    /// the CinderellaMaze helper rather than from this class's static method.
    /// </summary>
    private void On_Drag(Gesture gesture)
    {
        if (gesture.pickObject == Princ && princ != null && isPlayersInited && !hint.isOpen)
        {
            MazeTypes.Direction direction = MazeTypes.Direction.UNKNOWN;

            if (princ.isMoving == false)
            {
                Vector3 touchPoint = gesture.GetTouchToWordlPoint(-0.1f, true);
                direction = CinderellaMaze.GetDragDirection(transform.InverseTransformPoint(touchPoint), princ.Position, mazeCellSize);
                princ.Move(direction, 4f);
            }
        }
    }

    /// <summary>
    /// A tap on the background swings the sword when one is held. On a PREGATE cell facing the
    /// adjacent GATE, the swing counts toward clearing the bush: the first tap plays the swing
    /// sound, and the second opens the gate, turns both cells SIMPLE and hides the bush. Any other
    /// swing only plays the swing sound.
    /// </summary>
    void On_TouchStart(Gesture gesture)
    {
        if (isSwordInHands && gesture.pickObject == MazeBg && princ != null && isPlayersInited == true)
        {
            AnimateSword();
            var princPos = princ.Position;
            var princIndex = map.PositionToMatrix(princPos.x, princPos.y);

            if (cellsMap[princIndex.i, princIndex.j].MazeObjectType == MazeTypes.MazeObjectType.PREGATE)
            {
                // Example: the prince at (1,4) facing RIGHT passes because 5 <= 7 and (1,5) is a
                // GATE. At (1,7) facing RIGHT the bound 8 <= 7 fails, so only the left test with
                // (1,6) can pass. 7 is the last column of the default width.
                if (princIndex.j + 1 <= 7 && princ.playerOrientation == MazeTypes.Direction.RIGHT && cellsMap[princIndex.i, princIndex.j + 1].MazeObjectType == MazeTypes.MazeObjectType.GATE ||
                    princIndex.j - 1 >= 0 && princ.playerOrientation == MazeTypes.Direction.LEFT && cellsMap[princIndex.i, princIndex.j - 1].MazeObjectType == MazeTypes.MazeObjectType.GATE)
                {
                    // The gate opened is the one stored on the pregate cell, not the neighbour
                    // tested above. In this layout both are the same cell.
                    var preGateIndex = cellsMap[princIndex.i, princIndex.j].GateIndex;
                    kustiDestroyTapCount++;
                    // The bush that reacts is the next one in Kusti array order, chosen by
                    // kustiDestroyed and not by the prince's location.
                    kustiMO[kustiDestroyed].PlayBloodParticles();
                    if (kustiDestroyTapCount >= 2)
                        PlaySound(kustiUbrani);
                    else
                        PlaySound(vzmahMechom);
                    if (kustiDestroyTapCount >= 2)
                    {
                        PlaySound(kustiUbrani);
                        cellsMap[preGateIndex.i, preGateIndex.j].Open();
                        // Turning both cells SIMPLE stops this branch from firing again and stops
                        // the bush speech in PrincMoveFinished. RestartGame restores both types
                        // from cellsDatas.
                        cellsMap[princIndex.i, princIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
                        cellsMap[preGateIndex.i, preGateIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
                        kustiMO[kustiDestroyed].HideWithBlood(0.3f);
                        kustiDestroyed++;
                        kustiDestroyTapCount = 0;
                    }
                    iOSBinding.instance.LogError("Princ is On Pregate");
                    // Returning here skips the plain swing sound at the end, which would otherwise
                    // replace the sound just started on the effects source.
                    return;
                }
            }

            PlaySound(vzmahMechom);
        }
    }

    /// <summary>
    /// The tilt vector is compared with the origin using a cell size of 0.25, so one component must
    /// exceed 0.125. Example: (0.3, -0.1, 0) gives dx 0.3 and dy 0.1, so the result is RIGHT. Tilt
    /// moves the prince at speed 2.5, against 4 for a drag.
    /// </summary>
    void On_Slope(Vector3 direction)
    {
        if (princ != null && isPlayersInited == true)
        {
            MazeTypes.Direction dir = MazeTypes.Direction.UNKNOWN;

            if (princ.isMoving == false)
            {
                dir = GetDragDirection(direction, Vector3.zero, 0.25f);
                princ.Move(dir, 2.5f);
            }
        }
    }

    /// <summary>
    /// A tap on the hint starts a swing the same way a background tap does.
    /// </summary>
    private void OnHintTap()
    {
        AnimateSword();
    }

    /// <summary>
    /// The close button stays unclickable for two seconds, until the Invoke of ColliderOn.
    /// EndGame's CancelInvoke also cancels that call.
    /// </summary>
    protected override void OnShow()
    {
        StartGame();

        closeButton.collider.enabled = false;
        Invoke("ColliderOn", 2);
    }

    void ColliderOn()
    {
        closeButton.collider.enabled = true;
    }

    protected override void OnClose()
    {
        EndGame();
    }

    /// <summary>
    /// MainInitialization must run before the Hide calls because it adds the maze-object components
    /// they use. Everything is hidden almost at once, the background fades in over one second, its
    /// callback shows the objects over 0.3 s, and InitPlayers runs two seconds after that. If
    /// MazeBg has no _TintColor, FadeTo ends without calling the callback and none of this follows.
    /// </summary>
    public void StartGame()
    {
        SetMazeAcive(true);

        if (isInitialized == false)
        {
            MainInitialization();
            isInitialized = true;
        }

        princMO.Hide(0.001f);
        kabanMO.Hide(0.001f);
        medvedMO.Hide(0.001f);
        volkMO.Hide(0.001f);

        HideMazeObjects(0.001f);

        StartCoroutine(FadeTo(MazeBg, 1f, 1,
                              () =>
                              {
                                  princMO.Show(0.3f);
                                  kabanMO.Show(0.3f);
                                  medvedMO.Show(0.3f);
                                  volkMO.Show(0.3f);
                                  ShowMazeObjects();
                                  Invoke("InitPlayers", 2);
                              }));
    }

    /// <summary>
    /// Stopping coroutines and cancelling invokes first keeps a pending InitPlayers, a delayed
    /// speech line or ColliderOn from firing during the close. Every object fades to zero over one
    /// second, and FinishGame runs when the background fade completes. Princ's children are faded
    /// one by one.
    /// </summary>
    public void EndGame()
    {
        StopAllCoroutines();
        CancelInvoke();

        StartCoroutine(FadeTo(MazeBg, 0f, 1,
                              () =>
                              {
                                  FinishGame();
                              }));

        if (Princ.audio != null)
            Princ.audio.Stop();

        StartCoroutine(FadeTo(Kaban, 0f, 1));
        StartCoroutine(FadeTo(Medved, 0f, 1));
        StartCoroutine(FadeTo(Volk, 0f, 1));

        Transform princT = Princ.transform;
        for (int i = 0; i < princT.childCount; i++)
        {
            GameObject child = princT.GetChild(i).gameObject;
            StartCoroutine(FadeTo(child, 0f, 1));
        }

        foreach (var s in Swords)
        {
            StartCoroutine(FadeTo(s, 0f, 1));
        }

        foreach (var k in Kusti)
        {
            StartCoroutine(FadeTo(k, 0f, 1));
        }
    }

    /// <summary>
    /// Destroy here removes the CinderellaPlayer components held in the lowercase fields, not the
    /// GameObjects, and the maze-object components remove themselves through SelfDestroy. Clearing
    /// isInitialized makes the next StartGame add fresh components and rebuild the cells. The final
    /// StopAllCoroutines ends fades still running on the other objects.
    /// </summary>
    private void FinishGame()
    {
        Destroy(princ);
        Destroy(medved);
        Destroy(kaban);
        Destroy(volk);

        foreach (var sw in swordsMO)
        {
            sw.SelfDestroy();
        }
        foreach (var ku in kustiMO)
        {
            ku.SelfDestroy();
        }
        princMO.SelfDestroy();
        medvedMO.SelfDestroy();
        kabanMO.SelfDestroy();
        volkMO.SelfDestroy();
        isInitialized = false;
        isPlayersInited = false;
        lastBeast = false;

        isHalfWayPlayed = false;
        swordCollected = 0;
        isSwordInHands = false;
        princSwordAnim.SetIdle(0);
        kustiDestroyed = 0;
        kustiDestroyTapCount = 0;

        mechVzyatCounter = 0;
        preKustiCounter = 0;
        zverUbitCounter = 0;

        // Restores the scales recorded in MainInitialization, so the objects start the next
        // session at their first size.
        Princ.transform.localScale = princInitialScale;
        Kaban.transform.localScale = kabanInitialScale;
        Medved.transform.localScale = medvedInitialScale;
        Volk.transform.localScale = volkInitialScale;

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

        // The speech methods add a new AudioSource to Princ when none is present, so removing it
        // here is undone on the next line played.
        Destroy(Princ.audio);

        isClosed = true;
        SetMazeAcive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// All five objects and both arrays are used without null checks, so each must be assigned.
    /// </summary>
    private void SetMazeAcive(bool state)
    {
        MazeBg.SetActive(state);
        Princ.SetActive(state);
        Kaban.SetActive(state);
        Medved.SetActive(state);
        Volk.SetActive(state);

        foreach (var s in Swords)
        {
            s.SetActive(state);
        }

        foreach (var k in Kusti)
        {
            k.SetActive(state);
        }
    }

    /// <summary>
    /// Worked index: cell (2,5) reads cellsDatas[2 * 8 + 5] = entry 21, the START entry. Gate cells
    /// are closed as they are created, and the other cells keep the default state set by the
    /// CinderellaCell constructor.
    /// </summary>
    private void MainInitialization()
    {
        map = new CinderellaMap(mazeWidth, mazeHeight, mazeCellSize);
        cellsMap = new CinderellaCell[mazeHeight, mazeWidth];

        // These grid positions must match those in RestartGame and the start indexes given in
        // InitPlayers.
        Princ.transform.localPosition = map.GetPosition(5, 0, -0.2f);
        Kaban.transform.localPosition = map.GetPosition(3, 3, -0.2f);
        Medved.transform.localPosition = map.GetPosition(0, 0, -0.2f);
        Volk.transform.localPosition = map.GetPosition(0, 3, -0.2f);

        // Recorded after positioning and before any show or hide. These writes replace whatever
        // values the inspector held.
        princInitialScale = Princ.transform.localScale;
        kabanInitialScale = Kaban.transform.localScale;
        medvedInitialScale = Medved.transform.localScale;
        volkInitialScale = Volk.transform.localScale;

        swordsMO = new CinderellaMazeObject[Swords.Length];
        kustiMO = new CinderellaMazeObject[Kusti.Length];

        for (int i = 0; i < mazeHeight; i++)
        {
            for (int j = 0; j < mazeWidth; j++)
            {
                var cell = new CinderellaCell(cellsDatas[i * mazeWidth + j].CellType,
                                              cellsDatas[i * mazeWidth + j].MazeObjectType,
                                              new MazeTypes.Index(i, j),
                                              cellsDatas[i * mazeWidth + j].GateIndex,
                                              cellsDatas[i * mazeWidth + j].PreGateIndex);
                cellsMap[i, j] = cell;

                if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.GATE)
                {
                    cellsMap[i, j].Close();
                }
            }
        }

        if (Princ != null)
        {
            princ = Princ.AddComponent<CinderellaPlayer>();
            princMO = Princ.AddComponent<CinderellaMazeObject>();
            princMO.particleEffect = showParticleEffect;

            // PrincMoveFinished receives each completed prince move. Each beast's Catched event
            // goes to the shared BeastCatchedPrinc, which receives the beast that fired it.
            princ.MoveFinished += PrincMoveFinished;
        }

        if (Kaban != null)
        {
            kaban = Kaban.AddComponent<CinderellaPlayer>();
            kabanMO = Kaban.AddComponent<CinderellaMazeObject>();
            kabanMO.particleEffect = showParticleEffect;
            kabanMO.bloodEffect = bloodParticleEffect;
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

        if (Volk != null)
        {
            volk = Volk.AddComponent<CinderellaPlayer>();
            volkMO = Volk.AddComponent<CinderellaMazeObject>();
            volkMO.particleEffect = showParticleEffect;
            volkMO.bloodEffect = bloodParticleEffect;
            volk.Catched += BeastCatchedPrinc;
        }

        for (int i = 0; i < Swords.Length; i++)
        {
            swordsMO[i] = Swords[i].AddComponent<CinderellaMazeObject>();
            swordsMO[i].particleEffect = showParticleEffect;
        }

        for (int i = 0; i < Kusti.Length; i++)
        {
            kustiMO[i] = Kusti[i].AddComponent<CinderellaMazeObject>();
            kustiMO[i].particleEffect = showParticleEffect;
            kustiMO[i].bloodEffect = greenParticleEffect;
        }
    }

    /// <summary>
    /// Runs two seconds after the fade-in, and only when all four player components exist. Each
    /// beast gets its placement cell as the first index, then a second index and 1.2f, before it
    /// starts catching the prince. isPlayersInited is set near the end, so input stays ignored
    /// until this point.
    /// </summary>
    private void InitPlayers()
    {
        if (princ != null && kaban != null && medved != null && volk != null)
        {
            princ.Init(map, cellsMap);
            kaban.Init(map, cellsMap, new MazeTypes.Index(3, 3), new MazeTypes.Index(1, 7), 1.2f);
            medved.Init(map, cellsMap, new MazeTypes.Index(0, 0), new MazeTypes.Index(3, 2), 1.2f);
            volk.Init(map, cellsMap, new MazeTypes.Index(0, 3), new MazeTypes.Index(0, 6), 1.2f);

            kaban.StartCatching(this.princ);
            medved.StartCatching(this.princ);
            volk.StartCatching(this.princ);

            if (princEyesAnim != null)
                princ.eyesAnimation = princEyesAnim;

            if (princMouthAnim != null)
                princ.mouthAnimation = princMouthAnim;

            princSwordAnim.SetIdle(0);

            princEyesAnim.ResetAnimation();
            princMouthAnim.Hide();

            StartCoroutine(princEyesAnim.AnimateForATime(-1f));

            isPlayersInited = true;

            PlayIntroSound();
        }
    }

    private void ShowMazeObjects()
    {
        for (int i = 0; i < swordsMO.Length; i++)
        {
            swordsMO[i].Show(0.3f);
        }

        for (int i = 0; i < kustiMO.Length; i++)
        {
            kustiMO[i].Show(0.3f);
        }
    }

    /// <summary>
    /// StartGame passes 0.001 to make the hide effectively instant, while ShowMazeObjects always
    /// uses 0.3 s.
    /// </summary>
    private void HideMazeObjects(float time)
    {
        for (int i = 0; i < swordsMO.Length; i++)
        {
            swordsMO[i].Hide(time);
        }

        for (int i = 0; i < kustiMO.Length; i++)
        {
            kustiMO[i].Hide(time);
        }
    }

    /// <summary>
    /// The fade runs from the material's current _TintColor alpha to targetAlpha over time seconds.
    /// It changes only the alpha and keeps the colour channels as they were read.
    /// </summary>
    private IEnumerator FadeTo(GameObject target, float targetAlpha, float time, Action onComplete = null)
    {
        // Leaving here also skips onComplete, so a callback passed for an object without this
        // property never runs.
        if (target.renderer == null || !target.renderer.material.HasProperty("_TintColor"))
            yield break;

        Color tempColor = target.renderer.material.GetColor("_TintColor");
        float originAlpha = tempColor.a;
        float originalTime = time;

        while (time >= 0)
        {
            // The weight time / originalTime falls from 1 toward 0, so alpha moves from the
            // original value to the target. Example: origin 0, target 1 and time 1, with 0.25 s
            // elapsed, gives Lerp(1, 0, 0.75) = 0.25. The loop ends once time goes below zero, so
            // the last value written can fall short of the target by one frame's step.
            tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime);
            target.renderer.material.SetColor("_TintColor", tempColor);

            time -= Time.deltaTime;
            yield return null;
        }

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Runs after each prince move and is given the destination cell. A PREGATE cell reached
    /// without a sword plays bush speech and stops. A KEY cell is taken only when no sword is held,
    /// so a KEY reached while holding one stays for later. Otherwise FINISH plays the outro, and
    /// the first arrival on START plays the half-way line.
    /// </summary>
    private void PrincMoveFinished(MazeTypes.Index atIndex, MazeTypes.Index fromIndex)
    {
        if (cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.PREGATE && isSwordInHands == false)
        {
            PlayPreKustiSound();
            return;
        }

        if (isSwordInHands == false && cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.KEY)
        {
            cellsMap[atIndex.i, atIndex.j].MazeObjectType = MazeTypes.MazeObjectType.SIMPLE;
            // Swords are hidden in array order by swordCollected, not by the cell they stand on.
            // The third pickup hides Swords[2].
            swordsMO[swordCollected].Hide(0.1f);
            isSwordInHands = true;
            PlaySound(mechVzyat);
            // The speech line is delayed one second so the pickup effect, which plays on the
            // separate effects source, starts first.
            Invoke("PlayVzyalMechSound", 1f);
            if (isHintShowed == false)
            {
                hint.Show();
                isHintShowed = true;
            }

            princSwordAnim.SetIdle(1);
            swordCollected++;
        }
        else if (cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.FINISH)
        {
            PlayOutroSound();
        }
        else if (cellsMap[atIndex.i, atIndex.j].MazeObjectType == MazeTypes.MazeObjectType.START && isHalfWayPlayed == false)
        {
            PlayHalfPath();
            isHalfWayPlayed = true;
        }
    }

    /// <summary>
    /// A catch kills the beast only if a sword is held, the swing is running or ended within 0.3 s,
    /// and the prince faces the beast or is level with it horizontally. Every other catch calls
    /// RestartGame.
    /// </summary>
    private void BeastCatchedPrinc(CinderellaPlayer beast)
    {
        var princPos = princ.Position;
        var princIndex = map.PositionToMatrix(princPos.x, princPos.y);
        var beastPos = beast.Position;
        var beastIndex = map.PositionToMatrix(beastPos.x, beastPos.y);

        iOSBinding.instance.Log(princIndex.j + "  " + beastIndex.j);

        if (isSwordInHands)
        {
            if (princSwordAnim.isAnimating || Time.time - princSwordAnim.timeAfterAnimationPlayed <= 0.3f)
            {
                // Example: the prince at x 2.0 and a beast at x 1.5 with orientation LEFT passes
                // the first test. A gap under 0.1 passes whichever way the prince faces.
                if ((princ.transform.position.x > beast.transform.position.x && princ.playerOrientation == MazeTypes.Direction.LEFT ||
                     princ.transform.position.x < beast.transform.position.x && princ.playerOrientation == MazeTypes.Direction.RIGHT ||
                     Mathf.Abs(princ.transform.position.x - beast.transform.position.x) < 0.1))
                {
                    iOSBinding.instance.LogError("BeastCatchedPrinc");
                    // Stopping the beast's coroutines stops its chasing, so it cannot raise
                    // another catch while it hides.
                    beast.StopAllCoroutines();
                    var mob = beast.gameObject.GetComponent<CinderellaMazeObject>();
                    mob.HideWithBlood(0.3f);
                    
                    isSwordInHands = false;
                    princSwordAnim.SetIdle(0);

                    if (mob == kabanMO) PlaySound(kabanUbit);
                    else if (mob == medvedMO) PlaySound(medvedUbit);
                    else if (mob == volkMO)
                    {
                        lastBeast = true;
                        PlaySound(volkUbit);
                    }

                    // The kill line is delayed one second behind the kill effect. After the Volk
                    // kill, lastBeast makes that call play nothing.
                    Invoke("PlayUbilZveryaSound", 1f);
                    return;
                }
            }
        }

        RestartGame();
    }

    /// <summary>
    /// Puts every character back on its start cell and resets the cells, the sword and bush
    /// progress and the speech counters. All swords, bushes and beasts are then shown again, and
    /// the beasts restart patrolling and catching.
    /// </summary>
    private void RestartGame()
    {
        princ.ResetAtPosition(map.GetPosition(5, 0, -0.2f));
        kaban.ResetAtPosition(map.GetPosition(3, 3, -0.2f));
        medved.ResetAtPosition(map.GetPosition(0, 0, -0.2f));
        volk.ResetAtPosition(map.GetPosition(0, 3, -0.2f));

        for (int i = 0; i < mazeHeight; i++)
        {
            for (int j = 0; j < mazeWidth; j++)
            {
                if (cellsDatas[i * mazeWidth + j].MazeObjectType == MazeTypes.MazeObjectType.GATE)
                {
                    cellsMap[i, j].Close();
                    // IsVisited is cleared only on gate cells, and all other cells keep their
                    // visited state across restarts.
                    cellsMap[i, j].IsVisited = false;
                }
                // Copying the type back for every cell undoes the KEY to SIMPLE change made on
                // pickup and the PREGATE and GATE to SIMPLE change made when a bush is cleared.
                cellsMap[i, j].MazeObjectType = cellsDatas[i * mazeWidth + j].MazeObjectType;
            }
        }

        mechVzyatCounter = 0;
        preKustiCounter = 0;
        zverUbitCounter = 0;

        ShowMazeObjects();

        swordCollected = 0;
        isSwordInHands = false;
        princSwordAnim.SetIdle(0);
        kustiDestroyed = 0;
        kustiDestroyTapCount = 0;
        isHalfWayPlayed = false;
        lastBeast = false;

        kabanMO.Show(0.3f);
        medvedMO.Show(0.3f);
        volkMO.Show(0.3f);
        kaban.StartPatrol();
        volk.StartPatrol();
        medved.StartPatrol();
        kaban.StartCatching(princ);
        volk.StartCatching(princ);
        medved.StartCatching(princ);
    }

    /// <summary>
    /// Returns UNKNOWN unless the point is more than half a cell from the player on some axis, and
    /// otherwise picks the axis with the larger gap. Example: cellSize 1, touch (1.7, 0.2) and
    /// player (1, 0) give dx 0.7 &gt; 0.5 and dx &gt; dy, so the result is RIGHT.
    /// </summary>
    public static MazeTypes.Direction GetDragDirection(Vector3 touchPoint, Vector3 playerPosition, float cellSize)
    {
        MazeTypes.Direction direction = MazeTypes.Direction.UNKNOWN;

        float dx = 0;
        float dy = 0;

        dx = Mathf.Abs(touchPoint.x - playerPosition.x);
        dy = Mathf.Abs(touchPoint.y - playerPosition.y);

        if (dx > cellSize / 2f || dy > cellSize / 2f)
        {
            // When dx equals dy the vertical branch is chosen.
            if (dx > dy)
            {
                if (playerPosition.x > touchPoint.x)
                {
                    direction = MazeTypes.Direction.LEFT;
                }
                else
                {
                    direction = MazeTypes.Direction.RIGHT;
                }
            }
            else
            {
                if (playerPosition.y > touchPoint.y)
                {
                    direction = MazeTypes.Direction.DOWN;
                }
                else
                {
                    direction = MazeTypes.Direction.UP;
                }
            }
        }
        else
        {
            direction = MazeTypes.Direction.UNKNOWN;
        }

        return direction;
    }

    /// <summary>
    /// The index wraps before use, so with three clips a fourth call plays clip 0 again. Each
    /// speech method stops Princ's current line, unloads the previous clip, loads and plays the new
    /// one, and runs the mouth animation for the clip's length.
    /// </summary>
    private void PlayPreKustiSound()
    {
        if (preKustiCounter >= preKustiSounds.Length)
        {
            preKustiCounter = 0;
        }

        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(preKustiSounds[preKustiCounter]) as AudioClip;

        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));

        preKustiCounter++;
    }

    /// <summary>
    /// The same cycle as PlayPreKustiSound, applied to the pickup lines.
    /// </summary>
    private void PlayVzyalMechSound()
    {
        if (mechVzyatCounter >= vzyalMechSounds.Length)
        {
            mechVzyatCounter = 0;
        }

        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(vzyalMechSounds[mechVzyatCounter]) as AudioClip;
        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));

        mechVzyatCounter++;
    }

    /// <summary>
    /// Unlike the other two counters, this one never wraps, so each kill line plays at most once
    /// per round.
    /// </summary>
    private void PlayUbilZveryaSound()
    {
        // Once every line has been played, or the flagged beast has been killed, nothing plays.
        if (zverUbitCounter >= ubilZveryaSounds.Length || lastBeast == true)
        {
            return;
        }

        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(ubilZveryaSounds[zverUbitCounter]) as AudioClip;

        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));

        zverUbitCounter++;
    }

    /// <summary>
    /// Effects use this object's own AudioSource, so they never cut off the prince's speech. Each
    /// new effect does stop the previous effect, though.
    /// </summary>
    private void PlaySound(string soundName)
    {
        if (gameObject.GetComponent<AudioSource>() == null)
            gameObject.AddComponent<AudioSource>();

        gameObject.audio.Stop();
        if (sfxSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);

        sfxSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;
        gameObject.audio.clip = sfxSound;
        gameObject.audio.Play();
    }

    /// <summary>
    /// Plays the single half-way line. PrincMoveFinished and isHalfWayPlayed limit it to the first
    /// arrival on START in each round.
    /// </summary>
    private void PlayHalfPath()
    {
        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(princOnHalfWay) as AudioClip;

        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));
    }

    /// <summary>
    /// Plays the single intro line, called from InitPlayers once the players can move.
    /// </summary>
    private void PlayIntroSound()
    {
        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(princIntroSound) as AudioClip;

        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));
    }

    /// <summary>
    /// Besides the speech, the prince's movement is paused for the length of the clip. Played is
    /// invoked when the clip ends.
    /// </summary>
    private void PlayOutroSound()
    {
        if (Princ.GetComponent<AudioSource>() == null)
            Princ.AddComponent<AudioSource>();

        Princ.audio.Stop();
        if (speechSound != null)
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);

        speechSound = AssetBundleManager2.instance.LoadResouce(princOutroSound) as AudioClip;

        Princ.audio.clip = speechSound;
        Princ.audio.Play();

        princMouthAnim.ResetAnimation();
        princ.PauseMove(speechSound.length);
        StartCoroutine(princMouthAnim.AnimateForATime(speechSound.length));

        Invoke("Played", speechSound.length);
    }

    /// <summary>
    /// Restarts the swing animation from its start. BeastCatchedPrinc reads the animation's
    /// isAnimating and timeAfterAnimationPlayed to decide whether a catch becomes a kill.
    /// </summary>
    private void AnimateSword()
    {
        StopCoroutine(princSwordAnim.Animate());
        princSwordAnim.ResetAnimate();
        StartCoroutine(princSwordAnim.Animate());
    }
}
