// The scene table's part for the pop-up games of the book scenes: what the scene files would hold
// for each game (its PopUpBase objects with their inspector values, the close button and the dimming pixel),
// in the GUI corner where the GUI camera sees them over the book, and on the scene page the PopUpManager
// with one icon per game, the EventShowPopUp that lights the icon when the page starts and the picture
// that the icon's eventsAfterPopUpPlayed fades in once the game is won. Sounds and pictures come from
// Resources or from the book's bundles, as each game loads them.
using UnityEngine;

public static partial class Scenes
{
	static partial void AddPopUps(string sceneName, Book book)
	{
		if (sceneName != "Princess" && sceneName != "Cinderella" && sceneName != "Meadow")
			return;
		Player.RegisterResource("games/Sparkle", delegate { return new GameObject("Sparkle"); });
		Player.RegisterResource("games/MedalStone", delegate { return Gk("MedalStone", null, 0f, 0f, 0f, 60f, 60f, false).gameObject; });
		Player.RegisterResource("games/Mouse", PIBMousePrefab);
		Player.RegisterResource("games/Hat", PIBHatPrefab);
		Page scene1 = book.scenes[0], scene2 = book.scenes[1];
		// The mazes' characters also follow the device's tilt.
		Add<AccInput>("AccInput", book.guiCamera.transform.parent, 0f, 0f, 0f);
		if (sceneName == "Princess")
		{
			PopUps(book, scene1, SBGame(book), BBGame(book));
			PopUps(book, scene2, FindGame(book, "FindByIndex", FindPopUpObjectType.BY_INDEX));
		}
		else if (sceneName == "Cinderella")
		{
			PopUps(book, scene1, CinderellaGame(book));
			PopUps(book, scene2, TaskGame(book), MedalGame(book));
		}
		else
		{
			PopUps(book, scene1, BasniGame(book), PIBMazeGame(book), PIBGame(book));
			PopUps(book, scene2, FindGame(book, "FindByPosList", FindPopUpObjectType.BY_POSLIST), FindGame(book, "FindHidden", FindPopUpObjectType.HIDDEN));
		}
	}

	// The page's part: the manager, an icon per game lit by an EventShowPopUp of the page's start
	// events, and the prize picture each game's win fades in.
	static void PopUps(Book book, Page page, params PopUpBase[] games)
	{
		PopUpManager manager = Add<PopUpManager>("PopUpManager", page.transform, 0f, 0f, 0f);
		manager.book = book;
		manager.itemsContainer = Obj(page.name + "Icons", book.guiCamera.transform.parent, 0f, -3.3f, -3f);
		manager.popups = games;
		manager.items = new PopUpManager.PopUpItem[games.Length];
		EventBase[] start = new EventBase[page.startEvents.Length + games.Length];
		// The icons light first: EventShowPopUp stops every info tooltip, so the page's own start events
		// (its tooltip) come after them.
		page.startEvents.CopyTo(start, games.Length);
		for (int i = 0; i < games.Length; i++)
		{
			PopUpManager.PopUpItem item = new PopUpManager.PopUpItem();
			item.startingType = PopUpManager.PopUpItem.popupStartingType.ICON_TAP;
			item.unactivNormal = IconPicture("icon-off", 128, 128);
			item.activNormal = item.activPressed = IconPicture("icon", 128, 128);
			item.playedNormal = item.playedPressed = IconPicture("icon-played", 128, 128);
			item.eventsStopBeforePopUpShow = new EventBase[0];
			EventSetOpacity won = Add<EventSetOpacity>(games[i].name + "Won", page.transform, 0f, 0f, 0f);
			won.targetObject = Gk(games[i].name + "Prize", page.transform, 2.5f, 1.6f - 0.7f * i, -0.01f, 60f, 60f, false);
			won.targetObject.opacity = 0f;
			won.tweenTime = 1f;
			item.eventsAfterPopUpPlayed = new EventBase[] { won };
			manager.items[i] = item;
			EventShowPopUp show = Add<EventShowPopUp>(games[i].name + "Icon", page.transform, 0f, 0f, 0f);
			show.popUpManager = manager;
			show.popUpIndex = i;
			show.time = -1f;
			start[i] = show;
		}
		page.startEvents = start;
	}

