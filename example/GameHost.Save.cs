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

		EscapeMenuController escape = Get<EscapeMenuController>(controller, "escapeMenuController");
		Listen(Get<StyledButton>(escape, "saveButton"), escape, "OnSaveClick");
		SaveController save = Get<SaveController>(controller, "saveWindowController");
		Set(save, "saveGamePrefab", slot);
		Listen(Get<StyledButton>(save, "saveButton"), save, "OnSaveClick");
		LoadController load = Get<LoadController>(controller, "loadWindowController");
		Set(load, "saveGamePrefab", slot);
		Listen(Get<StyledButton>(load, "loadButton"), load, "OnLoadClick");
		OptionsMenuController options = Get<OptionsMenuController>(controller, "optionsMenuController");
		Set(options, "screenResolutionItemPrefab", Prefab("Host/ResolutionItem", typeof(GraphicsListElement), typeof(StyledButton)));
		Wire(options.GetComponent<TabController>());
		// The volume sliders give the mixer's decibels.
		foreach (string slider in new[] { "masterVolumeSlider", "uiVolumeSlider", "ambientVolumeSlider", "musicVolumeSlider" })
		{
			Get<Slider>(options, slider).minValue = -80;
			Get<Slider>(options, slider).maxValue = 0;
		}
	}

	/// <summary>
	/// The prefabs a save names for its objects, which loading recreates from Resources/Loadable
	/// (the convoy and the carrot scenario are registered there with the world's objects).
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
	}

	static void Listen(StyledButton button, Component target, string method)
	{
		EngineHost.AddPersistentListener(button.leftClick, target, method);
	}

	public static UIPersistentSceneController PersistentUI => Controller<UIPersistentSceneController>(Scenes.UIPersistent);

	/// <summary>The Escape key, which toggles the escape menu in the game.</summary>
	public static void EscapeMenu()
	{
		EngineHost.PressKey(KeyCode.Escape);
		Frame();
	}

	/// <summary>The rows of the save or load window's list, in their order.</summary>
	public static SaveGameSlot[] SaveSlots(WindowController window)
	{
		return Get<Transform>(window, "saveGameContainer").GetComponentsInChildren<SaveGameSlot>();
	}
}
