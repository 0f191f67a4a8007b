// Reading a book (book scene): opening from the shelf, turning pages, the contents page, read modes,
// scene pages with their events, back to the menu, and the trial of a locked book.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// What the tests inside the books share: the books' unzipped content and opening one from the shelf.
public abstract class BookTest : AppTest
{
	// A book's folders in caches/en as unzipping its four zips leaves them: the picture for each page and
	// cover, five voices of 2 s and the atlas; music and sounds are the caller's. Gives the book's folder.
	protected string UnzippedBook(string scene, byte[] picture)
	{
		string pages = File.ReadAllText(Path.Combine(DataPath(), "Resources", "pages", "storybook.xml"));
		string d = Path.Combine(caches, "en", scene);
		foreach (string part in new string[] { "", "_sounds", "_music", "_atlas", "/Cover" })
			Directory.CreateDirectory(d + part);
		foreach (Match m in Regex.Matches(pages, @"<(?:leftTexture|rightTexture|texture)>(\w+)<"))
			File.WriteAllBytes(Path.Combine(d, m.Groups[1].Value + ".unity3d"), picture);
		foreach (string cover in new string[] { "cover-1", "cover-2", "inside-1", "inside-2", "side" })
			File.WriteAllBytes(Path.Combine(d, "Cover", cover + ".unity3d"), picture);
		for (int i = 0; i < 5; i++)
			Wav(Path.Combine(d, "voice" + i + ".unity3d"), 2f);
		File.WriteAllText(Path.Combine(d + "_atlas", "atlas.unity3d"), "atlas");
		return d;
	}

	// A silent WAV of the given length.
	protected static void Wav(string path, float seconds)
	{
		int n = (int)(8000 * seconds);
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
			w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
			w.Write("data".ToCharArray()); w.Write(n); w.Write(new byte[n]);
		}
	}

	// From the main menu a tap on the shelf item opens the book; true once the cover is open on page 0.
	protected Book OpenFromShelf(string item = "book1", bool start = true)
	{
		if (start)
			StartToMainMenu();
		Run(8f);
		Tap(item);
		Assert.True(RunUntil(delegate { return Book.currentBook != null && Book.currentBook.cover.progress == 0f && Book.currentBook.uimanager.isActive; }, 30f), "the book did not open: " + string.Join("\n", log));
		Run(1f);
		return Book.currentBook;
	}
}

public class ReadingTests : BookTest
{
	// The books as unzipping their four zips leaves them in caches/en: blank pictures, voices of 2 s,
	// music and sounds. The shelf's arrows were used before (it does not page by itself) and today's
	// daily bonus is taken.
	void Downloaded(params string[] scenes)
	{
		PlayerPrefs.SetInt("mainMenuArrowPressed", 1);
		PlayerPrefs.SetString("DailyBonusDate", DateTime.Now.Date.ToString());
		PlayerPrefs.Save();
		byte[] png = File.ReadAllBytes(Path.Combine(DataPath(), "Resources", "BookMask.png"));
		foreach (string scene in scenes)
		{
			string d = UnzippedBook(scene, png);
			Wav(Path.Combine(d + "_music", "theme.unity3d"), 30f);
			Wav(Path.Combine(d + "_music", "scene.unity3d"), 30f);
			Wav(Path.Combine(d + "_sounds", "hero.unity3d"), 1f);
			Wav(Path.Combine(d + "_sounds", "leaves.unity3d"), 1f);
		}
	}

	static AudioSource Voice(Book book, int page)
	{
		return book.pages[page].GetComponent<AudioSource>();
	}

	static void Drag(string name, float dx)
	{
		Assert.True(Program.Drag(name, dx, 0f), "no active object " + name);
		Run(2f);
	}

	// A finger tap on a page (LeftPage or RightPage) at y pixels from the top of its 768 x 1152 contents picture.
	static void TapPage(string side, int y)
	{
		Bounds b = Find(side).GetComponent<Collider>().bounds;
		Vector3 s = Book.currentBook.rayCamera.WorldToScreenPoint(new Vector3(b.center.x, b.max.y - b.size.y * y / 1152f, b.min.z));
		Player.Tap(new Vector2(s.x, s.y));
		Run(2.5f);
	}

