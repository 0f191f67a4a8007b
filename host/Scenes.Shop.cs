// The scene table's part for the shop: the main menu's buy-book alert (its buttons, scroller and banner
// prefabs), the coin kiosk (tabs, coin-pack and open-book prefabs, the two small decision alerts) and
// the "AlertBuyCoins" scene a book loads additively to show the kiosk.
// NGUI widgets sit under holders scaled to 100 pixels a unit, so their sizes are in pixels.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Registers one scene and five resource factories. The resource paths are the same strings
	/// that ShopPrefab loads below.
	/// </summary>
	static void RegisterShop()
	{
		Player.RegisterScene("AlertBuyCoins", AlertBuyCoinsScene);
		Player.RegisterResource("Shop/BuyBookScroller", BuyBookScrollerPrefab);
		Player.RegisterResource("Shop/BuyBookBanner", BuyBookBannerPrefab);
		Player.RegisterResource("Shop/CoinPack", CoinPackPrefab);
		Player.RegisterResource("Shop/OpenBook", OpenBookPrefab);
		Player.RegisterResource("Shop/OpenAll", OpenAllPrefab);
	}

	// Called at the end of MainMenuScene.
	static void Shop(MainMenu menu, Transform alerts)
	{
		// Fills in the buy-book alert first, then the kiosk. The kiosk's two small popups go under
		// the alerts holder passed in here.
		BuyBookAlert(menu.buyBookAlert);
		Kiosk(menu.alertKiosk, alerts);
	}

	// A book's scene loads this one to sell coins: the kiosk with its own camera, away from the book.
	static void AlertBuyCoinsScene()
	{
		// The root sits at x 100, well away from content near the origin. Its camera, at depth 10
		// and clearing only depth, draws the kiosk over whatever lower-depth cameras have drawn.
		GameObject root = Obj("AlertBuyCoins", null, 100f, 0f, 0f);
		Camera cam = Obj("KioskCamera", root.transform, 0f, 0f, -10f).AddComponent<Camera>();
		cam.orthographic = true;
		cam.depth = 10f;
		cam.clearFlags = CameraClearFlags.Depth;
		// This dimming pixel is 1280×800, while the other scenes in these files use 1600×1000.
		GKObject pixel = Gk("AlertPixel", root.transform, 0f, 0f, -1.5f, 1280f, 800f, true);
		pixel.gameObject.SetActive(false);
		// Active at load (off screen), so that BuyCoinsManager finds it.
		AlertKiosk kiosk = Alert<AlertKiosk>("AlertKiosk", root.transform, pixel);
		kiosk.gameObject.SetActive(true);
		CloseButton(kiosk);
		// The root is passed as the holder for the popups, so they stay under the same far-off
		// root and are seen by the kiosk's camera.
		Kiosk(kiosk, root.transform);
	}

	/// <summary>
	/// The 0.01 scale means a child position of -450 lies 4.5 units from the holder. The z argument
	/// places the holder itself in front of, or behind, its parent.
	/// </summary>
	static Transform ShopUi(Transform parent, float z)
	{
		GameObject go = Obj("UI", parent, 0f, 0f, z);
		go.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		return go.transform;
	}

	// An object under an NGUI holder: parented keeping its own scale, as NGUI's AddChild does.
	static GameObject ShopPart(string name, Transform parent, float x, float y, float z)
	{
		GameObject go = Obj(name, parent, x, y, z);
		// The local scale is set back to one, so the object takes exactly the holder's 0.01 scale
		// and its own sizes stay in pixels.
		go.transform.localScale = Vector3.one;
		return go;
	}

	static T ShopPart<T>(string name, Transform parent, float x, float y, float z) where T : Component
	{
		return ShopPart(name, parent, x, y, z).AddComponent<T>();
	}

	static UILabel ShopLabel(string name, Transform parent, float x, float y)
	{
		// Labels go at z -1 pixel, 0.01 units in front of their parent.
		return ShopPart<UILabel>(name, parent, x, y, -1f);
	}

	static UIButton ShopButton(string name, Transform parent, float x, float y, float w, float h)
	{
		// The collider and the sprite get the same w×h in pixels, so the tappable area matches the
		// picture. The int casts truncate, so 300.5 would become 300.
		GameObject go = ShopPart(name, parent, x, y, -1f);
		go.AddComponent<BoxCollider>().size = new Vector3(w, h, 1f);
		UISprite sprite = go.AddComponent<UISprite>();
		sprite.width = (int)w;
		sprite.height = (int)h;
		return go.AddComponent<UIButton>();
	}

	static UIButton ShopButton(string name, Transform parent, float x, float y, float w, float h, MonoBehaviour target, string method)
	{
		UIButton button = ShopButton(name, parent, x, y, w, h);
		// NGUI's EventDelegate calls the method with this name on target when the button is
		// clicked, so the string must match a method on target.
		button.onClick.Add(new EventDelegate(target, method));
		return button;
	}

	static GameObject ShopPrefab(string path)
	{
		// Resources.Load gives null when nothing exists at the path, and the as cast gives null
		// when the asset is not a GameObject. Either way, the field it fills stays null.
		return Resources.Load(path) as GameObject;
	}

	// Buy for coins, read once / open chapters, free coins ("ru" only); the grid lays them out in a row.
	static void BuyBookAlert(AlertBuyBook2 alert)
	{
		Transform ui = ShopUi(alert.transform, -0.2f);
		alert.scrollerPrefab = ShopPrefab("Shop/BuyBookScroller");
		alert.bannerPrefab = ShopPrefab("Shop/BuyBookBanner");
		alert.title = ShopLabel("title", ui, 0f, 200f);
		// Each 300-pixel button gets a 320-pixel cell, leaving a 20-pixel gap. All three buttons
		// are created at zero, and the grid is what spreads them into a row.
		alert.buttonsGrid = ShopPart<UIGrid>("buttons", ui, -160f, -150f, 0f);
		alert.buttonsGrid.cellWidth = 320f;
		Transform grid = alert.buttonsGrid.transform;
		alert.buyToCoins = ShopButton("buyToCoins", grid, 0f, 0f, 300f, 110f, alert, "OnBuyToCoinsClick");
		// The table lays out the text and the price side by side inside the buy button, starting
		// 80 pixels left of its centre.
		alert.buyBookButtonTable = ShopPart<UITable>("table", alert.buyToCoins.transform, -80f, 0f, -1f);
		alert.buyToCoinsText = ShopLabel("text", alert.buyBookButtonTable.transform, 0f, 0f);
		alert.buyToCoinsPriceText = ShopLabel("price", alert.buyBookButtonTable.transform, 0f, 0f);
		alert.oneTimeRead = ShopButton("oneTimeRead", grid, 0f, 0f, 300f, 110f, alert, "OnOneTimeReadClick");
		alert.oneTimeReadTextContainer = ShopPart("container", alert.oneTimeRead.transform, 0f, 0f, -1f);
		// In the one-time-read container, the text sits at -40 and the price at 80. The "try"
		// label sits directly on the button.
		alert.oneTimeReadText = ShopLabel("text", alert.oneTimeReadTextContainer.transform, -40f, 0f);
		alert.oneTimePriceText = ShopLabel("price", alert.oneTimeReadTextContainer.transform, 80f, 0f);
		alert.oneTimeReadTryText = ShopLabel("tryText", alert.oneTimeRead.transform, 0f, 0f);
		alert.getFreeCoins = ShopButton("getFreeCoins", grid, 0f, 0f, 300f, 110f, alert, "GetfreeCoinsClick");
		// At z 1 the glow lies behind the button's sprite.
		alert.getFreeCoinsGlow = ShopPart<UISprite>("glow", alert.getFreeCoins.transform, 0f, 0f, 1f);
	}

	// AlertBuyBook2 puts the scroller 9 units below its centre; the banners' row is 10 units above that.
	static Object BuyBookScrollerPrefab()
	{
		AlertBuyBookScrollArea area = new GameObject("BuyBookScroller").AddComponent<AlertBuyBookScrollArea>();
		// The grid sits 10 units above the scroller's root. Its 0.01 scale puts its cells in
		// pixels, with each banner taking 600.
		area.grid = ShopPart<UIGrid>("grid", area.transform, 0f, 10f, -0.1f);
		area.grid.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		area.grid.cellWidth = 600f;
		area.wrapper = area.grid.gameObject.AddComponent<UIWrapContent>();
		return area.gameObject;
	}

	static Object BuyBookBannerPrefab()
	{
		AlertBuyBannerItem banner = new GameObject("BuyBookBanner").AddComponent<AlertBuyBannerItem>();
		banner.texture = ShopPart<UITexture>("texture", banner.transform, 0f, 0f, 0f);
		// The panel with the banner's text lies 100 pixels below the texture, 1 pixel in front.
		banner.panel = ShopPart("panel", banner.transform, 0f, -100f, -1f);
		banner.text = ShopLabel("text", banner.panel.transform, 0f, 0f);
		return banner.gameObject;
	}

	// The kiosk: three tab toggles (one group, each showing its content), the coin packs, the free-coins
	// jobs, the books to open, and the two small alerts in front of it.
	static void Kiosk(AlertKiosk kiosk, Transform alerts)
	{
		Transform ui = ShopUi(kiosk.transform, -0.2f);
		// The tab header row starts at the top left, (-450, 300) pixels.
		kiosk.tabsHeader = ShopPart<UITable>("tabs", ui, -450f, 300f, 0f);
		string[] names = { "BuyCoinsTab", "FreeCoinsTab", "OpenBooksTab" };
		kiosk.tabs = new AlertKioskTab[3];
		for (int i = 0; i < 3; i++)
		{
			AlertKioskTab tab = new AlertKioskTab();
			// The cast turns 0, 1 and 2 into the tab types, and names[i] gives the matching object
			// names. Each content object is a direct child of the UI holder.
			tab.type = (AlertKioskTabType)i;
			tab.content = ShopPart(names[i] + "Content", ui, 0f, 0f, 0f);
			UIButton header = ShopButton(names[i], kiosk.tabsHeader.transform, 0f, 0f, 300f, 80f);
			tab.toggleButton = header.gameObject.AddComponent<UIToggle>();
			// NGUI lets only one toggle in a group be checked at a time. UIToggledObjects switches
			// the tab's content on with its toggle.
			tab.toggleButton.group = 1;
			header.gameObject.AddComponent<UIToggledObjects>().activate.Add(tab.content);
			kiosk.tabs[i] = tab;
		}
		// Only the first and third tabs get a label here.
		kiosk.buyCoinsTabText = ShopLabel("text", kiosk.tabs[0].toggleButton.transform, 0f, 0f);
		kiosk.openBooksTabText = ShopLabel("text", kiosk.tabs[2].toggleButton.transform, 0f, 0f);
		// The player's coin count sits at the top right, (500, 300).
		kiosk.userCoinsText = ShopLabel("coins", ShopPart("userCoins", ui, 500f, 300f, -1f).transform, 0f, 0f);

		BuyCoinsContentTab buy = kiosk.tabs[0].content.AddComponent<BuyCoinsContentTab>();
		buy.alertKiosk = kiosk;
		buy.itemToBuy = ShopPrefab("Shop/CoinPack");
		buy.grid = ShopPart<UIGrid>("grid", buy.transform, -375f, 0f, 0f);
		// Six coin icons and two sticker names.
		buy.iconsNames = new string[] { "coins_1", "coins_2", "coins_3", "coins_4", "coins_5", "coins_6" };
		buy.stickersNames = new string[] { "popular", "best" };
		buy.alertwidth = 1000;
		kiosk.buyCoinsTab = buy;

		kiosk.freeCoinsTab = kiosk.tabs[1].content.AddComponent<FreeCoinsTab>();
		kiosk.freeCoinsTab.alertKiosk = kiosk;

		OpenBooksContentTab open = kiosk.tabs[2].content.AddComponent<OpenBooksContentTab>();
		open.alertKiosk = kiosk;
		open.itemPrefab = ShopPrefab("Shop/OpenBook");
		open.buyAllPrefab = ShopPrefab("Shop/OpenAll");
		// The two rows of books start at x -400, at y 100 and y -200. Each book gets a 200-pixel
		// cell, which fits the 180-pixel-wide items.
		open.upline = ShopPart<UIGrid>("upline", open.transform, -400f, 100f, 0f);
		open.bottomline = ShopPart<UIGrid>("bottomline", open.transform, -400f, -200f, 0f);
		open.upline.cellWidth = open.bottomline.cellWidth = 200f;
		kiosk.openBooksTab = open;

		// The small alerts slide in front of the kiosk (z 350 in their holder), each over a dimming layer.
		Transform popups = ShopUi(alerts, -6f);
		// At y -6000 pixels, 60 units down, the popup starts out of view. Its z of 350 pixels lies
		// in front of its dimming layer at 370.
		AlertOpenBookDecision decision = ShopPart<AlertOpenBookDecision>("AlertOpenBookDecision", popups, 0f, -6000f, 350f);
		decision.baseAlert = kiosk;
		// gkpixel takes the kiosk's pixel, so kiosk.pixel must be set before Kiosk runs.
		decision.gkpixel = kiosk.pixel;
		// ShopDim places the layer at z 370 in the same holder, behind the popup at 350 and in
		// front of whatever lies farther back.
		decision.pixel = ShopDim("decisionPixel", popups);
		decision.text = ShopLabel("text", decision.transform, 0f, 80f);
		decision.yesButton = ShopButton("yes", decision.transform, -150f, -100f, 260f, 90f);
		decision.noButton = ShopButton("no", decision.transform, 150f, -100f, 260f, 90f);
		decision.yesText = ShopLabel("text", decision.yesButton.transform, 0f, 0f);
		decision.noText = ShopLabel("text", decision.noButton.transform, 0f, 0f);
		open.alertOpenBookDecision = decision;

		AlertSmallInform inform = ShopPart<AlertSmallInform>("AlertSmallInform", popups, 0f, -6000f, 350f);
		inform.baseAlert = kiosk;
		inform.gkpixel = kiosk.pixel;
		inform.pixel = ShopDim("informPixel", popups);
		inform.text = ShopLabel("text", inform.transform, 0f, 80f);
		// The inform popup's left and right buttons match the decision popup's yes and no buttons:
		// the same 260×90 size, at ±150 and 100 pixels below the centre.
		inform.leftButton = ShopButton("buyCoins", inform.transform, -150f, -100f, 260f, 90f);
		inform.rightButton = ShopButton("getFreeCoins", inform.transform, 150f, -100f, 260f, 90f);
		inform.buyCoinsText = ShopLabel("text", inform.leftButton.transform, 0f, 0f);
		inform.getFreeCoinsText = ShopLabel("text", inform.rightButton.transform, 0f, 0f);
		open.alertInform = inform;
	}

	// A full-screen dimming layer; a tap on it closes the alert in front.
	static UITexture ShopDim(string name, Transform parent)
	{
		// The texture's size and its collider both cover 1280×800 pixels, the full screen at this
		// scale, so a tap anywhere behind the popup lands on the layer.
		UITexture dim = ShopPart<UITexture>(name, parent, 0f, 0f, 370f);
		dim.width = 1280;
		dim.height = 800;
		dim.gameObject.AddComponent<BoxCollider>().size = new Vector3(1280f, 800f, 1f);
		dim.gameObject.AddComponent<UIEventTrigger>();
		return dim;
	}

	static Object CoinPackPrefab()
	{
		// The coin pack has no parent. Its click calls OnClick on the AlertBuyCoinsItem added to
		// the same object.
		UIButton button = ShopButton("CoinPack", null, 0f, 0f, 220f, 260f);
		AlertBuyCoinsItem item = button.gameObject.AddComponent<AlertBuyCoinsItem>();
		button.onClick.Add(new EventDelegate(item, "OnClick"));
		item.icon = ShopPart<UISprite>("icon", item.transform, 0f, 40f, -1f);
		// The sticker sits at the pack's top right, 2 pixels in front, ahead of the icon at -1.
		item.sticker = ShopPart<UISprite>("sticker", item.transform, 80f, 110f, -2f);
		item.coins_price = ShopLabel("coins", item.transform, 0f, -60f);
		item.usd_price = ShopLabel("price", item.transform, 0f, -100f);
		return button.gameObject;
	}

	static Object OpenBookPrefab()
	{
		OpenBooksItem item = new GameObject("OpenBook").AddComponent<OpenBooksItem>();
		Transform t = item.transform;
		// The normal and hover textures share one position; hover sits 1 pixel in front.
		item.normal = ShopPart<UITexture>("normal", t, 0f, 30f, 0f);
		item.hover = ShopPart<UITexture>("hover", t, 0f, 30f, -1f);
		item.bookButton = ShopButton("bookButton", t, 0f, 30f, 180f, 240f);
		item.buyButton = ShopButton("buyButton", t, 0f, -120f, 180f, 60f);
		item.buyTable = ShopPart<UITable>("table", item.buyButton.transform, -60f, 0f, -1f);
		item.buyText = ShopLabel("text", item.buyTable.transform, 0f, 0f);
		item.coinsCost = ShopLabel("coins", item.buyTable.transform, 0f, 0f);
		// The purchased block takes the same spot as the buy button, 120 pixels below the item's
		// centre.
		item.alreadyBuyed = ShopPart("purchased", t, 0f, -120f, -1f);
		item.alreadyBuyedTable = ShopPart<UITable>("table", item.alreadyBuyed.transform, 0f, 0f, 0f);
		item.alreadyBuyedText = ShopLabel("text", item.alreadyBuyedTable.transform, 0f, 0f);
		return item.gameObject;
	}

	static Object OpenAllPrefab()
	{
		// The 180×240 size matches the book button of OpenBook, so this item fits the same
		// 200-pixel grid cells.
		UIButton button = ShopButton("OpenAll", null, 0f, 0f, 180f, 240f);
		OpenAllButton openAll = button.gameObject.AddComponent<OpenAllButton>();
		openAll.priceTable = ShopPart<UITable>("table", button.transform, 0f, -60f, -1f);
		openAll.coinsText = ShopLabel("coins", openAll.priceTable.transform, 0f, 0f);
		return button.gameObject;
	}
}
