// The foundation through the app's own classes: the engine (prefs, Invoke), GameKit (the logo chain,
// touches), NGUI/EasyTouch/iTween, billing and zip, and the app's cipher, BinMsg and notifications.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

public class FoundationTests : AppTest
{
	// Runs frames until the simulated clock reaches t seconds.
	static void At(float t)
	{
		while (Time.time < t - 0.001f)
			Player.Step();
	}

	static float Opacity(string name)
	{
		return Find(name).GetComponent<GKObject>().opacity;
	}

	// ---- engine (issue 3) ----

	[Fact]
	public void PrefsSavedThroughBookStorePrefsAreThereAfterARestart()
	{
		BookStorePrefs prefs = Singleton<BookStorePrefs>.instance;
		prefs.SetInt("userCoins", 42);
		prefs.SetFloat("MusicVolume", 0.25f);
		prefs.SetString("SceneToLoad", "MainMenu");
		prefs.SetString("useremail", "reader@example.com");
		prefs.DeleteKey("useremail");
		prefs.Save();
		Restart();
		prefs = Singleton<BookStorePrefs>.instance;
		Assert.Equal(42, prefs.GetInt("userCoins"));
		Assert.Equal(0.25f, prefs.GetFloat("MusicVolume"));
		Assert.Equal("MainMenu", prefs.GetString("SceneToLoad"));
		Assert.False(prefs.HasKey("useremail"));
	}

	[Fact]
	public void MainMenusInvokeOfCheckAlertsOrderFiresAfterItsDelayAndNotBefore()
	{
		List<float> times = new List<float>();
		System.Action<string> inner = Player.onLog;
		Player.onLog = delegate(string line) { inner(line); times.Add(Time.time); };
		Start();
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder"); }, 30f));
		float invoked = times[log.FindIndex(l => l.Contains("CheckOrder 2.7"))];
		float fired = times[log.FindIndex(l => l.Contains("CheckAlertsOrder"))];
		Assert.InRange(fired - invoked, 2.7f - 0.001f, 2.7f + Player.FrameTime);
	}

	// ---- GameKit, iTween (issues 4, 5) ----

	[Fact]
	public void LogoChainReachesEachStepOnTimeThenTheCameraFadeLoadsSceneLoader()
	{
		Start("Book-Loader");
		Camera cam = Find("Main Camera").GetComponent<Camera>();
		Color sky = cam.backgroundColor;
		At(0.55f);
		Assert.InRange(Opacity("StudioLogo"), 0.3f, 0.7f);
		Assert.Equal(0f, Opacity("TaleTitleEng"));
		At(2.9f);
		Assert.Equal(1f, Opacity("StudioLogo"));
		Assert.Equal(1f, Opacity("StudioTitle"));
		Assert.False(Player.Find("TaleBackground").activeSelf);
		At(3.55f);
		Assert.InRange(Opacity("StudioLogo"), 0.3f, 0.7f);
		At(4.55f);
		Assert.True(Find("TaleBackground").activeInHierarchy);
		Assert.Equal(0f, Opacity("StudioTitle"));
		Assert.InRange(Opacity("TaleTitleEng"), 0.3f, 0.7f);
		At(5.55f);
		Assert.False(Player.Find("StudioLogo").activeSelf);
		Assert.Equal(1f, Opacity("TaleBackground"));
		Assert.Equal(1f, Opacity("TaleTitleEng"));
		At(6.55f);
		Assert.InRange(Opacity("TaleTitleEng"), 0.3f, 0.7f);
		Assert.False(Logged("Loading scene SceneLoader"));
		// OnMovieFinish at 7 s: iTween fades the camera to black over 1 s, then LoadMainMenu.
		At(7.55f);
		Assert.False(Player.Find("TaleBackground").activeSelf);
		Assert.InRange(cam.backgroundColor.b, 0.05f, sky.b - 0.05f);
		Assert.False(Logged("Loading scene SceneLoader"));
		Assert.True(RunUntil(delegate { return Logged("Loading scene SceneLoader"); }, 0.6f));
		Assert.Equal("MainMenu", Singleton<BookStorePrefs>.instance.GetString("SceneToLoad"));
	}

