// The background jobs started by the start-up and the main menu: the book catalogue, the sync with
// Parse, the constants, version history and update clean-up, and the history's event log.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Parse;
using UnityEngine;
using Xunit;

public class BackgroundTests : AppTest
{
	const string Kettle = "com.example.books.kettle", Snowfox = "com.example.books.snowfox";

	static BooksManager Books { get { return Singleton<BooksManager>.instance; } }

	// The saved books.xml, deciphered with the key the app keeps in its prefs.
	XmlDocument SavedBooks()
	{
		string text = File.ReadAllText(Path.Combine(caches, "books.xml"));
		Assert.DoesNotContain("<book>", text);
		Cryptography crypt = new Cryptography();
		crypt.SetKey(Prefs.GetString("CryptoKey"));
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(crypt.DecryptStringData(text));
		return doc;
	}

	static List<ParseObject> Saved(string className, string key, object value)
	{
		return new List<ParseObject>(ParseObject.GetQuery(className).WhereEqualTo(key, value).FindAsync().Result);
	}

	// The default platform's books as shipped, in file order.
	static XmlNodeList Shipped()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Path.Combine(DataPath(), "StreamingAssets", "platfrombooks.xml"));
		return doc.SelectNodes("/books/android/book");
	}

	static XmlNode Book(XmlNodeList books, string sceneName)
	{
		foreach (XmlNode book in books)
		{
			if (book["sceneName"].InnerText == sceneName)
				return book;
		}
		return null;
	}

	[Fact]
	public void CatalogueIsCopiedOnceMarkedSortedAndSavedEncrypted()
	{
		Unpacked("Kettle");
		StartToMainMenu();
		XmlNodeList saved = SavedBooks().SelectNodes("/books/android/book");
		Assert.Equal(Shipped().Count, saved.Count);
		for (int i = 1; i < saved.Count; i++)
			Assert.True(int.Parse(saved[i - 1]["index"].InnerText) <= int.Parse(saved[i]["index"].InnerText));
		Assert.Equal("True", Book(saved, "Kettle")["isDownloaded"].InnerText);
		Assert.Equal("False", Book(saved, "Snowfox")["isDownloaded"].InnerText);
		// A change saved in this run is what the next start reads, not the shipped list again.
		BookDescr snowfox = Books.GetBookByProductID(Snowfox);
		snowfox.isFree = true;
		Books.UpdateBook(snowfox, false);
		Restart();
		StartToMainMenu();
		Assert.True(Books.GetBookByProductID(Snowfox).isFree);
		Assert.True(Books.GetBookByProductID(Kettle).isDownloaded);
	}

	[Fact]
	public void AnUnreadableSavedCatalogueIsReplacedByTheShippedOne()
	{
		StartToMainMenu();
		BookDescr snowfox = Books.GetBookByProductID(Snowfox);
		snowfox.isFree = true;
		Books.UpdateBook(snowfox, false);
		File.WriteAllText(Path.Combine(caches, "books.xml"), "not a book list");
		Restart();
		StartToMainMenu();
		Assert.False(Books.GetBookByProductID(Snowfox).isFree);
		Assert.Equal(Shipped().Count, SavedBooks().SelectNodes("/books/android/book").Count);
	}

	[Fact]
	public void TheMenusSyncMergesCoinsAndBooksBothWaysWithTheUsersParseBookstore()
	{
		Start();
		Assert.True(RunUntil(delegate { return Singleton<HistoryManager>.instance.User != null; }, 10f));
		// Another device of this user has synced 500 coins and the kettle book; the server keeps them
		// over a restart, and the next start finds the same user again.
		ParseObject other = new ParseObject("Bookstore");
		other["user"] = Singleton<HistoryManager>.instance.User;
		other["coins"] = 500;
		other["bookList"] = new List<object> { Kettle };
		other["isCristmasBonusReceived"] = false;
		other.SaveAsync();
		Restart();
		Start();
		Assert.True(RunUntil(delegate { return Logged("SyncWithParse end"); }, 30f), string.Join("\n", log));
		ParseObject user = Singleton<HistoryManager>.instance.User;
		// Both sides are valued with their books (450 here, 500 + 200 there); the larger wins, less
		// the merged books (650).
		Assert.Equal(50, Singleton<UserData>.instance.getCoins());
		Assert.True(Books.GetBookByProductID(Kettle).isFree);
		ParseObject store = Saved("Bookstore", "user", user)[0];
		Assert.Equal(50, store.Get<int>("coins"));
		Assert.Equal(4, store.Get<List<object>>("bookList").Count);
		// The merged book is on the shelf's saved list for the next start.
		Restart();
		StartToMainMenu();
		Assert.True(Books.GetBookByProductID(Kettle).isFree);
	}

	[Fact]
	public void ConstantsMissingKeysReadEmptyAndParseConstantsAreKeptInTheCaches()
	{
		ParseObject constant = new ParseObject("Constants");
		constant["name"] = "offerDelay";
		constant["value"] = "7";
		constant.SaveAsync();
		StartToMainMenu();
		Assert.Equal("50", Singleton<ConstantsManager>.instance.GetConstant("rateUsCoinsValue"));
		Assert.Equal(string.Empty, Singleton<ConstantsManager>.instance.GetConstant("noSuchConstant"));
		Assert.True(File.Exists(Path.Combine(caches, "Parse.constants")));
		// A new server on the same caches: the value comes from the app's own file.
		File.Delete(Path.Combine(caches, "parse-server.json"));
		Restart();
		Assert.Equal(7, Singleton<ParseConstants>.instance.GetInt("offerDelay", 0));
	}

	[Fact]
	public void HistoryCountsSessionsAndAnUpdateRemovesThePreOpenedBooksFolders()
	{
		StartToMainMenu();
		Assert.Equal(0, Prefs.GetInt("HistorySessionID"));
		Assert.Equal("2.0.1", Prefs.GetString("AppVersion"));
		Assert.False(Singleton<HistoryManager>.instance.isUpdate);
		// The last run was version 1.0.5 with a pre-opened book; two books are unpacked.
		Books.GetBookByProductID(Kettle).isPreOpen = true;
		Books.SaveBooks(Books.GetBooks(), true);
		Prefs.SetString("AppVersion", "1.0.5");
		Prefs.Save();
		Unpacked("Kettle");
		Unpacked("Snowfox");
		Restart();
		StartToMainMenu();
		HistoryManager history = Singleton<HistoryManager>.instance;
		Assert.Equal(1, Prefs.GetInt("HistorySessionID"));
		Assert.True(history.isUpdate);
		Assert.Equal("1.0.5", history.previousVersion);
		Assert.Equal("2.0.1", Prefs.GetString("AppVersion"));
		Assert.False(Directory.Exists(Path.Combine(caches, "en", "Kettle_sounds")));
		Assert.True(File.Exists(Path.Combine(caches, "en", "Snowfox_sounds", "data.bytes")));
		Assert.Single(Saved("HistoryLogs", "EventName", "Update App"));
		// The next start, at the same version, keeps the pre-opened book unpacked again.
		Unpacked("Kettle");
		Restart();
		StartToMainMenu();
		Assert.True(File.Exists(Path.Combine(caches, "en", "Kettle_sounds", "data.bytes")));
	}

	[Fact]
	public void TheStartsScreenEventIsStoredInTheHistoryWithTheUserAndSession()
	{
		StartToMainMenu();
		Assert.True(RunUntil(delegate { return Saved("HistoryLogs", "EventName", "LogScreen").Count > 0; }, 10f));
		ParseObject stored = Saved("HistoryLogs", "EventName", "LogScreen")[0];
		Assert.Equal("MainMenu", stored["Value_1"]);
		Assert.Equal(Singleton<HistoryManager>.instance.sessionID, stored.Get<int>("SessionID"));
		Assert.Equal(Singleton<HistoryManager>.instance.User.ObjectId, stored.Get<ParseObject>("User").ObjectId);
	}
}
