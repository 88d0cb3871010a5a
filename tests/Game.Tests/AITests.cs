using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The computer-run traders: the AI trading families, the faction councils' economy view and the pirates.</summary>
public class AITests : OwnDocuments
{
	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
	}

	static bool RunMonths(int months)
	{
		int end = GameController.instance.gameMonths + months;
		return GameHost.RunUntil(() => GameController.instance.gameMonths >= end, months * 700);
	}

	static List<Convoy> ConvoysOf(PlayerTrader trader)
	{
		return GameController.instance.allConvoys.Where(c => c != null && c.owner == trader).ToList();
	}

	static int AIShips()
	{
		return CouncilManager.instance.CouncilFamilies.Sum(f => ConvoysOf(f.playerTrader).Sum(c => c.shipList.Count));
	}

	// AI trading families

	[Fact]
	public void AIFamiliesPickGoodsAndTheirConvoysSailToTheTownsOfTheirTasksAndTrade()
	{
		NewGame();
		GameHost.RunUntil(() => CouncilManager.instance.CouncilFamilies.All(f => ConvoysOf(f.playerTrader).Count > 0), 200);
		var docked = new List<KeyValuePair<Convoy, Town>>();
		var tasked = new Dictionary<Convoy, Town>();
		var money = CouncilManager.instance.CouncilFamilies.ToDictionary(f => f, f => f.playerTrader.Money);
		foreach (FamilyAI family in CouncilManager.instance.CouncilFamilies)
		{
			foreach (Convoy convoy in ConvoysOf(family.playerTrader))
			{
				// Each convoy came from the convoy prefab, named after its trader.
				Assert.Equal(family.playerTrader.Data.ID, convoy.name);
				tasked[convoy] = family.playerTrader.GetNextTask(convoy)?.NextTown;
				convoy.dockingHandler += (c, town) => docked.Add(new KeyValuePair<Convoy, Town>(c, town));
			}
		}

		Assert.True(RunMonths(2));

		foreach (FamilyAI family in CouncilManager.instance.CouncilFamilies)
		{
			StrategyTradingFamilyAI ai = family.GetComponent<StrategyTradingFamilyAI>();
			Assert.Equal(5, ai.FavouriteBuyingGoods.Count);
			Assert.Equal(5, ai.FavouriteSellingGoods.Count);
		}
		// Convoys sailed to the town of their first task and docked there.
		Assert.Contains(docked, d => tasked[d.Key] == d.Value);
		Assert.True(CouncilManager.instance.CouncilFamilies.Sum(f => ConvoysOf(f.playerTrader).Sum(c => c.shipList.Sum(s => s.storage.storageRoom.Values.Sum(g => g.count)))) > 0);
		Assert.Contains(money, m => m.Key.playerTrader.Money != m.Value);
	}

	[Fact]
	public void FamiliesWithFewerShipsThanOneAndAHalfTimesThePlayersBuyShipsAtTheMonthTurn()
	{
		NewGame();
		// The player's fleet grows to two full convoys, the second one given at Luebeck as a mission gives one: every faction is then far behind it.
		Convoy second = GameController.instance.SpawnConvoy(TownManager.instance.townIDs["id_name_luebeck"].pierPosition);
		second.owner = GameController.instance.ControlledPlayer;
		second.Init();
		foreach (Convoy convoy in GameController.instance.playerFleet)
		{
			while (convoy.shipList.Count < Convoy.MAX_SHIPS_IN_CONVOY)
			{
				convoy.CreateShip(ShipType.cog);
			}
		}
		Assert.Equal(10, GameController.instance.playerFleet.Sum(c => c.shipList.Count));
		Assert.True(RunMonths(1));
		GameHost.RunUntil(() => GameController.instance.GetRealIngameDate().Day == 28, 700);
		int before = AIShips();

		Assert.True(RunMonths(1));
		GameHost.Frame();

		Assert.True(AIShips() > before, "AI ships " + before + " -> " + AIShips());
	}

	[Fact]
	public void InAPlagueIdleAIConvoysBuyMedicineOrHerbsForThePlagueTowns()
	{
		NewGame();
		StrategyTradingFamilyAI.convoysDealingWithPlague.value.Clear(); // static: it outlives the games of earlier tests
		Town town = TownManager.instance.townIDs["id_name_luebeck"];
		// A year of plague: the AI's convoys take up their plague trade only once their tasks are done, which was
		// seen to take from a week to three months.
		GameController.instance.generalConfig.plagueDurationTownMin = GameController.instance.generalConfig.plagueDurationTownMax = 12;
		EventController.instance.StartEvent(town, EventController.EventType.ET_PLAGUE);

		Assert.True(GameHost.RunUntil(() => StrategyTradingFamilyAI.convoysDealingWithPlague.value.Any(c => c != null), 6000));

		Convoy convoy = StrategyTradingFamilyAI.convoysDealingWithPlague.value.First(c => c != null);
		AITask task = convoy.owner.GetNextTask(convoy);
		Assert.True(task == null || task.NextGood.GoodId == goodId.medicine || task.NextGood.GoodId == goodId.plague_herbs);
		Assert.True(StrategyTradingFamilyAI.convoysDealingWithPlague.value.Count <= 4);
	}

	// Faction and town economy

	[Fact]
	public void FactionCouncilsSeeWhatTheirTownsProduceConsumeAndNeed()
	{
		NewGame();
		Assert.True(RunMonths(1));

		FactionCouncil hanse = CouncilManager.instance.FactionCouncils[factions.hanse];
		StrategyTrading trading = hanse.GetComponent<StrategyTrading>();
		Assert.Contains(trading.GetGoodsProduced(100, true, (goodCategory[])null, null), g => g.statsData.produced > 0);
		// What the townspeople consume the DemandAI buys off the markets.
		Assert.Contains(trading.GetGoodsConsumed(100, true, (goodCategory[])null, null), g => g.statsData.consumed > 0);
		List<FavouriteGoodsData> fewest = trading.GetGoodsAmount(3, true, new[] { goodCategory.nutrition }, null);
		Assert.True(fewest.Count == 3 && fewest.All(g => g.category == goodCategory.nutrition) && fewest[0].count <= fewest[2].count);
		foreach (Town town in hanse.GetTownsWithCouncilMayor())
		{
			foreach (TownNeedsInfo need in trading.GetTownNeedsInfo(town, null, null))
			{
				Assert.True(need.fullfillment < 75f && need.amount < need.consumption);
			}
		}
	}

	[Fact]
	public void FactionGoodsAreHandedEvenlyToTheFactionsTowns()
	{
		NewGame();
		FactionCouncil council = CouncilManager.instance.FactionCouncils.Values.First(c => c.GetTownsWithCouncilMayor().Count > 1);
		List<Town> towns = council.GetTownsWithCouncilMayor();
		int[] stock = towns.Select(t => t.market.stocklist[goodId.grain].count).ToArray();
		council.factionGoods.RemoveGoods(goodId.grain, council.factionGoods.GetNumGoods(goodId.grain));
		council.factionGoods.AddGoods(goodId.grain, 10 * towns.Count + 1);

		CouncilManager.instance.DistributeFactionGoods();

		Assert.Equal(0, council.factionGoods.GetNumGoods(goodId.grain));
		Assert.Equal(11, towns[0].market.stocklist[goodId.grain].count - stock[0]);
		Assert.Equal(10, towns[1].market.stocklist[goodId.grain].count - stock[1]);
	}

	// Pirates

	static Convoy RunUntilPiratesSpawn()
	{
		Assert.True(RunMonths(1));
		Assert.Empty(GameController.instance.pirateConvoys);
		Assert.True(GameHost.RunUntil(() => GameController.instance.pirateConvoys.Count > 0, 5 * 700), "no raid by month " + GameController.instance.gameMonths);
		return GameController.instance.pirateConvoys[0];
	}

	[Fact]
	public void PiratesSpawnAfterTheirDelayRaidBetweenAmbushPointsAndGoHome()
	{
		NewGame();
		PirateManager pirates = GameController.instance.pirateController;
		Convoy pirate = RunUntilPiratesSpawn();

		Assert.Equal(factions.pirates, pirate.owner.Data.Faction);
		Assert.True(pirate.shipList.Count > 0 && pirate.Aggressive);
		// An undocked convoy within their aggro range as they spawn is chased at once; once it docks or is fought,
		// they sail on to an ambush point.
		Assert.True(GameHost.RunUntil(() => pirate.BattleTarget == null, 700), "still chasing");
		Assert.Contains(pirates.ambushpointsEuropa, a => UnityEngine.Vector3.Distance(a.position, pirate.Destination) <= 20.01f);
		// After the raid they sail home and are gone.
		Assert.True(GameHost.RunUntil(() => GameController.instance.pirateConvoys.Count == 0, 4 * 700), "not home");
		Assert.True(pirate == null);
	}

	[Fact]
	public void PiratesAttackAConvoyThatSailsIntoTheirAmbushThroughTheBattleManager()
	{
		NewGame();
		Convoy pirate = RunUntilPiratesSpawn();
		// The player's convoy leaves port for the point of the pirates' next ambush, as clicks on the sea order it, and
		// waits for them there: a raider whose prey docked lies in wait again only once it reaches its next point.
		Convoy player = GameController.instance.playerFleet[0];
		if (player.docked)
		{
			player.Undock();
		}
		for (int i = 0; i < 60 && pirate && pirate.arriveHandlerBackup == null; i++)
		{
			player.Destination = pirate.Destination;
			GameHost.RunUntil(() => pirate.arriveHandlerBackup != null, 100);
		}

		// The BattleManager took the attack: it keeps the raider's arrival handler aside until the battle is over.
		Assert.NotNull(pirate.arriveHandlerBackup);
	}

	[Fact]
	public void TheDeveloperToggleTurnsPiratesOffAndBackOnWithARaidAtOnce()
	{
		NewGame();
		StyledButton togglePirates = MenuTests.DeveloperButton("TogglePirates");
		Assert.True(RunMonths(1));

		GameHost.Click(togglePirates);
		// Switched off, the spawn delay is 0: a raid would start within the month.
		Assert.True(RunMonths(2));
		Assert.Empty(GameController.instance.pirateConvoys);

		GameHost.Click(togglePirates);
		Assert.Single(GameController.instance.pirateConvoys);
	}
}
