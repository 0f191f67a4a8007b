// The scene table's part for the book scenes: for each book's sceneName, what its scene file would hold
// (Book with its Cover and page colliders, the camera rig that UIManager moves between the top and the
// front view, the buttons on a separate GUI camera, BookScene with the tooltip templates, the music, and
// the scene pages of Book.scenes[] with their BookObjects and Event* components). The page list is
// Assets/Resources/pages/storybook.xml; the art and sounds come from the book's downloaded bundles.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static readonly string[] bookScenes = { "Princess", "Cinderella", "Meadow", "Kettle", "Snowfox", "Moonboat", "Clockwork", "Raincloud", "Stargazer" };

	static void RegisterBooks()
	{
		foreach (string name in bookScenes)
		{
			string scene = name;
			Player.RegisterScene(scene, delegate { BookSceneFor(scene); });
		}
	}

	// Where the pop-up games go: called for every book scene once its scene pages
	// (book.scenes: "scene1", "scene2") are built. Put games on those pages (their BookObjects are in
	// page.objects, their events under the page) or add pages with ScenePage and list them in the page
	// list named by book.xmlFileName.
	static partial void AddPopUps(string sceneName, Book book);

	public static void BookSceneFor(string sceneName)
	{
		// The buttons and tooltips live in their own corner of the world, seen only by the GUI camera: at
		// x 20, where HatSpawner takes 20 off a tap's x and PCManager puts the parental gate in a book.
		GameObject gui = Obj("GUI", null, 20f, 0f, 0f);
		Camera guiCam = Obj("GUICamera", gui.transform, 0f, 0f, -10f).AddComponent<Camera>();
		guiCam.tag = "MainCamera";
		guiCam.orthographic = true;
		guiCam.orthographicSize = 4f;
		guiCam.depth = 1f;
		guiCam.clearFlags = CameraClearFlags.Depth;

		// UIManager moves the wrapper between the top and the front view; Book tilts the rotation part
		// and slides the camera part along x.
		GameObject wrapper = Obj("CameraWrapper", null, 0.05f, 1.8f, -8.8f);
		GameObject rotation = Obj("CameraRotation", wrapper.transform, 0f, 0f, 0f);
		GameObject cameraGo = Obj("CameraGo", rotation.transform, 0f, -1.8f, 4.3f);
		Camera bookCam = cameraGo.AddComponent<Camera>();
		bookCam.fieldOfView = 60f;

		Book book = Obj("Book", null, 0f, 0f, 0f).AddComponent<Book>();
		Transform b = book.transform;
		// A single-book edition (its default platform's name contains "standalone", as BookLoader tests)
		// reads its own page list: the trial's free pages and the buy page.
		book.xmlFileName = PlatformsManager.sharedObject().GetDefaultPlatform().name.ToLower().Contains("standalone") ? "singlebook" : "storybook";
		book.rayCamera = bookCam;
		book.guiCamera = guiCam;
		book.cameraGo = cameraGo.transform;
		book.cameraRotationGo = rotation.transform;
		BoxCollider plane = Obj("BookPlane", b, 0f, 0f, 0.1f).AddComponent<BoxCollider>();
		plane.size = new Vector3(8f, 5.4f, 0.1f);
		plane.tag = "Book";

		Cover cover = Obj("Cover", b, 0f, 0f, 0f).AddComponent<Cover>();
		Transform c = cover.transform;
		cover.book = book;
		cover.progress = 1f;
		cover.cover_gameobject = Obj("CoverMesh", c, 0f, 0f, 0f);
		cover.pages_gameobject = Obj("PagesMesh", c, 0f, 0f, 0f);
		cover.flipping_page_gameobject = Obj("FlippingPage", c, 0f, 0f, 0f);
		cover.left_page_go = Obj("LeftPage", c, 0f, 0f, 0f);
		cover.left_page_go.tag = "LeftPage";
		cover.right_page_go = Obj("RightPage", c, 0f, 0f, 0f);
		cover.right_page_go.tag = "RightPage";
		GameObject shadow = Obj("CoverShadow", c, 0f, 0f, 0.02f);
		shadow.AddComponent<MeshRenderer>();
		cover.cover_shadow = shadow.transform;
		cover.shadow = Obj("Shadow", c, 0f, 0f, 0.03f).transform;
		cover.shadow.gameObject.AddComponent<MeshRenderer>();
		cover.cover_materials = Materials("cover-1", "cover-2", "inside-1", "inside-2", "side");
		cover.pages_materials = Materials("pages", "page-left", "page-right");
		cover.flipping_page_materials = Materials("flip-front", "flip-back");
		cover.contents_left_material = Materials("contents-left")[0];
		cover.contents_right_material = Materials("contents-right")[0];
		book.cover = cover;

		GameObject musics = Obj("Music", null, 0f, 0f, 0f);
		book.defaultMusic = Music("theme", musics.transform);

		UIManager ui = Obj("UIManager", null, 0f, 0f, 0f).AddComponent<UIManager>();
		Transform g = gui.transform;
		ui.book = book;
		ui.rayCamera = bookCam;
		ui.cameraWrapper = wrapper;
		ui.menu = Gk("MenuButton", g, -5.8f, 3.3f, 0f, 100f, 100f, true);
		ui.contents = Gk("ContentsButton", g, -4.6f, 3.3f, 0f, 100f, 100f, true);
		ui.left = Gk("LeftButton", g, -5.8f, -3.2f, 0f, 120f, 120f, true);
		ui.right = Gk("RightButton", g, 5.8f, -3.2f, 0f, 120f, 120f, true);
		ui.loaderPixel = Gk("BookLoaderPixel", g, 0f, 0f, -1f, 1280f, 800f, true);
		book.uimanager = ui;

		BookScene scene = Obj("BookScene", null, 0f, 0f, 0f).AddComponent<BookScene>();
		scene.book = book;
		scene.uimanager = ui;
		book.scene = scene;
		GameObject templates = Obj("Templates", g, 0f, 0f, -0.5f);
		GKObject talk = Gk("TalkTooltip", templates.transform, 0f, 0f, 0f, 10f, 10f, false);
		scene.talkTooltip = talk.gameObject.AddComponent<TalkTooltip>();
		scene.talkTooltip.self = talk;
		scene.talkTooltip.gktext = Text("text", talk.transform, 0f, -0.2f, -0.1f);
		scene.talkTooltip.twodCamera = guiCam;
		scene.talkTooltip.threedCamera = bookCam;
		scene.talkTooltip.tooltipImage = Blank("talk-tooltip");
		GKObject info = Gk("InfoTooltip", templates.transform, 0f, 0f, 0f, 10f, 10f, false);
		scene.infoTooltip = info.gameObject.AddComponent<InfoTooltip>();
		scene.infoTooltip.self = info;
		scene.infoTooltip.gktext = Text("text", info.transform, 0f, 0f, -0.1f);
		scene.infoTooltip.tooltipImage = Blank("info-tooltip");
		scene.stateAnimate = Add<StateAnimate>("StateAnimate", templates.transform, 0f, 0f, 0f);
		scene.talkAnimate = Add<TalkAnimate>("TalkAnimate", templates.transform, 0f, 0f, 0f);
		templates.SetActive(false);

		Obj("Pages", b, 0f, 0f, 0f);
		Page scene1 = ScenePage(book, "scene1", Music("scene", musics.transform));
		BookObject hero = Thing(scene1, "hero", -1.2f, 1.3f, 90f, 180f, true);
		hero.soundName = "hero";
		EventTalkTooltip hello = Event<EventTalkTooltip>(scene1, "heroTalks", hero, EventBase.StartOn.onTap);
		hello.shortText = "book_hero_talk";
		hello.targetObject = hero.GetComponent<GKObject>();
		hello.time = 2f;
		BookObject tree = Thing(scene1, "tree", 0.4f, 1.4f, 120f, 200f, true);
		EventMove sway = Event<EventMove>(scene1, "treeSways", tree, EventBase.StartOn.onTap);
		sway.positions = new Vector3[] { new Vector3(0.6f, 1.4f, 0f), new Vector3(0.4f, 1.4f, 0f) };
		sway.moveTime = 0.6f;
		sway.targetObject = tree.gameObject;
		EventRotateObject turn = Event<EventRotateObject>(scene1, "treeTurns", tree, EventBase.StartOn.none);
		turn.bo = tree;
		turn.angleY = 30f;
		turn.time = 0.3f;
		EventBase rustle = Event<EventBase>(scene1, "treeRustles", tree, EventBase.StartOn.none);
		rustle.soundName = "leaves";
		sway.onComplete = new EventBase[] { turn };
		turn.onComplete = new EventBase[] { rustle };
		BookObject bird = Thing(scene1, "bird", 1.8f, 2f, 80f, 60f, true);
		for (int i = 0; i < 2; i++)
			bird.states.Add(Gk("bird-frame" + i, bird.transform, 0f, 0f, -0.01f, 80f, 60f, false));
		EventStateAnimation flap = Event<EventStateAnimation>(scene1, "birdFlaps", bird, EventBase.StartOn.onTap);
		flap.bo = bird;
		flap.endFrame = 1;
		flap.frameDelay = 0.2f;
		flap.time = 1f;
		EventInfoTooltip about = Event<EventInfoTooltip>(scene1, "sceneInfo", hero, EventBase.StartOn.none);
		about.shortText = "book_scene1_info";
		// Its voice (a blank clip of a second) sets how long the tooltip stays.
		about.infoVoice = about.gameObject.AddComponent<GKMusic>();
		about.gameObject.AddComponent<AudioSource>().clip = new AudioClip();
		scene1.startEvents = new EventBase[] { about };

		Page scene2 = ScenePage(book, "scene2", book.defaultMusic);
		BookObject apple = Thing(scene2, "apple", -1.5f, 0.8f, 60f, 60f, true);
		apple.transform.localPosition += new Vector3(0f, 0f, -0.1f);
		apple.dragndrop = true;
		BookObject basket = Thing(scene2, "basket", 1.5f, 0.6f, 120f, 80f, true);
		EventDragedToPlace placed = Event<EventDragedToPlace>(scene2, "appleInBasket", apple, EventBase.StartOn.onDrag);
		placed.positionToDrag = basket.transform.localPosition;
		placed.precision = 0.5f;
		EventTalkTooltip thanks = Event<EventTalkTooltip>(scene2, "basketThanks", basket, EventBase.StartOn.none);
		thanks.shortText = "book_basket_talk";
		thanks.targetObject = basket.GetComponent<GKObject>();
		thanks.time = 2f;
		placed.eventsToStart = new EventBase[] { thanks };

		book.scenes = new Page[] { scene1, scene2 };
		AddPopUps(sceneName, book);
		foreach (Page p in book.scenes)
			p.gameObject.SetActive(false);
	}

	static Material[] Materials(params string[] names)
	{
		Material[] m = new Material[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			m[i] = new Material(Shader.Find("Diffuse"));
			m[i].name = names[i];
		}
		return m;
	}

	// Music of a page, from the book's <scene>_music bundle; kept outside the pages so it is awake.
	static CoreMusic Music(string file, Transform parent)
	{
		CoreMusic music = Add<CoreMusic>("music-" + file, parent, 0f, 0f, 0f);
		music.fileName = file;
		return music;
	}

	// A scene page under Pages: it stands up from the book (its y is the world's -z) and is switched
	// off until the book opens it.
	public static Page ScenePage(Book book, string name, CoreMusic music)
	{
		Page page = Add<Page>(name, book.transform.Find("Pages"), 0f, 0f, -0.1f);
		page.transform.localEulerAngles = new Vector3(270f, 0f, 0f);
		page.book = book;
		page.music = music;
		page.objects = new BookObject[0];
		page.initEvents = new EventBase[0];
		page.startEvents = new EventBase[0];
		return page;
	}

	// A tappable picture of the page (w x h pixels, 100 to a unit), listed in page.objects.
	public static BookObject Thing(Page page, string name, float x, float y, float w, float h, bool show)
	{
		GKObject gk = Gk(name, page.transform, x, y, 0f, w, h, true);
		gk.tag = "BookObject";
		BookObject bo = gk.gameObject.AddComponent<BookObject>();
		bo.defaultShow = show;
		bo.states = new List<GKObject>();
		List<BookObject> all = new List<BookObject>(page.objects);
		all.Add(bo);
		page.objects = all.ToArray();
		return bo;
	}

	// An event on its own object of the page, for the target's picture.
	public static T Event<T>(Page page, string name, BookObject target, EventBase.StartOn startOn) where T : EventBase
	{
		T e = Add<T>(name, page.transform, 0f, 0f, 0f);
		e.target = target.GetComponent<GKObject>();
		e.startOn = startOn;
		return e;
	}
}
