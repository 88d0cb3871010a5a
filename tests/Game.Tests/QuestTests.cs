using System.Linq;
using UnityEngine;
using Xunit;
using static SceneWiring;

/// <summary>Quests, scenarios and missions, the tutorial, plague and fire, America, messages and hints.</summary>
public class QuestTests : OwnDocuments
{
	static GameController Game => GameController.instance;

	static void NewGame(System.Action<CharacterCreationMenu> choices = null)
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna", choices));
	}

	static Town Town(string name) => TownManager.instance.townIDs.Values.First(t => t.name == name);

	static int Stock(Town town) => town.market.stocklist.Values.Sum(good => good.count);

	static ScenarioStep CurrentStep => Get<ScenarioStep>(ScenarioManager.instance.currentScenario, "_currentStep");

	static void RunMonths(int months)
	{
		int end = Game.gameMonths + months;
		Assert.True(GameHost.RunUntil(() => Game.gameMonths >= end, months * 700));
	}

	/// <summary>Stores goods in the player's office in the town, as a trade there would.</summary>
	static void StoreInOffice(Town town, goodId good, int count)
	{
		town.kontorStorages[Game.playerFamily].Store(new TradeInformation(good, count, 10f, Game.currentDate, null));
	}

	/// <summary>Opens the town's task page as the tab's click does and clicks the task row's button, which is inactive until the task can be completed.</summary>
	static void CompleteTaskInTown(Town town, Quest quest)
	{
		Game.ui.townMenuController.SetTown(town);
		GameHost.ClickTab(Game.ui.townMenuController.questMenu);
		// The rows of an earlier refresh are destroyed at the end of the frame.
		GameHost.Frame();
		TownQuestItem item = Game.ui.townMenuController.questMenu.GetComponentsInChildren<TownQuestItem>(true).Single(row => Get<Quest>(row, "quest") == quest);
		GameHost.Click(item.button);
	}

	[Fact]
	public void ATownQuestIsCompletedByDeliveringItsGoodsAndPaysItsReward()
	{
		NewGame();
		Town luebeck = Town("id_name_luebeck");
		Quest quest = luebeck.AddQuest(Game.questManager.CreateQuest(QuestPrototype.QuestType.RandomDelivery, luebeck));
		Assert.False(quest.CanBeCompleted());
		StoreInOffice(luebeck, quest.requestedGoods, quest.count);
		Assert.True(quest.CanBeCompleted());
		float money = Game.ControlledPlayer.Money;

		CompleteTaskInTown(luebeck, quest);

		Assert.DoesNotContain(quest, luebeck.allQuests);
		Assert.Equal(0, luebeck.kontorStorages[Game.playerFamily].TotalWeight);
		// The rewards drawn for the town's faction: a payment for the goods, standing or points.
		var rewards = luebeck.mayor.faction == factions.hanse ? quest.rewardsForHanseTowns : quest.rewardsForNonHanseTowns;
		Assert.Equal(rewards.OfType<RewardMoney>().Any(), Game.ControlledPlayer.Money > money);
	}

	[Fact]
	public void AFullTownRefusesAnOptionalQuestButAMandatoryOnePushesOutTheOldest()
	{
		NewGame();
		Town luebeck = Town("id_name_luebeck");
		luebeck.allQuests.Clear();
		Quest[] quests = Enumerable.Range(0, 3).Select(i => luebeck.AddQuest(Game.questManager.CreateQuest(QuestPrototype.QuestType.RandomDelivery, luebeck))).ToArray();
		Assert.Equal(3, luebeck.allQuests.Count);

		Assert.Null(luebeck.AddQuest(Game.questManager.CreateQuest(QuestPrototype.QuestType.RandomDelivery, luebeck)));
		Quest plague = luebeck.AddQuest(Game.questManager.CreateQuest(QuestPrototype.QuestType.Plague, luebeck), true);

		Assert.Equal(new[] { quests[1], quests[2], plague }, luebeck.allQuests);
	}

	[Fact]
	public void DeliveriesOfAnAmericanGoodMakeItKnownInEurope()
	{
		NewGame(creation => Get<UnityEngine.UI.Toggle>(creation, "startYear1450Toggle").isOn = false);
		goodId quinine = Game.mBaseGoods.Values.Where(g => g.mGoodNameID == "quinine").Select(g => (goodId)g.mID).Single();
		Assert.False(Game.IsKnownInEurope(quinine));

		for (int i = 0; i < 30 && !Game.IsKnownInEurope(quinine); i++)
		{
			Game.TriggerQuestForAmericanGood(quinine);
			// The office's goods count for a task only where the Hanse holds the mayor's seat.
			Town town = TownManager.instance.townIDs.Values.FirstOrDefault(t => t.mayor.faction == factions.hanse && t.allQuests.Any(q => q.requestedGoods == quinine));
			if (town != null)
			{
				Quest quest = town.allQuests.Last(q => q.requestedGoods == quinine);
				StoreInOffice(town, quinine, quest.count);
				CompleteTaskInTown(town, quest);
			}
		}

		Assert.InRange(Game.numQuestsFinishedToUnlockGood[(uint)quinine], Game.minQuestsToUnlockGood, Game.maxQuestsToUnlockGood);
		Assert.True(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.historicalEvents));
	}

	[Fact]
	public void TheCarrotScenarioAsksForMoneyGivesACogThenAsksForStanding()
	{
		NewGame();
		Assert.IsType<CarrotMissionMoney>(CurrentStep);
		RunMonths(1);
		MissionGetMoney mission = MissionManager.instance.triggeredMissions.OfType<MissionGetMoney>().Single();
		int ships = Game.playerFleet.Count;

		Assert.True(Game.ui.MissionWindow.activeSelf);
		Assert.Contains("Hanse", Get<UnityEngine.UI.Text>(Game.ui.MissionWindow.GetComponent<MissionWindow>(), "missionOrScenario").text);
		Game.ControlledPlayer.Money += 1000;

		Assert.True(mission.accomplished);
		Assert.Equal(ships + 1, Game.playerFleet.Count);
		// Standing changes still count in the next step, which asks for standing in the Hanse.
		Assert.IsType<CarrotMissionReputationForHanse>(CurrentStep);
		FamilyDiplomacy families = ((FactionCouncil)CouncilManager.instance.GetCouncil(factions.hanse, null)).CouncilFactionData.familyDiplomacy;
		int standing = families.GetStanding(Game.playerFamily);
		families.ChangeStanding(Game.playerFamily, 500);
		Assert.True(families.GetStanding(Game.playerFamily) > standing);
	}

	[Fact]
	public void TheTutorialStartsInTheFamilyTreeAndGoesOnStepByStep()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		// The tutorial holds the game paused while the player learns the family tree.
		Assert.False(GameHost.StartNewGame("Anna", creation => creation.tutorialToggle.isOn = true));
		GameHost.Frame();
		Assert.IsType<TutorialStepGoToFamilyGalleryAndShowHint>(CurrentStep);
		Assert.Equal(0, Game.ControlledPlayer.Money);
		Assert.Empty(Game.playerFleet);
		Assert.True(Game.preventEvents);

		// The family camera reports each kind of move the player makes with it: the wheel zooms in and out,
		// the arrow keys move it, and the mouse dragged with the right button held pans it.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		EngineHost.Scroll(1);
		GameHost.Frame();
		EngineHost.Scroll(-1);
		GameHost.Frame();
		foreach (KeyCode key in new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow })
		{
			EngineHost.PressKey(key);
			GameHost.Frame();
		}
		GameHost.DragMouse(1, new Vector3(10, 0, 0), 10);
		Assert.IsType<TutorialStepShowParents>(CurrentStep);
		Object.FindObjectOfType<ClickOnParents>().ShowFather();
		Assert.IsType<TutorialStepFindLetter>(CurrentStep);

		// The father's letter is opened on the scroll and closed with the letter window's button.
		Object.FindObjectOfType<TutorialFathersLetter>().Clicked();
		Assert.True(Game.ui.letterWindow.activeSelf);
		GameHost.Click(Game.ui.letterWindow.GetComponent<LetterWindow>().confirmButton);
		Assert.IsType<TutorialStepMissonButton>(CurrentStep);
		StyledButton missionButton = Game.ui.statusBar.missionButton.GetComponent<StyledButton>();
		GameHost.Click(missionButton);
		GameHost.Click(missionButton);
		Assert.IsType<TutorialStepBecomeCommercialAgent>(CurrentStep);

		// The mission window opened again lets the player be made agent in Luebeck; then back to the world map.
		GameHost.Click(missionButton);
		GameHost.Click(missionButton);
		Town luebeck = Town("id_name_luebeck");
		GameHost.OpenFamilyMember(Game.playerFamily.paterfamilias);
		GameHost.Click(Game.ui.individualView.setAsAgent);
		GameHost.Frame();
		GameHost.Click(Game.ui.individualView.jobScreen.listParent.GetComponentsInChildren<JobListItem>().Single(row => row.GetTownName() == luebeck.name).GetComponent<StyledButton>());
		Assert.IsType<TutorialStepBecomeCommercialAgent>(CurrentStep);
		GameHost.Click(Game.ui.statusBar.familyTreeButton);
		Assert.False(Game.ui.familyMenuOpen);
		Assert.IsType<TutorialStepShowGoodInfo>(CurrentStep);

		// The player reads the information of five goods in Luebeck's market.
		GameHost.ClickTown(luebeck);
		GameHost.Frame();
		foreach (TownMarketItem row in Game.ui.townMenuController.GetComponentsInChildren<TownMarketItem>().Take(5))
		{
			TooltipTrigger good = Get<TooltipTrigger>(row, "tooltipTrigger");
			var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			good.OnPointerEnter(pointer);
			GameHost.Frame();
			good.OnPointerExit(pointer);
		}
		Assert.IsType<TutorialStepPlayerEarnMoney>(CurrentStep);

		// The player sells the office's goods to the market, in packages of 100, until the money is earned.
		MarketMenuPage market = Game.ui.townMenuController.marketMenu;
		Assert.Equal(MarketItemView.StorageLocation.Kontor, market.RightMarketView.CurrentLocation);
		Get<UnityEngine.UI.Toggle>(market.marketFilters, "amount100Toggle").isOn = true;
		foreach (goodId good in luebeck.kontorStorages[Game.playerFamily].storageRoom.Keys.ToArray())
		{
			GameHost.ClickRow(GameHost.MarketRow(MarketItemView.StorageLocation.Kontor, good));
		}
		Assert.True(Game.ControlledPlayer.Money >= 1900);
		Assert.IsType<TutorialStepByTransporter>(CurrentStep);

		// A cog bought in Luebeck's shipyard; the player then selects its convoy on the map.
		ShipyardMenuPage shipyard = GameHost.OpenShipyard(luebeck);
		GameHost.Click(shipyard.contentShipyard1.GetComponentsInChildren<TownShipyardBuyItem>().First(offer => offer.offer.type == ShipType.cog).buyButton);
		GameHost.ConfirmPopup();
		Convoy convoy = Assert.Single(Game.playerFleet);
		Assert.IsType<TutorialStepShipMenu>(CurrentStep);
		GameHost.ClickWorld(convoy);
		Assert.IsType<TutorialStepShipInfo>(CurrentStep);

		// The founder, recalled from his office, takes command of the cog from his job list.
		GameHost.OpenFamilyMember(Game.playerFamily.paterfamilias);
		GameHost.Click(Game.ui.individualView.recallFromJob);
		GameHost.Click(Game.ui.individualView.setAsCaptian);
		GameHost.Frame();
		GameHost.Click(Game.ui.individualView.jobScreen.listParent.GetComponentsInChildren<JobListItem>().Single().GetComponent<StyledButton>());
		Assert.Same(Game.playerFamily.paterfamilias, convoy.FlagShip.Captain);
		Assert.IsType<TutorialStepLoadShip>(CurrentStep);

		// Salt bought from Luebeck's market onto the cog: the market tab shows the docked ship beside the market.
		goodId salt = Game.mBaseGoods.Values.Where(g => g.mGoodNameID == "salt").Select(g => (goodId)g.mID).Single();
		GameHost.ClickTab(market);
		Assert.Equal(MarketItemView.StorageLocation.Ship, market.RightMarketView.CurrentLocation);
		GameHost.ClickRow(GameHost.MarketRow(MarketItemView.StorageLocation.Market, salt));
		Assert.True(convoy.shipList[0].storage.storageRoom[salt].count >= 50);
		Assert.IsType<TutorialStepFindNowgorod>(CurrentStep);

		// The cog sails to Nowgorod, at the fastest speed the player picks, and sells its salt there.
		Town nowgorod = Town("id_name_nowgorod");
		GameHost.Click(Get<StyledButtonGroup>(Game.ui.statusBar, "speedGroup").buttons[3]);
		SailTo(convoy, nowgorod, 5000);
		GameHost.ClickTown(nowgorod);
		GameHost.Frame();
		GameHost.ClickRow(GameHost.MarketRow(MarketItemView.StorageLocation.Ship, salt));
		Assert.IsType<TutorialStepExploreNowgorod>(CurrentStep);

		// In Nowgorod the player looks at its production, its people and its council, then starts the staged election.
		GameHost.ClickTab(Get<ProductionMenuPage>(Game.ui.townMenuController, "productionMenu"));
		GameHost.ClickTab(Get<PopulationMenuPage>(Game.ui.townMenuController, "populationMenu"));
		CouncilMenuPage council = Get<CouncilMenuPage>(Game.ui.townMenuController, "councilMenu");
		GameHost.ClickTab(council);
		GameHost.Click(Get<GameObject>(council, "startManualElection").GetComponent<StyledButton>());
		Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<MayorElectionGame>() != null && Get<bool>(Object.FindObjectOfType<MayorElectionGame>(), "playerTurn"), 3000));
		MayorElectionGame election = Object.FindObjectOfType<MayorElectionGame>();
		// The player, for the candidate Bodo, looks at a councilman who does not vote for the Hanse; the bell then ends the round.
		GameHost.ClickInCouncil(election.allChairs[Enumerable.Range(2, 5).First(seat => election.gameData.votingLoyalities[seat] != factions.hanse)]);
		GameHost.ClickInCouncil(election.bellTooltipTrigger);
		Assert.True(GameHost.RunUntil(() => Game.ui.electionUI.resultWindow.IsOpen, 3000));
		GameHost.Frame();
		int ships = convoy.shipList.Count;
		GameHost.Click(GameHost.Button(Game.ui.electionUI.resultWindow, "CloseButton"));
		Assert.Equal(ships + 1, convoy.shipList.Count);

		// The cog and the carrack it was given leave Nowgorod, and the staged pirates attack.
		Undock(convoy);
		Assert.IsType<TutorialStepShipBattle>(CurrentStep);

		// The pirates catch up; the player fights on the board with the strongest strategy, and meets their attacks
		// without shields, confirming with the knife, until the battle ends.
		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 3000));
		BoardController board = BattleTests.ManualBattle();
		BattleStateMachine battle = board.StateMachine;
		BattleResultWindow result = Get<BattleResultWindow>(board.ui, "battleResultWindow");
		while (true)
		{
			Assert.True(GameHost.RunUntil(() => result.gameObject.activeSelf || battle.CurrentCombatant.IsPlayer && battle.CurrentState == BattleStateMachine.States.StrategyChoice
				|| battle.ReactingCombatant.IsPlayer && battle.CurrentState == BattleStateMachine.States.Reaction && Game.currentlySelectedKnife != null, 6000), battle.CurrentState.ToString());
			if (result.gameObject.activeSelf)
			{
				break;
			}
			// The battle UI follows the state on the next frame.
			GameHost.Frame();
			if (battle.CurrentCombatant.IsPlayer)
			{
				// A fleeing convoy chooses nothing: its flight goes on by itself.
				if (battle.CurrentCombatant.isFleeing)
				{
					continue;
				}
				// A strategy that has been used must rest for some turns, and some are not offered while the pirates flee;
				// the player takes the first one ready, fleeing last.
				BattleStrategy strategy = new[] { BattleStrategy.MaximumDamage, BattleStrategy.EnterFreighters, BattleStrategy.Protection, BattleStrategy.Flee }.First(s => battle.IsStrategyAvailable(s) && battle.CanStrategyBeSelected(s));
				BattleTests.ClickStrategy(board, strategy);
				Assert.True(GameHost.RunUntil(() => battle.CurrentCombatant.strategy == strategy && Game.currentlySelectedKnife != null, 120));
			}
			BattleTests.ConfirmWithKnife(board);
			GameHost.Frame();
		}
		GameHost.Click(GameHost.Button(result, "OkButton"));
		Assert.True(GameHost.RunUntil(() => !ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene).isLoaded, 60));
		// The mission window tells how the battle went; closing it ends the step.
		Assert.IsType<MissionEndShipBattle>(MissionManager.instance.triggeredMissions.Last());
		Assert.True(Game.ui.MissionWindow.activeSelf);
		GameHost.Click(missionButton);
		Assert.IsType<TutorialStepMarriage>(CurrentStep);

		// The other families now have grown sons and daughters: the founder searches a spouse and marries.
		Individual founder = Game.playerFamily.paterfamilias;
		GameHost.OpenFamilyMember(founder);
		GameHost.Click(Game.ui.individualView.searchForSpouse);
		GameHost.Click(Game.ui.individualView.marriageScreen.content.GetComponentsInChildren<MarriageListItem>()[0].GetComponent<StyledButton>());
		GameHost.Click(Game.ui.individualView.decideForSpouse.GetComponent<StyledButton>());
		Assert.NotNull(founder.spouse);
		Assert.IsType<MissionMarrySpouse>(MissionManager.instance.triggeredMissions.Last());
		GameHost.Click(missionButton);
		Assert.IsType<TutorialStepTutorialEnded>(CurrentStep);
		Assert.False(Game.preventEvents);
		Assert.True(MessageSystem.instance.gameObject.activeSelf);

		// Closing the tutorial's last mission hands the game over to the carrot scenario.
		Assert.True(Game.ui.MissionWindow.activeSelf);
		GameHost.Click(missionButton);
		Assert.IsType<CarrotMissionMoney>(CurrentStep);
	}

	[Fact]
	public void APlagueRunsItsMonthsAndEnds()
	{
		NewGame();
		Town hamburg = Town("id_name_hamburg");
		int population = hamburg.market.population;
		EventController.instance.StartEvent(hamburg, EventController.EventType.ET_PLAGUE);
		Assert.True(EventController.instance.IsEventRunning(hamburg, EventController.EventType.ET_PLAGUE));
		Assert.Contains(hamburg.allQuests, q => q.type == QuestPrototype.QuestType.Plague);

		RunMonths(Game.generalConfig.plagueDurationTownMax);

		Assert.False(EventController.instance.IsEventRunning(hamburg));
		Assert.DoesNotContain(hamburg.allQuests, q => q.type == QuestPrototype.QuestType.Plague);
		Assert.True(hamburg.market.population < population);
	}

	[Fact]
	public void APlagueEndsWhenItsMedicineIsDelivered()
	{
		NewGame();
		Town luebeck = Town("id_name_luebeck");
		EventController.instance.StartEvent(luebeck, EventController.EventType.ET_PLAGUE);
		Quest medicine = luebeck.allQuests.Single(q => q.type == QuestPrototype.QuestType.Plague);
		StoreInOffice(luebeck, medicine.requestedGoods, medicine.count);

		CompleteTaskInTown(luebeck, medicine);

		Assert.False(EventController.instance.IsEventRunning(luebeck));
		Assert.DoesNotContain(luebeck.allQuests, q => q.type == QuestPrototype.QuestType.Plague);
	}

	[Fact]
	public void AFireBreaksOutWhenItsCountdownEndsAndBurnsOut()
	{
		NewGame();
		Town hamburg = Town("id_name_hamburg");
		Game.generalConfig.fireProbability = 1000f;
		EventController.instance.helper.monthsUntilFire[hamburg.townID] = 1;

		RunMonths(1);
		Assert.True(EventController.instance.IsEventRunning(hamburg, EventController.EventType.ET_FIRE));
		Assert.Contains(HintManager.HintTrigger.HintFire, HintManager.instance.TriggeredHints);
		Assert.True(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.disasters));
		RunMonths(1);

		Assert.False(EventController.instance.IsEventRunning(hamburg));
		Assert.True(EventController.instance.GetMonthsUntilFire(hamburg) >= Game.generalConfig.fireMonthsMin - 1);
	}

	[Fact]
	public void NoEventStartsWhileTheGamePreventsEvents()
	{
		NewGame();
		Game.preventEvents = true;
		EventController.instance.StartEvent(Town("id_name_hamburg"), EventController.EventType.ET_PLAGUE);
		Assert.False(EventController.instance.IsEventRunning(EventController.EventType.ET_PLAGUE));
	}

	[Fact]
	public void ThePKeyStartsNoPlagueWithoutTheDeveloperMenu()
	{
		NewGame();
		EngineHost.PressKey(KeyCode.P);
		GameHost.RunUntil(() => false, 5);
		Assert.False(EventController.instance.IsEventRunning(EventController.EventType.ET_PLAGUE));
	}

	[Fact]
	public void AmericaIsDiscoveredInTheMonthOf1492ByTheScenariosBackgroundStep()
	{
		NewGame();
		Assert.False(Game.americaDiscovered);
		Assert.DoesNotContain(TownManager.instance.townIDs.Values, t => t.market.aerea == economicAera.oversea);
		// The game's clock in the last days of September 1491 (month 17892), as a game running since 1450 reaches it.
		Set(Game, "_gameMonths", 17892);
		Set(Game, "totalTime", (17893 - 0.05) * Game.generalConfig.secondsMonth);

		Assert.True(GameHost.RunUntil(() => Game.gameMonths == 17893, 60));

		Assert.True(Game.americaDiscovered);
		Assert.Equal(1492, Game.currentDate.Year);
		Assert.All(TownManager.instance.townIDs.Values.Where(t => t.market.aerea == economicAera.oversea), t => Assert.NotNull(t.mayor));
		Assert.Contains(TownManager.instance.townIDs.Values, t => t.market.aerea == economicAera.oversea);
		Assert.True(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.historicalEvents));
	}

	[Fact]
	public void APlagueDrawnByTheMonthlyRollSpreadsWithAShipThatDockedInTheTown()
	{
		NewGame();
		Game.generalConfig.plagueProbability = 100;
		Game.generalConfig.chanceToInfectShip = 100;
		Set(Game, "monthsUntilPlague", 1);
		RunMonths(1);
		Town[] plagueTowns = TownManager.instance.townIDs.Values.Where(t => EventController.instance.IsEventRunning(t, EventController.EventType.ET_PLAGUE)).ToArray();
		Town source = Assert.Single(plagueTowns);
		Assert.Contains(HintManager.HintTrigger.HintPlagueCity, HintManager.instance.TriggeredHints);

		// A well-supplied crew in full spirits that the plague does not demoralise, and a sickness that lasts a year,
		// so neither the monthly roll nor the months cure the ship on a long voyage.
		Game.generalConfig.plagueLossShipMoraleFactor = 1f;
		Game.generalConfig.plagueDurationShipMin = Game.generalConfig.plagueDurationShipMax = 12;
		Convoy convoy = Game.playerFleet[0];
		convoy.shipList.ForEach(ship => ship.shipData.moral = ship.shipData.maxMoral = 100);
		convoy.AddSupplies(convoy.TotalSupplySpace);
		SailTo(convoy, source);
		Assert.True(convoy.HasPlague);
		// The nearest town, without medicine in its market, where the sick ship finds no cure.
		Town target = TownManager.instance.townIDs.Values.Where(t => t != source).OrderBy(t => Vector3.Distance(t.pierPosition, source.pierPosition)).First();
		if (target.market.stocklist.ContainsKey((goodId)Game.generalConfig.medicineGoodId))
		{
			target.market.stocklist[(goodId)Game.generalConfig.medicineGoodId].count = 0;
		}

		SailTo(convoy, target);

		Assert.True(EventController.instance.IsEventRunning(target, EventController.EventType.ET_PLAGUE));
		Assert.Contains(target.allQuests, q => q.type == QuestPrototype.QuestType.Plague);
	}

	/// <summary>Selects the convoy and right-clicks the town, as the player orders it there, and waits until it docks.</summary>
	static void SailTo(Convoy convoy, Town town, int maxFrames = 3000)
	{
		if (convoy.docked)
		{
			Undock(convoy);
		}
		GameHost.ClickWorld(convoy);
		GameHost.ClickWorld(town, right: true);
		Assert.True(GameHost.RunUntil(() => convoy.docked && convoy.shipList.All(s => town.market.shipsInHarborList.Contains(s)), maxFrames));
	}

	/// <summary>Selects the docked convoy and sends it to the sea beside the town, and waits until it has left.</summary>
	static void Undock(Convoy convoy)
	{
		GameHost.ClickWorld(convoy);
		GameHost.ClickSea(convoy.transform.position + new Vector3(0, 0, -20));
		Assert.True(GameHost.RunUntil(() => !convoy.docked, 60));
	}

	[Fact]
	public void StartingIn1500PlacesTheAmericanTownsWithMayorsAndSimulatesThem()
	{
		NewGame(creation => Get<UnityEngine.UI.Toggle>(creation, "startYear1450Toggle").isOn = false);
		Assert.True(Game.americaDiscovered);
		Town[] oversea = TownManager.instance.townIDs.Values.Where(t => t.market.aerea == economicAera.oversea).ToArray();
		Assert.NotEmpty(oversea);
		Assert.All(oversea, t => Assert.NotNull(t.mayor));
		Assert.Equal(1500, Game.currentDate.Year);
		int[] stocks = oversea.Select(Stock).ToArray();

		RunMonths(1);

		Assert.NotEqual(stocks, oversea.Select(Stock).ToArray());
	}

	[Fact]
	public void AMessageExpiresAfterItsMonths()
	{
		NewGame();
		MessageSystem.instance.AddMessage(new MessageData { titleKey = "id_message_event_plague_title", descriptionKey = "id_message_event_plague", messageType = MessageDataType.disasters });
		Assert.True(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.disasters));

		RunMonths(3);

		Assert.False(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.disasters));
	}

	[Fact]
	public void AMessageBoxOpensOnItsClickPagesItsMessagesAndDeletesThem()
	{
		NewGame();
		Convoy convoy = Game.playerFleet[0];
		for (int i = 0; i < 2; i++)
		{
			MessageSystem.instance.AddMessage(new MessageData { titleKey = "id_message_event_plague_title", descriptionKey = "id_message_event_plague", messageType = MessageDataType.disasters, location = new MessageLocation(convoy) });
		}
		MessageDetailBox detail = MessageSystem.instance.detailBox;
		GameHost.Click(MessageSystem.instance.activeMessageBoxes[MessageDataType.disasters].GetComponent<StyledButton>());
		Assert.Equal("2/2", detail.countText.text);
		// The focus button takes the camera to the message's convoy.
		GameHost.Click(detail.focus.GetComponent<StyledButton>());
		Assert.Same(convoy.transform, Get<Transform>(CameraController.instance, "toFollow"));

		GameHost.Click(detail.indexButtonLeft);
		Assert.Equal("1/2", detail.countText.text);
		GameHost.Click(detail.indexButtonRight);
		Assert.Equal("2/2", detail.countText.text);
		GameHost.Click(detail.deleteButton);
		Assert.Equal("1/1", detail.countText.text);
		GameHost.Click(detail.deleteButton);

		Assert.False(detail.gameObject.activeSelf);
		Assert.False(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.disasters));
	}

	class Answer : MessageCallback
	{
		public int calls;
		public override void Call() { calls++; }
	}

	[Fact]
	public void ADecisionPausesTheGameUntilItsAnswerCallsItsCallback()
	{
		NewGame();
		Answer answer = new Answer();
		MessageSystem.instance.AddDecisionMessage(new DecisionMessageData { titleKey = "id_message_event_pirates_appear", descriptionKey = "id_message_event_pirates_appear",
			messageType = MessageDataType.pirates, option1 = answer, option2 = new Answer() });
		Assert.True(MessageSystem.instance.detailBox.gameObject.activeSelf);
		Assert.Equal(0, Time.timeScale);

		GameHost.Click(MessageSystem.instance.detailBox.button1.GetComponent<StyledButton>());

		Assert.Equal(1, answer.calls);
		Assert.True(Time.timeScale > 0);
		Assert.False(MessageSystem.instance.activeMessageBoxes.ContainsKey(MessageDataType.pirates));
	}

	static string HintText => HintManager.instance.hintWindow.GetComponent<TutorialHelpText>().content.GetComponent<UnityEngine.UI.Text>().text;

	[Fact]
	public void AHintShowsOnceAndItsWindowPagesThroughTheHints()
	{
		NewGame();
		HintManager.instance.TriggerHint(HintManager.HintTrigger.HintTasks, HintWindow.HintWindowPosition.left);
		HintManager.instance.TriggerHint(HintManager.HintTrigger.HintTasks, HintWindow.HintWindowPosition.left);

		Assert.Single(HintManager.instance.TriggeredHints, HintManager.HintTrigger.HintTasks);
		Assert.True(HintManager.instance.hintWindow.gameObject.activeSelf);
		Assert.Equal(0, HintManager.instance.GetNumUnreadHints());
		string tasks = HintText;
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_hinttasks"), tasks);
		Assert.DoesNotContain("not found", tasks + HintManager.instance.hintWindow.GetComponent<TutorialHelpText>().title.GetComponent<UnityEngine.UI.Text>().text);

		// The window open shows each new hint; its arrows go back and forth, its button closes and opens it.
		HintManager.instance.TriggerHint(HintManager.HintTrigger.HintFire, HintWindow.HintWindowPosition.left);
		string fire = HintText;
		Assert.NotEqual(tasks, fire);
		GameHost.Click(Get<StyledButton>(HintManager.instance.hintWindow, "buttonLeft"));
		Assert.Equal(tasks, HintText);
		GameHost.Click(Get<StyledButton>(HintManager.instance.hintWindow, "buttonRight"));
		Assert.Equal(fire, HintText);
		StyledButton hintButton = HintManager.instance.hintButton.GetComponent<StyledButton>();
		GameHost.Click(hintButton);
		Assert.False(HintManager.instance.hintWindow.gameObject.activeSelf);
		GameHost.Click(hintButton);
		Assert.True(HintManager.instance.hintWindow.gameObject.activeSelf);
	}

	[Fact]
	public void ANewMissionStaysUnreadUntilItsWindowIsOpenedWhoseArrowsPageThroughTheMissions()
	{
		NewGame();
		Mission[] missions = { new MissionGetMoney("id_mission_getmoney_title", "id_mission_getmoney", 9000), new MissionGetMoney("id_mission_getkontor_title", "id_mission_getmoney", 9000) };
		foreach (Mission mission in missions)
		{
			MissionManager.instance.TriggerMission(mission, false);
		}
		Assert.Empty(MissionManager.instance.readMissions);

		GameHost.Click(Game.ui.statusBar.missionButton.GetComponent<StyledButton>());
		Assert.True(Game.ui.MissionWindow.activeSelf);
		Assert.Equal(new[] { missions[1] }, MissionManager.instance.readMissions);
		MissionWindow window = Game.ui.MissionWindow.GetComponent<MissionWindow>();
		GameHost.Click(Get<StyledButton>(window, "buttonLeft"));
		Assert.Equal(missions[0].caption, Get<UnityEngine.UI.Text>(window, "caption").text);
		Assert.Equal(2, MissionManager.instance.readMissions.Count);
		GameHost.Click(Get<StyledButton>(window, "buttonRight"));
		Assert.Equal(missions[1].caption, Get<UnityEngine.UI.Text>(window, "caption").text);
	}
}