	[Fact]
	public void ATouchReachesOnTapWhileTouchesAreEnabledAndNotAfterDisableAllTouches()
	{
		StartToMainMenu();
		Run(3f);
		Tap("RightArrow");
		Assert.Equal(1, Singleton<BookStorePrefs>.instance.GetInt("mainMenuArrowPressed"));
		Run(3f);
		Singleton<BookStorePrefs>.instance.DeleteKey("mainMenuArrowPressed");
		Singleton<iOSBinding>.instance.disableAllTouches();
		Tap("RightArrow");
		Tap("LeftArrow");
		Run(1f);
		Assert.False(Singleton<BookStorePrefs>.instance.HasKey("mainMenuArrowPressed"));
		Singleton<iOSBinding>.instance.enableAllTouches();
		Tap("LeftArrow");
		Assert.Equal(1, Singleton<BookStorePrefs>.instance.GetInt("mainMenuArrowPressed"));
	}

	// ---- zip (issue 6) ----

	[Fact]
	public void APasswordZipIsExtractedThroughZipArchive()
	{
		string password = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
		string zip = Path.Combine(caches, "Princess_android.zip");
		using (ZipOutputStream z = new ZipOutputStream(File.Create(zip)))
		{
			z.Password = password;
			foreach (string name in new string[] { "page1.xml", "bundles/page1.unity3d" })
			{
				z.PutNextEntry(new ZipEntry(name));
				byte[] data = System.Text.Encoding.UTF8.GetBytes("<page>" + name + "</page>");
				z.Write(data, 0, data.Length);
			}
		}
		string folder = Path.Combine(caches, "en", "Princess");
		List<int> progress = new List<int>();
		DownloadBinding binding = Singleton<DownloadBinding>.instance;
		binding.StartCoroutine(binding.unzip_File(zip, folder, password, delegate(int p) { progress.Add(p); }));
		Run(0.2f);
		Assert.Equal("<page>page1.xml</page>", File.ReadAllText(Path.Combine(folder, "page1.xml")));
		Assert.True(File.Exists(Path.Combine(folder, "bundles", "page1.unity3d")));
		Assert.Equal(100, progress[progress.Count - 1]);
	}

	// ---- the app's own classes (issue 7) ----

	[Fact]
	public void ConstantsAreReadFromThePlainFileThatTheCipherRefuses()
	{
		Singleton<iOSBinding>.instance.enableLogging = true;
		Assert.Equal("storybooks", Singleton<ConstantsManager>.instance.GetConstant("zippassword"));
		Assert.True(Logged("constants.xml is not ecrypted"));
	}

	[Fact]
	public void AnAppListStoredThroughBinMsgIsThereAfterARestart()
	{
		string file = Path.Combine(caches, "installs.storage");
		ArrayList apps = new ArrayList();
		for (int i = 0; i < 2; i++)
		{
			AppDescr app = new AppDescr();
			app.objectId = "app" + i;
			app.app_index = i;
			app.app_name = "Game " + i;
			app.package_name = "com.example.game" + i;
			app.install_bonus = 10 * i;
			app.isInstalled = i == 1;
			apps.Add(app);
		}
		Singleton<AppsInstallsStorage>.instance.SerializeApplist(file, apps);
		Assert.Equal((byte)'B', File.ReadAllBytes(file)[0]);
		Restart();
		ArrayList read = Singleton<AppsInstallsStorage>.instance.DeSerializeAppList(file);
		Assert.Equal(2, read.Count);
		AppDescr second = (AppDescr)read[1];
		Assert.Equal("com.example.game1", second.package_name);
		Assert.Equal("Game 1", second.app_name);
		Assert.Equal(10, second.install_bonus);
		Assert.True(second.isInstalled);
		Assert.False(((AppDescr)read[0]).isInstalled);
	}

	[Fact]
	public void OnBillingInitedReachesBooksManagerByNameAndNotAfterRemoveObserver()
	{
		StartToMainMenu();
		BooksManager books = Singleton<BooksManager>.instance;
		books.inAppList = new List<PurchasableItem>();
		Unibiller.Initialise();
		Assert.Equal(4, books.inAppList.Count);
		Singleton<NotificationCenter>.instance.RemoveObserver(books, "OnBillingInited");
		books.inAppList = new List<PurchasableItem>();
		Unibiller.Initialise();
		Assert.Empty(books.inAppList);
	}
}
