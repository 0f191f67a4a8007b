// Downloads: a book's four content zips from the bundle server (a file server of this test on a free
// loopback port, named in the platforms.xml of a copy of Assets), the first-visit downloads, cancel,
// the connection error, re-download from the options, and the obb.zip unpacked by the scene loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class DownloadTests : AppTest, IDisposable
{
	readonly BundleServer server = new BundleServer();

	protected override string AssetsPath()
	{
		return server.assets;
	}

	void IDisposable.Dispose()
	{
		Dispose();
		server.Stop();
	}

	string Lang { get { return Path.Combine(caches, "en"); } }

	static List<string> ZipNames(params string[] scenes)
	{
		List<string> names = new List<string>();
		foreach (string scene in scenes)
			foreach (string part in Parts)
				names.Add(scene + part + "_android.zip");
		return names;
	}

	void Serve(params string[] scenes)
	{
		foreach (string scene in scenes)
			foreach (string part in Parts)
				File.WriteAllBytes(Path.Combine(server.root, scene + part + "_android.zip"), Package(scene + part));
	}

	void AssertUnpacked(string scene)
	{
		foreach (string part in Parts)
			Assert.Equal(scene + part, File.ReadAllText(Path.Combine(Lang, scene + part, "page1.unity3d")));
		Assert.Empty(Directory.GetFiles(Lang, "*.zip"));
	}

	static bool DownloadBadge(int book)
	{
		GameObject badge = Find("MainMenu/book" + book + "/book" + book + "Normal/Download");
		return badge != null && badge.activeInHierarchy;
	}

	// The first book at rest on the first shelf page (an idle shelf pages by itself) and no alert's
	// pixel in front: then a tap opens it.
	static bool FirstBookReady()
	{
		if (Shown("AlertPixel") || ShelfCover(1) != "princess")
			return false;
		for (int i = 1; i <= 3; i++)
		{
			if (Find("MainMenu/book1/frame" + i).activeSelf)
				return false;
		}
		return true;
	}

	static void TapFirstBook()
	{
		Assert.True(RunUntil(FirstBookReady, 25f));
		Tap("book1Normal");
	}

	// On the screen: active and moved in from its hiding place off screen.
	static bool Shown(string alert)
	{
		GameObject go = Find(alert);
		return go != null && go.activeInHierarchy && Mathf.Abs(go.transform.localPosition.y) < 0.01f;
	}

	// The first-visit step of the alert chain, reached about 14 s after start.
	void RunToFirstVisitDownload()
	{
		StartToMainMenu();
		Assert.True(RunUntil(delegate { return Shown("AlertDownloadBook"); }, 20f));
	}

	[Fact]
	public void TapOnAnOwnedBookDownloadsItsFourZipsAndOpensIt()
	{
		RunToFirstVisitDownload();
		Assert.True(RunUntil(delegate { return Shown("AlertConnectionError"); }, 10f));
		Tap("Alerts/AlertConnectionError/ok");
		Serve("Princess");
		server.requests.Clear();
		Assert.True(DownloadBadge(1));
		TapFirstBook();
		Assert.True(RunUntil(delegate { return Logged("Loading scene Princess"); }, 20f));
		Assert.Equal(ZipNames("Princess"), server.requests);
		AssertUnpacked("Princess");
		Assert.Equal("Princess", Singleton<BooksManager>.instance.currentBook);
	}

	[Fact]
	public void FirstVisitDownloadsTheFreeBooksAndGoesOnWithTheAlerts()
	{
		Serve("Princess", "Cinderella", "Meadow");
		RunToFirstVisitDownload();
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 9") && !Shown("AlertDownloadBook"); }, 30f));
		Assert.Equal(ZipNames("Princess", "Cinderella", "Meadow"), server.requests);
		AssertUnpacked("Princess");
		AssertUnpacked("Cinderella");
		AssertUnpacked("Meadow");
		Assert.False(DownloadBadge(1) || DownloadBadge(2) || DownloadBadge(3));
	}

	[Fact]
	public void CancelStopsTheQueue()
	{
		Serve("Princess", "Cinderella", "Meadow");
		server.delay = 2000;
		RunToFirstVisitDownload();
		Assert.True(RunUntil(delegate { return Find("Alerts/AlertDownloadBook/cancel").GetComponent<Collider>().enabled; }, 5f));
		Tap("Alerts/AlertDownloadBook/cancel");
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 9"); }, 5f));
		Run(3f);
		Assert.Equal(ZipNames("Princess").GetRange(0, 1), server.requests);
		Assert.False(Directory.Exists(Path.Combine(Lang, "Princess")));
		Assert.True(DownloadBadge(1));
	}

	[Fact]
	public void MissingZipGivesTheConnectionErrorAndLeavesTheBookNotDownloaded()
	{
		Serve("Princess", "Cinderella");
		File.Delete(Path.Combine(server.root, "Princess_music_android.zip"));
		RunToFirstVisitDownload();
		Assert.True(RunUntil(delegate { return Shown("AlertConnectionError"); }, 10f));
		Assert.Equal(ZipNames("Princess").GetRange(0, 3), server.requests);
		Assert.False(Directory.Exists(Path.Combine(Lang, "Princess_music")));
		Tap("Alerts/AlertConnectionError/ok");
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 9"); }, 5f));
		Assert.True(DownloadBadge(1));
		// Later a tap fetches only the packages still missing.
		Serve("Princess");
		server.requests.Clear();
		TapFirstBook();
		Assert.True(RunUntil(delegate { return Logged("Loading scene Princess"); }, 20f));
		Assert.Equal(ZipNames("Princess").GetRange(2, 2), server.requests);
	}

	[Fact]
	public void RedownloadAllReplacesTheOldFolders()
	{
		string[] shelf = { "Princess", "Cinderella", "Meadow", "Kettle", "Snowfox", "Moonboat", "Clockwork" };
		Serve(shelf);
		RunToFirstVisitDownload();
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 9"); }, 30f));
		File.WriteAllText(Path.Combine(Lang, "Princess", "old.unity3d"), "old");
		server.requests.Clear();
		Tap("ParentControlAndroid");
		PassParentalGate();
		Assert.True(RunUntil(delegate { return Shown("AlertOptions"); }, 5f));
		Tap("Alerts/AlertOptions/redownloadbooks");
		Assert.True(RunUntil(delegate { return server.requests.Count == 28 && !Shown("AlertDownloadBook") && Shown("AlertOptions"); }, 30f));
		Assert.Equal(ZipNames(shelf), server.requests);
		Assert.False(File.Exists(Path.Combine(Lang, "Princess", "old.unity3d")));
		foreach (string scene in shelf)
			AssertUnpacked(scene);
	}

	// Taps the digits the gate spells out.
	void PassParentalGate()
	{
		Assert.True(RunUntil(delegate { return Shown("AlertParentControl_main"); }, 5f));
		TapGateDigits(ParentalGate, GateCode(ParentalGate));
	}

	[Fact]
	public void ObbZipIsUnpackedBeforeTheMenuLoads()
	{
		string books = Path.Combine(server.assets, "StreamingAssets", "platfrombooks.xml");
		string xml = File.ReadAllText(books);
		int princess = xml.IndexOf("<isFree>True</isFree>");
		File.WriteAllText(books, xml.Insert(princess, "<isPreOpen>True</isPreOpen>"));
		List<string> names = ZipNames("Princess");
		List<byte[]> data = new List<byte[]>();
		foreach (string part in Parts)
			data.Add(Package("Princess" + part));
		names.Add("banners_android.zip");
		data.Add(Zip(new string[] { "Princess/banner.unity3d" }, new byte[][] { Encoding.UTF8.GetBytes("banner") }));
		Directory.CreateDirectory(Lang);
		File.WriteAllBytes(Path.Combine(Lang, "obb.zip"), Zip(names.ToArray(), data.ToArray()));
		Restart();
		Start();
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 30f));
		AssertUnpacked("Princess");
		Assert.True(File.Exists(Path.Combine(Lang, "banners", "Princess", "banner.unity3d")));
		Run(1f);
		Assert.False(DownloadBadge(1));
		// The first-visit downloads then skip the unpacked book.
		Assert.True(RunUntil(delegate { return server.requests.Count > 0; }, 20f));
		Assert.Equal("Cinderella_android.zip", server.requests[0]);
	}

	// The bundle server: serves the files of a folder on a free loopback port and keeps the names asked
	// for; the copy of Assets it makes points platforms.xml at it.
	sealed class BundleServer
	{
		public readonly string root = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));
		public readonly string assets;
		public readonly List<string> requests = new List<string>();
		public int delay;
		readonly HttpListener listener;

		public BundleServer()
		{
			int port = FreePort();
			listener = LoopbackServer(port, Answer);
			Directory.CreateDirectory(root);
			assets = Path.Combine(root + "-data", "Assets");
			CopyAssets(assets, port);
		}

		byte[] Answer(string name)
		{
			lock (requests)
				requests.Add(name);
			Thread.Sleep(delay);
			string file = Path.Combine(root, name);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		public void Stop()
		{
			listener.Close();
			try
			{
				Directory.Delete(root, true);
				Directory.Delete(root + "-data", true);
			}
			catch (IOException)
			{
			}
		}
	}
}
