/*
 * Shows one cargo good as a list row with its count, icon, localized name, average price, weakness
 * icons and a tooltip. SetData stores the good and fills the row. RefreshTooltip can later rebuild
 * the tooltip from the stored good and push it to the trigger. A row whose perished object is
 * active in the hierarchy shows only the perished message as its tooltip.
 */
using UnityEngine.UI;
using UnityEngine;


/// <summary>
/// Used to create and populate the storage good list item object -> populates, creates, icon, name, percentage, price, and current worth
/// </summary>
public class ShipStorageItem : MonoBehaviour {

    public Text count;
    public Image icon;
    public Text percentage;
    public Text averagePrice;
    public LocalizedText productName;
    public GameObject breakable;
    public GameObject perishable;
    public GameObject moistureSensitive;
    public GameObject heatSensitive;
    /// <summary>
    /// This marks a spoiled row. The caller sets it before SetData, since the tooltip text depends
    /// on it.
    /// </summary>
    public GameObject perished;

    [SerializeField]
    TooltipTrigger tooltipTrigger;

    /// <summary>
    /// The good is kept so RefreshTooltip can rebuild the text later. It stays null until SetData,
    /// so RefreshTooltip must not run first.
    /// </summary>
    TradeGood tradeGood;

    public void SetData(TradeGood tg)
    {
        tradeGood = tg;

        count.text = tg.count.ToString();
        icon.sprite = GameController.instance.GetIconFromGoodId(tg.goodID);
        // The name key is id_goodname_ plus the base good's name ID, looked up by goodID.
        productName.SetNewKey("id_goodname_" + GameController.instance.mBaseGoods[tg.goodID].mGoodNameID);
        // The price shows one decimal place, so 12.34 shows as 12.3.
        averagePrice.text = tg.AveragePrice.ToString("0.0");

        //reset them first
        breakable.SetActive(false);
        // All four icons are hidden first so only the current weakness shows. The two combined
        // weaknesses show two icons, and a weakness without a case shows none.
        perishable.SetActive(false);
        moistureSensitive.SetActive(false);
        heatSensitive.SetActive(false);

        switch (tg.weakness)
        {
            case goodWeakness.breakable:
                breakable.SetActive(true);
                break;
            case goodWeakness.perishable:
                perishable.SetActive(true);
                break;
            case goodWeakness.wettish:
                moistureSensitive.SetActive(true);
                break;
            case goodWeakness.heatsensitiv:
                heatSensitive.SetActive(true);
                break;
            case goodWeakness.perish_wettish:
                perishable.SetActive(true);
                moistureSensitive.SetActive(true);
                break;
            case goodWeakness.break_heat:
                breakable.SetActive(true);
                heatSensitive.SetActive(true);
                break;
        }

        tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_category") +
        ": " + LocalizationDictionaryHelper.LocalizeGoodCategory(tg.goodID) + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_quality") +
        ": " + LocalizationDictionaryHelper.LocalizeGoodQuality(tg.goodID) + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") +
        ": " + GameController.instance.mBaseGoods[tg.goodID].volume + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_average_paid_price") +
        ": " + tg.AveragePrice + "\n";


        int daysTillNextCheck;
        int daysTillPerished;
        // Both day counts are read against the game's current date.
        tg.GetNextSpoiledInformation(GameController.instance.currentDate, out daysTillNextCheck, out daysTillPerished);

        if (GameController.instance.mBaseGoods[tg.goodID].mWeakness == goodWeakness.perishable)
        {
            LocalizationDictionaryHelper locManager = new LocalizationDictionaryHelper();
            locManager.AddKeyForValue(daysTillNextCheck, 1);

            if (daysTillPerished != 0)
            {
                locManager.AddKeyForValue(daysTillPerished, 0);
                tooltipTrigger.tooltipText += locManager.Replace("id_tooltip_next_will_perish") + "\n";
            }
            else
            {
                tooltipTrigger.tooltipText += locManager.Replace("id_tooltip_today_will_perish") + "\n";
            }
        }

        // An active perished object replaces everything built above with the single perished
        // message.
        if (perished.activeInHierarchy)
        {
            tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_perished_good_sea");
        }

        RefreshTooltip();
    }

    public void RefreshTooltip()
    {
        TradeGood tg = tradeGood;

        tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_category") +
            ": " + LocalizationDictionaryHelper.LocalizeGoodCategory(tg.goodID) + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_quality") +
        ": " + LocalizationDictionaryHelper.LocalizeGoodQuality(tg.goodID) + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") +
        ": " + GameController.instance.mBaseGoods[tg.goodID].volume + "\n";

        tooltipTrigger.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_average_paid_price") +
        ": " + tg.AveragePrice + "\n";


        int daysTillNextCheck;
        int daysTillPerished;
        tg.GetNextSpoiledInformation(GameController.instance.currentDate, out daysTillNextCheck, out daysTillPerished);

        // A value of -1 days until perished marks a good that doesn't perish, so it gets no spoil
        // line. A value of 0 gives the perishes-today text. Any other count fills the next-perish
        // text, with days until perished in slot 0 and days until the next check in slot 1.
        if (daysTillPerished != -1)//Check if perishable
        {
            LocalizationDictionaryHelper locManager = new LocalizationDictionaryHelper();
            locManager.AddKeyForValue(daysTillNextCheck, 1);

            if (daysTillPerished != 0)
            {
                locManager.AddKeyForValue(daysTillPerished, 0);
                tooltipTrigger.tooltipText += locManager.Replace("id_tooltip_next_will_perish") + "\n";
            }
            else
            {
                tooltipTrigger.tooltipText += locManager.Replace("id_tooltip_today_will_perish") + "\n";
            }
        }

        // A perished row replaces the whole text with the single perished message.
        if (perished.activeInHierarchy)
        {
            tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_perished_good_sea");
        }

        // The finished text is pushed to the trigger, and SetData ends by calling this method.
        tooltipTrigger.UpdateText();
    }
}
