/*
 * Toggle row for one quality level within a category, working on the goods list it was given. It
 * is on only when every good in the list is in the map filter, and pressing it adds or removes
 * them all, then resyncs the window's toggles and refreshes towns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GoodQualityFilterItem : MonoBehaviour, IFilterListItemType
{
    public Toggle toggle;
    public Text qualityText;
    private List<Good> allGoods;
    private bool ignoreToggleCallback;

    public void Init(goodQuality quality, List<Good> allGoods)
    {
        this.allGoods = allGoods;
        qualityText.text = LocalizationDictionaryHelper.LocalizeGoodQuality(quality);
        UpdateToggle();
    }

    public void UpdateToggle()
    {
        // An empty list leaves this true, so the toggle shows as on.
        bool isInFilter = true;

        foreach(Good good in allGoods)
        {
            if (!GameController.instance.ui.mapFilter.IsGoodInFilter((goodId)good.mID))
            {
                isInFilter = false;
                break;
            }
        }

        // The flag makes OnTogglePressed ignore the event raised by this assignment.
        ignoreToggleCallback = true;
        toggle.isOn = isInFilter;
        ignoreToggleCallback = false;
    }

    public void OnTogglePressed()
    {
        if (ignoreToggleCallback)
            return;

        foreach (Good good in allGoods)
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

        GameController.instance.ui.filterWindow.UpdateAllToggles();
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
    }
}
