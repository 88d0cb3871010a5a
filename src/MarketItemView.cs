/*
 * One side of a two-panel trade screen. It shows the goods held at a storage location (kontor,
 * market or ship) as instantiated item rows and is paired with OtherItemView, the panel for the
 * other side. SetItems stores either market goods, or trade goods together with a spoiled subset.
 * It can reset sorting, then rebuilds the rows through UpdateItemList and refreshes the weight and
 * volume readout. UpdateItemList reads the player's money, the package amount from the market
 * filters and the other side's free space from global game state, so each row can check whether
 * its trade fits. Assigning CurrentLocation relabels both panels, so OtherItemView must be set
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarketItemView : MonoBehaviour
{
    public enum StorageLocation
    {
        Kontor,
        Market,
        Ship
    }
    public enum SortType
    {
        None,
        Count,
        Volume,
        Price
    }

    //References
    [Header("Header")]
    [SerializeField] private LocalizedText buySellText;

    [Header("Weight and Volume")]
    [SerializeField] private GameObject weightVolumeGroup;
    [SerializeField] private Text weightText;
    [SerializeField] private Text volumeText;
    [SerializeField] private Image weightImage;
    [SerializeField] private Image volumeImage;

    [Header("Item List")]
    [SerializeField] private RectTransform scrollView;
    [SerializeField] private RectTransform itemContainer;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Text noGoodsAvailableText;

    [Header("Sorting")]
    [SerializeField] private SortingControls sortControls;


    /// <summary>
    /// Both panels' labels depend on the pair of locations, so the setter refreshes this panel and
    /// the other one. otherItemView must already be assigned when this setter runs.
    /// </summary>
    public StorageLocation CurrentLocation
    {
        get { return currentLocation; }
        set
        {
            currentLocation = value;
            UpdateBuySellText();
            otherItemView.UpdateBuySellText();
        }
    }
    public MarketItemView OtherItemView
    {
        get { return otherItemView; }
        set { otherItemView = value; }
    }

    //Private attributes
    private StorageLocation currentLocation;
    private MarketItemView otherItemView;
    /// <summary>
    /// Rows currently instantiated under itemContainer. This view owns them and destroys them in
    /// Clear.
    /// </summary>
    private List<TownMarketItem> itemList = new List<TownMarketItem>();
    private List<TradeGood> tradeGoods = new List<TradeGood>();
    /// <summary>
    /// The subset of tradeGoods whose rows show the perish marker. It may be null.
    /// </summary>
    private List<TradeGood> tradeGoodsSpoiled = new List<TradeGood>();
    private List<MarketGood> marketGoods = new List<MarketGood>();
    /// <summary>
    /// Passed to every row's SetData when the list is rebuilt.
    /// </summary>
    private bool itemsActive = true;



    //Public methods
    public void SetItems(List<MarketGood> goods, bool setActive, bool resetSorting)
    {
        // The caller's list is kept, not copied, and UpdateItemList later hands this same list to
        // ApplySorting.
        marketGoods = goods;
        // Sorting is reset before the rebuild so the new rows use the default order. The same flag
        // also scrolls the list back to the top.
        if (resetSorting)
            sortControls.ResetSorting();

        itemsActive = setActive;

        UpdateItemList(resetSorting);
        // The market has no storage room, so the weight and volume group is hidden.
        UpdateWeightVolumeInfo(null);
        noGoodsAvailableText.gameObject.SetActive(marketGoods.Count == 0);
    }

    public void SetItems(List<TradeGood> goods, List<TradeGood> goodsSpoiled, StorageRoom storageRoom, bool setActive, bool resetSorting)
    {
        tradeGoods = goods;
        tradeGoodsSpoiled = goodsSpoiled;
        if (resetSorting)
            sortControls.ResetSorting();

        itemsActive = setActive;

        UpdateItemList(resetSorting);
        UpdateWeightVolumeInfo(storageRoom);
        // Only tradeGoods decides the "no goods" text; the spoiled list is not counted.
        noGoodsAvailableText.gameObject.SetActive(tradeGoods.Count == 0);
    }

    /// <summary>
    /// Destroys the row GameObjects and empties the list, so RefreshItemData never touches
    /// destroyed rows.
    /// </summary>
    public void Clear()
    {
        foreach(TownMarketItem marketItem in itemList)
            Destroy(marketItem.gameObject);

        itemList.Clear();
    }

    public void UpdateBuySellText()
    {
        string buySell = string.Empty;
        string noGoodsObject = string.Empty;

        // Kontor facing Ship, or Ship facing Kontor, shows the transport label on that panel;
        // otherwise it shows sell. Market always shows buy. For example, a Kontor panel facing a
        // Market panel reads sell, and the Market panel reads buy.
        switch(currentLocation)
        {
            case StorageLocation.Kontor:
                noGoodsObject = "id_ui_no_goods_in_warehouse";
                if(otherItemView.CurrentLocation == StorageLocation.Ship)
                    buySell = "id_glossary_transport";
                else
                    buySell = "id_glossary_sell";
                break;
            case StorageLocation.Market:
                noGoodsObject = "id_ui_no_goods_in_market";
                buySell = "id_glossary_buy";
                break;
            case StorageLocation.Ship:
                noGoodsObject = "id_ui_no_goods_in_shiphold";
                if(otherItemView.CurrentLocation == StorageLocation.Kontor)
                    buySell = "id_glossary_transport";
                else
                    buySell = "id_glossary_sell";
                break;
        }

        buySellText.SetNewKey(buySell);
        noGoodsAvailableText.text = LocalizationManager.instance.GetLocalizedValue(noGoodsObject);
    }

    public void UpdateItemList(bool resetScrollbar = false)
    {
        Clear();

        // Money always comes from the controlled player, whichever side this panel shows.
        float buyersMoney = GameController.instance.ControlledPlayer.Money;
		float receiversFreeVolume = 0f;
		float receiversFreeWeight = 0f;
		int tradePackageAmountMax = GameController.instance.ui.townMenuController.marketMenu.marketFilters.Amount;

        // Free space is read from the receiving side, the other panel. It stays 0 when that side
        // is the market, or when it is a ship but no ship is selected.
        if(OtherItemView.CurrentLocation == StorageLocation.Kontor)
        {
			// Reads the kontor storage that the player's family owns in the town that is open now.
			receiversFreeVolume = GameController.instance.ui.townMenuController.CurrentTown.kontorStorages[GameController.instance.playerFamily].FreeVolume;
			receiversFreeWeight = GameController.instance.ui.townMenuController.CurrentTown.kontorStorages[GameController.instance.playerFamily].FreeWeight;
        }
        else if(OtherItemView.CurrentLocation == StorageLocation.Ship)
        {
            if (GameController.instance.ui.townMenuController.marketMenu.CurrentShip != null)
            {
                receiversFreeVolume = GameController.instance.ui.townMenuController.marketMenu.CurrentShip.storage.FreeVolume;
                receiversFreeWeight = GameController.instance.ui.townMenuController.marketMenu.CurrentShip.storage.FreeWeight;
            }
        }

        if(currentLocation == StorageLocation.Market)
        {
            sortControls.ApplySorting(marketGoods);

            foreach(MarketGood good in marketGoods)
            {
                // The package amount is capped by the stock: a filter of 100 with a count of 37
                // gives 37, and a filter of 10 gives 10.
                int amount = Mathf.Min(tradePackageAmountMax, good.count);
                
				GameObject newItem = GameObject.Instantiate(itemPrefab, itemContainer);
                TownMarketItem marketItem = newItem.GetComponent<TownMarketItem>();
                marketItem.SetData(good, currentLocation, OtherItemView.CurrentLocation, itemsActive);
                marketItem.CheckBuyAmount(amount, buyersMoney, receiversFreeVolume, receiversFreeWeight);
                // The reputation check uses the quality of the base good, looked up by its ID.
                marketItem.CheckReputation(GameController.instance.ControlledPlayer, GameController.instance.mBaseGoods[good.mGoodID].mQuality);
                // Market goods never show the perish marker.
                marketItem.perish.SetActive(false);

                itemList.Add(marketItem);
            }
        }
        else
        {
            sortControls.ApplySorting(tradeGoods);

            foreach(TradeGood good in tradeGoods)
            {
                int amount = Mathf.Min(tradePackageAmountMax, good.count);

				GameObject newItem = GameObject.Instantiate(itemPrefab, itemContainer);
                TownMarketItem marketItem = newItem.GetComponent<TownMarketItem>();

                // A good is marked as perishing only when it also appears in the spoiled list.
                if(tradeGoodsSpoiled != null && tradeGoodsSpoiled.Contains(good))
                {
                    marketItem.perish.SetActive(true);
                }
                else
                    marketItem.perish.SetActive(false);

                marketItem.SetData(good, currentLocation, OtherItemView.CurrentLocation, itemsActive);
                marketItem.CheckBuyAmount(amount, buyersMoney, receiversFreeVolume, receiversFreeWeight);
                marketItem.CheckReputation(GameController.instance.ControlledPlayer, GameController.instance.mBaseGoods[good.goodID].mQuality);

                itemList.Add(marketItem);
            }
        }

        // In a ScrollRect, a vertical normalized position of 1 is the top of the list.
        if(resetScrollbar)
            scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Updates the existing rows in place, without destroying them or moving the scroll position.
    /// </summary>
    public void RefreshItemData()
    {
        foreach(TownMarketItem marketItem in itemList)
            marketItem.RefreshData();
    }


    //Private methods
    private void UpdateWeightVolumeInfo(StorageRoom storageRoom)
    {
        if(storageRoom != null)
        {
            weightVolumeGroup.SetActive(true);
            weightText.text = storageRoom.TotalWeight.ToString() + "/" + storageRoom.MaxWeight.ToString();
            volumeText.text = storageRoom.TotalVolume.ToString() + "/" + storageRoom.MaxVolume.ToString();

            // The alert colour shows only when the total exactly equals the maximum; any other
            // total shows the default colour.
            if(storageRoom.TotalWeight == storageRoom.MaxWeight)
            {
                weightText.color = UIStyleConfig.instance.negativeAlertColor;
                weightImage.color = UIStyleConfig.instance.negativeAlertColor;
            }
            else
            {
                weightText.color = UIStyleConfig.instance.defaultTextColor;
                weightImage.color = UIStyleConfig.instance.defaultTextColor;
            }

            if(storageRoom.TotalVolume == storageRoom.MaxVolume)
            {
                volumeText.color = UIStyleConfig.instance.negativeAlertColor;
                volumeImage.color = UIStyleConfig.instance.negativeAlertColor;
            }
            else
            {
                volumeText.color = UIStyleConfig.instance.defaultTextColor;
                volumeImage.color = UIStyleConfig.instance.defaultTextColor;
            }


        }
        else
        {
            weightVolumeGroup.SetActive(false);
        }
    }


    //MonoBehaviour methods
    private void Start()
    {
        // Gives the sorting controls a reference back to this view.
        sortControls.Init(this);
    }
}
