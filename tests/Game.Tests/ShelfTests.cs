// The main menu's shelf: paging with the arrows and dots, paging by itself, the badges, and opening
// a book from it.
using UnityEngine;
using Xunit;

public class ShelfTests : ShopTest
{
	// The badge on a cover: "lock", "Download", "weekly" or none.
	static string Badge(int i)
	{
		foreach (string name in new string[] { "lock", "Download", "weekly" })
		{
			if (Find("book" + i + "Normal").transform.Find(name) != null)
				return name;
		}
		return null;
	}

	// A new start the same day, so no daily bonus holds up the menu.
	void StartAgainToday()
	{
		Restart();
		PlayerPrefs.SetString("DailyBonusDate", System.DateTime.Now.Date.ToString());
		PlayerPrefs.Save();
	}

	static readonly string[] first = { "princess", "cinderella", "meadow", "kettle" };
	static readonly string[] second = { "snowfox", "moonboat", "clockwork", "raincloud" };

	[Fact]
	public void ArrowsAndDotsTurnTheShelfFourBooksAtATime()
	{
		MainMenu menu = Menu();
		Tap("RightArrow");
		Run(1.5f);
		Assert.Equal(second, ShelfPage());
		Assert.Null(Badge(4));
		Tap("dot1");
		Run(1.5f);
		Assert.Equal(first, ShelfPage());
		Tap("LeftArrow");
		Run(1.5f);
		Assert.Equal(second, ShelfPage());
		Assert.Equal(1, PlayerPrefs.GetInt("mainMenuArrowPressed"));
	}

	[Fact]
	public void ShelfTurnsByItselfWithAGlowingArrowOnceOnly()
	{
		MainMenu menu = Menu();
		Assert.True(RunUntil(delegate { return menu.rightArrowGlow.activeSelf; }, 10f));
		Assert.Equal(first, ShelfPage());
		Assert.True(RunUntil(delegate { return ShelfCover(1) == "snowfox"; }, 10f));
		Assert.True(RunUntil(delegate { return menu.leftArrowGlow.activeSelf; }, 10f));
		// Its own turn saves the arrow as pressed: the next start stays on the first page.
		Assert.Equal(1, PlayerPrefs.GetInt("mainMenuArrowPressed"));
		StartAgainToday();
		menu = Menu();
		Run(15f);
		Assert.Equal(first, ShelfPage());
		Assert.False(menu.rightArrowGlow.activeSelf);
	}

	[Fact]
	public void BadgesShowEachBooksState()
	{
		Catalogue("Snowfox", "<isWeeklyOpen>True</isWeeklyOpen>", "Meadow", "<isFree>False</isFree>");
		Unpacked("Princess");
		StartToMainMenu();
		Assert.Equal(new string[] { "snowfox", "princess", "cinderella", "meadow" }, ShelfPage());
		Assert.Equal(new string[] { "weekly", null, "Download", "lock" }, new string[] { Badge(1), Badge(2), Badge(3), Badge(4) });
	}

	[Fact]
	public void TapOnAnOwnedDownloadedBookOpensItsScene()
	{
		Menu();
		Tap("book1Normal");
		Assert.True(RunUntil(delegate { return Logged("Loading scene Princess"); }, 10f));
		int loader = log.FindLastIndex(delegate(string l) { return l.Contains("Loading scene SceneLoader"); });
		Assert.True(loader > 0 && loader < log.FindIndex(delegate(string l) { return l.Contains("Loading scene Princess"); }));
		Assert.Equal("Princess", PlayerPrefs.GetString("SceneToLoad"));
		Assert.True(Logged("Loading scene Environment"));
		Assert.Equal("com.example.books.princess", PlayerPrefs.GetString("currentBookId"));
	}

	[Fact]
	public void ComingSoonBookIgnoresTaps()
	{
		Menu();
		Tap("RightArrow");
		Run(1.5f);
		Assert.Equal("raincloud", ShelfCover(4));
		Tap("book4Normal");
		Run(3f);
		Assert.False(AlertBase.isOtherAlertOpen);
		Assert.False(Logged("OnBookPressed"));
		Assert.False(Logged("Loading scene Raincloud"));
	}
}
