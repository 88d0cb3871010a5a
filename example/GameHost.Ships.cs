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
		Tooltip(shipyard.shipOfferOfferPrefab.GetComponent<TownShipyardBuyItem>().buyButton);
		shipyard.expectedPrefab = Prefab("Host/ExpectedConvoy", typeof(TownPortExpectedItem));
		shipyard.contentShipyard1.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
		TownShipyardRepairItem repair = shipyard.shipRepairItem;
		Tooltip(repair.repairButtonSails);
		Tooltip(repair.repairButtonHull);
		Tooltip(repair.sellButton);
		Tooltip(shipyard.suppliesSettings.currentAmount);
		// The convoy window's five ship slots, the flagship's first.
		ui.convoyMenu.convoyMenuShips = new ConvoyMenuShip[Convoy.MAX_SHIPS_IN_CONVOY];
		for (int i = 0; i < Convoy.MAX_SHIPS_IN_CONVOY; i++)
		{
			ConvoyMenuShip slot = Create<ConvoyMenuShip>("ConvoyMenuShip" + i, ui.convoyMenu.transform);
			slot.id = i;
			slot.convoyMenu = ui.convoyMenu;
			Wire(slot.shipIcon.gameObject.AddComponent<StyledButton>());
			ui.convoyMenu.convoyMenuShips[i] = slot;
		}
		Tooltip(ui.convoyMenu.startRouteButton);
		Tooltip(ui.convoyMenu.pauseRouteButton);
		Tooltip(ui.convoyMenu.suppliesValue);
		foreach (GameObject button in new[] { ui.convoyMenu.splitButton, ui.convoyMenu.mergeButton })
		{
			Wire(button.AddComponent<StyledButton>());
			Tooltip(button.transform);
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
		page.ShowPage();
		return page;
	}

	/// <summary>The open confirmation popup's OK button.</summary>
	public static void ConfirmPopup()
	{
		PopupController popup = Get<PopupController>(Controller<UIPersistentSceneController>(Scenes.UIPersistent), "popupController");
		popup.OnConfirmClick();
	}
}
