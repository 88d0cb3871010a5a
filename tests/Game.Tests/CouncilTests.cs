using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneWiring;

public class CouncilTests : OwnDocuments
{
	static GameController Game { get { return GameController.instance; } }
	static CouncilManager Councils { get { return CouncilManager.instance; } }
	static Town TownOf(string id) { return TownManager.instance.townIDs[id]; }
	static FactionCouncil Council(factions faction) { return Councils.FactionCouncils[faction]; }

	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
	}

	static void NextMonth()
	{
		int month = Game.gameMonths + 1;
		Assert.True(GameHost.RunUntil(() => Game.gameMonths >= month, 700));
	}

	/// <summary>The town's last election lies further back than the period between elections, so one is due.</summary>
	static void ElectionDue(Town town)
	{
		town.Council.WriteSessionHistory(ECouncilSessionTopic.CST_LEADER_ELECTION, Game.gameMonths - Councils.councilConfig.periodBetweenElections - 1);
	}

	/// <summary>The player's family leads the Hanse, so Lübeck's Hanse candidate is theirs: the election waits for the player's candidate.</summary>
	static Town PlayerElectionInLuebeck()
	{
		Council(factions.hanse).CouncilFactionData.familyDiplomacy.ChangeStanding(Game.playerFamily, 9000);
		Town luebeck = TownOf("id_name_luebeck");
		ElectionDue(luebeck);
		NextMonth();
		Assert.Equal(11, luebeck.Council.waitForPlayerAction);
		// The founder is sent as the candidate from the individual's job list.
		JobList jobs = Game.ui.individualView.jobScreen;
		jobs.ShowList(Game.playerFamily.paterfamilias, Jobmode.mayorCandidate, Game.ui.individualView);
		JobListItem row = jobs.listParent.GetComponentsInChildren<JobListItem>().Single(r => r.GetTownName() == "id_name_luebeck");
		GameHost.Click(row.GetComponent<StyledButton>());
		Assert.Same(Game.playerFamily.paterfamilias, luebeck.mayorCandidate);
		Game.ui.townMenuController.SetTown(luebeck);
		return luebeck;
	}

	static CouncilMenuPage CouncilPage { get { return Get<CouncilMenuPage>(Game.ui.townMenuController, "councilMenu"); } }

	/// <summary>The council page's button that starts the player's automatic or manual election.</summary>
	static StyledButton ElectionButton(bool automatic)
	{
		return Get<GameObject>(CouncilPage, automatic ? "startAutomaticElection" : "startManualElection").GetComponent<StyledButton>();
	}

	[Fact]
	public void CouncilsAndFamiliesAreCreatedFromTheCouncilData()
	{
		NewGame();

		Assert.Equal(48, Councils.councilConfig.periodBetweenElections);
		Assert.Equal(new[] { factions.hanse, factions.england, factions.france, factions.netherland, factions.danmark, factions.spain }, Councils.FactionCouncils.Keys.ToArray());
		Assert.Equal(TownManager.instance.townIDs.Keys.OrderBy(k => k), Councils.TownCouncils.Keys.OrderBy(k => k));
		Assert.False(Councils.TownCouncils.ContainsKey("id_name_jamestown"));
		foreach (FactionCouncil council in Councils.FactionCouncils.Values)
		{
			List<KeyValuePair<Family, StandingData>> families = council.CouncilFactionData.familyDiplomacy.GetSortedStandings();
			Assert.Equal(3, families.Count);
			Assert.All(families, f => Assert.Same(council, f.Key.council));
			Assert.Equal(100, families.Sum(f => f.Value.Standing));
		}
		Assert.Contains(Game.playerFamily, Council(factions.hanse).CouncilFactionData.familyDiplomacy.GetSortedStandings().Select(f => f.Key));
		Assert.Equal(17, Councils.CouncilFamilies.Count);
		Assert.All(Councils.CouncilFamilies, f => Assert.Same(Councils.AIPlayers, f.transform.parent));
		Assert.All(Councils.CouncilFamilies, f => Assert.NotNull(f.GetComponent<StrategyTradingFamilyAI>()));
		Assert.All(TownManager.instance.townIDs.Values, t => Assert.Equal(Jobmode.mayor, t.mayor.jobMode));
	}

	[Fact]
	public void ATownCouncilPaysItsMayorAndElectsANewOneWhenDue()
	{
		NewGame();
		Town hamburg = TownOf("id_name_hamburg");
		Town bordeaux = TownOf("id_name_bordeaux");
		hamburg.Council.WriteSessionHistory(ECouncilSessionTopic.CST_LEADER_ELECTION, Game.gameMonths);
		hamburg.mayor = Game.playerFamily.paterfamilias;
		ElectionDue(bordeaux);
		Individual oldMayor = bordeaux.mayor;
		float money = Game.ControlledPlayer.Data.Money;

		NextMonth();

		Assert.Equal(money + Game.generalConfig.monthyMayorPayment[(int)hamburg.market.level], Game.ControlledPlayer.Data.Money);
		Assert.Equal(Game.gameMonths, bordeaux.Council.GetSessionHistoryEntry(ECouncilSessionTopic.CST_LEADER_ELECTION).sessionMonth);
		Assert.Equal(Jobmode.mayor, bordeaux.mayor.jobMode);
		Assert.Equal(bordeaux.mayor.faction, bordeaux.Council.GetFaction());
		Assert.True(bordeaux.mayor == oldMayor || oldMayor.jobMode != Jobmode.mayor);
		Assert.Equal(0, bordeaux.Council.waitForPlayerAction);
	}

	[Fact]
	public void ThePlayersCandidateStandsInAnAutomaticElectionFromTheCouncilPage()
	{
		NewGame();
		Town luebeck = PlayerElectionInLuebeck();

		GameHost.Click(ElectionButton(true));

		MayorElectionResultWindow result = Game.ui.electionUI.resultWindow;
		Assert.True(result.IsOpen);
		Assert.Null(luebeck.mayorCandidate);
		Assert.Equal(0, luebeck.Council.waitForPlayerAction);
		// Candidate 1, the player's, takes ties.
		bool playerWon = result.playerRow.childCount >= result.aiRow.childCount;
		Assert.Equal(playerWon, luebeck.mayor == Game.playerFamily.paterfamilias);
		Assert.Equal(5, result.playerRow.childCount + result.aiRow.childCount);
	}

	[Fact]
	public void AManualElectionInTheCouncilSceneTakesDiplomacyMarriageAndBribes()
	{
		NewGame();
		// The founder's grown son and daughter can be promised to council members.
		GameHost.OpenFamilyMember(Game.playerFamily.paterfamilias);
		DeveloperUI.instance.MarryRandom();
		Individual wife = Game.playerFamily.paterfamilias.spouse;
		Individual[] children = { wife.HaveAChildNonRandom(true), wife.HaveAChildNonRandom(false) };
		foreach (Individual child in children)
			child.age = Game.familyConfig.majorityAge + 10;
		Town luebeck = PlayerElectionInLuebeck();

		GameHost.Click(ElectionButton(false));
		Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<MayorElectionGame>() != null && Get<bool>(Object.FindObjectOfType<MayorElectionGame>(), "playerTurn"), 3000));
		MayorElectionGame game = Object.FindObjectOfType<MayorElectionGame>();
		MayorElectionVotingWindow voting = Game.ui.electionUI.votingWindow;
		CandidateElectionData player = Get<CandidateElectionData>(game, "ced1");
		int points = player.diplomacyPoints;

		// The church (seat 2) gets a donation; the councilmen the Hanse lacks (seats 4 to 6, drawn from
		// the town's standings) are persuaded, offered a marriage and bribed, in that order.
		float bribes = Bribe(game, 2, 500);
		int[] open = new[] { 4, 5, 6 }.Where(i => game.gameData.votingLoyalities[i] != factions.hanse).ToArray();
		int used = 0;
		Individual bride = null, groom = null;
		for (int k = 0; k < open.Length; k++)
		{
			int seat = open[k];
			if (k == 0)
			{
				// The point the cost needs is clicked: the points up to it are placed.
				used = game.gameData.influenceCosts[seat].neededPoints;
				GameHost.ClickInCouncil(game.allChairs[seat]);
				GameHost.Click(voting.diplomacyPointsParent.GetChild(used - 1).GetComponent<StyledButton>());
				voting.ConfirmWindow();
				Assert.True(player.influences[seat].lockedDiplomacy);
			}
			else if (k == 1)
			{
				GameHost.ClickInCouncil(game.allChairs[seat]);
				GameHost.Click(voting.allSmallPortraits[0].styledButton);
				bride = voting.allSmallPortraits[0].individual;
				groom = luebeck.Council.GetCouncilMember(seat);
				Assert.Contains(bride, children);
				Assert.NotEqual(groom.male, bride.male);
				Assert.Same(groom, bride.promisedSpouse);
				voting.ConfirmWindow();
				Assert.True(player.influences[seat].lockedMarriage);
			}
			else
			{
				bribes += Bribe(game, seat, game.gameData.influenceCosts[seat].GetNeededMoney(player.candidate));
			}
		}
		Assert.Equal(points - used, player.diplomacyPoints);
		Assert.Equal(5000 - bribes, voting.TotalMoney);

		// The bell ends the round; the rival answers and the council votes on the world map.
		GameHost.ClickInCouncil(game.bellTooltipTrigger);
		Assert.True(GameHost.RunUntil(() => Game.ui.electionUI.resultWindow.IsOpen, 3000));
		GameHost.Frame();

		Assert.False(ApplicationManager.instance.GetSceneInfo(Scenes.CouncilScene).isLoaded);
		MayorElectionResultWindow result = Game.ui.electionUI.resultWindow;
		Assert.Equal(5, result.playerRow.childCount + result.aiRow.childCount);
		Assert.Equal(result.playerRow.childCount >= result.aiRow.childCount, luebeck.mayor == Game.playerFamily.paterfamilias);
		// Bribes are paid won or lost; a promise ends in the marriage or is dropped.
		Assert.Equal(5000 - bribes, Game.ControlledPlayer.Data.Money);
		if (bride != null)
		{
			Assert.Null(bride.promisedSpouse);
			Assert.True(bride.spouse == null || bride.spouse == groom);
		}
	}

	/// <summary>The seat's bribe as typed in the voting window; one under the seat's minimum is handed back.</summary>
	static float Bribe(MayorElectionGame game, int seat, float amount)
	{
		MayorElectionVotingWindow voting = Game.ui.electionUI.votingWindow;
		GameHost.ClickInCouncil(game.allChairs[seat]);
		GameHost.TypeText(voting.briberyInputField, (amount - 1).ToString());
		voting.ConfirmWindow();
		Assert.Equal(0, Get<CandidateElectionData>(game, "ced1").influences[seat].bribery);
		GameHost.ClickInCouncil(game.allChairs[seat]);
		GameHost.TypeText(voting.briberyInputField, amount.ToString());
		voting.ConfirmWindow();
		Assert.True(Get<CandidateElectionData>(game, "ced1").influences[seat].lockedBribe);
		return amount;
	}

	[Fact]
	public void AFactionCouncilsGatheringGoesToWarBansLaysCustomsAndChangesTheChair()
	{
		NewGame();
		// The councils start on the next frame, as the engine starts new components.
		GameHost.Frame();
		FactionCouncil denmark = Council(factions.danmark);
		Town town = TownManager.instance.townIDs.Values.Single(t => t.mayor.faction == factions.danmark);
		PlayerTrader english = Councils.CouncilFamilies.First(f => f.council == Council(factions.england)).playerTrader;
		PlayerTrader french = Councils.CouncilFamilies.First(f => f.council == Council(factions.france)).playerTrader;
		goodId grain = goodId.grain;
		goodId other = town.market.stocklist.Keys.First(g => g != grain);

		// England and France deliver to the town; England stands first there, so its trade counts toward a
		// ban, France's toward customs.
		town.SellGood(english, grain, 5000, english.GetComponent<Family>().paterfamilias, 0);
		town.SellGood(french, other, 3000, french.GetComponent<Family>().paterfamilias, 0);
		town.Council.CouncilTownData.CouncilDiplomacy.ChangeStanding(factions.england, 10000);
		// The Hanse's ships attacked Denmark's as often as war takes.
		for (int i = 0; i < Game.generalConfig.numAttacksForWar; i++)
			denmark.NotifyShipAttackedBy(factions.hanse);
		Set(denmark, "numMonthsUntilFactionGathering", 1);
		// Another Danish family leads in standing and has the town's mayor: it takes the chair.
		Family chair = denmark.chairFamily;
		Assert.Same(chair, town.mayor.family);
		Family rising = denmark.CouncilFactionData.familyDiplomacy.GetSortedStandings().First(f => f.Key != chair).Key;
		denmark.CouncilFactionData.familyDiplomacy.ChangeStanding(rising, 9000);
		town.mayor = rising.paterfamilias;

		NextMonth();

		Assert.Equal(FactionRelationship.War, denmark.GetRelationShipTo(factions.hanse));
		CCouncilAction ban = denmark.CouncilFactionData.tradeEvents[grain];
		Assert.IsType<TradeBanSell>(ban);
		Assert.Equal(factions.england, ban.TargetFaction);
		Assert.True(denmark.IsGoodBannedToSell(grain, english));
		CustomSell customs = Assert.IsType<CustomSell>(denmark.CouncilFactionData.tradeEvents[other]);
		Assert.Equal(factions.france, customs.TargetFaction);
		Assert.InRange(customs.CustomValue, Game.generalConfig.minLowCustomsPercent / 100f, Game.generalConfig.maxHighCustomsPercent / 100f);
		Assert.Equal(2, denmark.CouncilFactionData.tradeEvents.Count);
		Assert.Equal(12, Get<int>(denmark, "numMonthsUntilFactionGathering"));
		Assert.Same(rising, denmark.chairFamily);
		Assert.Equal(36, denmark.numMonthsUntilFamilyIsRevoked);
	}

	/// <summary>The slot's add button: the slot subscribes to the ban and customs window and opens it.</summary>
	static CouncilBanAndCustomsWindow AddTo(CouncilBansAndCustoms slot, goodId good)
	{
		CouncilBanAndCustomsWindow window = slot.banAndCustomsWindow;
		GameHost.Click(slot.addGoodButton);
		Assert.True(window.IsOpen);
		// The list of the last opening is destroyed at the end of the frame, before the player picks.
		GameHost.Frame();
		GameHost.Click(window.objectContainer.GetComponentsInChildren<GoodSelectionItem>().Single(item => Get<goodId>(item, "good").Equals(good)).GetComponent<StyledButton>());
		return window;
	}

	[Fact]
	public void AsChairThePlayerDecidesTheHansesBansCustomsAndRelationshipsOrUndoesThem()
	{
		NewGame();
		GameHost.Frame();
		FactionCouncil hanse = Council(factions.hanse);
		HanseCouncil window = Game.ui.hanseCouncilController;
		goodId grain = goodId.grain;
		goodId other = Game.mBaseGoods.Keys.First(g => !g.Equals(grain) && !Game.IsAmericanGood(g));
		// The family leads the Hanse and holds its towns' mayors: it convokes the Hanse from the politics list and takes the chair.
		hanse.CouncilFactionData.familyDiplomacy.ChangeStanding(Game.playerFamily, 9000);
		foreach (Town town in hanse.GetTownsWithCouncilMayor())
			town.mayor = Game.playerFamily.paterfamilias;
		GameHost.Click(Game.ui.statusBar.showPoliticsButton);
		GameHost.Click(Game.ui.dropDownList.convokeHanse);
		Assert.Same(Game.playerFamily, hanse.chairFamily);

		GameHost.Click(Game.ui.statusBar.showHanseCouncil);
		Assert.True(window.IsOpen);
		GameHost.Click(window.buttonGatherCouncil);
		Assert.Equal(12, hanse.numMonthsUntilNextPlayerCouncilPossible);
		int england = 0, france = 1, netherland = 2, spain = 4;

		// A sell ban on England, buy customs of 15% on France, war with the Netherlands.
		CouncilBanAndCustomsWindow choice = AddTo(window.bans[england], grain);
		choice.sellToggle.isOn = true;
		GameHost.Click(choice.buttonOk);
		choice = AddTo(window.customs[france], other);
		choice.customsSlider.value = 15;
		Assert.Equal("15%", choice.customsValue.text);
		GameHost.Click(choice.buttonOk);
		GameHost.Click(window.relationships[netherland].buttonLeft);
		Assert.Equal(FactionRelationship.Diplomatic, window.relationships[netherland].currentRelationship);
		GameHost.Click(window.relationships[netherland].buttonRight);
		GameHost.Click(window.relationships[netherland].buttonRight);
		Assert.Equal(FactionRelationship.War, window.relationships[netherland].currentRelationship);
		// One relationship change at a time: the others are locked.
		Assert.False(window.relationships[spain].elementActive);
		// One customs change at a time: Spain's slot is locked while France's holds one, until that is removed.
		GameHost.Click(window.customs[spain].addGoodButton);
		Assert.False(choice.IsOpen);
		GameHost.Click(window.customs[france].removeGoodButton);
		Assert.Equal((goodId)(-1), window.customs[france].good);
		GameHost.Click(AddTo(window.customs[spain], grain).buttonOk);
		Assert.Equal(grain, window.customs[spain].good);

		// Undo brings back the council as stored.
		GameHost.Click(window.buttonUndo);
		Assert.All(window.bans.Concat(window.customs), slot => Assert.Equal((goodId)(-1), slot.good));
		Assert.Equal(FactionRelationship.Neutral, window.relationships[netherland].currentRelationship);

		choice = AddTo(window.bans[england], grain);
		choice.sellToggle.isOn = true;
		GameHost.Click(choice.buttonOk);
		choice = AddTo(window.customs[france], other);
		choice.customsSlider.value = 15;
		choice.sellToggle.isOn = true;
		choice.buyToggle.isOn = true;
		Assert.False(choice.sellToggle.isOn);
		GameHost.Click(choice.buttonOk);
		// The ban slot's own button shows its good, not the one picked last; cancelled, it takes no later decision.
		GameHost.Click(window.bans[england].GetComponent<StyledButton>());
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_goodname_" + Game.mBaseGoods[grain].mGoodNameID), choice.goodName.text);
		GameHost.Click(choice.buttonCancel);
		// The customs slot's own button opens the window to edit it; OK keeps the rate.
		GameHost.Click(window.customs[france].GetComponent<StyledButton>());
		Assert.True(choice.IsOpen);
		GameHost.Click(choice.buttonOk);
		Assert.Equal(0.15f, window.customs[france].customs, 0.001f);
		Assert.Equal(grain, window.bans[england].good);
		GameHost.Click(window.relationships[netherland].buttonRight);
		GameHost.Click(window.buttonApply);

		Assert.False(window.IsOpen);
		Assert.Equal(2, hanse.CouncilFactionData.tradeEvents.Count);
		TradeBanSell ban = Assert.IsType<TradeBanSell>(hanse.CouncilFactionData.tradeEvents[grain]);
		Assert.Equal(factions.england, ban.TargetFaction);
		CustomBuy customs = Assert.IsType<CustomBuy>(hanse.CouncilFactionData.tradeEvents[other]);
		Assert.Equal(factions.france, customs.TargetFaction);
		Assert.Equal(0.15f, customs.CustomValue, 0.001f);
		Assert.Equal(FactionRelationship.War, hanse.GetRelationShipTo(factions.netherland));
		Assert.True(Game.willGetAchievementIfWinsNextBattleAgainst[factions.netherland]);
		GameHost.Click(Game.ui.statusBar.showHanseCouncil);
		GameHost.Click(window.buttonExit);
		Assert.False(window.IsOpen);
	}

	static void Gather(FactionCouncil council)
	{
		typeof(FactionCouncil).GetMethod("GatherFactionCouncil", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(council, null);
	}

	/// <summary>
	/// Diplomatic is better than Neutral, Neutral better than War: a gathering keeps the worse of what the
	/// other's stance, attacks and bans suggest, and stores only relations with the player's faction.
	/// </summary>
	[Fact]
	public void AGatheringTakesTheWorseRelationshipAndMirrorsAFreshStanceTowardsUs()
	{
		NewGame();
		GameHost.Frame();
		FactionCouncil denmark = Council(factions.danmark);
		FactionCouncil hanse = Council(factions.hanse);
		Assert.True(FactionRelationship.Diplomatic < FactionRelationship.Neutral && FactionRelationship.Neutral < FactionRelationship.War);
		Assert.Equal(FactionRelationship.Neutral, denmark.GetRelationShipTo(factions.hanse));

		// One attack, under the limit, makes the friendlier pull toward Diplomatic Neutral: no change.
		denmark.NotifyShipAttackedBy(factions.hanse);
		Gather(denmark);
		Assert.Equal(FactionRelationship.Neutral, denmark.GetRelationShipTo(factions.hanse));
		// Relations between two AI factions are never stored.
		Assert.All(new[] { factions.england, factions.france, factions.netherland, factions.spain }, f => Assert.Equal(FactionRelationship.Neutral, denmark.GetRelationShipTo(f)));

		// The Hanse turns to war against Denmark: Denmark's next gathering mirrors the fresh stance.
		hanse.ChangeRelationshipToFaction(factions.danmark, FactionRelationship.War);
		Assert.Equal(FactionRelationship.War, hanse.GetRelationShipTo(factions.danmark));
		Gather(denmark);
		Assert.Equal(FactionRelationship.War, denmark.GetRelationShipTo(factions.hanse));
	}

	/// <summary>
	/// A sale in a town of the family's faction raises the family's standing in its council by the per-item
	/// rate (times a righteous trader's multiplier) and the faction's standing in the town; the other
	/// standings make room so each council's standings add up to 100, between 0 and 100 each.
	/// </summary>
	[Fact]
	public void StandingsRiseAfterATradeAndStayWithinTheirBoundsAndTotal()
	{
		NewGame();
		Town hamburg = TownOf("id_name_hamburg");
		FamilyDiplomacy families = Council(factions.hanse).CouncilFactionData.familyDiplomacy;
		Diplomacy townFactions = hamburg.Council.CouncilTownData.CouncilDiplomacy;
		Family player = Game.playerFamily;
		Individual founder = player.paterfamilias;
		founder.firstTrait = Trait.Righteous;
		goodId good = hamburg.market.stocklist.Keys.First(g => !g.Equals(hamburg.townSimulation.mostNeededGood));
		int standing = families.GetStanding(player);
		float sub = families.GetSubStanding(player) + 400 * Game.familyConfig.familyStandingChangePerTradedItemInHanseTown * Game.familyConfig.righteousStandingMultiplier;
		int hanseInTown = townFactions.GetStanding(factions.hanse);

		hamburg.SellGood(Game.ControlledPlayer, good, 400, founder, 0);

		Assert.Equal(Mathf.Min(100, standing + (int)(sub / 100)), families.GetStanding(player));
		Assert.Equal(Mathf.Max(StandingData.LOWER_THRESHOLD, sub % 100), families.GetSubStanding(player), 0.001f);
		Assert.Equal(100, families.GetSortedStandings().Sum(f => f.Value.Standing));
		Assert.True(townFactions.GetStanding(factions.hanse) > hanseInTown);
		Assert.Equal(100, townFactions.GetSortedStandings().Sum(f => f.Value.Standing));

		// Nothing is changed by zero; the bounds hold at both ends.
		families.ChangeStanding(player, 0);
		Assert.Equal(100, families.GetSortedStandings().Sum(f => f.Value.Standing));
		families.ChangeStanding(player, 1000000);
		Assert.Equal(100, families.GetStanding(player));
		Assert.All(families.GetSortedStandings().Where(f => f.Key != player), f => Assert.Equal(0, f.Value.Standing));
		families.ChangeStanding(player, -1000000);
		Assert.Equal(0, families.GetStanding(player));
		Assert.True(families.GetSubStanding(player) <= StandingData.UPPER_THRESHOLD);
		Assert.Equal(100, families.GetSortedStandings().Sum(f => f.Value.Standing));
	}
}
