using Xunit;

// The engine stand-in holds one world at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	[Fact]
	public void BootShowsTheMainMenu()
	{
		GameHost.Boot();

		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown, 600));
		Assert.NotNull(IOManager.instance);
		Assert.True(LocalizationManager.instance.IsReady());
		GameHost.Frame();
		Assert.False(ApplicationManager.instance.GetSceneInfo(Scenes.SplashScreen).isLoaded);
	}
}
