using UnityEngine;
using Xunit;

public class MenuTests
{
	static UIPersistentSceneController Persistent()
	{
		return GameHost.Controller<UIPersistentSceneController>(Scenes.UIPersistent);
	}

	[Fact]
	public void EscapeOpensTheMenuWhoseMainMenuButtonLeavesTheWorld()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));

		EngineHost.PressKey(KeyCode.Escape);
		GameHost.Frame();
		EscapeMenuController menu = SceneWiring.Get<EscapeMenuController>(Persistent(), "escapeMenuController");
		Assert.True(menu.IsOpen);

		menu.OnMainMenuClick();
		SceneWiring.Get<PopupController>(Persistent(), "popupController").OnConfirmClick();

		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown, 1200));
		Assert.False(ApplicationManager.instance.IsSceneLoaded(Scenes.WorldmapLoader));
		Assert.True(GameController.instance == null);
	}

	[Fact]
	public void APlayerWithoutShipsOrMoneyIsAskedToEndTheGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		foreach (Convoy convoy in GameController.instance.playerFleet.ToArray())
		{
			Object.Destroy(convoy.gameObject);
		}
		GameController.instance.ControlledPlayer.Data.Money = 0;

		int nextMonth = GameController.instance.gameMonths + 1;
		GameHost.RunUntil(() => GameController.instance.gameMonths >= nextMonth, 700);
		PopupController popup = SceneWiring.Get<PopupController>(Persistent(), "popupController");
		Assert.True(popup.IsOpen);
		popup.OnConfirmClick();

		Assert.True(GameController.instance.ui.gameOverScreen.IsOpen);
		Assert.Contains(GameController.instance.playerFamily.familyName, GameController.instance.ui.gameOverScreen.gameOverText.text);
	}

	[Fact]
	public void TheMusicFollowsTheScreen()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		AudioSource music = BackgroundMusic.instance.sources[0];
		Assert.Equal("MainMenu0", music.clip.name);
		Assert.True(music.isPlaying);

		Assert.True(GameHost.StartNewGame("Anna"));
		string opened = music.clip.name;
		GameController.instance.ui.ToggleFamilyTree();

		Assert.Equal("Worldmap0", opened);
		Assert.Equal("FamilyTree0", music.clip.name);
	}
}
