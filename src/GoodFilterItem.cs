/*
 * Toggle row for a single good. Init labels it with the localized good name and reads its state
 * from the map filter. A click adds or removes the good, refreshes towns and resyncs all rows so
 * the category and quality toggles stay consistent.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoodFilterItem : MonoBehaviour, IFilterListItemType
{
    public Text goodText;
    public goodId good;
    public Toggle toggle;
    private bool ignoreToggleCallback;

    public void Init(goodId good)
    {
        this.good = good;
        this.goodText.text = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[good].mGoodNameID);
        UpdateToggle();
    }

    public void OnToggleCliked()
    {
        if (ignoreToggleCallback)
            return;

        if (toggle.isOn)
        {
            GameController.instance.ui.mapFilter.AddGoodToFilter(good);
        }
        else
        {
            GameController.instance.ui.mapFilter.RemoveGoodIdFromFilter(good);
        }
        
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
        GameController.instance.ui.filterWindow.UpdateAllToggles();
    }

    public void UpdateToggle()
    {
        // The flag keeps OnToggleCliked from treating the assignment below as a user click.
        ignoreToggleCallback = true;
        toggle.isOn = GameController.instance.ui.mapFilter.IsGoodInFilter(good); ;
        ignoreToggleCallback = false;
    }
}
