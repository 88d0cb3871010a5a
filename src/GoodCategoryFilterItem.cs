/*
 * Toggle row for one goods category, bound to one row of the category-by-quality goods array. It
 * reads as on only when every good in that row is in the map filter, and pressing it adds or
 * removes all of them. Init must run before UpdateToggle or OnTogglePressed, since both read the
 * stored array and index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GoodCategoryFilterItem : MonoBehaviour, IFilterListItemType
{
    public Toggle toggle;
    public Text categoryText;
    private List<Good>[,] allGoods;
    private int index;
    private bool ignoreToggleCallback;

    public void Init(goodCategory category, List<Good>[,] allGoods, int index)
    {
        categoryText.text = LocalizationDictionaryHelper.LocalizeGoodCategory(category);
        this.allGoods = allGoods;
        this.index = index;
        UpdateToggle();
    }

    public void UpdateToggle()
    {
        // Starts true, so a category with no goods in any quality shows as on; the first good
        // missing from the filter ends both loops.
        bool isInFilter = true;

        for (int i = 0; i < allGoods.GetLength(1); i++)
        {
            foreach (Good good in allGoods[index, i])
            {
                if (!GameController.instance.ui.mapFilter.IsGoodInFilter((goodId)good.mID))
                {
                    isInFilter = false;
                    break;
                }
            }

            if (!isInFilter)
                break;
        }

        // The flag makes OnTogglePressed ignore the event raised by this programmatic assignment.
        ignoreToggleCallback = true;
        toggle.isOn = isInFilter;
        ignoreToggleCallback = false;
    }

    public void OnTogglePressed()
    {
        if (ignoreToggleCallback)
            return;

        for (int i = 0; i < allGoods.GetLength(1); i++)
        {
            foreach (Good good in allGoods[index, i])
            {
                if (toggle.isOn)
                {
                    GameController.instance.ui.mapFilter.AddGoodToFilter((goodId)good.mID);
                }
                else
                {
                    GameController.instance.ui.mapFilter.RemoveGoodIdFromFilter((goodId)good.mID);
                }
            }
        }

        // Refreshing all window toggles lets the matching quality and single-good rows follow this
        // bulk change.
        GameController.instance.ui.filterWindow.UpdateAllToggles();
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
    }
}