	// A game's root in the GUI corner, with its close button and the pixel that dims the page.
	static T PopUpGame<T>(Book book, string name) where T : PopUpBase
	{
		Transform gui = book.guiCamera.transform.parent;
		T game = Add<T>(name, gui, 0f, 0f, -3f);
		game.uiManager = book.uimanager;
		game.pixel = Gk(name + "Pixel", gui, 0f, 0f, -2.5f, 1280f, 800f, true);
		game.pixel.gameObject.SetActive(false);
		game.closeButton = Gk(name + "Close", gui, 5.9f, 3.4f, -4f, 90f, 90f, true);
		game.closeButton.gameObject.SetActive(false);
		return game;
	}

	static Texture2D IconPicture(string name, int w, int h)
	{
		Texture2D t = new Texture2D(w, h);
		t.name = name;
		return t;
	}

	static GameObject GamePrefab(string path)
	{
		return Resources.Load(path) as GameObject;
	}

	// A maze picture: the mazes fade it through its material's _TintColor; a collider makes it touchable.
	static GameObject MazeSprite(string name, Transform parent, Vector3 at, float size, bool touch)
	{
		GKObject gk = Gk(name, parent, at.x, at.y, at.z, size, size, touch);
		gk.renderer.sharedMaterial.SetColor("_TintColor", Color.white);
		return gk.gameObject;
	}

	// The centre of maze cell (row i, column j) of an 8 x 6 maze of unit cells.
	static Vector3 MazeCell(int i, int j)
	{
		return new Vector3(j - 3.5f, 2.5f - i, -0.2f);
	}

	static GameObject MazeBg(Transform parent, bool touch)
	{
		GameObject bg = MazeSprite("MazeBg", parent, new Vector3(0f, 0f, 0.5f), 100f, touch);
		bg.transform.localScale = new Vector3(8.2f, 6.2f, 1f);
		return bg;
	}

	// A frame animation of a maze character: frames (and idle pictures) switched on one at a time.
	static CinderellaAnimation MazeAnim(Transform parent, string name, int frames, int idles)
	{
		CinderellaAnimation a = new CinderellaAnimation();
		a.keyframes = new GameObject[frames];
		for (int i = 0; i < frames; i++)
			a.keyframes[i] = Obj(name + i, parent, 0f, 0f, -0.01f);
		a.idleStates = new GameObject[idles];
		for (int i = 0; i < idles; i++)
			a.idleStates[i] = Obj(name + "Idle" + i, parent, 0f, 0f, -0.01f);
		a.smileFrame = Obj(name + "Smile", parent, 0f, 0f, -0.01f);
		a.frameDelay = 0.1f;
		return a;
	}

	// Cinderella's maze (Cinderella, scene 1): the keys and gates of the map, the guard on the bottom row.
	// Voices and sounds from the book's Cinderella_sounds bundle.
	static PopUpBase CinderellaGame(Book book)
	{
		CinderellaMaze maze = PopUpGame<CinderellaMaze>(book, "CinderellaMaze");
		Transform t = maze.transform;
		maze.atlasTextureName = "maze_atlas";
		maze.mazeBG = MazeBg(t, false);
		maze.Cinderella = MazeSprite("Cinderella", t, MazeCell(1, 0), 80f, true);
		maze.Guard = MazeSprite("Guard", t, MazeCell(5, 6), 80f, false);
		maze.Keys = new GameObject[] { MazeSprite("Key1", t, MazeCell(3, 0), 50f, false), MazeSprite("Key2", t, MazeCell(2, 6), 50f, false), MazeSprite("Key3", t, MazeCell(0, 7), 50f, false) };
		maze.Gates = new GameObject[] { MazeSprite("Gate1", t, MazeCell(0, 2), 90f, false), MazeSprite("Gate2", t, MazeCell(1, 5), 90f, false), MazeSprite("Gate3", t, MazeCell(4, 7), 90f, false) };
		maze.particleEffect = GamePrefab("games/Sparkle");
		maze.mazeAutoPlaySounds = new string[] { "maze_intro", "maze_outro" };
		maze.mazeGatesSounds = new string[] { "maze_gate" };
		maze.mazeGuardSounds = new string[] { "maze_guard" };
		maze.keyFoundSound = "maze_key";
		maze.cinderellaCatchedSound = "maze_caught";
		maze.cinderellaFinishedSound = "maze_finish";
		maze.cinderellaMouthAnim = MazeAnim(maze.Cinderella.transform, "mouth", 2, 0);
		maze.cinderellaEyesAnim = MazeAnim(maze.Cinderella.transform, "eyes", 2, 0);
		maze.guardMouthAnim = MazeAnim(maze.Guard.transform, "mouth", 2, 0);
		maze.guardEyesAnim = MazeAnim(maze.Guard.transform, "eyes", 2, 0);
		return maze;
	}

