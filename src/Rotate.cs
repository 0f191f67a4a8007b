/*
 * Runs one star-picture puzzle: dragging rotates the object named Box, and the level is won when
 * its local Euler x and y both come within 4 degrees of zero, or, on tale 0 levels 0 and 1, when
 * the dragged tutPoint reaches tutPlaced. Update turns mouse deltas into xDeg and yDeg, applies
 * them as small rotations, keeps the box coasting after release, and calls Check, which calls win
 * to pay coins and write progress to the Statistics table in SQLite. After a win Update blinks the
 * line material twice and invokes nextLevel, which slides in the coin panel; the next, rest and
 * help handlers then chain tweens to advance, restart or preview the solution. Much of the state
 * is static and shared with StarDustScene and LevelScroller, so cameraReturns and the in-place
 * advance and restart paths clear xDeg, yDeg, d1, dragging, colCount and levelComplete together.
 */
using UnityEngine;
using static GameKit;

public class Rotate : MonoBehaviour
{
    public GameObject levelSc;
    public GKObject rest;
    public GKObject whitePixel;
    public GKObject back;
    public GKObject next;
    public GKObject coin;
    public GKObject coins;
    public GKObject help;
    public GKObject littleCoin;
    public GKObject tutPoint;
    public GKObject plane;
    public GKObject tutPlaced;
    public GKObject tutLine;
    public GKObject pixel;
    public GKObject fallingStar;
    public GKObject glow;
	public GKObject starLine;
	public GameObject plane2;

    /// <summary>
    /// Per-frame rotation input: while nonzero, the box yaws by -xDeg*0.03 and pitches by yDeg*0.03
    /// degrees each frame. Dragging sets them from the mouse delta times speed; after release they
    /// decay toward zero.
    /// </summary>
    public static float xDeg = 0.0f;
    public static float yDeg = 0.0f;

    private Transform _cachedTransform;
    private Vector2 start;
    private Vector2 finish;

    private bool helpMove = false;

    private float varSpeed = 0;
    /// <summary>
    /// Per-frame decrement for xDeg and yDeg while coasting, set at release to one fifteenth of the
    /// value then held, so the spin stops after about 15 frames.
    /// </summary>
    private float xSpeed = 0;
    private float ySpeed = 0;
    public float tiltAngle = 90.0f;
    public float smooth = 2.0f;
    private float colorAlpha;
    private float rotX;
    private float rotY;
    /// <summary>
    /// Matching decrement for the tutorial offset d1, one fifteenth of d1 at release.
    /// </summary>
    private float tutSpeedX;
    private float tutSpeedY;
    /// <summary>
    /// Screen-pixel margin kept between tutPoint and each screen edge, measured once in Start from
    /// the point's mesh width.
    /// </summary>
    private float sizeTut;

    /// <summary>
    /// Plays a one-shot sound by path and skips empty paths; each call builds a new CoreAudio bound
    /// to this game object with looping off.
    /// </summary>
    protected void ClickMusic(string path)
    {
        if (path != string.Empty)
        {
            CoreAudio music = new CoreAudio();
            music.AudioLoop = false;
            music.Load(path, gameObject, false);
            music.Play();
        }
    }

    /// <summary>
    /// While true, Update returns at once, so no input, blink or win logic runs; the next tap sets
    /// it when leaving to the level scroller.
    /// </summary>
    public static bool isScroll = true;
    /// <summary>
    /// Set by win; switches Update from input handling to the post-win blink and statistics pass,
    /// and gates nextLevel.
    /// </summary>
    public static bool levelComplete = false;
    public static bool dragging = false;
    public static bool winIsOpen = false;
    /// <summary>
    /// False while the box coasts after a release, and initially until the first frame finds no
    /// spin; set true on press and once xDeg and yDeg have both decayed to zero.
    /// </summary>
    private bool move = false;
    private bool easy = false;
    /// <summary>
    /// True on tutorial levels; drags then move tutPoint by the raycast delta d1 and keep it inside
    /// the sizeTut margin instead of bounding the pitch.
    /// </summary>
    public static bool tutorial = false;
    /// <summary>
    /// Set while the restart fly-out runs, so a pending nextLevel invoke does nothing until
    /// cameraReturns clears it.
    /// </summary>
    private bool restarting = false;

    /// <summary>
    /// When true, the next held frame only records the drag start; set again on release and on each
    /// reset so a new drag does not rotate by the distance from the previous touch.
    /// </summary>
    public static bool first = true;
    private bool changeX = false;
    private bool changeY = false;
    public static bool allPassed = false;
    public static bool nextTap = false;
    public static bool allNormal = false;

    public static float childColor;
    /// <summary>
    /// Time of the last reset or help tap; Update fades in the help button 20 seconds later.
    /// </summary>
    public static float startTime;

    /// <summary>
    /// Stage of the post-win blink: stages 0 to 3 fade line alpha down to 0.3 and up to 0.9 twice,
    /// stage 4 invokes nextLevel once and is bumped to 5 so it never fires again.
    /// </summary>
    public static int colCount = 0;

    private DataTable dt;
    private SqliteDatabase sqlDB;
    private string query;
    private string st;

    /// <summary>
    /// Shared material whose alpha shows the constellation lines; on difficulty 0 setAlfa drives
    /// it, otherwise it stays at 0.5 until a win sets it to 1.
    /// </summary>
    public Material matForLines;
    public Material matForStars;
    public Camera CameraDust;
    public Camera GUICamera;

    /// <summary>
    /// Three coins shown one after another on non-zero difficulty; indices 0 to 2 are used.
    /// </summary>
    public GKObject[] littleCoins;
    private Vector3 firstPos;
    private Vector3 lastPos;
    private Vector3 tutPointPos;
    private Vector3 tutPlacePos;

    public Texture imagePoint;
    public Texture imageLines;
    /// <summary>
    /// Highlight children hidden while the matching coin pops; subCoin1 needs index 0 and subCoin3
    /// indices 0 to 2.
    /// </summary>
    public GKObject[] subCoin1;
    public GKObject[] subCoin3;

    private RaycastHit hit1;
    private Vector3 position;
    private Vector3 position1;

    /// <summary>
    /// Screen positions of tutPoint and tutPlaced, set by setTutorial through Camera.main.
    /// </summary>
    public static Vector3 t1;
    public static Vector3 t2;
    public static Vector3 activePoint;
    /// <summary>
    /// Tutorial offset added to tutPoint: during a drag the world-space move since the previous
    /// frame, while coasting a decaying copy of it.
    /// </summary>
    public static Vector3 d1;

    /// <summary>
    /// Parallel arrays indexed by a random path number 0 to 4 in win, so each needs at least five
    /// entries.
    /// </summary>
    public Vector2[] startPoint;
    public Vector2[] finishPoint;
    public float[] starAngle;
    private int numOfPath;
    public AlertWin alertWin;

    /// <summary>
    /// Accumulated pitch from drags and coasting, kept strictly between -160 and 160; setAlfa uses
    /// it in place of the box x angle.
    /// </summary>
    public static float rotation = 0;

    public string slideSound;
    public string btnClickSound;
    public string star1;
    public string star2;
    public string star3;
    public string shining;

    /// <summary>
    /// Scale from mouse pixels to rotation input before the 0.03 factor; Start raises it to 4 when
    /// isRetina is false.
    /// </summary>
    public static float speed = 2;

