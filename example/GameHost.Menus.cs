using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static SceneWiring;

/// <summary>The camera's scene values, the map's zoom objects, the map's information and the credits.</summary>
public static partial class GameHost
{
	/// <summary>The world camera as the world scene sets it up, and the 2D map that fades into the 3D world.</summary>
	static void BuildCameraWorld(Transform content, CameraController camera)
	{
		// Zoom 0..10 shows the whole map, ..30 a section of it, ..70 the 3D world, beyond that close 3D.
		camera.fullMapZoomPercent = 10;
		camera.sectionZoomPercent = 30;
		camera.closeZoomPercent = 70;
		// A wheel notch is 10 zoom steps, flown at 300 units a second; the compass turns 90 degrees a second.
		camera.zoomMouseSpeed = 10;
		camera.zoomSpeed = 300;
		camera.alignSpeed = 90;
		camera.panSpeedKeyboard = 200;
		camera.keyboardTurnSpeed = 90;
		// The border map: where the camera may go, in the channel each scenario step reads (blue in play, red and green in the tutorial), which is the whole map here.
		Texture2D border = camera.borderSprite.sprite.texture;
		for (int x = 0; x < border.width; x++)
		{
			for (int y = 0; y < border.height; y++)
			{
				border.SetPixel(x, y, new Color(1, 1, 1, 1));
			}
		}
		border.Apply();
		camera.borderSprite.transform.localScale = new Vector3(3000, 3000, 1);
		// The map's edges, which the 2D map's view keeps within.
		camera.leftLimit.position = new Vector3(-1000, 0, 0);
		camera.rightLimit.position = camera.rightLimitTradingRoute.position = new Vector3(1000, 0, 0);
		camera.lowerLimit.position = new Vector3(0, 0, -1000);
		camera.upperLimit.position = new Vector3(0, 0, 1000);
		// The world's camera, looking straight down on the map until the zoom tilts it.
		Transform cameraZoom = Get<Transform>(camera, "cameraZoom");
		cameraZoom.gameObject.tag = "MainCamera";
		cameraZoom.localRotation = Quaternion.Euler(90, 0, 0);
		WorldZoom world = Create<WorldZoom>("WorldZoom", content);
		world.map2D = new Renderer[] { Create<MeshRenderer>("Map2D", world.transform) };
		world.fadeDuration = 0.5f;
		// The clouds drift west over the whole map at 5 to 10 units a second; new ones come in from the east every 10 seconds.
		CloudSpawner clouds = Build("Clouds", content, typeof(BoxCollider), typeof(CloudSpawner)).GetComponent<CloudSpawner>();
		clouds.GetComponent<BoxCollider>().size = new Vector3(2000, 100, 2000);
		clouds.transform.position = new Vector3(0, 80, 0);
		Get<System.Collections.Generic.List<GameObject>>(clouds, "clouds").Add(EngineHost.RegisterPrefab("Host/Cloud", () =>
		{
			GameObject cloud = Build("Cloud", null, typeof(CloudController), typeof(ParticleSystem));
			Set(cloud.GetComponent<CloudController>(), "speedRange", new Vector2(5, 10));
			return cloud;
		}));
		BuildAmbient(content);
	}

