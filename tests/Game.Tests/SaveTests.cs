/*
 * Drives a booted game through its own menus and keys to check saving, loading, quicksave and
 * quickload, save locks, version checks, options that outlast a reboot, language switching, the
 * autosave timer and two achievements. Most save tests follow the same path: NewGame, pause with
 * Speed(0), take a text snapshot with World(), change the world, then expect a load to give back
 * the same string. Private UI fields are reached by name through SceneWiring.Get. Time passes only
 * through GameHost.Frame and GameHost.RunUntil, so each click is checked after the frames it
 * needs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneWiring;

public class SaveTests : OwnDocuments
{
	/// <summary>
	/// Save files land here, under the documents folder from the OwnDocuments base; the file-count
	/// checks read this folder directly rather than asking the game.
	/// </summary>
	string SaveFolder => Path.Combine(documents, "Hanse");

	/// <summary>
	/// Boots, waits up to 600 frames for the main menu, starts a game whose founder is named Anna,
	/// then waits out 60 frames: RunUntil with a predicate that never holds runs its whole limit.
	/// </summary>
	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		GameHost.RunUntil(() => false, 60);
	}

	/// <summary>The date, money, ships and towns, then the families with their members and money, the councils with their families' standings, the kontors each town keeps, and the pirates' trader.</summary>
	static string World()
	{
		GameController game = GameController.instance;
		// One entry per council family, as trader ID:member count:money, in the council manager's
		// own order.
		string families = string.Join(" ", CouncilManager.instance.CouncilFamilies.Select(f => f.playerTrader.Data.ID + ":" + f.FamilyMembers.Count + ":" + f.playerTrader.Data.Money));
		// Each faction council is written as key:money: and then its families' standings, read
		// from the private familiesStandings dictionary and sorted as text so the dictionary's
		// order cannot change the string; a null family key prints as an entry starting with '='.
		string councils = string.Join(" ", CouncilManager.instance.FactionCouncils.Select(c => c.Key + ":" + c.Value.GetMoney() + ":"
			+ string.Join(",", Get<System.Collections.Generic.Dictionary<Family, StandingData>>(c.Value.CouncilFactionData.familyDiplomacy, "familiesStandings").Select(s => s.Key?.familyName + "=" + s.Value.Standing).OrderBy(s => s))));
		// Towns, and the families keeping kontors in each, are both sorted by name, since
		// FindObjectsOfType gives no fixed order.
		string kontors = string.Join(" ", UnityEngine.Object.FindObjectsOfType<Town>().Select(t => t.name + ":" + string.Join(",", t.kontorStorages.Keys.Select(f => f?.familyName).OrderBy(f => f))).OrderBy(t => t));
		// StateLine is cut at " towns:"; the date, money and ships before it stay as they are, and
		// the space-separated town entries after it are sorted, so "towns:b a" and "towns:a b"
		// compare equal.
		string[] state = GameHost.StateLine().Split(new[] { " towns:" }, StringSplitOptions.None);
		return state[0] + " towns:" + string.Join(" ", state[1].Split(' ').OrderBy(t => t)) + " player:" + game.playerFamily.paterfamilias.name + ":" + game.playerFamily.FamilyMembers.Count
			+ " families: " + families + " councils: " + councils + " kontors: " + kontors + " pirates: " + game.pirateController.owner?.Data.Faction;
	}

	/// <summary>The status bar's speed button: 0 pauses, so that a save holds the world as World() read it.</summary>
	static void Speed(int button) => GameHost.Click(Get<StyledButtonGroup>(GameController.instance.ui.statusBar, "speedGroup").buttons[button]);

	static EscapeMenuController Escape => Get<EscapeMenuController>(GameHost.PersistentUI, "escapeMenuController");

	/// <summary>Escape, the menu's save button, the new slot, the name, then save.</summary>
	static void Save(string name)
	{
		GameHost.EscapeMenu();
		GameHost.Click(Get<StyledButton>(Escape, "saveButton"));
		// One frame for the opened save window before its slots are read.
		GameHost.Frame();
		SaveController saveWindow = Get<SaveController>(GameHost.PersistentUI, "saveWindowController");
		GameHost.Click(GameHost.SaveSlots(saveWindow)[0].GetComponent<StyledButton>());
		Get<UnityEngine.UI.InputField>(saveWindow, "saveGameNameInput").text = name;
		GameHost.Click(Get<StyledButton>(saveWindow, "saveButton"));
		// The second escape press closes the menu opened above; the five frames then pass before
		// callers look for the file.
		GameHost.EscapeMenu();
		GameHost.RunUntil(() => false, 5);
	}

	/// <summary>
	/// Header names in the window's slot order; a slot without save info gives null.
	/// </summary>
	static string[] Names(WindowController window) => GameHost.SaveSlots(window).Select(s => s.info?.header.name).ToArray();

	[Fact]
	public void TheSaveWindowWritesASaveThatTheLoadWindowSortsDeletesAndBringsBack()
	{
		NewGame();
		Speed(0);
		string saved = World();
		Save("before the month");
		Speed(1);
		// Running until the month counter moves (at most 700 frames) gives a world that must
		// differ from the snapshot, so the later load has something to undo.
		int month = GameController.instance.gameMonths;
		GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700);
		Assert.NotEqual(saved, World());
		Save("later");
		Assert.Equal(2, Directory.GetFiles(SaveFolder, "Hanse_*.sav").Length);

		Speed(0);
		GameHost.EscapeMenu();
		GameHost.Click(GameHost.Button(Escape, "LoadButton"));
		LoadController loadWindow = Get<LoadController>(GameHost.PersistentUI, "loadWindowController");
		// Name order is alphabetical and date order puts the newest first, because "later" was
		// written after "before the month".
		GameHost.Click(GameHost.Button(loadWindow, "SortNameButton"));
		Assert.Equal(new[] { "before the month", "later" }, Names(loadWindow));
		GameHost.Click(GameHost.Button(loadWindow, "SortDateButton"));
		Assert.Equal(new[] { "later", "before the month" }, Names(loadWindow));
		GameHost.Click(Get<StyledButton>(loadWindow, "cancelButton"));
		Assert.False(loadWindow.IsOpen);

		// With the load window cancelled, the escape menu's save button is clicked without another
		// escape press.
		GameHost.Click(Get<StyledButton>(Escape, "saveButton"));
		GameHost.Frame();
		SaveController saveWindow = Get<SaveController>(GameHost.PersistentUI, "saveWindowController");
		// The slot is chosen by header name rather than by index, then deleted through the
		// confirmation popup; one file must be left.
		GameHost.Click(GameHost.SaveSlots(saveWindow).Single(s => s.info?.header.name == "later").GetComponent<StyledButton>());
		GameHost.Click(Get<StyledButton>(saveWindow, "deleteButton"));
		GameHost.ConfirmPopup();
		GameHost.Click(Get<StyledButton>(saveWindow, "cancelButton"));
		Assert.False(saveWindow.IsOpen);
		Assert.Single(Directory.GetFiles(SaveFolder, "Hanse_*.sav"));

		GameHost.Click(GameHost.Button(Escape, "LoadButton"));
		GameHost.Frame();
		SaveGameSlot slot = GameHost.SaveSlots(loadWindow).Single();
		Assert.Equal("before the month", slot.info.header.name);
		GameHost.Click(slot.GetComponent<StyledButton>());
		GameHost.Click(Get<StyledButton>(loadWindow, "loadButton"));
		GameHost.ConfirmPopup();
		Assert.True(GameHost.RunUntil(() => !IOManager.instance.isLoadingGame, 3000));

		// The loaded world must match the snapshot taken before the month ran, not the "later"
		// one.
		Assert.Equal(saved, World());
	}

	[Fact]
	public void SortingTheSaveWindowKeepsTheNameThePlayerTyped()
	{
		NewGame();
		GameHost.EscapeMenu();
		GameHost.Click(Get<StyledButton>(Escape, "saveButton"));
		GameHost.Frame();
		SaveController saveWindow = Get<SaveController>(GameHost.PersistentUI, "saveWindowController");
		GameHost.Click(GameHost.SaveSlots(saveWindow)[0].GetComponent<StyledButton>());
		Get<UnityEngine.UI.InputField>(saveWindow, "saveGameNameInput").text = "typed";
		// Sorting happens after the name is typed; the single save written must still carry
		// "typed".
		GameHost.Click(GameHost.Button(saveWindow, "SortNameButton"));
		GameHost.Click(Get<StyledButton>(saveWindow, "saveButton"));
		GameHost.EscapeMenu();
		GameHost.RunUntil(() => false, 5);
		Assert.Equal("typed", IOManager.instance.GetAllSaveGames().Single().header.name);
	}

	[Fact]
	public void QuicksaveComesBackByContinueInTheMainMenuAndByQuickload()
	{
		NewGame();
		Speed(0);
		string saved = World();
		EngineHost.PressKey(KeyCode.F5);
		GameHost.RunUntil(() => false, 5);
		Assert.True(File.Exists(Path.Combine(SaveFolder, "quicksave.sav")));

		GameHost.EscapeMenu();
		// Leaves for the main menu through the confirmation popup; its load window must then list
		// the quicksave alone, under the header name "quicksave".
		GameHost.Click(GameHost.Button(Escape, "MainMenuButton"));
		GameHost.ConfirmPopup();
		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown, 600));
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		GameHost.Click(Get<StyledButton>(menu, "loadGameButton"));
		LoadController loadWindow = Get<LoadController>(GameHost.PersistentUI, "loadWindowController");
		Assert.Equal("quicksave", GameHost.SaveSlots(loadWindow).Single().info.header.name);
		GameHost.Click(Get<StyledButton>(loadWindow, "cancelButton"));
		// The load logs no family lost as a null key.
		var log = new StringWriter();
		// Console output is captured only around Continue and restored in finally, so a failed
		// wait still hands later tests the real console.
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			GameHost.Click(Get<StyledButton>(menu, "continueButton"));
			Assert.True(GameHost.RunUntil(() => GameController.instance != null && !IOManager.instance.isLoadingGame, 3000));
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.DoesNotContain("Dictionary with invalid key", log.ToString());
		Assert.Equal(saved, World());

		// A month runs after Continue so that the world differs; F9 then quickloads and must
		// restore the snapshot again.
		int month = GameController.instance.gameMonths;
		Speed(1);
		GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700);
		EngineHost.PressKey(KeyCode.F9);
		// The frame lets the quickload begin before RunUntil first reads isLoadingGame.
		GameHost.Frame();
		Assert.True(GameHost.RunUntil(() => !IOManager.instance.isLoadingGame, 3000));
		Assert.Equal(saved, World());
	}

	[Fact]
	public void ALockForbidsSavingAndASaveOfAnotherVersionIsRefused()
	{
		NewGame();
		string quicksave = Path.Combine(SaveFolder, "quicksave.sav");
		// A save lock held under the key "battle" stops F5 from writing and marks the escape
		// menu's save button inactive; AllowSave with the same key lifts it.
		IOManager.instance.ForbidSave("battle");
		EngineHost.PressKey(KeyCode.F5);
		GameHost.RunUntil(() => false, 5);
		Assert.False(File.Exists(quicksave));
		GameHost.EscapeMenu();
		Assert.True(Get<bool>(Get<StyledButton>(Get<EscapeMenuController>(GameHost.PersistentUI, "escapeMenuController"), "saveButton"), "inactive"));
		GameHost.EscapeMenu();

		IOManager.instance.AllowSave("battle");
		// The quicksave is written as version 14, and the static version goes back to 13 in
		// finally, so a failed press does not leave later tests on 14.
		IOManager.currentSaveGameVersion = 14;
		try
		{
			EngineHost.PressKey(KeyCode.F5);
			GameHost.RunUntil(() => false, 5);
		}
		finally
		{
			IOManager.currentSaveGameVersion = 13;
		}
		Assert.True(File.Exists(quicksave));
		// A file of the other version is not listed, and loading it directly opens the info popup
		// with a wrong-version message.
		Assert.Empty(IOManager.instance.GetAllSaveGames());
		IOManager.instance.LoadGame(quicksave);
		GameHost.RunUntil(() => Get<InfoController>(GameHost.PersistentUI, "infoController").IsOpen, 3000);
		Assert.Contains("File has wrong version", Get<UnityEngine.UI.Text>(Get<InfoController>(GameHost.PersistentUI, "infoController"), "popupText").text);
	}

	static OptionsMenuController Options => Get<OptionsMenuController>(GameHost.PersistentUI, "optionsMenuController");

	/// <summary>The options window's tab: 0 graphics, 1 audio, 2 controls.</summary>
	static void Tab(int tab) => GameHost.Click(Get<GameObject[]>(Options.GetComponent<TabController>(), "tabsBackground")[tab].GetComponent<StyledButton>());

	/// <summary>
	/// Builds the button's field name, so Apply("Audio") clicks applyAudioButton.
	/// </summary>
	static void Apply(string tab) => GameHost.Click(Get<StyledButton>(Options, "apply" + tab + "Button"));

	[Fact]
	public void AppliedOptionsAreWrittenAndReadBackAtTheNextStart()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		GameHost.Click(Get<StyledButton>(UnityEngine.Object.FindObjectOfType<MainMenuController>(), "optionsButton"));

		GraphicsListElement hd = Get<Transform>(Options, "screenResolutionItemContainer").GetComponentsInChildren<GraphicsListElement>().First(e => e.res.width == 1280);
		GameHost.Click(hd.GetComponent<StyledButton>());
		Apply("Graphics");

		Tab(1);
		Get<UnityEngine.UI.Slider>(Options, "masterVolumeSlider").value = -20;
		Apply("Audio");
		// These two changes are set without Apply: the mute already drives the mixer's MusicVolume
		// to -80, and Discard puts it back above -80 while the master volume stays at the applied
		// -20.
		Get<UnityEngine.UI.Slider>(Options, "masterVolumeSlider").value = -40;
		Get<UnityEngine.UI.Toggle>(Options, "musicMuteToggle").isOn = true;
		UnityEngine.Audio.AudioMixer mixer = Get<UnityEngine.Audio.AudioMixer>(SoundManager.instance, "audioMixer");
		Assert.True(mixer.GetFloat("MusicVolume", out float music) && music == -80);
		GameHost.Click(Get<StyledButton>(Options, "discardAudioButton"));
		Assert.True(mixer.GetFloat("MusicVolume", out music) && music > -80);
		Assert.Equal(-20f, SoundManager.instance.GetCurrentSettings().masterVolume);

		Tab(2);
		Get<UnityEngine.UI.Slider>(Options, "zoomSensitivity").value = 2.5f;
		Get<UnityEngine.UI.Toggle>(Options, "unpauseWhenShipMovedAlwaysToggle").isOn = false;
		Get<UnityEngine.UI.Toggle>(Options, "unpauseWhenShipMovedNoUserPauseToggle").isOn = true;
		Get<UnityEngine.UI.Toggle>(Options, "languageEnglishToggle").isOn = true;
		Apply("Controls");

		// A second Boot reads the settings back; each value below is the applied one, and language
		// index 2 is the one the English toggle selects.
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.Equal(1280, IOManager.instance.resolutionWidth);
		Assert.Equal(-20f, SoundManager.instance.GetCurrentSettings().masterVolume);
		Assert.Equal(2.5f, CameraManager.instance.zoomSensitivity);
		Assert.Equal(IOManager.UnpauseShipMovement.NotAfterUserPaused, IOManager.instance.unpauseShipMovement);
		Assert.Equal(2, LocalizationManager.instance.CurrentLanguage);
	}

	[Fact]
	public void AnotherLanguageReloadsTheTextsThatAreShown()
	{
		NewGame();
		// The season text is read in the starting language, then again after English is applied
		// from the escape menu's options.
		LocalizedText season = GameController.instance.ui.statusBar.seasonText;
		string german = season.GetComponent<UnityEngine.UI.Text>().text;

		GameHost.EscapeMenu();
		GameHost.Click(GameHost.Button(Escape, "OptionsButton"));
		Tab(2);
		Get<UnityEngine.UI.Toggle>(Options, "languageEnglishToggle").isOn = true;
		Apply("Controls");

		Assert.Equal(2, LocalizationManager.instance.CurrentLanguage);
		Assert.NotEqual(german, season.GetComponent<UnityEngine.UI.Text>().text);
		// Only the localized value's part before the first '[' is compared, as a prefix of the
		// shown text: for a value "Spring [x]", the shown text must begin with "Spring ".
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue(season.key).Split('[')[0], season.GetComponent<UnityEngine.UI.Text>().text.Substring(0, LocalizationManager.instance.GetLocalizedValue(season.key).Split('[')[0].Length));
	}

	[Fact]
	public void TheAutosaveTimerOfTheOptionsWritesTheAutosave()
	{
		NewGame();
		GameHost.EscapeMenu();
		GameHost.Click(GameHost.Button(Escape, "OptionsButton"));
		Tab(2);
		// An interval of 1 is applied first, then the autosave toggle in a second apply.
		Get<UnityEngine.UI.InputField>(Options, "autosaveInput").text = "1";
		Apply("Controls");
		Get<UnityEngine.UI.Toggle>(Options, "uiAutosaveToggle").isOn = true;
		Apply("Controls");
		GameHost.EscapeMenu();
		GameHost.EscapeMenu();
		// The game paused: the timer runs on the real time.
		GameHost.Click(Get<StyledButtonGroup>(GameController.instance.ui.statusBar, "speedGroup").buttons[0]);
		string autosave = Path.Combine(SaveFolder, "autosave.sav");

		// The autosave must not exist after 3000 frames, yet must appear within the next 660,
		// which brackets when the timer fires.
		Assert.False(GameHost.RunUntil(() => File.Exists(autosave), 50 * 60));
		Assert.True(GameHost.RunUntil(() => File.Exists(autosave), 11 * 60));

		Assert.Equal("Autosave", IOManager.instance.GetAllSaveGames().Single().header.name);
	}

	[Fact]
	public void BuyingTheFirstShipAtTheShipyardReachesThePlatformAsAnAchievement()
	{
		NewGame();
		ShipyardMenuPage page = GameHost.OpenShipyard(GameHost.FindTown("id_name_luebeck"));
		page.contentShipyard1.GetComponentsInChildren<TownShipyardBuyItem>().First().ConfirmBuy();
		GameHost.ConfirmPopup();

		Assert.Contains("ACHIEVEMENT_BUY_FIRST_SHIP", Steamworks.SteamUserStats.Achieved);
	}

	[Fact]
	public void TheSilverAchievementReachesThePlatformOnceItHasAnsweredTheStats()
	{
		NewGame();
		// Money is set exactly to the configured minimum; the achievement must be recorded with no
		// frame run after it.
		GameController.instance.ControlledPlayer.Money = GameController.instance.generalConfig.minMoneyForSmallMoneyAchievement;

		Assert.Contains("ACHIEVEMENT_OWN_MORE_THAN_X_SILVER", Steamworks.SteamUserStats.Achieved);
	}
}
