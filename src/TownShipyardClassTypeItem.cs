/*
 * Header row for the shipyard offer list, labelled with either a ship class or a ship type.
 * Whichever Init method ran last sets the help key that ShowHelp opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownShipyardClassTypeItem : MonoBehaviour
{
    public Text nameField;
    public string helpTextKey;
    
    public void InitClass(BattleShipType shipClass)
    {

        nameField.text = LocalizationDictionaryHelper.LocalizeBattleShipType(shipClass);
        helpTextKey = LocalizationDictionaryHelper.GetBattleShipTypeHelpKey(shipClass);
    }

    public void InitType(ShipType shipType)
    {
        nameField.text = LocalizationDictionaryHelper.LocalizeShipType(shipType);
        helpTextKey = LocalizationDictionaryHelper.GetShipTypeHelpKey(shipType);
    }

    public void ShowHelp()
    {
        GameController.instance.ui.townMenuController.ShowHelpText(helpTextKey);
    }
}