    /// <summary>
    /// Runs as the iTween oncomplete of the rest fly-out to z -100: clears the puzzle state, asks
    /// StarDustScene for a new start rotation, resets line alpha for the difficulty, flies the dust
    /// camera back to z 0 and re-enables back and next.
    /// </summary>
    private void cameraReturns()
    {
        first = true;
        levelComplete = false;
        xDeg = 0;
        yDeg = 0;
        d1 = Vector3.zero;
        dragging = false;
        colCount = 0;
        StarDustScene.GenerateRotation();

        // On difficulty 0 alpha starts at 0 and setAlfa immediately replaces it from the new
        // orientation; otherwise the lines stay at half alpha.
        Color colLines = matForLines.color;
        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
        {
            colLines.a = 0;
            matForLines.color = colLines;
            setAlfa();
        }
        else
        {
            colLines.a = 0.5f;
            matForLines.color = colLines;
        }

        LevelScroller.showHalo = true;

        iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0.0f));
        restarting = false;
        back.collider.enabled = true;
        next.collider.enabled = true;
    }

    /// <summary>
    /// Places the tutorial point, line and target, with one layout for level 0 and another for
    /// every other level; d1 is cleared first so no leftover offset moves the point on the next
    /// frame.
    /// </summary>
    private void setTutorial()
    {
        d1 = Vector3.zero;
        if (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 0)
        {
            tutPoint.transform.position = new Vector3(0.76f, -2.53f, -2);
            tutLine.transform.position = new Vector3(2, -1.18f, -1.5f);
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
        // These screen positions go through Camera.main, while the drag and clamp code uses
        // GUICamera.
        t1 = Camera.main.WorldToScreenPoint(tutPoint.transform.position);
        t2 = Camera.main.WorldToScreenPoint(tutPlaced.transform.position);
    }

    /// <summary>
    /// Measures the tutorial margin, gives plane2 a large collider for drag raycasts, parks the
    /// dust camera, wires the help, next and rest handlers, and caches the Box transform that all
    /// rotation code reads.
    /// </summary>
    void Start()
    {
        // sizeTut is the screen-x distance from tutPoint's centre to a point a quarter of its mesh
        // width to the left, taken through GUICamera. Example: a mesh 1 unit wide spanning 200
        // pixels gives sizeTut 50.
        sizeTut = GUICamera.WorldToScreenPoint(tutPoint.transform.position).x - GUICamera.WorldToScreenPoint(new Vector3(tutPoint.transform.position.x - tutPoint.mesh.bounds.size.x/4, tutPoint.transform.position.y, tutPoint.transform.position.z)).x;
        // position1 is the world point of the previous drag frame; tutorial drags subtract it from
        // the new raycast hit to get d1.
        position1 = tutPoint.transform.position;
        // A 2048-wide box collider gives screen rays from GUICamera something to hit, so Raycast
        // against plane2 turns a touch into a world point.
        plane2.AddComponent<BoxCollider>().size = new Vector2(2048, 2048);

        // The camera starts pulled back at z -100; cameraReturns and the next tap bring it to z 0.
        CameraDust.transform.position = new Vector3(0, 0, -100);

        if (Singleton<iOSBinding>.instance.isRetina() == false)
        {
            speed = 4;
        }

        startTime = Time.time;

        // Acts only when no preview is running: saves the current angles for returnBack, resets
        // the drag start and starts helpRotate. When z exceeds 10 the Euler triple is in its
        // flipped form, so x is mirrored about 270 and y shifted by 180; example x 300, y 200
        // gives rotX 240, rotY 20.
        help.onTap += delegate
        {
            ClickMusic(btnClickSound);
            if (helpMove == false)
            {
                startTime = Time.time;

                rotX = _cachedTransform.eulerAngles.x;
                rotY = _cachedTransform.eulerAngles.y;
                if (_cachedTransform.eulerAngles.z > 10)
                {
                    rotX = 270 - (_cachedTransform.eulerAngles.x - 270);
                    rotY = _cachedTransform.eulerAngles.y - 180;
                }

                first = true;
                helpMove = true;
                helpRotate();
            }
        };

        // All three buttons are disabled first so repeated taps cannot start overlapping tween
        // chains; nextTap blocks reentry and is cleared when a panel drop ends.
        next.onTap += delegate
        {
            Singleton<iOSBinding>.instance.Log("/// Next tap");
            ClickMusic(btnClickSound);
            next.collider.enabled = false;
            rest.collider.enabled = false;
            back.collider.enabled = false;
            if (nextTap == false)
            {
                nextTap = true;
                Singleton<iOSBinding>.instance.Log("/// all passed 1");
                // Final level of the last tale complete, allHard set and the Give20 key present:
                // only allPassed is raised, and no button collider is turned back on in this
                // branch.
                if (((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == StarDustScene.levels.Count - 1) && (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 5) && (levelComplete == true) && (allHard == true)) && (Singleton<BookStorePrefs>.instance.HasKey("Give20") == true))
                {
                    Singleton<iOSBinding>.instance.Log("/// all passed");
                    allPassed = true;
                }
                else
                {
                    Singleton<iOSBinding>.instance.Log("=================== StarDustScene.levels.Count = " + StarDustScene.levels.Count);
                    // Leaving to the scroller: either the final level is complete, or a level is
                    // complete and Update stored LastHard as 1.
                    if (((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == StarDustScene.levels.Count - 1) && (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 5) && (levelComplete == true)) || ((levelComplete == true) && (Singleton<BookStorePrefs>.instance.GetInt("LastHard") == 1)))
                    {
                        // Setting isScroll stops Update at once, so the box no longer reacts while
                        // the panel animates away.
                        isScroll = true;
                        Singleton<iOSBinding>.instance.Log("/// Next tap 1");
                        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                        {
                            // Chain: fade next out after a 0.5 s delay, drop the coin panel to y
                            // -10, hide the little coin, fade the dark pixel, then fade rest and
                            // back and either open an alert or show the level scroller.
                            Tween.OpacityTo(next, "to", 0, "time", 0.8f, "delay", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                Tween.MoveTo(coin, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                                {
                                    CustomFunctions.SetActiveRecursively(littleCoin.gameObject, false);
                                    Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                    {
                                        rest.collider.enabled = true;
                                        back.collider.enabled = true;
                                        CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                        Tween.OpacityTo(rest, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(rest.gameObject, false); }));
                                        Tween.OpacityTo(back, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(back.gameObject, false); }));
                                        // Each key is written before Open, so each alert is shown
                                        // only once; when neither applies, allPassed is set and
                                        // the level scroller and its dots are activated.
                                        if (allNormal && (!Singleton<BookStorePrefs>.instance.HasKey("AllEasyArePassed")))
                                        {
                                            Singleton<BookStorePrefs>.instance.SetInt("AllEasyArePassed", 1);
                                            alertWin.Open(true);
                                        }
                                        else if (allHard && (!Singleton<BookStorePrefs>.instance.HasKey("Give20")))
                                        {
                                            Singleton<BookStorePrefs>.instance.SetInt("Give20", 1);
                                            alertWin.Open(true);
                                        }
                                        else
                                        {
                                            allPassed = true;
                                            CustomFunctions.SetActiveRecursively(levelSc, true);
                                            CustomFunctions.SetActiveRecursively(LevelScroller.dotsContainer, true);
                                        }
                                    }));
                                    // These run as soon as the coin drop ends, while the pixel
                                    // fade is still playing, so next is hidden yet its collider is
                                    // enabled again for the next win.
                                    CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                    LevelScroller.showHalo = true;
                                    nextTap = false;
                                    levelComplete = false;
                                    next.collider.enabled = true;
                                }));
                            }));
                        }
                        else
                        {
                            //hard
                            Tween.OpacityTo(next, "to", 0, "time", 0.8f, "delay", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                // Same chain for the three-coin panel.
                                Tween.MoveTo(coins, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        CustomFunctions.SetActiveRecursively(littleCoins[i].gameObject, false);
                                    }
                                    Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                    {
                                        CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                        rest.collider.enabled = true;
                                        back.collider.enabled = true;
                                        Tween.OpacityTo(rest, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(rest.gameObject, false); }));
                                        Tween.OpacityTo(back, "to", 0, "time", 0.5f, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(back.gameObject, false); }));
                                        if (allNormal && (!Singleton<BookStorePrefs>.instance.HasKey("AllEasyArePassed")))
                                        {
                                            Singleton<BookStorePrefs>.instance.SetInt("AllEasyArePassed", 1);
                                            alertWin.Open(true);
                                        }
                                        else if (allHard && (!Singleton<BookStorePrefs>.instance.HasKey("Give20")))
                                        {
                                            Singleton<iOSBinding>.instance.Log("--- !BookStorePrefs.instance.HasKey(Give20)");
                                            Singleton<BookStorePrefs>.instance.SetInt("Give20", 1);
                                            alertWin.Open(true);
                                        }
                                        else
                                        {
                                            allPassed = true;
                                            CustomFunctions.SetActiveRecursively(levelSc, true);
                                            CustomFunctions.SetActiveRecursively(LevelScroller.dotsContainer, true);
                                        }
                                    }));
                                    CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                    LevelScroller.showHalo = true;
                                    nextTap = false;
                                    levelComplete = false;
                                    next.collider.enabled = true;
                                }));
                            }));
                        }
                    }
                    else
                    {
                        // Advancing in place: the panel is tweened away and the camera returns to
                        // z 0, while the code after these tweens runs straight away and rebuilds
                        // the scene.
                        Singleton<iOSBinding>.instance.Log("=== next.tap()");
                        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                        {
                            Tween.OpacityTo(next, "to", 0, "time", 0.8f, "delay", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                Tween.MoveTo(coin, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                                {
                                    CustomFunctions.SetActiveRecursively(littleCoin.gameObject, false);
                                    Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                    {
                                        CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                        rest.collider.enabled = true;
                                        back.collider.enabled = true;
                                    }));
                                    CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                    LevelScroller.showHalo = true;
                                    // Unlike the scroller paths, this path brings the dust camera
                                    // back to z 0 for the next picture.
                                    iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0.0f));
                                    nextTap = false;
                                    next.collider.enabled = true;
                                }));
                            }));
                        }
                        else
                        { //hard
                            Singleton<iOSBinding>.instance.Log("=== next.tap() 1");
                            Tween.OpacityTo(next, "to", 0, "time", 0.8f, "delay", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                Tween.MoveTo(coins, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        CustomFunctions.SetActiveRecursively(littleCoins[i].gameObject, false);
                                    }
                                    Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                    {
                                        CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                        rest.collider.enabled = true;
                                        back.collider.enabled = true;
                                    }));
                                    CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                    LevelScroller.showHalo = true;
                                    iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0.0f));
                                    nextTap = false;
                                    next.collider.enabled = true;
                                }));
                            }));
                        }

                        // Everything from here runs synchronously in the tap, while the panel
                        // tweens are still playing.
                        first = true;
                        CustomFunctions.SetActiveRecursively(help.gameObject, false);
                        startTime = Time.time;
                        // The old stars live under the Box object, and each child is destroyed
                        // before the next picture is built.
                        GameObject go = GameObject.Find("Box");
                        for (int i = 0; i < go.transform.childCount; i++)
                        {
                            Destroy(go.transform.GetChild(i).gameObject);
                        }
                        levelComplete = false;
                        xDeg = 0;
                        yDeg = 0;
                        d1 = Vector3.zero;
                        dragging = false;
                        colCount = 0;
                        // Six levels per tale, ids 0 to 5: level 5 rolls over to level 0 of the
                        // next tale, and on the last tale's level 5 neither id changes. Example:
                        // tale 1 level 5 becomes tale 2 level 0.
                        if (Singleton<BookStorePrefs>.instance.GetInt("level_id") < 5)
                        {
                            Singleton<BookStorePrefs>.instance.SetInt("level_id", Singleton<BookStorePrefs>.instance.GetInt("level_id") + 1);
                        }
                        else if (Singleton<BookStorePrefs>.instance.GetInt("tale_id") < StarDustScene.levels.Count - 1)
                        {
                            Singleton<BookStorePrefs>.instance.SetInt("level_id", 0);
                            Singleton<BookStorePrefs>.instance.SetInt("tale_id", Singleton<BookStorePrefs>.instance.GetInt("tale_id") + 1);
                        }

                        // A fresh StarDustScene on a new GameObject loads points for the
                        // CurrentPicture preference, then draws stars and lines; the line material
                        // is handed over with its alpha already set for the difficulty.
                        GameObject stars = new GameObject();
                        StarDustScene starDustScene = stars.AddComponent<StarDustScene>();
                        Color colLines = matForLines.color;
                        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                        {
                            colLines.a = 0;
                        }
                        else
                        {
                            colLines.a = 0.5f;
                        }
                        matForLines.color = colLines;

                        starDustScene.matForLines = matForLines;
                        starDustScene.GetPointsForLevel(Singleton<BookStorePrefs>.instance.GetInt("CurrentPicture"));
                        starDustScene.DrawStars();
                        starDustScene.ConnectStarsOnTheScene();
                        
                        // Tutorial mode is entered here only for tale 0 level 1 after the
                        // increment, with the point and line fading in after a 1.5 s delay.
                        if (Singleton<BookStorePrefs>.instance.GetInt("tale_id") == 0 && Singleton<BookStorePrefs>.instance.GetInt("level_id") == 1)
                        {
                            setTutorial();
                            tutorial = true;
                            CustomFunctions.SetActiveRecursively(tutPoint.gameObject, true);
                            tutPoint.opacity = 0;
                            Tween.OpacityTo(tutPoint, "to", 1, "time", 1f, "delay", 1.5f);
                            CustomFunctions.SetActiveRecursively(tutLine.gameObject, true);
                            tutLine.opacity = 0;
                            Tween.OpacityTo(tutLine, "to", 1, "time", 1f, "delay", 1.5f);
                        }
                        else
                        {
                            tutorial = false;
                        }
                        // New start rotation; on difficulty 0 setAlfa then derives line alpha from
                        // it.
                        StarDustScene.GenerateRotation();
                        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                        {
                            setAlfa();
                        }
                    }
                }
            }
        };

        // Ignored while the help preview runs or the win panel is opening. Back and next are
        // disabled first; the path taken depends on whether both coin panels are parked at y -10.
        rest.onTap += delegate
        {
            ClickMusic(btnClickSound);
            if ((helpMove == false) && (winIsOpen == false))
            {
                back.collider.enabled = false;
                next.collider.enabled = false;
                // Both panels parked means no win panel is on screen: the camera flies out to z
                // -100 and cameraReturns resets the puzzle when it arrives.
                if ((coin.transform.position.y == -10) && (coins.transform.position.y == -10))
                {
                    // Blocks a pending nextLevel from opening the win panel during the fly-out.
                    restarting = true;
                    startTime = Time.time;
                    CustomFunctions.SetActiveRecursively(help.gameObject, false);
                    LevelScroller.showHalo = false;
                    // On tale 0 levels 0 and 1 the tutorial pieces are repositioned; if the level
                    // was already won they had faded out, so their running fades are stopped and
                    // they fade in again from opacity 0.
                    if ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == 0) && ((Singleton<BookStorePrefs>.instance.GetInt("level_id") == 0) || Singleton<BookStorePrefs>.instance.GetInt("level_id") == 1))
                    {
                        setTutorial();
                        if (levelComplete == true)
                        {
                            Tween.Stop(tutLine);
                            Tween.Stop(tutPoint);
                            Singleton<iOSBinding>.instance.Log("Tween.Stop");
                            CustomFunctions.SetActiveRecursively(tutPoint.gameObject, true);
                            tutPoint.opacity = 0;
                            Tween.OpacityTo(tutPoint, "to", 1, "time", 1f, "delay", 1.5f);
                            CustomFunctions.SetActiveRecursively(tutLine.gameObject, true);
                            tutLine.opacity = 0;
                            Tween.OpacityTo(tutLine, "to", 1, "time", 1f, "delay", 1.5f);
                        }
                    }
                    // iTween calls cameraReturns by name on this game object when the move ends.
                    iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", -100, "oncomplete", "cameraReturns", "oncompletetarget", gameObject));
                }
                else
                {
                    // A panel is on screen, so the puzzle state is reset at once and the panel is
                    // tweened away; the camera returns to z 0 only if isScroll is still false when
                    // the drop ends.
                    CustomFunctions.SetActiveRecursively(help.gameObject, false);
                    startTime = Time.time;
                    first = true;
                    levelComplete = false;
                    xDeg = 0;
                    yDeg = 0;
                    d1 = Vector3.zero;
                    dragging = false;
                    colCount = 0;
                    if ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == 0) && ((Singleton<BookStorePrefs>.instance.GetInt("level_id") == 0) || Singleton<BookStorePrefs>.instance.GetInt("level_id") == 1))
                    {
                        setTutorial();
                        // Stops any fade still running on the tutorial pieces before restarting
                        // their fade-in.
                        Tween.Stop(tutLine);
                        Tween.Stop(tutPoint);
                        Singleton<iOSBinding>.instance.Log("Tween.Stop");
                        CustomFunctions.SetActiveRecursively(tutPoint.gameObject, true);
                        tutPoint.opacity = 0;
                        Tween.OpacityTo(tutPoint, "to", 1, "time", 1f, "delay", 1.5f);
                        CustomFunctions.SetActiveRecursively(tutLine.gameObject, true);
                        tutLine.opacity = 0;
                        Tween.OpacityTo(tutLine, "to", 1, "time", 1f, "delay", 1.5f);
                    }
                    StarDustScene.GenerateRotation();
                    Color colLines = matForLines.color;
                    if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                    {
                        colLines.a = 0;
                        matForLines.color = colLines;
                        setAlfa();
                    }
                    else
                    {
                        colLines.a = 0.5f;
                        matForLines.color = colLines;
                    }
                    if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                    {
                        // Unlike the next tap, this fade starts without delay.
                        Tween.OpacityTo(next, "to", 0, "time", 0.8f, "oncomplete", new TweenCallback(delegate
                        {
                            Tween.MoveTo(coin, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                CustomFunctions.SetActiveRecursively(littleCoin.gameObject, false);
                                Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                {
                                    CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                    // Back and next come back only when the pixel fade ends.
                                    back.collider.enabled = true;
                                    next.collider.enabled = true;
                                }));
                                CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                if (isScroll == false)
                                {
                                    iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0.0f));
                                    LevelScroller.showHalo = true;
                                }
                            }));
                        }));
                    }
                    else
                    {
                        Tween.OpacityTo(next, "to", 0, "time", 0.8f, "oncomplete", new TweenCallback(delegate
                        {
                            Tween.MoveTo(coins, "y", -10, "time", 0.5f, "oncomplete", new TweenCallback(delegate
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    CustomFunctions.SetActiveRecursively(littleCoins[i].gameObject, false);
                                }
                                Tween.OpacityTo(pixel, "time", 0.5f, "to", 0, "oncomplete", new TweenCallback(delegate
                                {
                                    CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
                                    back.collider.enabled = true;
                                    next.collider.enabled = true;
                                }));
                                CustomFunctions.SetActiveRecursively(next.gameObject, false);
                                if (isScroll == false)
                                {
                                    iTween.MoveTo(CameraDust.gameObject, iTween.Hash("time", 1.5f, "z", 0.0f));
                                    LevelScroller.showHalo = true;
                                }
                            }));
                        }));
                    }
                }
            }
        };

        // Box is found by name; rotation, Check and setAlfa all read this cached transform.
        _cachedTransform = GameObject.Find("Box").transform;
        levelComplete = false;
        xDeg = 0;
        yDeg = 0;
        d1 = Vector3.zero;
        dragging = false;
    }

    /// <summary>
    /// Plays the falling-star effect: the star, its glow and its trail fade in, the glow pulses,
    /// everything fades out, and the star flies to target and is deactivated on arrival.
    /// </summary>
    private void starFalls(Vector2 target)
    {
        fallingStar.opacity = 0;
        glow.opacity = 0;
		starLine.opacity = 0;

        // Random.Range with int bounds excludes the maximum, so size is 0 to 5 and color 0 to 3;
        // size 4 gives scale 1.0 and color 2 gives peak opacity 0.9.
        int size = Random.Range(0, 6);
        int color = Random.Range(0, 4);
        CustomFunctions.SetActiveRecursively(fallingStar.gameObject, true);
        fallingStar.transform.localScale = new Vector3(0.6f + 0.1f * size, 0.6f + 0.1f * size, 1);
        Tween.OpacityTo(fallingStar, "to", 0.7f + 0.1f * color, "time", 1);
        // The glow rises in 0.5 s, drops in 0.4 s, rises in 0.4 s, then glow, trail and star fade
        // over 0.4 s, about 1.7 s in all.
        Tween.OpacityTo(glow, "to", 0.7f + 0.1f * color, "time", 0.5f, "oncomplete", new TweenCallback(delegate
        {
            Tween.OpacityTo(glow, "to", 0, "time", 0.4f, "oncomplete", new TweenCallback(delegate
            {
                Tween.OpacityTo(glow, "to", 0.7f + 0.1f * color, "time", 0.4f, "oncomplete", new TweenCallback(delegate
                {
                    Tween.OpacityTo(glow, "to", 0, "time", 0.4f);
					Tween.OpacityTo(starLine, "to", 0, "time", 0.4f);
                    Tween.OpacityTo(fallingStar, "to", 0, "time", 0.4f);
                }));
            }));
        }));
		Tween.OpacityTo(starLine, "to", 0.7f + 0.1f * color, "time", 1); 

        // The move lasts 2.5 s, longer than the fades, and deactivates the star at its end.
        Tween.MoveTo(fallingStar, "time", 2.5, "x", target.x, "y", target.y, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(fallingStar.gameObject, false); }));
    }
	
	/// <summary>
	/// Recomputed from Statistics after a win on difficulty 1 or on the final level; the next tap
	/// reads it to choose the all-passed and alert paths.
	/// </summary>
	public static bool allHard = true;
	/// <summary>
	/// Keeps LastHard to one write per win; win resets it.
	/// </summary>
	private bool lastHardSet = false;

    /// <summary>
    /// Each frame while not scrolling: shows help after 20 s idle, then either handles dragging and
    /// coasting before a win, or runs the post-win statistics scan, straightening and line blink.
    /// </summary>
    void Update()
    {
        if (isScroll == true)
        {
            return;
        }
        // Help fades in once 20 s have passed since startTime, except in tutorial mode or after a
        // win; the activeInHierarchy test keeps the fade from restarting each frame.
        if ((tutorial == false) && (!help.gameObject.activeInHierarchy) && ((Time.time - startTime) > 20) && (levelComplete == false))
        {
            //help
            CustomFunctions.SetActiveRecursively(help.gameObject, true);
            help.opacity = 0;
            Tween.OpacityTo(help, "time", 0.5f, "to", 1);
        }
        if (levelComplete == false)
        {
            if (helpMove == false)
            {
                // A press starts dragging and sets move, so the coasting block below is skipped.
                if (Input.GetMouseButtonDown(0))
                {
                    dragging = true;
                    move = true;
                }
                // Coasting block: runs each frame while move is false, which after start-up
                // happens only after a release that left spin.
                if (move == false)
                {
                    // Tutorial coasting clamps the point: if the next offset would bring it within
                    // sizeTut + 5 pixels of an edge, that axis of d1 is cleared, the matching
                    // angle is set from how far the point is past the margin, changeX or changeY
                    // is raised, and the point snaps onto the margin line.
                    if (tutorial == true)
                    {
                        tutPointPos = tutPoint.transform.position + d1;
                        if (GUICamera.WorldToScreenPoint(tutPointPos).x < sizeTut + 5)
                        {
                            d1 = new Vector3(0, d1.y, 0);
                            xDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x - sizeTut) * speed;
                            changeX = true;
                            tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).y, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                        }
                        if (GUICamera.WorldToScreenPoint(tutPointPos).x > Screen.width - sizeTut - 5)
                        {
                            d1 = new Vector3(0, d1.y, 0);
                            xDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x - Screen.width + sizeTut) * speed;
                            changeX = true;
                            tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(Screen.width - sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).y, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                        }
                        if (GUICamera.WorldToScreenPoint(tutPointPos).y < sizeTut + 5)
                        {
                            d1 = new Vector3(d1.x, 0, 0);
                            yDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).y - sizeTut) * speed;
                            changeY = true;
                            tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x, sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                        }
                        if (GUICamera.WorldToScreenPoint(tutPointPos).y > Screen.height - sizeTut - 5)
                        {
                            d1 = new Vector3(d1.x, 0, 0);
                            yDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).y - Screen.height + sizeTut) * speed;
                            changeY = true;
                            tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x, Screen.height - sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                        }
                    }
                    else
                    {
                        // Outside the tutorial the pitch is bounded: rotation plus the coming step
                        // must stay strictly between -160 and 160, else yDeg is dropped. Example:
                        // rotation 159.5 and yDeg 20 give 160.1, so the pitch stops.
                        if ((rotation + yDeg * 0.03f < 160) && (rotation + yDeg * 0.03f > -160))
                        {
                            rotation += yDeg * 0.03f;
                        }
                        else
                        {
                            yDeg = 0;
                        }
                    }
                    // Pitch turns about world x and yaw about the box's own y, each scaled by
                    // 0.03; yDeg 20 turns 0.6 degrees.
                    _cachedTransform.Rotate(new Vector3(yDeg, 0, 0) * 0.03f, Space.World);
                    _cachedTransform.Rotate(new Vector3(0, -xDeg, 0) * 0.03f, Space.Self);
                    // An edge correction is applied for one frame and then cleared.
                    if (changeX == true)
                    {
                        changeX = false;
                        xDeg = 0;
                    }
                    if (changeY == true)
                    {
                        changeY = false;
                        yDeg = 0;
                    }
                    // Decay: a value smaller than its step snaps to zero, otherwise the step is
                    // subtracted. Example: release at xDeg 30 gives xSpeed 2, so xDeg runs 28, 26
                    // and so on, reaching 0 after 15 frames.
                    if (Mathf.Abs(xDeg) < Mathf.Abs(xSpeed))
                    {
                        xDeg = 0;
                    }
                    if (Mathf.Abs(yDeg) < Mathf.Abs(ySpeed))
                    {
                        yDeg = 0;
                    }
                    if (xDeg != 0)
                    {
                        xDeg -= xSpeed;
                    }
                    if (yDeg != 0)
                    {
                        yDeg -= ySpeed;
                    }
                    // The tutorial point moves by d1, and d1 decays by its own step, cleared by
                    // the same tests as the angles.
                    if (tutorial == true)
                    {
                        tutPoint.transform.position += new Vector3(d1.x, d1.y, 0);
                        if (Mathf.Abs(xDeg) < Mathf.Abs(xSpeed))
                        {
                            d1 = new Vector3(0, d1.y, 0);
                        }
                        if (Mathf.Abs(yDeg) < Mathf.Abs(ySpeed))
                        {
                            d1 = new Vector3(d1.x, 0, 0);
                        }
                        if (xDeg != 0)
                        {
                            d1 = new Vector3(d1.x - tutSpeedX, d1.y, 0);
                        }
                        if (yDeg != 0)
                        {
                            d1 = new Vector3(d1.x, d1.y - tutSpeedY, 0);
                        }
                    }
                    // Spin has ended, so coasting stops until the next release.
                    if ((xDeg == 0) && (yDeg == 0))
                    {
                        move = true;
                    }
                }
                // Release: the next press starts fresh, and if the drag was live the decay steps
                // come from the last frame's values. A release with zero angles leaves no spin.
                if (Input.GetMouseButtonUp(0))
                {
                    dragging = false;
                    first = true;
                    if (move == true)
                    {
                        move = false;
                        if (xDeg != 0)
                        {
                            xSpeed = xDeg / 15;
                            tutSpeedX = d1.x / 15;
                        }
                        else
                        {
                            xSpeed = 0;
                            tutSpeedX = 0;
                        }
                        if (yDeg != 0)
                        {
                            ySpeed = yDeg / 15;
                            tutSpeedY = d1.y / 15;
                        }
                        else
                        {
                            ySpeed = 0;
                            tutSpeedY = 0;
                        }
                    }
                }
                // Held drag: the first frame only records the start; later frames rotate by the
                // mouse delta since the previous frame.
                if (Input.GetMouseButton(0) && dragging == true)
                {
                    position = Input.mousePosition;
                    if (first == false)
                    {
                        lastPos = Input.mousePosition;
                        if (tutorial == true)
                        {
                            // Tutorial drag moves the point by the world delta between this and
                            // the previous raycast hit, clamps it to the sizeTut margin, rotates
                            // the box and checks for a win. When the ray misses plane2 the frame
                            // is skipped and firstPos keeps its old value.
                            if (plane2.collider.Raycast(GUICamera.ScreenPointToRay(position), out hit1, Mathf.Infinity))
                            {
                                activePoint = hit1.point;
                                d1 = activePoint - position1;

                                tutPointPos = tutPoint.transform.position + d1;

                                // Example: a 10-pixel move to the right at speed 2 gives xDeg 20,
                                // a 0.6 degree yaw.
                                xDeg = (lastPos.x - firstPos.x) * speed;
                                yDeg = (lastPos.y - firstPos.y) * speed;

                                if (GUICamera.WorldToScreenPoint(tutPointPos).x - sizeTut < 0)
                                {
                                    d1 = new Vector3(0, d1.y, 0);
                                    xDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x - sizeTut) * speed;
                                    tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).y, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                                }
                                if (GUICamera.WorldToScreenPoint(tutPointPos).x + sizeTut > Screen.width)
                                {
                                    d1 = new Vector3(0, d1.y, 0);
                                    xDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x - Screen.width + sizeTut) * speed;
                                    tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(Screen.width - sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).y, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                                }
                                if (GUICamera.WorldToScreenPoint(tutPointPos).y - sizeTut < 0)
                                {
                                    d1 = new Vector3(d1.x, 0, 0);
                                    yDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).y - sizeTut) * speed;
                                    tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x, sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                                }
                                if (GUICamera.WorldToScreenPoint(tutPointPos).y + sizeTut > Screen.height)
                                {
                                    d1 = new Vector3(d1.x, 0, 0);
                                    yDeg = -(GUICamera.WorldToScreenPoint(tutPoint.transform.position).y - Screen.height + sizeTut) * speed;
                                    tutPoint.transform.position = GUICamera.ScreenToWorldPoint(new Vector3(GUICamera.WorldToScreenPoint(tutPoint.transform.position).x, Screen.height - sizeTut, GUICamera.WorldToScreenPoint(tutPoint.transform.position).z));
                                }
                                tutPoint.transform.position += new Vector3(d1.x, d1.y, 0);
                                _cachedTransform.Rotate(new Vector3(yDeg, 0, 0) * 0.03f, Space.World);
                                _cachedTransform.Rotate(new Vector3(0, -xDeg, 0) * 0.03f, Space.Self);
                                // Check runs after each dragged rotation; coasting frames do not
                                // call it, so a spin that drifts onto the solution does not win
                                // until the next drag frame.
                                Check();
                                firstPos = lastPos;
                                position1 = activePoint;
                            }
                        }
                        else
                        {
                            // Rotation from the mouse delta, with the same pitch bound of -160 to
                            // 160 as coasting.
                            xDeg = (lastPos.x - firstPos.x) * speed;
                            yDeg = (lastPos.y - firstPos.y) * speed;
                            if ((rotation + yDeg * 0.03f < 160) && (rotation + yDeg * 0.03f > -160))
                            {
                                rotation += yDeg * 0.03f;
                            }
                            else
                            {
                                yDeg = 0;
                            }
                            _cachedTransform.Rotate(new Vector3(yDeg, 0, 0) * 0.03f, Space.World);
                            _cachedTransform.Rotate(new Vector3(0, -xDeg, 0) * 0.03f, Space.Self);
                            Check();
                            firstPos = lastPos;
                            position1 = activePoint;
                        }
                    }
                    else
                    {
                        // First held frame: stores the raycast hit as position1 and the mouse as
                        // both ends of the delta, so the next frame's delta starts from here.
                        if (plane2.collider.Raycast(GUICamera.ScreenPointToRay(position), out hit1, Mathf.Infinity))
                        {
                            activePoint = hit1.point;
                            position1 = activePoint;
                        }
                        firstPos = Input.mousePosition;
                        lastPos = Input.mousePosition;
                        first = false;
                    }
                }
                // On difficulty 0 line alpha follows the orientation while the button is held or
                // the box coasts.
                if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                {
                    if ((Input.GetMouseButton(0)) || (move == false))
                    {
                        if (levelComplete == false)
                        {
                            setAlfa();
                        }
                    }
                }
            }
        }
        else
        {
            // After a win on difficulty 1 or on the final level, allHard and allNormal are
            // recomputed from Statistics; the loop reads levels.Count * 6 rows, six per tale, and
            // any row whose level_type is not 3 clears allHard.
            if ((Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 1) || ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == StarDustScene.levels.Count - 1) && (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 5)))
            {
                allHard = true;
                allNormal = true;
                query = "SELECT level_type FROM Statistics";
                // The database and table objects are created on first use and reused by win.
                if (dt == null)
                {
                    dt = new DataTable();
                }
                if (sqlDB == null)
                {
                    sqlDB = new SqliteDatabase("stardustDB1.sqlite");
                }
                dt = sqlDB.ExecuteQuery(query);
                for (int i = 0; i < StarDustScene.levels.Count * 6; i++)
                {
                    if ((int)dt[i]["level_type"] != 3)
                    {
                        allHard = false;
                    }
                    else if ((int)dt[i]["level_type"] != 2)
                    {
                        allNormal = false;
                    }
                }
                if ((allHard == true) && (lastHardSet == false))
                {
                    lastHardSet = true;
                    // LastHard is written once per win: 1 the first time, 0 on later wins.
                    if (!Singleton<BookStorePrefs>.instance.HasKey("LastHard"))
                    {
                        Singleton<BookStorePrefs>.instance.SetInt("LastHard", 1);
                    }
                    else
                    {
                        Singleton<BookStorePrefs>.instance.SetInt("LastHard", 0);
                    }
                    Singleton<BookStorePrefs>.instance.Save();
                }
            }
            if ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == StarDustScene.levels.Count - 1) && (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 5))
            {
                allHard = true;
                allNormal = true;
                query = "SELECT level_type FROM Statistics";
                if (dt == null)
                {
                    dt = new DataTable();
                }
                if (sqlDB == null)
                {
                    sqlDB = new SqliteDatabase("stardustDB1.sqlite");
                }
                dt = sqlDB.ExecuteQuery(query);
                for (int i = 0; i < StarDustScene.levels.Count * 6; i++)
                {
                    if ((int)dt[i]["level_type"] != 3)
                    {
                        allHard = false;
                    }
                    else if ((int)dt[i]["level_type"] != 2)
                    {
                        allNormal = false;
                    }
                }
            }
            // The box eases back toward identity; the factor Time.time * 0.01 grows with time
            // since start-up and Slerp clamps it at 1, so after 100 s the box reaches identity on
            // the first frame.
            _cachedTransform.rotation = Quaternion.Slerp(_cachedTransform.rotation, Quaternion.Euler(0, 0, 0), Time.time * 0.01f);
            Color colLines = matForLines.color;
            // Alpha moves by deltaTime per frame, one unit per second, so each leg between 0.3 and
            // 0.9 takes about 0.6 s; Check set alpha to 1 at the win, so the first fade takes
            // about 0.7 s.
            switch (colCount)
            {
                case 0:
                    {
                        colLines.a -= Time.deltaTime;
                        matForLines.color = colLines;
                        if (matForLines.color.a <= 0.3f)
                        {
                            colCount++;
                        }
                        break;
                    }
                case 1:
                    {
                        colLines.a += Time.deltaTime;
                        matForLines.color = colLines;
                        if (matForLines.color.a >= 0.9f)
                        {
                            colCount++;
                        }
                        break;
                    }
                case 2:
                    {
                        colLines.a -= Time.deltaTime;
                        matForLines.color = colLines;
                        if (matForLines.color.a <= 0.3f)
                        {
                            colCount++;
                        }
                        break;
                    }
                case 3:
                    {
                        colLines.a += Time.deltaTime;
                        matForLines.color = colLines;
                        if (matForLines.color.a >= 0.9f)
                        {
                            colCount++;
                        }
                        break;
                    }
            }
            // nextLevel is invoked once, 2 s after the blink ends; stage 5 matches no case, so the
            // alpha then stays put.
            if (colCount == 4)
            {
                colCount++;
                Invoke("nextLevel", 2);
            }
        }
        // While the help preview animates, difficulty 0 lines keep following the orientation.
        if ((helpMove == true) && (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0))
        {
            setAlfa();
        }
    }

    /// <summary>
    /// Preview: rotates the box linearly over 1.5 s to x 0, y 0, or to x 180, y 180 when z shows
    /// the flipped Euler form; returnBack follows 1.6 s later, so drag input stays off for about
    /// 3.2 s in total.
    /// </summary>
    private void helpRotate()
    {
        if (_cachedTransform.eulerAngles.z > 10)
        {
            iTween.RotateTo(_cachedTransform.gameObject, iTween.Hash("time", 1.5f, "x", 180, "y", 180, "easetype", iTween.EaseType.linear));
        }
        else
        {
            iTween.RotateTo(_cachedTransform.gameObject, iTween.Hash("time", 1.5f, "x", 0, "y", 0, "easetype", iTween.EaseType.linear));
        }
        Invoke("returnBack", 1.6f);
    }

    /// <summary>
    /// Rotates back to the rotX and rotY saved by the help tap, then schedules helpFinish after
    /// this 1.5 s tween.
    /// </summary>
    private void returnBack()
    {
        iTween.RotateTo(_cachedTransform.gameObject, iTween.Hash("time", 1.5f, "x", rotX, "y", rotY, "easetype", iTween.EaseType.linear));
        Invoke("helpFinish", 1.6f);
    }

    /// <summary>
    /// Re-enables drag input in Update.
    /// </summary>
    private void helpFinish()
    {
        helpMove = false;
    }

    /// <summary>
    /// Line alpha rises as the box nears the solved orientation. Angles above 180 are folded to 360
    /// minus the angle; distance combines folded y with rotation, or with folded x during the
    /// preview, and alpha is 3 / distance. Example: rotation 30 and y 40 give distance 50 and alpha
    /// 0.06; distance 3 gives alpha 1. Nothing changes when z is 10 or more.
    /// </summary>
    private void setAlfa()
    {
        float x = _cachedTransform.eulerAngles.x;
        float y = _cachedTransform.eulerAngles.y;
        if (_cachedTransform.eulerAngles.z < 10)
        {
            Color colLines = matForLines.color;
            float distance;
            float xRot = x;
            float yRot = y;
            if (xRot > 180)
            {
                xRot = 360 - xRot;
            }
            if (yRot > 180)
            {
                yRot = 360 - yRot;
            }
            if (helpMove == false)
            {
                distance = Mathf.Sqrt(Mathf.Pow(rotation, 2) + Mathf.Pow(yRot, 2));
            }
            else
            {
                distance = Mathf.Sqrt(Mathf.Pow(xRot, 2) + Mathf.Pow(yRot, 2));
            }
            colLines.a = (1.0f / distance) * 3;
            matForLines.color = colLines;
        }
    }

    /// <summary>
    /// Invoked 1.5 s after nextLevel disables rest and back.
    /// </summary>
    private void onButtons()
    {
        rest.collider.enabled = true;
        back.collider.enabled = true;
    }

    /// <summary>
    /// Opens the win panel 2 s after the blink, only if the level is still complete, the player has
    /// not left to the scroller and no restart is running; winIsOpen blocks rest until the coin pop
    /// ends.
    /// </summary>
    private void nextLevel()
    {
        if ((levelComplete == true) && (isScroll == false) && (restarting == false))
        {
            winIsOpen = true;
            back.collider.enabled = false;
            rest.collider.enabled = false;
            Invoke("onButtons", 1.5f);
            CustomFunctions.SetActiveRecursively(help.gameObject, false);
            // The camera pulls back to z -100 and the dark pixel overlay fades to half opacity
            // behind the panel.
            iTween.MoveTo(CameraDust.gameObject, iTween.Hash("z", -100, "time", 0.5f));
            CustomFunctions.SetActiveRecursively(pixel.gameObject, true);
            pixel.opacity = 0;
            if (isScroll == false)
            {
                Singleton<iOSBinding>.instance.Log("!isScroll");
                Tween.OpacityTo(pixel, "time", 0.5f, "delay", 0.2f, "to", 0.5f);
                if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
                {
                    ClickMusic(slideSound);
                    // The panel slides up to y 1.2 after a 0.2 s delay and ends at 0.7 s; the coin
                    // pop is invoked at 0.9 s. The three-coin panel follows the same timing.
                    iTween.MoveTo(coin.gameObject, iTween.Hash("time", 0.5f, "delay", 0.2f, "y", 1.2f, "easetype", iTween.EaseType.easeInOutCirc));
                    Invoke("showCoin", 0.9f);
                }
                else
                {
                    ClickMusic(slideSound);
                    if (isScroll == false)
                    {
                        iTween.MoveTo(coins.gameObject, iTween.Hash("time", 0.5f, "delay", 0.2f, "y", 1.2f, "easetype", iTween.EaseType.easeInOutCirc));
                    }
                    Invoke("showCoins", 0.9f);
                }
            }
        }
    }

    /// <summary>
    /// Pops the single coin from scale 0.001 up to 1.2, down to 0.7 and back to 1, hiding its
    /// highlight during the pop; at the 0.7 step next fades in and winIsOpen clears so rest works
    /// again. Returns at once if the player has already left to the scroller.
    /// </summary>
    private void showCoin()
    {
        if (isScroll == true)
        {
            return;
        }
        littleCoin.transform.localScale = new Vector3(0.001f, 0.001f, 1);
        CustomFunctions.SetActiveRecursively(littleCoin.gameObject, true);
        Tween.OpacityTo(littleCoin, "to", 1, "time", 0.5f);
        Tween.ScaleTo(littleCoin, "time", 0.2f, "x", 1.2f, "y", 1.2f, "oncomplete", new TweenCallback(delegate
        {
            CustomFunctions.SetActiveRecursively(subCoin1[0].gameObject, false);
            ClickMusic(star3);
            Tween.ScaleTo(littleCoin, "time", 0.1f, "x", 0.7f, "y", 0.7f, "oncomplete", new TweenCallback(delegate
            {
                Tween.ScaleTo(littleCoin, "time", 0.05f, "x", 1, "y", 1, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(subCoin1[0].gameObject, true); }));
                CustomFunctions.SetActiveRecursively(next.gameObject, true);
                next.opacity = 0;
                Tween.OpacityTo(next, "to", 1, "time", 0.4f);
                winIsOpen = false;
            }));
        }));
    }

    /// <summary>
    /// Same pop for each of the three coins in turn, each starting when the previous one settles,
    /// with sounds star1, star2 and star3; next and all highlights appear only after the third.
    /// </summary>
    private void showCoins()
    {
        if (isScroll == true)
        {
            return;
        }
        littleCoins[0].transform.localScale = new Vector3(0.001f, 0.001f, 1);
        CustomFunctions.SetActiveRecursively(littleCoins[0].gameObject, true);
        Tween.OpacityTo(littleCoins[0], "to", 1, "time", 0.5f);
        Tween.ScaleTo(littleCoins[0], "time", 0.2f, "x", 1.2f, "y", 1.2f, "oncomplete", new TweenCallback(delegate
        {
            CustomFunctions.SetActiveRecursively(subCoin3[0].gameObject, false);
            ClickMusic(star1);
            Tween.ScaleTo(littleCoins[0], "time", 0.1f, "x", 0.7f, "y", 0.7f, "oncomplete", new TweenCallback(delegate
            {
                Tween.ScaleTo(littleCoins[0], "time", 0.05f, "x", 1, "y", 1, "oncomplete", new TweenCallback(delegate
                {
                    littleCoins[1].transform.localScale = new Vector3(0.001f, 0.001f, 1);
                    CustomFunctions.SetActiveRecursively(littleCoins[1].gameObject, true);
                    Tween.OpacityTo(littleCoins[1], "to", 1, "time", 0.5f);
                    Tween.ScaleTo(littleCoins[1], "time", 0.2f, "x", 1.2f, "y", 1.2f, "oncomplete", new TweenCallback(delegate
                    {
                        CustomFunctions.SetActiveRecursively(subCoin3[1].gameObject, false);
                        ClickMusic(star2);
                        Tween.ScaleTo(littleCoins[1], "time", 0.1f, "x", 0.7f, "y", 0.7f, "oncomplete", new TweenCallback(delegate
                        {
                            Tween.ScaleTo(littleCoins[1], "time", 0.05f, "x", 1, "y", 1, "oncomplete", new TweenCallback(delegate
                            {
                                littleCoins[2].transform.localScale = new Vector3(0.001f, 0.001f, 1);
                                CustomFunctions.SetActiveRecursively(littleCoins[2].gameObject, true);
                                Tween.OpacityTo(littleCoins[2], "to", 1, "time", 0.5f);
                                Tween.ScaleTo(littleCoins[2], "time", 0.2f, "x", 1.2f, "y", 1.2f, "oncomplete", new TweenCallback(delegate
                                {
                                    CustomFunctions.SetActiveRecursively(subCoin3[2].gameObject, false);
                                    ClickMusic(star3);
                                    Tween.ScaleTo(littleCoins[2], "time", 0.1f, "x", 0.7f, "y", 0.7f, "oncomplete", new TweenCallback(delegate
                                    {
                                        Tween.ScaleTo(littleCoins[2], "time", 0.05f, "x", 1, "y", 1, "oncomplete", new TweenCallback(delegate
                                        {
                                            CustomFunctions.SetActiveRecursively(next.gameObject, true);
                                            next.opacity = 0;
                                            Tween.OpacityTo(next, "to", 1, "time", 0.4f);
                                            for (int i = 0; i < 3; i++)
                                            {
                                                CustomFunctions.SetActiveRecursively(subCoin3[i].gameObject, true);
                                            }
                                            winIsOpen = false;
                                        }));
                                    }));
                                }));
                            }));
                        }));
                    }));
                }));
            }));
        }));
    }

    /// <summary>
    /// Flashes the white overlay to 0.3 opacity in 0.3 s, fades it out over 0.8 s and deactivates
    /// it.
    /// </summary>
    private void winLight()
    {
        whitePixel.opacity = 0;
        CustomFunctions.SetActiveRecursively(whitePixel.gameObject, true);
        Tween.OpacityTo(whitePixel, "to", 0.3f, "time", 0.3f, "oncomplete", new TweenCallback(delegate
        {
            Tween.OpacityTo(whitePixel, "to", 0, "time", 0.8f, "oncomplete", new TweenCallback(delegate
            {
                CustomFunctions.SetActiveRecursively(whitePixel.gameObject, false);
            }));
        }));
    }

    /// <summary>
    /// Called by Check when the solution is reached: plays the falling star and shine sound, sets
    /// levelComplete so Update starts the blink, then pays coins, updates the Statistics row for
    /// the current tale and level and unlocks the next level.
    /// </summary>
    private void win()
    {
        // A random path 0 to 4 selects the start point, end point and angle of the falling star.
        numOfPath = Random.Range(0, 5);
        fallingStar.transform.position = new Vector3(startPoint[numOfPath].x, startPoint[numOfPath].y, 0.1f);
        fallingStar.transform.eulerAngles = new Vector3(0, 0, starAngle[numOfPath]);
        starFalls(finishPoint[numOfPath]);
        ClickMusic(shining);
        levelComplete = true;
        colCount = 0;
        lastHardSet = false;
        CustomFunctions.SetActiveRecursively(help.gameObject, false);
        // st is the level_type this win stores: 2 on difficulty 0, otherwise 3.
        if (Singleton<BookStorePrefs>.instance.GetInt("difficulty") == 0)
        {
            st = "2";
        }
        else
        {
            st = "3";
        }
        query = "SELECT level_type FROM Statistics WHERE tale_id = " + Singleton<BookStorePrefs>.instance.GetInt("tale_id") + " AND level_id = " + Singleton<BookStorePrefs>.instance.GetInt("level_id");
        if (dt == null)
        {
            dt = new DataTable();
        }
        if (sqlDB == null)
        {
            sqlDB = new SqliteDatabase("stardustDB1.sqlite");
        }
        dt = sqlDB.ExecuteQuery(query);
        Singleton<iOSBinding>.instance.Log(StarDustScene.levels.Count);
        // Payment depends on difficulty and on the level_type stored before this win: difficulty 0
        // pays the starDust10Coins constant on type 1; other difficulties pay starDust30Coins on
        // type 1 and starDust20Coins on type 2. Other types pay nothing.
        if (st == "2")
        {
            if ((int)dt[0]["level_type"] == 1)
            {
                int coin = int.Parse(Singleton<ConstantsManager>.instance.GetConstant("starDust10Coins"));
                Singleton<UserData>.instance.AddCoins(coin);
                Singleton<iOSBinding>.instance.Log("UserData.AddCoins(10)");
            }
        }
        if (st == "3")
        {
            if ((int)dt[0]["level_type"] == 1)
            {
                int coin = int.Parse(Singleton<ConstantsManager>.instance.GetConstant("starDust30Coins"));
                Singleton<UserData>.instance.AddCoins(coin);
                Singleton<iOSBinding>.instance.Log("UserData.AddCoins(30)");
            }
            if ((int)dt[0]["level_type"] == 2)
            {
                int coin = int.Parse(Singleton<ConstantsManager>.instance.GetConstant("starDust20Coins"));
                Singleton<UserData>.instance.AddCoins(coin);
                Singleton<iOSBinding>.instance.Log("UserData.AddCoins(20)");
            }
        }
        // A row already at 3 is never rewritten, so a difficulty 0 win cannot lower it; st is set
        // to 3 to match.
        if ((int)dt[0]["level_type"] != 3)
        {
            query = "UPDATE Statistics SET level_type = " + st + " WHERE tale_id = " + Singleton<BookStorePrefs>.instance.GetInt("tale_id") + " AND level_id = " + Singleton<BookStorePrefs>.instance.GetInt("level_id");
            sqlDB.ExecuteNonQuery(query);
        }
        else
        {
            st = "3";
        }
        // Unlocking: the following level's row goes from 0 to 1 only if it is still 0. Level 5
        // unlocks level 0 of the next tale when one exists, and the last tale's level 5 unlocks
        // nothing. Example: tale 2 level 3 checks tale 2 level 4.
        if (Singleton<BookStorePrefs>.instance.GetInt("tale_id") <= StarDustScene.levels.Count - 1)
        {
            if (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 5)
            {
                if ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") + 1) < StarDustScene.levels.Count)
                {
                    query = "SELECT level_type FROM Statistics WHERE tale_id = " + (Singleton<BookStorePrefs>.instance.GetInt("tale_id") + 1) + " AND level_id = 0";
                    dt = sqlDB.ExecuteQuery(query);
                    if ((int)dt[0]["level_type"] == 0)
                    {
                        query = "UPDATE Statistics SET level_type = 1 WHERE tale_id = " + (Singleton<BookStorePrefs>.instance.GetInt("tale_id") + 1) + " AND level_id = 0";
                        sqlDB.ExecuteNonQuery(query);
                    }
                }
            }
            else
            {
                query = "SELECT level_type FROM Statistics WHERE tale_id = " + Singleton<BookStorePrefs>.instance.GetInt("tale_id") + " AND level_id = " + (Singleton<BookStorePrefs>.instance.GetInt("level_id") + 1);
                dt = sqlDB.ExecuteQuery(query);
                if ((int)dt[0]["level_type"] == 0)
                {
                    query = "UPDATE Statistics SET level_type = 1 WHERE tale_id = " + Singleton<BookStorePrefs>.instance.GetInt("tale_id") + " AND level_id = " + (Singleton<BookStorePrefs>.instance.GetInt("level_id") + 1);
                    sqlDB.ExecuteNonQuery(query);
                }
            }
        }
    }

    /// <summary>
    /// Decides the win. Tale 0 levels 0 and 1 are won when tutPoint is within 0.2 world units of
    /// tutPlaced on both x and y; other levels when local x and y are each within 4 degrees of 0 or
    /// 360 and world z is below 10. Example: x 358 and y 2 pass.
    /// </summary>
    private void Check()
    {
        float x = _cachedTransform.localEulerAngles.x;
        float y = _cachedTransform.localEulerAngles.y;
        if ((Singleton<BookStorePrefs>.instance.GetInt("tale_id") == 0) && ((Singleton<BookStorePrefs>.instance.GetInt("level_id") == 0) || (Singleton<BookStorePrefs>.instance.GetInt("level_id") == 1)))
        {
            if (Mathf.Abs(tutPoint.transform.position.x - tutPlaced.transform.position.x) < 0.2f)
            {
                if (Mathf.Abs(tutPoint.transform.position.y - tutPlaced.transform.position.y) < 0.2f)
                {
                    // The point glides onto the target in 0.5 s, then point and line fade out over
                    // 1 s and are deactivated.
                    Tween.MoveTo(tutPoint, "time", 0.5f, "x", tutPlaced.transform.position.x, "y", tutPlaced.transform.position.y, "oncomplete", new TweenCallback(delegate
                    {
                        Tween.OpacityTo(tutLine, "time", 1.0f, "to", 0, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(tutLine.gameObject, false); }));
                        Tween.OpacityTo(tutPoint, "time", 1.0f, "to", 0, "oncomplete", new TweenCallback(delegate { CustomFunctions.SetActiveRecursively(tutPoint.gameObject, false); }));
                    }));
                    // Full alpha reveals the lines at the win; Update's blink starts from this
                    // value.
                    Color colLines = matForLines.color;
                    colLines.a = 1;
                    matForLines.color = colLines;
                    // Update calls Check only while levelComplete is false, and win sets it, so
                    // win runs once per solve.
                    win();
                }
            }
        }
        else
        {
            if ((360 - x < 4 || x < 4) && (360 - y < 4 || y < 4))
            {
                if (_cachedTransform.eulerAngles.z < 10)
                {
                    Color colLines = matForLines.color;
                    colLines.a = 1;
                    matForLines.color = colLines;
                    win();
                }
            }
        }
    }
}
