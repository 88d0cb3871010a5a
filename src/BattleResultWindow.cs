/*
 * Builds the battle result window. Setting PlayerCombatant or OpponentCombatant to a non-null
 * value assigns that side's captain portrait and rebuilds its ship icons from the combatant's
 * convoy; the opponent setter also adds a loot entry. Setting null only stores the field and
 * leaves the earlier icons in place. Each rebuild destroys the container's existing children, then
 * instantiates one BattleResultShipIcon per ship.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleResultWindow : MonoBehaviour
{
		[Header("Prefabs")]
		[SerializeField]
		private GameObject shipIconPrefab;
		
		[Header("UI Components")]
		public Text battleResultText;
		[SerializeField]
		private ResultPlayerImage playerCaptain;
		[SerializeField]
		private ResultPlayerImage opponentCaptain;

		[SerializeField]
		private GameObject playerShipsContainer;
		[SerializeField]
		private GameObject oppoenentShipsContainer;
		[SerializeField]
		private GameObject lootItemPrefab;
		
		private Combatant _playerCombatant;
		private Combatant _opponentCombatant;
		
		
		public Combatant PlayerCombatant
		{
				get
				{
						return _playerCombatant;
				}
				set
				{
						_playerCombatant = value;
						if(_playerCombatant != null)
						{
							playerCaptain.Captain = value;
								ShowPlayerShips();
						}
				}
		}
		
		public Combatant OpponentCombatant
		{
				get
				{
						return _opponentCombatant;
				}
				set
				{
						_opponentCombatant = value;
						if(_opponentCombatant != null)
						{
							opponentCaptain.Captain = value;
								ShowOpponentShips();
								ShowLoot();
						}
				}
		}

		private void ShowPlayerShips()
		{
				// Unity's Destroy is deferred to the end of the frame, so the old icons sit beside
				// the new ones until then.
				foreach (Transform child in playerShipsContainer.transform)
				{
						if (child != playerShipsContainer.transform)
								Destroy(child.gameObject);
				}
				// One icon is created per shipList entry and fed that ship's battleShip.
				foreach (var ship in _playerCombatant.convoy.shipList)
				{
						GameObject iconObj = Instantiate(shipIconPrefab, playerShipsContainer.transform) as GameObject;
						BattleResultShipIcon icon = iconObj.GetComponent<BattleResultShipIcon>();
						icon.Ship = ship.battleShip;
				}
		}

		private void ShowOpponentShips()
		{
				foreach (Transform child in oppoenentShipsContainer.transform)
				{
						if (child != oppoenentShipsContainer.transform)
								Destroy(child.gameObject);
				}
				foreach (var ship in _opponentCombatant.convoy.shipList)
				{
						GameObject iconObj = Instantiate(shipIconPrefab, oppoenentShipsContainer.transform) as GameObject;
						BattleResultShipIcon icon = iconObj.GetComponent<BattleResultShipIcon>();
						icon.Ship = ship.battleShip;
				}
		}

		private void ShowLoot()
		{
				// Loot goes into the player's container and only appears when the opponent has
				// entered ships. Because ShowPlayerShips clears that container, PlayerCombatant
				// must be set before OpponentCombatant or the loot item is destroyed.
				if (_opponentCombatant.enteredShips.Count > 0)
				{
						GameObject lootObj = Instantiate(lootItemPrefab, playerShipsContainer.transform) as GameObject;
						LootItem lootItem = lootObj.GetComponent<LootItem>();
						lootItem.Loot = _opponentCombatant.enteredShips;
				}
		}
}
