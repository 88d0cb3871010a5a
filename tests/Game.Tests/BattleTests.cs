using UnityEngine;
using Xunit;

public class BattleTests
{
	static Convoy player, pirate;

	/// <summary>A new game; pirates appear beside the player's convoy, which is ordered to attack them.</summary>
	static void AttackPirates()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		player = GameHost.PlayerConvoy();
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

		MessageSystem.instance.detailBox.Option2();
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

		battleUI.OnResultWindowConfirm();

		Assert.Equal(BattleStateMachine.States.None, battle.CurrentState);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(3, player.shipList.Count);
		Assert.False(pirate.shipList[0].battleShip.IsFled);
		Assert.False(player.inBattle || pirate.inBattle);
	}

	[Fact]
	public void AManualBattleIsSetUpOnTheBoard()
	{
		AttackPirates();
		GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 600);

		MessageSystem.instance.detailBox.Option1();
		GameHost.RunUntil(() => ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene).isLoaded, 60);

		BoardController board = Object.FindObjectOfType<BoardController>();
		BattleStateMachine battle = board.StateMachine;
		Assert.Same(battle, GameController.instance.ui.battleUI.stateMachine);
		Assert.True(GameController.instance.ui.battleUI.gameObject.activeSelf);
		Assert.Equal(BattleStateMachine.States.StrategyChoice, battle.CurrentState);
		Assert.True(battle.CurrentCombatant.IsPlayer);
		Assert.Equal(player.shipList.Count + pirate.shipList.Count, board.shipModels.Count);
	}
}
