using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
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
		// The battle runs paused: the camera shakes in unscaled time.
		controller.battleCamera.GetComponent<CameraShaker>().useUnscaledTime = true;
		// The board ship's attack and impact particle emitters, one per side of the board.
		GameObject ship = EngineHost.RegisterPrefab("Host/BoardShip", () =>
		{
			GameObject model = Build("Host/BoardShip", null, typeof(BoardShip), typeof(AudioSource), typeof(AudioSource));
			BoardShip boardShip = model.GetComponent<BoardShip>();
			boardShip.particleEmitterAttack = new[] { Build("Attack0", model.transform), Build("Attack1", model.transform) };
			boardShip.particleEmitterImpact = new[] { Build("Impact0", model.transform), Build("Impact1", model.transform) };
			return model;
		});
		controller.cogPrefab = controller.carrackPrefab = controller.flutePrefab = ship;
		controller.frigatePrefab = controller.galleonPrefab = controller.linerPrefab = ship;
		controller.cannonPrefab = Prefab("Host/Cannon", typeof(Cannon), typeof(UnityEngine.EventSystems.EventTrigger), typeof(TooltipTrigger), typeof(AudioSource));
		ListenClick(controller.cannonPrefab.GetComponent<EventTrigger>(), controller.cannonPrefab.GetComponent<Cannon>(), "OnCannonClick");
		controller.shieldPrefab = Prefab("Host/Shield", typeof(Shield), typeof(UnityEngine.EventSystems.EventTrigger), typeof(TooltipTrigger), typeof(AudioSource));
		controller.cannonBallPrefab = Prefab("Host/CannonBall", typeof(Ammo));
		controller.chainsPrefab = Prefab("Host/Chains", typeof(Ammo));
		controller.arrowMovePrefab = ArrowPrefab("Host/ArrowMove");
		controller.arrowAttackPrefab = ArrowPrefab("Host/ArrowAttack");
		// The knife is clicked on the board (its event trigger calls the board), beside the player's or the enemy's side.
		controller.confirmKnife = Build("ConfirmKnife", content, typeof(ConfirmKnife), typeof(TooltipTrigger), typeof(AudioSource), typeof(EventTrigger));
		EventTrigger.Entry click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
		click.callback.AddListener(data => controller.OnConfirmKnifeClick());
		controller.confirmKnife.GetComponent<EventTrigger>().triggers.Add(click);
		controller.confirmPosPlayer = NewObject("ConfirmPosPlayer", content).transform;
		controller.confirmPosPlayer.position = new Vector3(5.5f, 0, 0.5f);
		controller.confirmPosEnemy = NewObject("ConfirmPosEnemy", content).transform;
		controller.confirmPosEnemy.position = new Vector3(5.5f, 0, 3.5f);
		// Fleeing ships leave past the back rows.
		controller.flightPositionsPlayer = new Transform[5];
		controller.flightPositionsAI = new Transform[5];
		for (int i = 0; i < 5; i++)
		{
			controller.flightPositionsPlayer[i] = NewObject("FlightPlayer" + i, content).transform;
			controller.flightPositionsPlayer[i].position = new Vector3(i, 0, -2);
			controller.flightPositionsAI[i] = NewObject("FlightAI" + i, content).transform;
			controller.flightPositionsAI[i].position = new Vector3(i, 0, 6);
		}
		controller.diceThrow = BuildDice(content);
		Wire(controller);
	}

	/// <summary>An arrow of the board: its mesh shaped by the river tool beside it.</summary>
	static GameObject ArrowPrefab(string path)
	{
		return EngineHost.RegisterPrefab(path, () =>
		{
			GameObject arrow = Build(path, null, typeof(RiverArrow), typeof(MeshFilter), typeof(RiverTool));
			arrow.GetComponent<RiverArrow>().tool = arrow.GetComponent<RiverTool>();
			return arrow;
		});
	}

	/// <summary>
	/// The two dice with their six faces each, and their animator (in unscaled time, as the battle runs paused): idle,
	/// thrown on ThrowDice, FinishedThrow when the throw's clip has played, idle again on ResetDice.
	/// </summary>
	static DiceThrow BuildDice(Transform content)
	{
		GameObject dice = Build("Dice", content, typeof(DiceThrow), typeof(Animator));
		DiceThrow diceThrow = dice.GetComponent<DiceThrow>();
		diceThrow.dice1Variations = new GameObject[6];
		diceThrow.dice2Variations = new GameObject[6];
		for (int i = 0; i < 6; i++)
		{
			diceThrow.dice1Variations[i] = NewObject("Die1_" + (i + 1), dice.transform);
			diceThrow.dice2Variations[i] = NewObject("Die2_" + (i + 1), dice.transform);
		}
		RuntimeAnimatorController states = new RuntimeAnimatorController();
		states.AddState("idle", 1f);
		states.AddState("throw", 1.5f);
		states.AddState("FinishedThrow", 1f);
		states.AddTransition("idle", "throw", "ThrowDice");
		states.AddTransition("throw", "FinishedThrow");
		states.AddTransition("FinishedThrow", "idle", "ResetDice");
		Animator animator = dice.GetComponent<Animator>();
		animator.updateMode = AnimatorUpdateMode.UnscaledTime;
		animator.runtimeAnimatorController = states;
		Set(diceThrow, "diceAnimator", animator);
		return diceThrow;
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
		LootItem loot = Prefab("Host/LootItem", typeof(LootItem)).GetComponent<LootItem>();
		Listen(Get<StyledButton>(loot, "buttonLeft"), loot, "OnLeftClick");
		Listen(Get<StyledButton>(loot, "buttonRight"), loot, "OnRightClick");
		Set(result, "lootItemPrefab", loot.gameObject);
		result.gameObject.SetActive(false);
		// The buttons of the battle UI: auto-calculation (not in the tutorial's battle), the fight log's extrude, the result's OK.
		Listen(Build("AutoCalcButton", battleUI.normalButtons.transform, typeof(StyledButton)).GetComponent<StyledButton>(), battleUI, "OnAutoCalcBattleClicked");
		Listen(Build("ExtrudeButton", Get<GameObject>(battleUI, "battleLog").transform, typeof(StyledButton)).GetComponent<StyledButton>(), battleUI, "OnExtrudeFighlogClicked");
		Listen(Build("OkButton", result.transform, typeof(StyledButton)).GetComponent<StyledButton>(), battleUI, "OnResultWindowConfirm");
		// The enemy's strategy icon, framed in a holder of its own that the battle UI shows and hides.
		Transform frame = NewObject("Frame", NewObject("EnemyStrategy", battleUI.transform).transform).transform;
		Get<Image>(battleUI, "enemyStrategyIcon").transform.SetParent(frame, false);
		Get<Text>(battleUI, "enemyStrategyText").transform.SetParent(frame, false);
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

	/// <summary>
	/// A convoy of this (AI family's) trader at sea at this position with these ships, set up as the family's AI
	/// spawns one from the convoy prefab.
	/// </summary>
	public static Convoy ConvoyOf(PlayerTrader owner, Vector3 position, params ShipType[] ships)
	{
		GameObject convoyObject = (GameObject)Object.Instantiate(Resources.Load("Loadable/ConvoyPrefab"), position, Quaternion.identity);
		convoyObject.name = owner.Data.ID;
		Convoy convoy = convoyObject.GetComponent<Convoy>();
		convoy.owner = owner;
		convoy.InitMutinyIconController();
		convoy.InitConvoyEmblem();
		GameController.instance.OnConvoyCreated(convoy);
		convoyObject.transform.SetParent(GameController.instance.sceneContent.transform);
		foreach (ShipType type in ships)
		{
			convoy.CreateShip(type);
		}
		return convoy;
	}
}
