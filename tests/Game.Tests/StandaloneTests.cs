// The single-book editions: first-run download, the Amazon build's loader, the Euro and Russian book
// menus, the gate in front of their settings and the shelf, restore and the trial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own single-book edition, may serve bundle zips on a loopback port, launches
/// the player and drives it with taps, keys and drags, then checks the log, the prefs and the
/// caches folder.
/// </summary>
public class StandaloneTests : AppTest, IDisposable
{
	string data;
	int port;
	HttpListener server;
	/// <summary>
	/// Zip bodies by requested name, filled before Serve is called; a name that is not here gets no
	/// body.
	/// </summary>
	Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
	/// <summary>
	/// Every name requested from the bundle server, in order, including names that were not served.
	/// </summary>
	List<string> asked = new List<string>();

	/// <summary>
	/// Closes the listener first, when Serve ran, so its port is released. The unqualified Dispose
	/// call reaches the class's other Dispose, not this explicit interface method, so it does not
	/// recurse.
	/// </summary>
	void IDisposable.Dispose()
	{
		if (server != null)
			server.Close();
		Dispose();
	}

	// A copy of Assets as a single-book edition: platforms.xml makes the standalone platform the
	// default and points it at this test's bundle server; the book's menu is the one given.
	void Edition(string menu)
	{
		port = FreePort();
		data = Path.Combine(caches, "edition");
		string platforms = CopyAssets(data, port);
		// All isDefault values are flipped in one pass: a True, False pair becomes False, True.
		// Two plain Replace calls in a row would leave every entry with the same value.
		File.WriteAllText(platforms, Regex.Replace(File.ReadAllText(platforms), "<isDefault>(True|False)</isDefault>",
			delegate(Match m) { return m.Groups[1].Value == "True" ? "<isDefault>False</isDefault>" : "<isDefault>True</isDefault>"; }));
		string books = Path.Combine(data, "StreamingAssets", "platfrombooks.xml");
		// Only an entry written as EuroMenu changes, so Edition("EuroMenu") leaves the book list
		// as it was copied.
		File.WriteAllText(books, File.ReadAllText(books).Replace("<menuType>EuroMenu</menuType>", "<menuType>" + menu + "</menuType>"));
		Player.Reset(data, caches);
	}

	// A new process on the same caches folder and the same edition.
	void Relaunch()
	{
		Restart();
		// Reset repeats the last step of Edition with the same data and caches folders, so the new
		// process keeps the edition and whatever the previous run left in caches.
		Player.Reset(data, caches);
	}

	// The bundle server on 127.0.0.1: what `served` holds, 404 for the rest.
	void Serve()
	{
		server = LoopbackServer(port, delegate(string name)
		{
			// TryGetValue leaves body null for an unknown name, and that null is what turns into
			// the 404.
			byte[] body;
			// The lock guards asked against requests arriving at the same time.
			lock (asked)
				asked.Add(name);
			served.TryGetValue(name, out body);
			return body;
		});
	}

	string Folder(string part)
	{
		// The part is appended to the book name, so "_sounds" gives caches/en/Cinderella_sounds.
		return Path.Combine(caches, "en", "Cinderella" + part);
	}

	// The book's folders as the first-run download leaves them, so the menu opens at once.
	void Extracted()
	{
		foreach (string p in Parts)
			Directory.CreateDirectory(Folder(p));
	}

