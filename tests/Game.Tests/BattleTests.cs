using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BattleTests : OwnDocuments
{
	static Convoy player, pirate;

	/// <summary>A new game from the host, with the player's convoy.</summary>
	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		player = GameHost.PlayerConvoy();
	}

	/// <summary>A new game; pirates appear beside the player's convoy, which is ordered to attack them.</summary>
	static void AttackPirates()
	{
		NewGame();
		pirate = GameHost.PirateRaidAt(player.transform.position + new Vector3(3, 0, 0));
		player.BattleTarget = pirate;
	}

	[Fact]
	public void AConvoyThatMeetsPiratesIsOfferedTheBattle()
	{
		AttackPirates();

		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600));
		Assert.Equal("id_message_decision_you_attacked_title", MessageSystem.instance.detailBox.currentData.titleKey);
		Assert.IsType<MessageCallbackManualBattle>(MessageSystem.instance.detailBox.currentData.option1);
		Assert.IsType<MessageCallbackSkipBattle>(MessageSystem.instance.detailBox.currentData.option2);
	}

	[Fact]
	public void ASkippedBattleEndsWithTheStateMachinesResult()
	{
		AttackPirates();
		GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600);
		// The two convoys: a pirate cog with two cannons against the player's cog, carrack and a galleon.
		while (pirate.shipList.Count > 1)
		{
			Ship ship = pirate.shipList[1];
			pirate.RemoveShip(ship);
			Object.Destroy(ship.gameObject);
		}
		pirate.shipList[0].shipData.cannons = 2;
		player.CreateShip(ShipType.galleon);
		Random.InitState(7);

		Decide(2);
		BattleUI battleUI = GameController.instance.ui.battleUI;
		BattleResultWindow window = SceneWiring.Get<BattleResultWindow>(battleUI, "battleResultWindow");
		Assert.True(GameHost.RunUntil(() => window.gameObject.activeSelf, 600));
		BattleStateMachine battle = battleUI.stateMachine;

		// The pirates, outnumbered and hit in their sails, fled: no winner.
		Assert.Equal(BattleStateMachine.States.AfterEndBattle, battle.CurrentState);
		Assert.Null(battle.winner);
		Assert.Equal(player, window.PlayerCombatant.convoy);
		Assert.Single(window.OpponentCombatant.fledShips);
		Assert.True(pirate.shipList[0].shipData.sails < pirate.shipList[0].shipData.maxSails);
		Assert.Contains(player.shipList, ship => ship.shipData.hull < ship.shipData.maxHull);
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled"), window.battleResultText.text);

		ConfirmResult(battleUI);

		Assert.Equal(BattleStateMachine.States.None, battle.CurrentState);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(3, player.shipList.Count);
		Assert.False(pirate.shipList[0].battleShip.IsFled);
		Assert.False(player.inBattle || pirate.inBattle);
	}

	/// <summary>Hears how a battle ended, as the missions (the tutorial's battle step among them) hear it.</summary>
	class EndBattleHeard : Mission
	{
		public MissionEventEndBattle.TutorialBattleResult? result;
		public override string GetCaption() { return ""; }
		public override string GetDescription() { return ""; }
		public override void OnMissionEvent(MissionEvent missionEvent)
		{
			if (missionEvent is MissionEventEndBattle)
				result = ((MissionEventEndBattle)missionEvent).result;
		}
	}

	[Fact]
	public void ASkippedBattleThePlayerWinsWithoutFleeingIsAWinForTheMissions()
	{
		AttackPirates();
		GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600);
		// The pirates' galleon can neither shoot nor get away.
		HarmlessPirates();
		pirate.shipList[0].shipData.sails = 0;
		EndBattleHeard heard = new EndBattleHeard();
		MissionManager.instance.TriggerMission(heard, false);

		Decide(2);
		BattleUI battleUI = GameController.instance.ui.battleUI;
		BattleResultWindow window = SceneWiring.Get<BattleResultWindow>(battleUI, "battleResultWindow");
		Assert.True(GameHost.RunUntil(() => window.gameObject.activeSelf, 600));

		Assert.True(battleUI.stateMachine.winner.IsPlayer);
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_battle_result_win"), window.battleResultText.text);
		Assert.Equal(MissionEventEndBattle.TutorialBattleResult.won, heard.result);
	}

	/// <summary>The manual battle chosen in the decision message, on its board at the player's strategy choice.</summary>
	internal static BoardController ManualBattle()
	{
		GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600);
		Decide(1);
		GameHost.RunUntil(() => ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene).isLoaded, 60);
		BoardController board = Object.FindObjectOfType<BoardController>();
		// The battle UI takes the board's knife when it shows the first turn.
		GameHost.RunUntil(() => board.ui != null && board.ui.confirmKnife == board.confirmKnife, 60);
		return board;
	}

	/// <summary>The player picks a strategy with its button and confirms it with the knife once the knife is there.</summary>
	static void PlayStrategy(BoardController board, int strategy)
	{
		ClickStrategy(board, (BattleStrategy)strategy);
		// The board previews the strategy's moves and attacks, then the knife is clicked.
		Assert.True(GameHost.RunUntil(() => board.StateMachine.HasPlannedAttacks() && GameController.instance.currentlySelectedKnife != null, 120));
		ConfirmWithKnife(board);
	}

	/// <summary>The player clicks a strategy's button in the battle UI.</summary>
	internal static void ClickStrategy(BoardController board, BattleStrategy strategy)
	{
		GameHost.Click(SceneWiring.Get<GameObject>(board.ui, "strategyButtons").GetComponent<StyledButtonGroup>().buttons[(int)strategy - 1]);
	}

	/// <summary>The player clicks the result window's OK.</summary>
	static void ConfirmResult(BattleUI ui)
	{
		GameHost.Click(SceneWiring.Get<BattleResultWindow>(ui, "battleResultWindow").GetComponentsInChildren<StyledButton>(true).Single(button => button.name == "OkButton"));
	}

	/// <summary>The player clicks an option of the battle's decision: the first fights on the board, the second lets it be resolved.</summary>
	static void Decide(int option)
	{
		MessageDetailBox box = MessageSystem.instance.detailBox;
		GameHost.Click((option == 1 ? box.button1 : box.button2).GetComponent<StyledButton>());
	}

	/// <summary>The player clicks the board's knife, which confirms a strategy or a reaction.</summary>
	internal static void ConfirmWithKnife(BoardController board)
	{
		board.confirmKnife.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	[Fact]
	public void AManualBattleIsPlayedOnTheBoardAndFinishedAutomatically()
	{
		AttackPirates();
		Random.InitState(3);
		BoardController board = ManualBattle();
		BattleStateMachine battle = board.StateMachine;
		Assert.Same(battle, GameController.instance.ui.battleUI.stateMachine);
		Assert.True(GameController.instance.ui.battleUI.gameObject.activeSelf);
		Assert.True(battle.CurrentCombatant.IsPlayer);
		Assert.Equal(player.shipList.Count + pirate.shipList.Count, board.shipModels.Count);
		// Escape opens the escape menu on the board as well.
		GameHost.EscapeMenu();
		EscapeMenuController escape = SceneWiring.Get<EscapeMenuController>(GameHost.PersistentUI, "escapeMenuController");
		Assert.True(escape.IsOpen);
		escape.CloseWindow();

		// Maximum damage, confirmed with the knife: the dice are thrown and the state machine waits for them.
		PlayStrategy(board, 1);
		Assert.Equal(BattleStrategy.MaximumDamage, battle.CurrentCombatant.strategy);
		Assert.NotEqual(BattleStateMachine.States.StrategyChoice, battle.CurrentState);
		Animator dice = SceneWiring.Get<Animator>(board.diceThrow, "diceAnimator");
		Assert.True(GameHost.RunUntil(() => dice.GetCurrentAnimatorStateInfo(0).IsName("throw"), 600), battle.CurrentState.ToString());
		Assert.Equal(BattleStateMachine.States.PerformActions, battle.CurrentState);
		Assert.True(GameHost.RunUntil(() => battle.CurrentState == BattleStateMachine.States.VisualizeActions, 300), battle.CurrentState.ToString());
		Assert.True(board.diceThrow.Finished);
		Assert.Contains(pirate.shipList, ship => ship.shipData.hull < ship.shipData.maxHull || ship.shipData.sails < ship.shipData.maxSails);

		// The pirates' turn, then the player's again.
		Assert.True(GameHost.RunUntil(() => !battle.CurrentCombatant.IsPlayer, 3000), battle.CurrentState.ToString());
		Assert.True(GameHost.RunUntil(() => battle.CurrentCombatant.IsPlayer && battle.CurrentState == BattleStateMachine.States.StrategyChoice, 3000), battle.CurrentState.ToString());

		// The fight log opens to its full height.
		GameObject log = SceneWiring.Get<GameObject>(board.ui, "battleLog");
		GameHost.Click(log.GetComponentInChildren<StyledButton>());
		Assert.Equal(550, log.GetComponent<RectTransform>().sizeDelta.y);

		// Calculated to the end, after the confirmation popup.
		GameHost.Click(board.ui.normalButtons.GetComponentsInChildren<StyledButton>(true).Single());
		SceneWiring.Get<PopupController>(GameHost.PersistentUI, "popupController").OnConfirmClick();
		BattleResultWindow window = SceneWiring.Get<BattleResultWindow>(board.ui, "battleResultWindow");
		Assert.True(GameHost.RunUntil(() => window.gameObject.activeSelf, 600));
		Assert.Equal(BattleStateMachine.States.AfterEndBattle, battle.CurrentState);
		Assert.True(battle.battleInfo.wasManualBattleSimulatedToEnd);

		ConfirmResult(board.ui);
		GameHost.RunUntil(() => !ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene).isLoaded, 60);
		Assert.False(ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene).isLoaded);
		Assert.False(player.inBattle);
	}

	[Fact]
	public void APirateTransporterBoardedOnTheBoardJoinsTheWinnersConvoy()
	{
		AttackPirates();
		// The pirates: two cogs, their crews gone, the sails of one almost and of the other all.
		while (pirate.shipList.Count > 1)
		{
			Ship extra = pirate.shipList[1];
			pirate.RemoveShip(extra);
			Object.Destroy(extra.gameObject);
		}
		Ship[] cogs = { pirate.shipList[0], pirate.CreateShip(ShipType.cog) };
		foreach (Ship cog in cogs)
		{
			cog.shipData.sails = 1;
			cog.shipData.moral = 0;
		}
		cogs[1].shipData.sails = 0;
		int playerShips = player.shipList.Count;
		BoardController board = ManualBattle();
		BattleStateMachine battle = board.StateMachine;

		// Boarding the freighters, confirmed with the knife, until the battle is over.
		BattleResultWindow window = SceneWiring.Get<BattleResultWindow>(board.ui, "battleResultWindow");
		PlayStrategy(board, 2);
		Assert.True(GameHost.RunUntil(() => window.gameObject.activeSelf, 3000), battle.CurrentState.ToString());
		Assert.Same(battle.winner, window.PlayerCombatant);
		// The boarded cogs are the loot shown on the player's side, one at a time, stepped through with the arrows.
		LootItem loot = window.GetComponentInChildren<LootItem>();
		Assert.Equal(cogs.Select(cog => cog.battleShip), loot.Loot);
		GameHost.Click(SceneWiring.Get<StyledButton>(loot, "buttonRight"));
		Assert.Equal(1, SceneWiring.Get<int>(loot, "currentLootIndex"));
		GameHost.Click(SceneWiring.Get<StyledButton>(loot, "buttonLeft"));
		Assert.Equal(0, SceneWiring.Get<int>(loot, "currentLootIndex"));
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_battle_result_win"), window.battleResultText.text);

		ConfirmResult(board.ui);

		// The cogs sail with the player now, their goods free, a day later too; the pirates' captain died; the first won battle is an achievement.
		System.DateTime day = GameController.instance.currentDate;
		Assert.True(GameHost.RunUntil(() => GameController.instance.currentDate > day, 600));
		Assert.NotEmpty(cogs[0].storage.storageRoom.Values);
		Assert.All(cogs[0].storage.storageRoom.Values, good => Assert.Equal(0, good.AveragePrice));
		Assert.Equal(playerShips + 2, player.shipList.Count);
		Assert.Contains(cogs[1], player.shipList);
		Assert.Empty(pirate.shipList);
		Assert.Equal(GameController.instance.ControlledPlayer.Data.Faction, cogs[1].Captain.faction);
		Assert.Contains("ACHIEVEMENT_FIRST_BATTLE_WON", Steamworks.SteamUserStats.Achieved);
		Assert.False(player.inBattle);
	}

	[Fact]
	public void DamageFollowsTheAttackersAmmoAndShieldsHalveIt()
	{
		AttackPirates();
		BattleShip attacker = player.shipList[0].battleShip, defender = pirate.shipList[0].battleShip;
		Individual captain = player.FlagShip.Captain;
		captain.firstTrait = captain.secondTrait = Trait.None;
		player.shipList[0].shipData.cannons = 5;
		player.shipList[0].shipData.attack = 1.5f;
		Assert.Equal(7, attacker.Damage);

		(AmmoType ammo, BattleStrategy strategy, int hull, int sails, int moral)[] cases =
		{
			(AmmoType.Cannonball, BattleStrategy.MaximumDamage, 7 + 4, 0, 0),
			(AmmoType.Chains, BattleStrategy.MaximumDamage, 3 + 4, 3 + 4, 0),
			(AmmoType.Shrapnel, BattleStrategy.MaximumDamage, 3 + 4, 0, 3 + 4),
			// Boarding spares the hull.
			(AmmoType.Chains, BattleStrategy.EnterFreighters, 0, 3 + 4, 0),
		};
		foreach (var c in cases)
		{
			player.shipList[0].shipData.ammoType = c.ammo;
			AttackAction attack = new AttackAction(attacker, defender, true) { usedStrategy = c.strategy };
			attack.CalculateDamage(4);
			Assert.Equal((c.hull, c.sails, c.moral), (attack.damageHull, attack.damageSails, attack.damageMoral));
		}

		// A shield halves each part (truncated); values stop at zero; a ship attacking itself sinks.
		int hullBefore = defender.Hull, sailsBefore = defender.Sails;
		AttackAction shielded = new AttackAction(attacker, defender, true, 11, 7, 0) { damageMultiplier = 0.5f };
		shielded.ApplyAction();
		Assert.Equal((hullBefore - 5, sailsBefore - 3), (defender.Hull, defender.Sails));
		new AttackAction(attacker, defender, true, 0, 1000, 0).ApplyAction();
		Assert.Equal(0, defender.Sails);
		Assert.False(defender.CanMove);
		AttackAction sink = new AttackAction(defender, defender, false);
		sink.CalculateDamage(2);
		sink.ApplyAction();
		Assert.True(defender.IsDestroyed);
	}

	/// <summary>
	/// The player's convoy attacks a Danish family's convoy: Denmark's council counts the Hanse's attack; with the
	/// attacks of the year at the limit its gathering goes to war with the Hanse, and Danish convoys then attack
	/// the player's.
	/// </summary>
	[Fact]
	public void AnAttackOnAnotherFactionsConvoyCountsTowardWarAtItsCouncilsGathering()
	{
		NewGame();
		// The councils start on the next frame.
		GameHost.Frame();
		// Out at sea beyond Nowgorod, off every lane: the Danes at war attack the last Hanse convoy within their reach,
		// and a family's convoy passing by Luebeck drew them away from the player's now and then.
		player.navAgent.Warp(new Vector3(1000, 0, 800));
		GameController game = GameController.instance;
		FactionCouncil denmark = (FactionCouncil)CouncilManager.instance.GetCouncil(factions.danmark);
		PlayerTrader dane = CouncilManager.instance.CouncilFamilies.First(f => f.council == denmark).playerTrader;
		Convoy danish = GameHost.ConvoyOf(dane, player.transform.position + new Vector3(3, 0, 0), ShipType.galleon);
		// The Hanse attacked Danish ships once less than war takes this year.
		for (int i = 1; i < game.generalConfig.numAttacksForWar; i++)
			denmark.NotifyShipAttackedBy(factions.hanse);
		Random.InitState(5);

		player.BattleTarget = danish;
		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600));
		var attacks = SceneWiring.Get<List<Dictionary<factions, int>>>(denmark, "numAttackedShipsInObservedTimeFrame");
		Assert.Equal(game.generalConfig.numAttacksForWar, attacks.Last()[factions.hanse]);
		Decide(2);
		BattleUI battleUI = game.ui.battleUI;
		Assert.True(GameHost.RunUntil(() => SceneWiring.Get<BattleResultWindow>(battleUI, "battleResultWindow").gameObject.activeSelf, 600));
		ConfirmResult(battleUI);
		Assert.Equal(FactionRelationship.Neutral, denmark.GetRelationShipTo(factions.hanse));
		MessageData shown = MessageSystem.instance.detailBox.currentData;

		// Denmark's gathering: war with the Hanse, told in a message.
		SceneWiring.Set(denmark, "numMonthsUntilFactionGathering", 1);
		int month = game.gameMonths + 1;
		Assert.True(GameHost.RunUntil(() => game.gameMonths >= month, 700));
		Assert.Equal(FactionRelationship.War, denmark.GetRelationShipTo(factions.hanse));

		// Danish convoys now turn on the player's convoy (a second one spawned beside the first, as the game
		// splits a convoy).
		Convoy sibling = game.SpawnSiblingConvoy(danish);
		sibling.CreateShip(ShipType.galleon);
		// A new decision, not the first battle's one that the box may still hold; the Danes may already have attacked
		// while the month passed.
		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData != shown && MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600));
		Assert.Equal("id_message_decision_convoy_attacked_title", MessageSystem.instance.detailBox.currentData.titleKey);
		// The attacker's name, the family's id, is the message's place.
		Assert.StartsWith(dane.Data.ID, MessageSystem.instance.detailBox.currentData.locationName);
	}

	/// <summary>Pirates that fight a family's convoy are not drawn into the player's attack until that battle is over.</summary>
	[Fact]
	public void AConvoyInABattleIsNotPutIntoASecondOne()
	{
		NewGame();
		GameHost.Frame();
		Convoy prey = GameHost.ConvoyOf(CouncilManager.instance.CouncilFamilies.First().playerTrader, player.transform.position + new Vector3(4, 0, 0), ShipType.galleon, ShipType.galleon);
		pirate = GameHost.PirateRaidAt(prey.transform.position + new Vector3(1, 0, 0));
		pirate.BattleTarget = prey;
		Assert.True(GameHost.RunUntil(() => prey.inBattle, 60));

		player.BattleTarget = pirate;
		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData || !prey.inBattle || prey.shipList.Count == 0, 3000));
		Assert.False(MessageSystem.instance.detailBox.currentData is DecisionMessageData);
		Assert.False(player.inBattle);
	}

	/// <summary>The pirates' convoy: one galleon, its crew's morale broken so it cannot fire.</summary>
	static void HarmlessPirates()
	{
		while (pirate.shipList.Count > 0)
		{
			Ship ship = pirate.shipList[0];
			pirate.RemoveShip(ship);
			Object.Destroy(ship.gameObject);
		}
		pirate.CreateShip(ShipType.galleon).shipData.moral = 0;
	}

	/// <summary>A battle of the two convoys resolved without the board, initialised: the player's side chooses first.</summary>
	static BattleStateMachine ResolvedBattle()
	{
		BattleStateMachine battle = new BattleStateMachine(new BattleInfo(player, pirate) { skip = true });
		battle.StartBattle();
		battle.ProcessBattleTurnSkip();
		Assert.True(battle.CurrentCombatant.IsPlayer);
		return battle;
	}

	/// <summary>Steps the resolved battle until the condition holds.</summary>
	static bool StepUntil(BattleStateMachine battle, System.Func<bool> condition)
	{
		for (int step = 0; step < 200 && !condition(); step++)
			battle.ProcessBattleTurnSkip();
		return condition();
	}

	/// <summary>
	/// The player's side flees: from then on it chooses nothing else and the opponent can't flee; round by round
	/// the fast ships leave, then the medium, then the slow, each tier's front ships first falling back a row;
	/// when the last ships leave, the ship that cannot move sinks. No one wins; the fled ships sail on.
	/// </summary>
	[Fact]
	public void AFleeingSideLeavesByItsShipsSpeedsAndSinksTheShipThatCannotMove()
	{
		AttackPirates();
		HarmlessPirates();
		player.CreateShip(ShipType.galleon);
		player.CreateShip(ShipType.flute);
		BattleStateMachine battle = ResolvedBattle();
		Combatant us = battle.CurrentCombatant;
		BattleShip[] ships = us.allShips.ToArray();
		// Fast, medium and slow, all in the front row (board row 5-9), and one without sails.
		Assert.All(ships, ship => Assert.InRange(ship.pos, 5, 9));
		ships[0].ship.shipData.speed = 7;
		ships[1].ship.shipData.speed = 5;
		ships[2].ship.shipData.speed = 3;
		ships[3].Sails = 0;
		int[] start = ships.Select(ship => ship.pos).ToArray();

		us.strategy = BattleStrategy.Flee;
		battle.ProcessBattleTurnSkip();
		Assert.True(us.isFleeing);
		StrategyFlee[] flee = SceneWiring.Get<StrategyFlee[]>(battle, "strategyFlee");
		Assert.False(flee[1].IsAvailable());
		Assert.False(SceneWiring.Get<StrategyMaximumDamage[]>(battle, "strategyMaximumDamage")[0].IsAvailable());

		// Each of the player's turns: who has left, who stands where (the row behind is 0-4).
		(bool[] fled, int[] pos)[] rounds =
		{
			(new[] { false, false, false, false }, new[] { start[0] - 5, start[1], start[2], start[3] }),
			(new[] { true, false, false, false }, new[] { 100, start[1] - 5, start[2], start[3] }),
			(new[] { true, true, false, false }, new[] { 100, 100, start[2] - 5, start[3] }),
		};
		foreach (var round in rounds)
		{
			Assert.True(StepUntil(battle, () => battle.CurrentState == BattleStateMachine.States.VisualizeActions));
			Assert.Equal(round.fled, ships.Select(ship => ship.IsFled).ToArray());
			Assert.Equal(round.pos, ships.Select(ship => ship.IsFled ? 100 : ship.pos).ToArray());
			Assert.False(ships[3].IsDestroyed);
			// The pirates' turn, then the player's.
			Assert.True(StepUntil(battle, () => battle.CurrentCombatant.IsPlayer && battle.CurrentState == BattleStateMachine.States.StrategyChoice));
		}
		Assert.True(StepUntil(battle, () => battle.CurrentState == BattleStateMachine.States.AfterEndBattle));
		Assert.True(ships[2].IsFled && ships[3].IsDestroyed);
		Assert.Null(battle.winner);
		BattleUI battleUI = GameController.instance.ui.battleUI;
		Assert.Equal(LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled"), SceneWiring.Get<BattleResultWindow>(battleUI, "battleResultWindow").battleResultText.text);

		ConfirmResult(battleUI);
		Assert.Equal(ships.Take(3).Select(ship => ship.RealShip), player.shipList);
		Assert.All(ships.Take(3), ship => Assert.False(ship.IsFled));
	}

	/// <summary>A transporter, which towns sell and the tutorial asks for, takes its place on the board like the other ships.</summary>
	[Fact]
	public void ATransporterTakesItsPlaceOnTheBoard()
	{
		AttackPirates();
		Ship transporter = player.CreateShip(ShipType.transporter);
		BoardController board = ManualBattle();
		Assert.True(board.shipModels.ContainsKey(transporter.battleShip));
		Assert.Equal(player.shipList.Count + pirate.shipList.Count, board.shipModels.Count);
	}

	/// <summary>With Protection, a ship in the back row has no field behind it to shelter a transporter, which stays where it is.</summary>
	[Fact]
	public void AShipInTheBackRowDoesNotShelterATransporter()
	{
		AttackPirates();
		BattleShip transporter = player.CreateShip(ShipType.transporter).battleShip;
		BoardController board = ManualBattle();
		// The other ships fall back from the front row (board 5-9) to the back row (0-4).
		foreach (BattleShip ship in board.StateMachine.CurrentCombatant.battleShips.Where(ship => ship != transporter))
			ship.pos -= 5;
		int before = transporter.pos;
		ClickStrategy(board, BattleStrategy.Protection);
		GameHost.Frame();
		ConfirmWithKnife(board);
		Assert.True(GameHost.RunUntil(() => !board.StateMachine.CurrentCombatant.IsPlayer, 3000), board.StateMachine.CurrentState.ToString());
		Assert.Equal(before, transporter.pos);
	}

	/// <summary>
	/// On the board, a ship too slow to fall back a row leaves from the front row in the last round of its
	/// side's flight, to the first flight slot, and the battle ends.
	/// </summary>
	[Fact]
	public void OnTheBoardASlowShipLeavesFromTheFrontRow()
	{
		AttackPirates();
		HarmlessPirates();
		BoardController board = ManualBattle();
		BattleStateMachine battle = board.StateMachine;
		foreach (BattleShip ship in battle.CurrentCombatant.allShips)
		{
			ship.ship.shipData.speed = 1;
		}
		BattleShip slow = battle.CurrentCombatant.allShips.First(ship => ship.pos >= 5);
		ClickStrategy(board, BattleStrategy.Flee);
		BattleResultWindow result = SceneWiring.Get<BattleResultWindow>(board.ui, "battleResultWindow");
		while (!result.gameObject.activeSelf)
		{
			Assert.True(GameHost.RunUntil(() => result.gameObject.activeSelf || GameController.instance.currentlySelectedKnife != null, 3000), battle.CurrentState.ToString());
			if (!result.gameObject.activeSelf)
			{
				Assert.InRange(slow.pos, 5, 9);
				ConfirmWithKnife(board);
				GameHost.Frame();
			}
		}
		Assert.True(slow.IsFled);
		Assert.Equal(board.flightPositionsPlayer[0].position, board.shipModels[slow].transform.position);
	}

	/// <summary>
	/// A ship whose morale an attack drives under a tenth of its maximum surrenders: it can't fire any more
	/// (the log says so). The pirates, their only ship surrendered, are outnumbered by three able ships and flee.
	/// </summary>
	[Fact]
	public void AShipWhoseMoraleBreaksSurrendersAndItsOutnumberedSideFlees()
	{
		AttackPirates();
		HarmlessPirates();
		BattleShip galleon = pirate.shipList[0].battleShip;
		galleon.Moral = 11;
		player.CreateShip(ShipType.galleon);
		foreach (Ship ship in player.shipList)
			ship.shipData.ammoType = AmmoType.Shrapnel;
		Assert.Equal(3, player.shipList.Count);
		Random.InitState(1);
		BattleStateMachine battle = ResolvedBattle();
		Combatant pirates = battle.ReactingCombatant;

		battle.CurrentCombatant.strategy = BattleStrategy.MaximumDamage;
		Assert.True(StepUntil(battle, () => battle.CurrentState == BattleStateMachine.States.VisualizeActions));
		Assert.True(galleon.Moral < 10 && !galleon.CanShoot && galleon.CanMove);
		List<string> log = SceneWiring.Get<List<string>>(battle.fightLog, "messages");
		Assert.Contains(LocalizationManager.instance.GetLocalizedValue("id_fight_log_cannot_shoot").Replace("[STRING]", galleon.RealShip.mName), log);

		Assert.True(StepUntil(battle, () => battle.CurrentState == BattleStateMachine.States.Reaction));
		Assert.Same(pirates, battle.CurrentCombatant);
		Assert.Equal(BattleStrategy.Flee, pirates.strategy);
		Assert.True(pirates.isFleeing);
	}
}
