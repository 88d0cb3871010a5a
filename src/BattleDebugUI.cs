/*
 * Drives the battle strategy selection widgets. SetStrategy shows one strategy image and forwards
 * the chosen BattleStrategy to the state machine. ConfirmStrategy sends a confirmation that
 * depends on whether the machine is in StrategyChoice or Reaction, and OnStateChange re-arms
 * confirming when a phase begins. playerCanConfirm and the confirmKnife's layer and position are
 * the shared state that gates this flow. The BattleUI reference is fetched in Start, so
 * ConfirmStrategy must not run before Start; stateMachine is never assigned in this class.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleDebugUI : MonoBehaviour 
{
		[HideInInspector]
		public BattleStateMachine stateMachine;

		[Header("StrategyChoice")]
		public Text attackerStrategyText;
		public Text defenderStrategyText;
		public GameObject confirmKnife;
		public Transform confirmPosPlayer;
		public Transform confirmPosEnemy;
		BattleStrategy strategy;
		public GameObject[] strategyImages;
		BattleUI ui;

		bool playerCanConfirm = true;

		void Start()
		{
				ui = GameController.instance.ui.battleUI;
		}

		public void SetStrategies(string attackerStrategy, string defenderStrategy)
		{
		}


		public void ConfirmStrategy()
		{
				// The selection is read from BattleUI's strategy, not from this class's own
				// strategy field. The method returns early when nothing is picked or when a
				// StrategyChoice confirmation has already been made.
				if (ui.strategy == BattleStrategy.None || !playerCanConfirm)
				{
						return;
				}

				if (stateMachine.CurrentState == BattleStateMachine.States.StrategyChoice)
				{
						confirmKnife.layer = 0;
						stateMachine.ConfirmStrategy();
						// After a choice is confirmed, the knife moves to the enemy side and
						// playerCanConfirm blocks further confirmations until
						// EnableStrategyButtons resets it.
						confirmKnife.transform.position = confirmPosEnemy.position;
						playerCanConfirm = false;

				}
				else if (stateMachine.CurrentState == BattleStateMachine.States.Reaction)
				{
						// In Reaction, playerCanConfirm stays set; the strategy buttons are hidden
						// instead.
						confirmKnife.layer = 0;
						ui.ToggleStrategyButtons(false);
						stateMachine.ConfirmReaction();
				}


		}

		public void SetStrategy(int id)
		{
				// Every image is hidden first so only the chosen one stays visible. id indexes
				// strategyImages directly, so an out-of-range id throws before the switch.
				foreach (GameObject strategyImage in strategyImages)
				{
						strategyImage.SetActive(false);
				}

				strategyImages[id].SetActive(true);

				// Ids 0 to 4 map to strategies in order, e.g. id 2 selects Regroup. Any other
				// in-range id yields None, which is still passed to the state machine.
				switch (id)
				{
						case 0:
								strategy = BattleStrategy.Protection;
								break;
						case 1:
								strategy = BattleStrategy.Flee;
								break;
						case 2:
								strategy = BattleStrategy.Regroup;
								break;
						case 3:
								strategy = BattleStrategy.EnterFreighters;
								break;
						case 4:
								strategy = BattleStrategy.MaximumDamage;
								break;
						default:
								strategy = BattleStrategy.None;
								break;

				}

				// Selecting a strategy puts the knife on layer 10; confirming it, or the player's
				// StrategyChoice phase starting, puts it back on layer 0.
				confirmKnife.layer = 10;
				stateMachine.SetStrategy(strategy);
		}


		public void EnableStrategyButtons()
		{
				confirmKnife.transform.position = confirmPosPlayer.position;
				playerCanConfirm = true;
		}

		public void OnStateChange(BattleStateMachine.States newState, Combatant activeCombatant)
		{
				// StrategyChoice re-enables confirming only on the player's turn. Reaction
				// re-enables it only when the active combatant is not the player.
				if (newState == BattleStateMachine.States.StrategyChoice)
				{
						if (activeCombatant.IsPlayer)
						{
								EnableStrategyButtons();
								confirmKnife.layer = 0;
						}

				}
				else if (newState == BattleStateMachine.States.Reaction)
				{
						if (!activeCombatant.IsPlayer)
						{
								confirmKnife.layer = 10;
								EnableStrategyButtons();
						}


				}
		}
}
