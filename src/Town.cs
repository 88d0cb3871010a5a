/*
 * Represents one trading town on the map and is the point where ships, convoys, traders and the
 * town's market meet. Init wires the selection handlers, creates an agent slot and an office
 * storage for each family, binds the shared market and the town trader by townID, and fills the
 * shipyard offers; FinalizeSerializationFromSerializer repeats the handler wiring when loading.
 * Trades go through GetBuyPriceFor and GetSellPriceFor, which apply the faction council's customs
 * to the market's local price. BuyGood and SellGood then move stock, money, statistics, council
 * funds and standings together. Dock and CastOff keep market.shipsInHarborList in step with
 * arriving and leaving ships, and Dock also spreads or cures plague.
 */
#pragma warning disable 0618
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

/// <summary>
/// A scene component whose methods reach most collaborators through the GameController,
/// TownManager, CouncilManager and other singleton instances, so those instances must exist before
/// any of them runs.
/// </summary>
public class Town : SerializableMonoBehaviourWithLocation {
    public string townID;
    /// <summary>
    /// Taken from the docking convoy owner's money on every Dock call, unless that owner's faction
    /// has a privilege entry marking berthage as free.
    /// </summary>
    public float berthageFee;
    public TownCrestController townCrest;
    public Market market;
    public PlayerTrader Trader;
    /// <summary>
    /// Taken from the same GameObject in Init and initialised there before the town simulation.
    /// </summary>
    private TownHexes townHexes;

    /// <summary>
    /// Its faction is read in Dock, BuyGood, SellGood and ChangeStandingAfterTrade, so those paths
    /// require a mayor to be set.
    /// </summary>
    private Individual _mayor;
    public Individual mayor {
        get {
            return _mayor;
        }
        set {
            _mayor = value;
        }
    }

    public Individual mayorCandidate;

    /// <summary>
    /// Pier positions for convoys. pierPosition uses the first free entry, and FreePosition moves a
    /// convoy's destination back into this list and out of usedPositions.
    /// </summary>
    public List<Vector3> freePositions;
	public List<Vector3> usedPositions;
	public TownSimulation townSimulation;
    public TownCouncil Council;

    /// <summary>
    /// Init adds every family known to CouncilManager as a key with a null value; null means the
    /// family has no agent in this town. Not written by JSON.
    /// </summary>
    [JsonIgnore, NonSerialized]
    public Dictionary<Family, Individual> commercialAgents;

    /// <summary>
    /// One office storage per family, created in Init with the limits from generalConfig. An
    /// agent's Neat or Messy trait shifts its MaxVolume and MaxWeight.
    /// </summary>
    [JsonIgnore, NonSerialized]
    public Dictionary<Family, StorageRoomTown> kontorStorages;

    public Selectable selectable;
    /// <summary>
    /// Ships currently for sale in the shipyard. A bought offer moves to offerListRefill and
    /// returns one at a time through UpdateShipOffers.
    /// </summary>
    public List<ShipOffer> offerList;

    [JsonIgnore, NonSerialized]
    public List<ShipOffer> offerListRefill;

    [NonSerialized]
    public TownGrowth growth = TownGrowth.Stable;

    /// <summary>
    /// Ticks left before the next refill offer returns to sale; zero or below means no countdown is
    /// running.
    /// </summary>
    private int timeUntilNewShip;

    public Vector3 crestPosition;

    /// <summary>
    /// Raised with no arguments after each announce or withdraw call, so listeners re-read the list
    /// through GetExpectedConvoysVisibleFor.
    /// </summary>
    public delegate void OnConvoyExpectedListChanged();
    public OnConvoyExpectedListChanged onConvoyExpectedListChangedDelegate;

    private List<Convoy> expectedConvoys = new List<Convoy>();

    /// <summary>
    /// Open quests, normally at most three; AddQuest drops the oldest quests to make room for a
    /// mandatory one.
    /// </summary>
    public List<Quest> allQuests = new List<Quest>();

