/*
 * Drives a trade window where the player picks a good from the town market list or from their
 * warehouse list, sets an amount and a price limit, and hands the resulting TradeAction to whoever
 * subscribed to OnAddAction. The caller sets Town and ActionType before opening. OnWindowOpened
 * then loads both lists with one row per base good, wires the sort buttons and subscribes to game
 * events, which OnWindowClosed unsubscribes again. Selecting a row shows the slider panel and
 * relabels it for buy or sell and for market or warehouse tab. While the window is open, price
 * changes and convoy docking refresh the market rows in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TradeActionWindow : WindowController
{
    [SerializeField] private UnityEngine.UI.Text townNameText = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject goodItemPrefab = null;

    [Header("Containers")]
    [SerializeField] private Transform marketItemsContainer = null;
    [SerializeField] private Transform kontorItemsContainer = null;

    [Header("Action Parameters")]
    [SerializeField] private GameObject sliderContainer = null;
    [SerializeField] private Image goodIconImage = null;
    [SerializeField] private Slider amountSlider = null;
    [SerializeField] private Text amountText = null;
    [SerializeField] private Text priceLabelText = null;
    [SerializeField] private Slider priceSlider = null;
    [SerializeField] private InputField priceInput = null;
    [SerializeField] private Text priceText = null;

    [SerializeField] private SortButton sortButtonPriceMarket = null;
    [SerializeField] private SortButton sortButtonAmountMarket = null;
    [SerializeField] private SortButton sortButtonVolumeMarket = null;
    [SerializeField] private SortButton sortButtonPriceKontor = null;
    [SerializeField] private SortButton sortButtonAmountKontor = null;
    [SerializeField] private SortButton sortButtonVolumeKontor = null;

    [SerializeField] private TooltipTrigger noKontorTooltip = null;

    [SerializeField] private StyledButton buttonHelpBuy = null;
    [SerializeField] private StyledButton buttonHelpSell = null;
    [SerializeField] private GameObject visibleWhenGoodsTraded = null;
    [SerializeField] private Text helpTextNoGoodsTraded = null;
    [SerializeField] private LocalizedText title = null;

    [SerializeField] private TooltipTrigger tooltipAmount = null;
    [SerializeField] private TooltipTrigger tooltipPrice = null;

    [SerializeField] private GameObject priceSliderElement = null;
    [SerializeField] private Text itemName = null;

    public delegate void OnAddActionClick(TradeAction action);
    /// <summary>
    /// Receives the finished action from OnAddActionButtonClick and OnOkayClick; the window itself
    /// does not carry out the trade.
    /// </summary>
    public OnAddActionClick OnAddAction;

    private Town town = null;
    /// <summary>
    /// Picks the buy or sell wording, the price source for market rows and which help button shows;
    /// defaults to Buy.
    /// </summary>
    private TradeAction.ActionType actionType = TradeAction.ActionType.Buy;

    private List<GoodSelectionItem> marketItems = new List<GoodSelectionItem>();
    private List<GoodSelectionItem> kontorItems = new List<GoodSelectionItem>();

    /// <summary>
    /// Action being edited: set by SetData, created by OnOkayClick when null, and cleared after
    /// hand-off or cancel so the next confirm starts from a fresh object.
    /// </summary>
    private TradeAction action = null;
    /// <summary>
    /// Good last chosen in either list or passed in through SetData; copied into the action on
    /// confirm.
    /// </summary>
    private goodId selectedGood;

    private List<MarketGood> goodsMarket = new List<MarketGood>();
    private List<TradeGood> goodsKontor = new List<TradeGood>();

    /// <summary>
    /// Cached for the current town and controlled player; when false, market rows show -1 for price
    /// and count and the market amount and price sort buttons are hidden.
    /// </summary>
    private bool knowsPricesAndStock = false;

    public Town Town
    {
        set
        {
            town = value;
            // The town's name is used as a localization key.
            townNameText.text = LocalizationManager.instance.GetLocalizedValue(town.name);
        }
    }

    public TradeAction.ActionType ActionType
    {
        set
        {
            actionType = value;
        }
    }

    public void OnAddActionButtonClick()
    {
        if(OnAddAction != null)
        {
            OnAddAction.Invoke(action);
        }
    }

    public void OnOkayClick()
    {
        float maxPrice;
        // If the price field doesn't parse as a float, the click does nothing and the panel stays
        // open.
        if (!float.TryParse(priceInput.text, out maxPrice))
        {
            return;
        }
        if (action == null)
        {
            action = new TradeAction();
        }
        action.good = selectedGood;
        // The slider value is cast to int, so a value of 12.7 would become 12.
        action.amount = (int)amountSlider.value;
        // The price field is read with the current culture, so the decimal separator depends on
        // the system locale.
        action.maxPrice = maxPrice;
        action.actionType = actionType;
        OnAddAction.Invoke(action);
        // Cleared so a later confirm builds a new object instead of changing the one just handed
        // out.
        action = null;
    }

    public void OnCancelClick()
    {
        sliderContainer.SetActive(false);
        amountSlider.value = 0;
        priceSlider.value = 0;
        priceInput.text = "0";
        amountText.text = "0";
        priceText.text = "0";
        action = null;
    }

    public void OnAmountSliderChanged()
    {
        amountText.text = amountSlider.value.ToString();
    }

    public void OnPriceSliderChanged()
    {
        // Rounds to two decimals and writes the same string to both the input field and the label,
        // so OnOkayClick parses exactly what the slider shows.
        priceInput.text = priceText.text = Math.Round(priceSlider.value, 2).ToString();
    }

    public void SetData(TradeAction action)
    {
        this.action = action;
        amountSlider.value = action.amount;
        // The slider gets the price cast to whole units while the input field keeps the exact
        // value, e.g. a maxPrice of 12.75 puts the slider at 12 and the field at 12.75.
        priceSlider.value = (int)action.maxPrice;
        priceInput.text = action.maxPrice.ToString();
        selectedGood = action.good;
        goodIconImage.sprite = GameController.instance.GetIconFromGoodId(selectedGood);
        actionType = action.actionType;
        // Reuses the selection path to set the labels, tooltips, price range and show the panel,
        // as if the user had clicked this good.
        OnSelectItem(action.good);


    }

    protected override void OnInit()
    {
        amountSlider.value = 0;
        priceSlider.value = 0;
        amountText.text = "0";
        priceText.text = "0";
    }

    //! Sets Content
    protected override void OnWindowOpened()
    {
        // Without a town there is nothing to list, so the window closes itself at once.
        if(town == null)
        {
            CloseWindow();
            return;
        }


        // Must run before the lists and sort buttons are built, since ShowMarketGoodList and
        // SetupSortButtons read knowsPricesAndStock.
        CheckIfKnowsPricesAndStock();
        
        LoadMarketGoods();
        ShowMarketGoodList(null);

        LoadKontorGoods();
        ShowKontorGoodList(null);

        CheckTabs();

        SetupSortButtons();
        SetupHelp();

        // These subscriptions last only while the window is open; OnWindowClosed removes the same
        // handlers.
        GameController.instance.convoyDockAndUndockHandler += OnConvoyDockAndUndockHandler;
        GameController.instance.townPricesChangedHandler += OnTownPricesChanged;
    }

    protected override void OnUpdate()
    {
        
    }

    //! Reset Window
    protected override void OnWindowClosed()
    {
        amountSlider.value = 0;
        priceSlider.value = 0;
        amountText.text = "0";
        priceText.text = "0";
        sliderContainer.SetActive(false);

        GameController.instance.convoyDockAndUndockHandler -= OnConvoyDockAndUndockHandler;
        GameController.instance.townPricesChangedHandler -= OnTownPricesChanged;
    }

    private void SetupHelp()
    {
        buttonHelpBuy.gameObject.SetActive(actionType == TradeAction.ActionType.Buy);
        buttonHelpSell.gameObject.SetActive(actionType == TradeAction.ActionType.Sell);
        // Every opening returns to tab 0, the market list.
        tabController.ShowTab(0);
        helpTextNoGoodsTraded.gameObject.SetActive(false);
        visibleWhenGoodsTraded.SetActive(true);
    }

    private void SetupSortButtons()
    {
        sortButtonAmountMarket.Reset();
        sortButtonPriceMarket.Reset();
        sortButtonVolumeMarket.Reset();
        sortButtonAmountKontor.Reset();
        sortButtonPriceKontor.Reset();
        sortButtonVolumeKontor.Reset();

        sortButtonAmountMarket.onSorterClickedDelegate = OnSorterMarketCountChanged;
        sortButtonPriceMarket.onSorterClickedDelegate = OnSorterMarketPriceChanged;
        sortButtonVolumeMarket.onSorterClickedDelegate = OnSorterMarketVolumeChanged;

        sortButtonAmountKontor.onSorterClickedDelegate = OnSorterKontorCountChanged;
        sortButtonPriceKontor.onSorterClickedDelegate = OnSorterKontorPriceChanged;
        sortButtonVolumeKontor.onSorterClickedDelegate = OnSorterKontorVolumeChanged;

        // Only the market amount and price sorters depend on this; the market volume sorter and
        // all warehouse sorters stay visible.
        sortButtonAmountMarket.gameObject.SetActive(knowsPricesAndStock);
        sortButtonPriceMarket.gameObject.SetActive(knowsPricesAndStock);
    }

    private void CheckIfKnowsPricesAndStock()
    {
        knowsPricesAndStock = town.KnowsPricesAndStock(GameController.instance.ControlledPlayer);
    }

    private void LoadMarketGoods()
    {
        goodsMarket.Clear();
        // One entry per base good, in the key order of mBaseGoods, each looked up in the town
        // stocklist by its id.
        foreach (goodId gId in GameController.instance.mBaseGoods.Keys)
        {
            MarketGood good = town.market.stocklist[gId];
            goodsMarket.Add(good);
        }
    }

    private void ShowMarketGoodList(MarketGoodSorter sorter)
    {
        if (sorter != null)
        {
            sorter.ApplySort(goodsMarket);
        }

        // Old rows are destroyed and rebuilt on every call, so each sort re-creates all item
        // objects and subscribes OnSelectItem on the new ones.
        foreach (GoodSelectionItem item in marketItems)
        {
            Destroy(item.gameObject);
        }
        marketItems.Clear();

        foreach (MarketGood good in goodsMarket)
        {
            GameObject itemObject = Instantiate(goodItemPrefab, marketItemsContainer);
            GoodSelectionItem item = itemObject.GetComponent<GoodSelectionItem>();
            float price;
            int count;
            if (!knowsPricesAndStock)
            {
                // Unknown town data is passed to the row as -1 for both price and count.
                price = -1;
                count = -1;
            }
            else if (actionType == TradeAction.ActionType.Buy)
            {
                price = town.GetBuyPriceFor(GameController.instance.ControlledPlayer, good.mGoodID).finalPrice;
                count = good.count;
            }
            else
            {
                price = town.GetSellPriceFor(GameController.instance.ControlledPlayer, good.mGoodID).finalPrice;
                count = good.count;
                
            }
            // The label key picks buy or sell price wording to match actionType.
            item.SetData(good.mGoodID, price, count, actionType == TradeAction.ActionType.Buy ? "id_buyprice" : "id_sellprice");
            item.OnSelectItem += OnSelectItem;
            marketItems.Add(item);
        }
    }

    private void LoadKontorGoods()
    {
        goodsKontor.Clear();
        // Looks up the player family's warehouse in this town; if the entry is null, the warehouse
        // list stays empty.
        StorageRoom room = town.kontorStorages[GameController.instance.playerFamily];
        if(room == null)
        {
            return;
        }
        foreach (goodId gId in GameController.instance.mBaseGoods.Keys)
        {
            if (room.storageRoom.ContainsKey(gId))
            {
                goodsKontor.Add(room.storageRoom[gId]);
            }
            else
            {
                // Goods not in storage get a zero-count, zero-price placeholder so the warehouse
                // list still has one row per base good.
                TradeGood tradeGood = new TradeGood(new TradeInformation { count = 0, id = gId, price = 0 });
                goodsKontor.Add(tradeGood);
            }
        }
    }

    private void ShowKontorGoodList(TradeInfoSorter sorter)
    {
        if(sorter != null)
        {
            sorter.ApplySort(goodsKontor);
        }

        foreach (GoodSelectionItem item in kontorItems)
        {
            Destroy(item.gameObject);
        }
        kontorItems.Clear();

        foreach (TradeGood good in goodsKontor)
        {
            GameObject itemObject = Instantiate(goodItemPrefab, kontorItemsContainer);
            GoodSelectionItem item = itemObject.GetComponent<GoodSelectionItem>();
            // Warehouse rows show the average price paid and the stored count whether or not town
            // prices are known.
            item.SetData(good.goodID, good.AveragePrice, good.count, "id_ui_average_paid_price");
            item.OnSelectItem += OnSelectItem;
            kontorItems.Add(item);
        }
    }

    private void CheckTabs()
    {
        // The warehouse tab (index 1) is enabled only where the council's faction is hanse;
        // elsewhere it is disabled and the no-warehouse tooltip is switched on.
        if(town.Council.GetFaction() != factions.hanse)
        {
            noKontorTooltip.enabled = true;
            tabController.DisableTab(1);
        }
        else
        {
            noKontorTooltip.enabled = false;
            tabController.EnableTab(1);
        }
    }

    private void OnSelectItem(goodId id)
    {
        selectedGood = id;
        goodIconImage.sprite = GameController.instance.GetIconFromGoodId(id);

        // Labels depend on both actionType and the current tab: Buy on tab 0 reads as buying from
        // the market, Buy on tab 1 as taking from the warehouse, and Sell mirrors these with a
        // minimum price instead of a maximum.
        if (actionType == TradeAction.ActionType.Buy)
        {
            priceLabelText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_max_price");
            tooltipPrice.SetAndDisplayNewKey("id_tooltip_max_price");
            if (tabController.CurrentTab == 0)
            {
                tooltipAmount.SetAndDisplayNewKey("id_tooltip_max_amount_market_buy");
                title.SetNewKey("id_ui_buy_goods");
            }
            else
            {
                tooltipAmount.SetAndDisplayNewKey("id_tooltip_max_amount_warehouse_load");
                title.SetNewKey("id_ui_take_from_warehouse");
            }
        }
        else
        {
            priceLabelText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_min_price");
            tooltipPrice.SetAndDisplayNewKey("id_tooltip_min_price");
            if (tabController.CurrentTab == 0)
            {
                tooltipAmount.SetAndDisplayNewKey("id_tooltip_max_amount_market_sell");
                title.SetNewKey("id_ui_sell_goods");
            }
            else
            {
                tooltipAmount.SetAndDisplayNewKey("id_tooltip_max_amount_warehouse_unload");
                title.SetNewKey("id_ui_store_in_warehouse");
            }
        }
        itemName.text = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[selectedGood].mGoodNameID);
        // The price slider runs in whole units up to three times the good's base price, e.g. a
        // base price of 40 gives a maximum of 120.
        priceSlider.maxValue = 3 * GameController.instance.mBaseGoods[selectedGood].mBasePrice;
        priceSlider.wholeNumbers = true;
        // Price controls are shown on the market tab and hidden on the warehouse tab.
        priceSliderElement.SetActive(tabController.CurrentTab == 0);
        sliderContainer.SetActive(true);
       
    }

    private void OnSorterMarketPriceChanged(SortButton.SortState sortState)
    {
        // Each sort click builds a new sorter for the clicked direction and rebuilds the market
        // list with it; the handlers below follow the same pattern.
        MarketGoodSorter sorter = new MGPriceSorter(sortState == SortButton.SortState.Ascending);
        ShowMarketGoodList(sorter);
    }

    private void OnSorterMarketVolumeChanged(SortButton.SortState sortState)
    {
        MarketGoodSorter sorter = new MGVolumeSorter(sortState == SortButton.SortState.Ascending);
        ShowMarketGoodList(sorter);
    }

    private void OnSorterMarketCountChanged(SortButton.SortState sortState)
    {
        MarketGoodSorter sorter = new MGCountSorter(sortState == SortButton.SortState.Ascending);
        ShowMarketGoodList(sorter);
    }

    private void OnSorterKontorPriceChanged(SortButton.SortState sortState)
    {
        // The warehouse price sort orders by average price paid, matching what the warehouse rows
        // display.
        TradeInfoSorter sorter = new TIAveragePriceSorter(sortState == SortButton.SortState.Ascending);
        ShowKontorGoodList(sorter);
    }

    private void OnSorterKontorVolumeChanged(SortButton.SortState sortState)
    {
        TradeInfoSorter sorter = new TIVolumeSorter(sortState == SortButton.SortState.Ascending);
        ShowKontorGoodList(sorter);
    }

    private void OnSorterKontorCountChanged(SortButton.SortState sortState)
    {
        TradeInfoSorter sorter = new TICountSorter(sortState == SortButton.SortState.Ascending);
        ShowKontorGoodList(sorter);
    }

    private void OnConvoyDockAndUndockHandler(Convoy convoy, Town town, bool hasDocked)
    {
        // Docking or undocking triggers the same refresh as a price change.
        OnTownPricesChanged(town);
    }

    private void OnTownPricesChanged(Town town)
    {
        // Knowledge is re-evaluated first so rows switch between real values and -1 as it changes.
        CheckIfKnowsPricesAndStock();
        foreach (GoodSelectionItem goodItem in marketItems)
        {
            float price;
            int count;
            // Reads the window's own town through this.town, not the event's town argument; rows
            // are updated in place without rebuilding or re-sorting.
            MarketGood good = this.town.market.stocklist[goodItem.GetGoodId()];
            if (!knowsPricesAndStock)
            {
                price = -1;
                count = -1;
            }
            else if (actionType == TradeAction.ActionType.Buy)
            {
                price = this.town.GetBuyPriceFor(GameController.instance.ControlledPlayer, good.mGoodID).finalPrice;
                count = good.count;
            }
            else
            {
                price = this.town.GetSellPriceFor(GameController.instance.ControlledPlayer, good.mGoodID).finalPrice;
                count = good.count;
            }

            goodItem.SetData(good.mGoodID, price, count, actionType == TradeAction.ActionType.Buy ? "id_buyprice" : "id_sellprice");
        }
    }
}