	// Beauty and the Beast's maze (Princess, scene 1): the father walks to the rose; voices from Resources.
	static PopUpBase BBGame(Book book)
	{
		BBMaze maze = PopUpGame<BBMaze>(book, "BBMaze");
		Transform t = maze.transform;
		maze.MazeBg = MazeBg(t, false);
		maze.Otec = MazeSprite("Otec", t, MazeCell(2, 0), 80f, true);
		maze.Roza = MazeSprite("Roza", t, MazeCell(1, 7), 60f, false);
		maze.showParticleEffect = GamePrefab("games/Sparkle");
		maze.otecIntroSound = "games/voice";
		maze.wrongWaysSounds = new string[] { "games/voice" };
		maze.rightWaysSounds = new string[] { "games/voice" };
		maze.otecMouthAnim = MazeAnim(maze.Otec.transform, "mouth", 2, 0);
		maze.otecEyesAnim = MazeAnim(maze.Otec.transform, "eyes", 2, 0);
		maze.MazeBg.SetActive(false);
		maze.Otec.SetActive(false);
		maze.Roza.SetActive(false);
		return maze;
	}

	// The fable's maze (Meadow, scene 1): the mouse goes to the lion in the net; the boar and the bear
	// patrol. Voices from Resources.
	static PopUpBase BasniGame(Book book)
	{
		BasniMaze maze = PopUpGame<BasniMaze>(book, "BasniMaze");
		Transform t = maze.transform;
		maze.MazeBg = MazeBg(t, false);
		maze.Hole = MazeSprite("Hole", t, MazeCell(0, 0), 90f, false);
		maze.Mouse = MazeSprite("BasniMouse", t, MazeCell(0, 0), 70f, true);
		maze.Kaban = MazeSprite("Kaban", t, MazeCell(3, 0), 80f, false);
		maze.Medved = MazeSprite("Medved", t, MazeCell(1, 4), 80f, false);
		maze.Lion = MazeSprite("Lion", t, MazeCell(5, 7), 90f, false);
		maze.objectsOnPopUn = new GameObject[] { MazeSprite("Net", t, MazeCell(5, 7), 90f, false) };
		maze.showParticleEffect = maze.bloodParticleEffect = maze.greenParticleEffect = GamePrefab("games/Sparkle");
		maze.princIntroSound = "games/voice";
		maze.mouseMouthAnim = MazeAnim(maze.Mouse.transform, "mouth", 2, 0);
		maze.mouseEyesAnim = MazeAnim(maze.Mouse.transform, "eyes", 2, 0);
		maze.hunter1EyesAnim = MazeAnim(maze.Kaban.transform, "eyes", 2, 0);
		maze.hunter2EyesAnim = MazeAnim(maze.Medved.transform, "eyes", 2, 0);
		maze.lionEyesAnim = MazeAnim(maze.Lion.transform, "eyes", 2, 0);
		foreach (GameObject go in new GameObject[] { maze.MazeBg, maze.Hole, maze.Mouse, maze.Kaban, maze.Medved, maze.Lion, maze.objectsOnPopUn[0] })
			go.SetActive(false);
		return maze;
	}

	// Puss in Boots' maze (Meadow, scene 1): the mouse finds its way to the lion; voices from
	// Resources en/Meadow_sounds.
	static PopUpBase PIBMazeGame(Book book)
	{
		PIBMaze maze = PopUpGame<PIBMaze>(book, "PIBMaze");
		Transform t = maze.transform;
		maze.MazeBg = MazeBg(t, false);
		maze.Hole = MazeSprite("PIBHole", t, MazeCell(0, 1), 90f, false);
		maze.Mouse = MazeSprite("PIBMouse", t, MazeCell(0, 1), 70f, true);
		maze.Lion = MazeSprite("PIBLion", t, MazeCell(5, 7), 90f, false);
		maze.objectsOnPopUn = new GameObject[0];
		maze.showParticleEffect = maze.bloodParticleEffect = maze.greenParticleEffect = GamePrefab("games/Sparkle");
		maze.princIntroSound = "voice";
		maze.helpSpeech = new string[] { "voice", "voice", "voice" };
		maze.mouseMouthAnim = MazeAnim(maze.Mouse.transform, "mouth", 2, 0);
		maze.mouseEyesAnim = MazeAnim(maze.Mouse.transform, "eyes", 2, 0);
		maze.lionEyesAnim = MazeAnim(maze.Lion.transform, "eyes", 2, 0);
		foreach (GameObject go in new GameObject[] { maze.MazeBg, maze.Hole, maze.Mouse, maze.Lion })
			go.SetActive(false);
		return maze;
	}

