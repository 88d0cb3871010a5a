using UnityEngine;
using Xunit;

public class BattleTests
{
	static Convoy player, pirate;

	/// <summary>A new game; the player's convoy is ordered to attack pirates that appear beside it.</summary>
	static void AttackPirates()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		player = GameHost.PlayerConvoy();
		pirate = GameHost.PirateRaidAt(player.transform.position + new Vector3(20, 0, 0));
		player.BattleTarget = pirate;
	}

	[Fact]
	public void AConvoyThatMeetsPiratesIsOfferedTheBattle()
	{
		AttackPirates();

		Assert.True(GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 3000));
		Assert.Equal("id_message_decision_you_attacked_title", MessageSystem.instance.detailBox.currentData.titleKey);
		Assert.IsType<MessageCallbackManualBattle>(MessageSystem.instance.detailBox.currentData.option1);
		Assert.IsType<MessageCallbackSkipBattle>(MessageSystem.instance.detailBox.currentData.option2);
	}

	[Fact]
	public void ASkippedBattleEndsWithTheStateMachinesResult()
	{
		AttackPirates();
		GameHost.RunUntil(() => MessageSystem.instance.detailBox.currentData is DecisionMessageData, 3000);

		MessageSystem.instance.detailBox.Option2();
		BattleResultWindow window = SceneWiring.Get<BattleResultWindow>(GameController.instance.ui.battleUI, "battleResultWindow");
		Assert.True(GameHost.RunUntil(() => window.gameObject.activeSelf, 2000));
		GameController.instance.ui.battleUI.OnResultWindowConfirm();
	}
}
