// Shop jobs from the main menu: buying a book with coins, the coin kiosk behind the parental gate,
// the buy-all banner and opening books in the kiosk. Coins and books are set up beforehand in the
// app's own storage (PlayerPrefs, the caches folder); everything else goes through taps.
using System;
using System.Net;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

public abstract class ShopTest : AppTest
{
	protected static int Coins()
	{
		return PlayerPrefs.GetInt("userCoins") - PlayerPrefs.GetInt("spent_coins");
	}

	// The main menu, with the free books unpacked, once its start-up alerts are through.
	protected MainMenu Menu()
	{
		Unpacked("Princess", "Cinderella", "Meadow");
		MainMenu menu = StartToMainMenu();
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 10"); }, 30f), "the start-up alerts never ended");
		Run(1f);
		return menu;
	}

	protected static BookDescr Book(string scene)
	{
		return Singleton<BooksManager>.instance.GetEnabledBooks().Find(delegate(BookDescr b) { return b.sceneName == scene; });
	}

	// Answers the parental gate: reads the code words it shows and taps those digits.
	protected static void PassGate()
	{
		Assert.True(RunUntil(delegate { GameObject g = Find("AlertParentControl_main"); return g != null && g.GetComponent<AlertParentControl>().isOpen; }, 5f), "no gate");
		Run(0.6f);
		TapGateDigits(ParentalGate, GateCode(ParentalGate));
		Run(1f);
	}

	// The coin kiosk, opened with its button through the parental gate.
	protected static void OpenKiosk()
	{
		Tap("BuyCoinsAndroid");
		PassGate();
	}