	// Sleeping Beauty's maze (Princess, scene 1): the prince picks up a sword (the hint shows how to swing
	// it), cuts the bushes in front of the gates and beats the boar, the bear and the wolf. Voices from
	// Resources.
	static PopUpBase SBGame(Book book)
	{
		SBMaze maze = PopUpGame<SBMaze>(book, "SBMaze");
		Transform t = maze.transform;
		maze.MazeBg = MazeBg(t, true);
		maze.Princ = MazeSprite("Princ", t, MazeCell(5, 0), 80f, true);
		maze.Kaban = MazeSprite("SBKaban", t, MazeCell(3, 3), 80f, false);
		maze.Medved = MazeSprite("SBMedved", t, MazeCell(0, 0), 80f, false);
		maze.Volk = MazeSprite("Volk", t, MazeCell(0, 3), 80f, false);
		maze.Swords = new GameObject[] { MazeSprite("Sword1", t, MazeCell(3, 1), 50f, false), MazeSprite("Sword2", t, MazeCell(5, 4), 50f, false), MazeSprite("Sword3", t, MazeCell(1, 1), 50f, false) };
		maze.Kusti = new GameObject[] { MazeSprite("Bush1", t, MazeCell(5, 3), 90f, false), MazeSprite("Bush2", t, MazeCell(1, 6), 90f, false), MazeSprite("Bush3", t, MazeCell(1, 5), 90f, false) };
		maze.showParticleEffect = maze.bloodParticleEffect = maze.greenParticleEffect = GamePrefab("games/Sparkle");
		maze.princIntroSound = maze.princOutroSound = maze.princOnHalfWay = "games/voice";
		maze.preKustiSounds = maze.vzyalMechSounds = maze.ubilZveryaSounds = new string[] { "games/voice" };
		maze.princMouthAnim = MazeAnim(maze.Princ.transform, "mouth", 2, 0);
		maze.princEyesAnim = MazeAnim(maze.Princ.transform, "eyes", 2, 0);
		maze.princSwordAnim = MazeAnim(maze.Princ.transform, "sword", 3, 2);
		maze.princSwordAnim.frameDelay = 0.2f;
		MazeHint hint = Add<MazeHint>("SBHint", t, 0f, 0f, -1f);
		hint.animation = MazeAnim(hint.transform, "hand", 2, 0);
		hint.hintObjects = new GameObject[] { MazeSprite("HintHand", hint.transform, new Vector3(0f, -1f, -0.1f), 120f, false) };
		hint.circles = new GameObject[] { MazeSprite("HintCircle1", hint.transform, Vector3.zero, 60f, false), MazeSprite("HintCircle2", hint.transform, Vector3.zero, 90f, false) };
		hint.pixel = MazeSprite("HintPixel", hint.transform, Vector3.zero, 100f, true);
		hint.pixel.transform.localScale = new Vector3(12.8f, 8f, 1f);
		hint.popUpCloseButton = maze.closeButton.gameObject.AddComponent<GKButton>();
		foreach (GameObject go in new GameObject[] { hint.hintObjects[0], hint.circles[0], hint.circles[1], hint.pixel })
			go.SetActive(false);
		maze.hint = hint;
		foreach (GameObject go in new GameObject[] { maze.MazeBg, maze.Princ, maze.Kaban, maze.Medved, maze.Volk })
			go.SetActive(false);
		foreach (GameObject go in maze.Swords)
			go.SetActive(false);
		foreach (GameObject go in maze.Kusti)
			go.SetActive(false);
		return maze;
	}

