using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneWiring;

public class SaveTests : IDisposable
{
	readonly string documents = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));

	public SaveTests()
	{
		Directory.CreateDirectory(documents);
		GameHost.UseDocumentsFolder(documents);
	}

	public void Dispose()
	{
		Directory.Delete(documents, true);
	}

	string SaveFolder => Path.Combine(documents, "Hanse");

	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		GameHost.RunUntil(() => false, 60);
	}

	/// <summary>The date, money, ships and towns, then the families with their members and money, and the councils.</summary>
	static string World()
	{
		GameController game = GameController.instance;
		string families = string.Join(" ", CouncilManager.instance.CouncilFamilies.Select(f => f.playerTrader.Data.ID + ":" + f.FamilyMembers.Count + ":" + f.playerTrader.Data.Money));
		string councils = string.Join(" ", CouncilManager.instance.FactionCouncils.Select(c => c.Key + ":" + c.Value.GetMoney()));
		string[] state = GameHost.StateLine().Split(new[] { " towns:" }, StringSplitOptions.None);
		return state[0] + " towns:" + string.Join(" ", state[1].Split(' ').OrderBy(t => t)) + " player:" + game.playerFamily.paterfamilias.name + ":" + game.playerFamily.FamilyMembers.Count
			+ " families: " + families + " councils: " + councils;
	}

	[Fact]
	public void TheSaveWindowWritesASaveThatTheLoadWindowBringsBack()
	{
		NewGame();
		string saved = World();

		GameHost.EscapeMenu();
		GameHost.Click(Get<StyledButton>(Get<EscapeMenuController>(GameHost.PersistentUI, "escapeMenuController"), "saveButton"));
		SaveController saveWindow = Get<SaveController>(GameHost.PersistentUI, "saveWindowController");
		GameHost.Click(GameHost.SaveSlots(saveWindow)[0].GetComponent<StyledButton>());
		Get<UnityEngine.UI.InputField>(saveWindow, "saveGameNameInput").text = "before the month";
		GameHost.Click(Get<StyledButton>(saveWindow, "saveButton"));
		GameHost.RunUntil(() => false, 5);
		Assert.Single(Directory.GetFiles(SaveFolder, "Hanse_*.sav"));

		int month = GameController.instance.gameMonths;
		GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700);
		Assert.NotEqual(saved, World());

		GameHost.EscapeMenu();
		GameHost.PersistentUI.ShowLoadWindow();
		LoadController loadWindow = Get<LoadController>(GameHost.PersistentUI, "loadWindowController");
		SaveGameSlot slot = GameHost.SaveSlots(loadWindow).Single();
		Assert.Equal("before the month", slot.info.header.name);
		GameHost.Click(slot.GetComponent<StyledButton>());
		GameHost.Click(Get<StyledButton>(loadWindow, "loadButton"));
		Get<PopupController>(GameHost.PersistentUI, "popupController").OnConfirmClick();
		Assert.True(GameHost.RunUntil(() => !IOManager.instance.isLoadingGame, 3000));

		Assert.Equal(saved, World());
	}
}
