// Star Dust: the level scroller and the constellation game of the "scroll" scene, from the main menu's astronomer.
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the app from the main menu into the level scroller and checks the pages, level banners,
/// difficulty switch and the Read, Home and banner buttons. Level progress is seeded and read back
/// directly in the Statistics table of the app's SQLite file. From these tests, level_type 1 means
/// open, 2 won on easy, 3 won on hard, and any other value is closed. Winning a level also writes 1
/// to the next level. Each test starts with ToScroll, so seeding done before it is what the
/// scroller reads when it builds.
/// </summary>
public class StarDustTests : AppTest
{
	void ToScroll()
	{
		// The first visit's alert chain (the download of the free books) is let finish first.
		StartToMainMenu();
		Run(4f);
		Assert.True(RunUntil(delegate { return !AlertBase.isOtherAlertOpen; }, 20f));
		Run(1f);
		Tap("Astronomer_en");
		// The whole log is the failure message, so a scene that never appears shows what the app
		// did on the way.
		Assert.True(RunUntil(delegate { return Object.FindObjectOfType<LevelScroller>() != null; }, 10f), string.Join("\n", log));
		Run(4f);
	}

	// Runs SQL on the app's Star Dust database in the caches (copied there first, as the app does) with
	// the tale, level and type as parameters.
	static object Statistics(string sql, int tale, int level, int type)
	{
		new SqliteDatabase("stardustDB1.sqlite");
		// Pooling=False makes disposing the connection really close the file, rather than keeping
		// it open in the pool.
		using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Application.persistentDataPath, "stardustDB1.sqlite") + ";Pooling=False"))
		{
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.Parameters.AddWithValue("$tale", tale);
			command.Parameters.AddWithValue("$level", level);
			command.Parameters.AddWithValue("$type", type);
			// ExecuteScalar gives the first column of the first row, or null when no row matches.
			return command.ExecuteScalar();
		}
	}

	static int Level(int tale, int level)
	{
		// A missing row comes back as null, and Convert.ToInt32 turns that into 0, which reads as
		// closed.
		return System.Convert.ToInt32(Statistics("SELECT level_type FROM Statistics WHERE tale_id = $tale AND level_id = $level", tale, level, 0));
	}

	static string Look(int page, int item)
	{
		// Page p holds tale p, and item k is level k-1, so Look(0, 1) is tale 0, level 0. The mesh
		// name is the banner shown: hard, easy, open or closed.
		return Find("LevelScroller/Page" + page + "/item" + item).GetComponent<MeshFilter>().sharedMesh.name;
	}

	// A finger put on the object and moved by dx, dy pixels in steps, held still a frame (so the box does not coast) and lifted.
	static void Drag(string name, float dx, float dy, int steps)
	{
		Vector2 p;
		Assert.True(Program.ScreenPosition(name, out p));
		Player.Touch(0, p, TouchPhase.Began);
		for (int i = 1; i <= steps; i++)
			Player.Touch(0, p + new Vector2(dx, dy) * ((float)i / steps), TouchPhase.Moved);
		Player.Touch(0, p + new Vector2(dx, dy), TouchPhase.Moved);
		Player.Touch(0, p + new Vector2(dx, dy), TouchPhase.Ended);
		// Lets steps + 4 frame times pass, so a 10-step drag waits 14 frames before the test
		// checks anything.
		Run((steps + 4) * Player.FrameTime);
	}

	static void SetLevel(int tale, int level, int type)
	{
		// An UPDATE changes nothing when the row does not exist yet, so only levels already in the
		// table can be seeded.
		Statistics("UPDATE Statistics SET level_type = $type WHERE tale_id = $tale AND level_id = $level", tale, level, type);
	}

	// What the player does: tilts the sky back (vertical drag turns it about the screen's x axis) and
	// spins it back about its own y axis (horizontal drag), in two strokes from the middle of the screen.
	static void TurnSkyBack()
	{
		float tilt = Rotate.rotation;
		// Undoing the tilt about x first leaves only the spin about the box's own y axis, which is
		// read as the Euler y angle.
		float spin = (Quaternion.Euler(-tilt, 0f, 0f) * GameObject.Find("Box").transform.rotation).eulerAngles.y;
		// Maps the angle into -180..180, so the sky is spun back the short way.
		if (spin > 180f)
			spin -= 360f;
		// Degrees become pixels at 1 / (speed × 0.03) per degree, halved because the turn is split
		// over two strokes. For example, with a speed of 10, spin 60 and tilt 30 give a stroke of
		// (100, -50) pixels each time.
		Vector2 stroke = new Vector2(spin, -tilt) / (Rotate.speed * 0.03f) / 2f;
		for (int i = 0; i < 2; i++)
		{
			// Each stroke is centred on (640, 400), so the finger stays in the middle of the
			// screen whatever its length.
			Player.Touch(0, new Vector2(640f, 400f) - stroke / 2f, TouchPhase.Began);
			for (int s = 1; s <= 10; s++)
				Player.Touch(0, new Vector2(640f, 400f) - stroke / 2f + stroke * (s / 10f), TouchPhase.Moved);
			Player.Touch(0, new Vector2(640f, 400f) + stroke / 2f, TouchPhase.Moved);
			Player.Touch(0, new Vector2(640f, 400f) + stroke / 2f, TouchPhase.Ended);
			Run(0.6f);
		}
	}

	[Fact]
	public void ScrollerShowsOnePagePerTaleAndBanners()
	{
		// Level 0 is won on hard, level 1 won on easy and level 2 open; level 3 is never written,
		// so it shows closed.
		SetLevel(0, 0, 3);
		SetLevel(0, 1, 2);
		SetLevel(0, 2, 1);
		ToScroll();
		Assert.Equal("The Garden Princess", Find("TaleName").GetComponent<GKText>().text);
		Assert.Equal("hard", Look(0, 1));
		Assert.Equal("easy", Look(0, 2));
		Assert.Equal("open", Look(0, 3));
		Assert.Equal("closed", Look(0, 4));
		Assert.Equal("closed", Look(6, 6));
		// Pages 0 to 6 are the seven tales, and each promo book adds one banner page after them.
		// With 2 promo books, pages is 9 and the banners are Page7 and Page8.
		int pages = 7 + BooksManager.instance.GetPromoBooks().Count;
		Assert.NotNull(Find("LevelScroller/Page7/Banner7"));
		Assert.NotNull(Find("LevelScroller/Page" + (pages - 1) + "/Banner" + (pages - 1)));
		Assert.Null(Find("LevelScroller/Page" + pages));
		// A 300-pixel swipe to the left moves the scroller on to page 1.
		Drag("LevelScroller/Page0", -300f, 0f, 6);
		Run(1.5f);
		Assert.Equal("Cinderella's Pumpkin", Find("TaleName").GetComponent<GKText>().text);
		// The last banner's dot: the tale name fades out over the promo page.
		Tap("Dots/dot" + (pages - 1));
		Run(1.5f);
		Assert.Equal(0f, Find("TaleName").GetComponent<GKText>().opacity);
	}

	[Fact]
	public void TutorialLevelIsWonByMovingThePointToItsPlace()
	{
		ToScroll();
		int coins = UserData.instance.getCoins();
		Tap("LevelScroller/Page0/item1");
		// More than 20 children in Box shows that the level's stars were built.
		Assert.True(GameObject.Find("Box").transform.childCount > 20);
		Run(2f);
		Assert.True(Active("TutPoint"));
		Vector3 from = Find("TutPoint").transform.position, to = Find("TutPlaced").transform.position;
		// The world offset is scaled at 80 pixels per unit, the factor this test takes for the
		// camera.
		Drag("TutPoint", (to.x - from.x) * 80f, (to.y - from.y) * 80f, 10);
		Assert.True(Rotate.levelComplete);
		Assert.Equal(coins + 10, UserData.instance.getCoins());
		// With difficulty 0, the win is stored as 2 (easy) and the next level opens as 1.
		Assert.Equal(2, Level(0, 0));
		Assert.Equal(1, Level(0, 1));
		Assert.True(RunUntil(delegate { return Active("Next"); }, 10f));
		Run(0.5f);
		Tap("Next");
		Run(2f);
		Assert.Equal(1, BookStorePrefs.instance.GetInt("level_id"));
		Assert.True(Active("TutPoint"));
	}

	[Fact]
	public void TurningTheSkyBackWinsAHardLevel()
	{
		SetLevel(0, 0, 2);
		SetLevel(0, 1, 2);
		SetLevel(0, 2, 1);
		ToScroll();
		int coins = UserData.instance.getCoins();
		// Difficulty starts at 0, so this tap switches to hard (1), as
		// DifficultyButtonSwitchesEasyAndHard shows.
		Tap("DifficultyEasy");
		Tap("LevelScroller/Page0/item3");
		Run(3f);
		Assert.False(Rotate.levelComplete);
		TurnSkyBack();
		Assert.True(Rotate.levelComplete);
		Assert.Equal(coins + 30, UserData.instance.getCoins());
		// Item 3 is level 2. Winning it on hard stores 3, opens level 3, and pays 30 coins against
		// the tutorial's 10 on easy.
		Assert.Equal(3, Level(0, 2));
		Assert.Equal(1, Level(0, 3));
	}

	[Fact]
	public void LastLevelOnHardGivesTheAllHardBonus()
	{
		for (int tale = 0; tale < 7; tale++)
			for (int level = 0; level < 6; level++)
				SetLevel(tale, level, 3);
		// All 42 levels are won on hard except the last level of the last tale, so winning that
		// one completes every level on hard.
		SetLevel(6, 5, 1);
		ToScroll();
		int coins = UserData.instance.getCoins();
		Tap("DifficultyEasy");
		Tap("Dots/dot6");
		Run(1.5f);
		Assert.Equal("The Clockwork Mouse", Find("TaleName").GetComponent<GKText>().text);
		Tap("LevelScroller/Page6/item6");
		Run(3f);
		TurnSkyBack();
		Assert.Equal(3, Level(6, 5));
		Assert.True(RunUntil(delegate { return Active("Next"); }, 10f));
		Run(0.5f);
		Tap("Next");
		Assert.True(RunUntil(delegate { return Active("AlertWin"); }, 5f));
		// The bonus of 100 comes on top of the level's 30.
		Assert.Equal(coins + 30 + 100, UserData.instance.getCoins());
		Assert.Contains("100", Find("GUI/AlertWin/subtitle").GetComponent<GKText>().text);
	}

	[Fact]
	public void DifficultyButtonSwitchesEasyAndHard()
	{
		ToScroll();
		Assert.Equal(0, BookStorePrefs.instance.GetInt("difficulty"));
		Tap("DifficultyEasy");
		Run(0.5f);
		Assert.Equal(1, BookStorePrefs.instance.GetInt("difficulty"));
		Assert.Equal(1f, Find("DifficultyHard").GetComponent<GKObject>().opacity);
		Tap("DifficultyEasy");
		Run(0.5f);
		Assert.Equal(0, BookStorePrefs.instance.GetInt("difficulty"));
		Assert.Equal(0f, Find("DifficultyHard").GetComponent<GKObject>().opacity);
	}

	[Fact]
	public void TapOnAClosedLevelDoesNothing()
	{
		ToScroll();
		// Item 2 is level 1, which was never seeded, so it is closed.
		Tap("LevelScroller/Page0/item2");
		Run(1f);
		// No stars are built and the scroller stays in scroll mode, with no level_id stored.
		Assert.Equal(0, GameObject.Find("Box").transform.childCount);
		Assert.True(Rotate.isScroll);
		Assert.False(BookStorePrefs.instance.HasKey("level_id"));
		Assert.True(Active("Read"));
	}

	[Fact]
	public void ReadOnATaleNotOwnedOpensTheBuyAlertOnTheMainMenu()
	{
		ToScroll();
		// Page 3 is a tale the first-visit books do not include, so Read leads to the buy alert.
		Tap("Dots/dot3");
		Run(1.5f);
		Tap("Read");
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null && MainMenu.mainMenu.buyBookAlert.isOpen; }, 15f));
		Assert.Equal("com.example.books.kettle", BookStorePrefs.instance.GetString("showBuyBookAlertBookId"));
	}

	[Fact]
	public void ReadOnADownloadedTaleOpensTheBook()
	{
		// The tale on page 0 is unpacked, so Read can load its scene straight away.
		Unpacked("Princess");
		ToScroll();
		Tap("Read");
		Assert.True(RunUntil(delegate { return Logged("Loading scene Princess"); }, 10f));
		Assert.Equal("Princess", BookStorePrefs.instance.GetString("SceneToLoad"));
	}

	[Fact]
	public void ReadOnAnOwnedTaleNotDownloadedAsksTheMainMenuToDownloadIt()
	{
		ToScroll();
		Tap("Dots/dot1");
		Run(1.5f);
		// The log is cleared so Logged checks only what happens after Read.
		log.Clear();
		Tap("Read");
		// Back on the menu the day's bonus comes first; after it the menu downloads the book.
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null && MainMenu.mainMenu.dailyBonusAlert.isOpen; }, 15f));
		Run(1f);
		Tap("chest1");
		Assert.True(RunUntil(delegate { return Logged("Cinderella_android.zip"); }, 15f));
		// Only the chosen tale's archive is fetched, not other books.
		Assert.False(Logged("Meadow_android.zip"));
		Assert.Equal(0, BookStorePrefs.instance.GetInt("DownloadBookAlert"));
	}

	[Fact]
	public void HomeGoesBackToTheMainMenu()
	{
		ToScroll();
		Tap("Home");
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 10f));
		Assert.Null(Object.FindObjectOfType<LevelScroller>());
	}

	[Fact]
	public void BannerGoesThroughTheGateToTheStore()
	{
		ToScroll();
		Tap("Dots/dot7");
		Run(1.5f);
		Tap("LevelScroller/Page7/Banner7");
		Assert.True(RunUntil(delegate { return Active("AlertParentControl_main") && Find("AlertParentControl_main").GetComponent<AlertBase>().isOpen; }, 5f));
		Run(1f);
		// Before the gate is answered, no store URL has been opened.
		Assert.False(Logged("play.google.com"));
		TapGateDigits(ParentalGate, GateCode(ParentalGate));
		Run(1f);
		Assert.True(Logged("OpenURL https://play.google.com/store/apps/details?id="));
		// The digits over the banner page do not reach the scroller behind the gate.
		Assert.Single(log.FindAll(delegate(string l) { return l.StartsWith("bookName:"); }));
	}
}
