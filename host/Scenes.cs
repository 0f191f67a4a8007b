// The scene table: for each scene name the code loads, what that scene file would hold (root objects,
// components and the few inspector values the code needs). Null references left here get blank
// placeholders from the engine. No behaviour: the app's own code does the rest.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Four scenes get real builders directly, then nineteen names get empty ones, then the helpers
	/// add the rest. "scroll" is in the empty list, and RegisterStarDust, which runs after this
	/// loop, registers it again with ScrollScene.
	/// </summary>
	public static void Register()
	{
		Player.RegisterScene("Start", StartScene);
		Player.RegisterScene("Book-Loader", BookLoaderScene);
		Player.RegisterScene("SceneLoader", SceneLoaderScene);
		Player.RegisterScene("MainMenu", MainMenuScene);
		string[] later = { "EuroLoader", "RussianLoader", "Environment", "scroll", "M2BookShelf", "ParentControl",
			"AlertBuyCoins", "EuroMenu", "RussianMenu", "SingleBookDownloader",
			"Princess", "Cinderella", "Meadow", "Kettle", "Snowfox", "Moonboat", "Clockwork", "Raincloud", "Stargazer" };
		foreach (string name in later)
			Player.RegisterScene(name, delegate { });
		RegisterOptions();
		RegisterShop();
		RegisterStarDust();
		RegisterBooks();
		RegisterStandalone();
	}

	// ---- building blocks ----

	public static GameObject Obj(string name, Transform parent, float x, float y, float z)
	{
		// The parent is set while the new object is still at the origin, then the local position
		// is assigned. With a parent, x, y and z are relative to it; with a null parent they are
		// world coordinates.
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static T Add<T>(string name, Transform parent, float x, float y, float z) where T : Component
	{
		return Obj(name, parent, x, y, z).AddComponent<T>();
	}

	public static Texture2D Blank(string name)
	{
		// A new 1 by 1 Texture2D with Unity's default content, carrying the given name.
		Texture2D t = new Texture2D(1, 1);
		t.name = name;
		return t;
	}

	public static Camera Cam(string name, float depth)
	{
		// Every camera built this way is tagged MainCamera and starts at world z -10,
		// orthographic, with Unity's default size of 5. Depth sets the order in which cameras
		// render when a scene holds more than one.
		GameObject go = Obj(name, null, 0f, 0f, -10f);
		go.tag = "MainCamera";
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = true;
		cam.depth = depth;
		return cam;
	}

	// A GameKit picture of w x h pixels (100 to a unit) with a blank texture; tappable ones get a collider.
	public static GKObject Gk(string name, Transform parent, float x, float y, float z, float w, float h, bool tappable)
	{
		// The blank texture is named after the object. The position is set after creation, local
		// to the parent. Tappable pictures differ from the rest only by the added BoxCollider.
		GKObject gk = GameKitChild.CreateMobileDicedObject(parent, name, Blank(name), GameKit.Anchor.CenterCenter, w, h);
		gk.transform.localPosition = new Vector3(x, y, z);
		if (tappable)
			gk.gameObject.AddComponent<BoxCollider>();
		return gk;
	}

	public static GKText Text(string name, Transform parent, float x, float y, float z)
	{
		// The MeshFilter and MeshRenderer are added before GKText. Every label starts at size 0.4
		// and centred; callers that need otherwise change it after this returns.
		GameObject go = Obj(name, parent, x, y, z);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		GKText text = go.AddComponent<GKText>();
		text.size = 0.4f;
		text.align = TextAlignment.Center;
		return text;
	}

	static T Alert<T>(string name, Transform parent, GKObject pixel) where T : AlertBase
	{
		// The alert is created at its hide position (0, 12, -2) and shares the given pixel with
		// its siblings. It is deactivated last, after its fields are set. Callers may still
		// override hide and show, as ScrollScene does with z -3.
		T alert = Add<T>(name, parent, 0f, 12f, -2f);
		alert.pixel = pixel;
		alert.background = "alerts/background";
		alert.hidePosition = new Vector3(0f, 12f, -2f);
		alert.showPosition = new Vector3(0f, 0f, -2f);
		alert.moveTime = 0.5f;
		alert.gameObject.SetActive(false);
		return alert;
	}

	static void CloseButton(AlertBase alert)
	{
		// The close button sits at the alert's top right, (3.6, 2.4), 0.1 units in front of the
		// alert.
		alert.close = Gk("close", alert.transform, 3.6f, 2.4f, -0.1f, 80f, 80f, true);
	}

	// ---- scenes ----

	// Build index 0: waits for the expansion file on Android, then loads Book-Loader.
	static void StartScene()
	{
		// Only a depth-0 camera and the downloader component; nothing else is placed in this
		// scene.
		Cam("Main Camera", 0f);
		Obj("OBBDownloader", null, 0f, 0f, 0f).AddComponent<AndroidOBBFileDownloader>();
	}

	static void BookLoaderScene()
	{
		Camera cam = Cam("Main Camera", 0f);
		BookLoader loader = Obj("BookLoader", null, 0f, 0f, 0f).AddComponent<BookLoader>();
		loader.camera = cam;
		loader.isLoader = true;
		Transform t = loader.transform;
		loader.logo = Gk("StudioLogo", t, 0f, 0.5f, 0f, 600f, 300f, false);
		loader.logoTitle = Gk("StudioTitle", loader.logo.transform, 0f, -2.2f, 0f, 500f, 80f, false);
		// The three tale titles share one spot at (0, 1) under TaleBackground. The Russian one
		// starts at opacity 0.
		loader.tale = Gk("TaleBackground", t, 0f, 0f, 1f, 1280f, 800f, false);
		Transform tale = loader.tale.transform;
		loader.taleTitleEng = Gk("TaleTitleEng", tale, 0f, 1f, -0.1f, 800f, 200f, false);
		loader.taleTitleRus = Gk("TaleTitleRus", tale, 0f, 1f, -0.1f, 800f, 200f, false);
		loader.taleTitleRus.opacity = 0f;
		loader.taleTitleM4 = Gk("TaleTitleM4", tale, 0f, 1f, -0.1f, 800f, 200f, false);
		loader.taleLogoM4 = Gk("TaleLogoM4", tale, 0f, -1.5f, -0.1f, 300f, 300f, false);
		// The logo and tale are deactivated only after their children are built, so the whole
		// subtrees start hidden.
		loader.logo.gameObject.SetActive(false);
		loader.tale.gameObject.SetActive(false);
	}

	static void SceneLoaderScene()
	{
		SceneLoader loader = Obj("SceneLoader", null, 0f, 0f, 0f).AddComponent<SceneLoader>();
		loader.mainCamera = Cam("LoaderCamera", 1f);
		GameObject screen = Obj("LoaderScreen", null, 0f, 0f, 0f);
		Gk("LoaderBackground", screen.transform, 0f, 0f, 1f, 1280f, 800f, false);
		// Only an "en" locale is built. Its dots follow the length LoaderLocale gives the array
		// and are spaced 0.3 apart from x 2.2, so dot1 is at 2.2 and dot2 at 2.5, to the right of
		// the text.
		LoaderLocale en = new LoaderLocale();
		en.localeName = "en";
		en.loaderText = Gk("LoadingText_en", screen.transform, 0f, -2.5f, 0f, 400f, 80f, false);
		for (int i = 0; i < en.dots.Length; i++)
			en.dots[i] = Gk("dot" + (i + 1), en.loaderText.transform, 2.2f + 0.3f * i, 0f, 0f, 20f, 20f, false);
		loader.loaderText = new LoaderLocale[] { en };
		// The LoaderScreen object is the one entry in objects; the background, text and progress
		// bar are all its children.
		loader.objects = new GameObject[] { screen };
		loader.progressGo = Gk("ProgressBar", screen.transform, 0f, -3.5f, 0f, 800f, 40f, false).gameObject;
		loader.progressMaterial = new Material(Shader.Find("Custom/Progress"));
		// LoaderPixel is tappable and sits 1 unit in front of the loader, at z -1.
		loader.loaderPixel = Gk("LoaderPixel", loader.transform, 0f, 0f, -1f, 1280f, 800f, true);
	}

	static void MainMenuScene()
	{
		Cam("Main Camera", 0f).transform.position = new Vector3(0f, 0f, -20f); // behind the gate PCManager puts at z -14
		MainMenu menu = Obj("MainMenu", null, 0f, 0f, 0f).AddComponent<MainMenu>();
		Transform m = menu.transform;
		// At z 5 the background lies behind every other menu picture.
		Gk("Background", m, 0f, 0f, 5f, 1280f, 800f, false);
		menu.introSound = "sounds/intro";
		menu.introMusic = "music/intro";
		menu.bgMusic = "music/main";
		menu.bgSfxMusic = "music/forest";
		menu.leavesSound = "sounds/leaves";
		menu.btnClickSound = "Bundles/MainMenu/click";
		menu.rndAutoPlaySound = new string[] { "sounds/hello1", "sounds/hello2" };

		menu.leftButton = Gk("LeftArrow", m, -7.2f, 0.5f, 0f, 120f, 160f, true);
		menu.rightButton = Gk("RightArrow", m, 7.2f, 0.5f, 0f, 120f, 160f, true);
		// Each glow sits behind its arrow at z 0.1, larger than the arrow, and has no collider.
		menu.leftArrowGlow = Gk("LeftArrowGlow", m, -7.2f, 0.5f, 0.1f, 160f, 200f, false).gameObject;
		menu.rightArrowGlow = Gk("RightArrowGlow", m, 7.2f, 0.5f, 0.1f, 160f, 200f, false).gameObject;
		MainMenuBookItem[] books = new MainMenuBookItem[4];
		// Books step 3.4 units apart from x -5.1, giving -5.1, -1.7, 1.7 and 5.1. Each gets three
		// frames slightly in front of it.
		for (int i = 0; i < 4; i++)
		{
			MainMenuBookItem book = Add<MainMenuBookItem>("book" + (i + 1), m, -5.1f + 3.4f * i, 0.5f, 0f);
			book.lockIcon = Blank("lock");
			book.downloadIcon = Blank("download");
			book.weeklyIcon = Blank("weekly");
			book.glow = Blank("glow");
			book.frames = new GameObject[3];
			for (int f = 0; f < 3; f++)
				book.frames[f] = Gk("frame" + (f + 1), book.transform, 0f, 0f, -0.05f, 300f, 400f, false).gameObject;
			books[i] = book;
		}
		menu.book1 = books[0];
		menu.book2 = books[1];
		menu.book3 = books[2];
		menu.book4 = books[3];
		// The dot parent sits at x -0.4 and the dots at local -0.5, 0.4 and 1.3, which puts them
		// at world x -0.9, 0 and 0.9.
		GameObject dots = Obj("Dots", m, -0.4f, -3.6f, 0f);
		menu.dots = new MainMenuDot[3];
		for (int i = 0; i < 3; i++)
		{
			MainMenuDot dot = Add<MainMenuDot>("dot" + (i + 1), dots.transform, -0.5f + 0.9f * i, 0f, 0f);
			dot.activeDot = Blank("dot_active");
			dot.unactiveDot = Blank("dot");
			menu.dots[i] = dot;
		}
		MainMenuBuyAllButton buyAll = Add<MainMenuBuyAllButton>("BuyAll", m, 0f, -2.4f, 0f);
		buyAll.buttonParent = Obj("Button", buyAll.transform, 0f, 0f, 0f);
		// The leaf strips bracket the button in depth: LeavesOver at -0.1, in front, and
		// LeavesUnder at 0.1, behind.
		buyAll.leavesOverParent = Gk("LeavesOver", buyAll.transform, 0f, 0.5f, -0.1f, 600f, 100f, false).gameObject;
		buyAll.leavesUnderParent = Gk("LeavesUnder", buyAll.transform, 0f, -0.5f, 0.1f, 600f, 100f, false).gameObject;
		menu.buyAllbutton = buyAll;

		menu.buyCoins = Coins("BuyCoins", m);
		// Both coin counters sit at the same spot. The glow is a child of the Android one, placed
		// just behind it at z 0.05.
		menu.buyCoinsAndroid = Coins("BuyCoinsAndroid", m);
		menu.buyCoinsGlow = Add<BuyCoinsGlow>("CoinsGlow", menu.buyCoinsAndroid.transform, 0f, 0f, 0.05f);
		menu.buyCoinsGlow.glow = Blank("coins_glow");
		// Each of these pairs shares one spot: the two ParentControl pictures and the two
		// astronomers.
		menu.parentControl = Gk("ParentControl", m, -7.2f, 4.2f, 0f, 120f, 120f, true);
		menu.parentControlAndroid = Gk("ParentControlAndroid", m, -7.2f, 4.2f, 0f, 120f, 120f, true);
		menu.astronom_ru = Gk("Astronomer_ru", m, -5.6f, -3.3f, 0f, 200f, 250f, true);
		menu.astronom_en = Gk("Astronomer_en", m, -5.6f, -3.3f, 0f, 200f, 250f, true);
		menu.telescope = Gk("Telescope", m, -5.6f, -1.8f, 0f, 150f, 100f, false);
		menu.buyBooks = Gk("BuyBooks", m, 5.6f, -3.3f, 0f, 200f, 250f, true);
		GKObject tree = Gk("Tree", m, 0f, 3.4f, 1f, 500f, 250f, true);
		// The tree animation's go field refers back to the tree's own object.
		menu.treeAmination = tree.gameObject.AddComponent<TreeAnim>();
		menu.treeAmination.go = tree.gameObject;
		// The white and loader pixels both sit at z -5, tappable and active.
		menu.whitePixel = Gk("WhitePixel", m, 0f, 0f, -5f, 1280f, 800f, true);
		menu.loaderPixel = Gk("LoaderPixel", m, 0f, 0f, -5f, 1280f, 800f, true);

		GameObject alerts = Obj("Alerts", null, 0f, 0f, 0f);
		Transform a = alerts.transform;
		// One AlertPixel, hidden, is shared by every alert built below.
		GKObject pixel = Gk("AlertPixel", a, 0f, 0f, -1.5f, 1280f, 800f, true);
		pixel.gameObject.SetActive(false);
		menu.alertDownload = Alert<AlertDownloadBook>("AlertDownloadBook", a, pixel);
		Transform d = menu.alertDownload.transform;
		menu.alertDownload.title = "main_download_title";
		menu.alertDownload.butText = "main_download_cancel";
		menu.alertDownload.gktitle = Text("title", d, 0f, 2f, -0.1f);
		menu.alertDownload.buttonText = Text("buttonText", d, 0f, -2.2f, -0.2f);
		menu.alertDownload.percentText = Text("percent", d, 0f, -1.2f, -0.1f);
		menu.alertDownload.cancel = Gk("cancel", d, 0f, -2.2f, -0.1f, 300f, 90f, true);
		menu.alertDownload.Icon = Gk("Icon", d, 0f, 0.3f, -0.1f, 300f, 300f, false).gameObject;
		menu.alertDownload.progress = Gk("progress", d, 0f, -1.2f, -0.05f, 600f, 50f, false).gameObject;
		menu.alertDownload.progressMaterial = new Material(Shader.Find("Custom/Progress"));

		// This alert is built by hand rather than through Alert. Its show and hide positions are
		// plain numbers, 0 and 12, not vectors, and it starts at z -3.
		AlertConnectionError error = Add<AlertConnectionError>("AlertConnectionError", a, 0f, 12f, -3f);
		error.pixel = pixel;
		error.background = "alerts/background";
		error.titleShortName = "main_connection_title";
		error.textShortName = "main_connection_text";
		error.buttonShortName = "main_buycoins_ok";
		error.showPosition = 0f;
		error.hidePosition = 12f;
		error.title = Text("title", error.transform, 0f, 1.5f, -0.1f);
		error.text = Text("text", error.transform, 0f, 0.3f, -0.1f);
		error.okButton = Gk("ok", error.transform, 0f, -1.8f, -0.1f, 300f, 90f, true);
		error.button = Text("okText", error.okButton.transform, 0f, 0.2f, -0.1f);
		error.gameObject.SetActive(false);
		menu.alertConnectionError = error;

		menu.options = Alert<AlertOptions>("AlertOptions", a, pixel);
		menu.options.main = menu;
		// The same SoundSettingsHandler instance is given to both the options alert and the menu.
		SoundSettingsHandler sound = Add<SoundSettingsHandler>("SoundSettings", menu.options.transform, 0f, -1f, -0.1f);
		sound.musicButton = Gk("musicButton", sound.transform, 0f, 0f, -0.1f, 60f, 60f, true);
		sound.soundButton = Gk("soundButton", sound.transform, 0f, -0.8f, -0.1f, 60f, 60f, true);
		// The two sliders sit on the same rows as their buttons, y 0 and -0.8.
		sound.musicSlider = Slider("MusicSlider", sound.transform, 0f);
		sound.soundSlider = Slider("SoundSlider", sound.transform, -0.8f);
		menu.options.soundSettings = sound;
		menu.soundSettins = sound;
		CloseButton(menu.options);
		menu.continueAlert = Alert<AlertContinue>("AlertContinue", a, pixel);
		menu.continueAlert.yes = Gk("yes", menu.continueAlert.transform, 0f, -1.8f, -0.1f, 300f, 90f, true);
		CloseButton(menu.continueAlert);
		menu.dailyBonusAlert = DailyBonus(a, pixel);
		menu.buyBookAlert = Alert<AlertBuyBook2>("AlertBuyBook2", a, pixel);
		CloseButton(menu.buyBookAlert);
		menu.standAloneBookAlert = Alert<AlertOpenStandAloneBook>("AlertOpenStandAloneBook", a, pixel);
		menu.alertKiosk = Alert<AlertKiosk>("AlertKiosk", a, pixel);
		menu.alertKiosk.alertConnectionError = error;
		CloseButton(menu.alertKiosk);
		menu.alertInviteBonus = Alert<AlertInviteBonus>("AlertInviteBonus", a, pixel);
		menu.alertRegInform = Alert<AlertRegistrationInform>("AlertRegistrationInform", a, pixel);
		// Its NGUI sign-up button, joined to OnRegClick as the buy-book alert's buttons are.
		UIButton signUp = ShopButton("signUp", ShopUi(menu.alertRegInform.transform, -0.2f), 0f, -150f, 300f, 110f, menu.alertRegInform, "OnRegClick");
		// The text and price labels sit inside the sign-up button, 40 units left of its centre and
		// 80 units right of it.
		menu.alertRegInform.regButtonText = ShopLabel("text", signUp.transform, -40f, 0f);
		menu.alertRegInform.regButtonPrice = ShopLabel("price", signUp.transform, 80f, 0f);
		menu.appInstallInform = Alert<AlertAppInstallInform>("AlertAppInstallInform", a, pixel);
		// This invite alert is reached through alertKiosk. AlertFreeCoins gets the same instance
		// further down.
		menu.alertKiosk.recommendToFriends = Alert<AlertVkInvitefriends>("AlertVkInvitefriends", a, pixel);
		menu.alertKiosk.inviteBonus = menu.alertInviteBonus;
		menu.alertOpenBooks = Alert<AlertOpenBooks>("AlertOpenBooks", a, pixel);
		// Alerts this build never opens; the scene still holds them.
		menu.alertFreeCoins = Alert<AlertFreeCoins>("AlertFreeCoins", a, pixel);
		menu.alertAdvBanner = Alert<AlertAdvBanner>("AlertAdvBanner", a, pixel);
		menu.tapJoyAlert = Alert<AlertTapJoy>("AlertTapJoy", a, pixel);
		menu.tapJoyNoAdv = Alert<AlertNoAdvForTapJoy>("AlertNoAdvForTapJoy", a, pixel);
		menu.tapJoyAlertSuccess = Alert<AlertTapJoySuccess>("AlertTapJoySuccess", a, pixel);
		menu.bonusAlert = Alert<AlertBonus>("AlertBonus", a, pixel);
		menu.thankYou = Alert<AlertThankYou>("AlertThankYou", a, pixel);
		menu.buyCoinsAlert = Alert<AlertBuyCoins2>("AlertBuyCoins2", a, pixel);
		menu.buyCoinsAlert2 = Alert<AlertBuyCoinsNew>("AlertBuyCoinsNew", a, pixel);
		menu.internetRequired = Alert<AlertInternetRequired>("AlertInternetRequired", a, pixel);
		menu.connection = Alert<AlertConnection>("AlertConnection", a, pixel);
		menu.offerAllert = Alert<AlertOffer>("AlertOffer", a, pixel);
		menu.cristmasAlert = Alert<AlertCristmassBonus>("AlertCristmassBonus", a, pixel);
		menu.alert2Buttons = Alert<AlertBuyAll2Buttons>("AlertBuyAll2Buttons", a, pixel);
		// The alerts point at each other, as in the scene file.
		menu.buyBookAlert.alertKiosk = menu.alertKiosk;
		menu.buyBookAlert.freeCoinsAlert = menu.alertFreeCoins;
		menu.alertFreeCoins.alertBuyCoins = menu.buyCoinsAlert;
		menu.alertFreeCoins.recommendToFriends = menu.alertKiosk.recommendToFriends;
		menu.alertFreeCoins.inviteBonus = menu.alertInviteBonus;
		menu.buyCoinsAlert.alertConnectionError = error;
		menu.buyCoinsAlert.alertFreeCoins = menu.alertFreeCoins;
		menu.buyCoinsAlert2.alertConnectionError = error;
		menu.buyCoinsAlert2.cristmasBonusAlert = menu.cristmasAlert;
		// Shop and Options run last, after every alert above has been built and joined.
		Shop(menu, a);
		Options(menu);
	}

	// The coin counter button: a picture with the coin and its digits (Resources coins/0..9).
	static GKObject Coins(string name, Transform parent)
	{
		// The counter sits at the top right, (6.4, 4.2), is 260 by 100 pixels and is tappable.
		GKObject button = Gk(name, parent, 6.4f, 4.2f, 0f, 260f, 100f, true);
		Counter(button.gameObject);
		return button;
	}

	static CoinsView Counter(GameObject go)
	{
		CoinsView view = go.AddComponent<CoinsView>();
		// The counter is added to the given object, which keeps its own position; the coin icon
		// goes 0.8 units to its left. The same helper builds the menu counters and each
		// daily-bonus counter.
		view.coin = Gk("coin", go.transform, -0.8f, 0f, -0.1f, 80f, 80f, false);
		view.coinsPath = "coins";
		// No separate pressed-state counter (nothing calls setHover); a self reference keeps the
		// engine from filling hover with a chain of blank counters.
		view.hover = view;
		return view;
	}

	// Four chests; the won coin flies along the chest's path to the counter.
	static AlertDailyBonus DailyBonus(Transform parent, GKObject pixel)
	{
		AlertDailyBonus bonus = Alert<AlertDailyBonus>("AlertDailyBonus", parent, pixel);
		Transform b = bonus.transform;
		bonus.gktitle = Text("title", b, 0f, 2.6f, -0.1f);
		bonus.gksubtitle = Text("subtitle", b, 0f, 2f, -0.1f);
		bonus.view = Counter(Obj("coins", b, 3.2f, 2.4f, -0.1f));
		GameObject flying = Obj("flyingCoin", b, 0f, 0f, -0.3f);
		bonus.popUpCoin = Gk("popUpCoin", flying.transform, 0f, 0f, 0f, 80f, 80f, false);
		bonus.popUpCoinView = Counter(Obj("popUpCoins", flying.transform, 0.6f, 0f, 0f));
		bonus.chests = new GKObject[4];
		bonus.chestsOpen = new GKObject[4];
		bonus.viewInfoBg = new GKObject[4];
		bonus.viewInfo = new CoinsView[4];
		bonus.paths = new string[4];
		for (int i = 0; i < 4; i++)
		{
			// Chests step 2 units apart from x -3, giving -3, -1, 1 and 3. Each open chest lies in
			// front of its closed one, and the amount panels sit below at y -1.6.
			float x = -3f + 2f * i;
			bonus.chests[i] = Gk("chest" + (i + 1), b, x, -0.3f, -0.1f, 160f, 160f, true);
			bonus.chestsOpen[i] = Gk("chestOpen" + (i + 1), b, x, -0.3f, -0.15f, 160f, 160f, false);
			bonus.viewInfoBg[i] = Gk("amount" + (i + 1), b, x, -1.6f, -0.2f, 140f, 70f, false);
			bonus.viewInfo[i] = Counter(Obj("amountCoins", bonus.viewInfoBg[i].transform, 0f, 0f, -0.1f));
			// The path name links bonus.paths[i] to the iTweenPath of the same index, for example
			// dailyBonus1 for path1.
			bonus.paths[i] = "dailyBonus" + (i + 1);
			iTweenPath path = Add<iTweenPath>("path" + (i + 1), b, 0f, 0f, 0f);
			path.pathName = bonus.paths[i];
			// Worked example for i = 0: the nodes run from the chest at (-3, -0.3) through (-1.5,
			// 1.5) to (3.2, 2.4), which is the spot where bonus.view was placed. All three nodes
			// share the flying coin's z of -0.3.
			path.nodes.Add(new Vector3(x, -0.3f, -0.3f));
			path.nodes.Add(new Vector3(x * 0.5f, 1.5f, -0.3f));
			path.nodes.Add(new Vector3(3.2f, 2.4f, -0.3f));
		}
		return bonus;
	}

	static SoundMusicSlider Slider(string name, Transform parent, float y)
	{
		// The track is placed 1 unit right of its parent and gets a collider. The handle starts at
		// the track's centre, in front of it, with a collider of its own.
		GKObject track = Gk(name, parent, 1f, y, 0f, 400f, 40f, true);
		SoundMusicSlider slider = track.gameObject.AddComponent<SoundMusicSlider>();
		slider.button = Gk("handle", track.transform, 0f, 0f, -0.1f, 60f, 60f, true).gameObject;
		return slider;
	}
}
