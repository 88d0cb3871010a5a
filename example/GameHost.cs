using System;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

/// <summary>
/// The engine's part of the game: the scenes the game loads, built as their scene files would
/// hold them, the persistent scene it starts from, and the frame loop.
/// </summary>
public static partial class GameHost
{
	public const float FrameTime = 1f / 60f;

	/// <summary>Starts the engine on the persistent scene, which loads the splash screen and the menu.</summary>
	public static void Boot()
	{
		EngineHost.Reset();
		SceneWiring.Reset();
		EngineHost.RegisterScene(Scenes.SplashScreen.ToString(), BuildSplashScreen);
		EngineHost.RegisterScene(Scenes.UIPersistent.ToString(), BuildUIPersistent);
		EngineHost.RegisterScene(Scenes.MainMenu.ToString(), BuildMainMenu);
		EngineHost.RegisterScene(Scenes.LoadingScreen.ToString(), BuildLoadingScreen);
		EngineHost.RegisterScene(Scenes.WorldmapLoader.ToString(), BuildWorldmap);
		EngineHost.RegisterScene(Scenes.UI.ToString(), BuildUI);
		EngineHost.RegisterScene(Scenes.FamilyTree.ToString(), BuildFamilyTree);
		EngineHost.RegisterScene(Scenes.BattleScene.ToString(), BuildBattleScene);
		EngineHost.RegisterScene(Scenes.CouncilScene.ToString(), BuildCouncilScene);
		BuildPrefabs();
		EngineHost.CreateScene("Persistent 2", BuildPersistent);
	}

	public static void Frame()
	{
		EngineHost.Frame(FrameTime);
	}

