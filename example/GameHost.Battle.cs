using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>The battle scene: what the sea battle's scene file holds.</summary>
	static void BuildBattleScene()
	{
		Transform content = NewObject("BattleScene", null).transform;
		GameObject board = NewObject("BoardController", content);
		// The board's twenty cubes in its numbering: rows of five, the player's two rows first.
		GameObject[] fields = new GameObject[20];
		for (int i = 0; i < 20; i++)
		{
			fields[i] = Build("Field" + i, content, typeof(ShipPosition));
			fields[i].transform.position = new Vector3(i % 5, 0, i / 5);
		}
		BoardController controller = board.AddComponent<BoardController>();
		controller.fields = fields;
		Build("CameraShaker", content, typeof(Camera), typeof(CameraShaker));
		controller.battleCamera = Object.FindObjectOfType<CameraShaker>().GetComponent<Camera>();
		GameObject ship = Prefab("Host/BoardShip", typeof(BoardShip), typeof(AudioSource), typeof(AudioSource));
		controller.cogPrefab = controller.carrackPrefab = controller.flutePrefab = ship;
		controller.frigatePrefab = controller.galleonPrefab = controller.linerPrefab = ship;
		controller.cannonPrefab = Prefab("Host/Cannon", typeof(Cannon), typeof(UnityEngine.EventSystems.EventTrigger), typeof(TooltipTrigger), typeof(AudioSource));
		controller.shieldPrefab = Prefab("Host/Shield", typeof(Shield), typeof(UnityEngine.EventSystems.EventTrigger), typeof(TooltipTrigger), typeof(AudioSource));
		controller.cannonBallPrefab = Prefab("Host/CannonBall", typeof(Ammo));
		controller.chainsPrefab = Prefab("Host/Chains", typeof(Ammo));
		controller.arrowMovePrefab = Prefab("Host/ArrowMove", typeof(RiverArrow), typeof(MeshFilter));
		controller.arrowAttackPrefab = Prefab("Host/ArrowAttack", typeof(RiverArrow), typeof(MeshFilter));
		controller.confirmKnife = Build("ConfirmKnife", content, typeof(ConfirmKnife), typeof(TooltipTrigger), typeof(AudioSource));
		Wire(controller);
	}

	/// <summary>
	/// The battle parts of the UI scene's BattleUI: the five strategy buttons (in the strategies'
	/// order, each in a slot with its tooltip), their texts' keys, the result window (closed) and
	/// the prefabs of its rows and of the fight log.
	/// </summary>
	static void BattleUIParts(UiMain ui)
	{
		// The family member's window is the one the individual view shows.
		ui.menuFamilyMember = ui.individualView.gameObject;
		BattleUI battleUI = ui.battleUI;
		GameObject strategyButtons = Get<GameObject>(battleUI, "strategyButtons");
		StyledButtonGroup group = strategyButtons.AddComponent<StyledButtonGroup>();
		group.buttons = new StyledButton[5];
		for (int i = 0; i < 5; i++)
		{
			GameObject slot = Build("Strategy" + (i + 1), strategyButtons.transform, typeof(TooltipTrigger));
			GameObject button = Build("Button", slot.transform, typeof(StyledButton), typeof(StrategyButton));
			group.buttons[i] = button.GetComponent<StyledButton>();
			group.buttons[i].lockable = true;
			int strategy = i + 1;
			group.buttons[i].leftClick.AddListener(() => battleUI.SetStrategy(strategy));
		}
		Set(battleUI, "strategyLocaKeys", new[] { "id_battle_strategy_maximum_damage", "id_battle_strategy_enter_freighters",
			"id_battle_strategy_protection", "id_battle_strategy_sacrifice_transporters", "id_battle_strategy_flee" });
		Set(battleUI, "shipStatusPrefab", Prefab("Host/ShipStatus", typeof(ShipStatus)));
		Set(battleUI, "damageValuePrefab", Prefab("Host/DamageValue", typeof(DamageValue)));
		Set(battleUI, "fightLogEntryPrefab", Prefab("Host/FightLogEntry", typeof(Text)));
		BattleResultWindow result = Get<BattleResultWindow>(battleUI, "battleResultWindow");
		Set(result, "shipIconPrefab", Prefab("Host/BattleResultShipIcon", typeof(BattleResultShipIcon)));
		Set(result, "lootItemPrefab", Prefab("Host/LootItem", typeof(LootItem)));
		result.gameObject.SetActive(false);
	}

	/// <summary>The controlled player's first convoy.</summary>
	public static Convoy PlayerConvoy()
	{
		foreach (Convoy convoy in Object.FindObjectsOfType<Convoy>())
		{
			if (convoy.owner == GameController.instance.ControlledPlayer)
			{
				return convoy;
			}
		}
		return null;
	}

	/// <summary>A pirate raid starting at once from a spawn point at this position; its first convoy.</summary>
	public static Convoy PirateRaidAt(Vector3 position)
	{
		PirateManager pirates = GameController.instance.pirateController;
		pirates.spawnpointsEurope[0].position = position;
		pirates.EnablePirates();
		return GameController.instance.pirateConvoys[0];
	}
}
