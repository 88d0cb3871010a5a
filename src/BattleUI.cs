/*
 * Drives the battle overlay: strategy buttons, the confirm knife, status bars that follow each
 * ship on screen, floating damage numbers, the collapsible fight log and the result window. The
 * battle state machine reports each transition through OnStateChange, which first closes out the
 * previous state (building the UI after init, revealing the enemy's chosen strategy) and then sets
 * up the new one. Damage lists come in through QueueDamageList, which spreads them over time, and
 * Update releases each entry when its time comes and advances the matching ShipStatus bar to
 * match. Init must run before the rest, since it caches the strategy buttons, canvas scale and UI
 * offset they use; CleanUp destroys the status bars and unlocks the buttons at battle end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleUI : MonoBehaviour
{
	[SerializeField]
	Text currentBattleStateTitle;
	[SerializeField]
	Text currentBattleStateText;
	[SerializeField]
	GameObject strategyButtons;
	[SerializeField]
	GameObject shipStatusPrefab;
	[SerializeField]
	GameObject shipStatusContainer;
	[SerializeField]
	GameObject damageValuePrefab;
	[SerializeField]
	GameObject damageValuesContainer;
	[SerializeField]
	BattleResultWindow battleResultWindow;
	[SerializeField]
	GameObject fightLogEntryPrefab;
	[SerializeField]
	GameObject fightLogContent;
	[SerializeField]
	GameObject battleLog;
	[SerializeField]
	GameObject scrollView;
	[SerializeField]
	GameObject scrollBarBattleLog;
	[SerializeField]
	public GameObject normalButtons;
	[SerializeField]
	public GameObject tutorialButtons;
	[HideInInspector]
	public BattleStateMachine stateMachine;

	[HideInInspector]
	public BoardController boardController;

	[HideInInspector]
	public BattleStrategy strategy;

	[HideInInspector]
	public GameObject confirmKnife;
	/// <summary>
	/// Strategy buttons in child order; button i stands for BattleStrategy value i + 1, which is
	/// how ToggleStrategyButtons and the strategyLocaKeys lookup line them up.
	/// </summary>
	StyledButton[] buttons;
	List<BoardShip> shipList;
	List<ShipStatus> shipStatusList = new List<ShipStatus>();
	/// <summary>
	/// Anchored position of the UI canvas, read once in Init and subtracted from screen points so
	/// status bars are placed in canvas coordinates.
	/// </summary>
	Vector2 uiPosition;
	float canvasScaleFactor;

	[Header("Enemy Strategy")]
	[SerializeField]
	Image enemyStrategyIcon;
	[SerializeField]
	Text enemyStrategyText;
	[SerializeField]
	Sprite[] strategyIcons;
	/// <summary>
	/// Set in the Inspector as localization keys, but Init overwrites each entry with its localized
	/// text, so from then on it holds display strings indexed by strategy value minus one.
	/// </summary>
	[SerializeField]
	string[] strategyLocaKeys;

	[HideInInspector]
	public List<BattleStrategy> possibleRandomStrategies = new List<BattleStrategy>();
	bool animateEnemyStrategyChoice;
	/// <summary>
	/// Seconds of unscaled time left before the enemy strategy preview shows its next random pick;
	/// reset to 0.2 after each pick.
	/// </summary>
	float animDelay = 0.2f;

	//battle log
	private bool fightLogOpen;
	private GameObject lastAddedFightLogEntry;
	/// <summary>
	/// Countdown in Update calls; when it reaches zero the log is resized. Zero means no resize is
	/// pending.
	/// </summary>
	private int updatesTillFightLogSizeUpdate;

	/// <summary>
	/// Damage pop-ups waiting for their trigger time; Update removes each one once it has been
	/// shown.
	/// </summary>
	List<QueuedDamage> queuedDamages = new List<QueuedDamage>();

	/// <summary>
	/// False right after InitUI so the knife's first move in a battle is silent; SetKnifePos sets
	/// it true after every move.
	/// </summary>
	bool playKnifeSound;
	/// <summary>
	/// Holds the BattleStrategy value (not the button index) the player last picked, or -1 for
	/// none; ToggleStrategyButtons compares it against i + 1.
	/// </summary>
	int lastSelectedPlayerStrategyButtonIndex = -1;
	bool initialized;

	/// <summary>
	/// Set only by SimulateBattle, so ShowResultScreen runs CleanUp only after an auto-simulated
	/// battle.
	/// </summary>
	bool hasToCleanUp;

	void Start()
	{
		Init();
	}
	/// <summary>
	/// Safe to call more than once: the initialized flag makes every call after the first do
	/// nothing, which keeps strategyLocaKeys from being localized a second time.
	/// </summary>
	public void Init()
	{
		if (!initialized)
		{
			initialized = true;
			buttons = strategyButtons.GetComponentsInChildren<StyledButton>();
			canvasScaleFactor = GameController.instance.ui.GetComponent<Canvas>().scaleFactor;
			uiPosition = GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;
			// Assumes at least as many strategy buttons as keys; key i labels button i.
			for (int i = 0; i < strategyLocaKeys.Length; i++)
			{
				strategyLocaKeys[i] = LocalizationManager.instance.GetLocalizedValue(strategyLocaKeys[i]);
				buttons[i].GetComponent<StrategyButton>().SetText(strategyLocaKeys[i]);
			}
			UpdateFightLogSize(false);
		}
	}
	/// <summary>
	/// Shows exactly one of the two button sets, depending on whether the current scenario is a
	/// tutorial battle.
	/// </summary>
	public void InitButtons()
	{
		if (ScenarioManager.instance.currentScenario.TutorialBattle())
		{
			tutorialButtons.SetActive(true);
			normalButtons.SetActive(false);
		}
		else
		{
			tutorialButtons.SetActive(false);
			normalButtons.SetActive(true);
		}
	}
	/// <summary>
	/// Runs every frame: moves the status bars to follow their ships, animates the enemy strategy
	/// preview, releases due damage pop-ups and applies a pending fight log resize.
	/// </summary>
	void Update()
	{
		UpdateShipStatus();
		if (animateEnemyStrategyChoice)
		{
			// While the enemy is choosing, a random candidate is shown every 0.2 s of unscaled
			// time, so the preview keeps moving when the game's time scale is paused or changed.
			// Candidates are indexed by value minus one, so value 0 must not be in the list.
			if (animDelay <= 0)
			{
				if (possibleRandomStrategies.Count > 0)
				{
					int rand = Random.Range(0, possibleRandomStrategies.Count);
					enemyStrategyIcon.sprite = strategyIcons[(int)possibleRandomStrategies[rand] - 1];
					enemyStrategyText.text = strategyLocaKeys[(int)possibleRandomStrategies[rand] - 1];
				}
				animDelay = 0.2f;
			}
			else
			{
				animDelay -= Time.unscaledDeltaTime;
			}
		}
		// Due entries are collected first and removed after the loop, because removing from
		// queuedDamages while enumerating it would throw.
		List<QueuedDamage> toRemove = new List<QueuedDamage>();
		foreach (QueuedDamage queuedDamage in queuedDamages)
		{
			if (queuedDamage.triggerTime <= Time.unscaledTime)
			{
				toRemove.Add(queuedDamage);
				queuedDamage.damage.gameObject.SetActive(true);
				queuedDamage.damage.Animate(queuedDamage.startPos, queuedDamage.endPos, queuedDamage.moveTime, queuedDamage.stayTime);
				// The matching status bar moves forward one step for each hull, morale or sails
				// pop-up, so the bar changes when the number appears rather than when the damage
				// was calculated. Other damage types do not touch the bars.
				switch (queuedDamage.damageType)
				{
					case SingleDamage.DamageType.Sails:
						QueueSailsStatusUpdate(queuedDamage.ship);
						break;
					case SingleDamage.DamageType.Moral:
						QueueMoralStatusUpdate(queuedDamage.ship);
						break;
					case SingleDamage.DamageType.Hull:
						QueueHullStatusUpdate(queuedDamage.ship);
						break;
				}
			}
		}
		foreach (QueuedDamage remove in toRemove)
		{
			queuedDamages.Remove(remove);
		}

		// AddFightLogEntry sets this to 4; the collapsed height depends on the newest entry's rect
		// height, so the resize waits four frames instead of reading that height in the frame the
		// entry is created.
		if (updatesTillFightLogSizeUpdate > 0)
		{
			updatesTillFightLogSizeUpdate--;
			if (updatesTillFightLogSizeUpdate == 0)
			{
				UpdateFightLogSize(false);
			}
		}
	}
	/// <summary>
	/// The icon's grandparent is the whole enemy strategy panel, so this hides or shows the panel,
	/// not just the icon.
	/// </summary>
	void ShowEnemyStrategyButton(bool show)
	{
		enemyStrategyIcon.transform.parent.parent.gameObject.SetActive(show);
	}
	/// <summary>
	/// Asks for confirmation in the persistent UI scene's popup; the battle is simulated only if
	/// the player confirms.
	/// </summary>
	public void OnAutoCalcBattleClicked()
	{
		(ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_simulate_battle"), SimulateBattle);
	}
	void SimulateBattle()
	{
		hasToCleanUp = true;
		stateMachine.SimulateBattleToEnd();
	}
	/// <summary>
	/// Finds the first status bar for the ship and advances its hull display one queued step;
	/// QueueMoralStatusUpdate and QueueSailsStatusUpdate do the same for their bars.
	/// </summary>
	public void QueueHullStatusUpdate(BattleShip ship)
	{
		foreach (ShipStatus statusBar in shipStatusList)
		{
			if (statusBar.ShipReference == ship)
			{
				statusBar.ProgressToNextHullUpdate();
				break;
			}
		}
	}
	public void QueueMoralStatusUpdate(BattleShip ship)
	{
		foreach (ShipStatus statusBar in shipStatusList)
		{
			if (statusBar.ShipReference == ship)
			{
				statusBar.ProgressToNextMoralUpdate();
				break;
			}
		}
	}
	public void QueueSailsStatusUpdate(BattleShip ship)
	{
		foreach (ShipStatus statusBar in shipStatusList)
		{
			if (statusBar.ShipReference == ship)
			{
				statusBar.ProgressToNextSailsUpdate();
				break;
			}
		}
	}
	public void CheckForChangedValues(BattleShip ship)
	{
		foreach (ShipStatus statusBar in shipStatusList)
		{
			if (statusBar.ShipReference == ship)
			{
				statusBar.CheckForChangedValues();
				break;
			}
		}

	}
	/// <summary>
	/// Skips any queued steps and shows the ship's newest values at once.
	/// </summary>
	public void GoToLatestShipStatus(BattleShip ship)
	{
		foreach (ShipStatus statusBar in shipStatusList)
		{
			if (statusBar.ShipReference == ship)
			{
				statusBar.ProgressToLastUpdate();
				break;
			}
		}

	}
	/// <summary>
	/// Handles the state being left before the state being entered. Leaving InitBattle or
	/// InitBattleAfterLoad builds the ship status bars and clears the log; leaving an enemy's
	/// StrategyChoice stops the preview and shows the strategy the enemy actually picked.
	/// </summary>
	public void OnStateChange(BattleStateMachine.States previousState, BattleStateMachine.States newState, Combatant currentCombatant)
	{
		switch (previousState)
		{
			case BattleStateMachine.States.InitBattle:
			case BattleStateMachine.States.InitBattleAfterLoad:
				InitUI();
				break;
			case BattleStateMachine.States.StrategyChoice:
				if (!currentCombatant.IsPlayer)
				{
					animateEnemyStrategyChoice = false;
					// Strategy values map to icons by value minus one, e.g. 3 gives index 2; value
					// 0 gives -1 and is sent to index 4 instead.
					int index = (int)currentCombatant.strategy - 1;
					if (index == -1)
						index = 4;
					enemyStrategyIcon.sprite = strategyIcons[index];
					enemyStrategyText.text = strategyLocaKeys[index];
				}
				break;
		}
		// With no combatant, only the previous-state handling above runs; the title text and
		// new-state setup are skipped.
		if (currentCombatant == null)
			return;
		SetCurrentState(newState, currentCombatant);
		switch (newState)
		{
			case BattleStateMachine.States.StrategyChoice:

				if (currentCombatant.IsPlayer)
				{
					ToggleStrategyButtons(true);
					HighlightConfirmKnive(false);
					SetKnifePos(boardController.confirmPosPlayer, false);
					ShowEnemyStrategyButton(false);
				}
				else
				{
					lastSelectedPlayerStrategyButtonIndex = -1;
					ToggleStrategyButtons(false);
					SetKnifePos(boardController.confirmPosEnemy, false);
					animateEnemyStrategyChoice = true;
					ShowEnemyStrategyButton(true);
				}
				break;
			// During Reaction the knife moves toward the side that confirms the reaction, and only
			// when the reacting side still has shields and the acting side is not fleeing and has
			// attacks planned; otherwise it stays where it was.
			case BattleStateMachine.States.Reaction:
				if (currentCombatant.IsPlayer)
				{
					ToggleStrategyButtons(false);
					HighlightConfirmKnive(false);
					if (stateMachine.ReactingCombatant.remainingShields > 0)
					{
						if (!stateMachine.CurrentCombatant.isFleeing && stateMachine.HasPlannedAttacks())
						{
							SetKnifePos(boardController.confirmPosEnemy, false);
						}
					}
				}
				else
				{
					if (stateMachine.ReactingCombatant.remainingShields > 0)
					{
						if (!stateMachine.CurrentCombatant.isFleeing && stateMachine.HasPlannedAttacks())
						{
							SetKnifePos(boardController.confirmPosPlayer, true);
						}
					}
				}
				break;
			case BattleStateMachine.States.PerformActions:
				HighlightConfirmKnive(false);
				if (currentCombatant.IsPlayer)
				{
					SetKnifePos(boardController.confirmPosPlayer, false);
				}
				else
				{
					SetKnifePos(boardController.confirmPosEnemy, false);
				}
				break;
			// Fills the result window, reports the result to MissionManager and chooses the result
			// text. With no winner, a fled player fleet counts as won; if neither side fled, no
			// mission event is sent and the result text is left unchanged.
			case BattleStateMachine.States.EndBattle:
				battleResultWindow.gameObject.SetActive(true);
				battleResultWindow.PlayerCombatant = stateMachine.CurrentCombatant.IsPlayer ? stateMachine.CurrentCombatant : stateMachine.ReactingCombatant;
				battleResultWindow.OpponentCombatant = stateMachine.CurrentCombatant.IsPlayer ? stateMachine.ReactingCombatant : stateMachine.CurrentCombatant;

				factions faction = battleResultWindow.OpponentCombatant.convoy.FlagShip.Captain.faction;
				if (stateMachine.winner != null)
				{
					if (stateMachine.winner.IsPlayer)
					{
						if (GameController.instance.willGetAchievementIfWinsNextBattleAgainst.ContainsKey(faction) && GameController.instance.willGetAchievementIfWinsNextBattleAgainst[faction])
						{
							Achievements.instance.SetAchievement("ACHIEVEMENT_DECLARE_WAR_AND_WIN_NEXT_SHIP_BATTLE");
						}
						MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.won));

						if (stateMachine.winner.fledShips.Count > 0)
						{
							battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled");
						}
						else
						{
							battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_win");
						}

					}
					else
					{
						MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.lost));
						//enemy won
						if (stateMachine.winner.fledShips.Count > 0)
						{
							battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled");
						}
						else
						{
							battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_loose");
						}
					}
				}
				else
				{
					if (battleResultWindow.PlayerCombatant.fledShips.Count > 0)
					{
						MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.won));
						battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled");
					}
					else
					{
						if (battleResultWindow.OpponentCombatant.fledShips.Count > 0)
						{
							MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.won));
							battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled");
						}
					}
				}

				// The indexer assignment adds the faction key if it is missing, so after any ended
				// battle the pending declare-war achievement is cleared for that opponent.
				GameController.instance.willGetAchievementIfWinsNextBattleAgainst[faction] = false;
				CleanUp();

				break;
		}
	}

	/// <summary>
	/// Builds the same result window as the EndBattle branch, with different rules: a winner who
	/// fled sends a flee event instead of won, and with no winner the current combatant decides.
	/// Example: no winner, current combatant is the player with fled ships, so the event is flee
	/// and the text is the player-fled message.
	/// </summary>
	public void ShowResultScreen()
	{
		battleResultWindow.gameObject.SetActive(true);
		battleResultWindow.PlayerCombatant = stateMachine.CurrentCombatant.IsPlayer ? stateMachine.CurrentCombatant : stateMachine.ReactingCombatant;
		battleResultWindow.OpponentCombatant = stateMachine.CurrentCombatant.IsPlayer ? stateMachine.ReactingCombatant : stateMachine.CurrentCombatant;

		factions faction = battleResultWindow.OpponentCombatant.convoy.FlagShip.Captain.faction;
		if (stateMachine.winner != null)
		{
			if (stateMachine.winner.IsPlayer)
			{
				if (GameController.instance.willGetAchievementIfWinsNextBattleAgainst.ContainsKey(faction) && GameController.instance.willGetAchievementIfWinsNextBattleAgainst[faction])
				{
					Achievements.instance.SetAchievement("ACHIEVEMENT_DECLARE_WAR_AND_WIN_NEXT_SHIP_BATTLE");
				}

				if (stateMachine.winner.fledShips.Count > 0)
				{
					MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.flee));
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled");
				}
				else
				{
					MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.won));
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_win");
				}
			}
			else
			{
				MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.lost));
				if (stateMachine.winner.fledShips.Count > 0)
				{
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled");
				}
				else
				{
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_loose");
				}
			}
		}
		else
		{
			if (stateMachine.CurrentCombatant.IsPlayer)
			{
				if (stateMachine.CurrentCombatant.fledShips.Count > 0)
				{
					MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.flee));
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled");
				}
				else
				{
					MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.won));
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled");
				}
			}
			else
			{
				MissionManager.instance.OnMissionEvent(new MissionEventEndBattle(true, MissionEventEndBattle.TutorialBattleResult.lost));
				if (stateMachine.CurrentCombatant.fledShips.Count > 0)
				{
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_opponent_fled");
				}
				else
				{
					battleResultWindow.battleResultText.text = LocalizationManager.instance.GetLocalizedValue("id_battle_result_player_fled");
				}
			}
		}
		GameController.instance.willGetAchievementIfWinsNextBattleAgainst[faction] = false;
		// CleanUp here runs only after SimulateBattle; when EndBattle is entered through
		// OnStateChange it has already cleaned up.
		if (hasToCleanUp)
		{
			CleanUp();
		}


	}
	/// <summary>
	/// Each damage becomes a hidden pop-up, spaced 0.5 s apart in unscaled time. Status effects
	/// (destroyed, cannot move, etc.) get an extra 0.5 s before them, then stack downward and stay
	/// on screen. Example at time 10 with Hull, Destroyed, Sails: Hull fires at 10, Destroyed at
	/// 11.0, Sails at 11.5.
	/// </summary>
	public void QueueDamageList(Vector3 damagePosition, List<SingleDamage> damages)
	{
		float time = Time.unscaledTime;
		int fleetDamage = 0;
		List<QueuedDamage> queued = new List<QueuedDamage>();
		foreach (SingleDamage dmg in damages)
		{
			GameObject damageValueObject = Object.Instantiate(damageValuePrefab, damageValuesContainer.transform);
			// Converts the world hit point to canvas units: screen point minus the canvas offset,
			// divided by the scale factor. The offset is read fresh here, while UpdateShipStatus
			// uses the value cached in Init.
			Vector2 screenPosition = (Vector2)CameraManager.CurrentCamera.WorldToScreenPoint(damagePosition) - GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;
			screenPosition /= canvasScaleFactor;

			Vector2 endPos = screenPosition;
			endPos.y += 100f;
			//damageValueController anzeige
			damageValueObject.GetComponent<DamageValue>().typeBackground.gameObject.SetActive(false);
			// Numeric damage fills s and status effects fill typeString; the type background is
			// shown only when typeString is set, so a pop-up shows one or the other.
			string s = string.Empty;
			string typeString = string.Empty;
			switch (dmg.type)
			{
				case SingleDamage.DamageType.Hull:
				case SingleDamage.DamageType.Sails:
				case SingleDamage.DamageType.Moral:
					s = dmg.damage.ToString();
					break;
				case SingleDamage.DamageType.Destroyed:
					typeString = LocalizationManager.instance.GetLocalizedValue("id_battle_ship_destroyed");
					break;
				case SingleDamage.DamageType.CanNotMove:
					typeString = LocalizationManager.instance.GetLocalizedValue("id_battle_ship_can_not_move");
					break;
				case SingleDamage.DamageType.CanNotShoot:
					typeString = LocalizationManager.instance.GetLocalizedValue("id_battle_ship_can_not_shoot");
					break;
				case SingleDamage.DamageType.Entered:
					typeString = LocalizationManager.instance.GetLocalizedValue("id_battle_ship_entered");
					break;
				case SingleDamage.DamageType.ShipSunk:
					typeString = LocalizationManager.instance.GetLocalizedValue("id_battle_ship_sunk");
					break;
			}
			damageValueObject.GetComponent<DamageValue>().text.text = s;
			damageValueObject.GetComponent<DamageValue>().typeText.text = typeString;
			if (typeString != string.Empty)
			{
				damageValueObject.GetComponent<DamageValue>().typeBackground.gameObject.SetActive(true);
			}
			DamageValue dmgValue = damageValueObject.GetComponent<DamageValue>();
			// Kept inactive until Update reaches its trigger time.
			damageValueObject.SetActive(false);
			dmgValue.imageHull.enabled = false;
			dmgValue.imageSails.enabled = false;
			dmgValue.imageMoral.enabled = false;
			if (dmg.type == SingleDamage.DamageType.Hull)
			{
				dmgValue.imageHull.enabled = true;
			}
			else if (dmg.type == SingleDamage.DamageType.Moral)
			{
				dmgValue.imageMoral.enabled = true;
			}
			else if (dmg.type == SingleDamage.DamageType.Sails)
			{
				dmgValue.imageSails.enabled = true;
			}
			switch (dmg.type)
			{
				case SingleDamage.DamageType.CanNotShoot:
				case SingleDamage.DamageType.CanNotMove:
				case SingleDamage.DamageType.Entered:
				case SingleDamage.DamageType.Destroyed:
				case SingleDamage.DamageType.ShipSunk:
					fleetDamage++;
					time += 0.5f;

					break;
			}
			QueuedDamage queuedDamage = new QueuedDamage();
			queuedDamage.triggerTime = time;
			queuedDamage.damage = dmgValue;
			queuedDamage.startPos = screenPosition;
			queuedDamage.endPos = endPos;
			queuedDamage.ship = dmg.ship;
			queuedDamage.damageType = dmg.type;
			queuedDamage.moveTime = 2.5f;
			queuedDamage.stayTime = 0f;
			queuedDamages.Add(queuedDamage);
			queued.Add(queuedDamage);
			time += 0.5f;
		}
		// Changing q here also changes the entries already in queuedDamages, since the foreach
		// cannot modify the iteration variable's fields unless QueuedDamage is a reference type.
		// The nth status pop-up (from 0) ends 40*n lower and moves n seconds faster: the first
		// ends 100 above the hit with 2.5 s, the second 60 above with 1.5 s.
		float horizontalOffset = 0f;
		float additionalOffset = 0f;
		foreach (QueuedDamage q in queued)
		{
			switch (q.damageType)
			{
				case SingleDamage.DamageType.CanNotShoot:
				case SingleDamage.DamageType.CanNotMove:
				case SingleDamage.DamageType.Entered:
				case SingleDamage.DamageType.Destroyed:
				case SingleDamage.DamageType.ShipSunk:
					q.stayTime = 2f;
					q.endPos.y -= horizontalOffset;
					q.moveTime += additionalOffset; additionalOffset--;
					horizontalOffset += 40;

					break;
			}
		}
	}

	public bool HasQueuedDamages()
	{
		return queuedDamages.Count > 0;
	}

	/// <summary>
	/// Takes the strategy value from a button. The knife is armed only if the state machine accepts
	/// the choice and the player is choosing, and never for value 4; the value is stored so
	/// ToggleStrategyButtons can find the button.
	/// </summary>
	public void SetStrategy(int strategy)
	{
		this.strategy = (BattleStrategy)strategy;
		if (stateMachine.SetStrategy((BattleStrategy)strategy))
		{
			if (stateMachine.CurrentCombatant.IsPlayer)
			{
				HighlightConfirmKnive(strategy != 4);
				lastSelectedPlayerStrategyButtonIndex = strategy;
			}
		}
	}
	/// <summary>
	/// Rebuilds button and knife state from the state machine's current state and the combatant's
	/// stored strategy, without the player clicking. A strategy of 0 leaves every button unlocked.
	/// </summary>
	public void InitUIFromStateMachine()
	{
		switch (stateMachine.CurrentState)
		{
			case BattleStateMachine.States.StrategyChoice:
				if (stateMachine.CurrentCombatant.IsPlayer)
				{
					if (stateMachine.CurrentCombatant.strategy != 0)
					{
						StyledButtonGroup buttonGroup = strategyButtons.GetComponent<StyledButtonGroup>();
						buttonGroup.LockButton((int)stateMachine.CurrentCombatant.strategy);
						buttonGroup.VisualizeButtonLock((int)stateMachine.CurrentCombatant.strategy);

						// For Regroup the knife is armed only once move actions exist; every other
						// strategy arms it immediately.
						if (stateMachine.CurrentCombatant.strategy != BattleStrategy.Regroup)
						{
							HighlightConfirmKnive(true);
							boardController.OnStrategyChosen(stateMachine.CurrentCombatant.strategy, false);
						}
						else
						{
							HighlightConfirmKnive(stateMachine.HasMoveActions());
							boardController.OnStrategyChosen(stateMachine.CurrentCombatant.strategy, true);
						}

					}
					lastSelectedPlayerStrategyButtonIndex = (int)stateMachine.CurrentCombatant.strategy;
				}
				break;
			case BattleStateMachine.States.Reaction: break;
			default:
				ToggleStrategyButtons(false);
				ShowEnemyStrategyButton(stateMachine.ReactingCombatant.IsPlayer);
				break;
		}

	}

	/// <summary>
	/// Runs when an init state ends: takes the knife from the board, makes one BoardShip entry per
	/// battle ship, spawns their bars and empties the log.
	/// </summary>
	void InitUI()
	{
		confirmKnife = boardController.confirmKnife;
		playKnifeSound = false;
		shipList = new List<BoardShip>();
		foreach (BattleShip ship in boardController.GetShipList())
		{
			shipList.Add(boardController.GetShipModel(ship).GetComponent<BoardShip>());
		}
		SpawnShipStatus();
		//clear battle log

		foreach (Transform child in fightLogContent.transform)
		{
			if (child != fightLogContent.transform)
				Destroy(child.gameObject);
		}

		fightLogOpen = false;
		lastAddedFightLogEntry = null;
		UpdateFightLogSize(false);

	}
	/// <summary>
	/// Builds keys such as id_battleState_StrategyChoice_Player_Title. In Reaction the suffix is
	/// flipped, because the side reacting is the one opposite the current combatant.
	/// </summary>
	void SetCurrentState(BattleStateMachine.States state, Combatant currentCombatant)
	{
		string player;
		if (state == BattleStateMachine.States.Reaction)
		{
			player = currentCombatant.IsPlayer ? "_Enemy" : "_Player";
		}
		else
		{
			player = currentCombatant.IsPlayer ? "_Player" : "_Enemy";
		}
		string localizationString = "id_battleState_" + state.ToString() + player;
		currentBattleStateTitle.text = LocalizationManager.instance.GetLocalizedValue(localizationString + "_Title");
		currentBattleStateText.text = LocalizationManager.instance.GetLocalizedValue(localizationString + "_Desc");
	}
	/// <summary>
	/// Enables each button only if enable is true and its strategy is both available and
	/// selectable, and sets tooltips. The tooltip key arrays hold five entries, so button i uses
	/// entry i and at most five buttons are expected.
	/// </summary>
	public void ToggleStrategyButtons(bool enable)
	{
		string[] locaKeysEnable = new string[] { "id_tooltip_battle_strategy_maximum_damage", "id_tooltip_battle_strategy_enter_freighters", "id_tooltip_battle_strategy_protection", "id_tooltip_battle_strategy_sacrifice_transporters", "id_tooltip_battle_strategy_flee" };
		string[] locaKeysDissable = new string[] { "id_tooltip_battle_strategy_maximum_damage_off", "id_tooltip_battle_strategy_enter_freighters_off", "id_tooltip_battle_strategy_protection_off", "id_tooltip_battle_strategy_sacrifice_transporters_off", "id_tooltip_battle_strategy_flee_off" };

		if (enable)
		{
			strategyButtons.GetComponent<StyledButtonGroup>().LockButton(-1);
		}
		for (int i = 0; i < buttons.Length; i++)
		{
			bool available = stateMachine.IsStrategyAvailable((BattleStrategy)(i + 1));
			bool canStrategyBeSelected = stateMachine.CanStrategyBeSelected((BattleStrategy)(i + 1));
			// The player's last chosen button is disabled without a visual change, so it still
			// looks selected while the enemy acts.
			if (i == lastSelectedPlayerStrategyButtonIndex - 1)
			{
				if (!enable)
				{
					buttons[i].SetActiveNoVisualChange(enable && available && canStrategyBeSelected);
				}
				else
				{
					buttons[i].SetActive(enable && available && canStrategyBeSelected);
				}
			}
			else
			{
				buttons[i].SetActive(enable && available && canStrategyBeSelected);
			}
			if (available)
			{
				buttons[i].transform.parent.gameObject.GetComponent<TooltipTrigger>().SetNewKey(canStrategyBeSelected ? locaKeysEnable[i] : locaKeysDissable[i]);
			}
			else
			{
				buttons[i].transform.parent.gameObject.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_strategy_not_available_opponent_flees");
			}
		}
		// Once the player has chosen Flee, every tooltip is replaced by the player-fleeing
		// message, overwriting the keys set above.
		if (strategy == BattleStrategy.Flee)
		{
			Debug.Log("Player is fleeing change button text");
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].transform.parent.gameObject.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_strategy_not_available_player_flees");
			}
		}
	}

	/// <summary>
	/// The selected knife in GameController works as the confirm's enabled flag: ConfirmKnifeClick
	/// acts only when it is set, and the tooltip follows the same state.
	/// </summary>
	public void HighlightConfirmKnive(bool enable)
	{
		GameController.instance.currentlySelectedKnife = enable ? confirmKnife : null;
		confirmKnife.GetComponent<TooltipTrigger>().enabled = enable;
	}
	void SetKnifePos(Transform position, bool highlightAtEnd)
	{
		confirmKnife.GetComponent<ConfirmKnife>().MoveToPosition(position.position, highlightAtEnd, playKnifeSound);
		playKnifeSound = true;
	}
	/// <summary>
	/// In StrategyChoice a click also needs a locked strategy button; with none it returns after
	/// the click sound and confirms nothing. In other states besides Reaction the click only plays
	/// the sound.
	/// </summary>
	public void ConfirmKnifeClick()
	{
		if (GameController.instance.currentlySelectedKnife != null)
		{
			SoundManager.instance.PlaySound("UI_click_button", false);
			if (stateMachine.CurrentState == BattleStateMachine.States.StrategyChoice)
			{
				StyledButtonGroup buttonGroup = strategyButtons.GetComponent<StyledButtonGroup>();
				if (buttonGroup.GetLockedButton() == -1)
				{
					return;
				}
				stateMachine.ConfirmStrategy();
			}
			else if (stateMachine.CurrentState == BattleStateMachine.States.Reaction)
			{
				stateMachine.ConfirmReaction();
			}
		}
		else
		{
			SoundManager.instance.PlaySound("UI_click_inactive_button", false);
		}
	}

	public void OnExtrudeFighlogClicked()
	{
		fightLogOpen = !fightLogOpen;
		UpdateFightLogSize(true);
	}
	/// <summary>
	/// New entries go in as first sibling, so the newest line is on top, where the collapsed view
	/// scrolls to. Parenting with worldPositionStays false keeps the prefab's local layout.
	/// </summary>
	public void AddFightLogEntry(string entry)
	{
		GameObject newEntry = Instantiate(fightLogEntryPrefab);
		newEntry.GetComponent<Text>().text = entry;
		newEntry.GetComponent<RectTransform>().SetParent(fightLogContent.transform, false);
		newEntry.GetComponent<RectTransform>().SetAsFirstSibling();
		lastAddedFightLogEntry = newEntry;
		updatesTillFightLogSizeUpdate = 4;
	}
	/// <summary>
	/// Open height is 550. Collapsed height is 65 with no entries, or 92 plus the newest entry's
	/// height, e.g. a 30-unit entry gives 122. Scrolling and the scrollbar are enabled only when
	/// open, and collapsing scrolls back to the top.
	/// </summary>
	void UpdateFightLogSize(bool animated)
	{
		float height = 550f;
		if (!fightLogOpen)
		{
			height = 65f;
			if (lastAddedFightLogEntry != null)
			{
				height = 92f;
				height += lastAddedFightLogEntry.GetComponent<RectTransform>().rect.height;
			}
			scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
		}

		scrollBarBattleLog.SetActive(fightLogOpen);
		scrollView.GetComponent<ScrollRect>().vertical = fightLogOpen;
		scrollView.GetComponent<ScrollRect>().verticalScrollbar = fightLogOpen ? scrollBarBattleLog.GetComponent<Scrollbar>() : null;
		battleLog.GetComponent<RectTransform>().sizeDelta = new Vector2(314, height);
	}
	/// <summary>
	/// Places each bar at its ship's status anchor in screen space. Later frames position it by
	/// anchoredPosition in UpdateShipStatus, which uses canvas units.
	/// </summary>
	void SpawnShipStatus()
	{
		shipStatusList.Clear();
		foreach (BoardShip ship in shipList)
		{
			Vector3 screenPosition = CameraManager.CurrentCamera.WorldToScreenPoint(ship.statusPosition.transform.position);
			GameObject statusObject = Instantiate(shipStatusPrefab, shipStatusContainer.transform);
			statusObject.transform.position = screenPosition;
			ShipStatus shipStatus = statusObject.GetComponent<ShipStatus>();
			shipStatus.ShipReference = ship.associatedBattleShip;
			shipStatus.StatusPosition = ship.statusPosition.transform;
			shipStatusList.Add(shipStatus);
		}
	}
	/// <summary>
	/// Moves each bar to follow its ship's anchor every frame. A destroyed bar or missing anchor
	/// ends the whole pass for that frame, so bars after it in the list stay where they were.
	/// </summary>
	void UpdateShipStatus()
	{
		foreach (ShipStatus status in shipStatusList)
		{
			if (status == null) return;
			if (status.StatusPosition == null) return;
			RectTransform rect = status.rect;
			Vector2 pos = CameraManager.CurrentCamera.WorldToScreenPoint(status.StatusPosition.position);
			pos -= uiPosition;
			pos /= canvasScaleFactor;
			rect.anchoredPosition = pos;
		}
	}
	/// <summary>
	/// Closes the result window, hands the battle back to BattleManager, hides this UI and pops the
	/// status bar speed.
	/// </summary>
	public void OnResultWindowConfirm()
	{
		battleResultWindow.gameObject.SetActive(false);
		BattleManager.instance.EndBattle(stateMachine.battleInfo, stateMachine);
		gameObject.SetActive(false);
		StatusBar.instance.PopSpeed();
	}
	/// <summary>
	/// Destroys every status bar, clears both ship lists and unlocks all strategy buttons. It also
	/// clears hasToCleanUp, so ShowResultScreen will not run it again until SimulateBattle is used.
	/// </summary>
	void CleanUp()
	{
		hasToCleanUp = false;
		foreach (ShipStatus status in shipStatusList)
		{
			Destroy(status.gameObject);
		}
		shipList.Clear();
		shipStatusList.Clear();
		foreach (StyledButton button in buttons)
		{
			button.Unlock();
		}
	}
}
