/*
 * Shows a town's localized name as a clickable row and passes the town stored by SetTown to the
 * attached onClick handler.
 */
using UnityEngine.UI;
using UnityEngine;

public class TownListItemSmall : MonoBehaviour
{
    [SerializeField]
    Text townNameText;

    public delegate void OnItemClick(Town town);
    public OnItemClick onClick;

    Town town;

    public void SetTown(Town town)
    {
        this.town = town;
        townNameText.text = LocalizationManager.instance.GetLocalizedValue(town.townID);
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(town);
        }
    }
}
