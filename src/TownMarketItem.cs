/*
 * Shows one row of the town market list: a good either stocked by the town (MarketGood) or held by
 * the player (TradeGood). The row displays its count, icon, localized name, unit price, volume and
 * a tooltip, plus customs or trade-ban markers. Each SetData overload fills the row and records
 * which kind of source it used, so RefreshData can replay it. CheckBuyAmount and CheckReputation
 * then put limit and reputation notes in front of the tooltip and may disable the row.
 * UpdateInteractable turns the final interactable flag into weakness icons or grey colours and the
 * button state, and BuyProduct passes the row to the market menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownMarketItem : ListItem
{
    /// <summary>
    /// Customs and trade-ban widgets. The percentage text and customs icon appear when a customs
    /// rate applies, and the ban icon when trade is banned. The tooltip trigger holds the row's
    /// tooltip, which SetDefaultTooltipValues resets on every SetData.
    /// </summary>
    [Header("Trade Events")]
    [SerializeField]
    private Text customPercentageText;

    [SerializeField]
    private Image customIconHanse;

    [SerializeField]
    private Image tradeBanIcon;

    [SerializeField]
    private TooltipTrigger tooltipTrigger;

    [Header("Other")]
    public Text countText;

    public Image icon;

    public Image background;

    public LocalizedText productName;

    public Text buy;

    public Text averagePrice;

    public Text volume;

    public Text knownAveragePrice;

    public GameObject knownAveragePriceSymbol;

    public GameObject coinSymbol;

    public GameObject coinArrowUp;

    public GameObject coinArrowDown;

    public GameObject breakable;

    public GameObject perishable;

    public GameObject moistureSensitive;

    public GameObject heatSensitive;

    public GameObject perish;

    public GameObject averagePriceSymbol;

    public GameObject proftPrognoseSymbol;

    public GameObject proftPrognoseArrowUp;

    public GameObject proftPrognoseArrowDown;

    /// <summary>
    /// Where this row's goods currently sit. CheckBuyAmount applies the money cap only when this is
    /// the Market.
    /// </summary>
    public MarketItemView.StorageLocation storageLocation;

    /// <summary>
    /// Where the goods would go if traded. Volume and weight caps apply only when this is Kontor or
    /// Ship.
    /// </summary>
    public MarketItemView.StorageLocation oppositeLocation;

    /// <summary>
    /// Set only by the MarketGood overload. BuyProduct checks its count to decide whether a
    /// purchase can go ahead.
    /// </summary>
    public MarketGood currentGood;

    public goodId currentGoodId;

    /// <summary>
    /// Set only by the TradeGood overload. Its first entry supplies the sell price, and BuyProduct
    /// requires at least one entry.
    /// </summary>
    public List<TradeInformation> currentTradeInformations;

    public int totalCount;

    public StyledButton button;

    public GameObject allContent;

    private TownMenuController townMenuController;

    /// <summary>
    /// Unit price from the last SetData. CheckBuyAmount divides the available money by it to find
    /// the affordable amount.
    /// </summary>
    private float finalPrice;

    private goodWeakness weakness;

    /// <summary>
    /// After any SetData, exactly one of marketGood and tradeGood is non-null, and RefreshData uses
    /// this to pick the overload to replay.
    /// </summary>
    private MarketGood marketGood;

    private TradeGood tradeGood;

    /// <summary>
    /// The tmp fields hold the last arguments passed to CheckBuyAmount and CheckReputation, so
    /// RefreshData can rerun both checks after rebuilding the row.
    /// </summary>
    private int tmpAmount;

    private float tmpMoney;

    private float tmpVolumeLeft;

    private float tmpWeightLeft;

    private PlayerTrader tmpTrader;

    private goodQuality tmpGoodQuality;

    /// <summary>
    /// Fills the row for a town-held good, using the town's buy price quoted to the controlled
    /// player. The third column shows the known average price, and customs appear as a positive
    /// surcharge. The method ends with UpdateInteractable, so weakness icons or grey colours match
    /// the passed active flag.
    /// </summary>
    public void SetData(MarketGood good, MarketItemView.StorageLocation location, MarketItemView.StorageLocation oppositeLocation, bool active)
    {
        // Clearing tradeGood makes RefreshData take the MarketGood branch.
        tradeGood = null;
        marketGood = good;
        townMenuController = GameController.UI.townMenuController;
        base.interactable = active;
        currentGood = good;
        currentGoodId = (goodId)good.mGoodID;
        storageLocation = location;
        this.oppositeLocation = oppositeLocation;
        countText.text = good.count.ToString();
        icon.sprite = GameController.instance.GetIconFromGoodId((goodId)good.mGoodID);
        productName.SetNewKey("id_goodname_" + GameController.instance.mBaseGoods[(goodId)good.mGoodID].mGoodNameID);
        PriceInfoBuy buyPriceFor = townMenuController.CurrentTown.GetBuyPriceFor(GameController.instance.ControlledPlayer, (goodId)good.mGoodID);
        buy.text = buyPriceFor.finalPrice.ToString();
        finalPrice = buyPriceFor.finalPrice;
        // Known average price at the current date, rounded to two places. For example, 12.3456
        // becomes "12.35".
        knownAveragePrice.text = Math.Round(GameController.instance.knownGoodHistoricStatistics.GetAverageKnownPrice((goodId)good.mGoodID, GameController.instance.currentDate), 2).ToString();
        knownAveragePriceSymbol.SetActive(value: true);
        coinSymbol.SetActive(value: false);
        knownAveragePrice.GetComponent<TooltipTrigger>().tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_known_average_price");
        // custom is a fraction, so 0.05 is shown as "+5.0%".
        customPercentageText.text = "+" + (buyPriceFor.custom * 100f).ToString("0.0") + "%";
        volume.text = GameController.instance.mBaseGoods[(goodId)good.mGoodID].volume.ToString();
        // SetDefaultTooltipValues overwrites the tooltip, so it must run before the customs or ban
        // text below, which is appended.
        SetDefaultTooltipValues((goodId)good.mGoodID);
        // A non-zero customs rate takes priority, so the ban branch is reached only when custom is
        // exactly zero.
        if (buyPriceFor.custom != 0f)
        {
            customPercentageText.gameObject.SetActive(value: true);
            customIconHanse.gameObject.SetActive(value: true);
            tradeBanIcon.gameObject.SetActive(value: false);
            LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
            localizationDictionaryHelper.AddKeyForFaction(townMenuController.CurrentTown.Council.GetFaction());
            localizationDictionaryHelper.AddKeyForFaction(GameController.instance.ControlledPlayer.Data.Faction, 1);
            localizationDictionaryHelper.AddKeyForGood(GameController.instance.mBaseGoods[currentGoodId].mGoodNameID);
            localizationDictionaryHelper.AddKeyForValue(buyPriceFor.custom * 100f);
            tooltipTrigger.tooltipText += localizationDictionaryHelper.Replace("id_message_description_custom_buy");
        }
        else if (buyPriceFor.banned)
        {
            customPercentageText.gameObject.SetActive(value: false);
            customIconHanse.gameObject.SetActive(value: false);
            tradeBanIcon.gameObject.SetActive(value: true);
            LocalizationDictionaryHelper localizationDictionaryHelper2 = new LocalizationDictionaryHelper();
            localizationDictionaryHelper2.AddKeyForFaction(townMenuController.CurrentTown.Council.GetFaction());
            localizationDictionaryHelper2.AddKeyForFaction(GameController.instance.ControlledPlayer.Data.Faction, 1);
            localizationDictionaryHelper2.AddKeyForGood(GameController.instance.mBaseGoods[currentGoodId].mGoodNameID);
            tooltipTrigger.tooltipText += localizationDictionaryHelper2.Replace("id_message_description_trade_ban_sell");
        }
        else
        {
            customPercentageText.gameObject.SetActive(value: false);
            customIconHanse.gameObject.SetActive(value: false);
            tradeBanIcon.gameObject.SetActive(value: false);
        }
        weakness = GameController.instance.mBaseGoods[(goodId)good.mGoodID].mWeakness;
        // weakness must be stored first because UpdateInteractable passes it to SetWeakness.
        UpdateInteractable();
        allContent.SetActive(value: true);
    }

    /// <summary>
    /// Fills the row for a good the player holds. The sell price comes from the first trade
    /// information, or from a fresh town quote if the list is empty. The third column becomes a
    /// profit prognosis with an up or down arrow, and the tooltip adds the average paid price and
    /// perishing notes.
    /// </summary>
    public void SetData(TradeGood tg, MarketItemView.StorageLocation location, MarketItemView.StorageLocation oppositeLocation, bool active)
    {
        marketGood = null;
        tradeGood = tg;
        townMenuController = GameController.UI.townMenuController;
        base.interactable = active;
        totalCount = tg.count;
        currentTradeInformations = tg.tradeInformations;
        currentGoodId = tg.goodID;
        storageLocation = location;
        this.oppositeLocation = oppositeLocation;
        countText.text = totalCount.ToString();
        icon.sprite = GameController.instance.GetIconFromGoodId(currentGoodId);
        productName.SetNewKey("id_goodname_" + GameController.instance.mBaseGoods[currentGoodId].mGoodNameID);
        PriceInfoSell priceInfoSell;
        // An empty trade-information list is logged and handled by asking the town for a sell
        // price instead.
        if (currentTradeInformations.Count > 0)
        {
            priceInfoSell = currentTradeInformations[0].priceInfo;
        }
        else
        {
            Debug.Log("TownMarketItem: SetData for TradeGood, but no trade informations available.");
            priceInfoSell = townMenuController.CurrentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, tg.goodID);
        }
        buy.text = priceInfoSell.finalPrice.ToString();
        finalPrice = priceInfoSell.finalPrice;
        // Profit prognosis = count × current town sell price − count × average paid price, rounded
        // to two places. For example, 10 units selling at 12 with an average paid price of 9.5
        // gives 120 − 95 = 25. A positive value shows the up arrow, a negative value the down
        // arrow, and zero shows neither.
        float num = (float)Math.Round(tg.count * townMenuController.CurrentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, tg.goodID).finalPrice - tg.count * tg.AveragePrice, 2);
        knownAveragePrice.text = num.ToString();
        knownAveragePriceSymbol.SetActive(value: false);
        coinSymbol.SetActive(value: true);
        if (num > 0f)
        {
            coinArrowUp.SetActive(value: true);
            coinArrowDown.SetActive(value: false);
        }
        else if (num < 0f)
        {
            coinArrowUp.SetActive(value: false);
            coinArrowDown.SetActive(value: true);
        }
        else
        {
            coinArrowUp.SetActive(value: false);
            coinArrowDown.SetActive(value: false);
        }
        knownAveragePrice.GetComponent<TooltipTrigger>().tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_profit_prognose");
        // Sell-side customs are shown with a minus sign: 0.05 becomes "-5.0%".
        customPercentageText.text = "-" + (priceInfoSell.custom * 100f).ToString("0.0") + "%";
        volume.text = GameController.instance.mBaseGoods[currentGoodId].volume.ToString();
        SetDefaultTooltipValues(currentGoodId);
        TooltipTrigger tooltipTrigger = this.tooltipTrigger;
        // Appended after the default lines, so the average paid price appears below category,
        // quality, volume and durability.
        tooltipTrigger.tooltipText = tooltipTrigger.tooltipText + LocalizationManager.instance.GetLocalizedValue("id_ui_average_paid_price") + ": " + tg.AveragePrice + "\n";
        // The spoil figures are fetched for every good but used only when the base good's weakness
        // is perishable. The icons, by contrast, use tg.weakness.
        tg.GetNextSpoiledInformation(GameController.instance.currentDate, out var perishedToday, out var perishedNext);
        if (GameController.instance.mBaseGoods[tg.goodID].mWeakness == goodWeakness.perishable)
        {
            LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
            localizationDictionaryHelper.AddKeyForValue(perishedToday, 1);
            // A non-zero perishedNext selects the "next will perish" text with both values.
            // Otherwise only the amount perishing today is reported.
            if (perishedNext != 0)
            {
                localizationDictionaryHelper.AddKeyForValue(perishedNext);
                TooltipTrigger tooltipTrigger2 = this.tooltipTrigger;
                tooltipTrigger2.tooltipText = tooltipTrigger2.tooltipText + localizationDictionaryHelper.Replace("id_tooltip_next_will_perish") + "\n";
            }
            else
            {
                TooltipTrigger tooltipTrigger3 = this.tooltipTrigger;
                tooltipTrigger3.tooltipText = tooltipTrigger3.tooltipText + localizationDictionaryHelper.Replace("id_tooltip_today_will_perish") + "\n";
            }
        }
        if (priceInfoSell.custom != 0f)
        {
            customPercentageText.gameObject.SetActive(value: true);
            customIconHanse.gameObject.SetActive(value: true);
            tradeBanIcon.gameObject.SetActive(value: false);
            LocalizationDictionaryHelper localizationDictionaryHelper2 = new LocalizationDictionaryHelper();
            localizationDictionaryHelper2.AddKeyForFaction(townMenuController.CurrentTown.Council.GetFaction());
            localizationDictionaryHelper2.AddKeyForFaction(GameController.instance.ControlledPlayer.Data.Faction, 1);
            localizationDictionaryHelper2.AddKeyForGood(GameController.instance.mBaseGoods[currentGoodId].mGoodNameID);
            localizationDictionaryHelper2.AddKeyForValue(priceInfoSell.custom * 100f);
            tooltipTrigger.tooltipText += localizationDictionaryHelper2.Replace("id_message_description_custom_sell");
        }
        else if (priceInfoSell.banned)
        {
            customPercentageText.gameObject.SetActive(value: false);
            customIconHanse.gameObject.SetActive(value: false);
            tradeBanIcon.gameObject.SetActive(value: true);
            LocalizationDictionaryHelper localizationDictionaryHelper3 = new LocalizationDictionaryHelper();
            localizationDictionaryHelper3.AddKeyForFaction(townMenuController.CurrentTown.Council.GetFaction());
            localizationDictionaryHelper3.AddKeyForFaction(GameController.instance.ControlledPlayer.Data.Faction, 1);
            localizationDictionaryHelper3.AddKeyForGood(GameController.instance.mBaseGoods[currentGoodId].mGoodNameID);
            tooltipTrigger.tooltipText += localizationDictionaryHelper3.Replace("id_message_description_trade_ban_sell");
        }
        else
        {
            customPercentageText.gameObject.SetActive(value: false);
            customIconHanse.gameObject.SetActive(value: false);
            tradeBanIcon.gameObject.SetActive(value: false);
        }
        // Taken from the trade good itself rather than the base good table used in the MarketGood
        // overload.
        weakness = tg.weakness;
        UpdateInteractable();
        allContent.SetActive(value: true);
        // This class never toggles perish. If that object is active and the row is still
        // interactable, the whole tooltip is replaced by the perished-good text, discarding
        // everything built above.
        if (perish.activeInHierarchy && base.interactable)
        {
            tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_perished_good");
        }
    }

    /// <summary>
    /// Rebuilds the row from whichever source SetData last stored, then reruns the buy-amount and
    /// reputation checks with their cached arguments. The order matters: SetData resets the tooltip
    /// and the interactable flag, and both checks then add text in front of the tooltip and may
    /// change the flag again. If neither source is set, the checks still run against the old
    /// display state.
    /// </summary>
    public void RefreshData()
    {
        if (tradeGood != null)
        {
            SetData(tradeGood, storageLocation, oppositeLocation, base.interactable);
        }
        else if (marketGood != null)
        {
            SetData(marketGood, storageLocation, oppositeLocation, base.interactable);
        }
        CheckBuyAmount(tmpAmount, tmpMoney, tmpVolumeLeft, tmpWeightLeft);
        CheckReputation(tmpTrader, tmpGoodQuality);
        tooltipTrigger.UpdateText();
    }

    /// <summary>
    /// Caps the requested amount by money, cargo volume and weight. It writes one tooltip line per
    /// exceeded limit in front of the existing tooltip. Each cap only ANDs the interactable flag,
    /// so a row is disabled only when the affordable or storable maximum drops to zero.
    /// </summary>
    public void CheckBuyAmount(int amount, float money, float volumeLeft, float weightLeft)
    {
        tmpAmount = amount;
        tmpMoney = money;
        tmpVolumeLeft = volumeLeft;
        tmpWeightLeft = weightLeft;
        string text = string.Empty;
        // For example, amount 10 at price 12 with 100 money gives 120 > 100, so the maximum is
        // floor(100 / 12) = 8. The row stays enabled unless money is below one unit's price.
        if (storageLocation == MarketItemView.StorageLocation.Market && (float)amount * finalPrice > money)
        {
            int num = Mathf.FloorToInt(money / finalPrice);
            base.interactable &= num > 0;
            LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
            localizationDictionaryHelper.AddKeyForValue(num);
            text = localizationDictionaryHelper.Replace("id_tooltip_max_for_money");
            text += "\n";
        }
        // Cargo limits apply only when the goods move into the kontor or onto a ship.
        if (oppositeLocation == MarketItemView.StorageLocation.Kontor || oppositeLocation == MarketItemView.StorageLocation.Ship)
        {
            // Volume cap example: amount 10 of a good with volume 2 and 15 left gives 20 > 15, so
            // the maximum is floor(15 / 2) = 7.
            if ((float)amount * GameController.instance.mBaseGoods[currentGoodId].volume > volumeLeft)
            {
                int num2 = Mathf.FloorToInt(volumeLeft / GameController.instance.mBaseGoods[currentGoodId].volume);
                base.interactable &= num2 > 0;
                LocalizationDictionaryHelper localizationDictionaryHelper2 = new LocalizationDictionaryHelper();
                localizationDictionaryHelper2.AddKeyForValue(num2);
                text += localizationDictionaryHelper2.Replace("id_tooltip_max_for_volume");
                text += "\n";
            }
            // The amount is compared directly with weightLeft, so each unit counts as one weight
            // unit. weightLeft 3.7 therefore allows 3.
            if ((float)amount > weightLeft)
            {
                int num3 = Mathf.FloorToInt(weightLeft);
                base.interactable &= num3 > 0;
                LocalizationDictionaryHelper localizationDictionaryHelper3 = new LocalizationDictionaryHelper();
                localizationDictionaryHelper3.AddKeyForValue(num3);
                text += localizationDictionaryHelper3.Replace("id_tooltip_max_for_weight");
                text += "\n";
            }
        }
        // The extra newline leaves a blank line between the limit notes and the older tooltip
        // text.
        if (text != string.Empty)
        {
            text += "\n";
        }
        tooltipTrigger.tooltipText = text + tooltipTrigger.tooltipText;
        UpdateInteractable();
    }

    /// <summary>
    /// Applies reputation rules only when a hanse-faction trader looks at goods in the Market.
    /// Otherwise it does nothing, including no UpdateInteractable call. The required reputation for
    /// the quality decides whether the row is disabled. Grain and medicine get extra handling tied
    /// to plague events.
    /// </summary>
    public void CheckReputation(PlayerTrader trader, goodQuality quality)
    {
        tmpTrader = trader;
        tmpGoodQuality = quality;
        string text = string.Empty;
        if (trader.Data.Faction == factions.hanse && storageLocation == MarketItemView.StorageLocation.Market)
        {
            int minReputationToTradeGoodsOfQuality = townMenuController.CurrentTown.Council.CouncilTownData.CouncilDiplomacy.GetMinReputationToTradeGoodsOfQuality(quality, trader.Data.Faction);
            string empty = string.Empty;
            // Localized quality name for the tooltip. A quality not listed here leaves the name
            // empty.
            switch (quality)
            {
                case goodQuality.basic:
                    empty = LocalizationManager.instance.GetLocalizedValue("id_ui_basic");
                    break;
                case goodQuality.plain:
                    empty = LocalizationManager.instance.GetLocalizedValue("id_ui_plain");
                    break;
                case goodQuality.noble:
                    empty = LocalizationManager.instance.GetLocalizedValue("id_ui_noble");
                    break;
                case goodQuality.luxury:
                    empty = LocalizationManager.instance.GetLocalizedValue("id_ui_luxury");
                    break;
            }
            // A required reputation of 0, or a town council of the trader's own faction, means no
            // restriction applies.
            if (minReputationToTradeGoodsOfQuality != 0 && townMenuController.CurrentTown.Council.GetFaction() != trader.Data.Faction)
            {
                // A negative requirement disables the row outright, and the message says such
                // goods trade only within the faction.
                if (minReputationToTradeGoodsOfQuality < 0)
                {
                    base.interactable = false;
                    LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
                    localizationDictionaryHelper.AddKeyForString(empty);
                    text = localizationDictionaryHelper.Replace("id_ui_tooltip_reputation_to_trade_goods_own_faction");
                    text += "\n";
                }
                else
                {
                    int standing = townMenuController.CurrentTown.Council.CouncilTownData.CouncilDiplomacy.GetStanding(trader.Data.Faction);
                    // For example, a requirement of 20 with a standing of 15 disables the row. The
                    // message then gives the quality, the 20, the council faction and the 15.
                    if (standing < minReputationToTradeGoodsOfQuality)
                    {
                        base.interactable = false;
                        LocalizationDictionaryHelper localizationDictionaryHelper2 = new LocalizationDictionaryHelper();
                        localizationDictionaryHelper2.AddKeyForString(empty);
                        localizationDictionaryHelper2.AddKeyForValue(minReputationToTradeGoodsOfQuality);
                        localizationDictionaryHelper2.AddKeyForFaction(townMenuController.CurrentTown.Council.GetFaction());
                        localizationDictionaryHelper2.AddKeyForValue(standing, 1);
                        text = localizationDictionaryHelper2.Replace("id_ui_tooltip_reputation_to_trade_goods");
                        text += "\n";
                    }
                }
            }
            if (currentGoodId == goodId.grain || currentGoodId == goodId.medicine)
            {
                // Each town with a running plague event is checked. The row is re-enabled if this
                // town's council is at war with that town's faction, or holds it in standing above
                // 30. Setting true here overrides any earlier false, including one from
                // CheckBuyAmount when that ran first.
                List<SerializableMonoBehaviour> objectsWithEvent = EventController.instance.GetObjectsWithEvent(EventController.EventType.ET_PLAGUE);
                foreach (SerializableMonoBehaviour item in objectsWithEvent)
                {
                    Town component = item.GetComponent<Town>();
                    if ((CouncilManager.instance.GetCouncil(townMenuController.CurrentTown.Council.GetFaction()) as FactionCouncil).GetRelationShipTo(component.Council.GetFaction()) == FactionRelationship.War || townMenuController.CurrentTown.Council.CouncilTownData.CouncilDiplomacy.GetStanding(component.Council.GetFaction()) > 30)
                    {
                        base.interactable = true;
                    }
                }
                // Grain is disabled again if the plague is running in the current town itself,
                // whatever the loop above decided.
                if (currentGoodId == goodId.grain && EventController.instance.IsEventRunning(townMenuController.CurrentTown, EventController.EventType.ET_PLAGUE))
                {
                    base.interactable = false;
                }
                // The medical-goods note is appended for both grain and medicine, whether or not
                // the row ended up enabled.
                text += LocalizationManager.instance.GetLocalizedValue("id_ui_tooltip_reputation_medical_goods");
            }
            if (text != string.Empty)
            {
                text += "\n";
            }
            tooltipTrigger.tooltipText = text + tooltipTrigger.tooltipText;
            UpdateInteractable();
        }
    }

    /// <summary>
    /// Turns the final interactable flag into visuals. Enabled rows show their weakness icons and
    /// disabled rows are greyed, and the button's active state always follows the flag.
    /// </summary>
    private void UpdateInteractable()
    {
        if (base.interactable)
        {
            SetWeakness(weakness);
        }
        else
        {
            SetInactive();
        }
        button.SetActive(base.interactable);
    }

    /// <summary>
    /// Resets the tooltip. The first line assigns rather than appends, so each SetData starts from
    /// category, quality, volume and durability.
    /// </summary>
    private void SetDefaultTooltipValues(goodId id)
    {
        this.tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_category") + ": " + LocalizationDictionaryHelper.LocalizeGoodCategory(id) + "\n";
        TooltipTrigger tooltipTrigger = this.tooltipTrigger;
        tooltipTrigger.tooltipText = tooltipTrigger.tooltipText + LocalizationManager.instance.GetLocalizedValue("id_ui_quality") + ": " + LocalizationDictionaryHelper.LocalizeGoodQuality(id) + "\n";
        TooltipTrigger tooltipTrigger2 = this.tooltipTrigger;
        tooltipTrigger2.tooltipText = tooltipTrigger2.tooltipText + LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") + ": " + GameController.instance.mBaseGoods[id].volume + "\n";
        // A resistance above zero is shown as that many days. Zero or negative shows the
        // infinite-durability text.
        if (GameController.instance.mBaseGoods[id].resistance > 0)
        {
            TooltipTrigger tooltipTrigger3 = this.tooltipTrigger;
            tooltipTrigger3.tooltipText = tooltipTrigger3.tooltipText + LocalizationManager.instance.GetLocalizedValue("id_tooltip_durability") + ": " + GameController.instance.mBaseGoods[id].resistance + " " + LocalizationManager.instance.GetLocalizedValue("id_days") + "\n";
        }
        else
        {
            TooltipTrigger tooltipTrigger4 = this.tooltipTrigger;
            tooltipTrigger4.tooltipText = tooltipTrigger4.tooltipText + LocalizationManager.instance.GetLocalizedValue("id_tooltip_durability") + ": " + LocalizationManager.instance.GetLocalizedValue("id_tooltip_durability_infinite") + "\n";
        }
    }

    /// <summary>
    /// Greys the icon and background with the shared inactive colour and hides the average price
    /// text. The weakness icons keep whatever state they had.
    /// </summary>
    private void SetInactive()
    {
        Color inactiveColor = UIStyleConfig.instance.inactiveColor;
        icon.color = inactiveColor;
        background.color = inactiveColor;
        averagePrice.enabled = false;
    }

    /// <summary>
    /// The sound plays on every click. The trade is forwarded only if the market good has stock or
    /// the trade good has at least one trade-information entry.
    /// </summary>
    public void BuyProduct()
    {
        SoundManager.instance.PlaySound("battle_drop_points");
        if ((currentGood != null && currentGood.count > 0) || (currentTradeInformations != null && currentTradeInformations.Count > 0))
        {
            townMenuController.MarketMenu.TradeGood(storageLocation, this);
        }
    }

    /// <summary>
    /// Only activates icons and never hides them. The combined weaknesses turn on two icons each,
    /// and values not listed here change nothing.
    /// </summary>
    private void SetWeakness(goodWeakness weakness)
    {
        switch (weakness)
        {
            case goodWeakness.breakable:
                breakable.SetActive(value: true);
                break;
            case goodWeakness.perishable:
                perishable.SetActive(value: true);
                break;
            case goodWeakness.wettish:
                moistureSensitive.SetActive(value: true);
                break;
            case goodWeakness.heatsensitiv:
                heatSensitive.SetActive(value: true);
                break;
            case goodWeakness.perish_wettish:
                perishable.SetActive(value: true);
                moistureSensitive.SetActive(value: true);
                break;
            case goodWeakness.break_heat:
                breakable.SetActive(value: true);
                heatSensitive.SetActive(value: true);
                break;
        }
    }

    /// <summary>
    /// Shows or hides the row's main parts together. Enabling sets all four weakness icons active
    /// regardless of the good's actual weakness.
    /// </summary>
    public void SetContentEnabled(bool contentEnabled)
    {
        countText.enabled = contentEnabled;
        icon.enabled = contentEnabled;
        background.enabled = contentEnabled;
        productName.gameObject.SetActive(contentEnabled);
        buy.enabled = contentEnabled;
        averagePrice.enabled = contentEnabled;
        breakable.SetActive(contentEnabled);
        perishable.SetActive(contentEnabled);
        moistureSensitive.SetActive(contentEnabled);
        heatSensitive.SetActive(contentEnabled);
    }
}