	T Menu<T>() where T : UnityEngine.Object
	{
		Start();
		// If the wait fails, the whole log becomes the assertion message. The extra 4 seconds let
		// the menu finish starting before the object is fetched again and returned.
		Assert.True(RunUntil(delegate { return UnityEngine.Object.FindObjectOfType<T>() != null; }, 30f), string.Join("\n", log));
		Run(4f);
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// Taps the asked digits in order on the named gate of the "ParentControl" scene.
	void PassGate(string gate, bool wrongFirst)
	{
		Run(1.5f);
		string path = "ParentControl/" + gate;
		Assert.True(Player.Find(path).GetComponent<AlertParentControl>().isOpen);
		int[] code = GateCode(path);
		if (wrongFirst)
			code[0] = (code[0] + 1) % 10;
		TapGateDigits(path, code);
		Run(1.5f);
	}

	[Fact]
	public void FirstRunDownloadsTheZipsUnpacksThemAndOpensTheBookMenu()
	{
		Edition("EuroMenu");
		foreach (string p in Parts)
			served["Cinderella" + p + "_android.zip"] = Package("blank");
		Serve();
		Start();
		Assert.True(RunUntil(delegate { return UnityEngine.Object.FindObjectOfType<SingleBookDownloader>() != null; }, 20f));
		Material bar = UnityEngine.Object.FindObjectOfType<SingleBookDownloader>().progressMaterial;
		float most = 0f;
		// The highest bar value is recorded inside the wait predicate, because progress is only
		// sampled on each poll.
		Assert.True(RunUntil(delegate { most = Mathf.Max(most, bar.GetFloat("_Progress")); return UnityEngine.Object.FindObjectOfType<UIManagerEn>() != null; }, 30f), string.Join("\n", log));
		// Four requests in all, so no zip is fetched again after it has been unpacked.
		Assert.Equal(4, asked.Count);
		Assert.True(most >= 0.99f);
		foreach (string p in Parts)
		{
			Assert.True(File.Exists(Path.Combine(Folder(p), "page1.unity3d")));
			Assert.False(File.Exists(Folder(p) + ".zip"));
		}
		// Launch reads 2 after a first-run download, while the bundled-loader test below expects
		// 1.
		Assert.Equal(2, Prefs.GetInt("Launch"));
	}

	[Fact]
	public void FailedDownloadShowsTheNativeAlertWhoseButtonQuits()
	{
		Edition("EuroMenu");
		// Only the main zip is served; the other parts get 404s, and that failure raises the
		// native alert.
		served["Cinderella_android.zip"] = Package("blank");
		Serve();
		Start();
		Assert.True(RunUntil(delegate { return EtceteraAndroid.alertButtons.Count > 0; }, 30f));
		Assert.True(Logged("Alert: No connection"));
		Assert.False(Directory.Exists(Folder("_sounds")));
		Tap("OK");
		Assert.True(Player.quit);
		Assert.Null(UnityEngine.Object.FindObjectOfType<UIManagerEn>());
	}

	[Fact]
	public void ExtractedBookGoesFromTheSplashStraightToItsMenu()
	{
		Edition("RussianMenu");
		Extracted();
		Menu<BookMainMenuRu>();
		Assert.False(Logged("Loading scene SingleBookDownloader"));
		Assert.True(Logged("OnScreenAdaptionComplete whitePixel"));
	}

	[Fact]
	public void SingleBookLoaderUnpacksTheBundledBookAndReadOpensItsPages()
	{
		Edition("EuroMenu");
		string amazon = Path.Combine(data, "StreamingAssets", "AssetBundlesZips", "en", "Amazon");
		Directory.CreateDirectory(amazon);
		byte[] png = File.ReadAllBytes(Path.Combine(data, "Resources", "BookMask.png"));
		// A two-entry zip is placed in the edition's bundled zips folder. The loader scene unpacks
		// it into caches and deletes the zip.
		File.WriteAllBytes(Path.Combine(amazon, "Cinderella.zip"), Zip(new string[] { "title_left.unity3d", "title_right.unity3d" }, new byte[][] { png, png }));
		Start("SingleBookLoader");
		Run(1f);
		Assert.True(File.Exists(Path.Combine(caches, "en", "Cinderella", "title_left.unity3d")));
		Assert.False(File.Exists(Path.Combine(caches, "en", "Cinderella.zip")));
		Assert.True(Find("StudioLogo").activeInHierarchy);
		Assert.True(RunUntil(delegate { return UnityEngine.Object.FindObjectOfType<UIManagerEn>() != null; }, 10f));
		Assert.Equal(1, Prefs.GetInt("Launch"));
		Run(4f);
		Read();
		Assert.Contains("PagesMesh [title_left, title_right]", Program.Show());
	}

	[Fact]
	public void EuroReadButtonStoresTheModeAndOpensTheBookThroughEuroLoader()
	{
		Edition("EuroMenu");
		Extracted();
		Menu<UIManagerEn>();
		Tap("ReadMySelf");
		Assert.True(RunUntil(delegate { return Logged("Loading scene Cinderella"); }, 15f));
		// EuroLoader has to be loaded before the book scene.
		Assert.True(log.FindIndex(l => l.Contains("Loading scene EuroLoader")) < log.FindIndex(l => l.Contains("Loading scene Cinderella")));
		Assert.Equal(1, Prefs.GetInt("SingleBookReadMode"));
		Assert.Equal("ReadMySelf", Prefs.GetString("BookReadMode"));
		Assert.Equal(1, Prefs.GetInt("isFromEuroMenu"));
		Assert.Equal("Cinderella", Prefs.GetString("SceneToLoad"));
	}

	[Fact]
	public void TapOnTheBookOpensItAndEscapeQuits()
	{
		Edition("EuroMenu");
		Extracted();
		Menu<UIManagerEn>();
		Tap("front");
		Assert.True(RunUntil(delegate { return Logged("Loading scene EuroLoader"); }, 5f));
		Assert.Equal("ReadToMe", Prefs.GetString("BookReadMode"));
		// The relaunch uses the same edition, so the menu comes back and Escape is handled there.
		Relaunch();
		Menu<UIManagerEn>();
		Player.Key(KeyCode.Escape);
		Run(0.1f);
		Assert.True(Player.quit);
	}

	[Fact]
	public void EuroOptionsBehindTheGateSetTheVolumePolicyRestoreAndLanguage()
	{
		Edition("EuroMenu");
		Extracted();
		Menu<UIManagerEn>();
		Tap("Options");
		PassGate("AlertParentControl_euro", false);
		Assert.True(Find("polzunok2").activeInHierarchy);
		// Dragging the slider 400 to the left should leave the music volume between 0.6 and 0.75.
		// The audio source must carry the same value as the pref.
		Assert.True(Program.Drag("polzunok2", -400f, 0f));
		Run(0.5f);
		float music = Prefs.GetFloat("MusicVolume");
		Assert.InRange(music, 0.6f, 0.75f);
		Assert.Equal(music, Find("Music").GetComponent<AudioSource>().volume);
		Tap("Policy");
		Assert.True(Logged("OpenURL http://www.storybooks.example/ru/privacy/"));
		Tap("Restore");
		Run(1f);
		Assert.True(Logged("RestoreTap"));
		// A default of 1 is passed, so both a missing key and an unchanged flag read as 1 after
		// Restore.
		Assert.Equal(1, Prefs.GetInt("Book_is_Free", 1));
		Tap("RusLang");
		// Tapping the language button rewrites languages.xml in caches, with ru both enabled and
		// default.
		Assert.Matches(@"<shortName>ru</shortName>\s*<enabled>True</enabled>\s*<isDefault>True</isDefault>", File.ReadAllText(Path.Combine(caches, "languages.xml")));
		Tap("Back");
		Run(2f);
		Assert.False(Find("polzunok2").activeInHierarchy);
	}

	[Fact]
	public void WrongDigitAtTheGateKeepsTheSettingsClosed()
	{
		Edition("EuroMenu");
		Extracted();
		Menu<UIManagerEn>();
		Tap("Options");
		PassGate("AlertParentControl_euro", true);
		// After a wrong digit, the settings are never switched on and the gate stays open for
		// another try.
		Assert.False(Logged("SetSettingsActiveStatus True"));
		Assert.True(Player.Find("ParentControl/AlertParentControl_euro").GetComponent<AlertParentControl>().isOpen);
	}

	[Fact]
	public void ShelfOpensAndItsBookGoesThroughTheGateToTheStore()
	{
		Edition("EuroMenu");
		Extracted();
		UIManagerEn menu = Menu<UIManagerEn>();
		Tap("ShelfHandle");
		Run(1.5f);
		Assert.Equal(ShelfState.OPEN, menu.bookShelf.currentState);
		// The shelf's book first goes through the gate, and only then is the store page opened.
		Tap("Book1Normal");
		PassGate("AlertParentControl_euro", false);
		Assert.True(Logged("OpenURL http://127.0.0.1:8000/princess.html"));
		Tap("ShelfPixel");
		Run(1.5f);
		Assert.Equal(ShelfState.CLOSED, menu.bookShelf.currentState);
	}

	[Fact]
	public void RussianMenuShowsAfterAdaptionReadsThroughRussianLoaderAndOpensTheShelf()
	{
		Edition("RussianMenu");
		Extracted();
		BookMainMenuRu menu = Menu<BookMainMenuRu>();
		// Once the screen adaption has run, the menu sits at -0.5 on the y axis; the settings test
		// checks that it returns there.
		Assert.Equal(-0.5f, Find("Menu").transform.localPosition.y, 2);
		Tap("Cock");
		Run(1.5f);
		Assert.Equal(ShelfState.OPEN, menu.bookShelf.currentState);
		Tap("ShelfPixel");
		Run(1.5f);
		Tap("AutoPlay");
		Assert.True(RunUntil(delegate { return Logged("Loading scene Cinderella"); }, 15f));
		Assert.True(Logged("Loading scene RussianLoader"));
		Assert.Equal("ReadWithoutStop", Prefs.GetString("BookReadMode"));
		Assert.Equal(1, Prefs.GetInt("isFromRussianMenu"));
	}

	[Fact]
	public void RussianSettingsBehindTheGateOpenPrivacyAndRestore()
	{
		Edition("RussianMenu");
		Extracted();
		Menu<BookMainMenuRu>();
		Tap("SettingsAndroid");
		PassGate("AlertParentControl_rus", false);
		Assert.True(Program.Drag("MusicSlider", -100f, 0f));
		Run(0.5f);
		Assert.InRange(Prefs.GetFloat("MusicVolume"), 0.1f, 0.3f);
		Tap("Policy");
		Assert.True(Logged("OpenURL http://storybooks.example/privacy/"));
		Tap("Restore");
		Run(1f);
		Assert.True(Logged("RestoreTap"));
		Assert.Equal(1, Prefs.GetInt("Book_is_Free", 1));
		Tap("OptionsBack");
		Run(2f);
		Assert.False(Find("OptionsPanel").activeInHierarchy);
		Assert.Equal(-0.5f, Find("Menu").transform.localPosition.y, 2);
	}

	// From the start to the Euro menu and its read button to the open book; the book's pages by name.
	Book OpenBook()
	{
		Menu<UIManagerEn>();
		return Read();
	}

	Book Read()
	{
		Tap("ReadToMe");
		// The book counts as open once a current book exists, its cover has played out to progress
		// 0 and its UI manager is active.
		Assert.True(RunUntil(delegate { return Book.currentBook != null && Book.currentBook.cover.progress == 0f && Book.currentBook.uimanager.isActive; }, 40f), string.Join("\n", log));
		Run(1f);
		return Book.currentBook;
	}

	static string Pages(Book book)
	{
		// Page names in book order, joined with commas, so a whole page list can be compared in
		// one assertion.
		string[] names = new string[book.pages.Length];
		for (int i = 0; i < names.Length; i++)
			names[i] = book.pages[i].name;
		return string.Join(",", names);
	}

	[Fact]
	public void TrialShowsTheFreePagesAndContentsSendLaterChaptersToTheBuyPage()
	{
		Edition("EuroMenu");
		Extracted();
		Book book = OpenBook();
		// The trial keeps only the free chapter and adds the buy page after it.
		Assert.Equal("title,contents,chapter1,buy", Pages(book));
		Tap("RightButton");
		Run(2f);
		Assert.Equal("contents", book.pages[book.currentPage].name);
		Tap("RightPage");
		Run(3f);
		Assert.Equal("buy", book.pages[book.currentPage].name);
		Assert.False(SuperBonusWindowManager.instance.isSuperBonusEnabled());
		Assert.Equal(1, Prefs.GetInt("Book_is_Free", 1));
		// Visiting the buy page leaves the trial flag at 1 and the page list unchanged.
		Assert.Equal("title,contents,chapter1,buy", Pages(book));
	}

	[Fact]
	public void FullVersionShowsEveryChapterAndContentsGoToThem()
	{
		Edition("EuroMenu");
		Extracted();
		// The flag is cleared before opening, so the book is built with every chapter.
		Prefs.SetInt("Book_is_Free", 0);
		Book book = OpenBook();
		Assert.Equal("title,contents,chapter1,chapter2,chapter3", Pages(book));
		Tap("RightButton");
		Run(2f);
		Tap("RightPage");
		Run(3f);
		Assert.Equal("chapter3", book.pages[book.currentPage].name);
	}
}
