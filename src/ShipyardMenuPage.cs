/*
 * Drives the shipyard tab of the town window: it lists ship offers to buy, lets the player page
 * through their own convoys docked in the current market and through the ships of the selected
 * convoy, and lists convoys expected to arrive. SetData, called from OnInit and OnShowPage, takes
 * the town from the owning TownMenuController, rebuilds the offer, convoy and expected lists, then
 * selects a convoy. Assigning CurrentConvoy resets or keeps the ship index and picks a ship
 * through AddShipIndex. Assigning CurrentShip pushes that ship into the name labels, the harbor
 * model view and the repair item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class controlls the Port tab in the harbor window
/// </summary>
public class ShipyardMenuPage : TabPageController
{
    /// <summary>
    /// Receives every convoy assignment, so the supplies panel works on the same convoy as this
    /// page.
    /// </summary>
    public TownShipyardSupplies suppliesSettings;
    public RectTransform contentShipyard1;
    public RectTransform contentShipyard2;

    public GameObject leftConvoyButton;
    public Text convoyName;
    public GameObject rightConvoyButton;
    public GameObject leftShipButton;
    public Text shipName;
    public Text shipType;
    public GameObject rightShipButton;

    public GameObject shipOfferClassPrefab;
    public GameObject shipOfferTypePrefab;
    public GameObject shipOfferOfferPrefab;
    public Text noShipOfferText;
    public TownShipyardRepairItem shipRepairItem;
    public float openWidthShipyard;
    public float closedWidthShipyard;
    public Text noOwnShipsInHarbor;
    public GameObject anchorage;
    public GameObject expectedPrefab;
    public Text noneExpectedText;
    public Transform listParent;
    /// <summary>
    /// Distinct player-owned convoys among the ships in the current market's harbor, rebuilt by
    /// RefreshConvoyList; currentConvoyIndex points into this list.
    /// </summary>
    List<Convoy> currentPlayerConvoylist = new List<Convoy>();


    /// <summary>
    /// Offer rows under contentShipyard1, destroyed and recreated on every offer refresh and summed
    /// for the content height.
    /// </summary>
    List<GameObject> itemsShipyardBuy = new List<GameObject>();
    List<TownShipyardRepairItem> itemsShipyardRepair = new List<TownShipyardRepairItem>();
    /// <summary>
    /// Expected-convoy rows under listParent, owned and rebuilt by RefreshExpected.
    /// </summary>
    List<GameObject> allItems = new List<GameObject>();
    

    private Ship CurrentShip
    {
        get { return currentShip; }
        // Every assignment, even of the same ship, refreshes the labels, the harbor model texture
        // and the repair item; null clears the labels but is still passed on to both displays.
        set
        {
            currentShip = value;
            if (currentShip != null)
            {
                shipName.text = currentShip.mName;
                shipType.text = LocalizationDictionaryHelper.LocalizeShipType(currentShip.shipData.type);
            }
            else
            {
                shipName.text = string.Empty;
                shipType.text = string.Empty;
            }

            GameController.instance.ui.shipModelTextureDisplayHarbor.DisplayShipTexture(currentShip);
            

            shipRepairItem.SetData(currentShip);
        }
    }

    private Convoy CurrentConvoy
    {
        get { return currentConvoy; }
        set
        {
            // The ship index restarts at 0 only when a different convoy is chosen, so assigning
            // the same convoy keeps the current ship; AddShipIndex(0) then reclamps and reselects
            // it, which also plays the click sound.
            if (currentConvoy != value)
            {
                currentShipIndex = 0;
            }
            currentConvoy = value;
            suppliesSettings.currentConvoy = value;
            AddShipIndex(0);
        }
    }

    Convoy currentConvoy;
    Ship currentShip;

    int currentConvoyIndex;
    int currentShipIndex;

    /// <summary>
    /// The town
    /// </summary>
    Town town;
    TownMenuController townMenuController;

    /// <summary>
    /// Called to set the town.
    /// </summary>
    public void SetData()
    {
        town = townMenuController.CurrentTown;
        
        if (town != null)
        {
            // Removing before adding stops repeated SetData calls from stacking extra
            // RefreshExpected subscriptions.
            town.onConvoyExpectedListChangedDelegate -= new Town.OnConvoyExpectedListChanged(RefreshExpected);
            town.onConvoyExpectedListChangedDelegate += new Town.OnConvoyExpectedListChanged(RefreshExpected);
            RefreshOfferShipList();
            RefreshConvoyList();
            RefreshExpected();

            MissionManager.instance.OnMissionEvent(new MissionEventOpenShipyard(true));
        }

        // This runs even without a town, so the convoy arrows and the anchorage panel follow
        // whatever the convoy list holds.
        AddConvoyIndex(0);
    }

    /// <summary>
    /// Called when pressing the buy trigger of a ship offer item
    /// </summary>
    /// <param name="item"></param>
    public void BuyShipPlayer(TownShipyardBuyItem item)
    {
        // A ship goes to the selected convoy while it has fewer than 5 ships, otherwise to the
        // last convoy in the list with room. If no convoy is selected, or none has room, BuyShip
        // gets null.
        Convoy targetConvoy = null;
        if (currentConvoy != null)
        {
            if (currentConvoy.shipList.Count < 5)
            {
                targetConvoy = currentConvoy;
            }
            else
            {
                foreach (Convoy convoy in currentPlayerConvoylist)
                {
                    if (convoy.shipList.Count < 5)
                    {
                        targetConvoy = convoy;
                    }
                }
            }
        }

        Ship ship = townMenuController.CurrentTown.BuyShip(GameController.instance.ControlledPlayer, item.offer, targetConvoy);
        // With no convoy selected, the bought ship's convoy becomes the selection.
        if(currentConvoy == null)
        {
            CurrentConvoy = ship.realConvoy;
        }
        AddShipIndex(0);

        RefreshConvoyList();
    }

    /// <summary>
    /// Called to update the offer ship
    /// </summary>
    public void RefreshOfferShipList()
    {
        Debug.Log("RefreshOfferShipList");
        foreach (var item in itemsShipyardBuy)
        {
            Destroy(item);
        }

        itemsShipyardBuy.Clear();

        // Offers are grouped by battle class, then each class by ship type. The result is a class
        // header, then a type header for each type, followed by one buy row per offer.
        Dictionary<BattleShipType, List<ShipOffer>> tempBattleShips = new Dictionary<BattleShipType, List<ShipOffer>>();


        noShipOfferText.gameObject.SetActive(townMenuController.CurrentTown.offerList.Count == 0);
        foreach (var item in townMenuController.CurrentTown.offerList)
        {
            if (!tempBattleShips.ContainsKey(item.battleShipType))
            {
                List<ShipOffer> list = new List<ShipOffer>();
                list.Add(item);
                tempBattleShips.Add(item.battleShipType, list);
            }
            else
            {
                tempBattleShips[item.battleShipType].Add(item);
            }
        }
        foreach (List<ShipOffer> offerClassesList in tempBattleShips.Values)
        {
            Dictionary<ShipType, List<ShipOffer>> tempTypes = new Dictionary<ShipType, List<ShipOffer>>();

            foreach (var item in offerClassesList)
            {
                if (!tempTypes.ContainsKey(item.type))
                {
                    List<ShipOffer> list = new List<ShipOffer>();
                    list.Add(item);
                    tempTypes.Add(item.type, list);
                }
                else
                {
                    tempTypes[item.type].Add(item);
                }
            }

            TownShipyardClassTypeItem newGO = Instantiate(shipOfferClassPrefab, contentShipyard1).GetComponent<TownShipyardClassTypeItem>();
            newGO.InitClass(offerClassesList[0].battleShipType);

            itemsShipyardBuy.Add(newGO.gameObject);

            foreach (List<ShipOffer> offerTypesList in tempTypes.Values)
            {
                TownShipyardClassTypeItem newTypeGo = Instantiate(shipOfferTypePrefab, contentShipyard1).GetComponent<TownShipyardClassTypeItem>();
                newTypeGo.InitType(offerTypesList[0].type);
                itemsShipyardBuy.Add(newTypeGo.gameObject);

                foreach (ShipOffer offer in offerTypesList)
                {
                    // Tells the buy row whether the player has a presence here: the town is the
                    // family hometown, a player ship is in harbor, or a commercial agent has the
                    // player faction.
                    bool oursNearby = false;

                    if (town == GameController.instance.playerFamily.hometown)
                    {
                        oursNearby = true;
                    }
                    else if (town.playerShipInHabour())
                    {
                        oursNearby = true;
                    }
                    else
                    {
                        foreach (var commercialKvp in town.commercialAgents)
                        {
                            if (commercialKvp.Value != null && commercialKvp.Value.faction == factions.player)
                            {
                                oursNearby = true;
                                break;
                            }
                        }
                    }


                    TownShipyardBuyItem buyItemGO = Instantiate(shipOfferOfferPrefab, contentShipyard1).GetComponent<TownShipyardBuyItem>();
                    buyItemGO.SetData(offer, GameController.instance.ControlledPlayer, oursNearby);


                    itemsShipyardBuy.Add(buyItemGO.gameObject);
                }
            }
        }

        // Content height is each row's height plus the layout spacing per row, so three 40-unit
        // rows with spacing 5 give 135.
        float height = 0;
        float buffer = ((VerticalLayoutGroup)contentShipyard1.GetComponent<VerticalLayoutGroup>()).spacing;

        foreach (var item in itemsShipyardBuy)
        {
            height += ((RectTransform)item.transform).sizeDelta.y;
            height += buffer;
        }

        contentShipyard1.sizeDelta = new Vector2(contentShipyard1.sizeDelta.x, height);
    }

    /// <summary>
    /// Adds or substracts to the index for the player convoys when switchting them via the buttons at the list
    /// </summary>
    /// <param name="index">Index.</param>
    public void AddConvoyIndex(int index)
    {
        // The index is clamped to the list before the arrows are updated from it.
        currentConvoyIndex += index;
        if (currentConvoyIndex >= currentPlayerConvoylist.Count)
        {
            currentConvoyIndex = currentPlayerConvoylist.Count - 1;
        }
        if (currentConvoyIndex < 0)
        {
            currentConvoyIndex = 0;
        }
        rightConvoyButton.SetActive(currentConvoyIndex < currentPlayerConvoylist.Count - 1);
        leftConvoyButton.SetActive(currentConvoyIndex > 0);

        // True only when a convoy could be selected; it swaps between the anchorage panel and the
        // no-ships text.
        bool anchorageEntry = false;

        if (currentPlayerConvoylist.Count > 0)
        {
            if (currentConvoyIndex >= currentPlayerConvoylist.Count)
            {
                currentConvoyIndex = currentPlayerConvoylist.Count - 1;
            }

            CurrentConvoy = currentPlayerConvoylist[currentConvoyIndex];
            convoyName.text = CurrentConvoy.name;
            anchorageEntry = true;
        }
        else
        {
            // An empty list clears the selection, and through CurrentConvoy this also hides both
            // ship arrows.
            CurrentConvoy = null;
            convoyName.text = string.Empty;
        }
        noOwnShipsInHarbor.gameObject.SetActive(!anchorageEntry);
        anchorage.SetActive(anchorageEntry);
    }

    /// <summary>
    /// Adds or substracts to the index for the ships in the selected convoy when switchting them via the buttons at the list
    /// </summary>
    /// <param name="index">Index.</param>
    public void AddShipIndex(int index)
    {
        // Plays on every call, including the AddShipIndex(0) made by each CurrentConvoy
        // assignment.
        SoundManager.instance.PlaySound("UI_click_button");

        currentShipIndex += index;
        if (CurrentConvoy != null)
        {

            // Only the upper bound is clamped here; the left arrow shows only above index 0.
            if (currentShipIndex > CurrentConvoy.shipList.Count - 1)
            {
                currentShipIndex = CurrentConvoy.shipList.Count - 1;
            }
            rightShipButton.SetActive(CurrentConvoy.shipList.Count - 1 > currentShipIndex);
            leftShipButton.SetActive(currentShipIndex > 0);

            if (CurrentConvoy.shipList.Count > 0)
            {
                CurrentShip = CurrentConvoy.shipList[currentShipIndex];
            }
            else
            {
                currentShip = null;
            }
        }
        else
        {
            rightShipButton.SetActive(false);
            leftShipButton.SetActive(false);
            currentShip = null;

        }
    }

    public GameObject sellShipButton;

    /// <summary>
    /// Called to update the player convoys
    /// </summary>
    public void RefreshConvoyList()
    {
        // Rebuilt from scratch each time; a convoy with several ships in harbor is added once.
        currentPlayerConvoylist.Clear();

        foreach (var item in townMenuController.CurrentMarket.shipsInHarborList)
        {
            if (item.realConvoy.owner == GameController.instance.ControlledPlayer && !currentPlayerConvoylist.Contains(item.realConvoy))
            {
                currentPlayerConvoylist.Add(item.realConvoy);
            }
        }

        // The first convoy is picked only if nothing is selected yet; AddConvoyIndex(0) below then
        // reselects by the stored index, clamped to the new list size.
        if (CurrentConvoy == null && currentPlayerConvoylist.Count > 0)
        {
            CurrentConvoy = currentPlayerConvoylist[0];
        }

        AddConvoyIndex(0);

        suppliesSettings.UpdateValues();
    }

    protected override void OnInit()
    {
        // The owning window is cast once here; SetData and the refresh methods read CurrentTown
        // and CurrentMarket through it.
        townMenuController = WindowController as TownMenuController;
        SetData();
    }

    protected override void OnShowPage()
    {
        SetData();
        suppliesSettings.Init();
        // The sell button is hidden while the current scenario blocks ship sales.
        if (ScenarioManager.instance.currentScenario.BlockSellShip())
        {
            sellShipButton.SetActive(false);
        }
        else
        {
            sellShipButton.SetActive(true);
        }
    }

    /// <summary>
    /// Called when the Menu gets opened or after an action that changes the data of the town (like buying ressources)
    /// </summary>
	protected override void OnUpdatePage()
    {
        // Self-assignment runs the setter, redrawing the current ship's labels, model and repair
        // data after town data changed.
        CurrentShip = CurrentShip;
        suppliesSettings.UpdateValues();
        RefreshOfferShipList();
    }

    void RefreshExpected()
    {
        foreach (var item in allItems)
        {
            Destroy(item);
        }
        allItems.Clear();

        // Only convoys visible to the controlled player are listed; an empty result shows the
        // none-expected text.
        List<Convoy> items = town.GetExpectedConvoysVisibleFor(GameController.instance.ControlledPlayer);

        foreach (var convoy in items)
        {
            GameObject go = Instantiate(expectedPrefab, listParent);
            go.GetComponent<TownPortExpectedItem>().SetData(convoy);
            allItems.Add(go);
        }

        noneExpectedText.gameObject.SetActive(items.Count == 0);
    }



}