	// Find the objects: three fruits (and, in the HIDDEN mode, a leaf that is not one of them); found ones
	// go to the row below. Voices from Resources en/find.
	static PopUpBase FindGame(Book book, string name, FindPopUpObjectType mode)
	{
		FindPopUp find = PopUpGame<FindPopUp>(book, name);
		find.popUpType = mode;
		find.container = Obj(name + "Items", find.transform, 0f, 0f, 0f);
		Transform c = find.container.transform;
		Gk(name + "Background", c, 0f, 0.3f, 0.2f, 900f, 600f, false);
		find.PopUpMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
		find.introSound = find.outroSound = "find/voice";
		find.positionsList = new System.Collections.Generic.List<Vector3>();
		find.objects2Find = new System.Collections.Generic.List<FindPopUpObject>();
		string[] fruits = { "apple", "pear", "plum", "leaf" };
		for (int i = 0; i < (mode == FindPopUpObjectType.HIDDEN ? 4 : 3); i++)
		{
			Vector3 at = new Vector3(-3f + 2.4f * i, 0.8f - 0.5f * (i % 2), 0f);
			FindPopUpObject o = Gk(name + fruits[i], c, at.x, at.y, at.z, 100f, 100f, true).gameObject.AddComponent<FindPopUpObject>();
			o.type = mode == FindPopUpObjectType.HIDDEN ? (i < 3 ? FindPopUpObjectType.BY_RANDOM : FindPopUpObjectType.HIDDEN) : mode;
			o.findOrderIndex = i;
			o.onPopUpGO = o.gameObject;
			o.underPopUpGO = Gk(name + fruits[i] + "Found", c, 0f, 0f, -0.1f, 60f, 60f, false).gameObject;
			o.onPopUpPosition = at;
			o.onPopUpScale = o.underPopUpScale = Vector3.one;
			o.underPopUpPosition = new Vector3(-1.2f + 1.2f * i, -2f, -0.1f);
			o.onAfterFoundSound = o.onTapSound = "find/voice";
			o.hintIfNotFound = i < 3 ? "find/" + fruits[i] : "";
			find.positionsList.Add(new Vector3(1.2f - 1.2f * i, -2f, -0.1f));
			find.objects2Find.Add(o);
		}
		find.findItemsCount = 3;
		find.container.SetActive(false);
		return find;
	}

	// Tap the things on the picture (Cinderella, scene 2): each flies to the shelf below. Pictures from
	// the book's Cinderella bundle, sounds from Cinderella_sounds.
	static PopUpBase TaskGame(Book book)
	{
		PopUpTask task = PopUpGame<PopUpTask>(book, "PopUpTask");
		task.self = task.gameObject.AddComponent<GKObject>();
		task.bgTextureName = "task_bg";
		string[] things = { "task_cup", "task_spoon", "task_plate" };
		task.objectsToFind = new PopUpTask.TapObject[things.Length];
		for (int i = 0; i < things.Length; i++)
		{
			PopUpTask.TapObject o = new PopUpTask.TapObject();
			o.texturename = things[i];
			o.soundOnTap = "task_tap";
			o.positionOnPopUp = new Vector3(-2.5f + 2.5f * i, 0.8f - 0.4f * i, -0.1f);
			o.positionOnDownShelf = new Vector3(-1f + 1f * i, -2.5f, -0.2f);
			o.scaleTo = 0.5f;
			task.objectsToFind[i] = o;
		}
		return task;
	}

