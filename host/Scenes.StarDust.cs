// The scene table's part for Star Dust: the "scroll" scene (the level scroller, the constellation box,
// its dust camera and the level's buttons, coins and tutorial marks, the win alert) and the star and line
// prefabs StarDustScene loads by name.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Registers the scroll scene builder and three resource names. StarPrefab is called inside
	/// each delegate, so a new object is built each time a delegate is invoked rather than once
	/// here.
	/// </summary>
	static void RegisterStarDust()
	{
		Player.RegisterScene("scroll", ScrollScene);
		Player.RegisterResource("Sphere", delegate { return StarPrefab("Sphere"); });
		Player.RegisterResource("Sphere2", delegate { return StarPrefab("Sphere2"); });
		Player.RegisterResource("Cylindr", delegate { return StarPrefab("Cylindr"); });
	}

	/// <summary>
	/// The object is named after the resource. Its MeshFilter holds a new Mesh with no vertices,
	/// and its MeshRenderer gets no material here.
	/// </summary>
	static GameObject StarPrefab(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		go.AddComponent<MeshRenderer>();
		return go;
	}

	/// <summary>
	/// Deactivates the picture and returns the same reference, so a Gk call can be wrapped inline
	/// and still stored in a field. Children of a hidden picture are inactive in the hierarchy too:
	/// tutPlaced, built under tutLine, stays hidden with it.
	/// </summary>
	static GKObject HiddenGk(GKObject gk)
	{
		gk.gameObject.SetActive(false);
		return gk;
	}

	static void ScrollScene()
	{
		// StarDustScene fills the tale list in its OnEnable, which must come before LevelScroller's.
		Obj("StarDustScene", null, 0f, 0f, 0f).AddComponent<StarDustScene>();
		// Cameras render in ascending depth. This depth-1 camera clears only depth, so the GUI is
		// drawn over whatever the depth-0 dust camera drew first.
		Camera cam = Cam("Main Camera", 1f);
		cam.clearFlags = CameraClearFlags.Depth;
		// Unlike Cam, this camera keeps Unity's default perspective projection and no MainCamera
		// tag, and it stands alone at z -100.
		Camera dust = Obj("CameraDust", null, 0f, 0f, -100f).AddComponent<Camera>();
		dust.depth = 0f;
		Obj("Box", null, 0f, 0f, 0f);
		// TouchPlane gets no collider here; Rotate receives it below as plane2.
		GameObject plane2 = Obj("TouchPlane", null, 0f, 0f, 10f);
		// The scroller and Rotate both get this same Material instance as matForLines, so a change
		// to it shows in both.
		Material lines = new Material(Shader.Find("Particles/Alpha Blended"));
		lines.name = "lines";
		lines.mainTexture = Blank("line");
		Material itemMaterial = new Material(Shader.Find("Unlit/Transparent"));
		itemMaterial.name = "items";

		Transform ui = Obj("GUI", null, 0f, 0f, 0f).transform;
		// With Cam's default orthographic size of 5, the view spans y -5 to 5. The templates
		// parented here at y 20 therefore sit above the visible area.
		Transform templates = Obj("Templates", null, 0f, 20f, 0f).transform;
		GKText taleName = Text("TaleName", ui, 0f, 4.2f, -1f);
		// Home and Back share one spot at (-7.2, 4.3). Back starts hidden, so at first only Home
		// shows there.
		GKObject home = Gk("Home", ui, -7.2f, 4.3f, -1f, 100f, 100f, true);
		GKObject back = HiddenGk(Gk("Back", ui, -7.2f, 4.3f, -1f, 100f, 100f, true));
		GKObject read = Gk("Read", ui, 6.4f, -4.2f, -1f, 240f, 90f, true);
		// Restart overlaps Read at (6.4, -4.2) and starts hidden.
		GKObject restart = HiddenGk(Gk("Restart", ui, 6.4f, -4.2f, -1f, 100f, 100f, true));
		GKObject help = HiddenGk(Gk("Help", ui, 7.2f, 4.3f, -1f, 100f, 100f, true));
		GKObject easy = Gk("DifficultyEasy", ui, -6.4f, -4.2f, -1f, 240f, 90f, true);
		// Hard overlaps Easy at the same x and y but sits slightly nearer the camera, at z -1.05.
		// It gets no collider, so Easy's is the only collider at that spot.
		GKObject hard = Gk("DifficultyHard", ui, -6.4f, -4.2f, -1.05f, 240f, 90f, false);
		// At 100 pixels to a unit this sheet is 12.8 by 8 units. It is tappable, hidden, and sits
		// at z -1.5, in front of the buttons at -1.
		GKObject pixel = HiddenGk(Gk("Pixel", ui, 0f, 0f, -1.5f, 1280f, 800f, true));
		// Next sits at z -2, in front of Pixel at -1.5. Its GKButton is added on top of the
		// collider Gk gave it.
		GKObject next = HiddenGk(Gk("Next", ui, 0f, -2.5f, -2f, 240f, 90f, true));
		next.gameObject.AddComponent<GKButton>();
		// WhitePixel lies behind Pixel, at -1.2 against -1.5, and has no collider.
		GKObject whitePixel = HiddenGk(Gk("WhitePixel", ui, 0f, 0f, -1.2f, 1280f, 800f, false));
		GKObject tutPoint = HiddenGk(Gk("TutPoint", ui, 0.76f, -2.53f, -2f, 80f, 80f, false));
		GKObject tutLine = HiddenGk(Gk("TutLine", ui, 2f, -1.18f, -1.5f, 300f, 40f, false));
		// TutPlaced is not hidden itself; it shows or hides with its parent tutLine.
		GKObject tutPlaced = Gk("TutPlaced", tutLine.transform, 0f, 0f, 0f, 80f, 80f, false);
		// At z 0.1 the falling star lies behind the GUI's other pictures, which all have negative
		// z. Its glow and starLine children are attached under Rotate below.
		GKObject falling = HiddenGk(Gk("FallingStar", ui, 0f, 0f, 0.1f, 60f, 60f, false));
		// The reward panels wait below the screen at y -10, where the code looks for them.
		GKObject coin = Gk("Coin", null, 0f, -10f, -1.8f, 300f, 200f, false);
		// LittleCoin is a child of Coin, so it rides along at y -10 until shown.
		GKObject littleCoin = HiddenGk(Gk("littleCoin", coin.transform, 0f, 0f, -0.1f, 100f, 100f, false));
		GKObject coins = Gk("Coins", null, 0f, -10f, -1.8f, 500f, 200f, false);
		GKObject[] littleCoins = new GKObject[3];
		GKObject[] subCoin3 = new GKObject[3];
		// The three small coins go to x -1.5, 0 and 1.5 under Coins, named littleCoin1 to
		// littleCoin3. Each gets a visible subCoin child that shows only when its hidden parent
		// does. The subCoin array is later handed to Rotate.
		for (int i = 0; i < 3; i++)
		{
			littleCoins[i] = HiddenGk(Gk("littleCoin" + (i + 1), coins.transform, -1.5f + 1.5f * i, 0f, -0.1f, 100f, 100f, false));
			subCoin3[i] = Gk("subCoin", littleCoins[i].transform, 0f, 0f, -0.05f, 60f, 60f, false);
		}

		LevelScroller scroller = Obj("LevelScroller", null, 0f, 0f, 0f).AddComponent<LevelScroller>();
		scroller.ortoMainCamera = cam;
		scroller.CameraDust = dust;
		scroller.layerName = "StarDust";
		scroller.material = itemMaterial;
		scroller.matForLines = lines;
		// Each look's index in meshStars follows this array: closed 0, open 1, easy 2, hard 3,
		// open_pressed 4, easy_pressed 5, hard_pressed 6. Reordering it changes which mesh an
		// index gets.
		string[] looks = { "closed", "open", "easy", "hard", "open_pressed", "easy_pressed", "hard_pressed" };
		scroller.meshStars = new Mesh[looks.Length];
		for (int i = 0; i < looks.Length; i++)
		{
			scroller.meshStars[i] = new Mesh();
			scroller.meshStars[i].name = looks[i];
		}
		scroller.starAtlas = Blank("starAtlas");
		scroller.itemGkText = Text("ItemNumber", templates, 0f, 0f, 0f);
		scroller.pageDotChecked = Blank("dot_active");
		scroller.pageDotUnchecked = Blank("dot");
		scroller.dotsVerticalOffset = -3.6f;
		scroller.taleNameText = taleName;
		// LoaderPixel is tappable, active, and at z -5 the nearest of the GUI pieces here.
		scroller.loaderPixel = Gk("LoaderPixel", ui, 0f, 0f, -5f, 1280f, 800f, true);
		scroller.home = home;
		scroller.back = back;
		scroller.read = read;
		scroller.restart = restart;
		scroller.help = help;
		scroller.difficulty_easy = easy;
		scroller.difficulty_hard = hard;
		scroller.pixel = pixel;
		scroller.next = next;
		scroller.coin = coin;
		scroller.coins = coins;
		scroller.littleCoin = littleCoin;
		scroller.littleCoins = littleCoins;
		scroller.tutPoint = tutPoint;
		scroller.tutLine = tutLine;
		scroller.tutPlaced = tutPlaced;
		scroller.bgMusic = "music/stardust";
		scroller.bgNoise = "music/night";
		scroller.clickMusic = "music/sfx/click";
		scroller.pickLevelSound = "music/sfx/pick";
		// On a banner page the read and difficulty buttons slide down off the screen.
		scroller.readBtn = read.gameObject.AddComponent<ButtonMove>();
		scroller.difficultyEasyBtn = easy.gameObject.AddComponent<ButtonMove>();
		scroller.difficultyHardBtn = hard.gameObject.AddComponent<ButtonMove>();
		// The chained assignment gives all three buttons the same value. Vector2 is a struct, so
		// each field holds its own copy of (0, -3), three units downward.
		scroller.readBtn.moveOffset = scroller.difficultyEasyBtn.moveOffset = scroller.difficultyHardBtn.moveOffset = new Vector2(0f, -3f);
		// IWant is built under Templates, so it starts at y 20, out of view. Its GKButton is
		// pointed back at its own picture.
		GKObject want = Gk("IWant", templates, 0f, 0f, -1f, 240f, 90f, true);
		scroller.iWantBtn = want.gameObject.AddComponent<GKButton>();
		scroller.iWantBtn.button = want;
		scroller.bannerText = Text("MoreLevels", templates, 0f, 0f, 0f);
		scroller.bannerText.gameObject.SetActive(false);

		// AlertPixel at z -2.5 lies in front of Next at -2 and behind the win alert at -3.
		GKObject alertPixel = HiddenGk(Gk("AlertPixel", ui, 0f, 0f, -2.5f, 1280f, 800f, true));
		// Alert left hide and show at z -2; both are overridden here to z -3. The object itself
		// keeps the position Alert gave it, (0, 12, -2), until something moves it.
		AlertWin win = Alert<AlertWin>("AlertWin", ui, alertPixel);
		win.hidePosition = new Vector3(0f, 12f, -3f);
		win.showPosition = new Vector3(0f, 0f, -3f);
		Transform w = win.transform;
		win.title = Text("title", w, 0f, 2f, -0.1f);
		win.subtitle = Text("subtitle", w, 0f, 1.2f, -0.1f);
		// The switcher and the bonusCoins picture share one spot under the alert. CoinsText is a
		// child of bonusCoins, 0.5 units to its right.
		win.switcher = Gk("switcher", w, 0f, -0.5f, -0.1f, 300f, 90f, false).gameObject;
		win._20coins = Gk("bonusCoins", w, 0f, -0.5f, -0.1f, 300f, 90f, false).gameObject;
		win.coinsText = Text("coinsText", win._20coins.transform, 0.5f, 0f, -0.1f);
		win.levelSc = scroller.gameObject;
		CloseButton(win);
		scroller.alertWin = win;

		// Rotate receives many of the same instances the scroller holds: restart as rest, back,
		// next, help, pixel and the coin pictures. Both components therefore act on shared
		// objects.
		Rotate rotate = Obj("Rotate", null, 0f, 0f, 0f).AddComponent<Rotate>();
		rotate.levelSc = scroller.gameObject;
		rotate.GUICamera = cam;
		rotate.CameraDust = dust;
		rotate.plane2 = plane2;
		rotate.matForLines = lines;
		rotate.rest = restart;
		rotate.back = back;
		rotate.next = next;
		rotate.help = help;
		rotate.pixel = pixel;
		rotate.whitePixel = whitePixel;
		rotate.coin = coin;
		rotate.coins = coins;
		rotate.littleCoin = littleCoin;
		rotate.littleCoins = littleCoins;
		// SubCoin1 is a one-element array so that it has the same shape as subCoin3. Its child
		// sits under littleCoin, which is hidden.
		rotate.subCoin1 = new GKObject[] { Gk("subCoin", littleCoin.transform, 0f, 0f, -0.05f, 60f, 60f, false) };
		rotate.subCoin3 = subCoin3;
		rotate.tutPoint = tutPoint;
		rotate.tutLine = tutLine;
		rotate.tutPlaced = tutPlaced;
		rotate.fallingStar = falling;
		rotate.glow = Gk("glow", falling.transform, 0f, 0f, -0.01f, 90f, 90f, false);
		// StarLine sits 0.5 units right of the falling star's centre and moves with it as a child,
		// as glow does.
		rotate.starLine = Gk("starLine", falling.transform, 0.5f, 0f, 0f, 200f, 10f, false);
		rotate.alertWin = win;
		// Five paths of the falling star across the sky.
		rotate.startPoint = new Vector2[5];
		rotate.finishPoint = new Vector2[5];
		rotate.starAngle = new float[5];
		for (int i = 0; i < 5; i++)
		{
			// Worked example: i = 0 gives start (-6, 4), finish (-2, -1) and angle 30; i = 4 gives
			// start (2, 4), finish (6, -1) and angle 50. Every path moves 4 units right and drops
			// 5.
			rotate.startPoint[i] = new Vector2(-6f + 2f * i, 4f);
			rotate.finishPoint[i] = new Vector2(-2f + 2f * i, -1f);
			rotate.starAngle[i] = 30f + 5f * i;
		}
	}
}
