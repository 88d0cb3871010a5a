using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>
	/// The town menu's market page as its scene holds it: the filter toggles (all qualities and
	/// categories on, packages of 10), the select-all toggle and the amount slider (up to 100) wired
	/// to the filter's handlers, a scroll view and the row prefab (whose button trades the row) in
	/// each panel, the ship arrows, a switch button over each panel, the kontor's buy buttons,
	/// the header's level arrows and the tab headers.
	/// </summary>
	static void BuildMarketPage(UiMain ui)
	{
		MarketMenuPage page = ui.townMenuController.marketMenu;
		MarketFilters filters = page.marketFilters;
		foreach (string field in new[] { "qualityToggles", "categoryToggles" })
		{
			UnityEngine.UI.Toggle[] toggles = Get<UnityEngine.UI.Toggle[]>(filters, field);
			Array.Resize(ref toggles, 4);
			Set(filters, field, toggles);
			foreach (UnityEngine.UI.Toggle toggle in toggles)
			{
				toggle.isOn = true;
				toggle.onValueChanged.AddListener(on => filters.OnToggleValueChanged());
			}
		}
		Get<UnityEngine.UI.Toggle>(filters, "amount10Toggle").isOn = true;
		// The package toggles are one group: switching one on switches the others off.
		UnityEngine.UI.ToggleGroup packages = filters.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
		foreach (string field in new[] { "amount1Toggle", "amount10Toggle", "amount100Toggle" })
		{
			Get<UnityEngine.UI.Toggle>(filters, field).group = packages;
			Get<UnityEngine.UI.Toggle>(filters, field).onValueChanged.AddListener(on => filters.OnAmountTogglesValueChanged());
		}
		EngineHost.AddPersistentListener(Get<UnityEngine.UI.Toggle>(filters, "selectAllToggle").onValueChanged, filters, "OnToggleAll");
		UnityEngine.UI.Slider amount = Get<UnityEngine.UI.Slider>(filters, "amountSlider");
		amount.maxValue = 100;
		amount.wholeNumbers = true;
		EngineHost.AddPersistentListener(amount.onValueChanged, filters, "OnAmountSliderValueChanged");
		foreach (string field in new[] { "nextShipButton", "previousShipButton" })
		{
			Wire(Get<GameObject>(page, field).AddComponent<StyledButton>());
		}
		Listen(Get<GameObject>(page, "nextShipButton").GetComponent<StyledButton>(), page, "OnNextShipButtonClick");
		Listen(Get<GameObject>(page, "previousShipButton").GetComponent<StyledButton>(), page, "OnPreviousShipButtonClick");
		Listen(Create<StyledButton>("SwitchLeftViewButton", page.transform), page, "OnSwitchLeftViewButtonClick");
		Listen(Create<StyledButton>("SwitchRightViewButton", page.transform), page, "OnSwitchRightViewButtonClick");
		Listen(Get<StyledButton>(page, "buyKontorButtonLeft"), page, "OnBuyKontorButtonClick");
		Listen(Get<StyledButton>(page, "buyKontorButtonRight"), page, "OnBuyKontorButtonClick");
		// The ship window's goods filter: its all toggle sets every filter toggle.
		EngineHost.AddPersistentListener(ui.shipMenu.goodFilter.totalToggle.onValueChanged, ui.shipMenu.goodFilter, "ToggleAllFiltersUI");
		TownMenuController menu = ui.townMenuController;
		Get<StyledButton>(menu, "lastLevel").leftClick.AddListener(() => menu.SetTownLevelID(-1));
		Get<StyledButton>(menu, "nextLevel").leftClick.AddListener(() => menu.SetTownLevelID(1));
		// Each tab's header shows its page when clicked.
		foreach (string tab in new[] { "marketMenu", "councilMenu", "populationMenu", "productionMenu", "questMenu", "shipyardMenu" })
		{
			TabPageController tabPage = Get<TabPageController>(menu, tab);
			StyledButton header = Get<GameObject>(tabPage, "headerBackground").AddComponent<StyledButton>();
			Wire(header);
			Listen(header, tabPage, "ShowPage");
		}
		GameObject row = EngineHost.RegisterPrefab("Host/TownMarketItem", () =>
		{
			GameObject go = Build("TownMarketItem", null, typeof(TownMarketItem));
			Listen(go.GetComponent<TownMarketItem>().button, go.GetComponent<TownMarketItem>(), "BuyProduct");
			go.GetComponent<TownMarketItem>().knownAveragePrice.gameObject.AddComponent<TooltipTrigger>();
			// The row's own tooltip is the good's information.
			Get<TooltipTrigger>(go.GetComponent<TownMarketItem>(), "tooltipTrigger").tooltiptype = ToolTipType.goodinfo;
			return go;
		});
		foreach (MarketItemView view in new[] { page.LeftMarketView, page.RightMarketView })
		{
			Set(view, "itemPrefab", row);
			Get<RectTransform>(view, "scrollView").gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
			// The sort buttons, one group, each giving its sort type (count, price, volume).
			SortingControls sorting = Get<SortingControls>(view, "sortControls");
			StyledButtonGroup sortButtons = sorting.gameObject.AddComponent<StyledButtonGroup>();
			sortButtons.buttons = new StyledButton[3];
			for (int i = 0; i < 3; i++)
			{
				sortButtons.buttons[i] = Create<StyledButton>("Sort" + (SortingControls.SortType)i, sorting.transform);
				sortButtons.buttons[i].lockable = true;
				EngineHost.AddPersistentListener(sortButtons.buttons[i].leftClick, sorting, "OnSortButtonClick", i);
			}
		}
	}

	/// <summary>
	/// The town menu's production page and the production building window as their scene holds
	/// them: a tooltip over each fertility button and resource icon, the fertility buttons and the
	/// alternative chains toggle, the window's apply button, and the chain row prefab with tooltips
	/// on its icons, its two cogs under one holder and its edit and view buttons opening the window.
	/// </summary>
	static void BuildProductionPage(UiMain ui)
	{
		ProductionMenuPage page = ui.GetComponentsInChildren<ProductionMenuPage>(true)[0];
		foreach (string field in new[] { "fertility1", "fertility2" })
		{
			Get<UnityEngine.UI.Image>(page, field).gameObject.AddComponent<TooltipTrigger>();
		}
		TooltipTrigger[] resources = new TooltipTrigger[3];
		for (int i = 0; i < 3; i++)
		{
			resources[i] = Get<UnityEngine.UI.Image[]>(page, "resourceBuilding")[i].gameObject.AddComponent<TooltipTrigger>();
		}
		Set(page, "resourceTooltips", resources);
		Get<StyledButton>(page, "fertility1Button").leftClick.AddListener(() => page.SelectFertility(true));
		Get<StyledButton>(page, "fertility2Button").leftClick.AddListener(() => page.SelectFertility(false));
		EngineHost.AddPersistentListener(Get<UnityEngine.UI.Toggle>(page, "alternativeChains").onValueChanged, page, "ToggleProductionList");
		Listen(ui.productionBuildingWindowController.applyButton, ui.productionBuildingWindowController, "OnApplyClicked");
		GameObject row = EngineHost.RegisterPrefab("Host/TownProductionItem", () =>
		{
			TownProductionItem item = Build("TownProductionItem", null, typeof(TownProductionItem)).GetComponent<TownProductionItem>();
			foreach (UnityEngine.UI.Image icon in new[] { item.productionIcon, item.goodIcon1, item.goodIcon2, item.goodIcon3, item.outputGoodIcon1 })
			{
				icon.gameObject.AddComponent<TooltipTrigger>();
			}
			Transform cogs = NewObject("Cogs", item.transform).transform;
			item.cog1.SetParent(cogs, false);
			item.cog2.SetParent(cogs, false);
			Listen(item.editButton, item, "OnEditButtonClicked");
			Listen(item.viewButton, item, "OnEditButtonClicked");
			return item.gameObject;
		});
		Set(page, "productionItemPrefab", row);
		ui.productionBuildingWindowController.chainPrefab = row;
	}

	public static Town FindTown(string id)
	{
		foreach (Town town in UnityEngine.Object.FindObjectsOfType<Town>())
		{
			if (town.name == id)
			{
				return town;
			}
		}
		return null;
	}

	/// <summary>A click on the town menu's tab of this page.</summary>
	public static void ClickTab(TabPageController page)
	{
		Click(Get<GameObject>(page, "headerBackground").GetComponent<StyledButton>());
	}

	/// <summary>A left click on a town on the map, as the engine's event trigger on it delivers it.</summary>
	public static void ClickTown(Town town)
	{
		town.selectable.OnClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
	}

	/// <summary>The row of this good in the market page's panel that shows this location.</summary>
	public static TownMarketItem MarketRow(MarketItemView.StorageLocation location, goodId id)
	{
		MarketMenuPage page = GameController.instance.ui.townMenuController.marketMenu;
		MarketItemView view = page.LeftMarketView.CurrentLocation == location ? page.LeftMarketView : page.RightMarketView;
		foreach (TownMarketItem row in Get<List<TownMarketItem>>(view, "itemList"))
		{
			if (row.currentGoodId == id && row)
			{
				return row;
			}
		}
		return null;
	}

	/// <summary>A click on a row's trade button.</summary>
	public static void ClickRow(TownMarketItem row)
	{
		Click(row.button);
	}
}
