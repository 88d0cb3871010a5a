using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Place = MarketItemView.StorageLocation;

/// <summary>Trading at a town market, prices, the town's month and spoiling, as the host runs them.</summary>
public class TradeTests : OwnDocuments
{
	static readonly goodId Beer = 8u;
	static readonly goodId Herring = 5u;
	static readonly goodId Wood = 30u;
	static readonly goodId Flax = 21u;

	static PlayerTrader Player => GameController.instance.ControlledPlayer;

	/// <summary>A new game; the player's convoy lies docked at Luebeck.</summary>
	static Town StartInLuebeck()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		// The game's councils start on the engine's next frame.
		GameHost.Frame();
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		// The market holds wood for the trades below, whatever the six months before the start made.
		luebeck.market.stocklist[Wood].count += 10;
		return luebeck;
	}

	static int Count(StorageRoom storage, goodId id)
	{
		return storage.storageRoom.ContainsKey(id) ? storage.storageRoom[id].count : 0;
	}

	/// <summary>What the convoys of all families can still load: a market given this much more keeps its stock whatever they buy.</summary>
	internal static int ConvoysFreeHold()
	{
		return GameController.instance.nonPirateConvoys.Sum(other => other.shipList.Sum(ship => ship.storage.FreeWeight));
	}

	static goodId MostStocked(Town town)
	{
		goodId good = goodId.none;
		foreach (MarketGood offered in town.market.stocklist.Values)
		{
			if (good == goodId.none || offered.count > town.market.stocklist[good].count)
			{
				good = (goodId)offered.mGoodID;
			}
		}
		return good;
	}

	static float Standing(Town town)
	{
		Diplomacy diplomacy = town.Council.CouncilTownData.CouncilDiplomacy;
		return diplomacy.GetStanding(factions.hanse) * 100 + diplomacy.GetSubStanding(factions.hanse);
	}

	[Fact]
	public void TheMarketsSortButtonOrdersTheRowsByCountUpThenDown()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		MarketItemView market = GameController.instance.ui.townMenuController.marketMenu.LeftMarketView;
		StyledButton count = SceneWiring.Get<SortingControls>(market, "sortControls").GetComponent<StyledButtonGroup>().buttons[0];
		Func<int[]> counts = () => SceneWiring.Get<List<TownMarketItem>>(market, "itemList").Select(row => luebeck.market.stocklist[row.currentGoodId].count).ToArray();

		GameHost.Click(count);
		Assert.Equal(counts().OrderBy(c => c), counts());
		GameHost.Click(count);
		Assert.Equal(counts().OrderByDescending(c => c), counts());
		Assert.NotEqual(counts().OrderBy(c => c), counts());
	}

	[Fact]
	public void BuyAndSellAtTheMarketWithTheDockedConvoyAndTheKontor()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		MarketMenuPage page = GameController.instance.ui.townMenuController.marketMenu;
		Assert.Equal(Place.Market, page.LeftMarketView.CurrentLocation);
		Assert.Equal(Place.Ship, page.RightMarketView.CurrentLocation);
		int stock = luebeck.market.stocklist[Wood].count;
		float buyPrice = luebeck.GetBuyPriceFor(Player, Wood).finalPrice;
		float standing = Standing(luebeck);

		// Packages of 10: the market row buys onto the ship, the ship row sells back.
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Wood));
		Assert.Equal(stock - 10, luebeck.market.stocklist[Wood].count);
		Assert.Equal(10, Count(page.CurrentShip.storage, Wood));
		Assert.Equal(5000 - 10 * buyPrice, Player.Money, 0.05f);
		Assert.True(Standing(luebeck) > standing);

		float money = Player.Money;
		float sellPrice = luebeck.GetSellPriceFor(Player, Wood).finalPrice;
		GameHost.ClickRow(GameHost.MarketRow(Place.Ship, Wood));
		Assert.Equal(0, Count(page.CurrentShip.storage, Wood));
		Assert.Equal(stock, luebeck.market.stocklist[Wood].count);
		Assert.Equal(money + 10 * sellPrice, Player.Money, 0.05f);

		// The arrows step through the docked ships.
		Ship first = page.CurrentShip;
		GameHost.Click(GameHost.Button(page, "nextShipButton"));
		Assert.NotSame(first, page.CurrentShip);
		GameHost.Click(GameHost.Button(page, "previousShipButton"));
		Assert.Same(first, page.CurrentShip);

		// The kontor shown in the right panel, with its buy button; a kontor for 2500 from it, then the market row buys into it.
		GameHost.Click(GameHost.Button(page, "SwitchRightViewButton"));
		Assert.Equal(Place.Kontor, page.RightMarketView.CurrentLocation);
		StyledButton buyKontor = SceneWiring.Get<StyledButton>(page, "buyKontorButtonRight");
		Assert.True(buyKontor.gameObject.activeSelf);
		GameHost.Click(buyKontor);
		Assert.False(buyKontor.gameObject.activeSelf);
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Wood));
		Assert.Contains(luebeck, GameController.instance.playerFamily.townsWithKontor);
		Assert.Equal(10, Count(luebeck.kontorStorages[GameController.instance.playerFamily], Wood));
		Assert.Equal(money + 10 * sellPrice - 2500 - 10 * buyPrice, Player.Money, 0.05f);
	}

	[Fact]
	public void MoneyAndTheHoldLimitWhatIsBought()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		MarketMenuPage page = GameController.instance.ui.townMenuController.marketMenu;
		float price = luebeck.GetBuyPriceFor(Player, Wood).finalPrice;

		// Money for three and a half loads of wood: a package of 10 buys 3; then not even one, and the row refuses the click.
		Player.Money = 3.5f * price;
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Wood));
		Assert.Equal(3, Count(page.CurrentShip.storage, Wood));
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Wood));
		Assert.Equal(3, Count(page.CurrentShip.storage, Wood));
		Assert.Equal(0.5f * price, Player.Money, 0.01f);

		// Packages of 100 wood (volume 2 each), the amount slider's end: only what the hold's free volume takes is bought and paid.
		Player.Money = 5000;
		SceneWiring.Get<UnityEngine.UI.Slider>(page.marketFilters, "amountSlider").value = 100;
		Assert.Equal(100, page.marketFilters.Amount);
		int fits = (int)(page.CurrentShip.storage.FreeVolume / 2);
		// The market holds more than a package, whatever it started with.
		luebeck.market.stocklist[Wood].count += 100;
		int stock = luebeck.market.stocklist[Wood].count;
		Assert.True(fits < 100 && fits < stock);
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Wood));
		Assert.Equal(3 + fits, Count(page.CurrentShip.storage, Wood));
		Assert.Equal(stock - fits, luebeck.market.stocklist[Wood].count);
		Assert.Equal(0, page.CurrentShip.storage.GetMaximumStoreAmount(Wood));
	}

	[Fact]
	public void TheFiltersHideACategoryAndSelectAllShowsEveryGoodAgain()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		MarketFilters filters = GameController.instance.ui.townMenuController.marketMenu.marketFilters;
		UnityEngine.UI.Toggle all = SceneWiring.Get<UnityEngine.UI.Toggle>(filters, "selectAllToggle");
		Assert.True(all.isOn);

		// The toggles' order: clothing, nutrition, utility, other goods.
		goodCategory wood = GameController.instance.mBaseGoods[Wood].category;
		SceneWiring.Get<UnityEngine.UI.Toggle[]>(filters, "categoryToggles")[Array.IndexOf(new[] { goodCategory.clothing, goodCategory.nutrition, goodCategory.utility, goodCategory.none }, wood)].isOn = false;
		Assert.False(all.isOn);
		Assert.Equal(3, filters.Categories.Count);
		Assert.Null(GameHost.MarketRow(Place.Market, Wood));

		all.isOn = true;
		Assert.Equal(4, filters.Categories.Count);
		Assert.NotNull(GameHost.MarketRow(Place.Market, Wood));
	}

	[Fact]
	public void ACouncilsCustomsAddTheirCostGoToItsTreasuryAndItsBanRefusesTheTrade()
	{
		StartInLuebeck();
		Town kopenhagen = GameHost.FindTown("id_name_kopenhagen");
		FactionCouncil danes = (FactionCouncil)CouncilManager.instance.GetCouncil(factions.danmark);
		goodId good = MostStocked(kopenhagen);
		// The market holds the 10 bought below, whatever the six months before the start made.
		kopenhagen.market.stocklist[good].count += 10;
		Individual captain = GameController.instance.playerFamily.paterfamilias;

		danes.AddCouncilAction(new CustomBuy(good, factions.hanse, factions.danmark, 0.15f));
		PriceInfoBuy customs = kopenhagen.GetBuyPriceFor(Player, good);
		Assert.Equal((float)Math.Round(customs.basicPrice * 1.15f, 2), customs.finalPrice);
		float townMoney = kopenhagen.Trader.Money;
		float treasury = danes.CouncilFactionData.Money;
		TradeInformation bought = kopenhagen.BuyGood(Player, good, 10, captain);
		Assert.Equal(10, bought.count);
		Assert.Equal(5000 - 10 * customs.finalPrice, Player.Money, 0.05f);
		Assert.Equal(townMoney + 10 * customs.basicPrice, kopenhagen.Trader.Money, 0.05f);
		Assert.Equal(treasury + 10 * (customs.finalPrice - customs.basicPrice), danes.CouncilFactionData.Money, 0.05f);
		// Customs on a sale are kept back from the seller and go to the council as well.
		danes.AddCouncilAction(new CustomSell(good, factions.hanse, factions.danmark, 0.15f));
		PriceInfoSell sale = kopenhagen.GetSellPriceFor(Player, good);
		treasury = danes.CouncilFactionData.Money;
		kopenhagen.SellGood(Player, good, 10, captain, customs.finalPrice);
		Assert.Equal(treasury + 10 * (sale.basicPrice - sale.finalPrice), danes.CouncilFactionData.Money, 0.05f);

		danes.AddCouncilAction(new TradeBanBuy(good, factions.hanse, factions.danmark));
		int stock = kopenhagen.market.stocklist[good].count;
		float money = Player.Money;
		Assert.True(kopenhagen.GetBuyPriceFor(Player, good).banned);
		Assert.False(kopenhagen.CanBuy(Player, good));
		Assert.Equal(0, kopenhagen.BuyGood(Player, good, 10, captain).count);
		Assert.Equal(stock, kopenhagen.market.stocklist[good].count);
		Assert.Equal(money, Player.Money);
		// The ban is aimed at the Hanse: the town's own traders still buy.
		Assert.True(kopenhagen.CanBuy(kopenhagen.Trader, good));

		danes.AddCouncilAction(new TradeBanSell(good, factions.hanse, factions.danmark));
		Assert.True(kopenhagen.GetSellPriceFor(Player, good).banned);
		Assert.False(kopenhagen.CanSell(Player, good, GameHost.FindTown("id_name_luebeck")));
	}

	/// <summary>Sends the player's convoy to the town; what the player's money lost in the frame it docked.</summary>
	static float Docking(Town town)
	{
		Convoy convoy = GameHost.PlayerConvoy();
		GameHost.ClickWorld(convoy);
		GameHost.ClickWorld(town, right: true);
		float before = Player.Money;
		Assert.True(GameHost.RunUntil(() => { if (!convoy.docked) before = Player.Money; return convoy.docked; }, 3000));
		return before - Player.Money;
	}

	[Fact]
	public void DockingCostsTheTownsBerthageUnlessItsPrivilegesFreeTheHanse()
	{
		StartInLuebeck();
		// Hamburg frees the Hanse's ships of berthage; Kopenhagen does not, and takes its fee for each ship.
		Assert.Equal(0, Docking(GameHost.FindTown("id_name_hamburg")));
		Town kopenhagen = GameHost.FindTown("id_name_kopenhagen");
		float cost = Docking(kopenhagen);
		Assert.True(cost > 0);
		Assert.Equal(kopenhagen.berthageFee * GameHost.PlayerConvoy().shipList.Count, cost, 0.01f);
	}

	[Fact]
	public void BuyPricesFallWithStockAndSellPricesLieBelowThem()
	{
		Town luebeck = StartInLuebeck();
		MarketGood wood = luebeck.market.stocklist[Wood];
		int stock = wood.count;
		var calculation = new SimpleMarketPriceCalculation();

		wood.count = 0;
		UnityEngine.Random.InitState(7);
		calculation.CalculatePrice(luebeck, wood, out float scarceBuy, out float scarceSell);
		wood.count = stock + 500;
		UnityEngine.Random.InitState(7);
		calculation.CalculatePrice(luebeck, wood, out float plentyBuy, out float plentySell);

		Assert.True(scarceBuy > plentyBuy, scarceBuy + " <= " + plentyBuy);
		foreach (var (buy, sell) in new[] { (scarceBuy, scarceSell), (plentyBuy, plentySell) })
		{
			Assert.InRange(sell / buy, GameController.instance.generalConfig.randomSellPriceModifierLowBorder - 1e-4f, GameController.instance.generalConfig.randomSellPriceModifierHighBorder + 1e-4f);
		}
	}

	[Fact]
	public void PricesOfAVisitedTownAreRememberedForHalfAYear()
	{
		StartInLuebeck();
		Town kopenhagen = GameHost.FindTown("id_name_kopenhagen");
		KnownGoodHistoricStatistics known = GameController.instance.knownGoodHistoricStatistics;
		DateTime now = GameController.instance.currentDate;
		float live = 0;
		var councilTowns = GameController.instance.playerFamily.council.GetTownsWithCouncilMayor();
		Assert.DoesNotContain(kopenhagen, councilTowns);
		foreach (Town town in councilTowns)
		{
			live += town.market.stocklist[Beer].localBuyPrice;
		}

		known.UpdateGoodData(kopenhagen, now, kopenhagen.market.stocklist);

		float remembered = kopenhagen.market.stocklist[Beer].localBuyPrice;
		Assert.Equal((live + remembered) / (councilTowns.Count + 1), known.GetAverageKnownPrice(Beer, now), 0.005f);
		float later = councilTowns.Count > 0 ? live / councilTowns.Count : GameController.instance.mBaseGoods[Beer].mBasePrice;
		Assert.Equal(later, known.GetAverageKnownPrice(Beer, now.AddDays(181)), 0.005f);
	}

	[Fact]
	public void OnlyPerishableGoodsSpoilOnceTheirDaysArePast()
	{
		StartInLuebeck();
		StorageRoom hold = GameController.instance.allConvoys.Find(c => c.owner == Player).shipList[0].storage;
		DateTime now = GameController.instance.currentDate;
		// Herring: perishable, 30 days; bread: perishable, 20 days; grain: perishable and wettish; beer: breakable.
		hold.Store(new TradeInformation(Herring, 100, 25, now.AddDays(-60)));
		hold.Store(new TradeInformation((goodId)12u, 20, 40, now.AddDays(-10)));
		hold.Store(new TradeInformation(goodId.grain, 20, 20, now.AddDays(-60)));
		hold.Store(new TradeInformation(Beer, 20, 45, now.AddDays(-60)));

		hold.UpdateSpoiledGoods(now);

		int spoiled = hold.storageRoomSpoiled[Herring].count;
		Assert.InRange(spoiled, 1, 99);
		Assert.Equal(100 - spoiled, Count(hold, Herring));
		Assert.Equal(20, Count(hold, (goodId)12u));
		Assert.Equal(20, Count(hold, goodId.grain));
		Assert.Equal(20, Count(hold, Beer));
		Assert.Single(hold.storageRoomSpoiled);
		// Spoiled goods still take room in the hold until they are thrown overboard.
		Assert.Equal(160, hold.TotalWeight);
		hold.ThrowSpoiledGoodsOverBoard();
		Assert.Equal(160 - spoiled, hold.TotalWeight);
	}

	[Fact]
	public void AMonthInTownProducesConsumesTakesFeesAndSpoilsKontorGoods()
	{
		Town luebeck = StartInLuebeck();
		FactionCouncil hanse = (FactionCouncil)CouncilManager.instance.GetCouncil(factions.hanse);
		StorageRoom kontor = luebeck.kontorStorages[GameController.instance.playerFamily];
		kontor.Store(new TradeInformation(Herring, 100, 25, GameController.instance.currentDate.AddDays(-60)));
		int month = GameController.instance.gameMonths;

		Assert.True(GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700));

		int produced = 0, consumed = 0, fees = 0;
		foreach (var statistics in luebeck.townSimulation.statistics)
		{
			GoodStatisticData data = statistics.Value.GetDataForPreviousCyle();
			produced += data.produced;
			consumed += data.consumed;
			fees += hanse.factionGoods.GetNumGoods(statistics.Key);
		}
		Assert.True(produced > 0 && consumed > 0 && fees > 0, produced + " " + consumed + " " + fees);
		Assert.True(kontor.storageRoomSpoiled[Herring].count > 0);
		Assert.Equal(100, kontor.storageRoomSpoiled[Herring].count + Count(kontor, Herring));
	}

	/// <summary>The player's founder stands for mayor (as the developer menu's election does) until the town's automatic election makes him mayor.</summary>
	static void ElectPlayerMayor(Town town)
	{
		for (int i = 0; i < 20 && town.mayor.family != GameController.instance.playerFamily; i++)
		{
			town.Council.AskForNewMayor(true);
			town.Council.PlayerElectionAutomatic();
		}
		Assert.Same(GameController.instance.playerFamily, town.mayor.family);
	}

	[Fact]
	public void TheMayorsFamilyForcesABuildingsProductionChain()
	{
		Town luebeck = StartInLuebeck();
		ElectPlayerMayor(luebeck);
		GameHost.ClickTown(luebeck);
		TownMenuController menu = GameController.instance.ui.townMenuController;
		GameHost.ClickTab(SceneWiring.Get<ProductionMenuPage>(menu, "productionMenu"));
		ProductionBuildingWindowController window = GameController.instance.ui.productionBuildingWindowController;

		// The weaving mill's linen chain wants 20 flax, which the player sells to the market first, enough that traders leave some; the mill's row's edit button opens the window.
		Assert.Equal(0, luebeck.market.stocklist[Flax].count);
		luebeck.SellGood(Player, Flax, 100, GameController.instance.playerFamily.paterfamilias, 0f);
		// The families' convoys may buy flax within the month: the market holds more than all their holds take.
		luebeck.market.stocklist[Flax].count += ConvoysFreeHold();
		TownProductionItem row = SceneWiring.Get<List<TownProductionItem>>(SceneWiring.Get<ProductionMenuPage>(menu, "productionMenu"), "productionItems")
			.Find(item => SceneWiring.Get<ProductionBuilding>(item, "currentBuilding").type == productionBuilding.weaving);
		ProductionData chain = SceneWiring.Get<ProductionBuilding>(row, "currentBuilding").goodsToProduce.Find(d => d.chain.productName == "linen");
		Assert.NotNull(row);
		Assert.True(row.editButton.gameObject.activeSelf);
		GameHost.Click(row.editButton);
		Assert.True(window.IsOpen);
		ProductionBuilding forced = SceneWiring.Get<ProductionBuilding>(window, "currentBuilding");

		// The chain's toggle, kept through the window's monthly refresh, then apply and the confirmation popup's OK.
		SceneWiring.Get<List<TownProductionItem>>(window, "itemList").Find(i => i.currentChainData == chain).activeToggle.isOn = true;
		window.UpdateWindow();
		GameHost.Frame();
		GameHost.Click(window.applyButton);
		GameHost.ConfirmPopup();
		Assert.Equal(ProductionBuilding.ProductionSelection.ForcePending, forced.forcedProduction);
		Assert.Same(chain, forced.IntendedProductionData);

		// The windows closed, at the next month the building runs the chain.
		window.CloseWindow();
		menu.CloseWindow();
		int month = GameController.instance.gameMonths;
		Assert.True(GameHost.RunUntil(() => GameController.instance.gameMonths > month, 700));
		Assert.Equal(ProductionBuilding.ProductionSelection.Forced, forced.forcedProduction);
		Assert.Same(chain, forced.CurrentProductionData);
	}

	[Fact]
	public void TheProductionPageShowsEachFertilitysChainsTheirAlternativesAndABuildingsWindow()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		TownMenuController menu = GameController.instance.ui.townMenuController;
		ProductionMenuPage page = SceneWiring.Get<ProductionMenuPage>(menu, "productionMenu");
		GameHost.ClickTab(page);
		List<TownProductionItem> Rows() => SceneWiring.Get<List<TownProductionItem>>(page, "productionItems");
		ProductionBuilding Building(TownProductionItem row) => SceneWiring.Get<ProductionBuilding>(row, "currentBuilding");
		Assert.NotEmpty(Rows());
		Assert.All(Rows(), row => Assert.Contains(Building(row), luebeck.townSimulation.fertility1));

		// An alternative chain's tooltip calls it not profitable only when it earns nothing: the first one's output made dear, it earns.
		UnityEngine.UI.Toggle alternatives = SceneWiring.Get<UnityEngine.UI.Toggle>(page, "alternativeChains");
		alternatives.isOn = true;
		TownProductionItem dear = Rows().First(row => row.currentChainData != null);
		luebeck.market.stocklist[(goodId)dear.currentChainData.chain.output[0].id].localSellPrice = 1000;
		alternatives.isOn = false;
		alternatives.isOn = true;
		Assert.True(dear.currentChainData.totalProfit > 0);
		string notProfitable = LocalizationManager.instance.GetLocalizedValue("id_tooltip_production_notprofitable");
		Assert.All(Rows().Where(row => row.currentChainData != null), row => Assert.Equal(row.currentChainData.totalProfit <= 0, row.outputGoodIcon1.GetComponent<TooltipTrigger>().tooltipText.Contains(notProfitable)));
		alternatives.isOn = false;

		// The second fertility's buildings, then the alternative chains of each.
		GameHost.Click(SceneWiring.Get<StyledButton>(page, "fertility2Button"));
		Assert.NotEmpty(Rows());
		Assert.All(Rows(), row => Assert.Contains(Building(row), luebeck.townSimulation.fertility2));
		alternatives.isOn = true;
		Assert.All(Rows(), row => Assert.False(SceneWiring.Get<bool>(row, "activeMode")));

		// Not the mayor's family: a row's view button opens the building's window without the apply button.
		TownProductionItem first = Rows()[0];
		Assert.True(first.viewButton.gameObject.activeSelf);
		GameHost.Click(first.viewButton);
		ProductionBuildingWindowController window = GameController.instance.ui.productionBuildingWindowController;
		Assert.True(window.IsOpen);
		Assert.Same(Building(first), SceneWiring.Get<ProductionBuilding>(window, "currentBuilding"));
		Assert.False(window.applyButton.gameObject.activeSelf);

		// The header's arrows page through the town levels.
		int level = SceneWiring.Get<int>(menu, "townLevelID");
		GameHost.Click(SceneWiring.Get<StyledButton>(menu, level < 3 ? "nextLevel" : "lastLevel"));
		Assert.Equal(level < 3 ? level + 1 : level - 1, SceneWiring.Get<int>(menu, "townLevelID"));
	}

	[Fact]
	public void ACommercialAgentLetsTheKontorTradeWithTheMarketWithoutAShip()
	{
		StartInLuebeck();
		Town hamburg = GameHost.FindTown("id_name_hamburg");
		PlayerFamily family = GameController.instance.playerFamily;
		GameHost.ClickTown(hamburg);
		MarketMenuPage page = GameController.instance.ui.townMenuController.marketMenu;
		GameHost.Click(SceneWiring.Get<StyledButton>(page, "buyKontorButtonRight"));
		Assert.Equal(Place.Kontor, page.RightMarketView.CurrentLocation);
		StorageRoom kontor = hamburg.kontorStorages[family];
		goodId good = MostStocked(hamburg);
		// Hamburg's market may hold little: it holds more of the good than the families' convoys take.
		hamburg.market.stocklist[good].count += ConvoysFreeHold();

		// No ship lies in Hamburg and no agent works there: the market's rows refuse the click.
		float money = Player.Money;
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, good));
		Assert.Equal(0, Count(kontor, good));
		Assert.Equal(money, Player.Money);

		// The founder is sent to Hamburg as the family's agent from his job list.
		Individual agent = family.paterfamilias;
		JobList jobs = GameController.instance.ui.individualView.jobScreen;
		jobs.ShowList(agent, Jobmode.commercialAgent, GameController.instance.ui.individualView);
		JobListItem townRow = Array.Find(jobs.listParent.GetComponentsInChildren<JobListItem>(), r => r.GetTownName() == "id_name_hamburg");
		townRow.GetComponent<StyledButton>().leftClick.AddListener(townRow.OnClick);
		GameHost.Click(townRow.GetComponent<StyledButton>());
		Assert.Same(agent, hamburg.commercialAgents[family]);
		Assert.Equal(Jobmode.commercialAgent, agent.jobMode);

		// The market page shows the change on the next frame; now the row buys into the kontor.
		GameHost.Frame();
		float price = hamburg.GetBuyPriceFor(Player, good).finalPrice;
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, good));
		Assert.Equal(10, Count(kontor, good));
		Assert.Equal(money - 10 * price, Player.Money, 0.05f);
	}

	[Fact]
	public void AProductionChainBuysItsInputsAndSellsWhatItMakes()
	{
		Town luebeck = StartInLuebeck();
		ProductionBuilding weaving = luebeck.townSimulation.productionBuildings.Find(b => b.type == productionBuilding.weaving);
		ProductionData linen = weaving.goodsToProduce.Find(d => d.chain.productName == "linen");
		goodId linenId = (goodId)linen.chain.output[0].id;
		Assert.Equal((uint)Flax, linen.chain.input[0].id);
		int needed = linen.chain.input[0].count;
		int linenStock = luebeck.market.stocklist[linenId].count;

		// Without the flax the forced chain waits and the building stays idle.
		weaving.ForceProduction(linen);
		weaving.Produce(luebeck);
		Assert.Equal(ProductionBuilding.ProductionSelection.ForcedNextMonth, weaving.forcedProduction);
		Assert.Null(weaving.CurrentProductionData);

		// With it, the chain buys its whole input from the market and sells the first part of its output there.
		luebeck.SellGood(Player, Flax, needed + 5, GameController.instance.playerFamily.paterfamilias, 0f);
		weaving.Produce(luebeck);
		Assert.Same(linen, weaving.CurrentProductionData);
		Assert.Equal(5, luebeck.market.stocklist[Flax].count);
		GoodStatisticData made = luebeck.townSimulation.statistics[linenId].GetDataForCurrentCyle();
		Assert.InRange(made.produced, 1, linen.chain.output[0].count);
		Assert.Equal(linenStock + made.produced, luebeck.market.stocklist[linenId].count);
		Assert.True(luebeck.townSimulation.statistics[Flax].GetDataForCurrentCyle().processed > 0);
	}

	[Fact]
	public void AProductionRunSpreadsItsOutputOverSeveralMonthsAndTheNextRunHasTheChainsTarget()
	{
		Town luebeck = StartInLuebeck();
		ProductionBuilding weaving = luebeck.townSimulation.productionBuildings.Find(b => b.type == productionBuilding.weaving);
		ProductionData linen = weaving.goodsToProduce.Find(d => d.chain.productName == "linen");
		GoodStatisticData made = luebeck.townSimulation.statistics[(goodId)linen.chain.output[0].id].GetDataForCurrentCyle();
		int output = linen.chain.output[0].count;

		// Flax for two runs; each month makes a quarter of the run's output at most (the month's factor is 4 to 7).
		luebeck.SellGood(Player, Flax, 2 * linen.chain.input[0].count, GameController.instance.playerFamily.paterfamilias, 0f);
		weaving.ForceProduction(linen);
		int months = 0;
		do
		{
			int before = made.produced;
			weaving.Produce(luebeck);
			Assert.InRange(made.produced - before, 1, (output + 3) / 4);
			months++;
		} while (weaving.GetFinishedPercent() < 100);
		Assert.InRange(months, 4, 10);

		// The next month starts a new run whose target is the chain's output alone.
		weaving.Produce(luebeck);
		Assert.Same(linen, weaving.CurrentProductionData);
		Assert.Equal(output, SceneWiring.Get<int>(weaving, "currentProductionOutput"));
	}

	[Fact]
	public void AMetNeedGrowsTheTownAndAPeriodWithNothingMetShrinksIt()
	{
		Town luebeck = StartInLuebeck();
		TownSimulation simulation = luebeck.townSimulation;
		TownHexes hexes = luebeck.GetComponent<TownHexes>();
		int population = luebeck.market.population;
		int tiles = hexes.instantiatedHexdata.Count;

		// Every quality of clothing met earlier in the period (so locked as met): 1000 more people, the category starts anew.
		simulation.needFulfillmentPercentages[goodCategory.clothing].lockedDuration = new[] { 5, 5, 5, 5 };
		simulation.FinishSimulateStep();
		Assert.Equal(population + 1000, luebeck.market.population);
		Assert.False(simulation.needFulfillmentPercentages[goodCategory.clothing].completed);
		Assert.True(hexes.instantiatedHexdata.Count >= tiles);

		// The last month of a 36-month period in which no quality of nutrition was met: 1000 fewer.
		GoodCategoryPercentage nutrition = simulation.needFulfillmentPercentages[goodCategory.nutrition];
		nutrition.noLockDuration = 3 * 12 - 1;
		simulation.FinishSimulateStep();
		Assert.Equal(population, luebeck.market.population);

		// Emptied, the town loses its tiles and falls to the lowest level.
		simulation.ChangePopulation(-luebeck.market.population);
		Assert.Equal(1, luebeck.market.population);
		Assert.True(hexes.instantiatedHexdata.Count < tiles);
		Assert.Equal(GameController.instance.townLevel[0].level, luebeck.market.level);
	}

	[Fact]
	public void AFactionsGoodsAreSharedEvenlyAmongItsTowns()
	{
		StartInLuebeck();
		FactionCouncil hanse = (FactionCouncil)CouncilManager.instance.GetCouncil(factions.hanse);
		List<Town> towns = hanse.GetTownsWithCouncilMayor();
		Assert.True(towns.Count > 1);
		hanse.factionGoods.AddGoods(Beer, 2 * towns.Count + 1 - hanse.factionGoods.GetNumGoods(Beer) % towns.Count);
		int count = hanse.factionGoods.GetNumGoods(Beer);
		int[] before = towns.ConvertAll(t => t.market.stocklist[Beer].count).ToArray();

		CouncilManager.instance.DistributeFactionGoods();

		// count = n*q + 1: the first town gets one more.
		for (int i = 0; i < towns.Count; i++)
		{
			Assert.Equal(before[i] + count / towns.Count + (i == 0 ? 1 : 0), towns[i].market.stocklist[Beer].count);
		}
		Assert.Equal(0, hanse.factionGoods.GetNumGoods(Beer));
	}

}