	// The medal (Cinderella, scene 2): one quarter stays, the other three come back as a row of four
	// coloured pieces each; the piece of the quarter's colour goes into the medal. Stones from the
	// prefab games/MedalStone, voices from Resources en/Cinderella_sounds.
	static PopUpBase MedalGame(Book book)
	{
		GameMedal medal = PopUpGame<GameMedal>(book, "GameMedal");
		Transform t = medal.transform;
		medal.bg = Gk("MedalBackground", t, 0f, 0.5f, 0.3f, 900f, 650f, false);
		medal.showParticleEffect = GamePrefab("games/Sparkle");
		medal.prefabName = "games/MedalStone";
		medal.soundGameObject = Obj("MedalSounds", t, 0f, 0f, 0f);
		medal.piecePicked = medal.medalIsReady = medal.rightPlace = medal.wrongPlace = medal.introVoice = "medal";
		medal.wrongVoice = medal.rightVoice = new string[] { "medal" };
		medal.colors = new Vector3[] { new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 1f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 1f), new Vector3(0f, 1f, 1f) };
		medal.piecesHidePositions = new Vector2[] { new Vector2(-5f, 1f), new Vector2(-5f, 2f), new Vector2(5f, 2f), new Vector2(5f, 1f) };
		medal.symbols = new GKObject[] { Gk("Symbol1", t, -1.5f, 2.5f, -0.1f, 40f, 40f, false), Gk("Symbol2", t, 1.5f, 2.5f, -0.1f, 40f, 40f, false) };
		medal.symbols[0].opacity = medal.symbols[1].opacity = 0f;
		medal.readyPieces = new MedalPiece[4];
		medal.arrayOfPieces = new GameMedal.Pieces[4];
		// The rows of pieces lie in the game itself (their Awake keeps their places, and opening the game
		// switches them on), unseen until their turn; GOPieces, a tray picture that the game only ever
		// switches off, starts off.
		medal.GOPieces = Gk("MedalTray", t, 0f, -2f, 0.2f, 900f, 160f, false).gameObject;
		for (int i = 0; i < 4; i++)
		{
			medal.readyPieces[i] = MedalQuarter("MedalQuarter" + i, t, 0f, 1.2f, false);
			medal.readyPieces[i].gameObject.SetActive(false);
			medal.arrayOfPieces[i] = new GameMedal.Pieces();
			medal.arrayOfPieces[i].pieces = new MedalPiece[4];
			for (int j = 0; j < 4; j++)
			{
				MedalPiece piece = MedalQuarter("MedalPiece" + i + j, t, -3.3f + 2.2f * j, -0.6f - 0.8f * i, true);
				piece.GetComponent<GKObject>().opacity = piece.blik.opacity = piece.shadow.opacity = 0f;
				medal.arrayOfPieces[i].pieces[j] = piece;
			}
		}
		medal.bg.gameObject.SetActive(false);
		medal.GOPieces.SetActive(false);
		return medal;
	}

	static MedalPiece MedalQuarter(string name, Transform parent, float x, float y, bool touch)
	{
		MedalPiece piece = Gk(name, parent, x, y, 0f, 110f, 110f, touch).gameObject.AddComponent<MedalPiece>();
		piece.blik = Gk(name + "Blik", piece.transform, 0f, 0f, -0.02f, 110f, 110f, false);
		piece.shadow = Gk(name + "Shadow", piece.transform, 0.1f, -0.1f, 0.02f, 110f, 110f, false);
		if (touch)
			piece.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
		return piece;
	}

	// Catch the mouse with the hat (Meadow, scene 1): the root is named PIB (the spawners parent the
	// mouse and the hat to it); at half scale the mouse runs along the bottom and a tap drops the hat from
	// above it: HatSpawner, in the middle, adds the tap's x less 20 (the GUI's middle) to its own.
	static PopUpBase PIBGame(Book book)
	{
		BasePIB pib = PopUpGame<BasePIB>(book, "PIB");
		Transform t = pib.transform;
		t.localScale = new Vector3(0.5f, 0.5f, 1f);
		pib.background = Gk("PIBBackground", t, 0f, 0f, 0.5f, 1600f, 1200f, false).gameObject;
		pib.curtain = Gk("Curtain", t, -9f, 2f, 0.2f, 300f, 800f, false).gameObject;
		pib.vase = Gk("Vase", t, 9f, -3f, 0.2f, 200f, 300f, false).gameObject;
		MouseSpawner mice = Add<MouseSpawner>("MouseSpawner", t, 6.8f, -5f, -2f);
		mice.mousePrefab = GamePrefab("games/Mouse").transform;
		mice.hatMissSound = mice.mouseSound = mice.mouseCaughtSound = "pib";
		mice.pussMissSpeach = new string[] { "pib", "pib", "pib" };
		HatSpawner hats = Add<HatSpawner>("HatSpawner", t, 0f, -1f, -2f);
		hats.hatPrefab = GamePrefab("games/Hat").transform;
		pib._objects = new GameObject[] { mice.gameObject, hats.gameObject };
		foreach (GameObject go in new GameObject[] { pib.background, pib.curtain, pib.vase, mice.gameObject, hats.gameObject })
			go.SetActive(false);
		return pib;
	}

	static Object PIBMousePrefab()
	{
		GKObject mouse = Gk("PIBRunner", null, 0f, 0f, 0f, 160f, 100f, false);
		mouse.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1f, 1f);
		return mouse.gameObject;
	}

	// The hat falls by its Rigidbody (FallDownScript) and catches what its trigger meets (HatCollider).
	static Object PIBHatPrefab()
	{
		GKObject hat = Gk("Hat", null, 0f, 0f, 0f, 140f, 120f, false);
		BoxCollider box = hat.gameObject.AddComponent<BoxCollider>();
		box.size = new Vector3(1.4f, 1.2f, 1f);
		box.isTrigger = true;
		hat.gameObject.AddComponent<Rigidbody>();
		hat.gameObject.AddComponent<FallDownScript>().pref = Add<ParticleSystem>("HatDust", hat.transform, 0f, 0f, 0f);
		hat.gameObject.AddComponent<HatCollider>();
		return hat.gameObject;
	}
}
