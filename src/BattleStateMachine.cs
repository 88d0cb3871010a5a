/*
 * Runs one naval battle between two combatants as a state machine that advances one step per call
 * to ProcessStates and returns how long to wait before the next step. It runs either as a
 * real-time coroutine that drives a BoardController and battle UI, or synchronously in skip mode,
 * where a FightLog records events. Each turn, the acting side picks a strategy: a human through
 * SetStrategy and the board, the AI through a counter or random choice. Planned moves, flights and
 * attacks fill shared queues, cannons reinforce attacks and the reacting side spends shields. Dice
 * are then thrown, the queues are applied, sides swap, and this repeats until IsBattleOver.
 * StartBattle must run before the first step and InitAfterLoad after loading a saved battle;
 * EndBattle then settles losses, captured ships and captain deaths.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleStateMachine : SerializableNoMonoBehaviour
{
	/// <summary>
	/// Steps of the turn loop: InitBattle leads to StrategyChoice, Reaction, PerformActions and
	/// VisualizeActions, which cycle until EndBattle. InitBattleAfterLoad is a one-step state that
	/// puts back whatever state was saved.
	/// </summary>
	public enum States
	{
		None,
		InitBattle,
		InitBattleAfterLoad,	
		StrategyChoice,
		Reaction,
		PerformActions,
		VisualizeActions,
		EndBattle,
		AfterEndBattle
	}

	/// <summary>
	/// ProcessStates compares currentState with previousState to detect a transition, and only then
	/// notifies the board and UI and picks a delay.
	/// </summary>
	private States currentState;
	private States previousState;
	/// <summary>
	/// The state that was active when the battle was loaded; RestoreVisuals switches back to it
	/// after the InitBattleAfterLoad step.
	/// </summary>
	private States stateAfterLoad;

	/// <summary>
	/// The acting side's plan for the current turn. StrategyChoice and the board callbacks fill
	/// these queues, SetBoardPreview only reads them, and PerformActions empties them in the order
	/// flights, moves, attacks.
	/// </summary>
	private Queue<MoveAction> planedMovement = new Queue<MoveAction>();
	private Queue<AttackAction> planedAttacks = new Queue<AttackAction>();
	private Queue<FleeAction> planedFlights = new Queue<FleeAction>();
	/// <summary>
	/// Ships the AI reacting side wants to shield, filled on the first Reaction step and drained
	/// one ship per step after that.
	/// </summary>
	private Queue<BattleShip> planedEnemyShieldUses = new Queue<BattleShip>();

	private int[] positions = new int[20];

	private Combatant[] combatants;
	/// <summary>
	/// skip is compared with false, true and null, so it has three modes. False means board visuals
	/// with delays. True and null both run with no board and no delay, and with null InitBattle
	/// also keeps the attacker in slot 0.
	/// </summary>
	public BattleInfo battleInfo;

	[HideInInspector]
	public Combatant winner;

	private BoardController boardController;
	
	/// <summary>
	/// True once the AI reacting side has counted incoming attacks this turn; it separates the
	/// counting step from the shield-placing steps in Reaction.
	/// </summary>
	private bool countedAttacks;

	private bool stillRunning = true;
	/// <summary>
	/// Keeps ConfirmStrategy from placing more than one AI cannon per turn; Reaction sets it back
	/// to false.
	/// </summary>
	private bool placedCannons;
	/// <summary>
	/// Index into combatants of the acting side. Its default of 0 means slot 0 opens the battle,
	/// and VisualizeActions toggles it between 0 and 1.
	/// </summary>
	private int currentPlayer;
	/// <summary>
	/// A value of zero means no throw is pending. PerformActions rolls both dice, waits for the
	/// board animation while they are nonzero, and sets them back to zero after applying the
	/// attacks.
	/// </summary>
	private int dieValue1, dieValue2;

	private float waitTime;

	// strategy objects
	StrategyProtectTransporter[] strategyProtectTransporter = new StrategyProtectTransporter[2];
	StrategyMaximumDamage[]      strategyMaximumDamage      = new StrategyMaximumDamage     [2];
	StrategyEnterTransporter[]   strategyEnterTransporter   = new StrategyEnterTransporter  [2];
	StrategyRegroup[]            strategyRegroup            = new StrategyRegroup           [2];
	StrategyFlee[]               strategyFlee               = new StrategyFlee              [2];

	/// <summary>
	/// The strategy whose plan is currently queued. StrategyChoice replans only when the
	/// combatant's strategy differs from it, and VisualizeActions resets it to None each turn.
	/// </summary>
	private BattleStrategy lastPreviewStrategy;
	private BattleStrategy lastPlayerStrategy;

	/// <summary>
	/// Cannons placed this turn, either copied from the board or added directly by the AI in skip
	/// mode. PlanAttacks, ConfirmStrategy and PerformActions read and clear this list.
	/// </summary>
	private List<CannonData> placedCannonData = new List<CannonData>();
	/// <summary>
	/// Ships shielded this turn. ConfirmReaction charges for each one and PerformActions clears the
	/// list.
	/// </summary>
	private List<BattleShip> shipsProtectedByShields = new List<BattleShip>();
	public FightLog fightLog;

	private Convoy currentConvoy;
	private int maxShipValuesAI;
	/// <summary>
	/// Regroup contributes attacks in PlanAttacks only when this is true. A human sets it by moving
	/// or swapping a ship, and the AI sets it when the regroup movement is not empty.
	/// </summary>
	private bool hasMovedShipInRegroupStrategy;

	/// <summary>
	/// The Strategy object confirmed by whichever side acted last. On the next turn the AI asks it
	/// for counter strategies.
	/// </summary>
	private Strategy lastStrategySelection;
	/// <summary>
	/// Set by RestoreVisuals so that ProcessStates rebuilds the battle UI one step later, after the
	/// InitBattleAfterLoad step has passed.
	/// </summary>
	private bool updateUIAfterLoad;

	public BattleStateMachine()
	{
	}

	/// <summary>
	/// The state stays None until StartBattle, so ProcessStates does nothing before that.
	/// </summary>
	public BattleStateMachine(BattleInfo info)
	{
		battleInfo = info;
		currentState = States.None;
	}

	public States CurrentState { get { return currentState; } }
	/// <summary>
	/// combatants is created in InitBattle, so these properties need that step to have run first.
	/// ReactingCombatant is always the slot that is not currentPlayer.
	/// </summary>
	public Combatant CurrentCombatant { get { return combatants[currentPlayer]; } }
	public Combatant ReactingCombatant { get { return combatants[currentPlayer == 0 ? 1 : 0]; } }

	/// <summary>
	/// Binds the scene's BoardController and a UI-attached FightLog only in visual mode; the other
	/// modes get a FightLog without UI. The actual setup happens later, in the InitBattle step.
	/// </summary>
	public void StartBattle()
	{
		currentState = States.InitBattle;
		
		if (battleInfo.skip == false)
		{
			boardController = GameObject.FindObjectOfType<BoardController>();
			boardController.StateMachine = this;
			
			fightLog = new FightLog(GameController.instance.ui.battleUI);
		}
		else
		{
			fightLog = new FightLog(null);
		}
	}

	/// <summary>
	/// Switches a running visual battle to skip mode, so from the next step on, AI logic also plays
	/// the human side with no delays. Placement on the board is blocked and a wait screen replaces
	/// the battle UI.
	/// </summary>
	public void SimulateBattleToEnd()
	{
		
		battleInfo.skip = true;
		battleInfo.wasManualBattleSimulatedToEnd = true;
		previousState = States.None;

		if (boardController != null)
		{
			boardController.cannonPlacementAllowed = false;
			boardController.shieldPlacementAllowed = false;			
		}

		GameController.instance.ui.battleUI.HighlightConfirmKnive(false);
		GameController.instance.ui.battleUI.gameObject.SetActive(false);
		GameController.instance.ui.waitScreen.ShowWithText(LocalizationManager.instance.GetLocalizedValue("id_ui_calculating_battle_result"));
	}

	/// <summary>
	/// Rebuilds the board from loaded state in visual mode: it re-binds the board and log, restarts
	/// the music and respawns ships with their current damage.
	/// </summary>
	public void InitAfterLoad()
	{
		if (battleInfo.skip == false)
		{
			boardController = GameObject.FindObjectOfType<BoardController>();
			boardController.StateMachine = this;

			fightLog.AttachToUI(GameController.instance.ui.battleUI);

			InitMusic();

			boardController.InitPortraits();
			boardController.SpawnCaptainPoints();

			SpawnShips();
			VisualizeShipStates();
		}

		// previousState is set equal to the new state so the InitBattleAfterLoad step does not
		// count as a transition. Without this, the board would receive a bogus state change before
		// visuals are restored.
		stateAfterLoad = currentState;
		currentState = States.InitBattleAfterLoad;
		previousState = currentState;
	}

    /// <summary>
    /// Picks the music layer by total ship count. For example, 4 ships against 3 gives 7, which
    /// selects layer 1.
    /// </summary>
    void InitMusic()
    {
        if (combatants[0].allShips.Count + combatants[1].allShips.Count >= 7)
        {
            BackgroundMusic.instance.FadeToSource(1, 0.0f); // layer 1: with crowd
        }
        else
        {
            BackgroundMusic.instance.FadeToSource(0, 0.0f); // layer 0: without crowd
        }
    }

	/// <summary>
	/// Re-applies the saved shields and cannons on top of the re-queued plan preview.
	/// SetBoardPreview runs even in skip mode, so boardController must exist whenever this state is
	/// reached.
	/// </summary>
	void RestoreVisuals()
	{
		currentState = stateAfterLoad;

		SetBoardPreview();	

		if (battleInfo.skip == false)
		{
			// shields
			foreach (BattleShip ship in shipsProtectedByShields)
			{			
				boardController.VisualizeShipProtection(ship);
			}	
			// cannons
			foreach (CannonData cannonData in placedCannonData)
			{
				boardController.VisualizeCannonData(cannonData);
			}
		}

		updateUIAfterLoad = true;
	}

	/// <summary>
	/// Each iteration runs one state step and waits the returned time in unscaled real time. The
	/// loop ends once EndBattle sets stillRunning to false.
	/// </summary>
	public IEnumerator ProcessBattleTurn()
	{
		while (stillRunning)
		{
			yield return new WaitForSecondsRealtime(ProcessStates());
		}
	}

	/// <summary>
	/// Synchronous version for skip mode: the caller keeps calling until this returns false.
	/// </summary>
	public bool ProcessBattleTurnSkip()
	{
		ProcessStates();
		
		return stillRunning;
	}

	/// <summary>
	/// One step of the machine. It resets placement permissions, reacts to a state change with
	/// notifications and a delay, runs the handler for the current state, and returns the delay,
	/// which is forced to 0 outside visual mode.
	/// </summary>
	private float ProcessStates()
	{
		waitTime = 0.0f;

		if (battleInfo.skip == false)
		{
			// Permissions are cleared every step and granted again only by the StrategyChoice or
			// Reaction branch below. This way they last only while that state is active.
			boardController.cannonPlacementAllowed = false;
			boardController.shieldPlacementAllowed = false;
		}
		
		// The combatants check skips notifications before InitBattle has created the sides.
		if (previousState != currentState && combatants != null)
		{			
			if (battleInfo.skip == false)
			{
				boardController.OnStateChange(previousState, currentState);
				boardController.ui.OnStateChange(previousState, currentState, CurrentCombatant);
			}

			switch (currentState)
			{
				case States.PerformActions:
					waitTime = 0.0f;
				break;

				case States.StrategyChoice:
					if (!CurrentCombatant.IsPlayer)
					{
						waitTime = 3.0f;
					}
				break;

				// Gives an AI reaction time to show its shields, or a shorter pause when nothing
				// can happen. For example, an AI with 0 shields waits 2 s instead of 3 s.
				case States.Reaction:
					if (!ReactingCombatant.IsPlayer)
					{
						waitTime = 3.0f;

						if (ReactingCombatant.remainingShields == 0 || CurrentCombatant.isFleeing)
						{
							waitTime = 2.0f;
						}
					}
				break;

				case States.VisualizeActions:
					waitTime = 0.0f;
				break;
			}
		}
		else if (previousState != currentState && previousState != States.None && battleInfo.skip == false)
		{
			// This branch is reached when the state changed but combatants is still null, so the
			// UI gets a null combatant.
			boardController.ui.OnStateChange(previousState, currentState, null);
		}
		
		// Recorded before the handlers run, so a state set by a handler is seen as a change on the
		// next step.
		previousState = currentState;

		switch (currentState)
		{
			case States.InitBattleAfterLoad:
				RestoreVisuals();
				break;

			case States.InitBattle:
				InitBattle();
				break;

			case States.StrategyChoice:
				StrategyChoice();

				// Only a human actor in visual mode may place cannons while choosing a strategy.
				if (CurrentCombatant.IsPlayer && battleInfo.skip == false)
				{
					boardController.cannonPlacementAllowed = true;
				}
				break;

			case States.Reaction:
				// Without shields, or against a fleeing attacker, there is nothing to react with,
				// so the turn goes straight to resolving actions.
				if (ReactingCombatant.remainingShields == 0 || CurrentCombatant.isFleeing)
				{
					currentState = States.PerformActions;
				}
				else
				{
					Reaction();
					// When the acting side is AI, the other side is the human, who may then place
					// shields on the board.
					if (!CurrentCombatant.IsPlayer && battleInfo.skip == false)
					{
						boardController.shieldPlacementAllowed = true;
					}
				}
				break;

			case States.PerformActions:
				PerformActions();
				break;

			case States.VisualizeActions:
				VisualizeActions();
				break;

			case States.EndBattle:
				// Only the non-visual modes finish here; in visual mode this state does nothing in
				// this method. A battle with a human side shows the result screen, and one without
				// hands off to BattleManager directly.
				if (battleInfo.skip == true || battleInfo.skip == null)
				{
					GameController.instance.ui.waitScreen.CloseWindow();
					GameController.instance.ui.battleUI.stateMachine = this;
					currentState = States.AfterEndBattle;

					if (combatants[0].IsPlayer || combatants[1].IsPlayer)
					{
						GameController.instance.ui.battleUI.ShowResultScreen();
					}
					else
					{
						BattleManager.instance.EndBattle(battleInfo, this);
					}
				}
				break;

			case States.None:
			break;
		}

		if (battleInfo.skip == true || battleInfo.skip == null)
		{
			waitTime = 0.0f;
		}

		// Runs one step after RestoreVisuals, because previousState is still InitBattleAfterLoad
		// in the step that sets the flag.
		if (updateUIAfterLoad && previousState != States.InitBattleAfterLoad)
		{
			updateUIAfterLoad = false;

			if (battleInfo.skip == false)
			{
				GameController.instance.ui.battleUI.InitUIFromStateMachine();
			}
		}

		return waitTime;
	}

	/// <summary>
	/// Called for the human's choice. Picking the strategy already previewed returns false and
	/// changes nothing. Otherwise the new strategy differs from lastPreviewStrategy, so the next
	/// StrategyChoice step replans.
	/// </summary>
	public bool SetStrategy(BattleStrategy strategy)
	{
		if (strategy == lastPreviewStrategy)
		{
			return false;
		}

		boardController.OnStrategyChosen(strategy, false);
		combatants[currentPlayer].strategy = strategy;

		if (strategy == BattleStrategy.Regroup)
		{
			hasMovedShipInRegroupStrategy = false;
		}
		
		return true;
	}

	/// <summary>
	/// Creates both combatants, places their ships, builds one instance of each strategy per side,
	/// and moves to StrategyChoice.
	/// </summary>
	void InitBattle()
	{	
		combatants = new Combatant[2];
		
		// With skip null the attacker stays in slot 0. Otherwise the convoy owned by the
		// controlled player goes into slot 0, so slot 0 is the player side and moves first.
		if (battleInfo.skip == null)
		{
			Convoy attacker = battleInfo.attacker;			
			combatants[0] = new Combatant(attacker, null, true);
			
			Convoy defender = battleInfo.defender;				
			combatants[1] = new Combatant(defender, null, false);
		}
		else
		{
			// there should always be a player character on one side!
			Convoy attacker = (battleInfo.attacker.owner == GameController.instance.ControlledPlayer) ? battleInfo.attacker : battleInfo.defender;			
			combatants[0] = new Combatant(attacker, null, true);
			
			Convoy defender = (battleInfo.attacker.owner == GameController.instance.ControlledPlayer) ? battleInfo.defender : battleInfo.attacker;			
			combatants[1] = new Combatant(defender, null, false);
		}
		
		// Positions must be assigned before SpawnShips, which places the board models at each
		// ship's pos.
		StartPosition();
		
		if (battleInfo.skip == false)
		{
			boardController.InitPortraits();		
		  	boardController.SpawnCaptainPoints();
			
			SpawnShips();
		}
		
		currentConvoy = combatants[currentPlayer].convoy;		
		// The next step runs StrategyChoice for slot 0, since currentPlayer starts at 0.
		currentState = States.StrategyChoice;
		
		// sum up the maximum values of the second combatant's ships
		foreach (Ship ship in combatants[1].convoy.shipList)
		{
			maxShipValuesAI += ship.shipData.maxHull;
			maxShipValuesAI += ship.shipData.maxMoral;
			maxShipValuesAI += ship.shipData.maxSails;			
		}

		// init strategy objects
		strategyProtectTransporter[0] = new StrategyProtectTransporter(combatants[0], combatants[1]);
		// Each strategy is built with its own side first and the opponent second, and the arrays
		// are indexed by side so that strategyX[currentPlayer] plans for the acting side.
		strategyProtectTransporter[1] = new StrategyProtectTransporter(combatants[1], combatants[0]);

		strategyMaximumDamage[0] = new StrategyMaximumDamage(combatants[0], combatants[1]);
		strategyMaximumDamage[1] = new StrategyMaximumDamage(combatants[1], combatants[0]);

		strategyEnterTransporter[0] = new StrategyEnterTransporter(combatants[0], combatants[1]);
		strategyEnterTransporter[1] = new StrategyEnterTransporter(combatants[1], combatants[0]);

		strategyRegroup[0] = new StrategyRegroup(combatants[0], combatants[1]);		
		strategyRegroup[1] = new StrategyRegroup(combatants[1], combatants[0]);
		
		strategyFlee[0] = new StrategyFlee(combatants[0], combatants[1]);
		strategyFlee[1] = new StrategyFlee(combatants[1], combatants[0]);

		if (battleInfo.skip == false)
		{
			// The autosave runs after the strategy objects exist, so a battle saved here already
			// has its full setup.
			if (IOManager.instance.autosaveBattleEnabled)
			{
				IOManager.instance.Autosave(true);
			}

			UIPersistentSceneController uiPSC = (UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller;
			uiPSC.ShowIngameLoadingScreen(false);
		}

        InitMusic();
    }

	/// <summary>
	/// Builds a fresh BattleField from both sides' current state on every call, so the answer
	/// reflects positions as they are now. The empty list means no ship is excluded from the check.
	/// </summary>
	public bool CanMoveShipToColInFronOrBackRow(BattleShip ship, int col)			// determines where a selected ship can be moved to
	{
		BattleField battleField = new BattleField();
		battleField.Init(combatants[0], combatants[1]);

		return battleField.IsColInBackOrFrontRowReachable(ship, col, new List<BattleShip>()); 
	}

	/// <summary>
	/// Seals the acting side's plan. It tags attacks with the strategy, logs the choice, starts
	/// fleeing if needed, lets the AI place a cannon, charges for cannons and applies their
	/// multipliers, then moves to Reaction.
	/// </summary>
	public void ConfirmStrategy()
	{
		// The tag is applied to the attacks queued at this moment; attacks added afterwards keep
		// their previous value.
		foreach (AttackAction attack in planedAttacks)
		{
			attack.usedStrategy = CurrentCombatant.strategy;
		}

		if (CurrentCombatant.strategy != BattleStrategy.None)
		{
			fightLog.AddStrategySelection(CurrentCombatant, CurrentCombatant.strategy);
		}
		
		currentState = States.Reaction;
		
		// fleeRound is set to 0 only when fleeing starts, so later turns of the same flight keep
		// their round.
		if (CurrentCombatant.strategy == BattleStrategy.Flee && !CurrentCombatant.isFleeing)
		{
			CurrentCombatant.isFleeing = true;
			CurrentCombatant.fleeRound = 0;
		}

		// GetStrategyFrom returns null for None, so a None choice falls back to the flee strategy
		// object. This keeps lastStrategySelection non-null for the opponent's counter lookup.
		lastStrategySelection = GetStrategyFrom(CurrentCombatant.strategy, currentPlayer);

		if (CurrentCombatant.strategy == BattleStrategy.None)
		{
			lastStrategySelection = strategyFlee[currentPlayer];
		}

		if (CurrentCombatant.IsPlayer)
		{
			lastPlayerStrategy = CurrentCombatant.strategy;
		}
		
		// The AI places cannons for itself and, in skip mode, also for the player side.
		if (battleInfo.skip != false || !CurrentCombatant.IsPlayer)
		{
			if (!placedCannons)
			{
				// Only one cannon is placed: it goes to the first attack whose target has a
				// living, non-entered transporter directly behind it, according to a BattleField
				// snapshot.
				if (CurrentCombatant.remainingCannons > placedCannonData.Count)
				{
					BattleField battleField = new BattleField();
					battleField.Init(combatants[0], combatants[1]);

					foreach (AttackAction attack in planedAttacks)
					{
						BattleShip shipBehind = battleField.GetShipBehind(attack.defender);

						if (shipBehind != null && shipBehind.Type == BattleShipType.transporter && !shipBehind.IsDestroyed && !shipBehind.IsEntered)
						{
							if (battleInfo.skip == false)
							{								
								boardController.PlaceOpponentCannon(attack.attacker, attack.defender);								
							}
							else
							{
								// Without a board, cannon data is recorded directly and marked
								// reinforced, because it matches an attack that is already
								// planned.
								CannonData cannonData = new CannonData();
								cannonData.isReinforcedAttack = true;
								cannonData.battleAttacker = attack.attacker;
								cannonData.battleTarget = attack.defender;
								placedCannonData.Add(cannonData);
							}
							break;
						}
					}
				}
				placedCannons = true;
			}
		}

		// Each placed cannon costs one cannon and one captain point. For example, 2 placed cannons
		// reduce both counts by 2.
		CurrentCombatant.remainingCannons -= placedCannonData.Count;
		CurrentCombatant.remainingCaptainPoints -= placedCannonData.Count;

		// Only reinforced cannons, whose attacker and target match a planned attack, multiply
		// damage. The multiplier goes to every planned attack by that attacker.
		foreach (CannonData cannonData in placedCannonData)
		{
			foreach (AttackAction attack in planedAttacks)
			{
				if (attack.attacker == cannonData.battleAttacker && cannonData.isReinforcedAttack)
				{
					attack.damageMultiplier *= attack.cannonMultiplier;
					attack.isCannonMultiplierUsed = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Called every step during StrategyChoice. A fleeing side replans and confirms at once; a
	/// changed strategy gets a new plan; otherwise the AI picks a strategy, which the next step
	/// then plans.
	/// </summary>
	void StrategyChoice()
	{
		if (battleInfo.skip == false)
		{
			boardController.diceThrow.ResetAnim();
		}
		
		// A fleeing side replans its whole turn from the flee strategy each turn, including its
		// attacks, and never waits for input.
		if (CurrentCombatant.isFleeing)
		{
			ClearPlannedActions();
			
			strategyFlee[currentPlayer].OnSelected();
			strategyFlee[currentPlayer].Recalculate();

			foreach (MoveAction mAction in strategyFlee[currentPlayer].MoveActions)
			{
				planedMovement.Enqueue(mAction);
			}

			foreach (FleeAction fAction in strategyFlee[currentPlayer].FleeActions)
			{
				planedFlights.Enqueue(fAction);
			}

			foreach (AttackAction aAction in strategyFlee[currentPlayer].AttackActions)
			{
				planedAttacks.Enqueue(aAction);
			}

			if (battleInfo.skip == false)
			{
				SetBoardPreview();
			}

			ConfirmStrategy();
			
			return;
		}

		// True right after SetStrategy, or after the AI branch below set a new strategy. After the
		// plan is built, lastPreviewStrategy matches again, so a human who has not yet confirmed
		// does not get a second replan.
		if (CurrentCombatant.strategy != lastPreviewStrategy)
		{
			ClearPlannedActions();

			// The queues were just cleared, so this resets every ship's futurePos to its current
			// pos before the strategies compute moves.
			ApplyFuturePositions();

			if (battleInfo.skip == false)
			{
				boardController.shipSelectionAllowed = false;
				boardController.mustSelectPositionForShip = false;
				boardController.HighlightShipsThatCanBeSelectedToMove(false);
			}

			switch (CurrentCombatant.strategy)
			{
				case BattleStrategy.Protection:
					strategyProtectTransporter[currentPlayer].Recalculate();
					foreach (MoveAction mAction in strategyProtectTransporter[currentPlayer].MoveActions)
					{
						planedMovement.Enqueue(mAction);
					}
				break;

				case BattleStrategy.MaximumDamage:
					strategyMaximumDamage[currentPlayer].Recalculate();
					foreach (MoveAction mAction in strategyMaximumDamage[currentPlayer].MoveActions)
					{
						planedMovement.Enqueue(mAction);
					}
				break;

				case BattleStrategy.EnterFreighters:
					strategyEnterTransporter[currentPlayer].Recalculate();
					foreach (MoveAction mAction in strategyEnterTransporter[currentPlayer].MoveActions)
					{
						planedMovement.Enqueue(mAction);
					}
				break;

				case BattleStrategy.Regroup:					
					// A human regrouping in visual mode chooses ships on the board, which calls
					// MoveShipToPosition or SwapShipPositions. The AI uses the computed regroup
					// movement instead.
					if (battleInfo.skip == false && CurrentCombatant.IsPlayer)
					{
						boardController.shipSelectionAllowed = true;
						boardController.HighlightShipsThatCanBeSelectedToMove(true);
					}
					else
					{
						strategyRegroup[currentPlayer].CalculateMovement();
						foreach (MoveAction mAction in strategyRegroup[currentPlayer].MoveActions)
						{
							planedMovement.Enqueue(mAction);
						}
					}
				break;

				case BattleStrategy.Flee:
					strategyFlee[currentPlayer].Recalculate();
					foreach (MoveAction mAction in strategyFlee[currentPlayer].MoveActions)
					{
						planedMovement.Enqueue(mAction);
					}

					foreach (FleeAction fAction in strategyFlee[currentPlayer].FleeActions)
					{
						planedFlights.Enqueue(fAction);
					}
				break;
			}
			// Attacks are planned after movement, and cannon data still present from board
			// placement redirects them.
			PlanAttacks();

			if (this.battleInfo.skip == false)
			{
				SetBoardPreview();
			}

			// Recording the previewed strategy makes later steps skip the replanning branch until
			// the strategy changes again.
			lastPreviewStrategy = CurrentCombatant.strategy;

			// we cannot go any further here because the player still has to select the next position of his ship
			if (CurrentCombatant.IsPlayer && battleInfo.skip == false)
			{
			}
			else
			{
				ConfirmStrategy();
			}
		}
		else
		{
			// Runs at the start of the turn, when strategy and lastPreviewStrategy are both None.
			// The human side in visual mode does nothing here and waits for SetStrategy.
			if (!CurrentCombatant.IsPlayer || battleInfo.skip != false)
			{
				// collect all possible strategies for if we want to return to a previous option
				// or want to extend the random range to make it more unpredictable
				List<BattleStrategy> excludedStrategies = new List<BattleStrategy>();
				// The list collects the strategies for enum values 1 to 4 that are both available
				// and selectable; these are the candidates for the AI's choice.
				for(int i = 1; i < 5; i++)
				{
					if (i != 5 && 
					    IsStrategyAvailable((BattleStrategy)i, currentPlayer) && 
					    CanStrategyBeSelected((BattleStrategy)i, currentPlayer))
						excludedStrategies.Add((BattleStrategy)i);
				}
				// With no candidate at all, fleeing is the only choice left.
				if (excludedStrategies.Count == 0)
					excludedStrategies.Add(BattleStrategy.Flee);
				List<BattleStrategy> possibleStrategies = new List<BattleStrategy>();
			
				// add random moves where possible
				bool randomMove = (lastStrategySelection == null || UnityEngine.Random.Range(0, 100) < 25) && !ReactingCombatant.isFleeing;
				// The AI moves randomly on its first turn, when nothing is known, or with a 25%
				// chance otherwise, but never while the opponent is fleeing. forceFlee can
				// override both.
				bool forceFlee = false;

				// The flee checks are skipped while the opponent flees, so a side never starts
				// fleeing in response to a fleeing enemy.
				if (!ReactingCombatant.isFleeing)
				{
					int myShips = 0;
					int opponentShips = 0;
					int myTransporters = 0;
					int myFreeTransporters = 0;

					foreach (BattleShip ship in CurrentCombatant.allShips)
					{
						if (!ship.IsDestroyed)
						{
							if (ship.CanShoot && ship.CanMove)
								myShips++;

							if (ship.Type == BattleShipType.transporter)
							{
								myTransporters++;
								if (!ship.IsEntered)
									myFreeTransporters++;
							}
							
						}
					}

					foreach(BattleShip ship in ReactingCombatant.allShips)
					{
						if (!ship.IsDestroyed && ship.CanShoot && ship.CanMove)
							opponentShips++;
					}

					// Flees when the side has transporters but all of them are entered, so there
					// is nothing left to guard.
					if (myTransporters > 0 && myFreeTransporters == 0)
						forceFlee = true;
					// Flees when heavily outnumbered in ships that can both shoot and move. For
					// example, 2 such ships against 5 gives 2 + 3 <= 5, so it flees; 3 against 5
					// does not.
					if (myShips + 3 <= opponentShips)
						forceFlee = true;
					if (excludedStrategies.Count == 1 && excludedStrategies[0] == BattleStrategy.Regroup)
						forceFlee = true;
				} 
				
				// randomMove is cleared, so the forced Flee is not replaced below.
				if (forceFlee)
				{
					randomMove = false;
					
					combatants[currentPlayer].strategy = BattleStrategy.Flee;
				}
				else if (lastStrategySelection != null)
				{
					// Uses the counter to the opponent's last strategy when it is a candidate, or
					// when it is Flee. When the earlier 25% roll set randomMove, the random pick
					// below still replaces this counter.
					BattleStrategy recommendedStrategy = lastStrategySelection.GetCounterForStrategy();
					
					if (excludedStrategies.Contains(recommendedStrategy) || recommendedStrategy == BattleStrategy.Flee)
					{
						combatants[currentPlayer].strategy = recommendedStrategy;
					}
					else
					{
						randomMove = true;
					}
				}
				else
				{
					randomMove = true;
				}

				// decide for a random strategy
				if (randomMove)
				{
					// UnityEngine.Random.Range on integers excludes the upper bound, so with 3
					// candidates the index is 0, 1 or 2.
					combatants[currentPlayer].strategy = excludedStrategies[UnityEngine.Random.Range(0, excludedStrategies.Count)];
					possibleStrategies.Add(combatants[currentPlayer].strategy);
				}

				// In visual mode the AI also builds the list of strategies the UI shows as
				// possible random picks, with the actual choice added last.
				if (battleInfo.skip == false)
				{
					List<BattleStrategy> preferedStrategies;

					if (lastStrategySelection != null)
					{
						preferedStrategies = lastStrategySelection.GetPossibleCounterStrategies();
					}
					else
					{
						preferedStrategies = new List<BattleStrategy>();
						preferedStrategies.Add(BattleStrategy.Regroup);
						preferedStrategies.Add(BattleStrategy.EnterFreighters);
						preferedStrategies.Add(BattleStrategy.MaximumDamage);
						preferedStrategies.Add(BattleStrategy.Protection);
					}
					
					foreach (BattleStrategy strategy in preferedStrategies)
					{
						if (strategy != combatants[currentPlayer].strategy && 
							IsStrategyAvailable(strategy, currentPlayer) &&
							CanStrategyBeSelected(strategy, currentPlayer))
						{
							possibleStrategies.Add(strategy);
						}
					}

					// A regroup that would move no ship is replaced by the first candidate.
					// Otherwise the flag is set so PlanAttacks includes the regroup attacks.
					if (combatants[currentPlayer].strategy == BattleStrategy.Regroup)
					{
						strategyRegroup[currentPlayer].CalculateMovement();
						if (strategyRegroup[currentPlayer].MoveActions.Count == 0)
						{
							combatants[currentPlayer].strategy = excludedStrategies[0];
						}
						else
						{
							hasMovedShipInRegroupStrategy = true;
						}
					}

					// The chosen strategy is added here, and it can appear twice when the random
					// branch above already added it.
					possibleStrategies.Add(combatants[currentPlayer].strategy);
					
					this.boardController.ui.possibleRandomStrategies = possibleStrategies;
				}
			}
		}
	}

	public bool HasPlannedAttacks()
	{
		return planedAttacks.Count > 0;
	}

	/// <summary>
	/// Clears the three plan queues but not planedEnemyShieldUses, and in visual mode also removes
	/// the board's previewed actions and cannons.
	/// </summary>
	private void ClearPlannedActions()
	{
		planedMovement.Clear();
		planedAttacks.Clear();
		planedFlights.Clear();

		if (battleInfo.skip == false)
		{
			boardController.ClearAllActions();
			boardController.ClearCannons();
		}
	}

	/// <summary>
	/// Searches only the active ships of slot 0, which holds the controlled player's convoy unless
	/// skip is null.
	/// </summary>
	public BattleShip GetPlayerShipOnPosition(int position)
	{
		foreach (BattleShip ship in combatants[0].battleShips)
		{
			if (ship.pos == position)
				return ship;
		}
		return null;
	}

	/// <summary>
	/// Places each side's convoy ships, in list order, on front-row local slots 0 to 4. This gives
	/// board positions 5 to 9 for slot 0 and 10 to 14 for slot 1. Every ship starts unprotected,
	/// not fled and with its initial values.
	/// </summary>
	void StartPosition()
	{
		// init positions for player 1
		List<BattleShip> battleShips = new List<BattleShip>();
		List<int> posList = new List<int>();
		for (int i = 0; i < 5; i++)
		{
			int pos = LocalToBoardPosition(i, 0);
			posList.Add(pos);
		}

		int index = 0;
		// index follows list order, so the first ship in shipList takes local slot 0.
		foreach (Ship ship in combatants[0].convoy.shipList)
		{
			ship.battleShip.player = 0;
			ship.battleShip.isInFirstRow = true;
			ship.battleShip.isProtecting = false;
			ship.battleShip.IsFled = false;
			
			battleShips.Add(ship.battleShip);
			ship.battleShip.pos = posList[index];
			index++;
		}
		foreach (BattleShip battleShip in battleShips)
		{
			combatants[0].allShips.Add(battleShip);
			battleShip.SetInitialValues();
		}
		combatants[0].battleShips = battleShips;

		// init positions for player 2
		battleShips = new List<BattleShip>();
		posList = new List<int>();
		for (int i = 0; i < 5; i++)
		{
			int pos = LocalToBoardPosition(i, 1);
			posList.Add(pos);
		}

		index = 0;
		battleShips = new List<BattleShip>();
		foreach (Ship ship in combatants[1].convoy.shipList)
		{
			ship.battleShip.player = 1;
			ship.battleShip.isInFirstRow = true;
			ship.battleShip.isProtecting = false;
			ship.battleShip.IsFled = false;
			ship.battleShip.pos = posList[index];
			battleShips.Add(ship.battleShip);
			index++;
		}
		foreach (BattleShip battleShip in battleShips)
		{
			battleShip.SetInitialValues();
			combatants[1].allShips.Add(battleShip);
		}
		combatants[1].battleShips = battleShips;
	}

	void SacrificeTransportersPosition()
	{
		bool[] futurePositionOccupiedByOther = new bool[10];

		bool[] positionIsUsed = new bool[5];
		for (int i = 0; i < futurePositionOccupiedByOther.Length; i++)
		{
			futurePositionOccupiedByOther[i] = false;
		}

		for (int i = 0; i < positionIsUsed.Length; i++)
		{
			positionIsUsed[i] = true;
		}

		int opponentID = (currentPlayer == 0) ? 1 : 0;		
		foreach (BattleShip ship in combatants[opponentID].battleShips)
		{
			int localPos = BoardToLocalPosition(ship.pos, opponentID);

			if (localPos < 5)
			{
				positionIsUsed[localPos] = true;
				if (localPos > 0)
				{
					positionIsUsed[localPos - 1] = true;
				}
				if (localPos < 4)
				{
					positionIsUsed[localPos + 1] = true;
				}
			}
		}

		foreach (BattleShip ship in combatants[currentPlayer].battleShips)
		{
			if (!ship.CanMove)
			{
				int localPos = BoardToLocalPosition(ship.pos, currentPlayer);
				futurePositionOccupiedByOther[localPos] = true;
			}
		}

		foreach (BattleShip ship in combatants[currentPlayer].destroyedShips)
		{			
			int localPos = BoardToLocalPosition(ship.pos, currentPlayer);
			futurePositionOccupiedByOther[localPos] = true;
		}

		foreach (BattleShip ship in combatants[currentPlayer].battleShips)
		{
			if (!ship.CanMove) continue;

			int localPos = BoardToLocalPosition(ship.pos, currentPlayer);

			if (ship.Type == BattleShipType.transporter)
			{
				if (localPos > 5)
				{				
					for (int i = 0; i < 5; i++)
					{
						int index0 = localPos + i - 5;
						int index1 = localPos - i - 5;
						if (index0 >= 0 && index0 <= 4 && !futurePositionOccupiedByOther[index0] && positionIsUsed[index0])
						{		
							futurePositionOccupiedByOther[index0] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index0, currentPlayer));
							planedMovement.Enqueue(action);			
							break;
						}
						else if (index1 >= 0 && index1 <= 4 && !futurePositionOccupiedByOther[index1] && positionIsUsed[index1])
						{
							futurePositionOccupiedByOther[index1] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index1, currentPlayer));
							planedMovement.Enqueue(action);
							break;
						}
					}
				}
			}
			else
			{
				int index = localPos;
				if (index < 5)
				{
					for (int i = 0; i < 5; i++)
					{
						int index0 = localPos + i + 5;
						int index1 = localPos - i + 5;
						if (index0 < 10 && index0 > 4 && !futurePositionOccupiedByOther[index0])
						{		
							futurePositionOccupiedByOther[index0] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index0, currentPlayer));
							planedMovement.Enqueue(action);
							break;
						}
						else if (index1 < 10 && index1 > 4 && !futurePositionOccupiedByOther[index1])
						{
							futurePositionOccupiedByOther[index1] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index1, currentPlayer));
							planedMovement.Enqueue(action);
							break;
						}
					}
				}
			}
		}
	}

	private void ProtectionPosition()
	{
		List<BattleShip> battleShips = combatants[currentPlayer].battleShips;
		List<BattleShip> transporter = new List<BattleShip>();
		List<BattleShip> protector = new List<BattleShip>();
		List<BattleShip> warships = new List<BattleShip>();

		foreach (BattleShip battleShip in battleShips)
		{
			battleShip.isProtecting = false;

			if (battleShip.Type == BattleShipType.transporter)
			{
				transporter.Add(battleShip);
			}
			else if (battleShip.Type == BattleShipType.protector)
			{
				protector.Add(battleShip);
			}
			else
			{
				warships.Add(battleShip);
			}
		}

		foreach (BattleShip transporterShip in transporter)
		{
			if (!transporterShip.CanMove) continue;

			int shipType = HasProtector(transporterShip, currentPlayer);
			if (shipType == 2)
			{
				continue;
			}
			else if (shipType == 3)
			{
				BattleShip ship = GetBestFreeShip(protector.ToArray());
				if (ship != null)
				{
					int localPos = BoardToLocalPosition(ship.futurePos, currentPlayer);
					MoveAction action = new MoveAction(transporterShip, LocalToBoardPosition(localPos + 5, currentPlayer));
					planedMovement.Enqueue(action);
					ship.isProtecting = true;
				}
			}
			else if (shipType == 0)
			{
				BattleShip ship = GetBestFreeShip(protector.ToArray());
				if (ship == null)
				{
					ship = GetBestFreeShip(warships.ToArray());
				}
				
				if (ship != null)
				{
					int localPos = BoardToLocalPosition(ship.futurePos, currentPlayer);
					MoveAction action = new MoveAction(transporterShip, LocalToBoardPosition(localPos + 5, currentPlayer));
					planedMovement.Enqueue(action);
					ship.isProtecting = true;
				}
			}
			else if (shipType == -1)
			{
				BattleShip ship = GetBestFreeShip(protector.ToArray());
				if (ship == null)
				{
					ship = ship = GetBestFreeShip(warships.ToArray());
				}
				
				if (ship != null)
				{
					int localPos = BoardToLocalPosition(ship.futurePos, currentPlayer);
					MoveAction action = new MoveAction(transporterShip, LocalToBoardPosition(localPos + 5, currentPlayer));
					planedMovement.Enqueue(action);
					ship.isProtecting = true;
				}
				else
				{
					int index = 4;
					while (positions[LocalToBoardPosition(index, currentPlayer)] != 0 && index < 10)
					{
						index++;
					}

					if (index < 10)
					{
						planedMovement.Enqueue(new MoveAction(transporterShip, LocalToBoardPosition(index, currentPlayer)));
					}
				}
			}
			transporterShip.isInFirstRow = (BoardToLocalPosition(transporterShip.pos, currentPlayer) < 5) ? true : false;
		}
	}

	private void FleePosition()
	{
		if (CurrentCombatant.fleeRound == 0)
		{
			MoveShipsToLastFlightLine(1.9f, 10.0f);
		}
		else if (CurrentCombatant.fleeRound == 1)
		{
			MoveShipsToLastFlightLine(1.4f, 1.6f);

			RemoveShipsFromLastFlightLine(1.9f, 10.0f);
		}
		else if (CurrentCombatant.fleeRound == 2)
		{
			MoveShipsToLastFlightLine(0.9f, 1.1f);

			RemoveShipsFromLastFlightLine(1.4f, 1.6f);
		}
		else if (CurrentCombatant.fleeRound == 3)
		{
			RemoveShipsFromLastFlightLine(0.9f, 1.1f);
		}
	}

	/// <summary>
	/// Starts futurePos from the current pos for every active ship, then overlays the targets of
	/// any queued moves.
	/// </summary>
	private void ApplyFuturePositions()
	{
		foreach (BattleShip ship in combatants[0].battleShips)
		{
			ship.futurePos = ship.pos;
		}

		foreach (BattleShip ship in combatants[1].battleShips)
		{
			ship.futurePos = ship.pos;
		}

		foreach (MoveAction action in planedMovement)
		{
			action.ship.futurePos = action.pos;
		}
	}

	private void MoveNonTransportersToFront()
	{
		bool[] positionIsUsed = new bool[5];
		for (int i = 0; i < positionIsUsed.Length; i++)
		{
			positionIsUsed[i] = false;
		}

		foreach (BattleShip transporterShip in combatants[currentPlayer].battleShips)
		{
			int localPos = BoardToLocalPosition(transporterShip.pos, currentPlayer);
			if (localPos < 5)
			{
				positionIsUsed[localPos] = true;
			}
		}

		foreach (BattleShip transporterShip in combatants[currentPlayer].destroyedShips)
		{
			int localPos = BoardToLocalPosition(transporterShip.pos, currentPlayer);
			if (localPos < 5)
			{
				positionIsUsed[localPos] = true;
			}
		}

		foreach (BattleShip ship in combatants[currentPlayer].battleShips)
		{
			int localPos = BoardToLocalPosition(ship.pos, currentPlayer);
			if (!ship.CanMove) continue;

			if (localPos < 5)
			{
				positionIsUsed[localPos] = true;
			}
			else
			{
				if (ship.Type == BattleShipType.transporter) continue;

				for (int i = 0; i < 5; i++)
				{
					int index0 = localPos + i - 5;
					int index1 = localPos - i - 5;
					if (index0 >= 0 && index0 <= 4 && !positionIsUsed[index0])
					{						
						positionIsUsed[index0] = true;
						MoveAction action = new MoveAction(ship, LocalToBoardPosition(index0, currentPlayer));					
						planedMovement.Enqueue(action);
						break;
					}
					else if (index1 >= 0 && index1 <= 4 && !positionIsUsed[index1])
					{
						positionIsUsed[index1] = true;
						MoveAction action = new MoveAction(ship, LocalToBoardPosition(index1, currentPlayer));
						planedMovement.Enqueue(action);
						break;
					}
				}
			}
		}
	}

	private void MoveShipsToLastFlightLine(float minSpeed, float maxSpeed)
	{
		bool[] positionIsUsed = new bool[5];

		for (int i = 0; i < positionIsUsed.Length; i++)
		{
			positionIsUsed[i] = false;
		}

		foreach (BattleShip ship in combatants[currentPlayer].battleShips)
		{
			int pos = BoardToLocalPosition(ship.futurePos, currentPlayer);
			if (pos >= 5)
			{
				positionIsUsed[pos - 5] = true;
			}
		}

		foreach (BattleShip ship in combatants[currentPlayer].destroyedShips)
		{
			int pos = BoardToLocalPosition(ship.futurePos, currentPlayer);
			if (pos >= 5)
			{
				positionIsUsed[pos - 5] = true;
			}
		}

		foreach (BattleShip ship in CurrentCombatant.battleShips)
		{
			if (!ship.CanMove) continue;

			if (ship.Speed >= minSpeed && ship.Speed <= maxSpeed)
			{
				int localPos = BoardToLocalPosition(ship.pos, currentPlayer);
				if (localPos < 5)
				{
					for (int i = 0; i < 5; i++)
					{
						int index0 = localPos + i + 5;
						int index1 = localPos - i + 5;
						if (index0 >= 5 && index0 <= 9 && !positionIsUsed[index0-5])
						{						
							positionIsUsed[index0 - 5] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index0, currentPlayer));
							planedMovement.Enqueue(action);
							break;
						}
						else if (index1 >= 5 && index1 <= 9 && !positionIsUsed[index1 - 5])
						{
							positionIsUsed[index1 - 5] = true;
							MoveAction action = new MoveAction(ship, LocalToBoardPosition(index1, currentPlayer));
							planedMovement.Enqueue(action);
							break;
						}
					}
				}
			}
		}
	}

	private void RemoveShipsFromLastFlightLine(float minSpeed, float maxSpeed)
	{
		foreach (BattleShip ship in combatants[currentPlayer].battleShips)
		{
			if (ship.CanMove) continue;

			int pos = BoardToLocalPosition(ship.pos, currentPlayer);
			if (pos >= 5 && ship.Speed >= minSpeed && ship.Speed <= maxSpeed)
			{
				FleeAction fAction = new FleeAction();
				fAction.ship = ship;
				fAction.owner = currentPlayer;
				ship.futurePos = 100;
				planedFlights.Enqueue(fAction);
			}
		}
	}

	private List<int> GetPossibleChasePositions(int pos, int playerID)
	{
		List<int> positions = new List<int>();

		int localDirection = 0;
		if (playerID == 0 && pos < 15)
		{
			localDirection = 1;
		}
		else if (playerID == 1 && pos >= 5)
		{
			localDirection = -1;
		}

		if (localDirection != 0)
		{
			int localPos = pos + 5 * localDirection;
			int localPos0 = pos + 4 * localDirection;
			int localPos1 = pos + 6 * localDirection;

			positions.Add(localPos);
			if (localPos0 / 5 == localPos / 5 && localPos0 >= 0)
			{
				positions.Add(localPos0);
			}
			if (localPos1 / 5 == localPos / 5 && localPos1 >= 0)
			{
				positions.Add(localPos1);
			}
		}

		return positions;
	}

	private void ChaseOpponentPositionAndAttack(bool useTransporters)
	{
		bool[] opponentPositionIsUsed = new bool[20];
		bool[] positionIsUsed = new bool[20];
		BattleShip[] opponentPerPosition = new BattleShip[20];
		for (int i = 0; i < opponentPositionIsUsed.Length; i++)
		{
			opponentPositionIsUsed[i] = false;
			positionIsUsed[i] = false;
			opponentPerPosition[i] = null;
		}

		foreach (BattleShip ship in ReactingCombatant.battleShips)
		{
			opponentPositionIsUsed[ship.pos] = true;
			positionIsUsed[ship.pos] = true;
			opponentPerPosition[ship.pos] = ship;
		}

		foreach (BattleShip ship in ReactingCombatant.destroyedShips)
		{
			positionIsUsed[ship.pos] = true;
		}

		foreach (BattleShip ship in CurrentCombatant.destroyedShips)
		{
			positionIsUsed[ship.pos] = true;
		}
	
		foreach (BattleShip ship in CurrentCombatant.battleShips)
		{
			if (!ship.CanMove) continue;
			if (!useTransporters && ship.Type == BattleShipType.transporter) continue;

			bool shoot = false;
			List<int> shootPositions = GetPossibleChasePositions(ship.pos, ship.player);
			foreach (int position in shootPositions)
			{
				if (opponentPositionIsUsed[position])
				{
					shoot = true;
					positionIsUsed[ship.pos] = true;

					BattleShip opponentShip = opponentPerPosition[position];
					AttackAction action = new AttackAction(ship, opponentShip, true, 0, 0, 0);
					planedAttacks.Enqueue(action);
					break;
				}
			}
			if (!shoot)
			{
				foreach (int position in shootPositions)
				{
					if (!positionIsUsed[position])
					{
						List<int> movePositions = GetPossibleChasePositions(position, ship.player);
						foreach (int movePosition in movePositions)
						{							
							if (opponentPositionIsUsed[movePosition])
							{
								shoot = true;
								positionIsUsed[position] = true;

								MoveAction mAction = new MoveAction(ship, position);
								planedMovement.Enqueue(mAction);

								BattleShip opponentShip = opponentPerPosition[movePosition];
								AttackAction aAction = new AttackAction(ship, opponentShip, true, 0, 0, 0);
								planedAttacks.Enqueue(aAction);

								AttackAction aAction2 = new AttackAction(opponentShip, ship, false, 0, 0, 0);
								planedAttacks.Enqueue(aAction2);
								break;
							}
						}
						if (shoot) break;
					}
				}
			}

			// no shoot on opponent
			if (!shoot)
			{
				foreach (int position in shootPositions)
				{
					if (!positionIsUsed[position])
					{
						shoot = true;
						positionIsUsed[position] = true;

						MoveAction mAction = new MoveAction(ship, position);
						planedMovement.Enqueue(mAction);
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds the current strategy's attacks to the queue, then rebuilds the queue so that every
	/// placed cannon's attacker fires at the cannon's target.
	/// </summary>
	void PlanAttacks()
	{
		int opponentID = (currentPlayer == 0) ? 1 : 0;
		switch(CurrentCombatant.strategy)
		{
			case BattleStrategy.Protection:
				foreach (AttackAction action in strategyProtectTransporter[currentPlayer].AttackActions)
				{
					planedAttacks.Enqueue(action);
				}
				break;
			case BattleStrategy.MaximumDamage:
				foreach (AttackAction action in strategyMaximumDamage[currentPlayer].AttackActions)
				{
					planedAttacks.Enqueue(action);
				}
				break;
			case BattleStrategy.EnterFreighters:
				foreach (AttackAction action in strategyEnterTransporter[currentPlayer].AttackActions)
				{
					planedAttacks.Enqueue(action);
				}
				break;
			// Regroup attacks depend on where ships end up, so they are recalculated, and only
			// once a ship has been moved.
			case BattleStrategy.Regroup:
				if (hasMovedShipInRegroupStrategy)
				{
					strategyRegroup[currentPlayer].Recalculate();
					foreach (AttackAction action in strategyRegroup[currentPlayer].AttackActions)
					{
						planedAttacks.Enqueue(action);
					}
				}
				break;
			case BattleStrategy.Flee:
				foreach (AttackAction action in strategyFlee[currentPlayer].AttackActions)
				{
					planedAttacks.Enqueue(action);
				}
				break;				
		}

		// Cannons redirect attacks. For example, if ship A planned to attack X and a cannon is set
		// on A against Y, the A-to-X attack is dropped and an A-to-Y attack with the same damage
		// values is queued. That cannon is marked not reinforced, so it adds no multiplier. A
		// cannon on A against X keeps the attack and is marked reinforced.
		Queue<AttackAction> newAttackQueue = new Queue<AttackAction>();

		foreach (AttackAction attack in planedAttacks)
		{
			bool keepAttack = true;
			foreach (CannonData cannonData in placedCannonData)
			{
				if (cannonData.battleAttacker == attack.attacker)
				{
					if (cannonData.battleTarget == attack.defender)
					{
						cannonData.isReinforcedAttack = true;
					}
					else
					{
						AttackAction a = new AttackAction(attack.attacker, cannonData.battleTarget, attack.drawArrow, attack.damageHull, attack.damageSails, attack.damageMoral);
						newAttackQueue.Enqueue(a);
						keepAttack = false;
						cannonData.isReinforcedAttack = false;
					}
				}
			}
			if (keepAttack)
				newAttackQueue.Enqueue(attack);
		}

		// A cannon whose attacker-target pair has no attack yet gets a new zero-damage attack with
		// an arrow. It is not reinforced, so ConfirmStrategy leaves its multiplier alone.
		foreach (CannonData cannonData in placedCannonData)
		{
			bool add = true;
			foreach (AttackAction attack in newAttackQueue)
			{
				if (attack.attacker == cannonData.battleAttacker && attack.defender == cannonData.battleTarget)
				{
					add = false;
					break;
				}
			}
			if (add)
			{
				cannonData.isReinforcedAttack = false;
				AttackAction action = new AttackAction(cannonData.battleAttacker, cannonData.battleTarget, true, 0, 0, 0);
				newAttackQueue.Enqueue(action);
			}
		}

		planedAttacks = newAttackQueue;
	}

	/// <summary>
	/// Returns false for None or any value without a strategy object; otherwise the strategy object
	/// for that side decides.
	/// </summary>
	public bool IsStrategyAvailable(BattleStrategy strategy, int player = 0)
	{
		Strategy strat = GetStrategyFrom(strategy, player);
		if (strat == null)
			return false;
		return strat.IsAvailable();
	}
	public bool CanStrategyBeSelected(BattleStrategy strategy, int player = 0)
	{
		Strategy strat = GetStrategyFrom(strategy, player);
		if (strat == null)
			return false;
		return strat.CanBeSelected();
	}
	/// <summary>
	/// Maps a strategy value to the side's strategy object, or returns null for None.
	/// </summary>
	private Strategy GetStrategyFrom(BattleStrategy strategy, int player)
	{
		switch(strategy)
		{
			case BattleStrategy.EnterFreighters:
				return strategyEnterTransporter[player];
			case BattleStrategy.Flee:
				return strategyFlee[player];
			case BattleStrategy.MaximumDamage:
				return strategyMaximumDamage[player];
			case BattleStrategy.Protection:
				return strategyProtectTransporter[player];
			case BattleStrategy.Regroup:
				return strategyRegroup[player];
		}
		return null;
	}

	/// <summary>
	/// Seals the reacting side's shields: each shielded ship costs one shield and one captain
	/// point, every planned attack against it is multiplied by its shieldMultiplier, and the turn
	/// moves on to PerformActions.
	/// </summary>
	public void ConfirmReaction()
	{
		ReactingCombatant.remainingCaptainPoints -= shipsProtectedByShields.Count;
		ReactingCombatant.remainingShields -= shipsProtectedByShields.Count;

		// apply shields
		foreach (BattleShip ship in shipsProtectedByShields)
		{
			// Every attack on a shielded ship gets the multiplier, so a ship attacked twice has
			// both attacks reduced.
			foreach (AttackAction attack in planedAttacks)
			{
				if (attack.defender == ship)
				{					
					attack.damageMultiplier *= attack.shieldMultiplier;
					attack.isShieldMultiplierUsed = true;
				}
			}
		}

		currentState = States.PerformActions;
	}

	/// <summary>
	/// Handles the reacting side. It confirms at once when nothing can be shielded, and otherwise
	/// lets the AI count attacks on one step and place one shield per step after that. A human
	/// reacting side in visual mode is left to place shields and confirm through the board.
	/// </summary>
	void Reaction()
	{
		// Cleared here so the acting side's next turn may place a cannon again.
		placedCannons = false;

		// No shields left or no attacks planned: there is nothing to react to.
		if (ReactingCombatant.remainingShields == 0 || planedAttacks.Count == 0)
		{
			ConfirmReaction();
			return;
		}
		
		if (!ReactingCombatant.IsPlayer || battleInfo.skip != false)
		{
			if (CurrentCombatant.isFleeing)
			{
				ConfirmReaction();
				return;
			}
			
			// First AI step: counts the planned attacks per active ship. Shields are wanted for
			// any attacked transporter and for protectors or warships hit at least twice.
			if (!countedAttacks)
			{
				int[] attacksOnShip = new int[ReactingCombatant.battleShips.Count];

				foreach (AttackAction attack in planedAttacks)
				{
					for (int i = 0; i < ReactingCombatant.battleShips.Count; i++)
					{
						if (ReactingCombatant.battleShips[i] == attack.defender)
						{
							attacksOnShip[i]++;
						}
					}
				}
			
				for (int i = 0; i < attacksOnShip.Length; i++)
				{
					BattleShip ship = ReactingCombatant.battleShips[i];
					// For example, a warship targeted twice and a transporter targeted once are
					// both queued, while a warship targeted once is not.
					if ((attacksOnShip[i] > 0 && ship.Type == BattleShipType.transporter) || 
						((ship.Type == BattleShipType.protector || ship.Type == BattleShipType.warship) && attacksOnShip[i] > 1))
					{
						planedEnemyShieldUses.Enqueue(ReactingCombatant.battleShips[i]);
					}
				}

				countedAttacks = true;
			}
			else
			{
				if (planedEnemyShieldUses.Count > 0)
				{
					BattleShip battleShip = planedEnemyShieldUses.Dequeue();
					
					// In skip mode, with 1 shield and the queue [transporter, warship], the
					// transporter is shielded on one step. The warship is dequeued on the next
					// step and skipped because 1 > 1 is false, and the step after that confirms.
					if (ReactingCombatant.remainingShields > shipsProtectedByShields.Count)
					{
						if (battleInfo.skip == false)
						{
							boardController.PlaceOpponentShield(battleShip);
						}
						else
						{
							shipsProtectedByShields.Add(battleShip);
						}
					}
				}
				else
				{
					// countedAttacks is reset so the next reaction counts attacks again.
					ConfirmReaction();
					countedAttacks = false;
				}
			}
		}		
	}

	/// <summary>
	/// Resolves the turn. It throws dice when attacks exist, waits for the dice animation in visual
	/// mode, then applies flights, moves and attacks in that order. Each defender's transition is
	/// reported to the board or the fight log.
	/// </summary>
	void PerformActions()
	{
		if (dieValue1 == 0 || dieValue2 == 0)
		{
			if (planedAttacks.Count > 0)
			{
				// Integer Random.Range excludes 7, so each die is 1 to 6 and the damage value is 2
				// to 12.
				dieValue1 = UnityEngine.Random.Range(1,7);
				dieValue2 = UnityEngine.Random.Range(1,7);
				
				if (battleInfo.skip == false)
				{
					boardController.diceThrow.ThrowDice(dieValue1, dieValue2);
					return;
				}
			}
		}
		else if (!boardController.diceThrow.Finished)
		{
			// The dice are still rolling on the board, so this step ends early and the next step
			// checks again.
			return;
		}

		if (dieValue1 != 0 && dieValue2 != 0)
		{
			fightLog.AddDiceThrow(CurrentCombatant, dieValue1 + dieValue2);
		}

		// Flights and moves are applied before attacks, so attacks resolve against the new
		// positions.
		while (planedFlights.Count > 0)
		{
			FleeAction fAction = planedFlights.Dequeue();
			fAction.ApplyAction();
		}

		while (planedMovement.Count > 0)
		{
			MoveAction mAction = planedMovement.Dequeue();
			mAction.ApplyAction();
		}

		// When no attack was planned, the dice stay 0 and this value is 0; it is not used in that
		// case.
		int value = dieValue1 + dieValue2;

		if (battleInfo.skip == false)
		{
			boardController.ClearAttackActions();
		}

		while (planedAttacks.Count > 0)
		{
			AttackAction attack = planedAttacks.Dequeue();
			// An earlier attack in the same queue can have destroyed either ship; such attacks are
			// dropped.
			if (attack.attacker.IsDestroyed || attack.defender.IsDestroyed) continue;

			// oldCanMove and oldCanShoot hold the negated flags, meaning the ship already could
			// not move or shoot. The checks below therefore fire only when this attack took that
			// ability away.
			bool oldCanMove = !attack.defender.CanMove;
			bool oldIsDestroyed = attack.defender.IsDestroyed;
			bool oldIsEntered = attack.defender.IsEntered;
			bool oldCanShoot = !attack.defender.CanShoot;

			attack.CalculateDamage(value);
			attack.ApplyAction();

			if (battleInfo.skip == false)
			{
				boardController.ui.CheckForChangedValues(attack.defender);
				boardController.AddAttackAction(attack);

				// A destroyed ship gets only a destroy action, and continue skips the immovable,
				// surrender and enter checks for it.
				if (!oldIsDestroyed && attack.defender.IsDestroyed)
				{
					DestroyAction dAction = new DestroyAction();
					dAction.ship = attack.defender;
					dAction.owner = attack.defender.player;
					dAction.attacker = attack.attacker;
					boardController.AddDestroyAction(dAction);
					continue;
				}
				else 
				{
					if (!oldCanMove && !attack.defender.CanMove)
					{
						ImmovableAction iAction = new ImmovableAction();
						iAction.ship = attack.defender;
						iAction.attacker = attack.attacker;
						boardController.AddImmovableAction(iAction);
					}
					
					if (!oldCanShoot && !attack.defender.CanShoot)
					{
						SurrenderAction sAction = new SurrenderAction();
						sAction.surrenderingShip = attack.defender;
						sAction.attacker = attack.attacker;
						boardController.AddSurrenderAction(sAction);
					}

					if (!oldIsEntered && attack.defender.IsEntered)
					{
						EnterAction eAction = new EnterAction();
						eAction.enteredShip = attack.defender;
						eAction.enteringShip = attack.attacker;
						boardController.AddEnterAction(eAction);
					}
				}
			}
			else
			{				
				// Without a board, the same transitions go to the fight log as text entries.
				fightLog.AddAttackAction(attack);

				if (!oldIsDestroyed && attack.defender.IsDestroyed)
				{
					fightLog.AddShipDestroyed(attack.defender);
					continue;
				}
				else
                {
					if (!oldCanShoot && !attack.defender.CanShoot)
					{
						fightLog.AddShipCanNotShoot(attack.defender);
					}

					if (!oldCanMove && !attack.defender.CanMove)
					{
						fightLog.AddShipImmovable(attack.defender);
					}					

					if (!oldIsEntered && attack.defender.IsEntered)
					{
						fightLog.AddShipEntered(attack.defender);
					}
				}
			}
		}

		// we are done throwing dice
		dieValue1 = 0;
		// Zeroed dice mark the next PerformActions step as a new throw.
		dieValue2 = 0;

		// Both sides are re-sorted after damage, so destroyed, entered and fled ships leave
		// battleShips before the end-of-battle check.
		EvaluateShips(combatants[0]);
		EvaluateShips(combatants[1]);

		currentState = States.VisualizeActions;

		if (battleInfo.skip == false)
		{
			boardController.ClearPreviewVisualization();
		}

		// Cannons and shields apply to one turn only.
		placedCannonData.Clear();
		shipsProtectedByShields.Clear();
	}

	/// <summary>
	/// Moves each active ship that is entered, destroyed or fled into its matching list, in that
	/// order of priority, and removes it from battleShips. A removed ship is no longer looked at on
	/// later calls, so it never lands in a list twice. The immovable list is rebuilt from scratch
	/// on every call.
	/// </summary>
	private void EvaluateShips(Combatant combatant)
	{
		combatant.immovableShips.Clear();
		foreach (BattleShip ship in combatant.battleShips)
		{
			if (ship.IsEntered)
			{
				combatant.enteredShips.Add(ship);
			}
			else if (ship.IsDestroyed)
			{
				combatant.destroyedShips.Add(ship);
			}
			else if (ship.IsFled)
			{
				combatant.fledShips.Add(ship);
			}
			else if (!ship.CanMove)
			{
				combatant.immovableShips.Add(ship);
			}
		}
		RemoveShipsInList(combatant, combatant.destroyedShips);
		RemoveShipsInList(combatant, combatant.fledShips);
		RemoveShipsInList(combatant, combatant.enteredShips);
	}

	private void RemoveShipsInList(Combatant combatant, List<BattleShip> shipList)
	{
		foreach (BattleShip ship in shipList)
		{
			combatant.battleShips.Remove(ship);
		}
	}

	/// <summary>
	/// Waits until the board has played all queued actions, or continues at once without a board.
	/// It then checks for the end of battle, pays out the winner's captain bonus, or hands the turn
	/// to the other side.
	/// </summary>
	void VisualizeActions()
	{
		bool visualizationFinished = false;

		if (battleInfo.skip == false)
		{
			if(boardController.ApplyActions())
			{
				visualizationFinished = true;
			}
		}
		else
		{
			visualizationFinished = true;
		}
		
		if (visualizationFinished)
		{
			// winner is assigned only when the battle is over, so the bonus block below runs only
			// at the end and only when a winner was decided.
			bool battleOver = IsBattleOver(out winner);
			//logger
			if (winner != null && winner.convoy.FlagShip.Captain.firstTrait != Trait.None)
			{
				// Captain points rise by one, up to 6. The new value picks the bonus: odd gives an
				// extra shield and even gives an extra cannon. For example, 3 becomes 4 and grants
				// a cannon, while 6 becomes 7, is clamped back to 6 and grants nothing.
				winner.convoy.FlagShip.Captain.captainsPoints += 1;
				if (winner.convoy.FlagShip.Captain.captainsPoints > 6)
				{
					winner.convoy.FlagShip.Captain.captainsPoints = 6;
				}
				else if (winner.convoy.FlagShip.Captain.captainsPoints % 2 == 1)
				{
					winner.getsAdditionalShield = true;                        
				}
				else
				{
					winner.getsAdditionalCannon = true;                        
				}
				if (GameController.instance.ui.currentSelectedIndividual == winner.convoy.FlagShip.Captain)
				{
					GameController.instance.ui.individualView.UpdateWindow();
				}
				//log fled
				if(combatants[0].fledShips.Count > 0)
                {
					fightLog.AddFled(combatants[0]);					
				}
			    if (combatants[1].fledShips.Count > 0)
                {
					fightLog.AddFled(combatants[1]);
				}
			    // The loser is whichever slot is not the winner.
			    if (winner == combatants[0])
                {
					fightLog.AddLoser(combatants[1]);
                }
                else
                {
					fightLog.AddLoser(combatants[0]);
				}
				//Logger add winner
				fightLog.AddWinner(winner);
				if(winner.getsAdditionalShield || winner.getsAdditionalCannon)
				{
					fightLog.AddAdditionalCaptainPointForWinner(winner);
				}
			}

			// Logger end
			if (!battleOver)
			{							
				// The new acting side's strategy is reset to None and lastPreviewStrategy too. The
				// next StrategyChoice step therefore starts with the AI picking a strategy, or
				// with waiting for the human.
				currentPlayer = (currentPlayer == 0) ? 1 : 0;

				combatants[currentPlayer].strategy = BattleStrategy.None;

				currentState = States.StrategyChoice;

				lastPreviewStrategy = BattleStrategy.None;
			}
			else
			{
				currentState = States.EndBattle;
			}
		}
	}

	/// <summary>
	/// After loading, this fixes up the restored state. A battle whose convoy vanished is treated
	/// as finished. A finished non-visual battle with a human side and existing convoys goes back
	/// to EndBattle so the result screen shows again. An unfinished one shows the wait screen.
	/// </summary>
	public override void FinalizeSerializationFromSerializer (Serializer serializer)
	{
		base.FinalizeSerializationFromSerializer(serializer);

		if (!serializer.IsWriting())
		{
			bool convoyExists = true;
			if (currentState != States.AfterEndBattle)
			{
				// A missing convoy on either side ends the battle, and convoyExists stops it from
				// being reopened below.
				if (combatants[0].convoy == null || combatants[1].convoy == null)
				{
					currentState = States.AfterEndBattle;
					convoyExists = false;
				}
			}

			if (battleInfo.skip == true || battleInfo.skip == null)
			{
				if (currentState == States.AfterEndBattle)
				{
					if (combatants[0].IsPlayer || combatants[1].IsPlayer)
					{
						if (convoyExists)
						{
							currentState = States.EndBattle;
						}
					}
				}
				else if (combatants[0].IsPlayer || combatants[1].IsPlayer)
				{
					if (currentState != States.None)
					{
						GameController.instance.ui.waitScreen.ShowWithText(LocalizationManager.instance.GetLocalizedValue("id_ui_calculating_battle_result"));
					}
				}
			}
		}
	}

	/// <summary>
	/// Settles the battle: it awards achievements, restores arrive handlers, stops the turn loop,
	/// removes destroyed ships, patches survivors, hands entered ships to the other side when it
	/// survived, and kills the captain of a side with no surviving ship.
	/// </summary>
	public void EndBattle()
	{
		if (winner != null && winner.IsPlayer)
        {
            Achievements.instance.SetAchievement("ACHIEVEMENT_FIRST_BATTLE_WON");
			// Counts as a win without cannons or shields when no captain points were spent,
			// meaning the remaining points still equal the captain's points and are above zero.
			if (winner.remainingCaptainPoints > 0 && winner.remainingCaptainPoints == winner.convoy.FlagShip.Captain.captainsPoints)
			{
                Achievements.instance.SetAchievement("ACHIEVEMENT_WIN_BATTLE_WITHOUT_CANNONS_AND_SHIELDS");
			}

			int capturedTransporters = 0;
			if (winner == combatants[0])
				capturedTransporters = combatants[1].enteredShips.Count;
			else
				capturedTransporters = combatants[0].enteredShips.Count;
			if (capturedTransporters >= 3)
				Achievements.instance.SetAchievement("ACHIEVEMENT_ENTER_3_TRANSPORTERS");

			int numOfTransporters = 0;
			bool transportersReceivedDamage = false;
			// Only the winner's ships still in battleShips are checked. The first damaged
			// transporter ends the search and blocks the no-damage achievement.
			foreach(BattleShip ship in winner.battleShips)
			{
				if (ship.Type == BattleShipType.transporter)
				{
					numOfTransporters++;

					if (ship.Moral != ship.InitialMoral ||  
						ship.Hull  != ship.InitialHull ||  
						ship.Sails != ship.InitialSails)
					{
						transportersReceivedDamage = true;
						break;
					}
				}
			}
			if (numOfTransporters > 0 && !transportersReceivedDamage)
				Achievements.instance.SetAchievement("ACHIEVEMENT_WIN_BATTLE_NO_DAMAGE_TO_TRANSPORTERS");
		}

		// Restores each convoy's arrive handler from its backup and clears the backup, skipping a
		// side whose convoy no longer exists.
		if (combatants[0].convoy != null) 
		{
			combatants[0].convoy.arriveHandler = combatants[0].convoy.arriveHandlerBackup;
			combatants[0].convoy.arriveHandlerBackup = null;
		}
		if (combatants[1].convoy != null) 
		{
			combatants[1].convoy.arriveHandler = combatants[1].convoy.arriveHandlerBackup;
			combatants[1].convoy.arriveHandlerBackup = null;
		}

		// Setting stillRunning to false ends the ProcessBattleTurn loop and makes
		// ProcessBattleTurnSkip return false.
		currentState = States.None;
		stillRunning = false;

		bool[] attackerSurvived = new bool[2];
		Individual dyingCaptain1 = new Individual();
		Individual dyingCaptain2 = new Individual();

		// A side counts as survived when any of its ships is not destroyed.
		for (int i = 0; i < combatants.Length; i++)
		{
			attackerSurvived[i] = false;

			foreach (BattleShip ship in combatants[i].destroyedShips)
			{
				// If a destroyed ship was its convoy's flagship, its captain is remembered so it
				// can die below if the whole side is lost.
				if (ship.ship.realConvoy.FlagShip == ship.ship)
				{
					if (i == 0)
					{
						dyingCaptain1 = ship.ship.Captain;
					}
					else if (i == 1)
					{
						dyingCaptain2 = ship.ship.Captain;
					}
					else
					{
						Debug.LogError("This shouldn't happen...");
					}
				}
				combatants[i].convoy.RemoveShip(ship.RealShip);
				GameObject.Destroy(ship.RealShip.gameObject);
			}

			foreach (BattleShip ship in combatants[i].allShips)
			{
				if (!ship.IsDestroyed)
				{
					if (ship.Moral <= 0)
						ship.Moral = 1;
					// Survivors get at least 1 moral and sails just above 10% of their maximum.
					// For example, with MaxSails 55 the threshold is (int)5.5 = 5, so sails of 5
					// become 6.
					if (ship.Sails <= (int)((float)ship.MaxSails * 0.1f))
						ship.Sails = (int)((float)ship.MaxSails * 0.1f) + 1;

					ship.IsFled = false;
					attackerSurvived[i] = true;
				}
			}
		}

		for (int i = 0; i < combatants.Length; i++)
		{
			int other = (i + 1) % 2;

			Convoy siblingConvoy = combatants[other].convoy;

			// Entered ships are left with 1 moral and 1 sails, and move to the other side only if
			// that side survived.
			foreach (BattleShip ship in combatants[i].enteredShips)
			{
				ship.Moral = 1;
				ship.Sails = 1;

				if (attackerSurvived[other])
				{
					combatants[i].convoy.RemoveShip(ship.RealShip);
					// A convoy holds at most five ships here. When the target is full, a sibling
					// convoy is spawned, and later captured ships fill that one instead.
					if (siblingConvoy.shipList.Count >= 5)
					{
						siblingConvoy = GameController.instance.SpawnSiblingConvoy(siblingConvoy);
						siblingConvoy.OnAfterBought(null);
					}
					// Captured goods become free, and the captain joins the new owner's faction
					// before the ship is added.
					ship.RealShip.storage.MarkAllGoodsAsGratis();
					ship.RealShip.Captain.faction = siblingConvoy.owner.Data.Faction;
					siblingConvoy.AddShip(ship.RealShip, false);
				}
			}

			if (!attackerSurvived[i])
			{
				Individual dyingCaptain = new Individual();
				if (i == 0)
				{
					dyingCaptain = dyingCaptain1;
				}
				else if (i == 1)
				{
					dyingCaptain = dyingCaptain2;
				}
                else
                {
					Debug.LogError("this shouldn't happen...");
				}

				// The remembered flagship captain dies, with the flagship captain of the other
				// side's first ship passed as the killer. allShips[0] of the other side must
				// exist.
				dyingCaptain.Die(combatants[other].allShips[0].RealShip.realConvoy.FlagShip.Captain);
			}
			else
			{				
				combatants[i].convoy.RecalculateSpeed();
			}
        }

		MissionManager.instance.OnMissionEvent(new MissionEventFinalBattle(true));
	}

	/// <summary>
	/// Queues a move to its current slot for every ship present and a flee for every fled ship. It
	/// then runs the board synchronously until all actions are applied, so the models are in place
	/// before play continues.
	/// </summary>
	private void SpawnShips()
	{
		foreach (BattleShip ship in combatants[0].allShips)
		{
			if (!ship.IsFled)
			{
				MoveAction action = new MoveAction(ship, ship.pos);
				boardController.AddMoveAction(action);
			}
			else
			{
				FleeAction action = new FleeAction();
				action.ship = ship;
				boardController.AddFleeAction(action);
			}
		}

		foreach (BattleShip ship in combatants[1].allShips)
		{			
			if (!ship.IsFled)
			{
				MoveAction action = new MoveAction(ship, ship.pos);
				boardController.AddMoveAction(action);
			}
			else
			{
				FleeAction action = new FleeAction();
				action.ship = ship;
				boardController.AddFleeAction(action);
			}
		}

		while (!boardController.ApplyActions()) { }
	}

	private void VisualizeShipStates()
	{
		foreach (BattleShip ship in combatants[0].battleShips)
		{
			boardController.VisualizeShipState(ship);
		}

		foreach (BattleShip ship in combatants[1].battleShips)
		{
			boardController.VisualizeShipState(ship);
		}
	}

	/// <summary>
	/// Copies the queued plan to the board preview without consuming it; the queues stay intact for
	/// PerformActions.
	/// </summary>
	private void SetBoardPreview()
	{
		foreach (MoveAction mAction in planedMovement)
		{
			boardController.AddMoveAction(mAction);
		}

		foreach (AttackAction aAction in planedAttacks)
		{
			boardController.AddAttackAction(aAction);
		}

		foreach (FleeAction fAction in planedFlights)
		{
			boardController.AddFleeAction(fAction);
		}

		boardController.PreviewActions();
	}

	/// <summary>
	/// Local slots 0 to 4 are a side's front row and 5 to 9 its back row. Slot 0 maps them to board
	/// 5 to 9 and 0 to 4, and slot 1 maps them to board 10 to 19. The two front rows, board 5 to 9
	/// and 10 to 14, therefore face each other. For example, local 2 is board 7 for slot 0 and
	/// board 12 for slot 1.
	/// </summary>
	public int LocalToBoardPosition(int pos, int player)
	{
		if (player == 0)
		{
			return (pos < 5) ? 5 + pos : pos - 5;
		}
		else
		{
			return pos + 10;
		}
	}

	/// <summary>
	/// Inverts LocalToBoardPosition. For slot 0, board 0 to 9 maps back to local 0 to 9, for
	/// example board 2 to local 7.
	/// </summary>
	public int BoardToLocalPosition(int pos, int player)
	{
		if (player == 0)
		{
			if (pos < 10)
			{
				return (pos < 5) ? 5 + pos : pos - 5;
			}
			
			// Slot 0 can also read the opponent's half: board 10 to 14 gives -5 to -9 and board 15
			// to 19 gives 10 to 14. For example, board 12 gives -7.
			pos -= 10;
			return (pos < 5) ? (-5 - pos) : (5 + pos);		
		}
		else
		{
			return pos - 10;
		}
	}

	private int HasProtector(BattleShip ship, int player)
	{
		int localPos = BoardToLocalPosition(ship.pos, player);
		int protectPos = (localPos < 5) ? -1 : localPos - 5;

		if (protectPos == -1) return protectPos;

		return positions[LocalToBoardPosition(protectPos, player)];
	}

	private BattleShip GetBestFreeShip(BattleShip[] ships)
	{
		BattleShip bestShip = null;
		int bestValue = 0;
		foreach(BattleShip ship in ships)
		{
			if (!ship.isInFirstRow || ship.isProtecting) continue;
			if (bestShip == null)
			{
				bestShip = ship;
				bestValue = ship.Hull + ship.Sails + ship.Moral;
			}
			else
			{
				int shipValue = ship.Hull + ship.Sails + ship.Moral;
				if (shipValue > bestValue)
				{
					bestShip = ship;
					bestValue = shipValue;
				}
			}
		}
		return bestShip;
	}

	private BattleShip GetShipProtectedBy(BattleShip ship, int ownerID)
	{
		if (!ship.isInFirstRow) return null;
		int pos = BoardToLocalPosition(ship.futurePos, currentPlayer);
		int boardPos = ship.futurePos;
		int protectedPos = pos + 5;
		foreach (BattleShip protector in combatants[ownerID].battleShips)
		{
			int localPos = BoardToLocalPosition(protector.futurePos, ownerID);
			if (localPos == protectedPos)
			{
				return protector;
			}
		}
		return null;
	}

	private BattleShip FindOpponentShip2ndRow(BattleShip ship, int opponentID)
	{
		int pos = BoardToLocalPosition(ship.futurePos, currentPlayer);
		int protectedPos = pos + 5;

		foreach (BattleShip opponent in combatants[opponentID].battleShips)
		{
			int opponentPos = BoardToLocalPosition(opponent.pos, opponentID);
			if (opponentPos == protectedPos)
			{
				return opponent;
			}
		}

	    return null;
	}

	private bool IsShipAllowedToShoot(BattleShip ship)
	{
		if (!ship.CanShoot) return false;
		if (ship.futurePos != ship.pos) return false;
		int localPos = BoardToLocalPosition(ship.futurePos, currentPlayer);
		if (localPos >= 5) return false;
		return true;
	}

	private BattleShip FindOpponentShip(BattleShip ship, int opponentID, BattleStrategy strategy, out Cannon cannon)
	{	
		cannon = null;
		int localPos = BoardToLocalPosition(ship.futurePos, currentPlayer);
		
		if (battleInfo.skip == false)
		{
			// find specific target
			List<Cannon> cannons = boardController.PlacedCannons;
			foreach (Cannon c in cannons)
			{
				if (c.data.battleAttacker == ship)
				{
					cannon = c;
					return c.data.battleTarget;
				}
			}
		}

		int myID = (opponentID == 0) ? 1 : 0;
		
		if (strategy == BattleStrategy.MaximumDamage || strategy == BattleStrategy.Regroup)
		{
			List<BattleShip> shipList = new List<BattleShip>();
			foreach (BattleShip opponent in combatants[opponentID].battleShips)
			{
				int opponentPos = BoardToLocalPosition(opponent.pos, opponentID);
				if (opponentPos < 5 && Mathf.Abs(localPos - opponentPos) <= 1)
				{
					shipList.Add(opponent);
				}
			}

			if (shipList.Count > 0)
			{
				shipList.Sort(delegate(BattleShip s1, BattleShip s2) 
				{ 
					int s1Evaluation = EvaluateShipForAttack(s1, BattleStrategy.MaximumDamage); 
					int s2Evaluation = EvaluateShipForAttack(s2, BattleStrategy.MaximumDamage);
					
					BattleShip protectedBy1 = GetShipProtectedBy(s1, myID);
					BattleShip protectedBy2 = GetShipProtectedBy(s2, myID);
					
					if (s1.Type == s2.Type)
					{
						if (protectedBy1 == null && protectedBy2 != null)
						{
							return -1;
						}
						else if (protectedBy1 != null && protectedBy2 == null)
						{
							return 1;
						}

						if (s1Evaluation < s2Evaluation)
						{
							return -1;
						}
						else if (s1Evaluation > s2Evaluation)
						{
							return 1;
						}
					}
					
					if (s1.Type == BattleShipType.protector)
					{
						return -1;
					}
					else if (s2.Type == BattleShipType.protector)
					{
						return 1;
					}
					else if (s1.Type == BattleShipType.warship)
					{
						return -1;
					}
					else if (s2.Type == BattleShipType.warship)
					{
						return 1;
					}
					else
					{
						return 0;
					}
				} );

				return shipList[0];
			}
			return null;
		}

		if (strategy == BattleStrategy.EnterFreighters)
		{
			List<int> targetPositions = new List<int>();
			targetPositions.Add(localPos);
			targetPositions.Add(localPos - 1);
			targetPositions.Add(localPos + 1);

			BattleShip battleShipToAttack = null;
			List<BattleShip> secondLine = new List<BattleShip>();
			foreach (int targetPosition in targetPositions)
			{
				if (targetPosition < 0 || targetPosition >= 5) continue;

				foreach (BattleShip opponent in combatants[opponentID].battleShips)
				{
					int opponentPos = BoardToLocalPosition(opponent.pos, opponentID);
					if (opponentPos == targetPosition)
					{
						if (opponent.Type == BattleShipType.transporter)
						{
							battleShipToAttack = opponent;
							break;
						}
						else
						{
							secondLine.Add(opponent);
						}
					}
				}

				if (battleShipToAttack != null) break;
			}
			if (battleShipToAttack == null && secondLine.Count > 0)
			{
				battleShipToAttack = secondLine[0];
			}

			return battleShipToAttack;
		}

		if (strategy == BattleStrategy.Flee)
		{
			return null;
		}

		if (strategy == BattleStrategy.Protection)
		{
			// the new position is already taken
			int boardNextMove = ship.futurePos;
			if (GetShipProtectedBy(ship, myID) != null)
			{
				return null;
			}
			// vertical 
			int localNextMove = localPos;
			int boardPos = LocalToBoardPosition(localNextMove, opponentID);
			BattleShip posBefore = null;
			BattleShip posAfter = null;

			foreach (BattleShip opponent in combatants[opponentID].battleShips)
			{
				int opponentPos = BoardToLocalPosition(opponent.pos, opponentID);	
				if (opponentPos == localNextMove)
				{
					return opponent;
				}
				if (localNextMove > 0 && opponentPos == localNextMove - 1)
				{
					posBefore = opponent;
				}
				else if (localNextMove < 4 && opponentPos == localNextMove + 1)
				{
					posAfter = opponent;
				}
			}
			
			if (posBefore != null && posAfter == null)
			{
				return posBefore;
			}
			else if (posAfter != null && posBefore == null)
			{
				return posAfter;
			}
			else if (posAfter != null && posBefore != null)
			{
				return (EvaluateShipForAttack(posAfter, strategy) > EvaluateShipForAttack(posBefore, strategy)) ? posBefore : posAfter;
			}
			return null;
		}

		return null;
	}

	private int EvaluateShipForAttack(BattleShip ship, BattleStrategy strategy)
	{
		switch (strategy)
		{
			case BattleStrategy.Protection:				
					return ship.Hull;
			case BattleStrategy.MaximumDamage:
					return ship.Hull + ship.Sails + ship.Soldiers;
		}
		return 0;
	}

	/// <summary>
	/// Rebuilds cannon data from the board's placed cannons and replans attacks from the strategy's
	/// already computed attacks. It then re-previews all queued actions, since ClearAllActions
	/// wiped the board preview.
	/// </summary>
	public void OnCannonsChanged()
	{
		planedAttacks.Clear();
		boardController.ClearAllActions();
		placedCannonData.Clear();
		foreach (Cannon cannon in boardController.PlacedCannons)
		{
			placedCannonData.Add(cannon.data);
		}
		PlanAttacks();
		SetBoardPreview();
		boardController.PreviewActions();
	}

	/// <summary>
	/// Drops all planned attacks and cannon data and clears the board's actions, without
	/// replanning.
	/// </summary>
	public void OnCannonsCleared()
	{
		planedAttacks.Clear();
		boardController.ClearAllActions();
		placedCannonData.Clear();
	}

	/// <summary>
	/// Mirrors the board's placed shields into the list that ConfirmReaction charges and applies.
	/// </summary>
	public void OnShieldsChanged()
	{
		shipsProtectedByShields.Clear();
		foreach (Shield shield in boardController.PlacedShields)
		{
			shipsProtectedByShields.Add(shield.protectedShip);
		}
	}

	/// <summary>
	/// Human regroup move: it sets the target, queues the move, enables regroup attacks, replans
	/// attacks from the new positions and enables the confirm button.
	/// </summary>
	public void MoveShipToPosition(BattleShip ship, int pos)
	{
		ship.futurePos = pos;

		MoveAction action = new MoveAction(ship, pos);
		planedMovement.Enqueue(action);
		hasMovedShipInRegroupStrategy = true;

		PlanAttacks();
		boardController.OnStrategyChosen(BattleStrategy.Regroup, true);
		boardController.ui.HighlightConfirmKnive(true);
		SetBoardPreview();
	}

	public bool HasMoveActions()
	{
		return planedMovement.Count > 0;
	}

	/// <summary>
	/// Both futurePos values are taken from the current positions before either ship moves, so the
	/// two moves really exchange places. For example, ships at 6 and 8 get moves to 8 and 6.
	/// </summary>
	public void SwapShipPositions(BattleShip ship1, BattleShip ship2)
	{	
		ship1.futurePos = ship2.pos;
		ship2.futurePos = ship1.pos;

		MoveAction action = new MoveAction(ship1, ship2.pos);
		planedMovement.Enqueue(action);

		action = new MoveAction(ship2, ship1.pos);
		planedMovement.Enqueue(action);

		hasMovedShipInRegroupStrategy = true;

		PlanAttacks();
		boardController.OnStrategyChosen(BattleStrategy.Regroup, true);
		boardController.ui.HighlightConfirmKnive(true);

		SetBoardPreview();
	}

	/// <summary>
	/// Slot 0 is checked first, so if both sides are wiped out in the same turn, slot 1 wins. A
	/// side with no active ships loses unless some of its ships fled. For example, 2 destroyed and
	/// 1 fled ends the battle with winner null.
	/// </summary>
	bool IsBattleOver(out Combatant winnerOfBattle)
	{
		winnerOfBattle = null;
		if (combatants[0].battleShips.Count == 0)
		{	
			if (combatants[0].fledShips.Count == 0)
				winnerOfBattle = combatants[1];	
			return true;
		}

		// Also ends the battle when every ship of the side is entered or destroyed, even if
		// battleShips still held ships.
		if (combatants[0].enteredShips.Count + combatants[0].destroyedShips.Count == combatants[0].allShips.Count)
		{
			winnerOfBattle = combatants[1];	
			return true;
		}

		if (combatants[1].battleShips.Count == 0)
		{	
			if (combatants[1].fledShips.Count == 0)
				winnerOfBattle = combatants[0];			
			return true;
		}

		if (combatants[1].enteredShips.Count + combatants[1].destroyedShips.Count == combatants[1].allShips.Count)
		{
			winnerOfBattle = combatants[0];
			return true;
		}

		return false;
	}
}