	/// <summary>The world's ambient life: a whale swimming between its waypoints at sea, a flock of gulls that cry now and then and a few cows grazing by Luebeck.</summary>
	static void BuildAmbient(Transform content)
	{
		WhaleController whale = Build("Whale", content, typeof(NavMeshAgent), typeof(WhaleController)).GetComponent<WhaleController>();
		whale.transform.position = new Vector3(-600, 0, 600);
		whale.waypoints = new[] { NewObject("WhaleWaypoint0", content).transform, NewObject("WhaleWaypoint1", content).transform };
		whale.waypoints[0].position = new Vector3(-700, 0, 700);
		whale.waypoints[1].position = new Vector3(-500, 0, 500);
		BirdSoundController birds = Create<BirdSoundController>("Birds", content);
		BirdFlockAmbient gulls = Build("Gulls", birds.transform, typeof(AudioSource), typeof(BirdFlockAmbient)).GetComponent<BirdFlockAmbient>();
		Set(gulls, "soundKey", "ambient_seagull");
		Get<System.Collections.Generic.List<BirdFlockAmbient>>(birds, "birdSounds").Add(gulls);
		// Three cows in the fields north of Luebeck, each wandering around where it stands.
		GameObject cow = Prefab("Host/Cow", typeof(Animation), typeof(SkinnedMeshRenderer));
		for (int i = 0; i < 3; i++)
		{
			Animal animal = Build("Animal" + i, content, typeof(NavMeshAgent), typeof(Animal)).GetComponent<Animal>();
			animal.transform.position = new Vector3(296 + 4 * i, 0, 312);
			animal.animalPrefab = cow;
		}
		// A road between two towns that horse carts drive along.
		HorseCartSpawner road = Build("HorseCartRoad", content, typeof(BezierCurve), typeof(HorseCartSpawner)).GetComponent<HorseCartSpawner>();
		road.GetComponent<BezierCurve>().startPoint = new Vector3(100, 0, 100);
		road.GetComponent<BezierCurve>().endPoint = new Vector3(120, 0, 100);
		road.horseCartPrefab = Prefab("Host/HorseCart", typeof(HorseCart));
	}

	/// <summary>The map's information in the UI scene: the drop-down lists' rows and the filter window with its toggles.</summary>
	static void BuildMapInformation(UiMain ui)
	{
		ui.dropDownList.dropDownItemPrefab = EngineHost.RegisterPrefab("Host/DropDownItem", () => DropDownRow("DropDownItem"));
		ui.dropDownList.dropDownFamilyItemPrefab = EngineHost.RegisterPrefab("Host/DropDownFamilyItem", () => DropDownRow("DropDownFamilyItem"));
		FilterWindowController filters = ui.filterWindow;
		ui.statusBar.showFiltersButton.leftClick.AddListener(filters.ToggleWindow);
		filters.goodPrefab = FilterRowPrefab<GoodFilterItem>("OnToggleCliked");
		filters.categoryPrefab = FilterRowPrefab<GoodCategoryFilterItem>("OnTogglePressed");
		filters.qualityPrefab = FilterRowPrefab<GoodQualityFilterItem>("OnTogglePressed");
		foreach (Toggle toggle in new[] { filters.goodToggleMarket, filters.goodToggleWarehouse, filters.producedGoodToggleActiveProductionChain,
			filters.producedGoodToggleInactiveProductionChain, filters.processedGoodToggleActiveProductionChain, filters.processedGoodToggleInactiveProductionChain })
		{
			toggle.onValueChanged.AddListener(on => filters.OnGoodFilterToggleChanged());
		}
		filters.resetTownFilter.leftClick.AddListener(filters.ResetTowns);
		filters.resetConvoyFilter.leftClick.AddListener(filters.ResetConvoys);
		filters.resetGoodsFilter.leftClick.AddListener(filters.ResetGoods);
		BuildDeveloperMenu(ui);
		// The shared tooltip is hidden until a trigger shows it.
		ui.tooltip.gameObject.SetActive(false);
		// A town toggle for each faction that holds towns, a convoy toggle for those and the pirates.
		factions[] townFactions = { factions.hanse, factions.england, factions.france, factions.netherland, factions.danmark, factions.spain };
		filters.townFilterToggles = new TownFilterToggle[townFactions.Length];
		filters.convoyFilterToggles = new ConvoyFilterToggle[townFactions.Length + 1];
		for (int i = 0; i <= townFactions.Length; i++)
		{
			ConvoyFilterToggle convoyToggle = Create<ConvoyFilterToggle>("ConvoyFilter" + i, filters.transform);
			convoyToggle.faction = i < townFactions.Length ? townFactions[i] : factions.pirates;
			convoyToggle.toggle.onValueChanged.AddListener(on => convoyToggle.OnToggleCliked());
			filters.convoyFilterToggles[i] = convoyToggle;
			if (i < townFactions.Length)
			{
				TownFilterToggle townToggle = Create<TownFilterToggle>("TownFilter" + i, filters.transform);
				townToggle.faction = townFactions[i];
				townToggle.toggle.onValueChanged.AddListener(on => townToggle.OnToggleCliked());
				filters.townFilterToggles[i] = townToggle;
			}
		}
	}

