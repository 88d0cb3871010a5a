/*
 * Pages through captured battle ships one at a time. Setting Loot goes back to the first entry,
 * each arrow click moves the index by one, and SetLootIndex shows that ship and hides any arrow
 * that would step past either end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LootItem : MonoBehaviour
{
	[SerializeField]
	private BattleResultShipIcon visualizedShip;
    [SerializeField]
    private StyledButton buttonLeft;
    [SerializeField]
    private StyledButton buttonRight;
    private List<BattleShip> loot;
    private int currentLootIndex;

	#region public

	public List<BattleShip> Loot { get { return loot; } set { loot = value; SetLootIndex(0); } }

    public void OnLeftClick()
    {
        SetLootIndex(currentLootIndex - 1);
    }

    public void OnRightClick()
    {
        SetLootIndex(currentLootIndex + 1);
    }

    #endregion

    #region private

    /// <summary>
    /// With 3 ships, index 0 hides the left arrow and index 2 hides the right one (2 &gt;= 3 - 1).
    /// A single ship hides both arrows, and an empty list shows no ship and hides both.
    /// </summary>
    private void SetLootIndex (int index)
    {
        currentLootIndex = index;
        if (currentLootIndex < loot.Count)
        {
            visualizedShip.Ship = loot[currentLootIndex];
        }
        buttonLeft.SetActive(true);
        buttonRight.SetActive(true);
        if (index == 0)
        {
            buttonLeft.SetActive(false);
        }
        if (index >= loot.Count - 1)
        {
            buttonRight.SetActive(false);
        }
    }

    #endregion
}