    /// <summary>
    /// True as soon as one ship in the market's harbor list belongs to the controlled player's
    /// trader; an empty harbor gives false.
    /// </summary>
    public bool playerShipInHabour() {
        foreach (Ship s in market.shipsInHarborList) {
            if (s.realConvoy.owner == GameController.instance.ControlledPlayer) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a new list of the expected convoys whose owner shares the trader's faction, skipping
    /// null entries, so callers never receive the stored list itself.
    /// </summary>
    public List<Convoy> GetExpectedConvoysVisibleFor(PlayerTrader trader) {
        List<Convoy> result = new List<Convoy>();
        foreach (Convoy c in expectedConvoys) {
            if (c != null && (c.owner.Data.Faction == trader.Data.Faction)) {
                result.Add(c);
            }
        }
        return result;
    }

    /// <summary>
    /// Duplicates are not checked. Announcing a convoy twice stores it twice, and one
    /// NoLongerExpected call removes only one copy.
    /// </summary>
    public void AnnounceConvoyExpected(Convoy convoy) {
        expectedConvoys.Add(convoy);
        if (onConvoyExpectedListChangedDelegate != null) {
            onConvoyExpectedListChangedDelegate();
        }
    }

    public void AnnounceConvoyNoLongerExpected(Convoy convoy) {
        expectedConvoys.Remove(convoy);
        if (onConvoyExpectedListChangedDelegate != null) {
            onConvoyExpectedListChangedDelegate();
        }
    }

    public TownData townData;

    public override Transform GetLocationTransform() {
        return transform;
    }

    /// <summary>
    /// Falls back to Vector3.zero when no free position is left; BuyShip spawns new convoys at this
    /// point.
    /// </summary>
    public Vector3 pierPosition {
        get {
            if (freePositions.Count > 0) {
                Vector3 pos = freePositions[0];
                return pos;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// When writing, this returns before even calling the base implementation. When reading, it
    /// attaches the same three selection handlers as Init and recreates the crest and the zoom
    /// object.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer) {
        if (serializer.IsWriting()) {
            return;
        }
        base.FinalizeSerializationFromSerializer(serializer);
        selectable.selectHandler += Select;
        selectable.deselectHandler += Deselect;
        selectable.actionHandler += HandleAction;

        // For a new town Init spawns the crest instead, so each path spawns it once.
        GameController.instance.ui.SpawnTownCrest(this);
        TownManager.instance.SetupZoomObject(this);
    }

    /// <summary>
    /// Trader is only assigned further down, so a second call finds it set and returns before the
    /// handlers are subscribed again.
    /// </summary>
    public void Init() {
        if (Trader != null) {
            return;
        }

        selectable.selectHandler += Select;
        selectable.deselectHandler += Deselect;
        selectable.actionHandler += HandleAction;

        // Simulation and hexes come from this GameObject and are initialised below, after the
        // market and the town trader are bound.
        townSimulation = GetComponent<TownSimulation>();
        townHexes = GetComponent<TownHexes>();

        commercialAgents = new Dictionary<Family, Individual>();
        kontorStorages = new Dictionary<Family, StorageRoomTown>();

        // Every family gets an empty agent slot and its own storage. Each storage receives the
        // controlled player's trader as its owner argument, whichever family it is for.
        foreach(Family family in CouncilManager.instance.GetAllFamilies()) {
            commercialAgents.Add(family, null);
            kontorStorages.Add(family, new StorageRoomTown(this, GameController.instance.generalConfig.maxOfficeStorageWeight, GameController.instance.generalConfig.maxOfficeStorageVolume, GameController.instance.ControlledPlayer));
        }

        // market must be set before the offer loop below, which reads market.standartShipOffers.
        market = GameController.instance.mBaseMarkets[townID];
        Trader = GetComponent<PlayerTrader>();
        // The town trader's data is looked up by town ID. Its faction decides which council
        // receives customs money in BuyGood and SellGood.
        Trader.Data = GameController.instance.GetTraderData(townID);

        townHexes.Init();
        townSimulation.Init();

        GameController.instance.ui.SpawnTownCrest(this);
        offerList = new List<ShipOffer>();
        offerListRefill = new List<ShipOffer>();
        // Each config adds conf.count offers of its type; for example, counts of 2 and 1 give
        // three starting offers. The refill list starts empty.
        foreach (ShipOfferConfig conf in market.standartShipOffers) {
            for (int i = 0; i < conf.count; i++) {
                offerList.Add(new ShipOffer(conf.type));
            }
        }

        // Lets the town be picked while the trade route editor is open.
        selectable.selectionAllowedInTradeRouteEditor = true;
    }

    /// <summary>
    /// Only towns whose market is in the oversea area act here: they run one simulation step and
    /// set their zoom object to Close3DMap against the camera's current zoom. All other towns do
    /// nothing.
    /// </summary>
    public void SimulateForOversea() {
        if (market.aerea == economicAera.oversea) {
            townSimulation.SimulateStep();
            GetComponent<TownZoomObject>().SetZoomState(ZoomState.Close3DMap, CameraController.instance.zoomState);
        }
        
    }

    /// <summary>
    /// Returns the first entry of market.privilegesPerFraction for the faction, or a new default
    /// Privileges when none matches.
    /// </summary>
    private Privileges GetPrivilegeFromFraction(factions fraction) {
        foreach (Privileges p in market.privilegesPerFraction) {
            if (p.fraction == fraction) {
                return p;
            }
        }

        return new Privileges();
    }

    //Handels own tradeagents and others
    public void SetTradeCommercialAgent(Individual _newAgent) {
        // Any agent already posted for the family is recalled first and then replaced. The family
        // must be a key of commercialAgents, which Init ensures for the families known at that
        // time.
        if (commercialAgents[_newAgent.family] != null) {
            commercialAgents[_newAgent.family].RecallFromJob(false);
        }
        commercialAgents[_newAgent.family] = _newAgent;

        // A Neat agent adds additionalNeatSlots to both capacities, and a Messy one adds
        // lessMessySlots. RemoveTradeCommercialAgent subtracts the same amounts, so the capacities
        // stay balanced only while the agent's traits are unchanged.
        if (_newAgent.HasTrait(Trait.Neat)) {
            kontorStorages[_newAgent.family].MaxVolume += _newAgent.family.familyConfig.additionalNeatSlots;
            kontorStorages[_newAgent.family].MaxWeight += _newAgent.family.familyConfig.additionalNeatSlots;
        } else if (_newAgent.HasTrait(Trait.Messy)) {
            kontorStorages[_newAgent.family].MaxVolume += _newAgent.family.familyConfig.lessMessySlots;
            kontorStorages[_newAgent.family].MaxWeight += _newAgent.family.familyConfig.lessMessySlots;
        }

        // Applies only to the player's family once America is discovered. Every town is checked,
        // and allSet turns false as soon as one of the listed towns lacks a player-family agent.
        // Every town in allTowns must have run Init, because its commercialAgents is indexed by
        // this family.
        if (_newAgent.family == GameController.instance.playerFamily && GameController.instance.americaDiscovered) {
            bool allSet = true;
            foreach (Transform t in TownManager.instance.allTowns) {
                Town tIter = t.GetComponent<Town>();
                Individual agentInTown = tIter.commercialAgents[_newAgent.family];
                if (agentInTown == null || agentInTown.family != GameController.instance.playerFamily) {
                    if (tIter.name == "id_name_havanna" || tIter.name == "id_name_stcroix" || tIter.name == "id_name_cork" || tIter.name == "id_name_luebeck" || tIter.name == "id_name_nowgorod") {
                        allSet = false;
                        break;
                    }
                }
            }
            if (allSet) {
                Achievements.instance.SetAchievement("ACHIEVEMENT_HAVE_TRADE_AGENTS_IN_5_CITIES_IN_AMERICA");
            }
        }

        // Agent, docking, trade, shipyard and quest changes all end with this call so that an open
        // town menu can refresh.
        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
    }

    /// <summary>
    /// Expects an agent in the slot, because its traits are read without a null check. The Neat or
    /// Messy bonus is taken back before the slot is cleared.
    /// </summary>
    public void RemoveTradeCommercialAgent(Family _family) {
        Individual agent = commercialAgents[_family];
        if (agent.HasTrait(Trait.Neat)) {
            kontorStorages[agent.family].MaxVolume -= agent.family.familyConfig.additionalNeatSlots;
            kontorStorages[agent.family].MaxWeight -= agent.family.familyConfig.additionalNeatSlots;
        } else if (agent.HasTrait(Trait.Messy)) {
            kontorStorages[agent.family].MaxVolume -= agent.family.familyConfig.lessMessySlots;
            kontorStorages[agent.family].MaxWeight -= agent.family.familyConfig.lessMessySlots;
        }


        commercialAgents[_family] = null;
        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
    }

    /// <summary>
    /// Handles an arriving convoy in this order: plague infection or cure, registering each ship in
    /// the harbor, a possible outbreak in the town, the berthage fee and, for the player's family,
    /// a price-history snapshot. The plague flag is captured first so the outbreak check sees the
    /// state before any cure.
    /// </summary>
    public void Dock(Convoy convoyToDock, bool transit) {
        bool convoyHadPlagueBeforedocking = convoyToDock.HasPlague;
        if (EventController.instance.IsEventRunning(this, EventController.EventType.ET_PLAGUE)) {
            // Integer Random.Range returns 0 to 99, so the <= test passes for chanceToInfectShip +
            // 1 of 100 values; a chance of 10 infects 11 percent of the time.
            if (UnityEngine.Random.Range(0, 100) <= GameController.instance.generalConfig.chanceToInfectShip) {
                convoyToDock.HasPlague = true;
            }
        } else {
            // Is there medicine in the town? Use the supply in the city or in the storage room of the commercial agent.
            if (convoyToDock.HasPlague) {
                // A cure uses one medicine from the town market first. Only when none is stocked,
                // and the convoy's faction is the mayor's, does the family's office storage here
                // supply one instead.
                if (market.stocklist.ContainsKey((goodId)GameController.instance.generalConfig.medicineGoodId) && market.stocklist[(goodId)GameController.instance.generalConfig.medicineGoodId].count > 0) {
                        market.stocklist[(goodId)GameController.instance.generalConfig.medicineGoodId].count--;
                        convoyToDock.HasPlague = false;
                } else {
                    if (convoyToDock.owner.Data.Faction == mayor.faction) {
                        Family family = GameController.instance.GetFamilyFor(convoyToDock.owner);
                        if (kontorStorages[family].storageRoom.ContainsKey((goodId)GameController.instance.generalConfig.medicineGoodId)) {
                            if (kontorStorages[family].storageRoom[(goodId)GameController.instance.generalConfig.medicineGoodId].count > 0) {
                                kontorStorages[family].storageRoom[(goodId)GameController.instance.generalConfig.medicineGoodId].count--;
                                convoyToDock.HasPlague = false;
                            }
                        }
                    }
                }

            }

        }

        // Ships already in the harbor list are not registered again, but every ship still throws
        // its spoiled goods overboard.
        foreach (Ship s in convoyToDock.GetShipList()) {
            if (!market.shipsInHarborList.Contains(s)) {
                market.shipsInHarborList.Add(s);
                // currentMarket holds the town ID, and CastOff resets it to an empty string.
                s.currentMarket = townID;
                if (convoyHadPlagueBeforedocking) {
                    // An outbreak needs four things: the convoy arrived infected, this ship
                    // carries plague, no plague event is running yet, and a second roll with the
                    // same odds passes. Once one ship starts the event, later ships in the loop
                    // fail the running-event check.
                    if (s.hasPlague && !EventController.instance.IsEventRunning(this, EventController.EventType.ET_PLAGUE) && UnityEngine.Random.Range(0, 100) <= GameController.instance.generalConfig.chanceToInfectShip) {
                        EventController.instance.StartEvent(this, EventController.EventType.ET_PLAGUE, true);
                        HintManager.instance.TriggerHint(HintManager.HintTrigger.HintPlagueCity, HintWindow.HintWindowPosition.noChange);

                        // Reputation loss at the mayor (as a Council God, or as the faction's Leader)
                        if (convoyToDock.owner.Data.Faction == mayor.faction) {
                            Family family = GameController.instance.GetFamilyFor(convoyToDock.owner);
                            // The family comes from the convoy owner. The configured own-faction
                            // value is passed to ChangeStanding unchanged, so its sign in
                            // generalConfig decides the direction.
                            family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(family, GameController.instance.generalConfig.lossOfReputationWhenInfectingTownOwnFaction);

                            if (convoyToDock.owner == GameController.instance.ControlledPlayer) {
                                // Only the controlled player gets a message. The convoy name fills
                                // the first placeholder, and the localized town name is added with
                                // index 1.
                                MessageData msgData = new MessageData();
                                msgData.titleKey = "id_message_reputationloss_plague_family_title";
                                msgData.locationName = LocalizationManager.instance.GetLocalizedValue(name);
                                msgData.descriptionKey = "id_message_reputationloss_plague_family";
                                msgData.location = new MessageLocation(this);
                                msgData.messageType = MessageDataType.factionCouncil;

                                LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                                dict.AddKeyForString(convoyToDock.name);
                                dict.AddKeyForString(msgData.locationName, 1);
                                msgData.replacedValues = dict.KeyValues;

                                MessageSystem.instance.AddMessage(msgData);
                            }
                        } else { // Reputation loss at the owning faction
                            // The configured other-faction value is applied to the owning
                            // faction's standing with this town's council.
                            Council.CouncilTownData.CouncilDiplomacy.ChangeStanding(convoyToDock.owner.Data.Faction, GameController.instance.generalConfig.lossOfReputationWhenInfectingTownOtherFaction);

                            if (convoyToDock.owner == GameController.instance.ControlledPlayer) {
                                MessageData msgData = new MessageData();
                                msgData.titleKey = "id_message_reputationloss_plague_faction_title";
                                msgData.locationName = LocalizationManager.instance.GetLocalizedValue(name);
                                msgData.descriptionKey = "id_message_reputationloss_plague_faction";
                                msgData.location = new MessageLocation(this);
                                msgData.messageType = MessageDataType.factionCouncil;

                                LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                                // In this message the mayor's faction comes first, ahead of the
                                // convoy name and the town name at index 1.
                                dict.AddKeyForFaction(mayor.faction);
                                dict.AddKeyForString(convoyToDock.name);
                                dict.AddKeyForString(msgData.locationName, 1);
                                msgData.replacedValues = dict.KeyValues;

                                MessageSystem.instance.AddMessage(msgData);
                            }
                        }

                        if (convoyToDock.owner == GameController.instance.ControlledPlayer && mayor.faction != convoyToDock.owner.Data.Faction) {
                            Achievements.instance.SetAchievement("ACHIEVEMENT_INFECT_CITY_OF_ANOTHER_FACTION");
                        }
                    }
                }
            }
            s.storage.ThrowSpoiledGoodsOverBoard();

        }
        // The fee is taken from the owner unless the faction's privilege entry marks berthage as
        // free; a faction with no entry gets a default Privileges.
        if (!GetPrivilegeFromFraction(convoyToDock.owner.Data.Faction).BerthageFree) {
            convoyToDock.owner.Money -= berthageFee;
        }
        // Only docking by the player's family refreshes the known price history, using the current
        // date and the market's stock list.
        if (GameController.instance.GetFamilyFor(convoyToDock.owner) == GameController.instance.playerFamily) {
            GameController.instance.knownGoodHistoricStatistics.UpdateGoodData(this, GameController.instance.currentDate, market.stocklist);
        }

        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
    }

    /// <summary>
    /// Returns the convoy's destination to the free pool. List.Remove deletes the first matching
    /// entry from usedPositions and does nothing if there is none.
    /// </summary>
    public void FreePosition(Convoy convoy) {
        freePositions.Add(convoy.Destination);
        usedPositions.Remove(convoy.Destination);
    }

    /// <summary>
    /// Ships not in the harbor list are ignored. Otherwise the ship leaves the list and its market
    /// is cleared, the reverse of what Dock writes.
    /// </summary>
    public void CastOff(Ship shipToCastoff) {
        if (!market.shipsInHarborList.Contains(shipToCastoff)) {
            return;
        }

        market.shipsInHarborList.Remove(shipToCastoff);
        shipToCastoff.currentMarket = string.Empty;

        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
    }

    /// <summary>
    /// Records this town as selected, opens the town info and the town menu, then moves every child
    /// mesh to layer 10; Deselect puts them back on layer 0.
    /// </summary>
    private void Select(PointerEventData pointerData) {
        GameController.instance.currentlySelectedTown = this;
        GameController.instance.ui.ShowTownInfo(this);

        GameController.UI.townMenuController.SetTown(this);
        GameController.UI.townMenuController.ShowWindow(false);

        foreach (MeshRenderer mesh in GetComponentsInChildren<MeshRenderer>()) {
            mesh.gameObject.layer = 10;
        }
    }

    public void Deselect(PointerEventData pointerData) {
        GameController.instance.currentlySelectedTown = null;
        foreach (MeshRenderer mesh in GetComponentsInChildren<MeshRenderer>()) {
            mesh.gameObject.layer = 0;
        }
    }

    /// <summary>
    /// Slot 1 of Selectable.currentlySelected is read as a convoy. The docking order goes out only
    /// if the camera was not moving or was panned with a button other than 1, and only to the
    /// controlled player's convoy when it is not mutinying.
    /// </summary>
    private void HandleAction(PointerEventData pointerData) {
        if (Selectable.currentlySelected[1] != null) {
            if (!CameraController.instance.WasMoving || CameraController.instance.panButton != 1) {
                Convoy c = Selectable.currentlySelected[1].GetComponent<Convoy>();
                if (c.owner == GameController.instance.ControlledPlayer && !c.isMutinying) {
                    c.DockingTarget = this;
                    Convoy.UnpauseForMovement();
                }
            }
        }
    }

    /// <summary>
    /// A purchase is refused if any trade event of the owning faction's council forbids this good
    /// for this trader, or if medicine is requested while a plague event runs in the town.
    /// </summary>
    public bool CanBuy(PlayerTrader trader, goodId id) {
		FactionCouncil council = CouncilManager.instance.GetCouncil (Council.GetFaction (), null) as FactionCouncil;
        foreach (CCouncilAction a in council.CouncilFactionData.tradeEvents.Values) {
            if (a.IsForbiddenToBuy(trader, id)) {
                return false;
            }
        }


        if (id == goodId.medicine && EventController.instance.IsEventRunning(this, EventController.EventType.ET_PLAGUE)) {
            return false;
        }

        // no restrictions any more
        return true;
    }

    /// <summary>
    /// The council's trade events are checked only when an origin town is known; with a null origin
    /// the sale is always allowed.
    /// </summary>
    public bool CanSell(PlayerTrader trader, goodId id, Town origin) {


		FactionCouncil council = CouncilManager.instance.GetCouncil (Council.GetFaction (), null) as FactionCouncil;

        if (origin != null) {
            foreach (CCouncilAction a in council.CouncilFactionData.tradeEvents.Values) {
                if (a.IsForbiddenToSell(trader, id, origin)) {
                    Debug.LogError("Forbidden to sell!");
                    return false;
                }
            }
        }

        return true;
    }


    /// <summary>
    /// finalPrice is basicPrice times (1 + custom), rounded to two decimals, and councilCosts is
    /// the difference; for example, 10 with a custom of 0.15 gives 11.5 and 1.5. The ban flag comes
    /// from the council separately. The stocklist is indexed by the good without a check.
    /// </summary>
    public PriceInfoBuy GetBuyPriceFor(PlayerTrader trader, goodId id) {
        PriceInfoBuy result = new PriceInfoBuy();

		FactionCouncil council = CouncilManager.instance.GetCouncil (Council.GetFaction (), null) as FactionCouncil;
        result.custom = council.GetGoodCustomBuy(id, trader);
        result.basicPrice = market.stocklist[id].localBuyPrice;
        result.finalPrice = (float)Math.Round(result.basicPrice * (1 + result.custom), 2);
        result.councilCosts = result.finalPrice - result.basicPrice;
        result.banned = council.IsGoodBannedToBuy(id, trader);

        return result;
    }

    /// <summary>
    /// Here the custom is subtracted: 10 with a custom of 0.1 gives a finalPrice of 9 and
    /// councilCosts of -1. councilCosts is therefore zero or negative whenever the custom is not
    /// negative.
    /// </summary>
    public PriceInfoSell GetSellPriceFor(PlayerTrader trader, goodId id) {
        PriceInfoSell result = new PriceInfoSell();

		FactionCouncil council = CouncilManager.instance.GetCouncil (Council.GetFaction (), null) as FactionCouncil;
        result.custom = council.GetGoodCustomSell(id, trader);
        result.basicPrice = market.stocklist[id].localSellPrice;
        result.finalPrice = (float)Math.Round(result.basicPrice * (1 - result.custom), 2);
        result.councilCosts = result.finalPrice - result.basicPrice;
        result.banned = council.IsGoodBannedToSell(id, trader);

        return result;
    }

    /// <summary>
    /// Wraps the single initiator in a list for the main overload.
    /// </summary>
    public TradeInformation BuyGood(PlayerTrader trader, goodId id, int amount, Individual tradeInitiator) {
        List<Individual> tradeInitiators = new List<Individual>();
        tradeInitiators.Add(tradeInitiator);
        return BuyGood(trader, id, amount, tradeInitiators);
    }

    public TradeInformation BuyGood(PlayerTrader trader, goodId id, int amount, List<Individual> tradeInitiators = null) {
        if (trader == GameController.instance.ControlledPlayer) {
            HintManager.instance.TriggerHint(HintManager.HintTrigger.HintPerishable, HintWindow.HintWindowPosition.left);
        }
        // The amount is first capped by the market's stock, then set to zero if the council bans
        // the good for this trader.
        if (market.stocklist[id].count < amount) {
            amount = market.stocklist[id].count;
        }

        PriceInfoBuy info = GetBuyPriceFor(trader, id);
        if (info.banned) {
            amount = 0;
        }
        float pricePerOne = info.finalPrice;
        float price = amount * pricePerOne;
        
        // Statistics go into the current cycle's entry for the good; this call does not check it
        // for null.
        GoodStatisticData data = townSimulation.statistics[id].GetDataForCurrentCyle();

        // demandAI only counts as consumption and pays nothing, while supplyAI is neither recorded
        // nor charged. Other factions have the amount added to their bought count before the money
        // cap below is applied.
        if (trader.Data.Faction == factions.demandAI) {
            data.consumed += amount;
        } else if (trader.Data.Faction != factions.supplyAI) {
            if (!data.boughtAndSoldByFaction.ContainsKey(trader.Data.Faction)) {
                // A faction's first trade in the cycle creates its pair: index 0 counts goods
                // bought and index 1 goods sold.
                data.boughtAndSoldByFaction[trader.Data.Faction] = new int[2];
                data.boughtAndSoldByFaction[trader.Data.Faction][0] = amount;
                data.boughtAndSoldByFaction[trader.Data.Faction][1] = 0;
            } else {
                data.boughtAndSoldByFaction[trader.Data.Faction][0] += amount;
            }

            // The money cap truncates. With 100 money and a unit price of 11.5, 15 goods would
            // cost 172.5, so amount becomes (int)(100 / 11.5) = 8 and the price becomes 92.
            if (price > trader.Data.Money) {
                amount = (int)(trader.Data.Money / pricePerOne);
            }

            if (amount > 0) {
                if (trader == GameController.instance.ControlledPlayer) {
                    SoundManager.instance.PlaySound("battle_drop_points", false);
                }
                // The price is recomputed from the possibly reduced amount, and zero goods cost
                // zero.
                price = amount * pricePerOne;
                trader.Money -= price;
            } else {
                price = 0;
            }

            // When the trader's faction is the mayor's and initiators were given, the family's
            // standing changes by amount times the per-item value from familyConfig.
            if (mayor.faction == trader.Data.Faction) {
                if (tradeInitiators != null && tradeInitiators.Count > 0) {
                    Family family = GameController.instance.GetFamilyFor(trader);
                    if (family != null) {
                        float standingChange = amount * GameController.instance.familyConfig.familyStandingChangePerTradedItemInHanseTown;
                        family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(family, standingChange, tradeInitiators);
                    }
                }

            }
        }

        // Whoever the buyer is, the town's own trader receives the untaxed value and the council
        // of that trader's faction receives the customs part. Both use the final amount, which may
        // be zero.
        float basicPrice = info.basicPrice * amount;
		float councilCost = info.councilCosts * amount;

        Trader.Money += basicPrice;
        BaseCouncil council = CouncilManager.instance.GetCouncil(Trader.Data.Faction);
        if (council != null) {
            council.AddMoney(councilCost);
        }

        // Stock drops by the same final amount; the cap above keeps it from exceeding what was in
        // stock.
        market.stocklist[id].count -= amount;

        // The returned record carries the unit price and this town as origin. SellGood's record
        // instead carries the total price and no town.
        TradeInformation tradeInformation = new TradeInformation(id, amount, pricePerOne, GameController.instance.currentDate, this);
        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
        ChangeStandingAfterTrade(trader, tradeInformation, true);

        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded();

        return tradeInformation;
    }

    public void SellGood(PlayerTrader trader, int amount, List<TradeInformation> informations, Individual tradeInitiator) {
        List<Individual> tradeInitiators = new List<Individual>();
        tradeInitiators.Add(tradeInitiator);
        SellGood(trader, amount, informations, tradeInitiators);
    }

    /// <summary>
    /// Sells up to amount goods from a list of purchase records. Records are first grouped per good
    /// so each good sells against its records' average purchase price. The records are then walked
    /// in order, each selling the smaller of the remaining amount and its own count; for example,
    /// 30 over records of 20 and 15 sells 20, then 10, and the loop stops when nothing remains.
    /// </summary>
    public void SellGood(PlayerTrader trader, int amount, List<TradeInformation> informations, List<Individual> tradeInitiators) {
        int loadedCargo = 0;

        List<TradeInformation> usedInformations = new List<TradeInformation>();
        Dictionary<goodId, TradeGood> amountsOfGoods = new Dictionary<goodId, TradeGood>();
        foreach (TradeInformation info in informations) {
            if (amountsOfGoods.ContainsKey(info.id)) {
                amountsOfGoods[info.id].AddAmount(info);
            } else {
                amountsOfGoods[info.id] = new TradeGood(info);
            }
        }

        foreach (TradeInformation info in informations) {
            int newCount = amount - loadedCargo;
            if (newCount > 0) {
                if (newCount >= info.count) {
                    newCount = info.count;
                    usedInformations.Add(info);
                }
                SellGood(trader, info.id, newCount, tradeInitiators, amountsOfGoods[info.id].AveragePrice);
                loadedCargo += newCount;
            } else {
                break;
            }
        }
    }

    /// <summary>
    /// Wraps the single initiator in a list for the main overload.
    /// </summary>
    public void SellGood(PlayerTrader trader, goodId id, int amount, Individual tradeInitiator, float averagePricePaid) {
        List<Individual> tradeInitiators = new List<Individual>();
        tradeInitiators.Add(tradeInitiator);
        SellGood(trader, id, amount, tradeInitiators, averagePricePaid);
    }

    /// <summary>
    /// Nothing caps the amount here. Stock always grows by it, for AI traders as well.
    /// </summary>
    public void SellGood(PlayerTrader trader, goodId id, int amount, List<Individual> tradeInitiators, float averagePricePaid) {
        PriceInfoSell info = GetSellPriceFor(trader, id);
        float basicPrice = amount * info.basicPrice;
        float councilCost = amount * info.councilCosts;
        float price = amount * info.finalPrice;
        GoodStatisticData data = townSimulation.statistics[id].GetDataForCurrentCyle();
        
        //Add good amount
        market.stocklist[id].count += amount;

        // The statistic entry is checked for null before each update, and the sale itself proceeds
        // either way.
        if (data != null) {
            data.received += amount;
        }
        
        // Sellers other than the two AI factions get the amount counted at index 1 and are paid
        // the final price. If they belong to the mayor's faction and initiators were given, their
        // family gains standing per item, using the separate most-needed value when the good is
        // the town's most needed one.
        if (trader.Data.Faction != factions.demandAI && trader.Data.Faction != factions.supplyAI) {
            //Statistics
            if (data != null) {
                if (!data.boughtAndSoldByFaction.ContainsKey(trader.Data.Faction)) {
                    data.boughtAndSoldByFaction[trader.Data.Faction] = new int[2];
                    data.boughtAndSoldByFaction[trader.Data.Faction][1] = amount;
                    data.boughtAndSoldByFaction[trader.Data.Faction][0] = 0;
                } else {
                    data.boughtAndSoldByFaction[trader.Data.Faction][1] += amount;
                }
            }
            if (trader == GameController.instance.ControlledPlayer) {
                SoundManager.instance.PlaySound("battle_drop_points", false);
            }
            trader.Money += price;

            if (mayor.faction == trader.Data.Faction) {

                if (tradeInitiators != null && tradeInitiators.Count > 0) {
                    Family family = GameController.instance.GetFamilyFor(trader);
                    if (family != null) {
                        float standingChange = GameController.instance.familyConfig.familyStandingChangePerTradedItemInHanseTown;
                        if (townSimulation.mostNeededGood == id) {
                            standingChange = GameController.instance.familyConfig.familyStandingChangePerSoldMostNeededItemInHanseTown;
                        }
                        family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(family, standingChange * amount, tradeInitiators);
                    }
                }
            }
        }

        // councilCost is zero or negative for non-negative customs, so negating it pays the
        // council of the town trader's faction; for example, 10 goods with councilCosts of -1 add
        // 10.
        BaseCouncil council = CouncilManager.instance.GetCouncil(Trader.Data.Faction);
        if (council != null) {
            council.AddMoney(-councilCost);
        }

        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
        TradeInformation tInfo = new TradeInformation(id, amount, price, GameController.instance.currentDate, null);
        ChangeStandingAfterTrade(trader, tInfo, false);

        // The controlled player's profit achievements all need a sale above the average price
        // paid. The first also needs the total to beat the total paid by
        // minProfitForProfitAchievement, and the customs one needs a custom of at least 0.05.
        if (trader == GameController.instance.ControlledPlayer) {
            if (averagePricePaid < info.finalPrice) {
                if ((averagePricePaid * amount) + GameController.instance.generalConfig.minProfitForProfitAchievement <= price) {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_MAKE_PROFIT_HIGHER_THAN_X_IN_ONE_TRANSACTION");
                }
                if (townSimulation.mostNeededGood == id) {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_SELL_MOST_NEEDED_GOOD_WITH_PROFIT");
                }
                if (market.aerea == economicAera.oversea && !GameController.instance.IsAmericanGood(id)) {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_SELL_EUROPEAN_GOOD_IN_AMERICA_WITH_PROFIT");
                }
                if (info.custom >= 0.05f) {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_MAKE_PROFIT_DESPITE_CUSTOMS");
                }
            }
        }

        // Missions are told about every sale, AI sales included, through the record holding the
        // total price.
        MissionManager.instance.OnMissionEvent(new MissionEventGoodSold(tInfo, this, trader));
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded();
    }

    /// <summary>
    /// Skips AI and factionless traders. The factor starts at 1 and is multiplied for low or high
    /// standing, for the mayor's faction and for selling the most needed good. For example, a
    /// per-good value of 0.5 with factors of 2 and 1.5 over 10 goods gives (int)(0.5 * 3 * 10) =
    /// 15; the cast turns small results into zero.
    /// </summary>
    private void ChangeStandingAfterTrade(PlayerTrader trader_, TradeInformation info_, bool wasBuying_) {
        if (trader_.Data.Faction == factions.demandAI || trader_.Data.Faction == factions.supplyAI || trader_.Data.Faction == factions.none) {
            return;
        }
        float factor = 1.0f;
        if (Council.CouncilTownData.CouncilDiplomacy.GetStanding(trader_.Data.Faction) < GameController.instance.generalConfig.lowStandingBelowValue) {
            factor *= GameController.instance.generalConfig.standingChangeFactorLowStanding;
        } else if (Council.CouncilTownData.CouncilDiplomacy.GetStanding(trader_.Data.Faction) > GameController.instance.generalConfig.highStandingAboveValue) {
            factor *= GameController.instance.generalConfig.standingChangeFactorHighStanding;
        }
        if (trader_.Data.Faction == mayor.faction) {
            factor *= GameController.instance.generalConfig.ownFactionFactor;
        }
        if (!wasBuying_ && info_.id == townSimulation.mostNeededGood) {
            factor *= GameController.instance.generalConfig.mostNeededGoodFactor;
        }

        int change = (int)(GameController.instance.generalConfig.standingChangePerTradedGood * factor * info_.count);
        Council.CouncilTownData.CouncilDiplomacy.ChangeStanding(trader_.Data.Faction, change);
    }

    /// <summary>
    /// Counts the shipyard timer down once per call. At zero the oldest sold offer returns to sale,
    /// and the countdown restarts only if more offers wait, so three sold ships come back one per
    /// shipBuildTime interval.
    /// </summary>
    public void UpdateShipOffers() {
        if (timeUntilNewShip > 0) {
            timeUntilNewShip--;
            if (timeUntilNewShip == 0 && offerListRefill.Count > 0) {
                // First in, first out: the earliest sold offer is the one returned.
                offerList.Add(offerListRefill[0]);
                offerListRefill.RemoveAt(0);

                if (offerListRefill.Count > 0) {
                    timeUntilNewShip = GameController.instance.generalConfig.shipBuildTime;
                }
                GameController.instance.ui.CheckTownMenuForTownDataChange(this);
            }
        }
    }

    /// <summary>
    /// Spawns a fresh convoy at the pier for the trader and names it from the count of the trader's
    /// convoys in allConvoys. If the purchase yields no ship, the empty convoy's GameObject is
    /// destroyed.
    /// </summary>
    public Ship BuyShip(PlayerTrader trader, ShipOffer offer) {
        Convoy convoy = GameController.instance.SpawnConvoy(pierPosition);
        convoy.owner = trader;
        int convoyCount = 0;
        List<Convoy> convoys = GameController.instance.allConvoys;
        foreach (Convoy c in convoys) {
            if (c.owner == trader) {
                convoyCount++;
            }
        }
        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
        dict.AddKeyForValue(convoyCount);
        convoy.name = dict.Replace("id_ui_new_convoy_name");
        convoy.AddKnownTown(this);
        Ship ship = BuyShip(trader, offer, convoy);
        if (ship != null) {
            convoy.OnAfterBought(this);
            return ship;
        }

        Destroy(convoy.gameObject);
        return null;
    }

    /// <summary>
    /// The two overloads call each other. A null convoy, or one with five or more ships, sends the
    /// purchase to the other overload, which builds a new convoy and comes back here with it.
    /// </summary>
    public Ship BuyShip(PlayerTrader trader, ShipOffer offer, Convoy convoyToAdd) {
        // The first-ship achievement is set on every call by the controlled player, before money
        // is checked.
        if (trader == GameController.instance.ControlledPlayer) {
            Achievements.instance.SetAchievement("ACHIEVEMENT_BUY_FIRST_SHIP");
        }
        if (convoyToAdd == null) {
            return BuyShip(trader, offer);
        }

        if (convoyToAdd.shipList.Count >= 5) {
            return BuyShip(trader, offer);
        }

        // Money is taken only if CreateShip returned a ship. The offer then moves to the refill
        // queue and a countdown starts if none is running. Without enough money, the method
        // returns null and leaves the menu untouched.
        if (trader.Data.Money >= offer.price) {
            Ship result = convoyToAdd.CreateShip(offer.type);
            if (result != null) {
                if (trader == GameController.instance.ControlledPlayer) {
                    SoundManager.instance.PlaySound("battle_drop_points", false);
                }
                trader.Money -= offer.price;
                offerList.Remove(offer);
                offerListRefill.Add(offer);
                if (timeUntilNewShip <= 0) {
                    timeUntilNewShip = GameController.instance.generalConfig.shipBuildTime;
                }

                if (offer.type == ShipType.transporter) {
                    MissionManager.instance.OnMissionEvent(new MissionEventPlayerByTransporter(true, trader));
                }

                if (!market.shipsInHarborList.Contains(result)) {
                    market.shipsInHarborList.Add(result);
                    result.currentMarket = townID;
                }
            }
            GameController.instance.ui.CheckTownMenuForTownDataChange(this);
            return result;
        }
        return null;
    }

    /// <summary>
    /// The combined price is checked first, and each part then checks its own cost and damage
    /// again, so a ship with undamaged sails pays only for the hull.
    /// </summary>
    public void RepairShip(PlayerTrader trader, Ship ship) {
        if (trader.Money >= GetRepairPrice(ship)) {
            if (trader == GameController.instance.ControlledPlayer) {
                SoundManager.instance.PlaySound("battle_drop_points", false);
            }
            RepairShipSails(trader, ship);
            RepairShipHull(trader, ship);
        }
    }

    /// <summary>
    /// Restores the sails to maximum, refreshes the sail texture and has the convoy recalculate its
    /// speed; nothing happens if the sails are already full or money is short.
    /// </summary>
    public void RepairShipSails(PlayerTrader trader, Ship ship) {
        int repairPrice = GetRepairPriceSails(ship);
        if (trader.Money >= repairPrice && ship.shipData.sails < ship.shipData.maxSails) {
            if (trader == GameController.instance.ControlledPlayer) {
                SoundManager.instance.PlaySound("battle_drop_points", false);
            }
            ship.shipData.sails = ship.shipData.maxSails;
            ship.UpdateSailTexture();
            trader.Money -= repairPrice;
            ship.realConvoy.RecalculateSpeed();
        }
    }

    /// <summary>
    /// Restores the hull to maximum when it is damaged and the trader can pay the hull price.
    /// </summary>
    public void RepairShipHull(PlayerTrader trader, Ship ship) {
        int repairPrice = GetRepairPriceHull(ship);
        if (trader.Money >= repairPrice && ship.shipData.hull < ship.shipData.maxHull) {
            if (trader == GameController.instance.ControlledPlayer) {
                SoundManager.instance.PlaySound("battle_drop_points", false);
            }
            ship.shipData.hull = ship.shipData.maxHull;
            trader.Money -= repairPrice;
        }
    }

    /// <summary>
    /// Adds a package of six cannons, capped at maxCannons, and always charges the full package
    /// price; for example, 28 of 30 cannons becomes 30 and still costs six cannons.
    /// </summary>
    public void EquipShip(PlayerTrader trader, Ship ship) {
        int buyPriceCannons = GetPriceForCannonPackage(ship);
        if (trader.Money >= buyPriceCannons && ship.shipData.cannons < ship.shipData.maxCannons) {
            if (trader == GameController.instance.ControlledPlayer) {
                SoundManager.instance.PlaySound("battle_drop_points", false);
            }
            ship.shipData.cannons += 6; 
            if (ship.shipData.cannons > ship.shipData.maxCannons) {
                ship.shipData.cannons = ship.shipData.maxCannons;
            }
            trader.Money -= buyPriceCannons;
        }
    }

    /// <summary>
    /// DistributeSupplies must run before shareOfSupplies is read. Worked example: a price of 1000,
    /// plus 10 cannons on a type with 4 at 20 each, adds 120. Repairs of 200 and 4 missing supply
    /// units at 5 each subtract 220. Then 900 times 0.9 gives 810, floored, with 100 as the lowest
    /// possible result.
    /// </summary>
    public static int GetSellPriceForShip(Ship s) {
        float sellPrice = s.shipData.price;

        // Only cannons above the type's standard count from mShipTypesList add value.
        int freeCannons = s.shipData.cannons - GameController.instance.mShipTypesList[s.shipData.type].cannons;

        sellPrice += freeCannons * s.shipData.pricePerCannon;

        s.realConvoy.DistributeSupplies();

        //Convoy is missing parts, will deduct a repair cost.
        sellPrice -= GetRepairPrice(s);

        // The unfilled supply room is charged at pricePerSupply per unit.
        float freeSpace = s.shipData.supplySpace - s.shareOfSupplies;
        sellPrice -= freeSpace * GameController.instance.generalConfig.pricePerSupply;

        //Ships give back 90% of the buy-in Price
        sellPrice *= 0.9f;

        //Even in the worst conditions a ship should give back 100 coins
        if (sellPrice < 100) {
            sellPrice = 100;
        }

        return Mathf.FloorToInt(sellPrice);
    }

    public int GetTownSpecificSellPriceForShip(Ship s) {
        return GetSellPriceForShip(s);
    }

    public void SellShip(Ship s) {
        int sellPrice = GetSellPriceForShip(s);
        s.realConvoy.owner.Money += sellPrice;
        s.realConvoy.RemoveShip(s);

        Destroy(s.gameObject);
    }

    /// <summary>
    /// A package is six cannons for every ship; EquipShip adds its six directly.
    /// </summary>
    public static int GetNumCannonsInPackage(Ship s) {
        return 6;
    }

    public static int GetPriceForCannonPackage(Ship s) {
        return s.shipData.pricePerCannon * GetNumCannonsInPackage(s);
    }

    /// <summary>
    /// Hull and sails are each rounded on their own; for example, 3 missing sail points at 2.5 cost
    /// RoundToInt(7.5) = 8.
    /// </summary>
    public static int GetRepairPrice(Ship s) {
        return GetRepairPriceHull(s) + GetRepairPriceSails(s);
    }

    public static int GetRepairPriceSails(Ship s) {
        float price = (s.shipData.maxSails - s.shipData.sails) * s.shipData.repairPricePerSailsPoint;
        return Mathf.RoundToInt(price);
    }

    public static int GetRepairPriceHull(Ship s) {
        float price = (s.shipData.maxHull - s.shipData.hull) * s.shipData.repairPricePerHullPoint;
        return Mathf.RoundToInt(price);
    }

    /// <summary>
    /// The town-specific variants only forward to the static methods, so every town charges the
    /// same.
    /// </summary>
    public int GetTownSpecificNumCannonsInPackage(Ship s) {
        return GetNumCannonsInPackage(s);
    }

    public int GetTownSpecificPriceForCannonPackage(Ship s) {
        return s.shipData.pricePerCannon * GetTownSpecificNumCannonsInPackage(s);
    }

    public int GetTownSpecificRepairPrice(Ship s) {
        return GetTownSpecificRepairPriceHull(s) + GetTownSpecificRepairPriceSails(s);
    }

    public int GetTownSpecificRepairPriceSails(Ship s) {
        return GetRepairPriceSails(s);
    }

    public int GetTownSpecificRepairPriceHull(Ship s) {
        return GetRepairPriceHull(s);
    }

    /// <summary>
    /// Returns nr unchanged; GetFertilityFromNr indexes through it.
    /// </summary>
    public int MapFertility(int nr) {
        return nr;
    }

    /// <summary>
    /// nr selects an entry of market.fertilitysList. An index at or beyond the count is logged and
    /// is still used for the lookup afterwards.
    /// </summary>
    public fertility GetFertilityFromNr(int nr) {
        if (MapFertility(nr) >= market.fertilitysList.Count) {
            Debug.Log("Only one fertility");
        }
        return market.fertilitysList[MapFertility(nr)];
    }

    /// <summary>
    /// Prices and stock are visible to the town's own faction, to factions with a diplomatic
    /// relationship with its faction council, and to any trader with a ship in this harbor.
    /// </summary>
    public bool KnowsPricesAndStock(PlayerTrader trader) {
        if (Council.GetFaction() == trader.Data.Faction) {
            return true;
        }
		FactionCouncil tCouncil = CouncilManager.instance.GetCouncil (Council.GetFaction (), null) as FactionCouncil;
        if (tCouncil.GetRelationShipTo(trader.Data.Faction) == FactionRelationship.Diplomatic) {
            return true;
        }

        foreach (Ship ship in market.shipsInHarborList) {
            if (ship.realConvoy.owner == trader) {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Maps the fertility at that index to its resource building through fertilityData.
    /// </summary>
    public productionBuilding GetResourceBuildingFromNr(int nr) {
        return GameController.instance.fertilityData[GetFertilityFromNr(nr)].resourceBuilding;
    }

    /// <summary>
    /// Buildings with no current production data count as inactive.
    /// </summary>
    public List<ProductionBuilding> GetInactiveProductionBuildings() {
        List<ProductionBuilding> result = new List<ProductionBuilding>();
        foreach(ProductionBuilding building in townSimulation.productionBuildings) {
            if (building.CurrentProductionData == null) {
                result.Add(building);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks only fertilities 0 and 1 of this market and stops at the first with a fitting
    /// building.
    /// </summary>
    public bool HasBuildingsToProcessOrCreateGood(goodId good, bool ignoreLocation) {
        if (HasBuildingsToProcessOrCreateGoodWithFertility(good, GetFertilityFromNr(0), ignoreLocation)) {
            return true;
        }
        if (HasBuildingsToProcessOrCreateGoodWithFertility(good, GetFertilityFromNr(1), ignoreLocation)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tests the container's building slots in order and returns at the first one that can process
    /// or create the good.
    /// </summary>
    public bool HasBuildingsToProcessOrCreateGoodWithFertility(goodId good, fertility f, bool ignoreLocation) {
        FertilityContainer fertilityContainer = GameController.instance.fertilityData[f];
        if (CanBuildingProcessOrCreateGood(good, fertilityContainer.building1, ignoreLocation)) {
            return true;
        }
        if (CanBuildingProcessOrCreateGood(good, fertilityContainer.building1, ignoreLocation)) {
            return true;
        }
        if (CanBuildingProcessOrCreateGood(good, fertilityContainer.building2, ignoreLocation)) {
            return true;
        }
        if (CanBuildingProcessOrCreateGood(good, fertilityContainer.building3, ignoreLocation)) {
            return true;
        }
        if (CanBuildingProcessOrCreateGood(good, fertilityContainer.building4, ignoreLocation)) {
            return true;
        }
        return false;
    }

    public bool CanBuildingProcessOrCreateGood(goodId good, productionBuilding building, bool ignoreLocation) {
        if (CanBuildingProcessGood(good, building, ignoreLocation)) {
            return true;
        }
        if (CanBuildingCreateGood(good, building, ignoreLocation)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A chain counts only when its american flag matches whether this market is oversea, unless
    /// ignoreLocation is set; CanBuildingCreateGood applies the same filter to created goods.
    /// </summary>
    public bool CanBuildingProcessGood(goodId good, productionBuilding building, bool ignoreLocation) {
        foreach (ProductionChain chain in GameController.instance.productionChains) {
            if (chain.american == (market.aerea == economicAera.oversea) || ignoreLocation) {
                if (chain.building == building && chain.CanProcessGood(good)) {
                    return true;
                }
            }
        }
        return false;
    }

    public bool CanBuildingCreateGood(goodId good, productionBuilding building, bool ignoreLocation) {
        foreach (ProductionChain chain in GameController.instance.productionChains) {
            if (chain.american == (market.aerea == economicAera.oversea) || ignoreLocation) {
                if (chain.building == building && chain.CanCreateGood(good)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike the fertility checks, these two ask the buildings the simulation actually holds,
    /// passing both flags on to each building.
    /// </summary>
    public bool CanGoodBeCreated(goodId good, bool checkActiveChain, bool checkInactiveChains) {
        foreach (ProductionBuilding building in townSimulation.productionBuildings) {
            if (building.CanCreateGood(good, checkActiveChain, checkInactiveChains)) {
                return true;
            }
        }
        return false;
    }

    public bool CanGoodBeProcessed(goodId good, bool checkActiveChain, bool checkInactiveChains) {
        foreach (ProductionBuilding building in townSimulation.productionBuildings) {
            if (building.CanProcessGood(good, checkActiveChain, checkInactiveChains)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Once three quests are open, a non-mandatory quest is rejected with null. A mandatory one
    /// removes quests from the front, where the oldest sit, until two remain, so the list holds
    /// three again after the add.
    /// </summary>
    public Quest AddQuest(Quest quest, bool isMandatory = false) {
        if (allQuests.Count >= 3) {
            if (isMandatory) {
                while (allQuests.Count >= 3) {
                    allQuests.RemoveAt(0);
                }
            } else {
                return null;
            }
        }
        allQuests.Add(quest);
        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
        return quest;
    }

    /// <summary>
    /// Walks backwards and decrements each positive duration. Quests that reach zero are collected
    /// and removed after the loop, so allQuests does not change while it is being indexed; quests
    /// with a duration of zero or less never expire here.
    /// </summary>
    public void UpdateQuests() {
        List<Quest> finishedQuests = new List<Quest>();
        for (int i = allQuests.Count-1; i >= 0; i--) {
            if (allQuests[i].durationInMonths > 0) {
                Quest quest = allQuests[i];
                // The decrement comes first, so a quest at 1 becomes 0 and is collected in this
                // same pass.
                if (--quest.durationInMonths == 0) {
                    finishedQuests.Add(allQuests[i]);
                }				
            }
        }
        foreach (Quest fQuest in finishedQuests) {
            RemoveQuest(fQuest);
        }
    }

    public void RemoveQuest(Quest quest) {
        allQuests.Remove(quest);
        GameController.instance.ui.CheckTownMenuForTownDataChange(this);
    }

    /// <summary>
    /// Iterates a copy so quests can be removed from allQuests during the loop; unlike RemoveQuest,
    /// it does not refresh the town menu.
    /// </summary>
    public void RemoveAllQuestsOfType(QuestPrototype.QuestType type) {
        List<Quest> tmpQuest = new List<Quest>(allQuests);
        foreach (Quest quest in tmpQuest) {
            if (quest.type == type) {
                allQuests.Remove(quest);
            }
        }
    }
}
