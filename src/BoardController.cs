/*
 * Drives the 3D battle board by mapping board positions to scene cubes, keeping a model for each
 * BattleShip, and turning the battle state machine's queued actions into arrows and animations.
 * The state machine fills the queues through the Add*Action methods. PreviewActions draws the
 * queued actions as pooled arrows. ApplyActions is then called repeatedly and plays flees, then
 * moves, then attack sequences one at a time, until it returns true. Update handles mouse input in
 * one of three modes: moving a player ship to a new cube, choosing an enemy target for a dropped
 * cannon, or opening the ship menu for a clicked ship. Captain points (shields and cannons) are
 * dragged onto ships, checked against placement rules, and moved between unplaced and placed
 * lists, with the state machine told about each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The state machine must be assigned through StateMachine before Start runs, because Start hands
/// the reference it holds at that moment to the battle UI, and nearly every battle method here
/// dereferences stateMachine.
/// </summary>
public class BoardController : MonoBehaviour {

	private const float ARROW_HEIGHT = 0.1f; // between positions
	private const float ARROW_Y_OFFSET = 0.3f; // arrow start/end

	public Material redMaterial;
	public Material greenMaterial;
	public LayerMask shipSelectionLayerMask;

	
	[Header("Portraits")]
	public Portrait portraitPlayer;
	public Portrait portraitOpponent;

	[Header("Captain Points")]

	public Transform[] captainPointPositionsPlayer;
	/// <summary>
	/// SpawnCaptainPoints indexes both slot arrays by captain point number, so each side's array
	/// needs at least as many entries as that side's remainingCaptainPoints.
	/// </summary>
	public Transform[] captainPointPositionsOpponent;
	public GameObject cannonPrefab;
	public GameObject shieldPrefab;
	public GameObject cannonBallPrefab;
	public GameObject chainsPrefab;
	/// <summary>
	/// When false, a cannon mouse-down only plays the inactive click sound, and cannon drag events
	/// are ignored.
	/// </summary>
	[HideInInspector]
	public bool cannonPlacementAllowed = false;
	/// <summary>
	/// Same gate for shields: a shield mouse-down is refused with the inactive click sound, and
	/// drags are ignored while it is false.
	/// </summary>
	[HideInInspector]
	public bool shieldPlacementAllowed;
	/// <summary>
	/// While true, Update runs only the ship-move input and returns before any other input
	/// handling; it is cleared once a move or swap has been issued.
	/// </summary>
	[HideInInspector]
	public bool shipSelectionAllowed = false;
	/// <summary>
	/// Second step of ship moving: false while the player picks which ship to move, true while the
	/// player picks its destination cube.
	/// </summary>
	[HideInInspector]
	public bool mustSelectPositionForShip = false;
	public Camera battleCamera;

	[Header("Flight position")]
	public Transform[] flightPositionsPlayer;
	/// <summary>
	/// Flight slots for fleeing ships, indexed by local board position minus 5; an index outside
	/// either array falls back to slot 0.
	/// </summary>
	public Transform[] flightPositionsAI;

	[Header("Ship Prefabs")]
	public GameObject cogPrefab;
	public GameObject carrackPrefab;
	public GameObject flutePrefab;
	public GameObject frigatePrefab;
	public GameObject linerPrefab;
	public GameObject galleonPrefab;

	[Header("Containers")]

	public GameObject[] fields;
	/// <summary>
	/// Parent transform of every ship model that SpawnShipModel creates.
	/// </summary>
	public GameObject shipContainer;

	[Header("Arrows")]
	public GameObject arrowMovePrefab;
	public GameObject arrowAttackPrefab;

	[Header("UI")]
	public GameObject confirmKnife;
	public Transform confirmPosPlayer;
	public Transform confirmPosEnemy;
	public DiceThrow diceThrow;
	/// <summary>
	/// Collider on the DragLayer that is switched on only while a drag or picking raycast runs and
	/// switched off straight after it.
	/// </summary>
	public GameObject raycastPlane;

	/// <summary>
	/// Taken from the global game UI in Start, which also wires the state machine and this
	/// controller into it.
	/// </summary>
	[HideInInspector]
	public BattleUI ui;

	//only for data
	[HideInInspector]
	public List<ShipPosition> positions = new List<ShipPosition>();
	/// <summary>
	/// Maps each battle ship to its scene model. SpawnShipModel fills it when a flee or move action
	/// reaches a ship that has no model yet. Its indexer throws KeyNotFoundException for a ship
	/// without a model, so callers that use it need the model to exist first.
	/// </summary>
	public Dictionary<BattleShip, GameObject> shipModels = new Dictionary<BattleShip, GameObject>();

	private List<Ammo> flyingAmmo = new List<Ammo>();
	/// <summary>
	/// Filled only by the Add* methods. ApplyActions folds the attack, enter, immovable, surrender
	/// and destroy queues into attack sequences and clears them, while the flee and move queues
	/// drain one action per animation.
	/// </summary>
	private Queue<MoveAction> moveActions = new Queue<MoveAction>();
	private Queue<AttackAction> attackActions = new Queue<AttackAction>();
	private Queue<FleeAction> fleeActions = new Queue<FleeAction>();
	private Queue<DestroyAction> destroyActions = new Queue<DestroyAction>();
	private Queue<ImmovableAction> immovableActions = new Queue<ImmovableAction>();
	private Queue<EnterAction> enterActions = new Queue<EnterAction>();
	private Queue<SurrenderAction> surrenderActions = new Queue<SurrenderAction>();

	private Dictionary<BattleShip, CompleteDamage> completeDamage = new Dictionary<BattleShip, CompleteDamage>();
	private Dictionary<BattleShip, List<SingleDamage>> singleDamagesPerShip = new Dictionary<BattleShip, List<SingleDamage>>();
	/// <summary>
	/// Captain points still sitting in their side's slots; a point moves from here into
	/// placedCannons or placedShields when it is dropped on a ship, and back when it is pulled off
	/// or cancelled.
	/// </summary>
	private List<Cannon> playerCannons = new List<Cannon>();
	private List<Shield> playerShields = new List<Shield>();
	private List<Cannon> opponentCannons = new List<Cannon>();
	private List<Shield> opponentShields = new List<Shield>();
	/// <summary>
	/// Placed points of both sides share these lists, and PlacedCannons and PlacedShields return
	/// the lists themselves, not copies.
	/// </summary>
	private List<Cannon> placedCannons = new List<Cannon>();
	private List<Shield> placedShields = new List<Shield>();
	/// <summary>
	/// Every arrow ever created of each kind; the free lists are rebuilt from these before each
	/// preview, so these act as the whole pool rather than as the set currently shown.
	/// </summary>
	private List<GameObject> moveArrows = new List<GameObject>();
	private List<GameObject> attackArrows = new List<GameObject>();
	private List<GameObject> freeMoveArrows = new List<GameObject>();
	private List<GameObject> freeAttackArrows = new List<GameObject>();
	/// <summary>
	/// Null means the sequences have not yet been built for the current ApplyActions run; the first
	/// call builds them, and they are set back to null once all have played.
	/// </summary>
	private List<AttackSequence> pendingAttackSequences;
	/// <summary>
	/// The sequence now playing; its Update is polled on each ApplyActions call until it reports
	/// completion.
	/// </summary>
	private AttackSequence currentAttackSequence;

	private BattleStateMachine stateMachine;
	/// <summary>
	/// currentFleeAction and currentMoveAction hold the action whose animation is still playing;
	/// ApplyActions treats non-null as the signal to keep waiting.
	/// </summary>
	private MoveAction currentMoveAction;
	private FleeAction currentFleeAction;
	private AttackAction currentAttackAction;
	private ImmovableAction currentImmovableAction;
	private DestroyAction currentDestroyAction;
	private EnterAction currentEnterAction;
	private SurrenderAction currentSurrenderAction;

	/// <summary>
	/// Captured from the most recently instantiated arrow; ConnectCubesWithArrow starts from it and
	/// doubles it for same-column links.
	/// </summary>
	private Vector3 defaultArrowScale;
	/// <summary>
	/// True from a cannon drop on a player ship until a target is picked with a left click or the
	/// drop is cancelled with a right click; cannon drags and releases are refused meanwhile.
	/// </summary>
	private bool isInEnemyShipSelectionMode = false;
	/// <summary>
	/// Attack arrow that follows the mouse while a target is chosen for the dropped cannon.
	/// </summary>
	private RiverArrow shipSelectionModeArrow;
	/// <summary>
	/// Move arrow that follows the mouse while a destination is chosen; FreeMoveArrow returns it to
	/// the pool when the move is issued or cancelled.
	/// </summary>
	private RiverArrow shipPositionModeArrow;
	private BoardShip selectedShipForMove;
	/// <summary>
	/// The cannon waiting for a target; its data.battleAttacker is already set to the ship it was
	/// dropped on.
	/// </summary>
	private Cannon cannonForEnemyShipSelectionMode;
	/// <summary>
	/// Set on a captain point mouse-down and cleared on release, so Update does not treat the
	/// mouse-up that ends a drag as a ship click.
	/// </summary>
	private bool isDraggingCaptainPoint = false;
	/// <summary>
	/// Swallows the next left mouse-up in Update, so a click that already did something (a
	/// selection, a target pick, a shield drop) does not also open the ship menu.
	/// </summary>
	private bool ignoreNextMouseUp = false;
	/// <summary>
	/// CreateAttackSequences copies these camera shake settings into every AttackSequence, so
	/// changing them affects only sequences built afterwards.
	/// </summary>
	public float shakeStrengthForEnemyShipHit = 0.5f;
	public float shakeDurationForEnemyShipHit = 0.5f;
	public float shakeStrengthForEnemyFlagShipHit = 0.7f;
	public float shakeDurationForEnemyFlagShipHit = 0.5f;
	public float shakeStrengthForOwnShipHit = 0.9f;
	public float shakeDurationForOwnShipHit = 0.5f;
	public float shakeStrengthForOwnFlagShipHit = 1.2f;
	public float shakeDurationForOwnFlagShipHit = 0.5f;
	/// <summary>
	/// VisualizeCannonData sets this during StrategyChoice so the next OnStrategyChoice keeps the
	/// placed cannons once; OnStrategyChoice then resets it.
	/// </summary>
	private bool keepCannonsInStrategyChoice = false;
	/// <summary>
	/// True if a popup was open on the previous frame.
	/// </summary>
	private bool popupWasOpen = false;
	/// <summary>
	/// Board positions run in rows of BOARD_WIDTH: row = position / 5 and column = position % 5.
	/// For example, position 7 is row 1, column 2.
	/// </summary>
	private const int BOARD_WIDTH = 5;
	/// <summary>
	/// Offsets of arrow ends from a cube centre in world units; ConnectCubesWithArrow uses
	/// CUBE_OFFSET_X for both axes, and because it is negative, -CUBE_OFFSET_X is +0.06.
	/// </summary>
	private const float CUBE_OFFSET_Z = -0.06f;
	private const float CUBE_OFFSET_X = -0.06f;
	/// <summary>
	/// Largest horizontal distance from the mouse hit point to a cube centre at which that cube
	/// still counts as picked: a hit 0.15 away selects the cube, and a hit 0.25 away selects none.
	/// </summary>
	private const float MAX_DISTANCE_FROM_CUBE = 0.2f;

	/// <summary>
	/// AlreadyPlaced means the dragged point already sits on that ship. Highlighting and shield
	/// release accept it like CanPlace, and cannon release goes ahead for any result other than
	/// CanNotPlace.
	/// </summary>
	private enum CaptainPointsPlacementResult {
		CanPlace,
		AlreadyPlaced,
		CanNotPlace
	}

	public BattleStateMachine StateMachine {
		get { return stateMachine; }
		set { stateMachine = value; }
	}

	public List<Cannon> PlacedCannons {
		get { return placedCannons; }
	}

	public List<Shield> PlacedShields {
		get { return placedShields; }
	}

	/// <summary>
	/// Counts of opponent points not yet placed; each PlaceOpponentShield or PlaceOpponentCannon
	/// call lowers the matching count by one.
	/// </summary>
	public int RemainingOpponentShields {
		get { return opponentShields.Count; }
	}

	public int RemainingOpponentCannons {
		get { return opponentCannons.Count; }
	}

    /// <summary>
    /// Gives each field its array index as BoardPosition, so positions[i] is the cube for board
    /// position i; GetCube, the move checks and the arrow maths all depend on this alignment.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < fields.Length; i++)
        {
            var shipPosition = fields[i].GetComponent<ShipPosition>();
            shipPosition.BoardPosition = i;
            positions.Add(shipPosition);
        }
    }

    /// <summary>
    /// Runs after Awake, once the battle UI exists; the UI receives the state machine reference
    /// held at this moment.
    /// </summary>
    private void Start() {
		ui = GameController.instance.ui.battleUI;
		ui.gameObject.SetActive(true); //Show UI
		ui.stateMachine = stateMachine;
		ui.boardController = this;
	}

	#region Battle State Machine
	/// <summary>
	/// PerformActions and VisualizeActions share one handler, and any other state leaves the board
	/// unchanged.
	/// </summary>
	public void OnStateChange(BattleStateMachine.States previousState, BattleStateMachine.States newState) {
		switch (newState) {
			case BattleStateMachine.States.StrategyChoice:
				OnStrategyChoice();
				break;
			case BattleStateMachine.States.Reaction:
				OnReaction();
				break;
			case BattleStateMachine.States.PerformActions:
			case BattleStateMachine.States.VisualizeActions:
				OnPerformActions();
				break;
		}
	}

	/// <summary>
	/// Acts only on the player's turn. Cannons are draggable unless the strategy is Regroup, and
	/// forceCannonsOn overrides Regroup. Both unplaced and placed cannons are switched.
	/// </summary>
	public void OnStrategyChosen(BattleStrategy strategy, bool forceCannonsOn) {
		if (stateMachine.CurrentCombatant.IsPlayer) {
			bool enableCannons = strategy != BattleStrategy.Regroup || forceCannonsOn;				
			foreach (var cannon in playerCannons) {
				cannon.Draggable = enableCannons;
			}

			foreach (var cannon in placedCannons) {
				cannon.Draggable = enableCannons;
			}
		}
	}

	/// <summary>
	/// A destroyed ship's model is reparented to its board cube before that cube's Sink runs, and
	/// an entered ship shows its white flag; both checks run, so one ship can get both.
	/// </summary>
	public void VisualizeShipState(BattleShip ship) {

		var boardShip = shipModels[ship].GetComponent<BoardShip>();

		if (ship.IsDestroyed) {
			var pos = positions[ship.pos];
			boardShip.transform.parent = pos.transform;
			pos.Sink(true, boardShip);
		}
		if (ship.IsEntered) {
			boardShip.whiteFlag.SetActive(true);
		}
	}
	#endregion

	/// <summary>
	/// Uses the flagship's assigned captain, or its defaultCaptain when none is set; the current
	/// combatant fills the player portrait and the reacting combatant fills the opponent portrait.
	/// </summary>
	public void InitPortraits() {
		Individual playerCaptain = stateMachine.CurrentCombatant.convoy.FlagShip.Captain == null ? stateMachine.CurrentCombatant.convoy.FlagShip.defaultCaptain : stateMachine.CurrentCombatant.convoy.FlagShip.Captain;
		Individual opponentCaptain = stateMachine.ReactingCombatant.convoy.FlagShip.Captain == null ? stateMachine.ReactingCombatant.convoy.FlagShip.defaultCaptain : stateMachine.ReactingCombatant.convoy.FlagShip.Captain;
		portraitPlayer.Init(playerCaptain);
		portraitOpponent.Init(opponentCaptain);
	}

	/// <summary>
	/// Slots alternate, with even indexes getting a shield and odd ones a cannon, so three points
	/// give shield, cannon, shield in slots 0, 1 and 2. Player points get a back reference and an
	/// origin to snap back to. Opponent points lose their EventTrigger and their tooltip is turned
	/// off, so they cannot be dragged or inspected.
	/// </summary>
	public void SpawnCaptainPoints() {
		Combatant playerCombatant = null;
		Combatant opponentCombatant = null;
		// The player's side is whichever combatant has IsPlayer set, whoever's turn it is.
		if (stateMachine.CurrentCombatant.IsPlayer) {
			playerCombatant = stateMachine.CurrentCombatant;
			opponentCombatant = stateMachine.ReactingCombatant;
		} else {
			opponentCombatant = stateMachine.CurrentCombatant;
			playerCombatant = stateMachine.ReactingCombatant;
		}

		for (int i = 0; i < playerCombatant.remainingCaptainPoints; i++) {
			if (i % 2 == 0) {
				var shield = Instantiate(shieldPrefab, captainPointPositionsPlayer[i]);
				var playerShield = shield.GetComponent<Shield>();
				playerShield.boardController = this;
				playerShield.originPosition = playerShield.transform.position;
				playerShields.Add(playerShield);
			} else {
				var cannon = Instantiate(cannonPrefab, captainPointPositionsPlayer[i]);
				var playerCannon = cannon.GetComponent<Cannon>();
				playerCannon.boardController = this;
				playerCannon.originPosition = playerCannon.transform.position;
				playerCannons.Add(playerCannon);
			}
		}
		for (int i = 0; i < opponentCombatant.remainingCaptainPoints; i++) {
			if (i % 2 == 0) {
				var shield = Instantiate(shieldPrefab, captainPointPositionsOpponent[i]);
				Destroy(shield.GetComponent<UnityEngine.EventSystems.EventTrigger>()); //make enemy points non draggable
				opponentShields.Add(shield.GetComponent<Shield>());
				shield.GetComponent<TooltipTrigger>().enabled = false;
			} else {
				var cannon = Instantiate(cannonPrefab, captainPointPositionsOpponent[i]);
				Destroy(cannon.GetComponent<UnityEngine.EventSystems.EventTrigger>()); //make enemy points non draggable
				opponentCannons.Add(cannon.GetComponent<Cannon>());
				cannon.GetComponent<TooltipTrigger>().enabled = false;
			}
		}
	}

	public GameObject GetShipModel(BattleShip ship) {
		return shipModels[ship];
	}

	/// <summary>
	/// Clears only the move, attack and flee queues and hides the arrows; the enter, immovable,
	/// surrender and destroy queues stay until ApplyActions clears them.
	/// </summary>
	public void ClearAllActions() {
		moveActions.Clear();
		attackActions.Clear();
		fleeActions.Clear();
		ClearPreviewVisualization();
	}

	public void ClearAttackActions() {
		attackActions.Clear();
	}

	/// <summary>
	/// The local list shadows the field and picks the unplaced list of the current combatant's
	/// side. Every placed cannon snaps back to its origin and joins that list, and then the state
	/// machine is told.
	/// </summary>
	public void ClearCannons() {
		var playerCannons = stateMachine.CurrentCombatant.IsPlayer ? this.playerCannons : opponentCannons;
		foreach (var placedCannon in placedCannons) {
			placedCannon.SnapTo(placedCannon.originPosition);
			playerCannons.Add(placedCannon);
		}
		placedCannons.Clear();
		stateMachine.OnCannonsCleared();
	}

    /// <summary>
    /// Returns every created arrow to the free pool and hides it; the all-arrows lists stay intact,
    /// so the next GetArrow reuses these arrows.
    /// </summary>
    public void ClearPreviewVisualization()
    {
		freeMoveArrows.Clear();
		freeAttackArrows.Clear();
		foreach (var obj in moveArrows)
		{
			freeMoveArrows.Add(obj);
			obj.SetActive(false);
		}
		foreach (var obj in attackArrows)
		{
			freeAttackArrows.Add(obj);
			obj.SetActive(false);
		}
    }

	/// <summary>
	/// The Add* methods only enqueue; nothing is drawn or played until PreviewActions or
	/// ApplyActions runs.
	/// </summary>
	public void AddMoveAction(MoveAction action) {
		moveActions.Enqueue(action);
	}

	public void AddAttackAction(AttackAction action) {
		attackActions.Enqueue(action);
	}

	public void AddFleeAction(FleeAction action) {
		fleeActions.Enqueue(action);
	}

	public void AddImmovableAction(ImmovableAction action) {
		immovableActions.Enqueue(action);
	}

	public void AddEnterAction(EnterAction action) {
		enterActions.Enqueue(action);
	}

	public void AddSurrenderAction(SurrenderAction action) {
		surrenderActions.Enqueue(action);
	}

	public void AddDestroyAction(DestroyAction action) {
		destroyActions.Enqueue(action);
	}

	/// <summary>
	/// Rebuilds the free pools from all arrows, then draws one arrow for each queued move, each
	/// flee and each drawable attack. It then hides whatever pool arrows were not taken, so arrows
	/// from an earlier preview vanish unless they were reused.
	/// </summary>
	public void PreviewActions() {
		freeMoveArrows.Clear();
		freeAttackArrows.Clear();
		foreach (var obj in moveArrows)
		{
			freeMoveArrows.Add(obj);
		}
		foreach (var obj in attackArrows)
		{
			freeAttackArrows.Add(obj);
		}

		// A move arrow joins the ship's current cube to its target cube.
		foreach (var moveAction in moveActions) {
			RiverArrow arrow = GetMoveArrow();
			ConnectCubesWithArrow(arrow, GetCube(moveAction.ship), positions[moveAction.pos]);
		}

		// A flee arrow runs from the ship's cube to its flight slot; an out-of-range slot falls
		// back to slot 0, the same choice ApplyActions makes.
		foreach (var fleeAction in fleeActions) {
			var curCubePos = shipModels[fleeAction.ship].transform.position;
			var boardPosition = stateMachine.BoardToLocalPosition(fleeAction.ship.pos, fleeAction.owner) - 5; //5 ships (1 line) placed before, so offset is 5 (board positions from 5 to 9)
			Transform fleePosition = null;
			if (fleeAction.owner == 0) {
				//fleeing player ship
				if(boardPosition < 0 || boardPosition >= flightPositionsPlayer.Length) {
					boardPosition = 0;
				}
				fleePosition = flightPositionsPlayer[boardPosition].transform;
			} else {
				//fleeing opponent ship
				if (boardPosition < 0 || boardPosition >= flightPositionsAI.Length) {
					boardPosition = 0;
				}
				fleePosition = flightPositionsAI[boardPosition].transform;
			}

			RiverArrow arrow = GetMoveArrow();
			ConnectCubeAndPositionWithArrow(arrow, GetCube(fleeAction.ship), fleePosition.position);
		}

		foreach (var attackAction in attackActions) {

			// Attacks flagged not to draw get no arrow but still play in ApplyActions.
			if (!attackAction.drawArrow) {
				continue;
			}

			//display the arrow
			RiverArrow arrow = GetAttackArrow();
			// The attacker and defender are stored on the arrow so OnCannonReleased can find and
			// reuse the arrow that leaves a given ship.
			arrow.attackerShip = attackAction.attacker;
			arrow.defenderShip = attackAction.defender;
			ConnectCubesWithArrow(arrow, GetCube(attackAction.attacker), GetCube(attackAction.defender));
		}

		// Arrows still in the free lists were not needed for this preview and are hidden.
		foreach(var obj in freeMoveArrows) {
			obj.SetActive(false);
		}

		foreach(var obj in freeAttackArrows) {
			obj.SetActive(false);
		}
	}


	/// <summary>
	/// Called repeatedly; it advances one step per call and returns false until flees, then moves,
	/// then attack sequences have all finished, and returns true once nothing is left. Each stage
	/// returns early while it is busy, so later stages wait for earlier ones. The first call of a
	/// run builds the attack sequences from the attack queue and its matching side actions before
	/// those queues are cleared.
	/// </summary>
	public bool ApplyActions() {
		if (pendingAttackSequences == null) {
			CreateAttackSequences();
		}
		attackActions.Clear(); //clean them, because we can have a lot of actions here, because they are now hold by attackSequences on them
		enterActions.Clear();
		immovableActions.Clear();
		surrenderActions.Clear();
		destroyActions.Clear();
		//Flee actions before move actions to flee back first
		if (currentFleeAction == null) {
			if (fleeActions.Count > 0) {
				currentFleeAction = fleeActions.Dequeue();

				var curShip = currentFleeAction.ship;
				curShip.IsFled = true;
				Vector3 fleePosition;
				// The local board position minus 5 indexes the flight arrays. For example, local
				// position 7 gives flight slot 2.
				var boardPosition = stateMachine.BoardToLocalPosition(curShip.pos, currentFleeAction.owner) - 5; //5 ships (1 line) placed before, so offset is 5 (board positions from 5 to 9)

				if (currentFleeAction.owner == 0) {
					//fleeing player ship
					fleePosition = flightPositionsPlayer[boardPosition < 0 || boardPosition >= flightPositionsPlayer.Length ? 0 : boardPosition].position;
				} else {
					//fleeing opponent ship
					fleePosition = flightPositionsAI[boardPosition < 0 || boardPosition >= flightPositionsAI.Length ? 0 : boardPosition].position;
				}

				// A newly spawned model already stands at the flight slot, so its move has no
				// distance to cover.
				if (!shipModels.ContainsKey(curShip)) {
					shipModels[curShip] = SpawnShipModel(curShip, fleePosition);
				}
				var shipModel = shipModels[curShip].GetComponent<BoardShip>();

				var list = new List<Vector3>();
				list.Add(fleePosition);
				shipModel.InitMove(list);
	
				return false; //goto flee animation
			}
		} else {
			// UpdateMove is polled on each call; once it reports done, the next call can dequeue
			// the following flee or go on to moves.
			var curShip = currentFleeAction.ship;
			var shipModel = shipModels[curShip].GetComponent<BoardShip>();
			// wait until the ship has finished moving
			if (shipModel.UpdateMove()) {
				currentFleeAction = null;
			}
			return false; //wait for completing fleeing move
		}

		// Move actions before attack actions
		if (currentMoveAction == null) {
			// A move path is the cube positions of pathToTargetPos in order, followed by the
			// target cube; with no path the ship goes straight to the target.
			if (moveActions.Count > 0) {
				currentMoveAction = moveActions.Dequeue();
				BattleShip curShip = currentMoveAction.ship;
				List<Vector3> positions = new List<Vector3>();
				if (currentMoveAction.pathToTargetPos != null) {
					foreach (var pos in currentMoveAction.pathToTargetPos) {
						var postition = this.positions[pos];
						positions.Add(postition.Position);
					}
				}
				//at the end, we must add target position to the path
				var endPosition = this.positions[currentMoveAction.pos];
				positions.Add(endPosition.Position);

				// A ship with no model is spawned on the target cube and counts as moved, with no
				// animation.
				if (!shipModels.ContainsKey(curShip)) {
					//spawn new model
					shipModels[curShip] = SpawnShipModel(curShip, positions[positions.Count - 1]);
					currentMoveAction = null;
					return false; //move is done
				}
				var shipModel = shipModels[curShip].GetComponent<BoardShip>();
				//move it
				shipModel.InitMove(positions);
				return false; //move animation start
			}
		} else {
			var curShip = currentMoveAction.ship;
			var shipModel = shipModels[curShip].GetComponent<BoardShip>();
			// wait until the ship has finished moving
			if (shipModel.UpdateMove()) {
				currentMoveAction = null; // go to the next
			}
			return false; //wait for next attackActions
		}

		// Sequences play one at a time in queue order; taking a new one returns false without
		// updating it, so its first Update happens on the next call.
		if (currentAttackSequence == null) {
			if (pendingAttackSequences.Count > 0) {
				currentAttackSequence = pendingAttackSequences[0];
				pendingAttackSequences.RemoveAt(0); //remove from list, we do not need them anymore
				return false; //attack animation start
			}             
		} else {
			if (currentAttackSequence.Update()) {
				currentAttackSequence = null;
			}
			return false; //wait for attack animation end
		}
		// Everything has finished; resetting lets the next round build fresh sequences.
		pendingAttackSequences = null;

		return true; //ready for destroying
	}
    #region Battle
    /// <summary>
    /// Handles mouse input every frame. After early exits for popups, battle end, skipped battles
    /// and a pointer over the UI, one mode runs: ship moving, cannon targeting, or, on a left
    /// mouse-up, opening the ship menu for the clicked ship.
    /// </summary>
    public void Update()
    {

        if (((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).IsPopupOpen()) //do not check during paused battle
        {
            popupWasOpen = true;
            return;
        } else if (popupWasOpen) {
            popupWasOpen = false;
            return;
        }
        if (StateMachine.CurrentState == BattleStateMachine.States.EndBattle)
		{ // Prevents triggering something after battle is completed
			return;
		}

		if (stateMachine.battleInfo.skip == true)
		{ // only if we are in editor
			return;
		}
		if (GameController.instance.ui.IsMouseOverUI())
		{ //do not detect on UI, only 3D objects can be clicked
			return;
		}

		if (shipSelectionAllowed)
		{ //move ship by feast masters
			// First step: a left click picks a movable player ship. The arrow starts on that
			// ship's own cube and follows the mouse from the next frame on.
			if (!mustSelectPositionForShip) { //select ship to move it
				if (Input.GetMouseButtonDown(0)) {
					ignoreNextMouseUp = true;
					string soundId = "UI_click_inactive_button";
					BoardShip shipOnCube;
					ShipPosition cubePos;
					Vector3 hitPos;
					MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out cubePos, out shipOnCube, out hitPos);
					if (shipOnCube != null && CanSelectShipToMove(shipOnCube.associatedBattleShip))
					{ //can be selected as ship to move
						selectedShipForMove = shipOnCube;
						shipPositionModeArrow = GetMoveArrow();
						ConnectCubesWithArrow(shipPositionModeArrow, GetCube(selectedShipForMove.associatedBattleShip), cubePos);
						mustSelectPositionForShip = true;
						HighlightShipsThatCanBeSelectedToMove(false);
						soundId = "UI_click_button";

					}
					SoundManager.instance.PlaySound(soundId);
				}
			} else
			{ //select ship's new position and do corrent actions
				// Second step: each frame the arrow snaps to the hovered cube when it is a valid
				// destination, and otherwise points at the raw hit point.
				BoardShip shipOnCube;
				ShipPosition cubePos;
				Vector3 hitPos;
				MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out cubePos, out shipOnCube, out hitPos);
				if (CanUseCubeToMoveShipToIt(selectedShipForMove, cubePos, shipOnCube))
				{
					ConnectCubesWithArrow(shipPositionModeArrow, GetCube(selectedShipForMove.associatedBattleShip), cubePos);
				} else
				{
					ConnectCubeAndPositionWithArrow(shipPositionModeArrow, GetCube(selectedShipForMove.associatedBattleShip), hitPos);
				}
				// A left click on a valid cube ends ship selection and either moves the ship to an
				// empty cube or swaps it with the ship standing there; a click away from every
				// cube plays no sound.
				if (Input.GetMouseButtonDown(0))
				{
					ignoreNextMouseUp = true;
					string soundId = "UI_click_inactive_button";                    
					if (cubePos != null)
					{
						if (CanUseCubeToMoveShipToIt(selectedShipForMove, cubePos, shipOnCube)) {
							BattleShip ship2 = null;
							if (shipOnCube != null)
							{
								ship2 = shipOnCube.associatedBattleShip;
							}
							shipSelectionAllowed = false;
							mustSelectPositionForShip = false;
							FreeMoveArrow(shipPositionModeArrow);
							if (ship2 == null)
							{
								stateMachine.MoveShipToPosition(selectedShipForMove.associatedBattleShip, cubePos.BoardPosition);
							} else
							{
								stateMachine.SwapShipPositions(selectedShipForMove.associatedBattleShip, ship2);
							}
							soundId = "UI_click_button";

						}
						SoundManager.instance.PlaySound(soundId);
					}
				} else if (Input.GetMouseButtonDown(1))
				{
					// A right click goes back to the first step and highlights the movable ships
					// again; shipSelectionAllowed stays true.
					HighlightShipsThatCanBeSelectedToMove(true);
					mustSelectPositionForShip = false;
					FreeMoveArrow(shipPositionModeArrow);
					SoundManager.instance.PlaySound("UI_click_inactive_button");
				}
			}
			return; //cannot do other actions
		}
		// Cannon targeting: the arrow from the attacker snaps to an opponent ship (player 1) that
		// is in range, and otherwise follows the hit point.
		if (isInEnemyShipSelectionMode)
		{ //set battle target on enemy ship
			ShipPosition cubePos;
			BoardShip shipOnCube;
			Vector3 hitPos;
			MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out cubePos, out shipOnCube, out hitPos);
			var attackPosition = shipModels[cannonForEnemyShipSelectionMode.data.battleAttacker].transform;
			if (shipOnCube != null && shipOnCube.associatedBattleShip.player == 1 && InRange(cannonForEnemyShipSelectionMode.data.battleAttacker, shipOnCube.associatedBattleShip)) {
				ConnectCubesWithArrow(shipSelectionModeArrow, GetCube(cannonForEnemyShipSelectionMode.data.battleAttacker), GetCube(shipOnCube.associatedBattleShip));
			} else
			{
				ConnectCubeAndPositionWithArrow(shipSelectionModeArrow, GetCube(cannonForEnemyShipSelectionMode.data.battleAttacker), hitPos); //disconnect
			}
			if (Input.GetMouseButtonDown(0)) {
				ignoreNextMouseUp = true;
				string soundId = "UI_click_inactive_button";                
				// A valid left click sets the target; isReinforcedAttack becomes true when an
				// attack action with this same attacker and defender is already queued.
				if (shipOnCube != null && shipOnCube.associatedBattleShip.player == 1 && InRange(cannonForEnemyShipSelectionMode.data.battleAttacker, shipOnCube.associatedBattleShip)) {
					//cannon with target
					cannonForEnemyShipSelectionMode.data.battleTarget = shipOnCube.associatedBattleShip;
					cannonForEnemyShipSelectionMode.data.isReinforcedAttack = false;
					foreach (var aa in attackActions) {
						if (aa.attacker == cannonForEnemyShipSelectionMode.data.battleAttacker && shipOnCube.associatedBattleShip == aa.defender) {
							//the enemy ship is going to shoot at our ship -> reinforce it
							cannonForEnemyShipSelectionMode.data.isReinforcedAttack = true;
							break;
						}
					}
					isInEnemyShipSelectionMode = false;
					shipSelectionModeArrow = null;
					cannonForEnemyShipSelectionMode = null;
					stateMachine.OnCannonsChanged();

					HighlightShipsThatCanBeAttackedWithCannon(false);
					soundId = "UI_click_button";

				}
				SoundManager.instance.PlaySound(soundId);

			} else if (Input.GetMouseButtonDown(1)) { //cancel action
				// A right click cancels the drop: the cannon returns to its origin and its side
				// list and loses its attacker, and the state machine is told.
				isInEnemyShipSelectionMode = false;
				shipSelectionModeArrow = null;
				cannonForEnemyShipSelectionMode.SnapTo(cannonForEnemyShipSelectionMode.originPosition);
				//replace cannon in lists
				placedCannons.Remove(cannonForEnemyShipSelectionMode);
				playerCannons.Add(cannonForEnemyShipSelectionMode);
				cannonForEnemyShipSelectionMode.data.battleAttacker = null;
				cannonForEnemyShipSelectionMode = null;
				stateMachine.OnCannonsChanged();
				HighlightShipsThatCanBeAttackedWithCannon(false);
				SoundManager.instance.PlaySound("UI_click_inactive_button");
			}
		} else if (Input.GetMouseButtonUp(0) && !isDraggingCaptainPoint) //make the detection on mouse UP only
		{
			// A mouse-up swallowed by ignoreNextMouseUp only clears the flag; otherwise clicking a
			// ship opens the ship menu on its first tab.
			if (!ignoreNextMouseUp) {
				BoardShip shipOnCube;
				ShipPosition cubePos;
				Vector3 hitPos;
				MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out cubePos, out shipOnCube, out hitPos);
				if (shipOnCube != null) {
					ShipMenu.instance.ShowWindow(false);
					ShipMenu.instance.SelectShip(shipOnCube.associatedBattleShip.RealShip, true);
					ShipMenu.instance.SelectTab(0);
					SoundManager.instance.PlaySound("UI_click_button");
				}
			} else
			{
				ignoreNextMouseUp = false;
			}
		}
	}

	/// <summary>
	/// Takes the first unplaced opponent shield, so at least one must remain, snaps it to the
	/// target's shield mount, and tells the state machine.
	/// </summary>
	public void PlaceOpponentShield(BattleShip target) {
		var shield = opponentShields[0];
		opponentShields.Remove(shield);
		placedShields.Add(shield);
		var shipModel = shipModels[target].GetComponent<BoardShip>();
		shield.SnapTo(shipModel.shieldPosition.position);
		shield.protectedShip = target;
		stateMachine.OnShieldsChanged();
		SoundManager.instance.PlaySound("battle_drop_points", shield.gameObject.GetComponent<AudioSource>());
	}

	/// <summary>
	/// Works like PlaceOpponentShield, but picks the side from target.player and neither tells the
	/// state machine nor plays a sound.
	/// </summary>
	public void VisualizeShipProtection(BattleShip target) {
		List<Shield> shields = null;
		if (target.player == 0) {
			shields = playerShields;
		} else {
			shields = opponentShields;
		}
		var shield = shields[0];
		shields.Remove(shield);
		placedShields.Add(shield);
		var shipModel = shipModels[target].GetComponent<BoardShip>();
		shield.SnapTo(shipModel.shieldPosition.position);
		shield.protectedShip = target;
	}

	/**
	 * Uses CannonData to snap cannon data per ship
	 */
	public void VisualizeCannonData(CannonData data) {
		// Cannons shown during StrategyChoice must survive the next OnStrategyChoice, which would
		// otherwise destroy every placed cannon.
		if (stateMachine.CurrentState == BattleStateMachine.States.StrategyChoice) {
			keepCannonsInStrategyChoice = true; //do not remove cannons in first revisualize round
		}
		List<Cannon> cannons = null;
		if (data.battleAttacker.player == 0) {
			cannons = playerCannons;
		} else {
			cannons = opponentCannons;
		}
		// Uses the first unplaced cannon of the attacker's side, so that side's list must not be
		// empty.
		var cannon = cannons[0];
		cannons.Remove(cannon);
		placedCannons.Add(cannon);
		var shipModel = shipModels[data.battleAttacker].GetComponent<BoardShip>();

		cannon.SnapTo(shipModel.cannonPosition.position);
		cannon.data.battleAttacker = data.battleAttacker;
		cannon.data.battleTarget = data.battleTarget;
	}

	/**
	 * Move cannons to chosen position
	 */
	public void PlaceOpponentCannon(BattleShip attacker, BattleShip target) {
		// Unlike VisualizeCannonData, this always takes an opponent cannon and tells the state
		// machine.
		var cannon = opponentCannons[0];
		opponentCannons.Remove(cannon);
		placedCannons.Add(cannon);
		var attackerShipModel = shipModels[attacker].GetComponent<BoardShip>();
		cannon.SnapTo(attackerShipModel.cannonPosition.position);
		cannon.data.battleAttacker = attacker;
		cannon.data.battleTarget = target;
		stateMachine.OnCannonsChanged();
		SoundManager.instance.PlaySound("battle_drop_points", cannon.gameObject.GetComponent<AudioSource>());
	}

	/// <summary>
	/// Starts a drag only when cannon placement is on and no target is being chosen, and highlights
	/// the eligible ships first.
	/// </summary>
	public void OnCannonMouseDown(Cannon cannon, Vector2 mousePos) {
		if (!cannonPlacementAllowed || isInEnemyShipSelectionMode) {
			SoundManager.instance.PlaySound("UI_click_inactive_button");
			return;
		}

		HighlightShipsThatCanHaveCannon(cannon, true);
		OnCaptainPointMouseDown(cannon, mousePos);

	}

	public void OnCannonDrag(Cannon cannon, Vector2 mousePos) {
		if (!cannonPlacementAllowed || isInEnemyShipSelectionMode) {
			return; //on strategy choice it is possible to drag and drop also
		}
		OnCaptainPointDrag(cannon, mousePos);

	}

	/// <summary>
	/// A drop on a valid player ship snaps the cannon to that ship's mount, records the attacker
	/// and enters target selection. A drop anywhere else, or on an invalid ship, sends the cannon
	/// back to its origin and its side list.
	/// </summary>
	public void OnCannonReleased(Cannon cannon, Vector2 mousePos) {
		if (isInEnemyShipSelectionMode) {
			return;
		}
		isDraggingCaptainPoint = false;
		HighlightShipsThatCanHaveCannon(null, false);
		BoardShip shipOnCube;
		MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out shipOnCube);
		SoundManager.instance.PlaySound("battle_drop_points", cannon.gameObject.GetComponent<AudioSource>());
		if (shipOnCube != null) {
			// Dropping a cannon back on the same ship (AlreadyPlaced) also enters target selection
			// again.
			var placementResult = CheckCannonPlacementOnShip(cannon, shipOnCube.associatedBattleShip);
			if (placementResult == CaptainPointsPlacementResult.CanNotPlace) {
				if (placedCannons.Remove(cannon)) {
					playerCannons.Add(cannon);
					cannon.data.battleAttacker = null;
				}
				cannon.SnapTo(cannon.originPosition);
				return;
			}
			cannon.SnapTo(shipOnCube.cannonPosition.position);
			if (!placedCannons.Contains(cannon)) {
				placedCannons.Add(cannon);
			}
			playerCannons.Remove(cannon);
			cannon.data.battleAttacker = shipOnCube.associatedBattleShip;
			isInEnemyShipSelectionMode = true;
			cannonForEnemyShipSelectionMode = cannon;
			// The preview arrow already leaving this ship is reused, so the ship does not get a
			// second attack arrow.
			foreach (var obj in attackArrows) {
				var arrow = obj.GetComponent<RiverArrow>();
				if (arrow.attackerShip == shipOnCube.associatedBattleShip) {
					shipSelectionModeArrow = arrow;
					break;
				}
			}
			if (shipSelectionModeArrow == null) {
				shipSelectionModeArrow = GetAttackArrow();
			}
			HighlightShipsThatCanBeAttackedWithCannon(true);
		} else {
			//remove from placedCannons (in case that we pulled the cannon
			if (cannon.data.battleAttacker != null) {
				playerCannons.Add(cannon);
				placedCannons.Remove(cannon);
				cannon.data.battleAttacker = null;
			}
			cannon.SnapTo(cannon.originPosition);
			isInEnemyShipSelectionMode = false;
			stateMachine.OnCannonsChanged();
		}
	}

	/// <summary>
	/// Moves the point to where the mouse ray meets the drag plane within 100 units; if the ray
	/// misses, the point stays where it was.
	/// </summary>
	public void OnCaptainPointDrag(MonoBehaviour captainPoint, Vector2 mousePos) {
		raycastPlane.SetActive(true);
		if (Physics.Raycast(battleCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100, LayerMask.GetMask("DragLayer"))) {
			captainPoint.transform.position = hit.point;
		}
		raycastPlane.SetActive(false);
	}

	/// <summary>
	/// Unlike the cannon mouse-down, this is not refused during cannon target selection, although
	/// OnShieldDrag is.
	/// </summary>
	public void OnShieldMouseDown(Shield shield, Vector2 mousePos) {
		if (!shieldPlacementAllowed) {
			SoundManager.instance.PlaySound("UI_click_inactive_button");
			return;
		}
		HighlightShipsThatCanHaveShields(shield, true);
		OnCaptainPointMouseDown(shield, mousePos);
	}

	public void OnShieldDrag(Shield shield, Vector2 mousePos) {
		if (!shieldPlacementAllowed || isInEnemyShipSelectionMode) {
			return; //on strategy choice it is possible to drag and drop also
		}
		OnCaptainPointDrag(shield, mousePos);
	}

	public void OnShieldReleased(Shield shield, Vector2 mousePos) {
		ignoreNextMouseUp = true; // NASTY but makes mouse stop working for ship menu after resolving plate drag and drop...
		isDraggingCaptainPoint = false;
		HighlightShipsThatCanHaveShields(null, false);
		BoardShip shipOnCube;
		MakeRaycastOnPlane(MAX_DISTANCE_FROM_CUBE, out shipOnCube);
		bool placed = false;
		SoundManager.instance.PlaySound("battle_drop_points", shield.gameObject.GetComponent<AudioSource>());
		// Only CanPlace or AlreadyPlaced snap the shield onto the ship; any other outcome sends it
		// back, first returning it to the unplaced list if it was protecting a ship.
		if (shipOnCube != null) {
			var placementResult = CheckShieldPlacementOnShip(shield, shipOnCube.associatedBattleShip);
			if (placementResult == CaptainPointsPlacementResult.AlreadyPlaced || placementResult == CaptainPointsPlacementResult.CanPlace) {
				shield.SnapTo(shipOnCube.shieldPosition.position);
				if (!placedShields.Contains(shield)) {
					placedShields.Add(shield);
				}
				playerShields.Remove(shield);
				shield.protectedShip = shipOnCube.associatedBattleShip;
				placed = true;
			}
		}
		//return to original position
		if (!placed) {
			if (shield.protectedShip != null) {
				playerShields.Add(shield);
				placedShields.Remove(shield);
				shield.protectedShip = null;
			}
			shield.SnapTo(shield.originPosition);
		}
		// The state machine is told after every release, whether or not the shield was placed.
		stateMachine.OnShieldsChanged();
	}

	public void OnConfirmKnifeClick() {
		ui.ConfirmKnifeClick();
	}

	/// <summary>
	/// Returns a new list, so callers can change it without touching shipModels.
	/// </summary>
	public List<BattleShip> GetShipList() {
		List<BattleShip> battleShips = new List<BattleShip>();
		foreach (var ship in shipModels.Keys) {
			battleShips.Add(ship);
		}
		return battleShips;
	}
    #endregion
    #region Highlighting

    /// <summary>
    /// Clears all highlights first, so passing false only unhighlights every ship.
    /// </summary>
    public void HighlightShipsThatCanBeSelectedToMove(bool highlight)
	 {
		UnhighlightAllShips();
		if (highlight)
		{
			foreach (var ship in shipModels)
			{
				if (CanSelectShipToMove(ship.Key))
				{
					HighlightShip(ship.Value, true);
				}
			}
		}
	}

	/// <summary>
	/// Puts the model, every child transform (GetComponentsInChildren includes the root) and the
	/// Selectable's default layer on one of two fixed layers, the first for highlighted and the
	/// second for normal.
	/// </summary>
	private void HighlightShip(GameObject ship, bool highlight)
	{
		int layer = highlight ? 11 : 14;
		Selectable selectable = ship.GetComponent<Selectable>();
		if (selectable != null)
		{
			selectable.defaultLayer = layer;
		}
		ship.layer = layer;
		foreach (var child in ship.GetComponentsInChildren<Transform>())
		{
			child.gameObject.layer = layer;
		}
	}

	#endregion

	#region Event listeners

	/// <summary>
	/// Destroys placed cannons unless VisualizeCannonData asked to keep them for this one pass,
	/// always destroys placed shields, and locks the player's unplaced cannons until
	/// OnStrategyChosen unlocks them.
	/// </summary>
	private void OnStrategyChoice() {
		if (!keepCannonsInStrategyChoice) {
			foreach (var cannon in placedCannons) {
				Destroy(cannon.gameObject);
			}
			placedCannons.Clear();
		} else {
			keepCannonsInStrategyChoice = false; //set it back to false to delete placed cannons in next loop if strategy choice is used
		}

		foreach (var shield in placedShields) {
			Destroy(shield.gameObject);
		}
		placedShields.Clear();
		if (stateMachine.CurrentCombatant.IsPlayer) {
			foreach (var cannon in playerCannons) {
				cannon.Draggable = false; //allow it now, on player attack succesful strategy
			}
		}
	}

	/// <summary>
	/// When the player reacts, their shields become draggable; when the opponent reacts, the
	/// player's cannons are locked.
	/// </summary>
	private void OnReaction() {
		if (stateMachine.ReactingCombatant.IsPlayer) {
			foreach (var shield in playerShields) {
				shield.Draggable = true;
			}
		} else {
			foreach (var cannon in playerCannons) {
				cannon.Draggable = false;
			}
		}
	}

	/// <summary>
	/// Locks the player's shields once actions begin to play.
	/// </summary>
	private void OnPerformActions() {
		if (stateMachine.ReactingCombatant.IsPlayer) {
			foreach (var shield in playerShields) {
				shield.Draggable = false;
			}
		}
	}

	#endregion
	
	#region Arrows
	private RiverArrow GetMoveArrow()
	{
		return GetArrow(arrowMovePrefab, freeMoveArrows, moveArrows);
	}

	private void FreeMoveArrow(RiverArrow arrow)
	{
		FreeArrow(arrow, freeMoveArrows, moveArrows);
	}

	private RiverArrow GetAttackArrow()
	{
		return GetArrow(arrowAttackPrefab, freeAttackArrows, attackArrows);
	}

	private void FreeAttackArrow(RiverArrow arrow)
	{
		FreeArrow(arrow, freeAttackArrows, attackArrows);
	}

    /// <summary>
    /// Takes the first free arrow, or instantiates a new one when none is free. Only new arrows are
    /// added to the all-arrows list, since pooled ones are already in it, and only instantiation
    /// refreshes defaultArrowScale. The arrow is activated before it is returned.
    /// </summary>
    private RiverArrow GetArrow(GameObject prefab, List<GameObject> freeObjects, List<GameObject> usedObjects) {
		GameObject arrow = null;
		if (freeObjects.Count == 0)
		{
			arrow = Instantiate(prefab);
			defaultArrowScale = arrow.transform.localScale;
			usedObjects.Add(arrow);

		} else
		{
			arrow = freeObjects[0];
			freeObjects.Remove(arrow);
		}
        arrow.SetActive(true);
        return arrow.GetComponent<RiverArrow>();
	}

	/// <summary>
	/// Hides the arrow and moves it from the all-arrows list to the free list.
	/// </summary>
	private void FreeArrow(RiverArrow arrow, List<GameObject> freeObjects, List<GameObject> usedObjects) {
		var arrowObj = arrow.gameObject;
		arrowObj.SetActive(false);
		freeObjects.Add(arrowObj);
		usedObjects.Remove(arrowObj);
	}

	#endregion

	/// <summary>
	/// A destination is valid only if it is a middle-row cube (board positions 5 to 9), is not the
	/// ship's own cube, does not hold a destroyed or immovable ship, and lies in a column the state
	/// machine allows.
	/// </summary>
	private bool CanUseCubeToMoveShipToIt(BoardShip shipToMove, ShipPosition cubePos, BoardShip shipOnCube)
	{
		if (cubePos == null)
		{ //do not allow move to hit
			return false;
		}
		if (shipToMove == shipOnCube)
		{ //do not allow move to same position
			return false;
		}
		if (cubePos.BoardPosition <= 4 || cubePos.BoardPosition >= 10)
		{ //do not allow move from and to harbor
			return false;
		}
		if (shipOnCube != null)
		{
			if (shipOnCube.associatedBattleShip.IsDestroyed || !shipOnCube.associatedBattleShip.CanMove) { //cube is not free
				return false;
			}
		}
		// The column is the cube's position modulo 5, so cube 7 passes column 2.
		if (!stateMachine.CanMoveShipToColInFronOrBackRow(shipToMove.associatedBattleShip, cubePos.BoardPosition % 5))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Compares positions after BoardToLocalPosition converts each for its owner. A defender
	/// exactly 5 ahead is a harbor-line target, blocked if any reacting ship shares the attacker's
	/// local position; otherwise the two must be at most one apart. For attacker 7, defender 8 is
	/// in range, 9 is not, and 12 goes through the harbor-line check.
	/// </summary>
	private bool InRange(BattleShip attacker, BattleShip defender) {
		var attackerPosition = stateMachine.BoardToLocalPosition(attacker.pos, attacker.player);
		var defendeshPosition = stateMachine.BoardToLocalPosition(defender.pos, defender.player);
		//can attack in chains
		if (defendeshPosition == attackerPosition + 5) { //harbor-line attack
			//but is defender ship under enemy own ship?			
			foreach (var ship in stateMachine.ReactingCombatant.battleShips) {
				if (stateMachine.BoardToLocalPosition(ship.pos, stateMachine.ReactingCombatant.IsPlayer ? 0 : 1) == attackerPosition) {
					//not in range, because before is enemy own ship
					return false;
				}
			}
			return true;
		}
		var diff = Mathf.Abs(defendeshPosition - attackerPosition); //local position diff
		if (diff > 1) { //NOT ALLOWED TO ATTACK BEHIND THE ATTACKER (guns only on side - rotate - logic)
			return false;
		}
		return true;
	}

	/// <summary>
	/// Picks the prefab from the ship type, with transporters reusing the cog model. It parents the
	/// model under shipContainer, places it at the given world position, links it to the battle
	/// ship and puts the root on the ShipModels layer.
	/// </summary>
	private GameObject SpawnShipModel(BattleShip ship, Vector3 position) {
		//they are not in list, we must spawn new model to move it to there
		GameObject shipModel = null;
		switch (ship.RealShip.shipData.type) {
			case ShipType.carrack:
				shipModel = Instantiate(carrackPrefab, shipContainer.transform);
				break;
			case ShipType.cog:
			case ShipType.transporter:
				shipModel = Instantiate(cogPrefab, shipContainer.transform);
				break;
			case ShipType.flute:
				shipModel = Instantiate(flutePrefab, shipContainer.transform);
				break;
			case ShipType.frigate:
				shipModel = Instantiate(frigatePrefab, shipContainer.transform);
				break;
			case ShipType.galleon:
				shipModel = Instantiate(galleonPrefab, shipContainer.transform);
				break;
			case ShipType.liner:
				shipModel = Instantiate(linerPrefab, shipContainer.transform);
				break;
		}
		shipModel.transform.position = position;
		var battleShip = shipModel.GetComponent<BoardShip>();
		battleShip.associatedBattleShip = ship;
		battleShip.UpdateShipName();
		shipModel.layer = LayerMask.NameToLayer("ShipModels");
		return shipModel;
	}

	/// <summary>
	/// A cannon fits only a player ship (player 0) that can shoot, has no queued move and carries
	/// no other placed cannon; finding this same cannon already on the ship gives AlreadyPlaced.
	/// </summary>
	private CaptainPointsPlacementResult CheckCannonPlacementOnShip(Cannon cannon, BattleShip ship) {
		if (ship.player != 0) { //not a player ship
			return CaptainPointsPlacementResult.CanNotPlace;
		}
		if (!ship.CanShoot) { //boat with no cannon
			return CaptainPointsPlacementResult.CanNotPlace;
		}
		//if ship is in moveAction, we cannot place cannon on it
		foreach (var moveAction in moveActions) {

			if (moveAction.ship == ship) {
				return CaptainPointsPlacementResult.CanNotPlace;
			}
		}
		foreach (var placedCannon in placedCannons) {
			if (placedCannon.data.battleAttacker == ship) {
				if (placedCannon == cannon) { //moving with the same cannon
					return CaptainPointsPlacementResult.AlreadyPlaced;
				}
				return CaptainPointsPlacementResult.CanNotPlace;
			}
		}
		return CaptainPointsPlacementResult.CanPlace;
	}

	/// <summary>
	/// Snaps the point under the mouse on the drag plane, plays the pick-up sound and marks a drag
	/// in progress.
	/// </summary>
	private void OnCaptainPointMouseDown(MonoBehaviour captainPoint, Vector2 mousePos) {
		//code repeat
		raycastPlane.SetActive(true);
		Physics.Raycast(battleCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100, LayerMask.GetMask("DragLayer"));
		SoundManager.instance.PlaySound("Object_pick_up", captainPoint.gameObject.GetComponent<AudioSource>());
		captainPoint.transform.position = hit.point; //snap to mousePos
		raycastPlane.SetActive(false);
		isDraggingCaptainPoint = true;
	}

	//Version with all out values null
	private void MakeRaycastOnPlane(float maxDistanceFromCube, out Vector3 hitPos) {
		BoardShip shipOnCube;
		ShipPosition cubePos;
		MakeRaycastOnPlane(maxDistanceFromCube, out cubePos, out shipOnCube, out hitPos);
	}
	//Version with all out values null
	private void MakeRaycastOnPlane(float maxDistanceFromCube, out ShipPosition closestShipPositionCube) {
		BoardShip shipOnCube;
		Vector3 hitPos;
		MakeRaycastOnPlane(maxDistanceFromCube, out closestShipPositionCube, out shipOnCube, out hitPos);
	}

	//Version with all out values null
	private void MakeRaycastOnPlane(float maxDistanceFromCube, out BoardShip shipOnCube) {
		ShipPosition closestShipPositionCube;
		Vector3 hitPos;
		MakeRaycastOnPlane(maxDistanceFromCube, out closestShipPositionCube, out shipOnCube, out hitPos);
	}

	// return ship position cube and ship model that is on that position. Hit position is where the raycast hit the plane
	private void MakeRaycastOnPlane(float maxDistanceFromCube, out ShipPosition closestShipPositionCube, out BoardShip shipOnCube, out Vector3 hitPos) {
		raycastPlane.SetActive(true);
		closestShipPositionCube = null;
		shipOnCube = null;
		hitPos = Vector3.negativeInfinity;

		RaycastHit[] hits = Physics.RaycastAll(battleCamera.ScreenPointToRay(Input.mousePosition), 100, LayerMask.GetMask("DragLayer"));
		if (hits.Length > 0) {
			var xDiffMin = maxDistanceFromCube;
			var copyPos = hits[0].point;
			hitPos = hits[0].point;
			copyPos.y = 0; //always 0
			foreach (ShipPosition shipPos in positions) {
				//iterate all possible positions (cubes)
				var shipCopy = shipPos.Position; //iterace does not modify positions, so no problem here
				shipCopy.y = 0;
				var xDiff = Vector3.Distance(shipCopy, copyPos);
				if (xDiff < xDiffMin) {
					//ship that is under hit position
					xDiffMin = xDiff;
					closestShipPositionCube = shipPos;
				}
			}
			//get model underlaying cube
			if (closestShipPositionCube != null) {
				// The ship lookup compares each battle ship's board position with the cube's
				// BoardPosition and takes the first match.
				foreach (KeyValuePair<BattleShip, GameObject> ship in
					shipModels) {
					var shipModel = ship.Value.GetComponent<BoardShip>();
					if (shipModel.associatedBattleShip.pos == closestShipPositionCube.BoardPosition) {
						shipOnCube = shipModel;
						break;
					}
				}
			}     
		}
		raycastPlane.SetActive(false);
	}

    #region Highlighting
    /// <summary>
    /// Works out the row and column of both cubes, shifts each end off its cube centre by
    /// direction, then draws at fixed heights. Offsets named Z are added to world x, and those
    /// named X to world z. For 6 to 8 (row 1, columns 1 and 3), the start moves x -0.06 and z
    /// +0.06, and the end moves x +0.06 and z +0.06.
    /// </summary>
    private void ConnectCubesWithArrow(RiverArrow arrow, ShipPosition from, ShipPosition to) {

		int fromX = from.BoardPosition / BOARD_WIDTH;
		int fromZ = from.BoardPosition % BOARD_WIDTH;

		int toX = to.BoardPosition / BOARD_WIDTH;
		int toZ = to.BoardPosition % BOARD_WIDTH;

		float offsetZFrom = 0;
		float offsetXFrom = 0;
		float offsetZTo = 0;
		float offsetXTo = 0;

		var arrowScale = defaultArrowScale;

		// Same row: the direction along the row picks which corners the ends leave from.
		if (fromX == toX) {
			if (fromZ < toZ) { //z:45
				offsetXFrom = -CUBE_OFFSET_X;
				offsetZFrom = CUBE_OFFSET_X;

				offsetXTo = -CUBE_OFFSET_X;
				offsetZTo = -CUBE_OFFSET_X;
			} else { //z:225
				offsetXFrom = CUBE_OFFSET_X;
				offsetZFrom = -CUBE_OFFSET_X;

				offsetXTo = CUBE_OFFSET_X;
				offsetZTo = CUBE_OFFSET_X;
			}
		} else if (fromZ == toZ) {
			// Same-column links are drawn at twice the default arrow scale.
			arrowScale *= 2; //wrong placement, we dont want this to happen (return;) 
			if (fromX < toX) { //z:0			
				offsetXFrom = 0;
				offsetZFrom = -CUBE_OFFSET_X;

				offsetXTo = 0;
				offsetZTo = -CUBE_OFFSET_X;
			} else { //z:180
				offsetXFrom = 0;
				offsetZFrom = 0;

				offsetXTo = 0;
				offsetZTo = 0;
			}
		} else {
			//diff = optional
			if (fromZ < toZ) {
				if (fromX < toX) { //z:10	
					offsetXFrom = CUBE_OFFSET_X;
					offsetZFrom = 0;

					offsetXTo = 0;
					offsetZTo = -CUBE_OFFSET_X;
				} else { //z: 190				
					offsetXFrom = 0;
					offsetZFrom = CUBE_OFFSET_X;

					offsetXTo = CUBE_OFFSET_X;
					offsetZTo = 0;
				}
			} else {
				if (fromX < toX) { //z:350		
					offsetXFrom = 0;
					offsetZFrom = -CUBE_OFFSET_X;

					offsetXTo = -CUBE_OFFSET_X;
					offsetZTo = 0;
				} else { //z:170				
					offsetXFrom = -CUBE_OFFSET_X;
					offsetZFrom = 0;

					offsetXTo = 0;
					offsetZTo = CUBE_OFFSET_X;
				}
			}
		}

		var fromPos = from.Position;
		fromPos.x += offsetZFrom;
		fromPos.z += offsetXFrom;
		var toPos = to.Position;
		toPos.x += offsetZTo;
		toPos.z += offsetXTo;
		ConnectPositionAndPositionWithArrow(arrow, fromPos, toPos, ARROW_Y_OFFSET, ARROW_Y_OFFSET, ARROW_HEIGHT, arrowScale);
	}

	/// <summary>
	/// The free end keeps the raw point's x and z; only its y is replaced.
	/// </summary>
	private void ConnectCubeAndPositionWithArrow(RiverArrow arrow, ShipPosition from, Vector3 to) {
		ConnectPositionAndPositionWithArrow(arrow, from.Position, to, ARROW_Y_OFFSET, ARROW_Y_OFFSET, ARROW_HEIGHT, defaultArrowScale);
	}

	/// <summary>
	/// Both ends are set to the given heights whatever their own y, then the arrow gets the scale
	/// and the height argument through SetPoints.
	/// </summary>
	private void ConnectPositionAndPositionWithArrow(RiverArrow arrow, Vector3 from, Vector3 to, float yValueFrom, float yValueTo, float arrowHeight, Vector3 scale) {
		var fromPosCube = from;
		fromPosCube.y = yValueFrom;
		var toPosCube = to;
		toPosCube.y = yValueTo;

		arrow.transform.localScale = scale;
		arrow.SetPoints(fromPosCube, toPosCube, arrowHeight);
	}

	/// <summary>
	/// Depends on positions being indexed by board position, as Awake sets up.
	/// </summary>
	private ShipPosition GetCube(BattleShip ship) {
		return positions[ship.pos];
	}

	/// <summary>
	/// Reuses the placement check, so the highlighted ships are exactly those a drop would accept;
	/// the shield version below works the same way.
	/// </summary>
	private void HighlightShipsThatCanHaveCannon(Cannon cannon, bool highlight) {
		UnhighlightAllShips();
		if (highlight) {
			foreach (var ship in shipModels) {
				var result = CheckCannonPlacementOnShip(cannon, ship.Key);
				if (result == CaptainPointsPlacementResult.AlreadyPlaced || result == CaptainPointsPlacementResult.CanPlace) {
					HighlightShip(ship.Value, true);
				}
			}
		}
	}

	private void HighlightShipsThatCanHaveShields(Shield shield, bool highlight) {
		UnhighlightAllShips();
		if (highlight) {
			foreach (var ship in shipModels) {
				var result = CheckShieldPlacementOnShip(shield, ship.Key);
				if (result == CaptainPointsPlacementResult.CanPlace || result == CaptainPointsPlacementResult.AlreadyPlaced) {
					HighlightShip(ship.Value, true);
				}
			}
		}
	}

	/// <summary>
	/// Highlights opponent ships (player 1) in range of the waiting cannon's attacker; with no
	/// cannon waiting for a target, it only clears highlights.
	/// </summary>
	private void HighlightShipsThatCanBeAttackedWithCannon(bool highlight) {
		UnhighlightAllShips();
		if (cannonForEnemyShipSelectionMode == null) {
			return;
		}
		if (highlight) {
			foreach (var ship in shipModels) {
				if (InRange(cannonForEnemyShipSelectionMode.data.battleAttacker, ship.Key) && ship.Key.player == 1) {
					HighlightShip(ship.Value, true);
				}
			}
		}
	}

	/// <summary>
	/// Movable ships are player ships that CanMove and stand in the middle row, board positions 5
	/// to 9.
	/// </summary>
	private bool CanSelectShipToMove(BattleShip ship)
	{
		if (ship.player != 0)
		{
			return false;
		}
		if (!ship.CanMove)
		{
			return false;
		}
		if (ship.pos <= 4 || ship.pos >= 10)
		{ //harbor ships cannot be moved
			return false;
		}

		return true;
	}

    private void UnhighlightAllShips() {
		foreach (var ship in shipModels) {
			HighlightShip(ship.Value, false);
		}
	}

	#endregion

	/// <summary>
	/// A shield fits a ship not owned by player 1 that is the defender in some queued attack action
	/// and carries no other placed shield; finding this same shield already on it gives
	/// AlreadyPlaced.
	/// </summary>
	private CaptainPointsPlacementResult CheckShieldPlacementOnShip(Shield shield, BattleShip ship) {
		if (ship.player == 1) { //only players ship should be protected
			return CaptainPointsPlacementResult.CanNotPlace;
		}
		bool isShotAt = false;
		foreach (var atkAction in attackActions) {
			if (atkAction.defender == ship) {
				isShotAt = true;
				break;
			}
		}
		if (!isShotAt) {
			//do not allow shield without defender
			return CaptainPointsPlacementResult.CanNotPlace;
		}
		foreach (var placedShield in placedShields) {
			if (placedShield.protectedShip == ship) {
				if (placedShield == shield) { //moving with the same shield
					return CaptainPointsPlacementResult.AlreadyPlaced;
				}
				return CaptainPointsPlacementResult.CanNotPlace;
			}
		}
		return CaptainPointsPlacementResult.CanPlace;
	}

	/// <summary>
	/// Builds one sequence per queued attack, in queue order, copying the shake settings. Each
	/// sequence gets the first immovable, surrender, enter and destroy action whose ship and
	/// attacker match that attack's defender and attacker. Side actions that match no attack are
	/// dropped when ApplyActions clears their queues.
	/// </summary>
	private void CreateAttackSequences() {
		pendingAttackSequences = new List<AttackSequence>();
		foreach (var attackAction in attackActions) {
			var attackSequence = new AttackSequence();
			attackSequence.shakeStrengthForEnemyShipHit = shakeStrengthForEnemyShipHit;
			attackSequence.shakeDurationForEnemyShipHit = shakeDurationForEnemyShipHit;
			attackSequence.shakeStrengthForEnemyFlagShipHit = shakeStrengthForEnemyFlagShipHit;
			attackSequence.shakeDurationForEnemyFlagShipHit = shakeDurationForEnemyFlagShipHit;
			attackSequence.shakeStrengthForOwnShipHit = shakeStrengthForOwnShipHit;
			attackSequence.shakeDurationForOwnShipHit = shakeDurationForOwnShipHit;
			attackSequence.shakeStrengthForOwnFlagShipHit = shakeStrengthForOwnFlagShipHit;
			attackSequence.shakeDurationForOwnFlagShipHit = shakeDurationForOwnFlagShipHit;
			attackSequence.attackAction = attackAction;
			attackSequence.controller = this;
			
			foreach (var immovableAction in immovableActions) {
				if (immovableAction.ship == attackAction.defender && immovableAction.attacker == attackAction.attacker) {
					attackSequence.immovableAction = immovableAction;
					break; //nothing else necessary
				}
			}
			foreach (var surrenderAction in surrenderActions) {
				if (surrenderAction.surrenderingShip == attackAction.defender && surrenderAction.attacker == attackAction.attacker) {
					attackSequence.surrenderAction = surrenderAction;
					break; //nothing else necessary
				}
			}
			foreach (var enterAction in enterActions) {
				if (enterAction.enteredShip == attackAction.defender && enterAction.enteringShip == attackAction.attacker) {
					attackSequence.enterAction = enterAction;
					break; //nothing else necessary
				}
			}
			foreach (var destroyAction in destroyActions) {
				if (destroyAction.ship == attackAction.defender && destroyAction.attacker == attackAction.attacker) {
					attackSequence.destroyAction = destroyAction;
					break; //nothing else necessary
				}
			}
			pendingAttackSequences.Add(attackSequence);
		}
	}

	/// <summary>
	/// Hands the rest of the battle to the state machine's SimulateBattleToEnd.
	/// </summary>
	private void SImulateBattle() {
		stateMachine.SimulateBattleToEnd();
	}
}
