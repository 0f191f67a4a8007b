// The scenes of the single-book editions: the first-run downloader, the Amazon build's first scene,
// the Euro and Russian book menus and their loaders (what those scene files would hold).
using UnityEngine;

public static partial class Scenes
{
	static void RegisterStandalone()
	{
		// Registers the six scenes of the single-book editions by name.
		Player.RegisterScene("SingleBookLoader", SingleBookLoaderScene);
		Player.RegisterScene("SingleBookDownloader", SingleBookDownloaderScene);
		Player.RegisterScene("EuroMenu", EuroMenuScene);
		Player.RegisterScene("RussianMenu", RussianMenuScene);
		Player.RegisterScene("EuroLoader", EuroLoaderScene);
		Player.RegisterScene("RussianLoader", RussianLoaderScene);
	}

	// First scene of the Amazon single-book build: unpacks the bundled book, logos, then EuroMenu.
	static void SingleBookLoaderScene()
	{
		Cam("Main Camera", 0f);
		SingleBookLoader loader = Add<SingleBookLoader>("SingleBookLoader", null, 0f, 0f, 0f);
		Transform t = loader.transform;
		// Both the logo and the tale start switched off, at the end of this method. The white
		// full-screen picture at z 2 lies behind them.
		loader.isLoader = true;
		loader.logo = Gk("StudioLogo", t, 0f, 0.5f, 0f, 600f, 300f, false);
		// The studio title is a child of the logo, 2.2 below it, so it shows and moves with the
		// logo.
		loader.logoTitle = Gk("StudioTitle", loader.logo.transform, 0f, -2.2f, 0f, 500f, 80f, false);
		loader.tale = Gk("TaleBackground", t, 0f, 0f, 1f, 1280f, 800f, false);
		loader.taleTitleEng = Gk("TaleTitleEng", loader.tale.transform, 0f, 1f, -0.1f, 800f, 200f, false);
		// Both tale titles occupy the same place. The Russian one starts fully transparent.
		loader.taleTitleRus = Gk("TaleTitleRus", loader.tale.transform, 0f, 1f, -0.1f, 800f, 200f, false);
		loader.taleTitleRus.opacity = 0f;
		loader.white = Gk("White", t, 0f, 0f, 2f, 1280f, 800f, false);
		loader.logo.gameObject.SetActive(false);
		loader.tale.gameObject.SetActive(false);
	}

	static void SingleBookDownloaderScene()
	{
		Cam("Main Camera", 0f);
		SingleBookDownloader d = Add<SingleBookDownloader>("SingleBookDownloader", null, 0f, 0f, 0f);
		Transform t = d.transform;
		// Shader.Find returns null when the shader is not included in the build.
		d.progressMaterial = new Material(Shader.Find("Custom/Progress"));
		GKObject bar = Gk("ProgressBar", t, 0f, -3.2f, -0.2f, 800f, 40f, false);
		// The bar's first material slot gets the same Material object kept in progressMaterial.
		bar.materials[0] = d.progressMaterial;
		d.charsContainer = Obj("Chars", t, 0f, -0.5f, -0.1f);
		d.downloadTextContainer = Obj("DownloadText", t, 0f, -2.4f, -0.2f);
		d.pixelContainer = Obj("Pixel", t, 0f, 0f, -1f);
		DownloadLocation en = new DownloadLocation();
		en.language = "en";
		en.loadingPath = "SingleBookDownloader/download_en";
		// Only one location is set: "en", with its loading path.
		d.locations = new DownloadLocation[] { en };
	}

	// A menu button: a GameKit picture with its pressed picture, a GKButton and the BookObject the
	// menu orders by render queue.
	static GKButton MenuButton(string name, Transform parent, float x, float y)
	{
		// A 260×90 picture with a same-size pressed picture 0.05 in front of it. The pressed
		// picture is created with the bool argument false.
		GKObject gk = Gk(name, parent, x, y, 0f, 260f, 90f, true);
		GKButton b = gk.gameObject.AddComponent<GKButton>();
		b.button = gk;
		b.buttonOver = Gk(name + "Over", gk.transform, 0f, 0f, -0.05f, 260f, 90f, false);
		gk.gameObject.AddComponent<BookObject>();
		return b;
	}

	static GKObject Curtain(string name, Transform parent)
	{
		// Each curtain is a full-screen 1280×800 picture at z -6, in front of the menu. Each
		// starts switched off.
		GKObject pixel = Gk(name, parent, 0f, 0f, -6f, 1280f, 800f, true);
		pixel.gameObject.SetActive(false);
		return pixel;
	}