	/// <summary>Runs frames until the condition holds; false if it didn't within maxFrames.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition())
			{
				return true;
			}
			Frame();
		}
		return condition();
	}

	public static T Controller<T>(Scenes scene) where T : SceneController
	{
		if (ApplicationManager.instance == null || !Get<System.Collections.IDictionary>(ApplicationManager.instance, "allScenes").Contains(scene))
		{
			return null;
		}
		return ApplicationManager.instance.GetSceneInfo(scene).controller as T;
	}

	/// <summary>A left click on a button, delivered as the engine's event system does.</summary>
	public static void Click(StyledButton button)
	{
		// As the engine's event system does, a handler's exception is logged and the frame goes on.
		try
		{
			button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>The mouse dragged with a button held (0 left, 1 right), moved this much each frame for these frames, then released.</summary>
	public static void DragMouse(int button, Vector3 perFrame, int frames)
	{
		EngineHost.HoldMouseButton(button, true);
		for (int i = 0; i < frames; i++)
		{
			Input.mousePosition += perFrame;
			Frame();
		}
		EngineHost.HoldMouseButton(button, false);
	}

	/// <summary>Text typed into a field as the engine delivers it: the text, then the end of the edit.</summary>
	public static void TypeText(InputField field, string text)
	{
		field.text = text;
		field.onEndEdit.Invoke(field.text);
	}

	/// <summary>
	/// New Game in the main menu, then the character creation with this name, the first pair of
	/// traits and the other choices as the window offers them (or as choices sets them), then normal speed.
	/// </summary>
	public static bool StartNewGame(string firstName, Action<CharacterCreationMenu> choices = null)
	{
		Click(Get<StyledButton>(Controller<MainMenuSceneController>(Scenes.MainMenu).Content.GetComponentInChildren<MainMenuController>(), "newGameButton"));
		if (!RunUntil(() => GameController.instance != null && Get<bool>(GameController.instance, "gameIsReady") && GameController.instance.ui.characterCreationMenu.gameObject.activeInHierarchy, 3000))
		{
			return false;
		}
		CharacterCreationMenu creation = GameController.instance.ui.characterCreationMenu;
		TypeText(Get<InputField>(creation, "firstName"), firstName);
		creation.SelectTrait(Trait.Inventive);
		creation.SelectTrait(Trait.Sluggish);
		choices?.Invoke(creation);
		Click(creation.startGameButton);
		Click(Get<StyledButtonGroup>(GameController.instance.ui.statusBar, "speedGroup").buttons[1]);
		return Time.timeScale > 0;
	}

	/// <summary>The date, the player's money and ships, the towns with their populations and the goods in their markets.</summary>
	public static string StateLine()
	{
		GameController game = GameController.instance;
		int ships = 0;
		foreach (Convoy convoy in UnityEngine.Object.FindObjectsOfType<Convoy>())
		{
			if (convoy.owner == game.ControlledPlayer)
			{
				ships += convoy.shipList.Count;
			}
		}
		var towns = new System.Text.StringBuilder();
		foreach (Town town in UnityEngine.Object.FindObjectsOfType<Town>())
		{
			int stock = 0;
			foreach (MarketGood good in town.market.stocklist.Values)
			{
				stock += good.count;
			}
			towns.Append(" " + town.name + "=" + town.market.population + "/" + stock);
		}
		return game.GetRealIngameDate().ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
			+ " money=" + game.ControlledPlayer.Data.Money + " ships=" + ships + " towns:" + towns;
	}

	public static bool MainMenuShown
	{
		get
		{
			MainMenuSceneController menu = Controller<MainMenuSceneController>(Scenes.MainMenu);
			return menu != null && menu.Content.activeSelf && Get<bool>(menu, "contentVisible");
		}
	}

	static T SceneRoot<T>(Scenes scene) where T : SceneController
	{
		T controller = Create<T>(scene + "Controller", null, false);
		Set(controller, "scene", scene);
		Set(controller, "sceneContent", NewObject("Content", controller.transform));
		return controller;
	}

	static void BuildPersistent()
	{
		Create<ApplicationManager>("ApplicationManager");
		Create<SoundManager>("SoundManager");
		Create<IOManager>("IOManager");
		// Its main camera is the world's, which the world scene sets.
		Create<CameraManager>("CameraManager", null, false);
		// Each location's music in two layers that play in sync, the second for the tense moments.
		BackgroundMusic backgroundMusic = Create<BackgroundMusic>("BackgroundMusic");
		foreach (AudioSource source in backgroundMusic.sources)
		{
			source.loop = true;
		}
		backgroundMusic.music = Array.ConvertAll((GameLocation[])Enum.GetValues(typeof(GameLocation)), location => new MusicData
		{
			location = location,
			clips = new[] { new ParallelClip { randomClips = new[] { new AudioClip { name = location + "0" } } }, new ParallelClip { randomClips = new[] { new AudioClip { name = location + "1" } } } }
		});
		// One colour for each faction, in the factions enum's order.
		Create<UIStyleConfig>("UIStyleConfig").factionColors = new[] { Color.red, Color.white, Color.white, Color.yellow, Color.red, Color.yellow, Color.white, Color.black, Color.white, Color.white, Color.white, Color.white };
		Create<ScreenShotHelper>("ScreenShotHelper");
	}

	static void BuildSplashScreen()
	{
		Wire(SceneRoot<SplashScreenSceneController>(Scenes.SplashScreen));
	}

	static void BuildUIPersistent()
	{
		UIPersistentSceneController controller = SceneRoot<UIPersistentSceneController>(Scenes.UIPersistent);
		// The options window carries its tabs on its own object.
		GameObject options = NewObject("OptionsWindow", controller.Content.transform);
		options.AddComponent<TabController>();
		OptionsMenuController optionsMenu = options.AddComponent<OptionsMenuController>();
		Wire(optionsMenu);
		Set(controller, "optionsMenuController", optionsMenu);
		Wire(controller);
		BuildInfoWindow(controller);
		BuildSaveWindows(controller);
		BuildCredits(controller);
	}

	static void BuildMainMenu()
	{
		MainMenuSceneController controller = SceneRoot<MainMenuSceneController>(Scenes.MainMenu);
		MainMenuController window = Create<MainMenuController>("MainMenuWindow", controller.Content.transform);
		Set(controller, "mainMenuWindow", window);
		Set(window, "localizedLogos", new[] { new Sprite(), new Sprite() });
		Wire(controller);
		Get<StyledButton>(window, "newGameButton").leftClick.AddListener(window.OnButtonNewGameClick);
		Get<StyledButton>(window, "creditsButton").leftClick.AddListener(window.OnButtonCreditsClick);
		Listen(Get<StyledButton>(window, "continueButton"), window, "OnButtonContinueClick");
		Listen(Get<StyledButton>(window, "loadGameButton"), window, "OnButtonLoadGameClick");
		Listen(Get<StyledButton>(window, "optionsButton"), window, "OnButtonOptionsClick");
		Listen(Get<StyledButton>(window, "exitDesktopButton"), window, "OnButtonExitDesktopClick");
	}

	static void BuildLoadingScreen()
	{
		Wire(SceneRoot<LoadingScreenSceneController>(Scenes.LoadingScreen));
	}

	/// <summary>Prefabs the game loads from Resources.</summary>
	static void BuildPrefabs()
	{
		ShipPrefab("Host/Ship");
		ShipPrefab("Host/Cog");
		ShipPrefab("Host/Carrack");
		Prefab("Host/Navigator", typeof(UnityEngine.AI.NavMeshAgent));
		EngineHost.RegisterPrefab("Loadable/ConvoyPrefab", () => ConvoyObject("ConvoyPrefab", null));
		LoadablePrefabs();
		// Production buildings under their type's name; an icon for each building, good and fertility.
		var icons = new System.Collections.Generic.List<string> { "fish", "forestry", "crops", "furs", "mineraldeposits", "longdistancetrade",
			"stonesand", "cattle", "flaxfield", "sheepflocks", "vine", "plantanions" };
		foreach (productionBuilding building in Enum.GetValues(typeof(productionBuilding)))
		{
			Prefab("TownAssets/" + building);
			icons.Add(building.ToString());
		}
		// The plague's and the fire's effects, blank, under the names TownManager looks them up by.
		Prefab("Effects/Plague");
		Prefab("Effects/Conflagration");
		string goods = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "goodList.json"));
		foreach (Newtonsoft.Json.Linq.JToken good in Newtonsoft.Json.Linq.JObject.Parse(goods.Split('|')[1])["items"])
		{
			icons.Add((string)good["mGoodNameID"]);
		}
		foreach (string icon in icons)
		{
			EngineHost.RegisterAsset("goodIcons/" + icon, new Sprite());
		}
	}

	/// <summary>A convoy as its prefab holds it: ship models, navigators and formation points.</summary>
	static GameObject ConvoyObject(string name, Transform parent)
	{
		GameObject go = Build(name, parent, ConvoyComponents);
		Convoy convoy = go.GetComponent<Convoy>();
		go.GetComponent<Selectable>().selectionType = SelectionType.Convoy;
		convoy.dockingDistance = 5;
		convoy.shipPrefab = (GameObject)Resources.Load("Host/Ship");
		convoy.cogPrefab = (GameObject)Resources.Load("Host/Cog");
		convoy.carrackPrefab = (GameObject)Resources.Load("Host/Carrack");
		convoy.linerPrefab = convoy.flutePrefab = convoy.galeonPrefab = convoy.shipPrefab;
		convoy.navigatorPrefab = (GameObject)Resources.Load("Host/Navigator");
		Wire(convoy.singleShip.AddComponent<ShipSimple>());
		convoy.formationPoints = new Transform[Convoy.MAX_SHIPS_IN_CONVOY];
		convoy.navigatorFormationPoints = new Transform[Convoy.MAX_SHIPS_IN_CONVOY];
		for (int i = 0; i < Convoy.MAX_SHIPS_IN_CONVOY; i++)
		{
			convoy.formationPoints[i] = NewObject("formationPoint" + i, go.transform).transform;
			convoy.navigatorFormationPoints[i] = NewObject("navigatorFormationPoint" + i, go.transform).transform;
		}
		return go;
	}

	static readonly Type[] ConvoyComponents =
	{
		typeof(Convoy), typeof(Selectable), typeof(UnityEngine.AI.NavMeshAgent), typeof(LineRenderer), typeof(ShipAmbient)
	};

	static GameObject ShipPrefab(string path)
	{
		GameObject ship = Prefab(path, typeof(Ship), typeof(Animator));
		ship.GetComponent<Ship>().sailsForward = Create<Cloth>("sailsForward", ship.transform);
		// A healthy ship has no plague effect: it is made from its prefab when the ship catches the plague.
		ship.GetComponent<Ship>().plagueParticles = null;
		return ship;
	}

	static void BuildWorldmap()
	{
		WorldmapSceneController controller = SceneRoot<WorldmapSceneController>(Scenes.WorldmapLoader);
		Transform content = controller.Content.transform;

		GameController game = Create<GameController>("GameController", content, false);
		game.sceneContent = controller.Content;
		TownManager towns = Create<TownManager>("TownManager", content, false);
		towns.townPrefab = EngineHost.RegisterPrefab("Host/Town", () => TownObject());
		Create<MayorElection>("MayorElection", content);
		Create<CouncilManager>("CouncilManager", content, false).AIPlayers = NewObject("AIPlayers", content).transform;
		Create<EventController>("EventController", content);
		Create<BattleManager>("BattleManager", content);
		ScenarioManager scenarios = Create<ScenarioManager>("ScenarioManager", content, false);
		Set(scenarios, "emptyScenario", ScenarioObject("EmptyScenario", scenarios.transform));
		scenarios.container = Create<ScenarioContainer>("ScenarioContainer", content, false);
		// CarrotMissionGetKontor and CarrotMissionUnlockGoodCategory are left out: nothing here can end them, and as
		// tutorial steps they would stop every standing change for the rest of the game.
		scenarios.container.carrotScenario = EngineHost.RegisterPrefab("Loadable/CarrotScenario", () => ScenarioObject("CarrotScenario", null,
			typeof(CarrotMissionMoney), typeof(CarrotMissionReputationForHanse), typeof(CarrotMissionReachAmerica)).gameObject);
		Create<MissionManager>("MissionManager", content);
		Create<HintManager>("HintManager", content);
		Create<Achievements>("Achievements", content);
		CameraController cameraController = Build("CameraController", content, typeof(CameraController), typeof(FenleVio.HorizontalPivot)).GetComponent<CameraController>();
		GameObject cameraZoom = Build("CameraZoom", cameraController.transform, typeof(Camera), typeof(AudioSource), typeof(VerticalPivot));
		Set(cameraController, "cameraZoom", cameraZoom.transform);
		Set(controller, "worldmapCamera", cameraZoom.GetComponent<Camera>());
		cameraController.zoomSummands = new[] { 0.4f, 0.3f, 0.2f, 0.1f };
		cameraController.curve.startPoint = new Vector3(0, 300, -150);
		cameraController.curve.endPoint = new Vector3(0, 5, 0);

		GameObject human = Build("HumanPlayer", content, typeof(PlayerTrader), typeof(PlayerFamily));
		human.GetComponent<PlayerFamily>().homeTownName = "id_name_luebeck";
		human.GetComponent<PlayerTrader>().Data = new TraderData { ID = "HumanPlayer", Faction = factions.hanse, Money = 5000 };
		game.startOffset = 17388; // January 1450
		game.prefabNames = Array.ConvertAll((productionBuilding[])Enum.GetValues(typeof(productionBuilding)),
			building => new GameController.stringBuilding { type = building, prefabName = building.ToString() });
		cameraController.borderSprite = Create<SpriteRenderer>("Border", content);
		cameraController.borderSprite.sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
		BuildCameraWorld(content, cameraController);
		// The town population's and the producers' traders, under their own factions.
		Build("DemandAI", content, typeof(PlayerTrader)).GetComponent<PlayerTrader>().Data = new TraderData { ID = "DemandAI", Faction = factions.demandAI };
		Build("SupplyAI", content, typeof(PlayerTrader)).GetComponent<PlayerTrader>().Data = new TraderData { ID = "SupplyAI", Faction = factions.supplyAI };
		NewObject("ShipContainer", content);

		ConvoyObject("PlayerConvoy", content).GetComponent<Convoy>().owner = human.GetComponent<PlayerTrader>();

		PirateManager pirates = PirateObject(content);
		game.pirateController = pirates;
		BuildTutorialScenarioAndHints(scenarios.container, pirates);
		game.convoyPrefab = (GameObject)Resources.Load("Loadable/ConvoyPrefab");
		game.maleTownspeoplePrefabs = new[] { Prefab("Host/Townsman", typeof(Animator), typeof(SkinnedMeshRenderer)) };
		game.femaleTownspeoplePrefabs = new[] { Prefab("Host/Townswoman", typeof(Animator), typeof(SkinnedMeshRenderer)) };
		BuildShipsWorld(content);
		Wire(game);
		Wire(towns);
		Wire(controller);
	}

	/// <summary>The pirates: their trader, a convoy prefab, where they spawn and where they lie in wait.</summary>
	static PirateManager PirateObject(Transform parent)
	{
		PirateManager pirates = Build("PirateManager", parent, typeof(PirateManager), typeof(PlayerTrader)).GetComponent<PirateManager>();
		pirates.owner = pirates.GetComponent<PlayerTrader>();
		pirates.owner.Data.Faction = factions.pirates;
		pirates.convoyPrefab = (GameObject)Resources.Load("Loadable/ConvoyPrefab");
		pirates.spawnpointsEurope = new[] { NewObject("PirateSpawn", pirates.transform).transform };
		pirates.spawnpointsEurope[0].position = new Vector3(200, 0, 0);
		pirates.ambushpointsEuropa = new[] { NewObject("Ambush0", pirates.transform).transform, NewObject("Ambush1", pirates.transform).transform };
		pirates.ambushpointsEuropa[0].position = new Vector3(250, 0, 200);
		pirates.ambushpointsEuropa[1].position = new Vector3(0, 0, 100);
		pirates.shipGoods = new[] { "spices", "amber", "wine", "clothes" };
		return pirates;
	}

	/// <summary>A town as its prefab holds it, with these components besides.</summary>
	static GameObject TownObject(params Type[] besides)
	{
		GameObject town = Build("Town", null, typeof(Town), typeof(TownHexes), typeof(TownSimulation), typeof(TownZoomObject),
			typeof(Selectable), typeof(PlayerTrader), typeof(TownAmbience), typeof(AudioSource), typeof(TownspeopleController));
		foreach (Type type in besides)
		{
			Wire(town.AddComponent(type));
		}
		// What a convoy pays for docking, unless the town frees its faction of it.
		town.GetComponent<Town>().berthageFee = 50;
		town.GetComponent<TownHexes>().selectablePrefab = Prefab("Host/Hex", typeof(UnityEngine.EventSystems.EventTrigger));
		town.GetComponent<TownspeopleController>().townPersonPrefab = Prefab("Host/Townsperson", typeof(Townsperson), typeof(UnityEngine.AI.NavMeshAgent));
		return town;
	}

	/// <summary>A scenario running these steps in order, with the discovery of America in the background.</summary>
	static Scenario ScenarioObject(string name, Transform parent, params Type[] steps)
	{
		Type[] components = new Type[steps.Length + 2];
		components[0] = typeof(Scenario);
		components[1] = typeof(PermanentScenarioStep);
		steps.CopyTo(components, 2);
		GameObject go = Build(name, parent, components);
		Scenario scenario = go.GetComponent<Scenario>();
		scenario.scenarioStepSequence = Array.ConvertAll(steps, step => (ScenarioStep)go.GetComponent(step));
		Set(scenario, "_permanentBackgroundStep", go.GetComponent<PermanentScenarioStep>());
		// The title the mission window shows above the scenario's missions.
		scenario.titleID.value = "id_scenario_" + name.ToLowerInvariant();
		return scenario;
	}

	static void BuildUI()
	{
		UISceneController controller = SceneRoot<UISceneController>(Scenes.UI);
		UiMain ui = Build("UiMain", controller.Content.transform, typeof(UiMain), typeof(Canvas)).GetComponent<UiMain>();
		Build("EventSystem", controller.Content.transform, typeof(UnityEngine.EventSystems.EventSystem));
		Wire(ui.compass.AddComponent<StyledButton>());
		ui.convoyIconPrefab = Prefab("Host/ConvoyIcon", typeof(TransformIconController), typeof(StyledButton), typeof(MutinyIconController));
		ui.townCrestPrefab = Prefab("Host/TownCrest", typeof(TownCrestController));
		Wire(ui.statusBar.editTradeRoutesButton.gameObject.AddComponent<TooltipTrigger>());
		Wire(ui.statusBar.missionButton.AddComponent<StyledButton>());
		MissionButton missionButton = ui.statusBar.missionButton.AddComponent<MissionButton>();
		Wire(missionButton);
		Get<MissionWindow>(missionButton, "missionWindow").button = missionButton;
		MissionManager.instance.missionButton = missionButton;
		// UiMain's mission window is the mission button's.
		UnityEngine.Object.Destroy(ui.MissionWindow);
		ui.MissionWindow = Get<MissionWindow>(missionButton, "missionWindow").gameObject;
		ui.messageSystem.messageBoxPrefab = Prefab("Host/MessageBox", typeof(MessageBox), typeof(TooltipTrigger), typeof(StyledButton));
		BuildMessageWindows(ui, missionButton);
		// The speed buttons: pause, normal, fast, fastest.
		StyledButtonGroup speedGroup = Get<StyledButtonGroup>(ui.statusBar, "speedGroup");
		speedGroup.buttons = new StyledButton[4];
		for (int i = 0; i < 4; i++)
		{
			int speed = i;
			speedGroup.buttons[i] = Create<StyledButton>("speed" + i, speedGroup.transform);
			speedGroup.buttons[i].lockable = true;
			speedGroup.buttons[i].leftClick.AddListener(() => ui.statusBar.SetSpeedInternal(speed));
		}
		// The status bar's list buttons open their drop-down list (a second click closes it), its council button the Hanse council.
		ui.statusBar.showConvoyListButton.leftClick.AddListener(() => ui.dropDownList.ClickDropDownList(DropDownListMode.Convoys));
		ui.statusBar.showFamilyMemberButton.leftClick.AddListener(() => ui.dropDownList.ClickDropDownList(DropDownListMode.FamilyMembers));
		ui.statusBar.showHanseTownsButton.leftClick.AddListener(() => ui.dropDownList.ClickDropDownList(DropDownListMode.Towns));
		ui.statusBar.showPoliticsButton.leftClick.AddListener(() => ui.dropDownList.ClickDropDownList(DropDownListMode.Hanse));
		ui.statusBar.showHanseCouncil.leftClick.AddListener(ui.hanseCouncilController.ToggleWindow);
		ui.dropDownList.convokeHanse.leftClick.AddListener(ui.dropDownList.MakePlayerFamilyChairFamily);
		CharacterCreationMenu creation = ui.characterCreationMenu;
		creation.startGameButton.leftClick.AddListener(creation.StartGame);
		// The name fields mark a typed name and show the whole name when editing ends; the sex toggle changes the character.
		Get<InputField>(creation, "firstName").onValueChanged.AddListener(text => creation.OnFirstNameChanged());
		Get<InputField>(creation, "lastName").onValueChanged.AddListener(text => creation.OnLastNameChanged());
		Get<InputField>(creation, "firstName").onEndEdit.AddListener(text => creation.UpdateName());
		Get<InputField>(creation, "lastName").onEndEdit.AddListener(text => creation.UpdateName());
		creation.maleToggle.onValueChanged.AddListener(on => creation.ToggleMale());
		BuildTaskPage(ui.GetComponentsInChildren<QuestMenuPage>(true)[0]);
		BuildLetterWindow(ui);
		PopulationRows(ui.GetComponentsInChildren<PopulationMenuPage>(true)[0]);
		BuildFamilyWindows(ui);
		BattleUIParts(ui);
		ElectionWindows(ui.electionUI);
		HanseCouncilSlots(ui.hanseCouncilController);
		BuildMarketPage(ui);
		BuildProductionPage(ui);
		BuildShipsUI(ui);
		BuildMapInformation(ui);
		Wire(controller);
	}

	/// <summary>The population page's rows: clothing, nutrition, utility, each with a slider, an icon grid and hints per quality.</summary>
	static void PopulationRows(PopulationMenuPage page)
	{
		var rows = new PopulationMenuPage.lsWrapper[3];
		goodCategory[] categories = { goodCategory.clothing, goodCategory.nutrition, goodCategory.utility };
		for (int i = 0; i < 3; i++)
		{
			rows[i] = new PopulationMenuPage.lsWrapper
			{
				category = categories[i], transforms = new RectTransform[4], sliders = new Slider[4], gridPerCategory = new Transform[4],
				imagePerSlider = new Image[4], textPerSlider = new Text[4],
				positiveIcon = new Image[4], negativeIcon = new Image[4], satisfiedIcon = new Image[4], notSatisfiedIcon = new Image[4]
			};
			for (int j = 0; j < 4; j++)
			{
				rows[i].transforms[j] = (RectTransform)NewObject("Row" + i + j, page.transform).transform;
				rows[i].gridPerCategory[j] = Build("Grid", rows[i].transforms[j], typeof(GridLayoutGroup)).transform;
				rows[i].imagePerSlider[j] = Create<Image>("SliderImage", rows[i].transforms[j]);
				rows[i].textPerSlider[j] = Create<Text>("SliderText", rows[i].transforms[j]);
				rows[i].sliders[j] = Build("Slider", rows[i].transforms[j], typeof(Slider), typeof(Image), typeof(Text)).GetComponent<Slider>();
				rows[i].positiveIcon[j] = Create<Image>("Positive", rows[i].transforms[j]);
				rows[i].negativeIcon[j] = Create<Image>("Negative", rows[i].transforms[j]);
				rows[i].satisfiedIcon[j] = Create<Image>("Satisfied", rows[i].transforms[j]);
				rows[i].notSatisfiedIcon[j] = Create<Image>("NotSatisfied", rows[i].transforms[j]);
			}
		}
		Set(page, "elementsAndSliders", rows);
		// The two row heights the icon grids take their cell size from.
		foreach (string height in new[] { "minHeightCategory", "minHeightCategorySmall" })
		{
			Transform template = NewObject(height, page.transform).transform;
			Build("Grid", template, typeof(GridLayoutGroup));
			Set(page, height, template);
		}
	}

	static void BuildFamilyTree()
	{
		FamilyTreeSceneController controller = SceneRoot<FamilyTreeSceneController>(Scenes.FamilyTree);
		NewObject("Directional Light", controller.Content.transform);
		BuildFamilyTreeFrames(Build("BetterFamilyTree", controller.Content.transform, typeof(BetterFamilyTree)).GetComponent<BetterFamilyTree>());
		Wire(controller);
		BuildFathersLetter(controller.Content.GetComponentInChildren<BetterFamilyTree>());
	}
}
