/*
 * Shows one ship offer as a buy row with an icon, localized name and price, a buy button and a
 * tooltip listing the ship type's stats. The button is enabled only when the caller allows it and
 * the trader can pay. ConfirmBuy opens a confirmation popup whose callback hands this row to the
 * shipyard menu's BuyShipPlayer, which reads the offer stored here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class TownShipyardBuyItem : ListItem
{
    public Image icon;
    public Text shipName;
    public Text price;
    public StyledButton buyButton;

    public TooltipTrigger tooltip;

    [HideInInspector]
    public ShipOffer offer;

    public GameObject allContent;
    public void SetData(ShipOffer _offer, PlayerTrader _trader, bool active)
    {
        offer = _offer;
        // The sprite array is indexed by the ship type's enum value, so it needs an entry at each
        // type's position.
        icon.sprite = SpriteManager.instance.buyShipTypeSprites[(int)offer.type];
        shipName.text = LocalizationDictionaryHelper.LocalizeShipType(offer.type);
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
		dict.AddKeyForValue (offer.price, DictionaryValueIndex.First);
		price.text = dict.Replace ("id_ui_price");

        // The caller's flag is kept only if the trader's money covers the price. Otherwise the
        // button is disabled and its tooltip explains why: either lack of money or no trader in
        // the harbor.
        if (active)
        {
            if (_trader.Money < _offer.price)
            {
                active = false;
                buyButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_not_enough_money");
            }
            else
            {
                active = true;
                buyButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_buy_ship");
            }
        }
        else
        {
            buyButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_no_trader_in_harbor");
        }
        buyButton.SetActive(active);

        // Tooltip stats come from the ship type table rather than the offer, so every offer of one
        // type shows the same values.
        ShipData data = GameController.instance.mShipTypesList[offer.type];
        string tooltipValue = LocalizationManager.instance.GetLocalizedValue("id_ui_weight")+": " + data.maxStorageWeight + "\n";
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_ui_volume")+": " + data.maxStorageVolume + "\n";
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_speedbonus") + data.speed + "\n";
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_armament")+": " + data.cannons + "/" + data.maxCannons + "\n";
        tooltipValue +=LocalizationManager.instance.GetLocalizedValue("id_ammunition") + ": ";
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_ammo_cannonballs");
        // Mixed ammo types show a 50% share after the cannonball label, and pure cannonball shows
        // 100%.
        switch (data.ammoType)
        {
            case AmmoType.Shrapnel: tooltipValue += " (50%)/"; tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_ammo_shrapnel") + " (50%)\n";
                break;
            case AmmoType.Chains: tooltipValue += " (50%)/"; 
                tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_ammo_shrapnel") + " (50%)\n";
                break;
            case AmmoType.Cannonball: tooltipValue += " (100%)\n";
                break;
        }
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_attackbonus") + data.attack + " (" + LocalizationManager.instance.GetLocalizedValue("id_ui_baseattack") + ")\n";
        tooltipValue += LocalizationManager.instance.GetLocalizedValue("id_tooltip_provision_storage_size")+": " + data.supplySpace + "\n";

		LocalizationDictionaryHelper dict2 = new LocalizationDictionaryHelper ();
		// Consumption is shown per 30 days, rounded to one decimal; for example, 0.25 per day
		// gives 7.5.
		dict2.AddKeyForString (Math.Round (data.numSupplyNeededPerDay * 30, 1).ToString (), DictionaryValueIndex.First);
        tooltipValue += dict2.Replace ("id_ui_provisionsconsumption");
        tooltip.tooltipText = tooltipValue;
    }

    /// <summary>
    /// Builds the confirmation text from the price and the localized ship name. The purchase runs
    /// only if the popup calls Buy back.
    /// </summary>
    public void ConfirmBuy()
    {
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
		dict.AddKeyForValue (offer.price, DictionaryValueIndex.First);
		dict.AddKeyForString (LocalizationDictionaryHelper.LocalizeShipType(offer.type), DictionaryValueIndex.First);
		string text = dict.Replace ("id_ui_confirm_buy_ship");
        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowPopup(text, Buy);
    }

    private void Buy()
    {
        GameController.UI.townMenuController.shipyardMenu.BuyShipPlayer(this);
    }
}
