// Start-up: the first scene, Book-Loader, SceneLoader and the main menu with its shelf.
using Xunit;

public class StartUpTests : AppTest
{
	[Fact]
	public void StartReachesMainMenuWithTheFirstFourBooks()
	{
		StartToMainMenu();
		int start = log.FindIndex(l => l.Contains("Loading scene Start"));
		int loader = log.FindIndex(l => l.Contains("Loading scene Book-Loader"));
		int sceneLoader = log.FindIndex(l => l.Contains("Loading scene SceneLoader"));
		int menu = log.FindIndex(l => l.Contains("Loading scene MainMenu"));
		Assert.True(0 <= start && start < loader && loader < sceneLoader && sceneLoader < menu);
		Assert.Equal(new string[] { "princess", "cinderella", "meadow", "kettle" }, ShelfPage());
		Assert.NotNull(Find("BuyCoinsAndroid"));
	}

}
