using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>The folder that stands for the user's documents: the game keeps its settings and saves in its "Hanse" folder.</summary>
	public static void UseDocumentsFolder(string folder)
	{
		IOManager.documentsFolder = folder;
	}

	/// <summary>
	/// The persistent UI's windows as their scene file holds them: the buttons call their window's
	/// handlers, and the save and load lists make their rows from a slot prefab whose click reaches the slot.
	/// </summary>
	static void BuildSaveWindows(UIPersistentSceneController controller)
	{
		GameObject slot = Prefab("Host/SaveGameSlot", typeof(SaveGameSlot), typeof(StyledButton));
		Listen(slot.GetComponent<StyledButton>(), slot.GetComponent<SaveGameSlot>(), "OnClicked");

		// The windows Escape closes are modal, each under its own id.
		foreach (string window in new[] { "escapeMenuController", "loadWindowController", "saveWindowController", "optionsMenuController", "creditsWindowController", "popupController", "infoController" })
		{
			Set(Get<WindowController>(controller, window), "isModal", true);
			Set(Get<WindowController>(controller, window), "windowID", window);
		}
		EscapeMenuController escape = Get<EscapeMenuController>(controller, "escapeMenuController");
		Listen(Get<StyledButton>(escape, "saveButton"), escape, "OnSaveClick");
		foreach (string button in new[] { "NewGame", "Load", "Options", "MainMenu", "Quit" })
		{
			Listen(Create<StyledButton>(button + "Button", escape.transform), escape, "On" + button + "Click");
		}
		PopupController popup = Get<PopupController>(controller, "popupController");
		Listen(Create<StyledButton>("ConfirmButton", popup.transform), popup, "OnConfirmClick");
		Listen(Create<StyledButton>("CancelButton", popup.transform), popup, "OnCancelClick");
		SaveController save = Get<SaveController>(controller, "saveWindowController");
		Set(save, "saveGamePrefab", slot);
		Listen(Get<StyledButton>(save, "saveButton"), save, "OnSaveClick");
		LoadController load = Get<LoadController>(controller, "loadWindowController");
		Set(load, "saveGamePrefab", slot);
		Listen(Get<StyledButton>(load, "loadButton"), load, "OnLoadClick");
		foreach (WindowController window in new WindowController[] { save, load })
		{
			Listen(Get<StyledButton>(window, "deleteButton"), window, "OnDeleteClick");
			Listen(Get<StyledButton>(window, "cancelButton"), window, "OnCancelClick");
			Listen(Create<StyledButton>("SortNameButton", window.transform), window, "OnSortNameClick");
			Listen(Create<StyledButton>("SortDateButton", window.transform), window, "OnSortDateClick");
		}
		OptionsMenuController options = Get<OptionsMenuController>(controller, "optionsMenuController");
		GameObject resolution = Prefab("Host/ResolutionItem", typeof(GraphicsListElement), typeof(StyledButton));
		Listen(resolution.GetComponent<StyledButton>(), resolution.GetComponent<GraphicsListElement>(), "OnClick");
		Set(options, "screenResolutionItemPrefab", resolution);
		TabController tabs = options.GetComponent<TabController>();
		Wire(tabs);
		// The three tabs (graphics, audio, controls) and each tab's apply and discard buttons.
		for (int i = 0; i < 3; i++)
		{
			EngineHost.AddPersistentListener(Get<GameObject[]>(tabs, "tabsBackground")[i].AddComponent<StyledButton>().leftClick, tabs, "ShowTab", i);
		}
		foreach (string tab in new[] { "Graphics", "Audio", "Controls" })
		{
			Listen(Get<StyledButton>(options, "apply" + tab + "Button"), options, "OnApplyButtonClick");
			Listen(Get<StyledButton>(options, "discard" + tab + "Button"), options, "OnDiscardButtonClick");
		}
		// A toggle tells which tab it changed (1 audio, 2 graphics, 3 controls); the sliders and the autosave minutes call their tab's handler.
		foreach (string toggle in new[] { "masterMuteToggle", "uiMuteToggle", "ambientMuteToggle", "musicMuteToggle" })
		{
			EngineHost.AddPersistentListener(Get<Toggle>(options, toggle).onValueChanged, options, "OnToggleChange", 1);
		}
		foreach (string toggle in new[] { "fullscreenToggle", "runInBackgroundToggle", "vsyncToggle" })
		{
			EngineHost.AddPersistentListener(Get<Toggle>(options, toggle).onValueChanged, options, "OnToggleChange", 2);
		}
		foreach (string toggle in new[] { "uiAutosaveToggle", "uiAutosaveBattleToggle", "uiAutosaveMayorGameToggle", "openHintWindow" })
		{
			EngineHost.AddPersistentListener(Get<Toggle>(options, toggle).onValueChanged, options, "OnToggleChange", 3);
		}
		foreach (string slider in new[] { "zoomSensitivity", "horizontalSensitivity", "verticalSensitivity" })
		{
			EngineHost.AddPersistentListener(Get<Slider>(options, slider).onValueChanged, options, "OnControlSettingsValueChanged");
		}
		EngineHost.AddPersistentListener(Get<InputField>(options, "autosaveInput").onValueChanged, options, "OnControlSettingsValueChanged");
		EngineHost.AddPersistentListener(Get<Toggle>(options, "languageGermanToggle").onValueChanged, options, "OnLanguageSelected", 1);
		EngineHost.AddPersistentListener(Get<Toggle>(options, "languageEnglishToggle").onValueChanged, options, "OnLanguageSelected", 2);
		foreach (string toggle in new[] { "pauseWhenTownMenuOpenedToggle", "pauseWhenShipDockedToggle", "unpauseWhenShipMovedAlwaysToggle", "unpauseWhenShipMovedNoUserPauseToggle",
			"unpauseWhenTownMenuClosedAlwaysToggle", "unpauseWhenTownMenuClosedNoPauseToggle", "unpauseWhenTownMenuClosedNoUserPauseToggle" })
		{
			EngineHost.AddPersistentListener(Get<Toggle>(options, toggle).onValueChanged, options, "OnPauseToggleChange");
		}
		// The volume sliders give the mixer's decibels.
		foreach (string slider in new[] { "masterVolumeSlider", "uiVolumeSlider", "ambientVolumeSlider", "musicVolumeSlider" })
		{
			Get<Slider>(options, slider).minValue = -80;
			Get<Slider>(options, slider).maxValue = 0;
			EngineHost.AddPersistentListener(Get<Slider>(options, slider).onValueChanged, options, "OnAudioSettingsValueChanged");
		}
	}

	/// <summary>
	/// The prefabs a save names for its objects, which loading recreates from Resources/Loadable
	/// (the convoy and the carrot scenario are registered there with the world's objects). An object
	/// without one is rebuilt a component at a time, each read before the next exists, so that a
	/// reference to a later component of the same object (an AI family's, the pirates' trader) is lost.
	/// </summary>
	static void LoadablePrefabs()
	{
		ShipPrefab("Loadable/Ship");
		ShipPrefab("Loadable/Cog");
		ShipPrefab("Loadable/Carrack");
		Prefab("Loadable/Townsperson", typeof(Townsperson), typeof(UnityEngine.AI.NavMeshAgent));
		EngineHost.RegisterPrefab("Loadable/PlayerConvoy", () => ConvoyObject("PlayerConvoy", null));
		// A town as the world holds it once its council is set up.
		EngineHost.RegisterPrefab("Loadable/EmptyScenario", () => ScenarioObject("EmptyScenario", null).gameObject);
		EngineHost.RegisterPrefab("Loadable/Town", () => TownObject(typeof(TownCouncil), typeof(StrategyTrading)));
		// An AI family as CouncilManager makes it: its trader, the family and its trading strategy.
		Prefab("Loadable/FamilyAI", typeof(PlayerTrader), typeof(FamilyAI), typeof(StrategyTradingFamilyAI));
		EngineHost.RegisterPrefab("Loadable/PirateManager", () => PirateObject(null).gameObject);
	}

	static void Listen(StyledButton button, Component target, string method)
	{
		EngineHost.AddPersistentListener(button.leftClick, target, method);
	}

	/// <summary>A click on an object of the world, which its event trigger hands to the method (with the file's constant argument, if given).</summary>
	static void ListenClick(UnityEngine.EventSystems.EventTrigger trigger, Component target, string method, int? argument = null)
	{
		var click = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.PointerClick };
		if (argument.HasValue)
		{
			EngineHost.AddPersistentListener(click.callback, target, method, argument.Value);
		}
		else
		{
			EngineHost.AddPersistentListener(click.callback, target, method);
		}
		trigger.triggers.Add(click);
	}

	public static UIPersistentSceneController PersistentUI => Controller<UIPersistentSceneController>(Scenes.UIPersistent);

	/// <summary>The Escape key, which toggles the escape menu in the game.</summary>
	public static void EscapeMenu()
	{
		EngineHost.PressKey(KeyCode.Escape);
		Frame();
	}

	/// <summary>A button the host gives a window (or a window's field), by its object's name.</summary>
	public static StyledButton Button(Component window, string name)
	{
		return System.Linq.Enumerable.First(window.GetComponentsInChildren<StyledButton>(true), button => button.name == name);
	}

	/// <summary>The rows of the save or load window's list, in their order.</summary>
	public static SaveGameSlot[] SaveSlots(WindowController window)
	{
		return Get<Transform>(window, "saveGameContainer").GetComponentsInChildren<SaveGameSlot>();
	}
}
