/*
 * One row of the town drop-down: it shows the town's localized name and passes the town to
 * OnSelectItem on click. Assigning null keeps the previous label.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownDropDownItem : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    private Text townNameText;
    public delegate void OnClick(Town town);
    public OnClick OnSelectItem;

    private Town town;

    public Town Town
    {
        get { return town; }
        set
        {
            if (value != null)
            {
                townNameText.text = LocalizationManager.instance.GetLocalizedValue(value.name);
            }
            town = value;
        }
    }

    public void OnItemClick()
    {
        if (OnSelectItem != null)
        {
            OnSelectItem(town);
        }
    }
}