	// The shelf of the other books that slides in from the right edge, with its dimming pixel.
	static SlidingBookShelf Shelf(Transform parent)
	{
		// The shelf starts at x 20, beyond the right edge. Its three book places sit at x -1.3 and
		// y 2.4, 0 and -2.4.
		GameObject root = Obj("ShelfRoot", parent, 0f, 0f, -1f);
		SlidingBookShelf shelf = Add<SlidingBookShelf>("BookShelf", root.transform, 20f, 0f, -1f);
		Gk("ShelfBoard", shelf.transform, 0f, 0f, 0.1f, 1116f, 806f, false);
		shelf.handle = Gk("ShelfHandle", shelf.transform, -5.27f, 0f, -0.1f, 62f, 300f, true).gameObject;
		shelf.pixel = Gk("ShelfPixel", root.transform, 0f, 0f, 0f, 1280f, 800f, true);
		shelf.bookContainers = new GameObject[3];
		for (int i = 0; i < 3; i++)
			shelf.bookContainers[i] = Obj("BookPlace" + (i + 1), shelf.transform, -1.3f, 2.4f - 2.4f * i, -0.2f);
		return shelf;
	}

	static GKMusic Music(Transform parent)
	{
		GameObject go = Obj("Music", parent, 0f, 0f, 0f);
		// Setting a tag that is not defined in the project's tag list throws in Unity, so "music"
		// must exist there.
		go.tag = "music";
		go.AddComponent<AudioSource>();
		return go.AddComponent<GKMusic>();
	}

	static void EuroMenuScene()
	{
		Camera cam = Cam("Main Camera", 0f);
		// The adaptor's uiCamera is the very camera it is attached to.
		cam.gameObject.AddComponent<ScreenAdaptorCamera>().uiCamera = cam;
		UIManagerEn ui = Add<UIManagerEn>("UIManager", null, 0f, 0f, 0f);
		Transform m = ui.transform;
		Gk("Background", m, 0f, 0f, 5f, 1280f, 800f, false);

		BookAdapter book = Add<BookAdapter>("Book3D", m, -3f, 0f, 0f);
		GKObject front = Gk("front", book.transform, 0f, 0f, 0f, 400f, 500f, true);
		// The cover's front and its left side are taken from the first material of each picture.
		book.CoverFace = front.materials[0];
		book.CoverLeftSide = Gk("side", book.transform, -2.1f, 0f, 0f, 40f, 500f, false).materials[0];
		book.titleContainer = Obj("TitleContainer", m, -3f, 3.6f, -0.1f);
		ui.bookAdapter = book;

		MenuLocation en = new MenuLocation();
		en.language = "en";
		// All five buttons share the column at x 3.5. ReadToMe, AutoPlay and ReadMySelf sit at y
		// 1.5, 0 and -1.5, while Policy and Restore sit at 0.8 and -0.8, the same heights as their
		// shadows below.
		en.ReadToMe = MenuButton("ReadToMe", m, 3.5f, 1.5f);
		en.AutoPlay = MenuButton("AutoPlay", m, 3.5f, 0f);
		en.ReadMySelf = MenuButton("ReadMySelf", m, 3.5f, -1.5f);
		en.Policy = MenuButton("Policy", m, 3.5f, 0.8f);
		en.Restore = MenuButton("Restore", m, 3.5f, -0.8f);
		ui.locations = new MenuLocation[] { en };
		ui.options = Gk("Options", m, -7f, 4.2f, 0f, 120f, 120f, true);
		ui.options.gameObject.AddComponent<GKButton>();
		ui.amazon = Gk("Amazon", m, -7f, -4.2f, 0f, 120f, 120f, true);
		ui.rusLangBtn = Gk("RusLang", m, 2.6f, 2.7f, 0f, 120f, 80f, true);
		ui.engLangBtn = Gk("EngLang", m, 4.4f, 2.7f, 0f, 120f, 80f, true);
		ui.shadow = Gk("MenuShadow", m, 3.5f, 0f, 0.5f, 400f, 500f, false);
		ui.restoreShadow = Gk("RestoreShadow", m, 3.5f, -0.8f, 0.5f, 300f, 120f, false);
		ui.policyShadow = Gk("PolicyShadow", m, 3.5f, 0.8f, 0.5f, 300f, 120f, false);
		ui.whitePixel = Curtain("WhitePixel", m);
		ui.treePixel = Curtain("TreePixel", m);
		ui.loaderPixel = Curtain("LoaderPixel", m);
		ui.music = Music(m);

		// The hanging sign: title, or settings with the two volume sliders, lowered and raised by
		// the "down" and "up" clips.
		EuroMenuSettings s = Add<EuroMenuSettings>("Settings", m, 0f, 0f, 0f);
		s.rayCamera = cam;
		s.root = Obj("Sign", s.transform, 3.5f, 3.6f, 0f);
		Animation anim = s.root.AddComponent<Animation>();
		// Both clips are new and empty; only their names, "up" and "down", are registered on the
		// sign.
		anim.AddClip(new AnimationClip(), "up");
		anim.AddClip(new AnimationClip(), "down");
		Transform sign = s.root.transform;
		s.mainMount = Obj("MainMount", sign, 0f, 0f, 0f);
		s.title = Gk("Title", sign, 0f, 0f, 0f, 500f, 120f, false).gameObject;
		s.chain = Gk("Chain", sign, 0f, 0.6f, 0f, 40f, 80f, false).gameObject;
		s.mount = Gk("Mount", sign, 0f, -1f, 0f, 500f, 200f, false).gameObject;
		s.soundSliderBG = Gk("SoundSliderBG", sign, -0.55f, -0.8f, 0.05f, 240f, 30f, false).gameObject;
		s.musicSliderBG = Gk("MusicSliderBG", sign, -0.55f, -1.4f, 0.05f, 240f, 30f, false).gameObject;
		// Each knob is a child of its 240-pixel track and starts 0.55 to the right of it.
		s.soundSlider = Gk("polzunok1", s.soundSliderBG.transform, 0.55f, 0f, -0.05f, 50f, 50f, true).gameObject;
		s.musicSlider = Gk("polzunok2", s.musicSliderBG.transform, 0.55f, 0f, -0.05f, 50f, 50f, true).gameObject;
		s.backButton = Gk("Back", s.mount.transform, -2f, 0.5f, -0.1f, 100f, 100f, true);
		ui.settings = s;
		// settings and soundSettings get the same component.
		ui.soundSettings = s;
		ui.bookShelf = Shelf(m);
	}