	// The parental gate: the digits it reads out, tapped in order.
	void PassGate()
	{
		Assert.True(RunUntil(delegate { return Find("AlertParentControl_main") != null && Find("AlertParentControl_main").activeInHierarchy; }, 5f), "no gate");
		Run(1f);
		TapGateDigits(ParentalGate, GateCode(ParentalGate));
		Run(2f);
	}

	[Fact]
	public void OpenBookAndTurnPages()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Assert.Equal(0, book.currentPage);
		Assert.True(Voice(book, 0).isPlaying);
		Drag("RightPage", -400f);
		Assert.Equal(1, book.currentPage);
		Assert.Equal("voice1", Voice(book, 1).clip.name);
		Tap("RightButton");
		Run(2f);
		Assert.Equal(2, book.currentPage);
		Tap("LeftButton");
		Run(2f);
		Assert.Equal(1, book.currentPage);
		Assert.Equal(1, PlayerPrefs.GetInt("currentPage"));
	}

	// Harmless mistakes: a drag too short falls back, a turn before the first page only closes the cover,
	// and past the last page only the back cover closes; the page stays in range.
	[Fact]
	public void ShortDragAndTurnsPastTheEndsKeepThePage()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Drag("RightPage", -20f);
		Assert.Equal(0, book.currentPage);
		Assert.Equal(0f, book.cover.pages_progress);
		Tap("LeftButton");
		Run(2f);
		Assert.Equal(0, book.currentPage);
		Assert.Equal(1f, book.cover.progress);
		for (int i = 0; i <= book.pages.Length; i++)
		{
			Tap("RightButton");
			Run(3f);
		}
		Assert.Equal(book.pages.Length - 1, book.currentPage);
		Assert.Equal(-1f, book.cover.progress);
	}

	// The contents button and the contents page's bands go to their pages; the rate page's link asks the
	// parental gate, then gives the rate-us coins and opens the rating page once: the page is gone, also
	// when the book is opened again.
	[Fact]
	public void ContentsLinksAndTheRatePage()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Tap("ContentsButton");
		Run(2.5f);
		Assert.Equal(1, book.currentPage);
		TapPage("LeftPage", 275);
		Assert.Equal(2, book.currentPage);
		Tap("ContentsButton");
		Run(2.5f);
		TapPage("LeftPage", 975);
		Assert.Equal("Page-rate", book.pages[book.currentPage].name);
		int coins = Singleton<UserData>.instance.getCoins();
		TapPage("RightPage", 575);
		PassGate();
		Assert.Equal(coins + 50, Singleton<UserData>.instance.getCoins());
		Assert.True(Logged("rate.html"));
		Assert.Equal(1, PlayerPrefs.GetInt("IsRated_v.1.0.0"));
		Assert.DoesNotContain(book.pages, delegate(Page p) { return p.name == "Page-rate"; });
		Tap("MenuButton");
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 20f), "no main menu");
		book = OpenFromShelf("book1", false);
		Assert.DoesNotContain(book.pages, delegate(Page p) { return p.name == "Page-rate"; });
		Assert.Equal(coins + 50, Singleton<UserData>.instance.getCoins());
	}

	// The title page's items: read to me (voice, no turn), read myself (no voice), read without stop
	// (the page turns after its voice, up to the next page without one).
	[Fact]
	public void ReadModesFromTheTitlePage()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Assert.Equal(ReadMode.readToMe, book.readMode);
		Assert.True(Voice(book, 0).isPlaying);
		Run(4f);
		Assert.Equal(0, book.currentPage);
		TapPage("RightPage", 575);
		Assert.Equal(ReadMode.readMySelf, book.readMode);
		Assert.Equal(1, book.currentPage);
		Assert.False(Voice(book, 1).isPlaying);
		Tap("LeftButton");
		Run(2.5f);
		TapPage("RightPage", 775);
		Assert.Equal(ReadMode.readWithoutStop, book.readMode);
		Assert.Equal(2, book.currentPage);
		Assert.True(Voice(book, 2).isPlaying);
		Run(5f);
		Assert.Equal(3, book.currentPage);
		Run(5f);
		Assert.Equal(3, book.currentPage);
	}

	// The auto page flip option (saved by the options switch) makes a book opened from the shelf read on
	// by itself.
	[Fact]
	public void AutoPageFlipOptionReadsOnByItself()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		PlayerPrefs.SetInt("autoPageFlip", 1);
		PlayerPrefs.Save();
		Book book = OpenFromShelf();
		Assert.Equal(ReadMode.readWithoutStop, book.readMode);
		Assert.True(RunUntil(delegate { return book.currentPage == 1 && !book.is_flipping; }, 5f));
		Assert.True(Voice(book, 1).isPlaying);
		Assert.True(RunUntil(delegate { return book.currentPage == 3; }, 10f));
	}

	// A scene page: the front view, its objects and start events; taps play the events that start on
	// tap for that object, with their chains (move, then rotate, then a sound), tooltips and states.
	[Fact]
	public void ScenePageEventsPlayOnTap()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Tap("ContentsButton");
		Run(2.5f);
		TapPage("LeftPage", 575);
		Assert.Contains("Tap the things in the picture.", Program.Show());
		Assert.True(RunUntil(delegate { return Find("InfoTooltip(Clone)/text").GetComponent<GKText>().opacity == 1f; }, 1f), Program.Show());
		// The bubble is anchored at its top and hangs down over the text below that point.
		Assert.True(Find("InfoTooltip(Clone)/info-tooltip-bg").GetComponent<GKObject>().mesh.bounds.center.y < 0f);
		Run(1f);
		Assert.Equal("scene1", book.pages[book.currentPage].name);
		Assert.Equal(UIManager.CameraView.Front, book.uimanager.cameraView);
		Assert.True(book.scene.isActive);
		Assert.True(book.currentMusic.GetComponent<AudioSource>().isPlaying);
		Tap("hero");
		Assert.Contains("Hello! Will you read with me?", Program.Show());
		Assert.True(Find("hero").GetComponent<AudioSource>().isPlaying);
		Transform tree = Find("tree").transform;
		Vector3 rest = tree.localPosition;
		Tap("tree");
		Assert.NotEqual(rest, tree.localPosition);
		Run(1f);
		Assert.True(Vector3.Distance(rest, tree.localPosition) < 0.01f);
		Assert.True(Find("treeRustles").GetComponent<AudioSource>().isPlaying);
		BookObject bird = Find("bird").GetComponent<BookObject>();
		Tap("bird");
		Assert.True(RunUntil(delegate { return bird.currentState == 1; }, 1f));
		// While an event that blocks the others plays, a tap starts nothing; once it ends, taps work again.
		Run(2f);
		Find("heroTalks").GetComponent<EventBase>().blockOtherEvents = true;
		rest = tree.localPosition;
		Tap("hero");
		Tap("tree");
		Assert.Equal(rest, tree.localPosition);
		Run(2.5f);
		Tap("tree");
		Assert.NotEqual(rest, tree.localPosition);
	}

	// Drag and drop on a scene page: dropped elsewhere the object goes back, dropped on its place it
	// stays and its drop events run.
	[Fact]
	public void DragObjectOntoItsPlace()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Tap("ContentsButton");
		Run(2.5f);
		TapPage("LeftPage", 775);
		Run(1f);
		Assert.Equal("scene2", book.pages[book.currentPage].name);
		Transform apple = Find("apple").transform;
		Vector3 rest = apple.localPosition;
		Assert.True(Program.Drag("apple", 0f, 150f));
		Run(0.3f);
		Assert.True(apple.localPosition.y > rest.y + 0.5f);
		Run(1.5f);
		Assert.True(Vector3.Distance(rest, apple.localPosition) < 0.01f);
		Vector2 from, to;
		Program.ScreenPosition("apple", out from);
		Program.ScreenPosition("basket", out to);
		Assert.True(Program.Drag("apple", to.x - from.x, to.y - from.y));
		Run(1.5f);
		Assert.True(Find("appleInBasket").GetComponent<EventDragedToPlace>().isPlayed);
		Assert.True(Vector3.Distance(Find("basket").transform.localPosition, apple.localPosition) < 0.5f);
		Assert.Contains("Thank you for the apple!", Program.Show());
	}

	// The menu button (or Escape) closes the book to its cover and goes through the loader back to the
	// main menu; leaving this way forgets the continue position.
	[Fact]
	public void MenuButtonAndEscapeGoBackToTheMenu()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Tap("RightButton");
		Run(2.5f);
		Tap("MenuButton");
		Assert.True(RunUntil(delegate { return book.currentPage == 0 && book.cover.progress == 1f; }, 5f));
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 20f), "no main menu");
		Assert.True(log.FindLastIndex(delegate(string l) { return l.Contains("Loading scene SceneLoader"); }) > log.FindLastIndex(delegate(string l) { return l.Contains("Loading scene Princess"); }));
		Assert.Equal("NA", PlayerPrefs.GetString("continueBookId"));
		log.Clear();
		OpenFromShelf("book2", false);
		Assert.Equal("Cinderella", Singleton<BooksManager>.instance.currentBook);
		Player.Key(KeyCode.Escape);
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 20f), "no main menu after Escape");
		Assert.True(Logged("Loading scene SceneLoader"));
	}

	// The app closed inside the book keeps the page to continue from; but with books in caches/en the next
	// start's UpdateManager clears it, and the bookstore's loader clears the flag the main menu needs to
	// offer it (notFromScene), so no AlertContinue is shown.
	[Fact]
	public void QuitInsideTheBookKeepsTheContinuePosition()
	{
		Downloaded("Princess", "Cinderella", "Meadow");
		Book book = OpenFromShelf();
		Tap("RightButton");
		Run(2.5f);
		Tap("RightButton");
		Run(2.5f);
		Application.Quit();
		Run(0.1f);
		Assert.Equal(2, PlayerPrefs.GetInt("continueBookPage"));
		Assert.Equal("com.example.books.princess", PlayerPrefs.GetString("continueBookId"));
		Restart();
		StartToMainMenu();
		Run(10f);
		Assert.False(PlayerPrefs.HasKey("continueBookPage"));
		Assert.False(Find("AlertContinue").activeInHierarchy);
	}

	// A locked book that is open this week (its flag in the saved book list): read from the buy alert's
	// "read it this week" button, it ends with the generated buy page and its contents page offers the
	// purchase; with enough coins the item buys it and the buy page goes.
	Book OpenWeeklyKettle(int coins)
	{
		Downloaded("Princess", "Cinderella", "Meadow", "Kettle");
		Catalogue("Kettle", "<isWeeklyOpen>True</isWeeklyOpen>");
		SetCoins(coins);
		StartToMainMenu();
		Run(8f);
		Tap("book1");
		Run(1f);
		return OpenFromShelf("oneTimeRead", false);
	}

	[Fact]
	public void WeeklyOpenBookEndsWithTheBuyPage()
	{
		Book book = OpenWeeklyKettle(500);
		Assert.Equal("Kettle", Singleton<BooksManager>.instance.currentBook);
		Assert.Equal("buy_book", book.pages[book.pages.Length - 1].name);
		Tap("ContentsButton");
		Run(2.5f);
		Assert.True(book.pages[book.currentPage].rightContents.hasInApp());
		TapPage("RightPage", 970);
		Assert.Equal(300, Singleton<UserData>.instance.getCoins());
		Assert.True(Singleton<BooksManager>.instance.GetCurrentBook().isFree);
		Assert.DoesNotContain(book.pages, delegate(Page p) { return p.name == "buy_book"; });
	}

	// Short of coins, the buy item asks the parental gate and then opens the coin kiosk; the book stays locked.
	[Fact]
	public void ShortOfCoinsTheBuyItemOpensTheKiosk()
	{
		Book book = OpenWeeklyKettle(0);
		Tap("ContentsButton");
		Run(2.5f);
		TapPage("RightPage", 970);
		PassGate();
		Assert.True(Logged("Loading scene AlertBuyCoins"));
		Assert.True(UnityEngine.Object.FindObjectOfType<AlertKiosk>().gameObject.activeInHierarchy);
		Assert.False(Singleton<BooksManager>.instance.GetCurrentBook().isFree);
		Assert.Equal("buy_book", book.pages[book.pages.Length - 1].name);
	}
}
