/*
 * Drives the town shipyard screen. It builds the list of ships on offer, lets the player step
 * through their own convoys and ships in the harbor, and passes purchases on to the town.
 * RefreshConvoyList gathers the player's convoys and AddConvoyIndex picks one. The currentConvoy
 * setter then hands that convoy to the supplies panel and calls AddShipIndex, whose currentShip
 * setter feeds the repair panel. RefreshOfferShipList and RefreshExpected each destroy the rows
 * they created earlier and rebuild them from the current town.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TownMenuShipyard : MonoBehaviour
{
    public TownShipyardSupplies suppliesSettings;
    public RectTransform contentShipyard1;
    public RectTransform contentShipyard2;
    public GameObject leftConvoyButton;
    public Text convoyName;
    public GameObject rightConvoyButton;
    public GameObject leftShipButton;
    public Text shipName;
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

    List<Convoy> currentPlayerConvoylist = new List<Convoy>();
    int currentConvoyIndex;
    int currentShipIndex;
    Ship _currentShip;
    /// <summary>
    /// Setting the selected ship also updates the ship name text and pushes the ship, or null, into
    /// the repair panel, so assigning through this property is what refreshes that panel.
    /// </summary>
    Ship currentShip
    {
        get { return _currentShip; }
        set
        {
            _currentShip = value;
            if (_currentShip != null)
                shipName.text = _currentShip.mName;
            else
                shipName.text = string.Empty;
            shipRepairItem.SetData(_currentShip);
        }
    }

    Convoy _currentConvoy;
    /// <summary>
    /// Changing to a different convoy resets the ship index to 0, while reassigning the same convoy
    /// keeps it. Each assignment passes the convoy to the supplies panel and re-applies the ship
    /// index, which selects a ship in that convoy.
    /// </summary>
    Convoy currentConvoy
    {
        get { return _currentConvoy; }
        set
        {
            if (_currentConvoy != value)
            {
                currentShipIndex = 0;
            }
            _currentConvoy = value;
            suppliesSettings.currentConvoy = value;
            AddShipIndex(0);

        }
    }

    /// <summary>
    /// Every row that RefreshOfferShipList instantiates, headers included, so the next refresh can
    /// destroy them and the content height can be summed from them.
    /// </summary>
    List<GameObject> itemsShipyardBuy = new List<GameObject>();
    List<TownShipyardRepairItem> itemsShipyardRepair = new List<TownShipyardRepairItem>();

    [HideInInspector]
    public TownMenu townMenu;

    public GameObject expectedPrefab;
    public Text noneExpectedText;
    public Transform listParent;

    /// <summary>
    /// Rows created by RefreshExpected, destroyed on its next call.
    /// </summary>
    List<GameObject> allItems = new List<GameObject>();
    Town town;

	void OnEnable () 
	{
        Init();
	}

    public void Init()
    {
    }

    /// <summary>
    /// The bought ship joins the selected convoy if it has fewer than five ships; otherwise it
    /// joins a convoy from the harbor list that has room. With no convoy selected, null is passed
    /// to the town. AddShipIndex(0) afterwards re-applies the ship selection once the town has
    /// handled the purchase.
    /// </summary>
    public void BuyShipPlayer(TownShipyardBuyItem item)
    {
        Convoy convoyToAdd = null;
        if (currentConvoy != null)
        {
            if (currentConvoy.shipList.Count < 5)
            {
                convoyToAdd = currentConvoy;
            }
            else
            {
                // The loop never breaks, so the last convoy with room wins: with convoys of 5, 3
                // and 4 ships, the one with 4 is chosen.
                foreach (Convoy convoy in currentPlayerConvoylist)
                {
                    if (convoy.shipList.Count < 5)
                    {
                        convoyToAdd = convoy;
                    }
                }
            }

        }
        townMenu.currentTown.BuyShip(GameController.instance.ControlledPlayer, item.offer, convoyToAdd);
        AddShipIndex(0);
    }


    /// <summary>
    /// Rebuilds the offer list in two grouping passes. Offers are bucketed by battle ship type,
    /// then each bucket by ship type. Each bucket gets a class header, and each type gets a type
    /// header followed by one buy row per offer, all instantiated into contentShipyard1.
    /// </summary>
    public void RefreshOfferShipList()
    {
        Debug.Log("RefreshOfferShipList");
        foreach (GameObject item in itemsShipyardBuy)
        {
            Destroy(item);
        }
        itemsShipyardBuy.Clear();

        Dictionary<BattleShipType, List<ShipOffer>> dict = new Dictionary<BattleShipType, List<ShipOffer>>();

        // The no-offers text shows only when the town's offer list is empty; the loops below then
        // create nothing.
        noShipOfferText.gameObject.SetActive(townMenu.currentTown.offerList.Count == 0);
        foreach (ShipOffer offer in townMenu.currentTown.offerList)
        {
            if (!dict.ContainsKey(offer.battleShipType))
            {
                List<ShipOffer> tempList = new List<ShipOffer>();
                tempList.Add(offer);
                dict.Add(offer.battleShipType, tempList);
            }
            else
            {
                dict[offer.battleShipType].Add(offer);
            }
        }
        foreach (List<ShipOffer> listForClass in dict.Values)
        {
            Dictionary<ShipType, List<ShipOffer>> dict2 = new Dictionary<ShipType, List<ShipOffer>>();
            foreach (ShipOffer offer in listForClass)
            {
                if (!dict2.ContainsKey(offer.type))
                {
                    List<ShipOffer> tempList = new List<ShipOffer>();
                    tempList.Add(offer);
                    dict2.Add(offer.type, tempList);
                }
                else
                {
                    dict2[offer.type].Add(offer);
                }
            }

            TownShipyardClassTypeItem newClassItem = Instantiate(shipOfferClassPrefab,contentShipyard1).GetComponent<TownShipyardClassTypeItem>();
            // Every bucket holds at least one offer, so its first entry names the class.
            newClassItem.InitClass(listForClass[0].battleShipType);
            itemsShipyardBuy.Add(newClassItem.gameObject);
            foreach (List<ShipOffer> listForType in dict2.Values)
            {
                TownShipyardClassTypeItem newTypeItem = Instantiate(shipOfferTypePrefab,contentShipyard1).GetComponent<TownShipyardClassTypeItem>();
                newTypeItem.InitType(listForType[0].type);
                itemsShipyardBuy.Add(newTypeItem.gameObject);
                foreach (ShipOffer offer in listForType)
                {
                    // A buy row is enabled when the player has a ship in this town's harbor or any
                    // of the town's commercial agents belongs to the player faction. SetData may
                    // still disable it if the player lacks money.
                    bool active = false;
                    if (town.playerShipInHabour())
                    {
                        active = true;
                    }
                    else
                    {
                        foreach (KeyValuePair<Family, Individual> entry in town.commercialAgents)
                        {
                            if (entry.Value.faction == factions.player)
                            {
                                active = true;
                                break;
                            }
                        }
                    }
                    TownShipyardBuyItem newOfferItem = Instantiate(shipOfferOfferPrefab,contentShipyard1).GetComponent<TownShipyardBuyItem>();
                    newOfferItem.SetData(offer, GameController.instance.ControlledPlayer, active);
                    itemsShipyardBuy.Add(newOfferItem.gameObject);
                    
                }
            }
        }
        // Resizes the content to fit its rows by adding each row's height plus the layout spacing.
        // For example, three rows of 40 with spacing 5 give 135, since spacing is also counted
        // after the last row.
        float height = 0;
        float spacing = contentShipyard1.GetComponent<VerticalLayoutGroup>().spacing;
        foreach (GameObject item in itemsShipyardBuy)
        {
            height += ((RectTransform)item.transform).sizeDelta.y;
            height += spacing;
        }
        contentShipyard1.sizeDelta = new Vector2(contentShipyard1.sizeDelta.x, height);

    }

    /// <summary>
    /// Pass 0 to refresh buttons and selection without moving. The index is clamped to the list
    /// bounds, so a stale index after the list shrinks selects the last convoy.
    /// </summary>
    public void AddConvoyIndex(int index)
    {
        currentConvoyIndex += index;
        // Example: with three convoys at index 2, adding 1 gives 3, which is clamped back to 2.
        // With an empty list the upper bound is Math.Max(0, -1) = 0.
        currentConvoyIndex = Mathf.Clamp(currentConvoyIndex, 0, Math.Max(0, currentPlayerConvoylist.Count - 1));
        // The right button shows only while a later convoy exists, and the left one only past the
        // first. With an empty list both comparisons are false.
        rightConvoyButton.SetActive(currentConvoyIndex < currentPlayerConvoylist.Count - 1);
        leftConvoyButton.SetActive(currentConvoyIndex > 0);
        bool anyConvoy = false;
        if (currentPlayerConvoylist.Count > 0)
        {
            // Assigning through the property resets the ship index when the convoy differs and
            // refreshes the supplies and repair panels.
            currentConvoy = currentPlayerConvoylist[currentConvoyIndex];
            convoyName.text = currentConvoy.name;
            anyConvoy = true;
        }
        else
        {
            currentConvoy = null;
            convoyName.text = string.Empty;
        }
        // With no convoy, the anchorage view is hidden and the no-own-ships text is shown instead.
        noOwnShipsInHarbor.gameObject.SetActive(!anyConvoy);
        anchorage.SetActive(anyConvoy);
        
    }

    /// <summary>
    /// Pass 0 to re-apply the current index. Clamped to the ship list, like the convoy index.
    /// </summary>
    public void AddShipIndex(int index)
    {
        currentShipIndex += index;
        if (currentConvoy != null)
        {
            // Example: a convoy of 3 ships with index 4 clamps to 2, which hides the right button
            // because 2 > 2 is false.
            currentShipIndex = Mathf.Clamp(currentShipIndex, 0, Math.Max(0, currentConvoy.shipList.Count - 1));
            rightShipButton.SetActive(currentConvoy.shipList.Count - 1 > currentShipIndex);
            leftShipButton.SetActive( currentShipIndex > 0);
            if (currentConvoy.shipList.Count > 0)
            {
                currentShip = currentConvoy.shipList[currentShipIndex];
            }
            else
            {
                _currentShip = null;
            }
        }
        else
        {
            rightShipButton.SetActive(false);
            leftShipButton.SetActive(false);
            _currentShip = null;
        }

    }

    public void RefreshConvoyList()
    {
        // Collects each convoy of the controlled player that has at least one ship in the market's
        // harbor, adding it once even when several of its ships are there.
        currentPlayerConvoylist.Clear();
        foreach (Ship ship in townMenu.currentMarket.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer && !currentPlayerConvoylist.Contains(ship.realConvoy))
            {
                currentPlayerConvoylist.Add(ship.realConvoy);
            }
        }


        // This only fills an empty selection. AddConvoyIndex(0) then re-selects the convoy at the
        // clamped stored index, so the list position, not this assignment, decides the final
        // convoy.
        if (currentConvoy == null && currentPlayerConvoylist.Count > 0)
        {
            currentConvoy = currentPlayerConvoylist[0];
        }

        AddConvoyIndex(0);
    }

    public void RefreshExpected()
    {
        foreach (GameObject item in allItems)
        {
            Destroy(item);
        }
        allItems.Clear();
        // Only convoys the town reports as visible to the controlled player get a row.
        List<Convoy> currentList = town.GetExpectedConvoysVisibleFor(GameController.instance.ControlledPlayer);
        foreach (Convoy convoy in currentList)
        {
            GameObject instance = Instantiate(expectedPrefab, listParent);
            instance.GetComponent<TownPortExpectedItem>().SetData(convoy);
            allItems.Add(instance);
        }
        noneExpectedText.gameObject.SetActive(currentList.Count == 0);
    }


}