	/// <summary>
	/// The developer menu with its tabs, hidden until its status-bar button (shown by the key
	/// sequence) toggles it. A button for each tab, and on each tab a button for each of its
	/// handlers, named after the handler: the game's, the town's, the convoy's, the family member's.
	/// </summary>
	static void BuildDeveloperMenu(UiMain ui)
	{
		Object.Destroy(ui.developerMenu.gameObject);
		GameObject menu = NewObject("DeveloperMenu", ui.transform);
		menu.SetActive(false);
		DeveloperUI developer = ui.developerMenu = menu.AddComponent<DeveloperUI>();
		string[][] handlers =
		{
			new[] { "UnlockAmerica", "TogglePirates", "ToggleImmortal", "GetReputation", "AddMoney", "ToggleCamBorders", "AddCustomToTown", "BanGoodsFromTown" },
			new[] { "AddPeopleToTown", "RemovePeopleFromTown", "InitElection", "StartElectionGame", "DebugPrintPriceList" },
			new[] { "InitBattle" },
			new[] { "MarryRandom", "HaveAChild", "Die", "AgeOneYear", "AgeTo20", "Get5Daughters20YearsOld" },
		};
		developer.tabs = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			int tab = i;
			developer.tabs[i] = NewObject("Tab" + i, menu.transform);
			Create<StyledButton>("SetTab" + i, menu.transform).leftClick.AddListener(() => developer.SetTab(tab));
			foreach (string handler in handlers[i])
			{
				Listen(Create<StyledButton>(handler, developer.tabs[i].transform), developer, handler);
			}
		}
		Wire(ui.developerMenu);
		menu.SetActive(true);
		ui.statusBar.developMenu = menu;
		StyledButton devMenuButton = ui.devMenuButton.GetComponent<StyledButton>() ?? ui.devMenuButton.AddComponent<StyledButton>();
		Wire(devMenuButton);
		devMenuButton.leftClick.AddListener(ui.statusBar.ToggleDevelopMenu);
		ui.devMenuButton.SetActive(false);
	}

	/// <summary>The credits window's scroll: from below the window to past its top, 200 units a second.</summary>
	static void BuildCredits(UIPersistentSceneController controller)
	{
		CreditsWindowController credits = Get<CreditsWindowController>(controller, "creditsWindowController");
		Set(credits, "start", -600f);
		Set(credits, "end", 1400f);
		Set(credits, "speed", 200f);
	}

	/// <summary>
	/// A row of a drop-down list: its texts, five status icons each with its tooltip and the supplies
	/// tooltip beside the third text; the row's button selects what it shows, its zoom button takes
	/// the camera there, its help button explains the family's standing.
	/// </summary>
	static GameObject DropDownRow(string name)
	{
		GameObject row = Build(name, null, typeof(DropDownListItem));
		DropDownListItem item = row.GetComponent<DropDownListItem>();
		item.icons = new Image[5];
		item.tooltipTrigger = new TooltipTrigger[6];
		for (int i = 0; i < 6; i++)
		{
			Image icon = i < 5 ? item.icons[i] = Create<Image>("Icon" + i, row.transform) : item.text3Icon;
			item.tooltipTrigger[i] = icon.gameObject.AddComponent<TooltipTrigger>();
			Wire(item.tooltipTrigger[i]);
		}
		StyledButton button = row.AddComponent<StyledButton>();
		Wire(button);
		Listen(button, item, "Select");
		Listen(item.zoomButton, item, "FocusOnObject");
		Listen(item.helpButton, item, "OnHelpButtonClicked");
		return row;
	}

	/// <summary>A row of the filter window's goods list whose toggle calls the row's handler, as the prefab file holds it.</summary>
	static GameObject FilterRowPrefab<T>(string handler) where T : MonoBehaviour
	{
		return EngineHost.RegisterPrefab("Host/" + typeof(T).Name, () =>
		{
			GameObject row = Build(typeof(T).Name, null, typeof(T));
			T item = row.GetComponent<T>();
			EngineHost.AddPersistentListener(Get<Toggle>(item, "toggle").onValueChanged, item, handler);
			return row;
		});
	}
}