	// A tap on this very object (names repeat in lists).
	protected static void TapOn(GameObject go)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center);
		Player.Tap(new Vector2(p.x, p.y));
		Run(0.2f);
	}

	protected static GameObject[] CoinPacks(MainMenu menu)
	{
		AlertBuyCoinsItem[] items = menu.alertKiosk.buyCoinsTab.grid.gameObject.GetComponentsInChildren<AlertBuyCoinsItem>(false);
		return Array.ConvertAll(items, delegate(AlertBuyCoinsItem i) { return i.gameObject; });
	}

	// Plays the purchase verification server on 127.0.0.1 (the app's own one cannot be reached from
	// here): Billing is pointed at it, and it answers "true" to the ping and to every receipt.
	protected static HttpListener VerificationServer()
	{
		int port = FreePort();
		HttpListener server = LoopbackServer(port, delegate(string name) { return Encoding.UTF8.GetBytes("true"); });
		Billing billing = Singleton<Billing>.instance;
		typeof(Billing).GetField("pingUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(billing, "http://127.0.0.1:" + port + "/ping");
		typeof(Billing).GetField("verificationUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(billing, "http://127.0.0.1:" + port + "/validateiap");
		return server;
	}
}

public class ShopTests : ShopTest
{
	[Fact]
	public void EnoughCoinsBuyTheBookForItsPrice()
	{
		SetCoins(500);
		MainMenu menu = Menu();
		Tap("book4Normal");
		Run(0.6f);
		Assert.True(menu.buyBookAlert.isOpen);
		Assert.Equal("200", menu.buyBookAlert.buyToCoinsPriceText.text);
		Assert.False(menu.buyBookAlert.oneTimeRead.gameObject.activeSelf);
		Tap("buyToCoins");
		Run(1f);
		Assert.Equal(300, Coins());
		Assert.True(Book("Kettle").isFree);
		Assert.True(RunUntil(delegate { return Logged("Kettle_android.zip"); }, 5f));
		Restart();
		StartToMainMenu();
		Assert.True(Book("Kettle").isFree);
		Assert.Equal(300, Coins());
	}

	[Fact]
	public void TooFewCoinsOpenTheCoinKioskInstead()
	{
		MainMenu menu = Menu();
		Tap("book4Normal");
		Run(0.6f);
		Tap("buyToCoins");
		PassGate();
		Assert.True(menu.alertKiosk.isOpen);
		Assert.False(menu.buyBookAlert.isOpen);
		Assert.True(menu.alertKiosk.buyCoinsTab.gameObject.activeSelf);
		Assert.Equal(0, Coins());
		Assert.False(Book("Kettle").isFree);
	}

	[Fact]
	public void CoinKioskBehindTheGateOffersEachPack()
	{
		SetCoins(100);
		MainMenu menu = Menu();
		Tap("BuyCoinsAndroid");
		Assert.False(menu.alertKiosk.isOpen);
		PassGate();
		Assert.True(menu.alertKiosk.isOpen);
		GameObject[] packs = CoinPacks(menu);
		Assert.Equal(new string[] { "100", "250", "600", "1,500" }, Array.ConvertAll(packs, delegate(GameObject p) { return p.GetComponent<AlertBuyCoinsItem>().coins_price.text; }));
		Assert.Equal("100", menu.alertKiosk.userCoinsText.text);
	}

	[Fact]
	public void StoreRefusesThePurchaseSoNoCoinsAreAdded()
	{
		SetCoins(100);
		MainMenu menu = Menu();
		using (HttpListener server = VerificationServer())
		{
			OpenKiosk();
			TapOn(CoinPacks(menu)[1]);
			Assert.True(RunUntil(delegate { return Logged("onCancel"); }, 5f));
		}
		Assert.True(Logged("Unibill: purchase of coins_250 not paid, cancelled"));
		Assert.Equal(100, Coins());
	}

	[Fact]
	public void PaidAndVerifiedPurchaseAddsThePackCoins()
	{
		SetCoins(100);
		MainMenu menu = Menu();
		using (HttpListener server = VerificationServer())
		{
			OpenKiosk();
			Unibiller.approveNextPurchaseForTest = true;
			TapOn(CoinPacks(menu)[1]);
			Assert.True(RunUntil(delegate { return Logged("onSuccess"); }, 5f));
		}
		Assert.Equal(350, Coins());
		Assert.Equal(1, PlayerPrefs.GetInt("isBuyer"));
		Assert.Equal("350", menu.alertKiosk.userCoinsText.text);
	}

	[Fact]
	public void PaidPurchaseIsNotCreditedWhenTheVerificationServerIsOut()
	{
		SetCoins(100);
		MainMenu menu = Menu();
		OpenKiosk();
		Unibiller.approveNextPurchaseForTest = true;
		TapOn(CoinPacks(menu)[1]);
		Run(2f);
		Assert.False(Logged("onSuccess"));
		Assert.Equal(100, Coins());
	}

	[Fact]
	public void BuyAllBannerGoesThroughTheGateToTheStore()
	{
		SetCoins(100);
		MainMenu menu = Menu();
		using (HttpListener server = VerificationServer())
		{
			Tap("BuyAllNormal");
			Assert.False(Logged("Unibill: purchase"));
			PassGate();
			Assert.True(RunUntil(delegate { return Logged("Unibill: purchase of"); }, 5f));
		}
		// The four books on sale cost 1050 coins; the banner offers the pack nearest to the 950 missing.
		Assert.True(Logged("Unibill: purchase of coins_600 not paid, cancelled"));
		Assert.Equal(100, Coins());
	}

	[Fact]
	public void OpenBooksTabUnlocksABookForItsPrice()
	{
		SetCoins(500);
		MainMenu menu = Menu();
		OpenKiosk();
		Tap("OpenBooksTab");
		Assert.True(menu.alertKiosk.openBooksTab.gameObject.activeSelf);
		Assert.False(menu.alertKiosk.buyCoinsTab.gameObject.activeSelf);
		OpenBooksItem kettle = Array.Find(menu.alertKiosk.openBooksTab.gameObject.GetComponentsInChildren<OpenBooksItem>(false), delegate(OpenBooksItem i) { return i.m_Book.sceneName == "Kettle"; });
		TapOn(kettle.buyButton.gameObject);
		Run(0.6f);
		Tap("yes");
		Run(0.6f);
		Assert.True(Book("Kettle").isFree);
		Assert.Equal(300, Coins());
		Assert.False(kettle.buyButton.gameObject.activeSelf);
	}

	[Fact]
	public void OpenAllUnlocksTheBooksForTheNextStartToo()
	{
		SetCoins(2000);
		Menu();
		OpenKiosk();
		Tap("OpenBooksTab");
		Tap("OpenAll(Clone)");
		Run(0.6f);
		Tap("yes");
		Run(0.6f);
		Assert.True(Book("Snowfox").isFree);
		Restart();
		StartToMainMenu();
		Assert.True(Book("Snowfox").isFree);
		Assert.Equal(650, Coins());
	}

	[Fact]
	public void OpenAllShortOfCoinsOffersTheCoinTab()
	{
		SetCoins(500);
		MainMenu menu = Menu();
		OpenKiosk();
		Tap("OpenBooksTab");
		Tap("OpenAll(Clone)");
		Run(0.6f);
		AlertSmallInform inform = menu.alertKiosk.openBooksTab.alertInform;
		Assert.Equal("You need 850 more coins", inform.text.text);
		Tap("buyCoins");
		Run(0.6f);
		Assert.True(menu.alertKiosk.buyCoinsTab.gameObject.activeSelf);
		Assert.Equal(500, Coins());
		Assert.False(Book("Snowfox").isFree);
	}
}
