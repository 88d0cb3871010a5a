/*
 * Shows the repair, cannon and sale state of one selected ship and runs those actions through the
 * current town. SetData stores the ship and refreshes every section. Each action method calls the
 * town and then SetData again, so prices, sliders and button states follow the changed ship.
 * Selling instead clears the supplies panel's convoy, sells the ship and has the shipyard menu
 * rebuild its convoy list, which re-selects a ship through the menu when one remains.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownShipyardRepairItem : MonoBehaviour
{
    public Text shipName;
    public Text equipPrice;
    public Text repairPriceSails;
    public Text repairPriceHull;

    public StyledButton repairButtonSails;
    public StyledButton repairButtonHull;
    public StyledButton equipButton;

    public TooltipTrigger tooltipBuyCannons;

    public Text equipStatus;

    public Slider sailValue;
    public Text sailValueText;
    public Slider hullValue;
    public Text hullValueText;

    public Text sellPriceText;
    public Text sellPriceHoverText;
    public StyledButton sellButton;


    Ship ship;
    /// <summary>
    /// A null ship resets the equip fields and disables the repair and sell buttons; their other widgets keep their old values.
    /// </summary>
    public void SetData(Ship _ship)
    {
        ship = _ship;
        if (ship == null)
        {
            equipButton.SetActive(false);
            repairButtonSails.SetActive(false);
            repairButtonHull.SetActive(false);
            sellButton.SetActive(false);
            equipStatus.text = "-/-";
            equipPrice.text = "-/-";
        }
        else
        {
            
            // Each update reads the town's prices for this ship and the controlled player's money,
            // so calling SetData again after an action is what refreshes the buttons.
            UpdateRepairData();
            UpdateEquipData();
            UpdateSellData();
            // Also refreshes the ship window and the harbor's ship model display for this ship.
            ShipMenu.instance.UpdateWindow();
            GameController.instance.ui.shipModelTextureDisplayHarbor.DisplayShipTexture(ship, false);
        }
    }

    public void RepairShip()
    {
        GameController.instance.ui.townMenuController.CurrentTown.RepairShip(GameController.instance.ControlledPlayer,ship);
        // Re-running SetData after the town call updates prices, sliders and button states from
        // the changed ship; the other actions below follow the same pattern.
        SetData(ship);
    }

    public void RepairShipSails()
    {
        GameController.instance.ui.townMenuController.CurrentTown.RepairShipSails(GameController.instance.ControlledPlayer, ship);
        SetData(ship);
    }

    public void RepairShipHull()
    {
        GameController.instance.ui.townMenuController.CurrentTown.RepairShipHull(GameController.instance.ControlledPlayer, ship);
        SetData(ship);
    }

    public void EquipShip()
    {
        GameController.instance.ui.townMenuController.CurrentTown.EquipShip(GameController.instance.ControlledPlayer,ship);
        SetData(ship);
    }

    public void ConfirmSellShip()
    {
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
		// The quoted price is the town's sell price at the moment the popup opens.
		dict.AddKeyForValue (GameController.instance.ui.currentTown.GetTownSpecificSellPriceForShip(ship) , DictionaryValueIndex.First);
		dict.AddKeyForString (ship.mName, DictionaryValueIndex.First);
		string text = dict.Replace ("id_ui_confirm_sell_ship");
        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(text,SellShip);
    }

    private void SellShip()
    {
        // Clearing the supplies panel's convoy first makes it show its empty state, because its
        // setter always refreshes on null. RefreshConvoyList below then assigns whatever convoy
        // remains.
        GameController.instance.ui.townMenuController.shipyardMenu.suppliesSettings.currentConvoy = null;
        GameController.instance.ui.currentTown.SellShip(ship);
        GameController.instance.ui.townMenuController.UpdateWindow();
        GameController.instance.ui.townMenuController.shipyardMenu.RefreshConvoyList();
    }

    private void UpdateRepairData()
    {
        // Both repair prices are fetched up front and compared with the player's money below.
        int repairPriceSailsValue = GameController.instance.ui.currentTown.GetTownSpecificRepairPriceSails(ship);
        int repairPriceHullValue = GameController.instance.ui.currentTown.GetTownSpecificRepairPriceHull(ship);
        shipName.text = ship.mName;
        // Shows installed over maximum cannons, for example 6/10.
        equipStatus.text = ship.shipData.cannons + "/" + ship.shipData.maxCannons;
        
        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
        dict.AddKeyForValue (ship.shipData.sails, DictionaryValueIndex.First);
		dict.AddKeyForValue (ship.shipData.maxSails, DictionaryValueIndex.Second);
        sailValueText.text = dict.Replace ("id_value_of_total");

        // Slider ranges run from 0 to the maximum, so a ship at 30 of 50 sails shows the slider at
        // 60%.
        sailValue.maxValue = (float)ship.shipData.maxSails;
        sailValue.minValue = 0;
        sailValue.value = (float)ship.shipData.sails;


        dict = new LocalizationDictionaryHelper ();
        dict.AddKeyForValue (ship.shipData.hull, DictionaryValueIndex.First);
        dict.AddKeyForValue (ship.shipData.maxHull, DictionaryValueIndex.Second);
        hullValueText.text = dict.Replace ("id_value_of_total");

        hullValue.maxValue = (float)ship.shipData.maxHull;
        hullValue.minValue = 0;
        hullValue.value = (float)ship.shipData.hull;

        // A section's repair button is enabled only when that part is damaged and the player can
        // pay its price. At full value the price text is replaced by the maximum-reached message.
        if (ship.shipData.sails < ship.shipData.maxSails)
        {
            dict = new LocalizationDictionaryHelper ();
            dict.AddKeyForValue (repairPriceSailsValue, DictionaryValueIndex.First);
            repairPriceSails.text = dict.Replace ("id_ui_price");
            if (GameController.instance.ControlledPlayer.Money < repairPriceSailsValue)
            {
                repairButtonSails.SetActive(false);
                repairButtonSails.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_not_enough_money");
            }
            else
            {
                repairButtonSails.SetActive(true);
                repairButtonSails.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_tooltip_repair_sails");
            }
        }
        else
        {
            repairButtonSails.SetActive(false);
            repairPriceSails.text = LocalizationManager.instance.GetLocalizedValue("id_ui_hull_sail_max");
            repairButtonSails.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_hull_sail_max");
        }
        if (ship.shipData.hull < ship.shipData.maxHull)
        {
            dict = new LocalizationDictionaryHelper ();
            dict.AddKeyForValue (repairPriceHullValue, DictionaryValueIndex.First);
            repairPriceHull.text = dict.Replace ("id_ui_price");
            if (GameController.instance.ControlledPlayer.Money < repairPriceHullValue)
            {
                repairButtonHull.SetActive(false);
                repairButtonHull.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_not_enough_money");
            }
            else
            {

                repairButtonHull.SetActive(true);
                repairButtonHull.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_tooltip_repair_hull");
            }
        }
        else
        {
            repairButtonHull.SetActive(false);
            repairPriceHull.text = LocalizationManager.instance.GetLocalizedValue("id_ui_hull_sail_max");
            repairButtonHull.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_hull_sail_max");
        }

    }

    private void UpdateEquipData()
    {
        // Cannons can be bought only while below the maximum. The label shows the package size and
        // price, and the button is disabled again if that price exceeds the player's money.
        if (ship.shipData.cannons < ship.shipData.maxCannons)
        {
            equipButton.SetActive(true);
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
            dict.AddKeyForValue (GameController.instance.ui.currentTown.GetTownSpecificNumCannonsInPackage(ship), DictionaryValueIndex.First);
            dict.AddKeyForValue (GameController.instance.ui.currentTown.GetTownSpecificPriceForCannonPackage(ship), DictionaryValueIndex.Second);
            equipPrice.text = dict.Replace ("id_ui_amount_for_price");
            if (GameController.instance.ControlledPlayer.Money < GameController.instance.ui.currentTown.GetTownSpecificPriceForCannonPackage(ship))
            {
                equipButton.SetActive(false);
                tooltipBuyCannons.SetAndDisplayNewKey("id_ui_not_enough_money");
            }
            else
            {
                equipButton.SetActive(true);
                tooltipBuyCannons.SetAndDisplayNewKey("id_ui_tooltip_buy_cannons");
            }
        }
        else
        {
            equipButton.SetActive(false);
            equipPrice.text = LocalizationManager.instance.GetLocalizedValue("id_ui_cannons_max");
            tooltipBuyCannons.SetAndDisplayNewKey("id_ui_cannons_max");
        }
    }


    private void UpdateSellData()
    {
		// The same price text fills both the label and its hover version.
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
		dict.AddKeyForValue (GameController.instance.ui.currentTown.GetTownSpecificSellPriceForShip(ship) , DictionaryValueIndex.First);
		sellPriceText.text = dict.Replace ("id_ui_price");
		sellPriceHoverText.text = dict.Replace ("id_ui_price");
        // Only a ship with empty storage can be sold; otherwise the button is disabled and shows a
        // cargo tooltip.
        if (ship.storage.Empty)
        {
            sellButton.SetActive(true);
            sellButton.GetComponent<TooltipTrigger> ().SetAndDisplayNewKey ("id_ui_sell_ship");
        }
        else
        {
            sellButton.SetActive(false);
            sellButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_cannot_sell_ship_cargo");
        }
    }
}
