using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>The UI scene's ship windows: the harbour page's row prefabs and what its widgets carry beside them.</summary>
	static void BuildShipsUI(UiMain ui)
	{
		ShipyardMenuPage shipyard = ui.townMenuController.shipyardMenu;
		shipyard.shipOfferClassPrefab = Prefab("Host/ShipOfferClass", typeof(TownShipyardClassTypeItem));
		shipyard.shipOfferTypePrefab = Prefab("Host/ShipOfferType", typeof(TownShipyardClassTypeItem));
		shipyard.shipOfferOfferPrefab = Prefab("Host/ShipOffer", typeof(TownShipyardBuyItem));
		TownShipyardBuyItem offer = shipyard.shipOfferOfferPrefab.GetComponent<TownShipyardBuyItem>();
		Tooltip(offer.buyButton);
		Listen(offer.buyButton, offer, "ConfirmBuy");
		shipyard.expectedPrefab = Prefab("Host/ExpectedConvoy", typeof(TownPortExpectedItem));
		shipyard.contentShipyard1.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
		TownShipyardRepairItem repair = shipyard.shipRepairItem;
		Tooltip(repair.repairButtonSails);
		Tooltip(repair.repairButtonHull);
		Tooltip(repair.sellButton);
		Listen(repair.repairButtonSails, repair, "RepairShipSails");
		Listen(repair.repairButtonHull, repair, "RepairShipHull");
		Listen(repair.equipButton, repair, "EquipShip");
		Listen(repair.sellButton, repair, "ConfirmSellShip");
		// The arrows through the docked convoys and through the ships of the one shown.
		(GameObject button, UnityEngine.Events.UnityAction click)[] arrows = { (shipyard.leftConvoyButton, () => shipyard.AddConvoyIndex(-1)),
			(shipyard.rightConvoyButton, () => shipyard.AddConvoyIndex(1)), (shipyard.leftShipButton, () => shipyard.AddShipIndex(-1)),
			(shipyard.rightShipButton, () => shipyard.AddShipIndex(1)) };
		foreach (var arrow in arrows)
		{
			StyledButton button = arrow.button.AddComponent<StyledButton>();
			Wire(button);
			button.leftClick.AddListener(arrow.click);
		}
		Tooltip(shipyard.suppliesSettings.currentAmount);
		TownShipyardSupplies supplies = shipyard.suppliesSettings;
		supplies.slider.onValueChanged.AddListener(value => supplies.OnSliderValueChanged());
		supplies.buyButton.leftClick.AddListener(supplies.OnSupplyBought);
		// The convoy window's five ship slots, the flagship's first.
		ui.convoyMenu.convoyMenuShips = new ConvoyMenuShip[Convoy.MAX_SHIPS_IN_CONVOY];
		for (int i = 0; i < Convoy.MAX_SHIPS_IN_CONVOY; i++)
		{
			ConvoyMenuShip slot = Create<ConvoyMenuShip>("ConvoyMenuShip" + i, ui.convoyMenu.transform);
			slot.id = i;
			slot.convoyMenu = ui.convoyMenu;
			StyledButton icon = slot.shipIcon.gameObject.AddComponent<StyledButton>();
			Wire(icon);
			Listen(icon, slot, "SelectShip");
			ui.convoyMenu.convoyMenuShips[i] = slot;
		}
		BuildTradeRouteEditor(ui);
		Tooltip(ui.convoyMenu.startRouteButton);
		Tooltip(ui.convoyMenu.pauseRouteButton);
		Tooltip(ui.convoyMenu.suppliesValue);
		// Split and merge: each mode's button, and the buttons that apply the split and leave merging.
		(GameObject button, string handler)[] modes = { (ui.convoyMenu.splitButton, "ToggleSplitMode"), (ui.convoyMenu.applySplitButton, "ApplySplit"),
			(ui.convoyMenu.mergeButton, "ToggleMergeMode"), (ui.convoyMenu.applyMergeButton, "ToggleMergeMode") };
		foreach (var mode in modes)
		{
			StyledButton button = mode.button.AddComponent<StyledButton>();
			Wire(button);
			Tooltip(button);
			Listen(button, ui.convoyMenu, mode.handler);
		}
		EngineHost.AddPersistentListener(ui.convoyMenu.inputField.onEndEdit, ui.convoyMenu, "SetConvoyName");
		// The window's collapse arrows, the captain's portrait, which shows him, and the button that takes the camera to the convoy.
		(GameObject button, string handler)[] others = { (ui.convoyMenu.collapseUpButton, "Collapse"), (ui.convoyMenu.collapseDownButton, "Collapse"),
			(ui.convoyMenu.commanderImage.gameObject, "ShowCaptainInfos"), (NewObject("ZoomButton", ui.convoyMenu.transform), "ZoomToConvoy") };
		foreach (var other in others)
		{
			StyledButton button = other.button.AddComponent<StyledButton>();
			Wire(button);
			Listen(button, ui.convoyMenu, other.handler);
		}
		foreach (ShipModelTextureDisplay display in new[] { ui.shipModelTextureDisplayMenu, ui.shipModelTextureDisplayHarbor })
		{
			foreach (GameObject model in display.normalShips.Concat(display.boardShips))
			{
				MenuShip menuShip = model.AddComponent<MenuShip>();
				menuShip.sails = Create<SkinnedMeshRenderer>("sails", model.transform).gameObject;
				menuShip.cannonObjects = new GameObject[8];
				for (int i = 0; i < menuShip.cannonObjects.Length; i++)
				{
					menuShip.cannonObjects[i] = Create<Animator>("cannon" + i, model.transform).gameObject;
				}
			}
		}
	}

	/// <summary>
	/// The route editor's lists and pickers with their row prefabs: the route and stop lists' add
	/// buttons; a route row's blocker selects it, its delete button and name field; a stop's delete
	/// and move buttons and its add-action row's buy and sell buttons; a picker row's click; a
	/// convoy row's delete button; the action window's sliders, OK and help buttons; the editor's toggles.
	/// </summary>
	static void BuildTradeRouteEditor(UiMain ui)
	{
		TradingRoutesController editor = ui.tradingRoutesController;
		GameObject routeRow = EngineHost.RegisterPrefab("Host/TradingRouteItem", () =>
		{
			TradingRouteItem item = Build("TradingRouteItem", null, typeof(TradingRouteItem)).GetComponent<TradingRouteItem>();
			Wire(item.blocker.AddComponent<StyledButton>());
			Listen(item.blocker.GetComponent<StyledButton>(), item, "OnItemClick");
			Listen(Create<StyledButton>("DeleteButton", item.transform), item, "OnDeleteButtonClick");
			EngineHost.AddPersistentListener(Get<UnityEngine.UI.InputField>(item, "routeNameText").onEndEdit, item, "OnRename");
			return item.gameObject;
		});
		Set(Get<TradingRouteList>(editor, "tradingRouteList"), "itemPrefab", routeRow);
		Listen(Create<StyledButton>("AddButton", Get<TradingRouteList>(editor, "tradingRouteList").transform), Get<TradingRouteList>(editor, "tradingRouteList"), "OnAddItemClick");
		TradeWaypointList waypoints = Get<TradeWaypointList>(editor, "tradeWaypointList");
		Listen(Create<StyledButton>("AddButton", waypoints.transform), waypoints, "OnAddItemClick");
		GameObject waypointRow = Prefab("Host/TradeWaypointItem", typeof(TradeWaypointItem));
		TradeWaypointItem stop = waypointRow.GetComponent<TradeWaypointItem>();
		Set(stop, "tradeActionPrefab", Prefab("Host/TradeActionItem", typeof(TradeActionItem)));
		Set(stop, "addTradeActionPrefab", EngineHost.RegisterPrefab("Host/AddActionItem", () =>
		{
			AddActionItem item = Build("AddActionItem", null, typeof(AddActionItem)).GetComponent<AddActionItem>();
			Listen(Create<StyledButton>("BuyButton", item.transform), item, "OnAddBuyAction");
			Listen(Create<StyledButton>("SellButton", item.transform), item, "OnAddSellAction");
			return item.gameObject;
		}));
		Listen(Get<StyledButton>(stop, "deleteButton"), stop, "OnDeleteButtonClick");
		Listen(Get<StyledButton>(stop, "buttonMoveUp"), stop, "OnMoveUpClicked");
		Listen(Get<StyledButton>(stop, "buttonMoveDown"), stop, "OnMoveDownClicked");
		Set(waypoints, "itemPrefab", waypointRow);
		Set(Get<TownSelectionDropDown>(waypoints, "townDropDown"), "itemPrefab", ClickableRow<TownDropDownItem>());
		TradeActionWindow actions = Get<TradeActionWindow>(waypoints, "tradeActionWindow");
		// The window's two tabs, market and warehouse.
		Wire(actions.gameObject.AddComponent<TabController>());
		Set(actions, "goodItemPrefab", ClickableRow<GoodSelectionItem>());
		// The amount slider's range as the window's author set it: up to a full hold.
		Get<UnityEngine.UI.Slider>(actions, "amountSlider").maxValue = 500;
		Get<UnityEngine.UI.Slider>(actions, "amountSlider").wholeNumbers = true;
		EngineHost.AddPersistentListener(Get<UnityEngine.UI.Slider>(actions, "amountSlider").onValueChanged, actions, "OnAmountSliderChanged");
		EngineHost.AddPersistentListener(Get<UnityEngine.UI.Slider>(actions, "priceSlider").onValueChanged, actions, "OnPriceSliderChanged");
		Get<UnityEngine.UI.InputField>(actions, "priceInput").text = "0";
		Listen(Create<StyledButton>("OkButton", actions.transform), actions, "OnOkayClick");
		Get<StyledButton>(actions, "buttonHelpBuy").leftClick.AddListener(() => actions.ShowHelpText("id_tut_trade_route_buy"));
		Get<StyledButton>(actions, "buttonHelpSell").leftClick.AddListener(() => actions.ShowHelpText("id_tut_trade_route_sell"));
		TradeConvoyList convoys = Get<TradeConvoyList>(editor, "tradeConvoyList");
		Set(convoys, "tradeConvoyItemPrefab", EngineHost.RegisterPrefab("Host/TradeConvoyItem", () =>
		{
			TradeConvoyItem item = Build("TradeConvoyItem", null, typeof(TradeConvoyItem)).GetComponent<TradeConvoyItem>();
			Listen(Create<StyledButton>("DeleteButton", item.transform), item, "OnDeleteButtonClick");
			return item.gameObject;
		}));
		foreach (var (toggle, handler) in new[] { ("townFireToggle", "OnTownFireToggleChanged"), ("plagueToggle", "OnPlagueToggleChanged"),
			("bannsToggle", "OnBannsToggleChanged"), ("refillToggle", "OnRefillToggleChanged") })
		{
			EngineHost.AddPersistentListener(Get<UnityEngine.UI.Toggle>(editor, toggle).onValueChanged, editor, handler);
		}
		Set(Get<ConvoySelectionDropDown>(convoys, "convoyDropDown"), "itemPrefab", ClickableRow<ConvoyDropDownItem>());
		Tooltip(Get<StyledButton>(editor, "addConvoyButton"));
		Get<StyledButton>(editor, "addConvoyButton").leftClick.AddListener(convoys.OnAddItemClick);
		Get<StyledButton>(editor, "confirmButton").leftClick.AddListener(editor.ConfirmRoute);
		ui.statusBar.editTradeRoutesButton.leftClick.AddListener(editor.ToggleWindowWithConfirmation);
		ui.convoyMenu.startRouteButton.leftClick.AddListener(ui.convoyMenu.ToggleTradingRoute);
		ui.convoyMenu.pauseRouteButton.leftClick.AddListener(ui.convoyMenu.ToggleTradingRoute);
	}

	/// <summary>A picker's row prefab whose button calls the row's OnItemClick.</summary>
	static GameObject ClickableRow<T>() where T : Component
	{
		GameObject row = Prefab("Host/" + typeof(T).Name, typeof(T), typeof(StyledButton));
		Listen(row.GetComponent<StyledButton>(), row.GetComponent<T>(), "OnItemClick");
		return row;
	}

	static void Tooltip(Component c)
	{
		if (c.GetComponent<TooltipTrigger>() == null)
		{
			Wire(c.gameObject.AddComponent<TooltipTrigger>());
		}
	}

	/// <summary>The worldmap's click panel over the sea, which takes move orders.</summary>
	static void BuildShipsWorld(Transform content)
	{
		Create<WorldClickHandler>("WorldClickPanel", content);
		// The click effects, five for the sea and five for the map.
		WorldController world = Create<WorldController>("WorldController", content);
		for (int i = 0; i < world.fxWaterClicks.Length; i++)
		{
			world.fxWaterClicks[i] = NewObject("FxWaterClick" + i, world.transform);
			world.fxWaterClicks[i].SetActive(false);
			world.fxMapClicks[i] = NewObject("FxMapClick" + i, world.transform);
			world.fxMapClicks[i].SetActive(false);
		}
		content.GetComponentInChildren<GameController>().worldController = world;
		// The trade routes' lines over the map, one colour for each route in turn.
		TradeRouteVisualizer routes = Create<TradeRouteVisualizer>("TradeRouteVisualizer", content, wire: false);
		Set(routes, "lineRendererPrefab", Prefab("Host/TradeRouteLine", typeof(LineRenderer)));
		Set(routes, "colors", new[] { Color.red, Color.yellow, Color.green });
	}

	/// <summary>A click on the sea at this point, as the click panel's event trigger delivers it.</summary>
	public static void ClickSea(Vector3 point, bool right = true)
	{
		var data = new PointerEventData(EventSystem.current) { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
		data.pointerPressRaycast = new RaycastResult { worldPosition = point };
		Object.FindObjectOfType<WorldClickHandler>().OnWorldClick(data);
	}

	/// <summary>A left or right click on a world object, delivered to its Selectable as the engine's event trigger does.</summary>
	public static void ClickWorld(Component target, bool right = false)
	{
		var data = new PointerEventData(EventSystem.current) { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
		try
		{
			target.GetComponent<Selectable>().OnClick(data);
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>Clicks the town, which opens its menu, then the harbour tab.</summary>
	public static ShipyardMenuPage OpenShipyard(Town town)
	{
		ClickWorld(town);
		ShipyardMenuPage page = GameController.instance.ui.townMenuController.shipyardMenu;
		ClickTab(page);
		return page;
	}

	/// <summary>The open confirmation popup's OK button.</summary>
	public static void ConfirmPopup()
	{
		Click(Button(Get<PopupController>(Controller<UIPersistentSceneController>(Scenes.UIPersistent), "popupController"), "ConfirmButton"));
	}
}
