/*
 * Drives the game through its own screens to check ships: the shipyard's sales, repairs, cannons,
 * buy-backs and supplies, docking and undocking, splitting and merging convoys, supplies and
 * morale at sea, a family captain, and trade routes. Each test boots the game, starts a new one as
 * Anna and takes the player's convoy, then acts as a player would, clicking buttons, the world map
 * and the sea through GameHost and reading private fields through SceneWiring.Get. Game time
 * passes only inside GameHost.RunUntil, which runs frames until a condition holds or a frame limit
 * is reached, and the tests assert its result. Each click's effect is checked at once, before the
 * next click, so the order of steps matters.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ShipTests : OwnDocuments
{
	readonly ITestOutputHelper output;
	public ShipTests(ITestOutputHelper output) { this.output = output; }

	/// <summary>
	/// Waits up to 600 frames for the main menu without asserting it, so a menu that never shows
	/// fails at StartNewGame instead. The tests assume the returned convoy starts with two ships.
	/// </summary>
	static Convoy NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		return GameHost.PlayerConvoy();
	}

	[Fact]
	public void TheShipyardSellsRepairsEquipsBuysBackAndSupplies()
	{
		Convoy convoy = NewGame();
		PlayerTrader player = convoy.owner;
		// A known balance makes the purchase check exact: after buying, Money must equal 10000
		// minus the frigate's offer price.
		player.Money = 10000;
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		Ship ship = convoy.shipList[0];
		// Damaging hull and sails by 10 gives both repair buttons work to do.
		ship.shipData.hull -= 10;
		ship.shipData.sails -= 10;
		ShipyardMenuPage page = GameHost.OpenShipyard(luebeck);

		// Luebeck offers a frigate, whose shrapnel breaks a crew's morale.
		TownShipyardBuyItem offer = page.contentShipyard1.GetComponentsInChildren<TownShipyardBuyItem>().Single(row => row.offer.type == ShipType.frigate);
		GameHost.Click(offer.buyButton);
		GameHost.ConfirmPopup();
		// The two starting ships plus the frigate make three, with the new ship appended at index
		// 2.
		Assert.Equal(3, convoy.shipList.Count);
		Assert.Equal(ShipType.frigate, convoy.shipList[2].shipData.type);
		Assert.Equal(AmmoType.Shrapnel, convoy.shipList[2].shipData.ammoType);
		Assert.Equal(10000 - offer.offer.price, player.Money);

		// The new ship brought hold space for supplies: buy as many as fit.
		float money = player.Money;
		// Free space is taken before buying; with 300 space and 120 supplies held, 180 are bought
		// and the cost is 180 times pricePerSupply.
		int free = convoy.TotalSupplySpace - (int)convoy.SuppliesTotal;
		page.suppliesSettings.slider.value = page.suppliesSettings.slider.maxValue;
		GameHost.Click(page.suppliesSettings.buyButton);
		Assert.Equal(convoy.TotalSupplySpace, convoy.SuppliesTotal);
		Assert.Equal(money - free * GameController.instance.generalConfig.pricePerSupply, player.Money);

		// The first ship, shown first: its sails, then its hull, then cannons.
		money = player.Money;
		// The repair price is read before the clicks, because it depends on the damage the repairs
		// remove.
		int repair = luebeck.GetTownSpecificRepairPriceSails(ship) + luebeck.GetTownSpecificRepairPriceHull(ship);
		GameHost.Click(page.shipRepairItem.repairButtonSails);
		GameHost.Click(page.shipRepairItem.repairButtonHull);
		Assert.Equal(ship.shipData.maxHull, ship.shipData.hull);
		Assert.Equal(ship.shipData.maxSails, ship.shipData.sails);
		Assert.Equal(money - repair, player.Money);

		int cannons = ship.shipData.cannons;
		money = player.Money;
		GameHost.Click(page.shipRepairItem.equipButton);
		// The test expects a package of up to six cannons, capped at maxCannons: a ship with 10 of
		// 12 ends at 12.
		Assert.Equal(Mathf.Min(cannons + 6, ship.shipData.maxCannons), ship.shipData.cannons);
		Assert.Equal(money - luebeck.GetTownSpecificPriceForCannonPackage(ship), player.Money);

		// The arrow to the third ship, which is sold back.
		Ship sold = convoy.shipList[2];
		// Two clicks on the right arrow move the page from the first ship to the third, the
		// frigate at index 2.
		GameHost.Click(page.rightShipButton.GetComponent<StyledButton>());
		GameHost.Click(page.rightShipButton.GetComponent<StyledButton>());
		money = player.Money;
		// The sell price is read while the ship still belongs to the convoy.
		int price = luebeck.GetTownSpecificSellPriceForShip(sold);
		GameHost.Click(page.shipRepairItem.sellButton);
		GameHost.ConfirmPopup();
		Assert.Equal(2, convoy.shipList.Count);
		Assert.DoesNotContain(sold, convoy.shipList);
		Assert.Equal(money + price, player.Money);
	}

	[Fact]
	public void WithoutTheMoneyBuyingAndRepairingAreRefused()
	{
		Convoy convoy = NewGame();
		PlayerTrader player = convoy.owner;
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		// With only 100 money, each order below is expected to be refused; the checks then show
		// nothing changed, neither fleet, hull nor money.
		player.Money = 100;

		Assert.Null(luebeck.BuyShip(player, luebeck.offerList[0], convoy));
		Assert.Equal(2, convoy.shipList.Count);

		Ship ship = convoy.shipList[0];
		// A hull of 1 makes a repair due, so an unchanged hull shows the refusal.
		ship.shipData.hull = 1;
		luebeck.RepairShipHull(player, ship);
		luebeck.EquipShip(player, ship);
		Assert.Equal(1, ship.shipData.hull);
		Assert.Equal(100, player.Money);
	}

	/// <summary>Hamburg has the plague, which every ship that docks there catches.</summary>
	[Fact]
	public void AConvoySailsToAPlagueTownDocksCatchingItAndUndocksToTheSea()
	{
		Convoy convoy = NewGame();
		Town hamburg = GameHost.FindTown("id_name_hamburg");
		GameController.instance.generalConfig.chanceToInfectShip = 100;
		EventController.instance.StartEvent(hamburg, EventController.EventType.ET_PLAGUE);
		GameHost.ClickWorld(convoy);
		// A right-click on the town orders the convoy there; it sails first, so it is not docked
		// yet but has Hamburg as its docking target.
		GameHost.ClickWorld(hamburg, right: true);
		Assert.False(convoy.docked);
		Assert.Equal(hamburg, convoy.DockingTarget);

		Assert.True(GameHost.RunUntil(() => convoy.docked, 600));
		Assert.True(Vector3.Distance(convoy.transform.position, hamburg.pierPosition) < convoy.dockingDistance);
		Assert.All(convoy.shipList, ship => Assert.Contains(ship, hamburg.market.shipsInHarborList));
		Assert.All(convoy.shipList, ship => Assert.True(ship.hasPlague));

		// A point 40 units south of Hamburg's pier, out at sea.
		Vector3 sea = hamburg.pierPosition + new Vector3(0, 0, -40);
		GameHost.ClickSea(sea);
		// Undocking takes effect on the click itself, before any frame runs, and the harbour list
		// is emptied of the convoy's ships.
		Assert.False(convoy.docked);
		Assert.Empty(convoy.shipList.Where(ship => hamburg.market.shipsInHarborList.Contains(ship)));
		Assert.Equal(sea, convoy.Destination);
		Assert.False(convoy.docked);
	}

	[Fact]
	public void ConvoysSplitAndMergeInTheConvoyWindow()
	{
		Convoy convoy = NewGame();
		ConvoyMenu menu = GameController.instance.ui.convoyMenu;
		GameHost.ClickWorld(convoy);
		GameHost.TypeText(menu.inputField, "Hansa");
		Assert.Equal("Hansa", convoy.name);
		// The collapse buttons swap: each click shows the other one.
		GameHost.Click(menu.collapseDownButton.GetComponent<StyledButton>());
		Assert.True(menu.collapseUpButton.activeSelf);
		GameHost.Click(menu.collapseUpButton.GetComponent<StyledButton>());
		Assert.True(menu.collapseDownButton.activeSelf);
		GameHost.Click(GameHost.Button(menu, "ZoomButton"));
		Assert.Equal(convoy.transform, SceneWiring.Get<Transform>(CameraController.instance, "toFollow"));

		Ship second = convoy.shipList[1];
		// In split mode the second ship's icon is selected and the split applied, which moves that
		// ship into a new convoy of its own.
		GameHost.Click(menu.splitButton.GetComponent<StyledButton>());
		GameHost.Click(menu.convoyMenuShips[1].shipIcon.GetComponent<StyledButton>());
		GameHost.Click(menu.applySplitButton.GetComponent<StyledButton>());
		Assert.Equal(2, GameController.instance.playerFleet.Count);
		Convoy child = GameController.instance.playerFleet.Single(c => c != convoy);
		Assert.Equal(new[] { second }, child.shipList);
		Assert.Single(convoy.shipList);

		// In merge mode a click on the other convoy joins it back; the fleet is checked after one
		// more frame.
		GameHost.Click(menu.mergeButton.GetComponent<StyledButton>());
		GameHost.ClickWorld(child);
		GameHost.Frame();
		Assert.Single(GameController.instance.playerFleet);
		Assert.Equal(2, convoy.shipList.Count);
		Assert.Contains(second, convoy.shipList);
	}

	[Fact]
	public void SuppliesAreUsedEveryTenDaysAtSea()
	{
		Convoy convoy = NewGame();
		GameHost.ClickWorld(convoy);
		// The convoy is selected first, because SailsTenDaysUsing sends out the selected convoy.
		SailsTenDaysUsing(convoy, convoy.TotalSupplyConsumptionPerDay);
	}

	/// <summary>The selected convoy is sent out to sea; its first use of supplies is ten days at the given rate.</summary>
	static void SailsTenDaysUsing(Convoy convoy, float perDay)
	{
		// A point 300 units south, far enough that the convoy stays at sea through the first use
		// of supplies.
		GameHost.ClickSea(convoy.transform.position + new Vector3(0, 0, -300));
		float before = convoy.SuppliesTotal;
		// Waits up to 400 frames for the first drop; it must be ten days' use, so at 2.5 a day the
		// supplies fall by exactly 25, within 0.001.
		Assert.True(GameHost.RunUntil(() => convoy.SuppliesTotal < before, 400));
		Assert.Equal(before - 10 * perDay, convoy.SuppliesTotal, 0.001f);
	}

	/// <summary>The route editor opened from the status bar with a new route calling at these towns in turn.</summary>
	static TradingRoute NewRoute(params Town[] towns)
	{
		TradingRoutesController editor = GameController.instance.ui.tradingRoutesController;
		GameHost.Click(StatusBar.instance.editTradeRoutesButton);
		// The new route is added in the route list and becomes the editor's selected route, which
		// is returned at the end.
		GameHost.Click(GameHost.Button(SceneWiring.Get<TradingRouteList>(editor, "tradingRouteList"), "AddButton"));
		TradeWaypointList stops = SceneWiring.Get<TradeWaypointList>(editor, "tradeWaypointList");
		foreach (Town town in towns)
		{
			GameHost.Click(GameHost.Button(stops, "AddButton"));
			// The town list is searched including inactive rows, and the row for the wanted town
			// is clicked.
			GameHost.Click(stops.GetComponentsInChildren<TownDropDownItem>(true).Single(item => item.Town == town).GetComponent<StyledButton>());
		}
		return editor.SelectedRoute;
	}

	[Fact]
	public void AConvoyFollowsItsTradeRouteBuyingAndSellingUntilPaused()
	{
		Convoy convoy = NewGame();
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		Town hamburg = GameHost.FindTown("id_name_hamburg");
		TradingRoutesController editor = GameController.instance.ui.tradingRoutesController;
		TradeWaypointList stops = SceneWiring.Get<TradeWaypointList>(editor, "tradeWaypointList");
		TradeActionWindow window = SceneWiring.Get<TradeActionWindow>(stops, "tradeActionWindow");
		// Both stops pick the good Luebeck holds most of, so the good kept from the loop is the
		// same for the buy and the sell.
		goodId good = default(goodId);
		foreach (TradeWaypoint stop in NewRoute(luebeck, hamburg).Waypoints)
		{
			AddActionItem add = stop.UIItem.GetComponentsInChildren<AddActionItem>(true).Single();
			// The Luebeck stop gets a buy order, the Hamburg stop a sell order.
			GameHost.Click(GameHost.Button(add, stop.Destination == luebeck ? "BuyButton" : "SellButton"));
			GoodSelectionItem row = window.GetComponentsInChildren<GoodSelectionItem>(true)
				.OrderByDescending(item => luebeck.market.stocklist[item.GetGoodId()].count).First();
			good = row.GetGoodId();
			GameHost.Click(row.GetComponent<StyledButton>());
			// The slider is set directly; the text check shows the window follows it.
			SceneWiring.Get<UnityEngine.UI.Slider>(window, "amountSlider").value = 20;
			Assert.Equal("20", SceneWiring.Get<UnityEngine.UI.Text>(window, "amountText").text);
			if (stop.Destination == luebeck)
			{
				// The help for buying, and a price up to the slider's end.
				GameHost.Click(SceneWiring.Get<StyledButton>(window, "buttonHelpBuy"));
				Assert.Equal("id_tut_trade_route_buy", SceneWiring.Get<TutorialHelpText>(window, "helpText").content.key);
				UnityEngine.UI.Slider price = SceneWiring.Get<UnityEngine.UI.Slider>(window, "priceSlider");
				// The highest allowed price, which the check after the loop expects above
				// Luebeck's current buying price.
				price.value = price.maxValue;
			}
			else
			{
				// Stored as the sell action's maxPrice of 1, as the check after the loop shows.
				GameHost.TypeText(SceneWiring.Get<UnityEngine.UI.InputField>(window, "priceInput"), "1");
			}
			GameHost.Click(GameHost.Button(window, "OkButton"));
		}
		Assert.True(editor.SelectedRoute.Waypoints[0].TradeActions.Single().maxPrice > luebeck.GetBuyPriceFor(convoy.owner, good).finalPrice);
		Assert.Equal(1, editor.SelectedRoute.Waypoints[1].TradeActions.Single().maxPrice);
		// The families' convoys in Luebeck may buy the same good on the day this one does: the market holds more than every hold takes.
		luebeck.market.stocklist[good].count += TradeTests.ConvoysFreeHold();
		TradeConvoyList convoys = SceneWiring.Get<TradeConvoyList>(editor, "tradeConvoyList");
		// The only convoy is added from the drop-down, the route confirmed, and the status bar
		// button then closes the editor.
		GameHost.Click(SceneWiring.Get<StyledButton>(editor, "addConvoyButton"));
		GameHost.Click(convoys.GetComponentsInChildren<ConvoyDropDownItem>(true).Single().GetComponent<StyledButton>());
		GameHost.Click(SceneWiring.Get<StyledButton>(editor, "confirmButton"));
		GameHost.Click(StatusBar.instance.editTradeRoutesButton);
		Assert.False(editor.IsOpen);

		GameHost.ClickWorld(convoy);
		ConvoyMenu menu = GameController.instance.ui.convoyMenu;
		GameHost.Click(menu.startRouteButton);
		Assert.True(convoy.followTradingRoute);
		// Docking in Hamburg means the Luebeck stop and its buying are done.
		Assert.True(GameHost.RunUntil(() => convoy.docked && convoy.DockingTarget == hamburg, 3000));
		int cargo = convoy.shipList.Sum(ship => ship.storage.storageRoom.ContainsKey(good) ? ship.storage.storageRoom[good].count : 0);
		// Up to the twenty ordered: the market sells no more than it holds on the day the convoy buys.
		Assert.InRange(cargo, 1, 20);
		// After the convoy leaves Hamburg, the good must be sold off completely.
		Assert.True(GameHost.RunUntil(() => !convoy.docked, 1200));
		cargo = convoy.shipList.Sum(ship => ship.storage.storageRoom.ContainsKey(good) ? ship.storage.storageRoom[good].count : 0);
		Assert.Equal(0, cargo);

		// Pausing halts the convoy where it is, its destination becoming its own position;
		// restarting heads for the first stop, Luebeck.
		GameHost.Click(menu.pauseRouteButton);
		Assert.False(convoy.followTradingRoute);
		Assert.Equal(convoy.transform.position, convoy.Destination);
		GameHost.Click(menu.startRouteButton);
		Assert.True(convoy.followTradingRoute);
		Assert.Equal(luebeck, convoy.DockingTarget);
	}

	[Fact]
	public void TheRouteEditorReordersAndDeletesStopsAndConvoysSetsTheRoutesRulesRenamesAndDeletesIt()
	{
		Convoy convoy = NewGame();
		Town[] towns = { GameHost.FindTown("id_name_luebeck"), GameHost.FindTown("id_name_hamburg"), GameHost.FindTown("id_name_kopenhagen") };
		TradingRoutesController editor = GameController.instance.ui.tradingRoutesController;
		TradingRoute route = NewRoute(towns);
		// The row is looked up again each time, since moving stops changes which waypoint sits at
		// each index.
		TradeWaypointItem Stop(int i) => route.Waypoints[i].UIItem;
		// Moving the second stop up swaps the first two; moving the new first stop down swaps them
		// back.
		GameHost.Click(SceneWiring.Get<StyledButton>(Stop(1), "buttonMoveUp"));
		Assert.Equal(new[] { towns[1], towns[0], towns[2] }, route.Waypoints.Select(w => w.Destination));
		GameHost.Click(SceneWiring.Get<StyledButton>(Stop(0), "buttonMoveDown"));
		Assert.Equal(towns, route.Waypoints.Select(w => w.Destination));
		GameHost.Click(SceneWiring.Get<StyledButton>(Stop(2), "deleteButton"));
		Assert.Equal(towns.Take(2), route.Waypoints.Select(w => w.Destination));

		TradeConvoyList convoys = SceneWiring.Get<TradeConvoyList>(editor, "tradeConvoyList");
		GameHost.Click(SceneWiring.Get<StyledButton>(editor, "addConvoyButton"));
		GameHost.Click(convoys.GetComponentsInChildren<ConvoyDropDownItem>(true).Single().GetComponent<StyledButton>());
		Assert.Equal(new[] { convoy }, route.Convoys);
		GameHost.Click(GameHost.Button(convoys, "DeleteButton"));
		Assert.Empty(route.Convoys);

		// Each rule's toggle turned over.
		string[] toggles = { "townFireToggle", "plagueToggle", "bannsToggle", "refillToggle" };
		// The flags are listed in the same order as the toggle names, so each toggle turned over
		// must invert its own flag.
		bool[] Rules() => new[] { route.skipWhenBurning, route.skipWhenPlague, route.skipBanns, route.refillProvisions };
		bool[] before = Rules();
		foreach (string toggle in toggles)
		{
			SceneWiring.Get<UnityEngine.UI.Toggle>(editor, toggle).isOn = !SceneWiring.Get<UnityEngine.UI.Toggle>(editor, toggle).isOn;
		}
		Assert.Equal(before.Select(rule => !rule), Rules());

		// The route's row: a new name typed in, then its delete button and the popup's OK.
		GameHost.TypeText(SceneWiring.Get<UnityEngine.UI.InputField>(route.UIItem, "routeNameText"), "Salt");
		Assert.Equal("Salt", route.RouteName);
		GameHost.Click(GameHost.Button(route.UIItem, "DeleteButton"));
		GameHost.ConfirmPopup();
		Assert.Empty(convoy.owner.TradingRoutes);
		Assert.Null(editor.SelectedRoute);
	}

	[Fact]
	public void WithoutSuppliesMoraleFallsAndTheCrewMutiniesUntilResupplied()
	{
		Convoy convoy = NewGame();
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		GameHost.ClickWorld(convoy);
		GameHost.ClickSea(convoy.transform.position + new Vector3(0, 0, -300));
		// Days of supplies left at the current rate, rounded up; the frame limit allows 30 frames
		// for each of them plus ten more days.
		int days = Mathf.CeilToInt(convoy.SuppliesTotal / convoy.TotalSupplyConsumptionPerDay);
		Assert.True(GameHost.RunUntil(() => convoy.isMutinying, 30 * (days + 10)));
		Assert.All(convoy.shipList, ship => Assert.Equal(0, ship.shipData.moral));
		Assert.Equal(0, convoy.SuppliesTotal);
		Assert.True(SceneWiring.Get<MutinyIconController>(convoy, "mutinyIconController").mutinyImage.activeSelf);
		// The crew takes the convoy to the closest town it knows.
		Assert.Equal(luebeck, convoy.DockingTarget);
		Assert.True(GameHost.RunUntil(() => convoy.docked, 1200));
		Assert.True(convoy.isMutinying);

		ShipyardMenuPage page = GameHost.OpenShipyard(luebeck);
		// Filling the supplies to the slider's maximum ends the mutiny and hides its icon.
		page.suppliesSettings.slider.value = page.suppliesSettings.slider.maxValue;
		GameHost.Click(page.suppliesSettings.buyButton);
		Assert.False(convoy.isMutinying);
		Assert.False(SceneWiring.Get<MutinyIconController>(convoy, "mutinyIconController").mutinyImage.activeSelf);
	}

	[Fact]
	public void ACaptainNamedFromTheFamilyCommandsTheConvoyAndHisTraitChangesSupplyUse()
	{
		Convoy convoy = NewGame();
		ConvoyMenu menu = GameController.instance.ui.convoyMenu;
		IndividualDetailView view = GameController.instance.ui.individualView;
		Individual anna = GameController.instance.playerFamily.paterfamilias;
		// The test rests on the founder having the Inventive trait from the start.
		Assert.True(anna.HasTrait(Trait.Inventive));
		GameHost.ClickWorld(convoy);
		// The view is opened in code for the founder, and the single job row, the selected convoy,
		// makes him its captain.
		view.Init(anna);
		GameHost.Click(view.setAsCaptian);
		GameHost.Click(view.jobScreen.listParent.GetComponentsInChildren<JobListItem>().Single().GetComponent<StyledButton>());
		Assert.Same(anna, convoy.FlagShip.Captain);
		Assert.Equal(anna.name, menu.commanderName.text);
		Assert.True(menu.additionalDays.enabled);
		// The extra days shown are the difference the captain's buff makes to how long the
		// supplies last.
		Assert.Contains("+ " + (convoy.NumDaysSupplySufficient - convoy.NumDaysSupplySufficientWithoutCaptainBuff), menu.additionalDays.text);
		// Closed, the captain's view opens again from his portrait in the convoy window.
		view.CloseWindow();
		GameHost.Click(menu.commanderImage.GetComponent<StyledButton>());
		Assert.True(view.IsOpen);

		// An inventive captain stretches the supplies at sea.
		float perDay = convoy.TotalSupplyConsumptionPerDayWithoutCaptainBuff * GameController.instance.familyConfig.inventiveMultiplier;
		Assert.True(perDay < convoy.TotalSupplyConsumptionPerDayWithoutCaptainBuff);
		SailsTenDaysUsing(convoy, perDay);
	}

	[Fact]
	public void ARouteOrderOverItsPriceLimitWaitsOutTheStayAndTheConvoyMovesOn()
	{
		Convoy convoy = NewGame();
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		Town hamburg = GameHost.FindTown("id_name_hamburg");
		// Without a route the start button does nothing.
		convoy.ToggleTradingRoute();
		Assert.False(convoy.followTradingRoute);

		// The good Luebeck holds most of, so the order fails by price, not for want of stock.
		goodId good = luebeck.market.stocklist.Values.OrderByDescending(g => g.count).First().mGoodID;
		var route = new TradingRoute();
		foreach (Town town in new[] { luebeck, hamburg })
		{
			route.Waypoints.Add(new TradeWaypoint { Destination = town });
		}
		float price = luebeck.GetBuyPriceFor(convoy.owner, good).finalPrice;
		// A limit of half the current price, so the buy order cannot be met.
		route.Waypoints[0].TradeActions.Add(new TradeAction { good = good, actionType = TradeAction.ActionType.Buy, amount = 10, maxPrice = price / 2 });
		route.Convoys.Add(convoy);
		// The route is built in code rather than in the editor and given to the convoy, then
		// started.
		convoy.SetTradingRoute(route);
		convoy.ToggleTradingRoute();
		Assert.True(GameHost.RunUntil(() => convoy.docked, 60));
		float money = convoy.owner.Money;
		int days = 0;
		// Days are counted from the docking on, so only the stay at the first stop is counted.
		GameController.instance.nextDayHandler += () => days++;
		Assert.True(GameHost.RunUntil(() => !convoy.docked, 600));
		// The convoy stays exactly numDaysToStayDockedOnTradeRoute days, then moves on to Hamburg
		// with its money unchanged and none of the good aboard.
		Assert.Equal(convoy.numDaysToStayDockedOnTradeRoute, days);
		Assert.Equal(hamburg, convoy.DockingTarget);
		Assert.Equal(money, convoy.owner.Money);
		Assert.DoesNotContain(convoy.shipList, ship => ship.storage.storageRoom.ContainsKey(good) && ship.storage.storageRoom[good].count > 0);
	}
}
