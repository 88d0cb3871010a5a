/*
 * Drives a trading page that shows two of three storages side by side: the town market, the player
 * family's kontor in the current town, and the selected docked ship. The third storage is held in
 * freeLocation and drawn small in the center. Showing the page picks the starting layout, the
 * switch buttons swap one side with the free slot, and the ship buttons step through the
 * controlled player's ships in harbor. TradeGood moves goods between the two shown storages,
 * buying from or selling to the town whenever the market is one end, then refreshes the lists it
 * touched. Each Refresh method finds the side that shows its storage, builds a list filtered by
 * marketFilters, and hands that list to that side's view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The page keeps three storage locations spread over two views plus freeLocation, and each appears
/// exactly once. OnShowPage sets up a valid arrangement, and the switch handlers only swap values,
/// so the arrangement stays valid.
/// </summary>
public class MarketMenuPage : TabPageController
{
    [Header("Market Views")] [SerializeField]
    MarketItemView leftMarketView;

    [SerializeField] MarketItemView rightMarketView;

    /// <summary>
    /// Supplies the trade amount (Amount) and the quality and category sets that every refresh
    /// method filters goods against. OnInit gives it a back-reference to this page.
    /// </summary>
    [SerializeField] public MarketFilters marketFilters;

    [SerializeField] RectTransform leftImageLocation;

    [SerializeField] RectTransform rightImageLocation;

    /// <summary>
    /// The center anchor, used for whichever icon group belongs to freeLocation.
    /// </summary>
    [SerializeField] RectTransform centerImageLocation;
    [SerializeField] RectTransform marketImage;
    [SerializeField] RectTransform shipImages;
    [SerializeField] RectTransform kontorImages;
    [SerializeField] GameObject shipEnabledImage;
    [SerializeField] GameObject shipDisabledImage;
    [SerializeField] GameObject kontorNoHanseImage;
    [SerializeField] GameObject kontorIsHanseImage;
    [SerializeField] GameObject kontorWasHanseImage;
    [SerializeField] GameObject agentPresent;
    [SerializeField] GameObject agentAbsent;
    [SerializeField] RawImage portraitForAgent;

    [Header("Ship List")] [SerializeField] Text shipNameText;

    [SerializeField] GameObject nextShipButton;

    [SerializeField] GameObject previousShipButton;


    [Header("Buttons")] [SerializeField] StyledButton buyKontorButtonLeft;

    [SerializeField] StyledButton buyKontorButtonRight;

    /// <summary>
    /// Set in OnInit by casting the owning window controller. Every town, market and kontor lookup
    /// goes through it.
    /// </summary>
    TownMenuController townMenuController;

    PlayerFamily playerFamily;

    /// <summary>
    /// Captured from townMenuController in OnShowPage and read by the refresh and agent lookups.
    /// Some of those paths read townMenuController.CurrentTown directly instead.
    /// </summary>
    Town currentTown;

    /// <summary>
    /// Ships in the current market's harbor whose convoy owner is the controlled player.
    /// UpdateShipList rebuilds this list on each show and update.
    /// </summary>
    List<Ship> currentPlayerShiplist = new List<Ship>();

    /// <summary>
    /// Position of currentShip in currentPlayerShiplist. It survives a rebuild of the list if it is
    /// still in range; otherwise UpdateShipList resets it to 0.
    /// </summary>
    int currentShipIndex = 0;
    /// <summary>
    /// Null when the player has no ship in harbor. RefreshShipItems then fills the ship view with
    /// an empty, non-interactable list.
    /// </summary>
    Ship currentShip;

    /// <summary>
    /// Scale applied to whichever icon group sits in the center free slot. The groups shown on the
    /// left and right are reset to scale 1.
    /// </summary>
    [Header("Storage Locations")] [SerializeField]
    private float smallButtonScale = 0.7f;

    /// <summary>
    /// The one storage location that neither view currently shows. The switch buttons trade it with
    /// the left or right view's location.
    /// </summary>
    private MarketItemView.StorageLocation freeLocation;

    public MarketItemView LeftMarketView => leftMarketView;

    public MarketItemView RightMarketView => rightMarketView;

    public Ship CurrentShip => currentShip;

    /// <summary>
    /// Asks both views to refresh their own item data. Unlike the Refresh methods below, this does
    /// not rebuild the lists.
    /// </summary>
    public void RefreshItemData()
    {
        rightMarketView.RefreshItemData();
        leftMarketView.RefreshItemData();
    }

    /// <summary>
    /// Advances to the next docked ship and reloads all three lists with their sorting kept.
    /// Example with 3 ships at index 1: index 1 equals Count-2, so the next button is hidden and
    /// the index becomes 2.
    /// </summary>
    public void OnNextShipButtonClick()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);

        // Already on the last ship, so there is nothing to advance to. The button is hidden and
        // nothing changes.
        if (currentShipIndex >= currentPlayerShiplist.Count - 1)
        {
            nextShipButton.SetActive(false);
            return;
        }
        // Moving onto the last ship, so the next button can't be used again.
        if (currentShipIndex == currentPlayerShiplist.Count - 2)
        {
            nextShipButton.SetActive(false);
        }
        // Leaving the first ship means going back is now possible.
        if (currentShipIndex == 0)
        {
            previousShipButton.SetActive(true);
        }
        currentShipIndex++;
        currentShip = currentPlayerShiplist[currentShipIndex];
        shipNameText.text = currentShip.mName;

        // All three are refreshed because the ship and market interactability and the sell prices
        // depend on the selected ship and the current layout.
        RefreshShipItems(false);
        RefreshMarketItems(false);
        RefreshKontorItems(false);
    }

    /// <summary>
    /// Mirror of OnNextShipButtonClick. Example with 3 ships at index 2: the next button is shown
    /// again, index 2 is not 1, so the previous button stays visible, and the index becomes 1.
    /// </summary>
    public void OnPreviousShipButtonClick()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);

        if (currentShipIndex <= 0)
        {
            previousShipButton.SetActive(false);
            return;
        }

        if (currentShipIndex == 1)
        {
            previousShipButton.SetActive(false);
        }
        if (currentShipIndex == currentPlayerShiplist.Count - 1)
        {
            nextShipButton.SetActive(true);
        }
        currentShipIndex--;
        currentShip = currentPlayerShiplist[currentShipIndex];
        shipNameText.text = currentShip.mName;

        RefreshShipItems(false);
        RefreshMarketItems(false);
        RefreshKontorItems(false);
    }

    /// <summary>
    /// Trades the left view's location with the free slot. Example: left Market and free Kontor
    /// become left Kontor and free Market. The icons are then moved, and every list is rebuilt with
    /// its sorting reset.
    /// </summary>
    public void OnSwitchLeftViewButtonClick()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        // The swap goes through a temporary so the two values exchange and each location stays
        // held by exactly one of left, right or free.
        var tempLocation = leftMarketView.CurrentLocation;
        leftMarketView.CurrentLocation = freeLocation;
        freeLocation = tempLocation;
        UpdateLocationImages();
        UpdateMarketViews(true);
    }

    public void OnSwitchRightViewButtonClick()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        var tempLocation = rightMarketView.CurrentLocation;
        rightMarketView.CurrentLocation = freeLocation;
        freeLocation = tempLocation;
        UpdateLocationImages();
        UpdateMarketViews(true);
    }

    /// <summary>
    /// A kontor costs 2500. Only a town missing from townsWithKontor gets a button.
    /// </summary>
    public void OnBuyKontorButtonClick()
    {
        // With too little money nothing happens. After a purchase, the refresh hides the buy
        // button because the town is now in townsWithKontor.
        if (GameController.instance.playerFamily.playerTrader.Money >= 2500f)
        {
            GameController.instance.playerFamily.playerTrader.Money -= 2500f;
            GameController.instance.playerFamily.townsWithKontor.Add(townMenuController.CurrentTown);
            UpdateMarketViews(true);
        }
    }

    /// <summary>
    /// location is the storage the clicked item came from. If the left view shows that location,
    /// left is the source and right is the target; otherwise right is treated as the source. The
    /// action is chosen from the source and target pair, and each branch caps the amount before
    /// moving goods.
    /// </summary>
    public void TradeGood(MarketItemView.StorageLocation location, TownMarketItem item)
    {
        MarketItemView baseItemView;
        MarketItemView targetItemView;

        if (leftMarketView.CurrentLocation == location)
        {
            baseItemView = leftMarketView;
            targetItemView = rightMarketView;
        }
        else
        {
            baseItemView = rightMarketView;
            targetItemView = leftMarketView;
        }
        // Each case ends by refreshing the source list. The target list is refreshed inside the
        // branch that wrote to it.
        switch (baseItemView.CurrentLocation)
        {
            case MarketItemView.StorageLocation.Market:
                // Market to kontor: the purchase is capped by the kontor's free space for this
                // good, then made in the agent's or captains' name and stored in the kontor.
                if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Kontor)
                {
                    int realCount = townMenuController.CurrentTown.kontorStorages[playerFamily].CheckStorageSpace((goodId) item.currentGood.mGoodID,
                        marketFilters.Amount);

                    // BuyGood returns trade information that describes what was actually bought,
                    // and that is what gets stored.
                    var information = townMenuController.CurrentTown.BuyGood(
                        GameController.instance.ControlledPlayer,
                        (goodId) item.currentGood.mGoodID,
                        realCount,
                        this.GetTradeAgentOrAllCaptainsForDockedShips());
                    townMenuController.CurrentTown.kontorStorages[playerFamily].Store(information);
                    RefreshKontorItems(false);
                }
                else if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Ship)
                {
                    // Market to ship: the purchase is capped by the selected ship's free space for
                    // the good, and the flagship captain of the ship's convoy is named as the
                    // buyer.
                    int realCount = currentShip.storage.CheckStorageSpace((goodId) item.currentGood.mGoodID,
                        marketFilters.Amount);

                    var information = townMenuController.CurrentTown.BuyGood(
                        GameController.instance.ControlledPlayer,
                        (goodId) item.currentGood.mGoodID,
                        realCount,
                        this.currentShip.realConvoy.FlagShip.Captain);

                    // Goods are stored only when the returned count is positive.
                    if(information.count > 0)
                        currentShip.storage.Store(information);

                    RefreshShipItems(false);
                }

                RefreshMarketItems(false);

                break;
            case MarketItemView.StorageLocation.Kontor:
                if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Market)
                {
                    // Kontor to market: the amount is the filter amount, lowered to the item's
                    // total. Example: Amount 50 with 30 in store sells 30.
                    int count = marketFilters.Amount;

                    if (item.totalCount <= count)
                        count = item.totalCount;

                    // The sale uses the item's own trade information entries, and the same count
                    // is then taken out of the kontor. Remove takes count by ref, so it may come
                    // back changed.
                    townMenuController.CurrentTown.SellGood(
                        GameController.instance.ControlledPlayer,
                        count,
                        item.currentTradeInformations,
                        this.GetTradeAgentOrAllCaptainsForDockedShips());
                    townMenuController.CurrentTown.kontorStorages[playerFamily].Remove(item.currentTradeInformations, ref count);

                    RefreshMarketItems(false);
                }
                else if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Ship)
                {
                    // Kontor to ship: the amount is first capped by the ship's free space and then
                    // by what the kontor holds. Example: space for 20 with 30 held moves 20.
                    int realCount = currentShip.storage.CheckStorageSpace(item.currentGoodId, marketFilters.Amount);
                    
                    if (item.totalCount <= realCount)
                        realCount = item.totalCount;

                    // Remove hands back the entries it took out, and each entry is stored on the
                    // ship so its per-entry information carries over.
                    var information = townMenuController.CurrentTown.kontorStorages[playerFamily]
                        .Remove(item.currentTradeInformations, ref realCount);
                    foreach (var info in information)
                    {
                        currentShip.storage.Store(info);
                    }

                    RefreshShipItems(false);
                }

                // Every kontor branch, including one whose target matches neither case, ends with
                // the kontor list being rebuilt.
                RefreshKontorItems(false);

                break;
            case MarketItemView.StorageLocation.Ship:
                if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Market)
                {
                    int count = marketFilters.Amount;

                    if (item.totalCount <= count)
                        count = item.totalCount;

                    // Ship to market: realCount is a separate copy because Remove may change it
                    // through ref, while SellGood is passed the capped count.
                    int realCount = count;
                    // If the town bans selling this good, the method returns before anything is
                    // removed and without refreshing any list.
                    if (townMenuController.CurrentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.currentGoodId).banned)
                        return ;

                    // Goods come off the ship first, and the entries that were removed are what is
                    // sold to the town in the flagship captain's name.
                    var information = currentShip.storage.Remove(item.currentTradeInformations, ref realCount);

                    townMenuController.CurrentTown.SellGood(
                        GameController.instance.ControlledPlayer,
                        count,
                        information,
                        this.currentShip.realConvoy.FlagShip.Captain);

                    RefreshMarketItems(false);
                }
                else if (targetItemView.CurrentLocation == MarketItemView.StorageLocation.Kontor)
                {
                    // Ship to kontor: the amount is capped by the kontor's free space for the good
                    // and then by the item's total on the ship.
                    int realCount = townMenuController.CurrentTown.kontorStorages[playerFamily].CheckStorageSpace(item.currentGoodId,
                        marketFilters.Amount);

                    if (item.totalCount <= realCount)
                        realCount = item.totalCount;

                    // Whatever Remove takes from the ship is stored in the kontor as it is.
                    var information = currentShip.storage
                        .Remove(item.currentTradeInformations, ref realCount);
                    townMenuController.CurrentTown.kontorStorages[playerFamily].Store(information);

                    RefreshKontorItems(false);
                }
                // The ship list is rebuilt after either ship branch.
                RefreshShipItems(false);
                break;
        }
    }

    /// <summary>
    /// Picks who trades for the kontor. If this family has a commercial agent in the current town,
    /// the result is just that agent. Otherwise it is the flagship captain of each docked player
    /// ship, with duplicates dropped. The list is empty if there is no agent and no docked ship.
    /// </summary>
    List<Individual> GetTradeAgentOrAllCaptainsForDockedShips()
    {
        List<Individual> targets = new List<Individual>();

        if (currentTown.commercialAgents[this.playerFamily] != null)
        {
            targets.Add(this.currentTown.commercialAgents[this.playerFamily]);
            return targets;
        }
        // Several ships can share a convoy and so one flagship captain; the Contains check adds
        // each captain once.
        foreach (var ship in this.currentPlayerShiplist)
        {
            if (!targets.Contains(ship.realConvoy.FlagShip.Captain))
            {
                targets.Add(ship.realConvoy.FlagShip.Captain);
            }
        }
        return targets;
    }

    /// <summary>
    /// One-time setup before the page is shown.
    /// </summary>
    protected override void OnInit()
    {
   
        // The cast requires the owning window controller to be a TownMenuController.
        this.townMenuController = (TownMenuController)this.WindowController;

        this.playerFamily = GameController.instance.playerFamily;

        // Each view gets a reference to the other before any items are set on it.
        leftMarketView.OtherItemView = rightMarketView;
        rightMarketView.OtherItemView = leftMarketView;

        // Runs both filter change handlers once so the filters' state matches their toggles before
        // the first refresh reads Qualities, Categories and Amount.
        marketFilters.OnToggleValueChanged();
        marketFilters.OnAmountTogglesValueChanged();

        // Gives the filters a reference back to this page.
        marketFilters.MarketMenu = this;
    }

    /// <summary>
    /// Sets the starting layout for the current town. With docked ships it shows market on the left
    /// and ship on the right; otherwise market and kontor, and the ship goes to the free slot.
    /// </summary>
    protected override void OnShowPage()
    {
        currentTown = townMenuController.CurrentTown;
        // The ship list must be rebuilt before the layout branch, because the branch tests its
        // count. The ship refresh run inside it may still see the old layout, but
        // UpdateMarketViews below rebuilds every list again.
        UpdateShipList();

        if (currentPlayerShiplist.Count > 0)
        {
            rightMarketView.CurrentLocation = MarketItemView.StorageLocation.Ship;
            leftMarketView.CurrentLocation = MarketItemView.StorageLocation.Market;
            freeLocation = MarketItemView.StorageLocation.Kontor;
        }
        else
        {
            rightMarketView.CurrentLocation = MarketItemView.StorageLocation.Kontor;
            leftMarketView.CurrentLocation = MarketItemView.StorageLocation.Market;
            freeLocation = MarketItemView.StorageLocation.Ship;
        }
        
        UpdateLocationImages();
        UpdateMarketViews(true);
    }

    /// <summary>
    /// Periodic refresh that keeps each view's current location and sorting.
    /// </summary>
    protected override void OnUpdatePage()
    {

        // Reassigns each view's location to its own value, which runs it through the
        // CurrentLocation setter again without changing the layout.
        rightMarketView.CurrentLocation = rightMarketView.CurrentLocation;
        leftMarketView.CurrentLocation = leftMarketView.CurrentLocation;
        UpdateShipList();
        UpdateMarketViews(false);
    }

    /// <summary>
    /// Collects this player's ships from the current market's harbor and updates currentShip, the
    /// ship name and the stepping buttons.
    /// </summary>
    void UpdateShipList()
    {
        currentPlayerShiplist.Clear();

        // Ships whose convoy owner is not the controlled player are skipped.
        foreach (var ship in townMenuController.CurrentMarket.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                currentPlayerShiplist.Add(ship);
                
            }
        }
        if (currentPlayerShiplist.Count == 0)
        {
            nextShipButton.SetActive(false);
            previousShipButton.SetActive(false);
            currentShip = null;
        }
        else
        {
            // Keeps the selected index while it is still valid. Example: index 2 with only 2 ships
            // left falls back to 0, which hides the previous button and shows the next one.
            if (currentShipIndex >= currentPlayerShiplist.Count)
                currentShipIndex = 0;
            previousShipButton.SetActive(currentShipIndex > 0);
            nextShipButton.SetActive(currentShipIndex < currentPlayerShiplist.Count - 1);
            currentShip = currentPlayerShiplist[currentShipIndex];
            shipNameText.text = currentShip.mName;
        }
        RefreshShipItems(false);
    }

    /// <summary>
    /// Rebuilds the view that shows the ship, if either view does; otherwise it does nothing. Fresh
    /// and spoiled stock are merged so that each spoiled entry sits directly after the fresh entry
    /// of the same good.
    /// </summary>
    void RefreshShipItems(bool resetSorting)
    {
        MarketItemView baseItemView;
        MarketItemView otherItemView;

        if (rightMarketView.CurrentLocation == MarketItemView.StorageLocation.Ship)
        {
            baseItemView = rightMarketView;
            otherItemView = leftMarketView;
        }
        else if (leftMarketView.CurrentLocation == MarketItemView.StorageLocation.Ship)
        {
            baseItemView = leftMarketView;
            otherItemView = rightMarketView;
        }
        else return;
        // The view is cleared before items are set, including when no ship is selected.
        baseItemView.Clear();

        if (currentShip == null)
        {

            List<TradeGood> sortedList1 = new List<TradeGood>();
            baseItemView.SetItems(sortedList1, null, null, false, resetSorting);

        }
        else
        {
            // Ship goods can be traded with the market at any time, but with the kontor only when
            // the town's mayor belongs to the hanse faction.
            bool interactable = false;
            if (otherItemView.CurrentLocation == MarketItemView.StorageLocation.Market)
            {
                interactable = true;

            }
            else if (otherItemView.CurrentLocation == MarketItemView.StorageLocation.Kontor && townMenuController.CurrentTown.mayor.faction == factions.hanse)
            {
                interactable = true;
            }

            List<TradeGood> sortedList = new List<TradeGood>();

            List<TradeGood> allGoodsList1 = new List<TradeGood>();
            List<TradeGood> allGoodsList3 = new List<TradeGood>();

            // Only goods whose quality and category are both enabled in the filters are listed.
            foreach (var item in currentShip.storage.storageRoom.Values)
            {
                var good = GameController.instance.mBaseGoods[item.goodID];
                if (!marketFilters.Qualities.Contains(good.mQuality))
                    continue;
                if (!marketFilters.Categories.Contains(good.category))
                    continue;
                // Writes the town's current sell price into the first trade information entry of
                // each listed good. This changes the stored items themselves and needs each item
                // to hold at least one entry.
                item.tradeInformations[0].priceInfo =
                    currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.goodID);
                item.tradeInformations[0].currentSellPrice = item.tradeInformations[0].priceInfo.finalPrice;
                allGoodsList1.Add(item);
            }
            foreach (var item in currentShip.storage.storageRoomSpoiled.Values)
            {
                var good = GameController.instance.mBaseGoods[item.goodID];
                if (!marketFilters.Qualities.Contains(good.mQuality))
                    continue;
                if (!marketFilters.Categories.Contains(good.category))
                    continue;
                item.tradeInformations[0].priceInfo =
                    currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.goodID);
                item.tradeInformations[0].currentSellPrice = item.tradeInformations[0].priceInfo.finalPrice;
                allGoodsList3.Add(item);
            }

            // A copy of the spoiled list is consumed by the merge, so allGoodsList3 keeps every
            // filtered spoiled good for SetItems.
            List<TradeGood> allGoodsList4 = new List<TradeGood>(allGoodsList3);

            // Each fresh good is followed by the first spoiled good with the same goodID, and that
            // spoiled good is then dropped from the copy. Example: fresh [A, B] and spoiled [B',
            // C'] give [A, B, B'], and C' is left over.
            foreach (var goodMain in allGoodsList1)
            {
                sortedList.Add(goodMain);
                TradeGood removeCandidate = null;

                foreach (var good in allGoodsList4)
                {
                    if (good.goodID == goodMain.goodID)
                    {
                        sortedList.Add(good);
                        removeCandidate = good;
                        break;
                    }
                }
                if (removeCandidate != null)
                    allGoodsList4.Remove(removeCandidate);
            }
            // Spoiled goods with no fresh counterpart go at the end, so the example ends as [A, B,
            // B', C'].
            sortedList.AddRange(allGoodsList4);
            baseItemView.SetItems(sortedList, allGoodsList3, currentShip.storage, interactable, resetSorting);
        }
    }

    /// <summary>
    /// Rebuilds the view that shows the market, if any, from the current market's stock list. Goods
    /// with zero stock are skipped.
    /// </summary>
    void RefreshMarketItems(bool resetSorting)
    {
        MarketItemView baseItemView;
        MarketItemView targetMarketView;

        if (rightMarketView.CurrentLocation == MarketItemView.StorageLocation.Market)
        {
            baseItemView = rightMarketView;
            targetMarketView = leftMarketView;
        }
        else if (leftMarketView.CurrentLocation == MarketItemView.StorageLocation.Market)
        {
            baseItemView = leftMarketView;
            targetMarketView = rightMarketView;
        }
        else return;

        // Buying to a ship needs at least one docked ship. Buying to the kontor needs a hanse town
        // plus either an agent or a docked ship, which matches the buyers TradeGood can name.
        bool interactable = false;

        if (targetMarketView.CurrentLocation == MarketItemView.StorageLocation.Ship)
        {
            interactable = currentPlayerShiplist.Count > 0;
        }
        else if (targetMarketView.CurrentLocation == MarketItemView.StorageLocation.Kontor && townMenuController.CurrentTown.mayor.faction == factions.hanse)
        {
            if (currentTown.commercialAgents[this.playerFamily] != null)
                interactable = true;
            else if (currentPlayerShiplist.Count > 0)
                interactable = true;
        }

        List<MarketGood> sortedList = new List<MarketGood>();
        foreach (var item in townMenuController.CurrentMarket.stocklist)
        {
            var good = item.Value;
            var baseGood = GameController.instance.mBaseGoods[(goodId) good.mGoodID];
            if (good.count == 0)
                continue;
            if (!marketFilters.Qualities.Contains(baseGood.mQuality))
                continue;
            if (!marketFilters.Categories.Contains(baseGood.category))
                continue;
            
            sortedList.Add(good);
        }
        // Market goods use the SetItems overload that takes no spoiled list and no storage.
        baseItemView.SetItems(sortedList, interactable, resetSorting);
    }

    /// <summary>
    /// Rebuilds the view that shows this family's kontor in the current town. It uses the same
    /// filter, pricing and fresh-then-spoiled merge as RefreshShipItems.
    /// </summary>
    void RefreshKontorItems(bool resetSorting)
    {
        // Both buy buttons are hidden first, so both stay hidden when no view shows the kontor.
        // Otherwise only the button on the kontor's side is shown, and only if the town is not yet
        // in townsWithKontor.
        buyKontorButtonLeft.gameObject.SetActive(false);
        buyKontorButtonRight.gameObject.SetActive(false);
        MarketItemView baseItemView;
        MarketItemView targetMarketView;

        if (rightMarketView.CurrentLocation == MarketItemView.StorageLocation.Kontor)
        {
            baseItemView = rightMarketView;
            targetMarketView = leftMarketView;
        }
        else if (leftMarketView.CurrentLocation == MarketItemView.StorageLocation.Kontor)
        {
            baseItemView = leftMarketView;
            targetMarketView = rightMarketView;
        }
        else return;
        (baseItemView == leftMarketView ? buyKontorButtonLeft : buyKontorButtonRight).gameObject.SetActive(!playerFamily.townsWithKontor.Contains(townMenuController.CurrentTown));

        bool interactable = false;

        // Kontor goods can be moved only in a hanse town: to a ship when a ship is docked, and to
        // the market when there is an agent or a docked ship.
        if (townMenuController.CurrentTown.mayor.faction == factions.hanse)
        {
            if (targetMarketView.CurrentLocation == MarketItemView.StorageLocation.Ship)
            {
                if (currentPlayerShiplist.Count > 0)
                    interactable = true;
            }
            else if (targetMarketView.CurrentLocation == MarketItemView.StorageLocation.Market)
            {
                if (currentTown.commercialAgents[this.playerFamily] != null)
                    interactable = true;
                else if (currentPlayerShiplist.Count > 0)
                    interactable = true;
            }
        }

        

        List<TradeGood> sortedList = new List<TradeGood>();

        List<TradeGood> goodsInStorage2 = new List<TradeGood>();
        List<TradeGood> goodsInStorage3 = new List<TradeGood>();

        foreach (var item in currentTown.kontorStorages[playerFamily].storageRoom.Values)
        {
            var good = GameController.instance.mBaseGoods[item.goodID];
            if (!marketFilters.Qualities.Contains(good.mQuality))
                continue;
            if (!marketFilters.Categories.Contains(good.category))
                continue;
            item.tradeInformations[0].priceInfo =
                currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.goodID);
            item.tradeInformations[0].currentSellPrice = item.tradeInformations[0].priceInfo.finalPrice;
            goodsInStorage2.Add(item);
        }
        foreach (var item in currentTown.kontorStorages[playerFamily].storageRoomSpoiled.Values)
        {
            var good = GameController.instance.mBaseGoods[item.goodID];
            if (!marketFilters.Qualities.Contains(good.mQuality))
                continue;
            if (!marketFilters.Categories.Contains(good.category))
                continue;
            item.tradeInformations[0].priceInfo =
                currentTown.GetSellPriceFor(GameController.instance.ControlledPlayer, item.goodID);
            item.tradeInformations[0].currentSellPrice = item.tradeInformations[0].priceInfo.finalPrice;
            goodsInStorage3.Add(item);
        }
        // Unlike the ship version, the merge here removes matched entries from goodsInStorage3
        // itself. After the loop it holds only spoiled goods with no fresh counterpart, and that
        // reduced list is what SetItems receives.
        foreach (var goodMain in goodsInStorage2)
        {
            sortedList.Add(goodMain);
            TradeGood removeCandidate = null;
            foreach (var good in goodsInStorage3)
            {
                if (good.goodID == goodMain.goodID)
                {
                    sortedList.Add(good);
                    removeCandidate = good;
                    break;
                }
            }
            if (removeCandidate != null)
                goodsInStorage3.Remove(removeCandidate);
        }
        sortedList.AddRange(goodsInStorage3);
        baseItemView.SetItems(sortedList, goodsInStorage3 as List<TradeGood>, currentTown.kontorStorages[playerFamily], interactable, resetSorting);
    }

    /// <summary>
    /// Updates the status icons for the town's hanse standing, the agent and ship availability,
    /// then rebuilds all three lists with the given sorting flag.
    /// </summary>
    void UpdateMarketViews(bool resetSorting)
    {
        kontorNoHanseImage.SetActive(false);
        kontorWasHanseImage.SetActive(false);
        kontorIsHanseImage.SetActive(false);
        // In a hanse town the agent icon shows whether this family has a commercial agent there,
        // and the agent's portrait is loaded when one exists.
        if (townMenuController.CurrentTown.mayor.faction == factions.hanse)
        {
            kontorIsHanseImage.SetActive(true);
            if (townMenuController.CurrentTown.commercialAgents[GameController.instance.playerFamily] == null)
            {
                agentAbsent.SetActive(true);
                agentPresent.SetActive(false);
            }
            else
            {
                agentAbsent.SetActive(false);
                agentPresent.SetActive(true);
                portraitForAgent.texture = GameController.GetPortraitForIndividual(townMenuController.CurrentTown.commercialAgents[GameController.instance.playerFamily]);
            }
        }
        else
        {
            // Outside the hanse, the kontor icon tells whether the market was once a hanse member.
            // Both agent icons are hidden.
            if (townMenuController.CurrentMarket.wasHanseMember)
            {
                kontorWasHanseImage.SetActive(true);
            }
            else
            {
                kontorNoHanseImage.SetActive(true);
            }
            agentPresent.SetActive(false);
            agentAbsent.SetActive(false);
        }

        // Exactly one of the two ship icons is active, depending on whether any player ship is
        // docked.
        shipEnabledImage.SetActive(currentPlayerShiplist.Count > 0);
        shipDisabledImage.SetActive(currentPlayerShiplist.Count < 1);

        // RefreshKontorItems also sets the buy kontor buttons, so it must run whenever the layout
        // or kontor ownership changes.
        this.RefreshKontorItems(resetSorting);
        this.RefreshMarketItems(resetSorting);
        this.RefreshShipItems(resetSorting);
    }

    /// <summary>
    /// Moves each icon group to the anchor of the slot its storage occupies: left and right at full
    /// size, and the free slot in the center at smallButtonScale. Because the three locations are
    /// always distinct, each group is placed once.
    /// </summary>
    void UpdateLocationImages()
    {
        

        switch (leftMarketView.CurrentLocation)
        {
            case MarketItemView.StorageLocation.Kontor:
                kontorImages.anchoredPosition = leftImageLocation.anchoredPosition;
                kontorImages.localScale = new Vector3(1f,1f,1f);
                    break;
            case MarketItemView.StorageLocation.Market:
                marketImage.anchoredPosition = leftImageLocation.anchoredPosition;
                marketImage.localScale = new Vector3(1f,1f,1f);
                break;
            case MarketItemView.StorageLocation.Ship:
                shipImages.anchoredPosition = leftImageLocation.anchoredPosition;
                shipImages.localScale = new Vector3(1f,1f,1f);
                break;
        }
        switch (rightMarketView.CurrentLocation)
        {
            case MarketItemView.StorageLocation.Kontor:
                kontorImages.anchoredPosition = rightImageLocation.anchoredPosition;
                kontorImages.localScale = new Vector3(1f,1f,1f);
                break;
            case MarketItemView.StorageLocation.Market:
                marketImage.anchoredPosition = rightImageLocation.anchoredPosition;
                marketImage.localScale = new Vector3(1f,1f,1f);
                break;
            case MarketItemView.StorageLocation.Ship:
                shipImages.anchoredPosition = rightImageLocation.anchoredPosition;
                shipImages.localScale = new Vector3(1f,1f,1f);
                break;
        }
        // The free slot is handled last. Its group is moved to the center and shrunk, while the
        // other two groups were just reset to scale 1.
        switch (freeLocation)
        {
            case MarketItemView.StorageLocation.Kontor:
                kontorImages.anchoredPosition = centerImageLocation.anchoredPosition;
                kontorImages.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
                break;
            case MarketItemView.StorageLocation.Market:
                marketImage.anchoredPosition = centerImageLocation.anchoredPosition;
                marketImage.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
                break;
            case MarketItemView.StorageLocation.Ship:
                shipImages.anchoredPosition = centerImageLocation.anchoredPosition;
                shipImages.localScale = new Vector3(smallButtonScale, smallButtonScale, smallButtonScale);
                break;
        }
    }
}