	static void RussianMenuScene()
	{
		Camera cam = Cam("Main Camera", 0f);
		cam.gameObject.AddComponent<ScreenAdaptorCamera>().uiCamera = cam;
		BookMainMenuRu menu = Add<BookMainMenuRu>("BookMainMenuRu", null, 0f, 0f, 0f);
		Transform m = menu.transform;
		Gk("Background", m, 0f, 0f, 5f, 1280f, 800f, false);
		UIManagerRu ui = Add<UIManagerRu>("UIManagerRu", m, 0f, 0f, 0f);
		ui.rayCamera = cam;
		ui.bookMainMenu = menu;
		// The menu and its UI manager refer to each other in both directions.
		menu.uimanager = ui;

		// The footer is placed against the bottom of the screen by its adaptor; the menu shows
		// when every adaptor is done.
		GameObject footer = Obj("Footer", m, 0f, 0f, 0f);
		ScreenAdaptor adaptor = footer.AddComponent<ScreenAdaptor>();
		adaptor.anchor = ScreenAdaptor.Anchor.BOTTOM_CENTER;
		// The adaptor is given a 16×3 area. The fence and flower are its children, so they move
		// with the footer.
		adaptor.size = new Vector3(16f, 3f, 0f);
		menu.house = Gk("House", m, 3.5f, 1f, 1f, 400f, 400f, false);
		ui.house = menu.house;
		menu.fence = Gk("Fence", footer.transform, 0f, 0f, 0.5f, 1280f, 200f, false);
		menu.flower = Gk("Flower", footer.transform, -6.5f, 0.5f, 0.4f, 100f, 150f, false);
		menu.menu = Gk("Menu", m, -4f, -0.5f, 0f, 400f, 500f, false);
		menu.titleContainer = Obj("TitleContainer", m, 0f, 4.8f, 0f);
		menu.settingsAndroid = Gk("SettingsAndroid", m, -7f, 4.2f, -0.1f, 120f, 120f, true);
		menu.settingsIOS = Gk("SettingsIOS", m, -5.5f, 4.2f, -0.1f, 120f, 120f, true);
		menu.whitePixel = Curtain("WhitePixel", m);
		menu.treePixel = Curtain("TreePixel", m);
		menu.loaderPixel = Curtain("LoaderPixel", m);
		menu.music = Music(m);

		// The one location built here is for "en".
		MenuLocationRu en = new MenuLocationRu();
		en.language = "en";
		Transform b = menu.menu.transform;
		en.ReadToMe = Gk("ReadToMe", b, 0f, 1.4f, -0.1f, 300f, 100f, true);
		en.AutoPlay = Gk("AutoPlay", b, 0f, 0f, -0.1f, 300f, 100f, true);
		en.ReadMySelf = Gk("ReadMySelf", b, 0f, -1.4f, -0.1f, 300f, 100f, true);
		GameObject perch = Obj("CockPerch", m, 6.5f, -2.5f, 0f);
		// The cock is a child of its perch at (6.5, -2.5).
		en.Cock = Gk("Cock", perch.transform, 0f, 0f, -0.1f, 150f, 200f, true);

		OptionsMenuRu options = Add<OptionsMenuRu>("OptionsMenu", m, 0f, 0f, -1f);
		options.uimanager = ui;
		options.options_menu = Gk("OptionsPanel", options.transform, 0f, 0f, 0f, 700f, 600f, false);
		Transform o = options.options_menu.transform;
		options.back = Gk("OptionsBack", o, -3f, 2.4f, -0.1f, 100f, 100f, true);
		options.policiesContainer = Obj("Policies", o, 0f, 0f, 0f);
		options.restoresContainer = Obj("Restores", o, 0f, 0f, 0f);
		en.Policy = Gk("Policy", o, -1.5f, -2f, -0.1f, 250f, 90f, true);
		en.Restore = Gk("Restore", o, 1.5f, -2f, -0.1f, 250f, 90f, true);
		// The handler sits on the options panel. Its buttons and sliders are set before Sound
		// runs, because Sound changes their layers.
		SoundSettingsHandler sound = Add<SoundSettingsHandler>("SoundSettings", o, 0f, 0.5f, -0.1f);
		sound.musicButton = Gk("musicButton", sound.transform, 0f, 0f, -0.1f, 60f, 60f, true);
		sound.soundButton = Gk("soundButton", sound.transform, 0f, -0.8f, -0.1f, 60f, 60f, true);
		sound.musicSlider = Slider("MusicSlider", sound.transform, 0f);
		sound.soundSlider = Slider("SoundSlider", sound.transform, -0.8f);
		Sound(sound);
		menu.soundSettings = sound;
		menu.optionsMenu = options;
		menu.locations = new MenuLocationRu[] { en };

		// Nothing in the code opens this menu; the scene still holds it.
		ContinueMenuRu cont = Add<ContinueMenuRu>("ContinueMenu", m, 0f, 0f, -1f);
		cont.uimanager = ui;
		cont.continueButton = Gk("Continue", cont.transform, 0f, 0.6f, -0.1f, 300f, 90f, true);
		cont.start_over = Gk("StartOver", cont.transform, 0f, -0.6f, -0.1f, 300f, 90f, true);
		cont.back = Gk("ContinueBack", cont.transform, -2.5f, 1.8f, -0.1f, 100f, 100f, true);
		menu.continueMenu = cont;
		menu.bookShelf = Shelf(m);
	}

