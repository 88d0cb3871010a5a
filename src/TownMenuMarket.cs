/*
 * Drives a town trading screen that shows two of three stock lists side by side (the player's
 * office storage, the town market and the selected docked ship) and moves goods between the two on
 * screen. Init loads the player's ships in this harbor and picks the starting pair of views.
 * AddViewIndex then swaps the hidden list into either column, moves the three view buttons and
 * refreshes the visible lists. Each refresh method filters its goods through the GoodFilter on the
 * same GameObject, applies that view's optional sorter and passes the result to SetItemsInView
 * with a flag saying whether trading is allowed. TradeGood buys, sells or transfers a clicked item
 * using tradeAmount, which the toggles and slider keep in step, and then refreshes the affected
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownMenuMarket : MonoBehaviour
{
    [HideInInspector]
    public TownMenu townMenu;
    /// <summary>
    /// Ship whose storage the ship list shows and trades with; Init sets it to null when the player
    /// has no ship in this harbor.
    /// </summary>
    private Ship currentShip;
    /// <summary>
    /// Position of currentShip in currentPlayerShiplist; AddShipIndex changes it by a step, so it
    /// must stay within 0 to Count - 1.
    /// </summary>
    private int currentShipIndex;
    /// <summary>
    /// Units moved per click in TradeGood, set by SetTradeAmount from the 1/10/100 toggles or the
    /// slider; each trade path caps it further by free storage space or the item's count.
    /// </summary>
    private int tradeAmount;

    //Single and multiple
    public Toggle[] tradeAmountToggles;
    public Text tradeAmountText;
    public Slider tradeAmountSlider;

    //Sorter Objects
    public Sprite[] sortSprites;
    //Office
    private int tab1CountSortState;
    public Image tab1CountSortImage;
    public GameObject tab1CountSortGO;
    private int tab1VolumeSortState;
    public Image tab1VolumeSortImage;
    public GameObject tab1VolumeSortGO;
    private int tab1PriceSortState;
    public Image tab1PriceSortImage;
    public GameObject tab1PriceSortGO;
    //Market
    private int tab2CountSortState;
    public Image tab2CountSortImage;
    public GameObject tab2CountSortGO;
    private int tab2VolumeSortState;
    public Image tab2VolumeSortImage;
    public GameObject tab2VolumeSortGO;
    private int tab2PriceSortState;
    public Image tab2PriceSortImage;
    public GameObject tab2PriceSortGO;

    [SerializeField]
    private Text leftColumnBuySellText;
    [SerializeField]
    private Text rightColumnBuySellText;

    /// <summary>
    /// Runs before Init, so goodFilter is ready for the first refresh; SetTradeAmount(1) seeds
    /// tradeAmount and the slider from whichever toggle is on in the scene.
    /// </summary>
    public void Awake()
    {
        goodFilter = GetComponent<GoodFilter>();
        SetTradeAmount(1);

    }

    public void Init()
    {

        // Set first because the refreshes below index office storages and commercial agents by
        // this family.
        playerFamily = GameController.instance.playerFamily;

        // Fills currentPlayerShiplist; the view setup below branches on its count.
        RefreshShipList();

        if (currentPlayerShiplist.Count > 0)
        {
            // RefreshShipList already selected the first ship; a step of 0 keeps that ship and
            // refreshes its arrows, name and list.
            AddShipIndex(0);
            // With a ship present the screen opens on market beside ship with office hidden;
            // without one it opens on market beside office and hides the ship list.
            currentViewTab1 = ScrollView.market;
            currentViewTab2 = ScrollView.ship;
            notShownView = ScrollView.office;
            shipButtonEnabled.SetActive(true);
            shipButtonDisabled.SetActive(false);
        }
        else
        {
            // Needed because RefreshShipList leaves currentShip untouched when no ship belongs to
            // the player, so it could still hold a ship selected earlier.
            currentShip = null;
            currentViewTab1 = ScrollView.market;
            currentViewTab2 = ScrollView.office;
            notShownView = ScrollView.ship;
            shipButtonEnabled.SetActive(false);
            shipButtonDisabled.SetActive(true);
        }
        // Filters are enabled and reset before AddViewIndex(0) runs the first full refresh, so
        // that refresh sees the filter state set here.
        goodFilter.totalToggle.enabled = true;
        goodFilter.ToggleAllFiltersUI();
        // A change of 0 swaps nothing; it only places the view buttons, refreshes the shown lists
        // and sets the column labels.
        AddViewIndex(0);
    }

    #region Mainview UI Methods
    private List<TownMarketItem> itemsView1 = new List<TownMarketItem>();
    private List<TownMarketItem> itemsView2 = new List<TownMarketItem>();
    public GameObject weightAndVolumeTab1;
    public Text tab1Weight;
    public Text tab1Volume;
    public Image tab1WeightIcon;
    public Image tab1VolumeIcon;

    public GameObject weightAndVolumeTab2;
    public Text tab2Weight;
    public Text tab2Volume;
    public Image tab2WeightIcon;
    public Image tab2VolumeIcon;

    public RectTransform scrollViewMarket1;
    public RectTransform scrollViewMarket2;
    public RectTransform contentMarket1;
    public RectTransform contentMarket2;
    public float openWidthMarket;
    public float closedWidthMarket;
    public float centerPosition;
    public float smallButtonScale = 0.7f;
    public GameObject marketItemPrefab;
    public RectTransform[] itemPivots;

    public GameObject leftShipButton;
    public Text shipName;
    public GameObject rightShipButton;
    public RectTransform marketButtons;
    public RectTransform shipButtons;
    public RectTransform officeButtons;

    public GameObject agentPresent;
    public GameObject agentAbsent;
    public RawImage portraitForAgent;

    public GameObject officeButtonNoHanse;
    public GameObject officeButtonWasHanse;
    public GameObject officeButtonIsHanse;

    public GameObject shipButtonEnabled;
    public GameObject shipButtonDisabled;

    /// <summary>
    /// Init assigns three distinct views and AddViewIndex only swaps them, so tab1, tab2 and
    /// notShownView each hold a different one.
    /// </summary>
    public enum ScrollView
    { office = 0, market = 1, ship = 2 };

    public ScrollView currentViewTab1;
    public ScrollView currentViewTab2;
    /// <summary>
    /// The view not on screen; its button group is parked at itemPivots[2] at reduced scale.
    /// </summary>
    private ScrollView notShownView;

    private GoodFilter goodFilter;

    private PlayerFamily playerFamily;

    private int currentViewIndex;

    public int marketItemHeightWithPadding;

    /// <summary>
    /// Only ships in this market's harbor whose convoy belongs to the controlled player;
    /// RefreshShipList rebuilds it.
    /// </summary>
    private List<Ship> currentPlayerShiplist = new List<Ship>();

    //Sorter
    private TradeInfoSorter officeSorter;
    private MarketGoodSorter marketSorter;
    private TradeInfoSorter shipSorter;

    /// <summary>
    /// A change of -1 swaps the hidden view into the left column and 1 swaps it into the right one,
    /// and the displaced view becomes hidden. Example: tab1 market, tab2 ship, hidden office;
    /// AddViewIndex(-1) gives tab1 office, tab2 ship, hidden market.
    /// </summary>
    public void AddViewIndex(int change)
    {
        // Copied before notShownView is overwritten in either branch.
        ScrollView secs = notShownView;
        if (change == -1)
        {
            notShownView = currentViewTab1;
            currentViewTab1 = secs;
        }
        if (change == 1)
        {
            notShownView = currentViewTab2;
            currentViewTab2 = secs;
        }
        //Update pivot
        officeButtons.localScale = new Vector3(1, 1, 1);
        // Each button group goes to pivot 0 when its view is in tab1, pivot 1 for tab2, or pivot 2
        // shrunk to smallButtonScale when hidden; scale is reset to 1 first so a group coming back
        // from hidden regains full size.
        if (currentViewTab1 == ScrollView.office)
        {
            officeButtons.anchoredPosition = itemPivots[0].anchoredPosition;
        }
        else if (currentViewTab2 == ScrollView.office)
        {
            officeButtons.anchoredPosition = itemPivots[1].anchoredPosition;
        }
        else
        {
            officeButtons.anchoredPosition = itemPivots[2].anchoredPosition;
            officeButtons.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
        }
        {

            marketButtons.localScale = new Vector3(1, 1, 1);
            if (currentViewTab1 == ScrollView.market)
            {
                marketButtons.anchoredPosition = itemPivots[0].anchoredPosition;
            }
            else if (currentViewTab2 == ScrollView.market)
            {
                marketButtons.anchoredPosition = itemPivots[1].anchoredPosition;
            }
            else
            {
                marketButtons.anchoredPosition = itemPivots[2].anchoredPosition;
                marketButtons.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
            }
        }
        {
            shipButtons.localScale = new Vector3(1, 1, 1);
            if (currentViewTab1 == ScrollView.ship)
            {
                shipButtons.anchoredPosition = itemPivots[0].anchoredPosition;
            }
            else if (currentViewTab2 == ScrollView.ship)
            {
                shipButtons.anchoredPosition = itemPivots[1].anchoredPosition;
            }
            else
            {
                shipButtons.anchoredPosition = itemPivots[2].anchoredPosition;
                shipButtons.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
            }
        }

        // Only the lists on screen are rebuilt.
        if (currentViewTab1 == ScrollView.office || currentViewTab2 == ScrollView.office)
        {
            RefreshKontorStockItems();
        }
        if (currentViewTab1 == ScrollView.market || currentViewTab2 == ScrollView.market)
        {
            RefreshMarketStockItems();
        }
        if (currentViewTab1 == ScrollView.ship || currentViewTab2 == ScrollView.ship)
        {
            RefreshShipStockItems();
        }

        //Set description
        string definiton = string.Empty;
        string rightDefinition = string.Empty;
        switch (currentViewTab1)
        {
            case ScrollView.market:

                definiton = "id_glossary_buy";
                break;
            case ScrollView.office:

                definiton = "id_glossary_sell";
                break;
            case ScrollView.ship:

                definiton = "id_glossary_sell";
                break;
        }

        switch (currentViewTab2)
        {
            case ScrollView.market:

                rightDefinition = "id_glossary_buy";
                break;
            case ScrollView.office:

                rightDefinition = "id_glossary_sell";
                break;
            case ScrollView.ship:

                rightDefinition = "id_glossary_sell";
                break;
        }

        // Ship beside office involves no market, so TradeGood only moves goods between the two
        // storages and both labels switch to transport.
        if ((currentViewTab1 == ScrollView.ship || currentViewTab2 == ScrollView.ship) && (currentViewTab1 == ScrollView.office || currentViewTab2 == ScrollView.office))
        {
            rightDefinition = "id_glossary_transport";
            definiton = "id_glossary_transport";
        }

        leftColumnBuySellText.text = LocalizationManager.instance.GetLocalizedValue(definiton);
        rightColumnBuySellText.text = LocalizationManager.instance.GetLocalizedValue(rightDefinition);

    }

    private void SetItemsInView(bool view1, List<MarketGood> goodsToShow, bool setActive)
    {
    }

    private void SetItemsInView(bool view1, List<TradeGood> goodsToShow, bool setActive, StorageRoom storageRoom)
    {
    }

    /// <summary>
    /// Builds the office list from the player family's office storage in this town.
    /// </summary>
    private void RefreshKontorStockItems()
    {
        // setActive decides whether items can be traded. Office with market needs a docked ship,
        // and only a Hanse mayor allows it. With a commercial agent the mayor rule is the same.
        bool setActive = false;

        // Here the ship list is on screen beside the office, and trading needs a Hanse mayor and
        // at least one player ship in harbor.
        if (notShownView != ScrollView.ship)
        {
            if (townMenu.currentTown.mayor.faction == factions.hanse && currentPlayerShiplist.Count > 0)
            {
                setActive = true;
            }
        }
        else
        {
            // Here the office sits beside the market; a Hanse mayor is still required, and either
            // a player ship in harbor or the family's commercial agent in this town is enough.
            if (townMenu.currentTown.mayor.faction == factions.hanse)
            {
                if (currentPlayerShiplist.Count > 0 || townMenu.currentTown.commercialAgents[(Family)playerFamily] != null)
                {
                    setActive = true;
                }
            }
        }

        List<TradeGood> goodsToShow = new List<TradeGood>();

        // Only goods that pass the filter are shown, each priced with the town's current sell
        // price for the controlled player.
        foreach (var good in townMenu.currentTown.kontorStorages[(Family)GameController.instance.playerFamily].storageRoom.Values)
        {
            var filteredGood = goodFilter.FilterTradeGood(good);
            if (filteredGood != null)
            {
                filteredGood.tradeInformations[0].priceInfo = townMenu.currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, good.goodID);
                goodsToShow.Add(filteredGood);
                // The final price is copied onto the stored good as well as onto the entry shown.
                good.tradeInformations[0].currentSellPrice = filteredGood.tradeInformations[0].priceInfo.finalPrice;
            }
        }

        if (officeSorter != null)
        {
            officeSorter.ApplySort(goodsToShow);
        }

        // Only the column that currently shows the office receives the list.
        if (currentViewTab1 == ScrollView.office)
        {
            SetItemsInView(true, goodsToShow, setActive, townMenu.currentTown.kontorStorages[(Family)playerFamily]);
        }
        else if (currentViewTab2 == ScrollView.office)
        {
            SetItemsInView(false, goodsToShow, setActive, townMenu.currentTown.kontorStorages[(Family)playerFamily]);
        }
    }

    private void RefreshMarketStockItems()
    {
        bool setActive = false;

        // Ship beside market: any player ship in harbor allows trading, with no mayor requirement.
        if (notShownView != ScrollView.ship)
        {
            if (currentPlayerShiplist.Count > 0)
            {
                setActive = true;
            }
        }
        else
        {
            // Office beside market: the same rule as the office list, a Hanse mayor plus a player
            // ship or the family's commercial agent.
            if (townMenu.currentTown.mayor.faction == factions.hanse)
            {
                if (currentPlayerShiplist.Count > 0 || townMenu.currentTown.commercialAgents[(Family)GameController.instance.playerFamily] != null)
                {
                    setActive = true;
                }
            }
        }

        List<MarketGood> goodsToShow = new List<MarketGood>();

        // Market goods are filtered here but not re-priced, unlike the office and ship lists.
        foreach (var good in townMenu.currentMarket.stocklist)
        {
            var filteredGood = goodFilter.FilterMarketGood(good.Value);
            if (filteredGood == null)
            {
                continue;
            }
            goodsToShow.Add(filteredGood);
        }

        if (marketSorter != null)
        {
            marketSorter.ApplySort(goodsToShow);
        }

        if (currentViewTab1 == ScrollView.market)
        {
            SetItemsInView(true, goodsToShow, setActive);
        }
        else if (currentViewTab2 == ScrollView.market)
        {
            SetItemsInView(false, goodsToShow, setActive);
        }
    }

    /// <summary>
    /// The ship list only needs a ship when the market is shown; trading against the market also
    /// requires a Hanse mayor.
    /// </summary>
    private void RefreshShipStockItems()
    {
        bool setActive = false;

        // Market beside the ship: a player ship in harbor is enough.
        if (notShownView != ScrollView.market)
        {
            if (currentPlayerShiplist.Count > 0)
            {
                setActive = true;
            }
        }
        else
        {
            // Office beside the ship: a Hanse mayor is needed as well.
            if (townMenu.currentTown.mayor.faction == factions.hanse && currentPlayerShiplist.Count > 0)
            {
                setActive = true;
            }

        }


        List<TradeGood> goodsToShow = new List<TradeGood>();
        // With no selected ship the list stays empty, and SetItemsInView below gets a null
        // storage.
        if (currentShip != null)
        {
            foreach (var good in currentShip.storage.storageRoom.Values)
            {
                var filteredGood = goodFilter.FilterTradeGood(good);
                if (filteredGood != null)
                {
                    filteredGood.tradeInformations[0].priceInfo = townMenu.currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, good.goodID);
                    // Unlike the office list, the price is written only onto the filtered entry.
                    filteredGood.tradeInformations[0].currentSellPrice = filteredGood.tradeInformations[0].priceInfo.finalPrice;
                    goodsToShow.Add(filteredGood);
                }
            }
        }
        if (shipSorter != null)
        {
            shipSorter.ApplySort(goodsToShow);
        }
        if (currentViewTab1 == ScrollView.ship)
        {
            SetItemsInView(true, goodsToShow, setActive, currentShip != null ? currentShip.storage : null);
        }
        else if (currentViewTab2 == ScrollView.ship)
        {
            SetItemsInView(false, goodsToShow, setActive, currentShip != null ? currentShip.storage : null);
        }
    }

    /// <summary>
    /// Trades the good between the clicked view and the other shown view.
    /// </summary>
    /// <param name="item">Item.</param>
    public void TradeGood(ScrollView view, TownMarketItem item)
    {
        ScrollView viewToChangeStorage;

        // The column that was not clicked is the destination; the hidden view never takes part.
        if (view == currentViewTab1)
        {
            viewToChangeStorage = currentViewTab2;
        }
        else
        {
            viewToChangeStorage = currentViewTab1;
        }

        if (view == ScrollView.market)
        {
            if (viewToChangeStorage == ScrollView.office)
            {
                // Buying into the office is capped by the office's space and passes no captain, unlike
                // the ship purchase.
                int storableAmount = townMenu.currentTown.kontorStorages[(Family)playerFamily].CheckStorageSpace((goodId)item.currentGood.mGoodID, tradeAmount);
                TradeInformation info = townMenu.currentTown.BuyGood(GameController.instance.ControlledPlayer, (goodId)item.currentGood.mGoodID, storableAmount, (List<Individual>)null);
                // The purchase result is stored as returned, whatever count it carries.
                townMenu.currentTown.kontorStorages[(Family)playerFamily].Store(info);
                // Raised after storing, so listeners see the office already updated.
                MissionManager.instance.OnMissionEvent(new MissionEventTownStorageChanged(townMenu.currentTown, info));
                RefreshKontorStockItems();
            }

            if (viewToChangeStorage == ScrollView.ship)
            {
                // Capped by the ship's free space; the captain of the flagship of the ship's
                // convoy is passed to BuyGood, unlike the office purchase.
                int transportableAmount = currentShip.storage.CheckStorageSpace((goodId)item.currentGood.mGoodID, tradeAmount);
                TradeInformation info = townMenu.currentTown.BuyGood(GameController.instance.ControlledPlayer, (goodId)item.currentGood.mGoodID, transportableAmount, currentShip.realConvoy.FlagShip.Captain);
                // Nothing is stored when the purchase yields zero units.
                if (info.count > 0)
                {
                    Debug.Log("Store on Ship");
                    currentShip.storage.Store(info);
                }
                RefreshShipStockItems();
            }

            // The market list is refreshed for both destinations.
            RefreshMarketStockItems();
        }

        if (view == ScrollView.office)
        {
            if (viewToChangeStorage == ScrollView.market)
            {
                // sellAmount is the smaller of tradeAmount and the item's count; for example
                // tradeAmount 100 with 37 in store sells 37.
                int sellAmount = tradeAmount;
                if (item.totalCount <= sellAmount)
                {
                    sellAmount = item.totalCount;
                }

                // The sale uses the item's trade informations before they are removed from the
                // office, and passes no captain.
                townMenu.currentTown.SellGood(GameController.instance.ControlledPlayer, sellAmount, item.currentTradeInformations, (List<Individual>)null);
                townMenu.currentTown.kontorStorages[(Family)playerFamily].Remove(item.currentTradeInformations, ref sellAmount);

                // Only the market is refreshed here; the office list is rebuilt after this block
                // for both destinations.
                RefreshMarketStockItems();
            }

            if (viewToChangeStorage == ScrollView.ship)
            {
                // Bounded first by ship space and then by the item count: if CheckStorageSpace
                // gives 30 for tradeAmount 100 and the office holds 50, 30 units move.
                int sellAmount = currentShip.storage.CheckStorageSpace(item.currentGoodId, tradeAmount);
                if (item.totalCount <= sellAmount)
                {
                    sellAmount = item.totalCount;
                }

                // Remove returns the removed trade informations, and each one is stored on the
                // ship.
                var tradeInfos = townMenu.currentTown.kontorStorages[(Family)playerFamily].Remove(item.currentTradeInformations, ref sellAmount);
                foreach (var tradeInfo in tradeInfos)
                {
                    currentShip.storage.Store(tradeInfo);
                }
                RefreshShipStockItems();
            }
            RefreshKontorStockItems();
        }

        if (view == ScrollView.ship)
        {
            if (viewToChangeStorage == ScrollView.market)
            {
                // Same cap as the office sale: the smaller of tradeAmount and the item's count.
                int sellAmount = tradeAmount;
                if (item.totalCount <= sellAmount)
                {
                    sellAmount = item.totalCount;
                }

                // Remove takes the amount by ref and may change it, so it gets a copy while
                // SellGood gets the capped amount.
                int tempSell = sellAmount;

                // A banned good is refused before anything leaves the hold, so the early return
                // leaves ship and market unchanged and skips the refreshes.
                if (townMenu.currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.currentGoodId).banned)
                {
                    return;
                }

                var tradeInfos = currentShip.storage.Remove(item.currentTradeInformations, ref tempSell);

                townMenu.currentTown.SellGood(GameController.instance.ControlledPlayer, sellAmount, tradeInfos, currentShip.realConvoy.FlagShip.Captain);
                RefreshMarketStockItems();
            }

            if (viewToChangeStorage == ScrollView.office)
            {
                // Bounded by the office's free space, then by the item's count.
                int sellAmount = townMenu.currentTown.kontorStorages[(Family)playerFamily].CheckStorageSpace(item.currentGoodId, tradeAmount);
                if (item.totalCount <= sellAmount)
                {
                    sellAmount = item.totalCount;
                }

                var tradeInfos = currentShip.storage.Remove(item.currentTradeInformations, ref sellAmount);

                townMenu.currentTown.kontorStorages[(Family)playerFamily].Store(tradeInfos);

                RefreshKontorStockItems();
            }
            // The ship list is refreshed for both destinations.
            RefreshShipStockItems();
        }
    }

    #endregion

    #region MenuMarket Handling

    /// <summary>
    /// Rebuilds the list on every call and moves the selection back to the first ship.
    /// </summary>
    public void RefreshShipList()
    {
        currentPlayerShiplist.Clear();
        foreach (Ship ship in townMenu.currentMarket.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                currentPlayerShiplist.Add(ship);
            }
        }

        if (currentPlayerShiplist.Count > 0)
        {
            currentShipIndex = 0;
            AddShipIndex(0);
        }
        else
        {
            // With no ships only the ship list is refreshed; currentShip keeps whatever value it
            // had.
            RefreshShipStockItems();
        }
    }

    /// <summary>
    /// The index is added to the current position, not assigned. Each arrow appears only when a
    /// further step stays in range: with three ships, position 1 shows both and position 2 hides
    /// the right one. The list must be non-empty and the result in range, or the List indexer
    /// throws.
    /// </summary>
    public void AddShipIndex(int index)
    {
        currentShipIndex += index;
        rightShipButton.SetActive(currentShipIndex < currentPlayerShiplist.Count - 1);
        leftShipButton.SetActive(currentShipIndex > 0);
        currentShip = currentPlayerShiplist[currentShipIndex];
        shipName.text = currentShip.mName;
        RefreshShipStockItems();
    }

    //Multiple
    public void SetTradeAmount(int id)
    {
        // Id 1 comes from the toggles and id 2 from the slider; each path updates the other
        // control so both show the same amount.
        if (id == 1)
        {
            // Checked in order, so if several toggles are on, the last one wins.
            if (tradeAmountToggles[0].isOn)
            {
                tradeAmount = 1;
            }
            if (tradeAmountToggles[1].isOn)
            {
                tradeAmount = 10;
            }
            if (tradeAmountToggles[2].isOn)
            {
                tradeAmount = 100;
            }
            tradeAmountSlider.value = tradeAmount;
        }
        if (id == 2)
        {
            // The slider value is truncated to an int; a value such as 37 leaves all three toggles
            // off.
            tradeAmount = (int)tradeAmountSlider.value;
            tradeAmountToggles[0].isOn = tradeAmount == 1;
            tradeAmountToggles[1].isOn = tradeAmount == 10;
            tradeAmountToggles[2].isOn = tradeAmount == 100;
        }
        tradeAmountText.text = tradeAmount.ToString();
    }

    /// <summary>
    /// Rebuilds both filter kinds, then refreshes only the lists on screen.
    /// </summary>
    public void RebuildFilters()
    {
        goodFilter.RebuildFiltersMarketGood();
        goodFilter.RebuildFiltersTradeInfo();
        if (currentViewTab1 == ScrollView.office || currentViewTab2 == ScrollView.office)
        {
            RefreshKontorStockItems();
        }
        if (currentViewTab1 == ScrollView.market || currentViewTab2 == ScrollView.market)
        {
            RefreshMarketStockItems();
        }
        if (currentViewTab1 == ScrollView.ship || currentViewTab2 == ScrollView.ship)
        {
            RefreshShipStockItems();
        }
    }

    public void SetSortState(int sortID)
    {
        // Ids 0, 3 and 5 pick count, volume and price for the left column, and 10, 13 and 15 do
        // the same for the right; any other id does nothing.
        if (sortID == 0)
        {
            // The incremented state is kept in a local because ResetSorter zeroes every state of
            // the column, this one included. Example: count at 2, click gives nextState 3, reset,
            // 3 % 3 = 0, so the sorter is cleared; any other column of that tab restarts at 1.
            int nextState = ++tab1CountSortState;
            ResetSorter(0);
            tab1CountSortState = nextState % 3;
            tab1CountSortImage.sprite = sortSprites[tab1CountSortState];
            // The sorter is chosen by the view currently in that column, so it attaches to the
            // office, market or ship list rather than to the column.
            ApplySortState(currentViewTab1, tab1CountSortState, 0);
        }
        if (sortID == 3)
        {
            int nextState = ++tab1VolumeSortState;
            ResetSorter(0);
            tab1VolumeSortState = nextState % 3;
            tab1VolumeSortImage.sprite = sortSprites[tab1VolumeSortState];
            ApplySortState(currentViewTab1, tab1VolumeSortState, 1);
        }
        if (sortID == 5)
        {
            int nextState = ++tab1PriceSortState;
            ResetSorter(0);
            tab1PriceSortState = nextState % 3;
            tab1PriceSortImage.sprite = sortSprites[tab1PriceSortState];
            ApplySortState(currentViewTab1, tab1PriceSortState, 2);
        }
        if (sortID == 10)
        {
            int nextState = ++tab2CountSortState;
            ResetSorter(1);
            tab2CountSortState = nextState % 3;
            tab2CountSortImage.sprite = sortSprites[tab2CountSortState];
            ApplySortState(currentViewTab2, tab2CountSortState, 0);
        }
        if (sortID == 13)
        {
            int nextState = ++tab2VolumeSortState;
            ResetSorter(1);
            tab2VolumeSortState = nextState % 3;
            tab2VolumeSortImage.sprite = sortSprites[tab2VolumeSortState];
            ApplySortState(currentViewTab2, tab2VolumeSortState, 1);
        }
        if (sortID == 15)
        {
            int nextState = ++tab2PriceSortState;
            ResetSorter(1);
            tab2PriceSortState = nextState % 3;
            tab2PriceSortImage.sprite = sortSprites[tab2PriceSortState];
            ApplySortState(currentViewTab2, tab2PriceSortState, 2);
        }
    }

    /// <summary>
    /// sorterType 0, 1 and 2 mean count, volume and price. State 0 removes the view's sorter, state
    /// 1 builds it with true and state 2 with false; office and ship use TI sorters, the market
    /// uses MG sorters, and the view's list is refreshed at once.
    /// </summary>
    private void ApplySortState(ScrollView viewID, int sortState, int sorterType)
    {
        if (viewID == ScrollView.office)
        {
            if (sortState == 0)
            {
                officeSorter = null;
            }
            else
            {
                switch (sorterType)
                {
                    case 0:
                        officeSorter = new TICountSorter(sortState == 1);
                        break;
                    case 1:
                        officeSorter = new TIVolumeSorter(sortState == 1);
                        break;
                    case 2:
                        officeSorter = new TIPriceSorter(sortState == 1);
                        break;
                }
            }
            RefreshKontorStockItems();
        }
        else if (viewID == ScrollView.market)
        {
            if (sortState == 0)
            {
                marketSorter = null;
            }
            else
            {
                switch (sorterType)
                {
                    case 0:
                        marketSorter = new MGCountSorter(sortState == 1);
                        break;
                    case 1:
                        marketSorter = new MGVolumeSorter(sortState == 1);
                        break;
                    case 2:
                        marketSorter = new MGPriceSorter(sortState == 1);
                        break;
                }
            }
            RefreshMarketStockItems();
        }
        else if (viewID == ScrollView.ship)
        {
            if (sortState == 0)
            {
                shipSorter = null;
            }
            else
            {
                switch (sorterType)
                {
                    case 0:
                        shipSorter = new TICountSorter(sortState == 1);
                        break;
                    case 1:
                        shipSorter = new TIVolumeSorter(sortState == 1);
                        break;
                    case 2:
                        shipSorter = new TIPriceSorter(sortState == 1);
                        break;
                }
            }
            RefreshShipStockItems();
        }
    }

    /// <summary>
    /// Resets only one column's state fields and icons (0 left, 1 right); sorters already assigned
    /// to views stay until ApplySortState replaces them.
    /// </summary>
    private void ResetSorter(int view)
    {
        switch (view)
        {
            case 0:
                tab1CountSortState = 0;
                tab1CountSortImage.sprite = sortSprites[0];
                tab1PriceSortState = 0;
                tab1PriceSortImage.sprite = sortSprites[0];
                tab1VolumeSortState = 0;
                tab1VolumeSortImage.sprite = sortSprites[0];
                break;
            case 1:
                tab2CountSortState = 0;
                tab2CountSortImage.sprite = sortSprites[0];
                tab2PriceSortState = 0;
                tab2PriceSortImage.sprite = sortSprites[0];
                tab2VolumeSortState = 0;
                tab2VolumeSortImage.sprite = sortSprites[0];
                break;
        }
    }

    //Button Functions
    public void SelectCommercialAgent()
    {
        // Opens the individual view for this town's commercial agent of the player's family.
        GameController.instance.ui.individualView.Init(townMenu.currentTown.commercialAgents[(Family)GameController.instance.playerFamily], false, false, false);
    }



    #endregion
}
