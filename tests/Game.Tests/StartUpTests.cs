// Start-up: the first scene, Book-Loader with its logo chain (GameKit's pictures and tweens, iTween's
// camera fade), SceneLoader and the main menu with its shelf.
using UnityEngine;
using Xunit;

public class StartUpTests : AppTest
{
	[Fact]
	public void StartReachesMainMenuWithTheFirstFourBooks()
	{
		StartToMainMenu();
		// FindIndex returns -1 for a missing line, so the check below requires that all four scene
		// loads were logged and that they happened in this order.
		int start = log.FindIndex(l => l.Contains("Loading scene Start"));
		int loader = log.FindIndex(l => l.Contains("Loading scene Book-Loader"));
		int sceneLoader = log.FindIndex(l => l.Contains("Loading scene SceneLoader"));
		int menu = log.FindIndex(l => l.Contains("Loading scene MainMenu"));
		Assert.True(0 <= start && start < loader && loader < sceneLoader && sceneLoader < menu);
		Assert.Equal(new string[] { "princess", "cinderella", "meadow", "kettle" }, ShelfPage());
		Assert.NotNull(Find("BuyCoinsAndroid"));
	}

	// Runs frames until the simulated clock reaches t seconds.
	static void At(float t)
	{
		// Stopping within 1 ms of t keeps float error in Time.time from costing an extra frame;
		// for example, At(0.55f) stops once the clock reaches 0.549.
		while (Time.time < t - 0.001f)
			Player.Step();
	}

	static float Opacity(string name)
	{
		return Find(name).GetComponent<GKObject>().opacity;
	}

	[Fact]
	public void LogoChainReachesEachStepOnTimeThenTheCameraFadeLoadsSceneLoader()
	{
		Start("Book-Loader");
		Camera cam = Find("Main Camera").GetComponent<Camera>();
		Color sky = cam.backgroundColor;
		At(0.55f);
		// A value between 0.3 and 0.7 means the fade is partway through rather than at either end.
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
		Assert.Equal(0f, Opacity("TaleTitleRus"));
		At(6.55f);
		Assert.InRange(Opacity("TaleTitleEng"), 0.3f, 0.7f);
		// At 6.55 s the title is still fading out, so the next scene must not have loaded yet.
		Assert.False(Logged("Loading scene SceneLoader"));
		// OnMovieFinish at 7 s: iTween fades the camera to black over 1 s, then LoadMainMenu.
		At(7.55f);
		Assert.False(Player.Find("TaleBackground").activeSelf);
		// The blue channel must be at least 0.05 below the starting sky colour but not yet near
		// zero, meaning the camera fade is still running.
		Assert.InRange(cam.backgroundColor.b, 0.05f, sky.b - 0.05f);
		Assert.False(Logged("Loading scene SceneLoader"));
		// The load must be logged within 0.6 s more, which is about when the 1 s fade that began
		// at 7 s ends.
		Assert.True(RunUntil(delegate { return Logged("Loading scene SceneLoader"); }, 0.6f));
		Assert.Equal("MainMenu", Singleton<BookStorePrefs>.instance.GetString("SceneToLoad"));
	}
}