	static LoaderLocale LoaderText(Transform parent)
	{
		LoaderLocale en = new LoaderLocale();
		en.localeName = "en";
		en.loaderText = Gk("LoadingText_en", parent, 0f, -2.5f, 0f, 400f, 80f, false);
		// The loop runs over the length of the dots array, so it relies on LoaderLocale providing
		// that array. Dots are placed at x 2.2, 2.5, 2.8 and so on, to the right of the loading
		// text.
		for (int i = 0; i < en.dots.Length; i++)
			en.dots[i] = Gk("dot" + (i + 1), en.loaderText.transform, 2.2f + 0.3f * i, 0f, 0f, 20f, 20f, false);
		return en;
	}

	static void EuroLoaderScene()
	{
		EuroSceneLoader loader = Add<EuroSceneLoader>("EuroLoader", null, 0f, 0f, 0f);
		loader.mainCamera = Cam("LoaderCamera", 1f);
		GameObject screen = Obj("LoaderScreen", null, 0f, 0f, 0f);
		Gk("LoaderBackground", screen.transform, 0f, 0f, 1f, 1280f, 800f, false);
		// The Euro loader only gets the locale list.
		loader.loaderText = new LoaderLocale[] { LoaderText(screen.transform) };
		loader.objects = new GameObject[] { screen };
		// The loader pixel at z -1 lies in front of the background at z 1.
		loader.loaderPixel = Gk("LoaderPixel", loader.transform, 0f, 0f, -1f, 1280f, 800f, true);
	}

	static void RussianLoaderScene()
	{
		RussianSceneLoader loader = Add<RussianSceneLoader>("RussianLoader", null, 0f, 0f, 0f);
		loader.mainCamera = Cam("LoaderCamera", 1f);
		GameObject screen = Obj("LoaderScreen", null, 0f, 0f, 0f);
		Gk("LoaderBackground", screen.transform, 0f, 0f, 1f, 1280f, 800f, false);
		LoaderLocale en = LoaderText(screen.transform);
		loader.loaderText = new LoaderLocale[] { en };
		// dots is the same array object as the locale's dots, not a copy.
		loader.dots = en.dots;
		loader.objects = new GameObject[] { screen };
		loader.loaderPixel = Gk("LoaderPixel", loader.transform, 0f, 0f, -1f, 1280f, 800f, true);
	}
}
