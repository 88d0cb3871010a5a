/*
 * Drives the running game through the host harness to check the escape and main menus, camera
 * input, the drop-down lists, filters, the developer menu, a failed load, the credits, tooltips
 * and the world's ambient life. Each test boots the game, most start a new game for a founder
 * named "Anna", then inject keys, scrolling, clicks and pointer events, advance frames with
 * GameHost.Frame or RunUntil, and assert on the state that follows. RunUntil with a condition that
 * is never true just lets the given number of frames pass. Controllers in the persistent UI scene
 * are reached through Persistent() and read by private field name with SceneWiring.Get.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : OwnDocuments
{
	/// <summary>
	/// Looked up on every call rather than kept, so each use reads whatever controller the
	/// persistent UI scene holds at that moment, also after a new game or a return to the main
	/// menu.
	/// </summary>
	static UIPersistentSceneController Persistent()
	{
		return GameHost.Controller<UIPersistentSceneController>(Scenes.UIPersistent);
	}

	static UiMain NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		return GameController.instance.ui;
	}

	/// <summary>
	/// Advances one frame after each key, so every press is handled in its own frame and in the
	/// given order, which the developer menu's key sequence relies on.
	/// </summary>
	static void Type(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			EngineHost.PressKey(key);
			GameHost.Frame();
		}
	}

	static float Yaw()
	{
		float yaw = CameraController.instance.transform.rotation.eulerAngles.y;
		// Euler angles come back in [0, 360); values above 180 are shifted down so a turn the
		// other way reads as a small negative angle, e.g. 330 becomes -30 and 359.995 becomes
		// -0.005, which lets the north checks use Mathf.Abs.
		return yaw > 180 ? yaw - 360 : yaw;
	}

	[Fact]
	public void EscapeClosesTheWindowOnTopAndTheMenusButtonsStartANewGameQuitAndLeaveTheWorld()
	{
		NewGame();
		// The first Escape is sent only once the loading screen scene has unloaded.
		GameHost.RunUntil(() => !ApplicationManager.instance.IsSceneLoaded(Scenes.LoadingScreen), 600);
		EscapeMenuController menu = SceneWiring.Get<EscapeMenuController>(Persistent(), "escapeMenuController");
		Type(KeyCode.Escape);
		Assert.True(menu.IsOpen);
		GameHost.Click(GameHost.Button(menu, "OptionsButton"));
		Assert.True(SceneWiring.Get<OptionsMenuController>(Persistent(), "optionsMenuController").IsOpen);
		// Escape closes only the options window on top; the escape menu stays open, as the next
		// click on its Quit button shows.
		Type(KeyCode.Escape);
		Assert.False(SceneWiring.Get<OptionsMenuController>(Persistent(), "optionsMenuController").IsOpen);
		// Escape answers the question No; Quit doesn't ask about the main menu.
		GameHost.Click(GameHost.Button(menu, "QuitButton"));
		Assert.DoesNotMatch("(?i)men[uü]", SceneWiring.Get<UnityEngine.UI.Text>(SceneWiring.Get<PopupController>(Persistent(), "popupController"), "popupText").text);
		Type(KeyCode.Escape);
		Assert.False(Persistent().IsPopupOpen());
		// Answering No leaves the quit flag unset; only the confirmed popup below sets it.
		Assert.False(EngineHost.QuitRequested);
		GameHost.Click(GameHost.Button(menu, "QuitButton"));
		GameHost.ConfirmPopup();
		Assert.True(EngineHost.QuitRequested);
		Type(KeyCode.Escape);
		Assert.False(menu.IsOpen);

		// The Escape just before closed the menu, so this one opens it again.
		Type(KeyCode.Escape);
		// The old controller is kept so the wait can tell the new game's controller from it: a
		// different instance whose private gameIsReady flag is set and whose character creation
		// menu is active.
		GameController first = GameController.instance;
		GameHost.Click(GameHost.Button(menu, "NewGameButton"));
		GameHost.ConfirmPopup();
		Assert.True(GameHost.RunUntil(() => GameController.instance != null && GameController.instance != first && SceneWiring.Get<bool>(GameController.instance, "gameIsReady") && GameController.instance.ui.characterCreationMenu.gameObject.activeInHierarchy, 3000));

		Type(KeyCode.Escape);
		GameHost.Click(GameHost.Button(menu, "MainMenuButton"));
		GameHost.ConfirmPopup();
		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown, 1200));
		Assert.False(ApplicationManager.instance.IsSceneLoaded(Scenes.WorldmapLoader));
		Assert.True(GameController.instance == null);
		// Clears the flag set by the earlier confirmed quit, so the next assertion shows the main
		// menu's exit button sets it again.
		EngineHost.QuitRequested = false;
		GameHost.Click(SceneWiring.Get<StyledButton>(Object.FindObjectOfType<MainMenuController>(), "exitDesktopButton"));
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void APlayerWithoutShipsOrMoneyIsAskedWhetherToPlayOnAndCancelEndsTheGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		// Loops over a copy of the fleet, so any change to playerFleet while convoys are destroyed
		// can't disturb the iteration.
		foreach (Convoy convoy in GameController.instance.playerFleet.ToArray())
		{
			Object.Destroy(convoy.gameObject);
		}
		// With no convoys and no money, the next month's turn raises the popup; its Cancel opens
		// the game-over screen, whose text holds the family name.
		GameController.instance.ControlledPlayer.Data.Money = 0;

		int nextMonth = GameController.instance.gameMonths + 1;
		GameHost.RunUntil(() => GameController.instance.gameMonths >= nextMonth, 700);
		PopupController popup = SceneWiring.Get<PopupController>(Persistent(), "popupController");
		Assert.True(popup.IsOpen);
		GameHost.Click(GameHost.Button(popup, "CancelButton"));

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
		// The clip name is taken right after the new game starts, because the same source switches
		// to the family tree's clip once the tree is toggled.
		string opened = music.clip.name;
		GameController.instance.ui.ToggleFamilyTree();

		Assert.Equal("Worldmap0", opened);
		Assert.Equal("FamilyTree0", music.clip.name);
	}

	[Fact]
	public void TheWheelZoomsFromTheMapIntoTheWorldAndTheCompassTurnsTheCameraNorth()
	{
		UiMain ui = NewGame();
		CameraController camera = CameraController.instance;
		// The town's marker on the 2D map, active only while the camera is in the Total2DMap
		// state.
		GameObject luebeckOnTheMap = TownManager.instance.townIDs["id_name_luebeck"].GetComponent<TownZoomObject>().totalZoom;
		Renderer map2D = Object.FindObjectOfType<WorldZoom>().map2D[0];
		Assert.Equal(ZoomState.Total2DMap, camera.zoomState);
		Assert.True(luebeckOnTheMap.activeSelf);

		// The pointer is put in the middle of the screen so the scrolling happens at a fixed place
		// rather than wherever the pointer last was.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		for (int i = 0; i < 6; i++)
		{
			EngineHost.Scroll(1);
			GameHost.Frame();
		}
		// Six steps, one frame each; then up to 120 frames for the zoom to reach 60 and the 2D map
		// renderer to switch off.
		GameHost.RunUntil(() => camera.currentZoom == 60 && !map2D.enabled, 120);
		Assert.Equal(ZoomState.Normal3DMap, camera.zoomState);
		Assert.False(luebeckOnTheMap.activeSelf);
		Assert.False(map2D.enabled);

		// Holding E for 30 frames turns the camera to a yaw between -45 and -20 degrees, and the
		// compass needle's z rotation follows the camera's y within 0.05 degrees.
		EngineHost.HoldKey(KeyCode.E, true);
		GameHost.RunUntil(() => false, 30);
		EngineHost.HoldKey(KeyCode.E, false);
		GameHost.Frame();
		float turned = Yaw();
		Assert.InRange(turned, -45, -20);
		Assert.Equal(camera.transform.rotation.eulerAngles.y, ui.compassNeedle.rotation.eulerAngles.z, 0.05f);

		GameHost.Click(ui.compassResetButton);
		Assert.True(GameHost.RunUntil(() => Mathf.Abs(Yaw()) < 0.01f, 120));
	}

	[Fact]
	public void ZoomingOutOfTheTurnedWorldTurnsTheCameraNorthBeforeTheMapShows()
	{
		NewGame();
		CameraController camera = CameraController.instance;
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		for (int i = 0; i < 6; i++)
		{
			EngineHost.Scroll(1);
			GameHost.Frame();
		}
		GameHost.RunUntil(() => camera.currentZoom == 60, 120);
		// Q turns the other way: 40 frames give 50 to 70 degrees.
		EngineHost.HoldKey(KeyCode.Q, true);
		GameHost.RunUntil(() => false, 40);
		EngineHost.HoldKey(KeyCode.Q, false);
		GameHost.Frame();
		Assert.InRange(Yaw(), 50, 70);

		for (int i = 0; i < 6; i++)
		{
			EngineHost.Scroll(-1);
			GameHost.Frame();
		}
		// While zooming out, the yaw returns to within 0.01 degrees of north with the camera still
		// in Normal3DMap; only then does the zoom reach 0 and the state change to Total2DMap.
		Assert.True(GameHost.RunUntil(() => Mathf.Abs(Yaw()) < 0.01f, 300));
		Assert.Equal(ZoomState.Normal3DMap, camera.zoomState);
		Assert.True(GameHost.RunUntil(() => camera.currentZoom == 0, 120));
		Assert.Equal(ZoomState.Total2DMap, camera.zoomState);
	}

	[Fact]
	public void OnANarrowScreenTheArrowKeysPanTheMapSidewaysOnly()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		// A 5:4 resolution; the finally block restores 1920 by 1080 even when an assertion fails,
		// so later tests don't run on the narrow screen.
		Screen.SetResolution(1280, 1024, true, 60);
		try
		{
			Assert.True(GameHost.StartNewGame("Anna"));
			GameHost.Frame();
			Transform camera = CameraController.instance.transform;
			Vector3 start = camera.position;
			EngineHost.HoldKey(KeyCode.RightArrow, true);
			EngineHost.HoldKey(KeyCode.UpArrow, true);
			GameHost.RunUntil(() => false, 30);
			EngineHost.HoldKey(KeyCode.RightArrow, false);
			EngineHost.HoldKey(KeyCode.UpArrow, false);

			// Thirty frames of both arrows move the camera 100 units along x, within 1, while the
			// up arrow leaves z unchanged.
			Assert.Equal(start.x + 100, camera.position.x, 1f);
			Assert.Equal(start.z, camera.position.z, 0.001f);
		}
		finally
		{
			Screen.SetResolution(1920, 1080, true, 60);
		}
	}

	[Fact]
	public void TheDropDownListsShowTheFleetTheFamilyAndTheHanseAndARowTakesTheCameraThere()
	{
		UiMain ui = NewGame();
		DropDownList list = ui.dropDownList;
		StatusBar bar = ui.statusBar;
		GameHost.Click(bar.showConvoyListButton);
		Assert.True(list.isOut);
		Assert.Equal(GameController.instance.playerFleet.Count, list.allItems.Count);
		Convoy convoy = GameController.instance.playerFleet[0];
		Assert.Equal(convoy.name, list.allItems[0].text1.text);
		// The supplies tooltip stays while the pointer rests on it.
		var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		// The pointer event is built directly and handed to the trigger, so no real pointer is
		// involved; the exit call keeps the tooltip from lingering into later steps.
		list.allItems[0].tooltipTrigger[5].OnPointerEnter(pointer);
		GameHost.RunUntil(() => false, 10);
		Assert.True(ui.tooltip.gameObject.activeSelf);
		list.allItems[0].tooltipTrigger[5].OnPointerExit(pointer);

		GameHost.Click(list.allItems[0].zoomButton);
		Assert.False(list.isOut);
		Transform view = SceneWiring.Get<Transform>(CameraController.instance, "cameraZoom");
		// The zoom button closes the list and brings the camera's private cameraZoom transform
		// within 60 units of the convoy in the x–z plane; height is ignored.
		Assert.True(GameHost.RunUntil(() => (new Vector2(view.position.x, view.position.z) - new Vector2(convoy.transform.position.x, convoy.transform.position.z)).magnitude < 60, 600));

		GameHost.Click(bar.showFamilyMemberButton);
		Assert.Equal(GameController.instance.playerFamily.FamilyMembers.Count, list.allItems.Count);
		Assert.Equal(list.allItems.Count.ToString(), list.familyNumber.text);
		GameHost.Click(list.allItems[0].GetComponent<StyledButton>());
		Assert.True(ui.individualView.IsOpen);
		// Clicking the first family row opens the individual view with the first family member
		// selected.
		Assert.Same(GameController.instance.playerFamily.FamilyMembers[0], ui.currentSelectedIndividual);
		GameHost.Click(bar.showHanseTownsButton);
		Assert.Equal(GameController.instance.playerFamily.council.GetTownsWithCouncilMayor().Count, list.allItems.Count);
		GameHost.Click(bar.showPoliticsButton);
		var families = GameController.instance.playerFamily.council.GetTownsOfFamilies(true);
		// One row for each family plus one for each of its towns; e.g. three families holding 2, 1
		// and 0 towns give 3 + 3 = 6 rows.
		Assert.Equal(families.Count + families.Sum(f => f.Value.Count), list.allItems.Count);
		// The help button on the player's family row explains the family's standing.
		GameHost.Click(list.allItems.First(item => SceneWiring.Get<Family>(item, "family_") == GameController.instance.playerFamily).helpButton);
		Assert.Equal("id_tut_family_reputation", list.helpText.content.key);
		// Clicking the same status bar button while its list is out closes the list.
		GameHost.Click(bar.showPoliticsButton);
		Assert.False(list.isOut);
	}

	[Fact]
	public void TheFamilyTreesCameraZoomsByTheWheelAndPansWhileTheRightButtonDragsTheMouse()
	{
		UiMain ui = NewGame();
		GameHost.Click(ui.statusBar.familyTreeButton);
		Transform camera = ui.familyTree.familycam.transform;
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		// Sixty frames pass after the tree opens, so the start position is taken from where the
		// camera has got to by then.
		GameHost.RunUntil(() => false, 60);
		Vector3 start = camera.localPosition;

		EngineHost.Scroll(1);
		GameHost.RunUntil(() => false, 10);
		Assert.True(camera.localPosition.z > start.z);

		// The tree follows the mouse: the camera moves the other way.
		start = camera.localPosition;
		// Drags with mouse button 1, the right button in Unity's numbering, 10 units to the right.
		GameHost.DragMouse(1, new Vector3(10, 0, 0), 10);
		GameHost.RunUntil(() => false, 10);
		Assert.True(camera.localPosition.x < start.x - 0.1f);
		// The int overload compares to three decimal places: the drag moves the camera along x
		// only.
		Assert.Equal(start.y, camera.localPosition.y, 3);
	}

	[Fact]
	public void TheFilterWindowHidesTheCrestsOfAFactionsTownsAndOfTownsWithoutTheGood()
	{
		UiMain ui = NewGame();
		FilterWindowController filters = ui.filterWindow;
		GameHost.Click(ui.statusBar.showFiltersButton);
		Assert.True(filters.IsOpen);
		// A row for each category and quality, each with at least one good known before America.
		Assert.Equal(16, filters.GetComponentsInChildren<GoodQualityFilterItem>().Length);
		Town luebeck = TownManager.instance.townIDs["id_name_luebeck"];
		Town kopenhagen = TownManager.instance.townIDs["id_name_kopenhagen"];
		Assert.Equal(kopenhagen.market.population, kopenhagen.townCrest.populationSlider.value);

		// Setting isOn directly fires the toggle's change handler, which applies the filter at
		// once; the assertions follow without a frame.
		filters.townFilterToggles.First(t => t.faction == factions.danmark).toggle.isOn = false;
		Assert.False(kopenhagen.townCrest.isShownInFilter);
		Assert.True(luebeck.townCrest.isShownInFilter);
		Assert.True(ui.statusBar.filterActiveIcon.gameObject.activeSelf);
		GameHost.Click(filters.resetTownFilter);
		Assert.True(kopenhagen.townCrest.isShownInFilter);

		// Switching off the Hanse convoys hides the mutiny icon of the player's first convoy.
		filters.convoyFilterToggles.First(t => t.faction == factions.hanse).toggle.isOn = false;
		Assert.False(SceneWiring.Get<MutinyIconController>(GameController.instance.playerFleet[0], "mutinyIconController").gameObject.activeSelf);

		// The herring row is found by the good's name ID; switching it on hides the crests of
		// towns without the good, here Luebeck but not Kopenhagen.
		GoodFilterItem herring = filters.GetComponentsInChildren<GoodFilterItem>().First(row => GameController.instance.mBaseGoods[row.good].mGoodNameID == "herring");
		herring.toggle.isOn = true;
		Assert.True(kopenhagen.townCrest.isShownInFilter);
		Assert.False(luebeck.townCrest.isShownInFilter);
		GameHost.Click(filters.resetGoodsFilter);
		Assert.True(luebeck.townCrest.isShownInFilter);
		Assert.False(herring.toggle.isOn);
	}

	[Fact]
	public void TheKeySequenceRevealsTheDeveloperMenuWhoseButtonsCallTheGame()
	{
		UiMain ui = NewGame();
		// An extra letter inside the sequence keeps the button hidden.
		Type(KeyCode.C, KeyCode.H, KeyCode.A, KeyCode.E, KeyCode.A, KeyCode.T, KeyCode.M, KeyCode.F, KeyCode.L);
		Assert.False(ui.devMenuButton.activeSelf);
		Type(KeyCode.C, KeyCode.H, KeyCode.E, KeyCode.A);
		// The right letters with a 31-frame pause in the middle don't count either, so the
		// sequence must be typed without a long gap.
		GameHost.RunUntil(() => false, 31);
		Type(KeyCode.T, KeyCode.M, KeyCode.F, KeyCode.L);
		Assert.False(ui.devMenuButton.activeSelf);

		Type(KeyCode.C, KeyCode.H, KeyCode.E, KeyCode.A, KeyCode.T, KeyCode.M, KeyCode.F, KeyCode.L);
		Assert.True(ui.devMenuButton.activeSelf);
		GameHost.Click(ui.devMenuButton.GetComponent<StyledButton>());
		Assert.True(ui.developerMenu.gameObject.activeInHierarchy);

		float money = GameController.instance.ControlledPlayer.Money;
		GameHost.Click(DeveloperButton("AddMoney"));
		Assert.Equal(money + 500, GameController.instance.ControlledPlayer.Money);
		GameHost.Click(DeveloperButton("SetTab3"));
		Assert.True(ui.developerMenu.tabs[3].activeSelf);
		Assert.False(ui.developerMenu.tabs[0].activeSelf);
		ui.currentSelectedIndividual = GameController.instance.playerFamily.paterfamilias;
		int age = ui.currentSelectedIndividual.age;
		GameHost.Click(DeveloperButton("AgeOneYear"));
		// One year adds 12 to age, so age counts months.
		Assert.Equal(age + 12, ui.currentSelectedIndividual.age);
	}

	/// <summary>The developer menu's button named after its handler.</summary>
	public static StyledButton DeveloperButton(string handler)
	{
		// Passing true includes inactive buttons, so those on hidden tabs are found as well;
		// Single throws unless exactly one button has the name.
		return GameController.instance.ui.developerMenu.GetComponentsInChildren<StyledButton>(true).Single(button => button.name == handler);
	}

	[Fact]
	public void ALoadThatFailsTellsWhyAndItsOKLeadsBackToTheMainMenuWhereANewGameStarts()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		// Loads a file that doesn't exist in the documents folder, which the info window reports
		// as not found.
		IOManager.instance.LoadGame(System.IO.Path.Combine(documents, "missing.sav"));
		InfoController info = SceneWiring.Get<InfoController>(Persistent(), "infoController");
		Assert.True(GameHost.RunUntil(() => info.IsOpen, 3000));
		Assert.Contains("File not found", SceneWiring.Get<UnityEngine.UI.Text>(info, "popupText").text);
		// Read while the world's loading screen goes.
		Assert.True(GameHost.RunUntil(() => !ApplicationManager.instance.IsSceneLoaded(Scenes.LoadingScreen), 600));

		// The info window's only button is its OK.
		GameHost.Click(info.GetComponentsInChildren<StyledButton>().Single());

		Assert.True(GameHost.RunUntil(() => GameHost.MainMenuShown && !ApplicationManager.instance.IsSceneLoaded(Scenes.WorldmapLoader), 1200));
		Assert.False(info.IsOpen);
		Assert.True(GameHost.StartNewGame("Anna"));
		Assert.False(info.IsOpen);
	}

	[Fact]
	public void TheCreditsScrollFromTheMainMenuUpToTheirEnd()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		MainMenuController menu = GameHost.Controller<MainMenuSceneController>(Scenes.MainMenu).Content.GetComponentInChildren<MainMenuController>();
		GameHost.Click(SceneWiring.Get<StyledButton>(menu, "creditsButton"));
		CreditsWindowController credits = SceneWiring.Get<CreditsWindowController>(Persistent(), "creditsWindowController");
		RectTransform content = SceneWiring.Get<RectTransform>(credits, "content");
		Assert.True(credits.IsOpen);
		// The content starts near -595 and rises about 200 units in 60 frames; at that rate 600
		// more frames would pass 1600, so the range just above 1400 shows the scrolling stops at
		// its end.
		Assert.InRange(content.anchoredPosition.y, -600, -590);

		GameHost.RunUntil(() => false, 60);
		Assert.InRange(content.anchoredPosition.y, -400, -390);
		GameHost.RunUntil(() => false, 600);
		Assert.InRange(content.anchoredPosition.y, 1400, 1404);
	}

	[Fact]
	public void ATooltipShowsItsTextAfterAShortHoverAndGoesWhenThePointerLeaves()
	{
		UiMain ui = NewGame();
		GameHost.RunUntil(() => false, 3);
		// A town's crest shows its most wanted good only when it has one.
		TooltipTrigger mostWanted = TownManager.instance.townIDs.Values.First(town => town.townSimulation.mostNeededGood != 0).townCrest.tooltipGoodIcon;
		Assert.NotEmpty(mostWanted.tooltipText);
		var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);

		mostWanted.OnPointerEnter(pointer);
		// The tooltip is still hidden four frames after the pointer enters and shows on the fifth,
		// carrying the trigger's text.
		GameHost.RunUntil(() => false, 4);
		Assert.False(ui.tooltip.gameObject.activeSelf);
		GameHost.Frame();
		Assert.True(ui.tooltip.gameObject.activeSelf);
		Assert.Equal(mostWanted.tooltipText, ui.tooltip.basicText.text);

		mostWanted.OnPointerExit(pointer);
		// Five frames after the pointer leaves, the tooltip is hidden again.
		GameHost.RunUntil(() => false, 5);
		Assert.False(ui.tooltip.gameObject.activeSelf);
	}

	[Fact]
	public void CloudsDriftWestAndNewOnesComeFromTheEast()
	{
		NewGame();
		CloudController[] clouds = Object.FindObjectsOfType<CloudController>();
		Assert.InRange(clouds.Length, 20, 29);
		float x = clouds[0].transform.position.x;
		GameHost.RunUntil(() => false, 60);
		// Over 60 frames the first cloud's x falls by 5 to 10 units, a drift toward negative x.
		Assert.InRange(x - clouds[0].transform.position.x, 5, 10);

		GameHost.RunUntil(() => false, 600);
		// After 600 more frames between 3 and 6 more clouds exist than at the start.
		Assert.InRange(Object.FindObjectsOfType<CloudController>().Length, clouds.Length + 3, clouds.Length + 6);
	}

	[Fact]
	public void TheWhaleSwimsTheGullsCryAndTheHorseCartsDrive()
	{
		NewGame();
		WhaleController whale = Object.FindObjectOfType<WhaleController>();
		Vector3 start = whale.transform.position;
		AudioSource gulls = Object.FindObjectOfType<BirdFlockAmbient>().GetComponent<AudioSource>();
		GameHost.RunUntil(() => false, 60);
		float swum = Vector3.Distance(start, whale.transform.position);
		Assert.InRange(swum, 3, 4);
		// One waypoint got nearer by exactly the distance swum, within 0.01, so the whale moved
		// straight toward it.
		Assert.Contains(whale.waypoints, w => Mathf.Abs(Vector3.Distance(w.position, start) - Vector3.Distance(w.position, whale.transform.position) - swum) < 0.01f);

		// The first cry comes within 5 seconds.
		Assert.True(GameHost.RunUntil(() => gulls.clip != null, 300));
		Assert.StartsWith("Seagull", gulls.clip.name);

		// The first horse cart sets off within 10 seconds and drives along its road.
		HorseCartSpawner road = Object.FindObjectOfType<HorseCartSpawner>();
		Assert.True(GameHost.RunUntil(() => road.carts.Exists(cart => cart.activeSelf), 600));
		GameObject driving = road.carts.Find(cart => cart.activeSelf);
		// It may have set off while the gulls were awaited.
		float since = Time.time;
		float from = driving.transform.position.x;
		GameHost.RunUntil(() => false, 60);
		// Half a unit for each second of game time, which the game's speed scales.
		float driven = 0.5f * (Time.time - since);
		Assert.InRange(driving.transform.position.x, from + driven - 0.1f, from + driven + 0.05f);
		// The cart's road runs along x at z = 100.
		Assert.Equal(100, driving.transform.position.z, 0.001f);
	}

	[Fact]
	public void TownspeopleAndCowsWalkWhileTheWorldCameraLooksAtThemAndStopWhileItLooksAway()
	{
		UiMain ui = NewGame();
		Transform[] people = TownManager.instance.townIDs["id_name_luebeck"].GetComponent<TownspeopleController>().allTownspeople.Select(p => p.transform).ToArray();
		Transform[] cows = Object.FindObjectsOfType<Animal>().Select(a => a.transform).ToArray();
		System.Collections.Generic.Dictionary<Transform, Vector3> from = null;
		// Records where every townsperson and cow stands, as the base for Walked.
		void Mark() => from = people.Concat(cows).ToDictionary(t => t, t => t.position);
		// True when any member of the group has left the position recorded by the last Mark.
		bool Walked(Transform[] group) => group.Any(t => t.position != from[t]);
		void ZoomTo(string town)
		{
			GameHost.Click(ui.statusBar.showHanseTownsButton);
			// Rows whose private town field is null are skipped by the null-conditional access;
			// the row's zoom button moves the camera to the town.
			GameHost.Click(ui.dropDownList.allItems.First(row => SceneWiring.Get<Town>(row, "town")?.name == town).zoomButton);
		}

		// A new game's camera looks down on Luebeck, the player's home town.
		Mark();
		Assert.True(GameHost.RunUntil(() => Walked(people) && Walked(cows), 1200));
		// While it looks at Nowgorod they end the walk they are on and start no other.
		ZoomTo("id_name_nowgorod");
		// Six hundred frames let the walks under way finish before positions are recorded; for the
		// next 1200 frames nobody may move.
		GameHost.RunUntil(() => false, 600);
		Mark();
		GameHost.RunUntil(() => false, 1200);
		Assert.False(Walked(people) || Walked(cows));
		ZoomTo("id_name_luebeck");
		// Back over Luebeck, people and cows start walking again.
		Assert.True(GameHost.RunUntil(() => Walked(people) && Walked(cows), 1200));
	}
}
