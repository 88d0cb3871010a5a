/*
 * Tracks a cargo hold as goods keyed by id in two dictionaries, one for sellable cargo and one for
 * spoiled cargo; each good is a TradeGood holding a list of TradeInformation batches. A unit
 * counts as one weight, and the running weight and volume totals cover both dictionaries. Store
 * adds to the totals only for sellable cargo, spoiling moves units across without changing them,
 * and only removing or throwing away spoiled cargo subtracts them. Perishable batches age through
 * UpdateSpoiledGoods, which keeps a per-batch progress and moves rotten units into the spoiled
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable()]
public abstract class StorageRoom : SerializableNoMonoBehaviour {

    public Dictionary<goodId, TradeGood> storageRoom = new Dictionary<goodId, TradeGood>();
    public Dictionary<goodId, TradeGood> storageRoomSpoiled = new Dictionary<goodId, TradeGood>();
    /// <summary>
    /// Progress toward the next spoiling step, keyed by batch object; an entry is dropped when its
    /// batch leaves the hold.
    /// </summary>
    public Dictionary<TradeInformation, float> spoilProgresses = new Dictionary<TradeInformation, float>();

    // variables
    private int totalWeight;
    /// <summary>
    /// Sum of volume times count over the batches in both dictionaries; totalWeight is the plain
    /// unit count.
    /// </summary>
    private float totalVolume;
    private int maxWeight;
    private float maxVolume;

    private PlayerTrader owner;



    public StorageRoom()
        : this(0, 0, null) {
    }

    /// <summary>
    /// Both limits are stored as given; the parameterless constructor leaves them at zero and the
    /// owner null.
    /// </summary>
    public StorageRoom(int _maxWeight, int _maxVolume, PlayerTrader owner) {
        maxWeight = _maxWeight;
        maxVolume = _maxVolume;
        this.owner = owner;
    }

    #region Properties

    public bool Empty {
        get {
            return storageRoom.Count == 0;
        }
    }

    /// <summary>
    /// Limits minus current totals, so spoiled cargo still aboard counts against free space.
    /// </summary>
    public int FreeWeight {
        get {
            return MaxWeight - TotalWeight;
        }
    }

    public float FreeVolume {
        get {
            return MaxVolume - TotalVolume;
        }
    }

    public int TotalWeight {
        get {
            return totalWeight;
        }
    }

    public float TotalVolume {
        get {
            return totalVolume;
        }
    }

    public int MaxWeight {
        get {
            return maxWeight;
        }
        set {
            maxWeight = value;
        }
    }

    public float MaxVolume {
        get {
            return maxVolume;
        }
        set {
            maxVolume = value;
        }
    }
    #endregion

    #region Functions

    public void Store(List<TradeInformation> tradeInformations) {
        foreach (TradeInformation info in tradeInformations) {
            Store(info, storageRoom);
        }
    }

    public virtual void Store(TradeInformation info) {
        Store(info, storageRoom);
    }

    /// <summary>
    /// Any stored batch, spoiled ones included, makes its good known to the owner. Only sellable
    /// stores add to the totals, because spoiled units come from batches that were already counted.
    /// A batch for a good that is already present is merged through AddAmount; otherwise it starts
    /// a new TradeGood.
    /// </summary>
    private void Store(TradeInformation info, Dictionary<goodId, TradeGood> _storageRoom) {
        // nothing to buy
        if (info.count <= 0)
        {
            return;
        }

        if(!owner.KnownGoods.Contains(info.id))
        {
            owner.KnownGoods.Add(info.id);
        }

        if(_storageRoom == storageRoom) {
            totalWeight += info.count;
            totalVolume += GameController.instance.mBaseGoods[info.id].volume * info.count;
        }

        if (_storageRoom.ContainsKey(info.id)) {
            _storageRoom[info.id].AddAmount(info);
        } else {
            // singels dont exist in the storageRoomSpoiled, so we just let the code continue
            _storageRoom[info.id] = new TradeGood(info);
        }
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(false);

    }

    /// <summary>
    /// Free weight is the first cap, then volume: with 50 free weight, volume 2 per unit and 60
    /// free volume, 50 units would need 100 volume, so the result is 60 / 2 = 30.
    /// </summary>
    public int GetMaximumStoreAmount(goodId id) {
        int count = 0;

        count = FreeWeight;

        float volume = GameController.instance.mBaseGoods[id].volume;
        float tempVol = count * volume;
        if (tempVol > FreeVolume) {
            count = (int)(FreeVolume / volume);
        }

        return count;
    }

    /// <summary>
    /// Clamps a requested count the same way: asking for 80 with the space above drops first to 50
    /// by weight, then to 30 by volume.
    /// </summary>
    public int CheckStorageSpace(goodId id, int count) {
        if (count > FreeWeight) {
            count = FreeWeight;
        }
        if (count * GameController.instance.mBaseGoods[id].volume > FreeVolume) {
            count = (int)(FreeVolume / GameController.instance.mBaseGoods[id].volume);
        }
        return count;
    }

    /// <summary>
    /// returns a list with removed TradeInformation objects. The original are altered too!
    /// </summary>
    /// <param name="good"></param>
    /// <param name="totalCount"></param>
    /// <returns></returns>
    public List<TradeInformation> Remove(goodId good, ref int totalCount) {
        // A good not in the sellable dictionary yields null rather than an empty list.
        if (!storageRoom.ContainsKey(good)) {
            return null;
        }
        return Remove(storageRoom[good].tradeInformations, ref totalCount, storageRoom);
    }

    /// <summary>
    /// returns a list with removed TradeInformation objects. The original are altered too!
    /// </summary>
    /// <param name="tradeInformations"></param>
    /// <param name="totalCount"></param>
    /// <returns></returns>
    public virtual List<TradeInformation> Remove(List<TradeInformation> tradeInformations, ref int totalCount) {
        // The spoiled dictionary is chosen as soon as any requested batch belongs to any spoiled
        // TradeGood, so a request mixing both kinds is served entirely from the spoiled side.
        bool removeFromSpoiled = false;
        foreach (TradeGood tg in storageRoomSpoiled.Values) {
            foreach (TradeInformation info in tradeInformations) {
                if (tg.tradeInformations.Contains(info)) {
                    removeFromSpoiled = true;
                    break;
                }
            }
            if (removeFromSpoiled) {
                break;
            }
        }

        if (!removeFromSpoiled) {
            return Remove(tradeInformations, ref totalCount, storageRoom);
        } else {
            return Remove(tradeInformations, ref totalCount, storageRoomSpoiled);
        }
    }


    /// <summary>
    /// returns a list with removed TradeInformation objects. The original are altered too!
    /// </summary>
    /// <param name="tradeInformations"></param>
    /// <param name="totalCount"></param>
    /// <returns></returns>
    private List<TradeInformation> Remove(List<TradeInformation> tradeInformations, ref int totalCount, Dictionary<goodId, TradeGood> _storageRoom) {
        // This branch ignores totalCount. It subtracts every listed batch from the totals, removes
        // the whole spoiled entry of the first batch's good and returns an empty list.
        if (_storageRoom == storageRoomSpoiled) {
            TradeGood tg = null;
            foreach (TradeInformation tInfo in tradeInformations) {
                if (tg == null) {
                    _storageRoom.TryGetValue(tInfo.id, out tg);
                }
                totalWeight -= tInfo.count;
                totalVolume -= GameController.instance.mBaseGoods[tInfo.id].volume * tInfo.count;
            }
            if (tg != null) {
                storageRoomSpoiled.Remove(tg.goodID);
            }
            return new List<TradeInformation>();
        } else {
            // Batches are matched with == against each TradeGood's list until totalCount reaches
            // zero, and the caller sees the leftover through ref. Whole batches go while
            // totalCount covers them, and a partial batch is split. With totalCount 15 and batches
            // of 10 and 8, the first is removed and 15 becomes 5; a clone of count 5 is then
            // returned and the second batch keeps 3.
            List<TradeInformation> removed = new List<TradeInformation>();
            foreach (TradeGood good in _storageRoom.Values) {
                if (totalCount == 0) {
                    break;
                }

                List<TradeInformation> removeList = new List<TradeInformation>();
                foreach (TradeInformation info in tradeInformations) {
                    if (totalCount == 0) {
                        break;
                    }
                    foreach (TradeInformation goodInfo in good.tradeInformations) {
                        if (goodInfo == info) {

                            if (totalCount >= info.count) {
                                totalWeight -= info.count;
                                totalVolume -= GameController.instance.mBaseGoods[info.id].volume * info.count;
                                removeList.Add(info);
                                totalCount -= info.count;

                                removed.Add(info);
                            } else {
                                totalWeight -= totalCount;
                                totalVolume -= GameController.instance.mBaseGoods[info.id].volume * totalCount;

                                TradeInformation removeHalf = info.Clone();
                                removeHalf.count = totalCount;
                                removed.Add(removeHalf);

                                info.count -= totalCount;
                                totalCount = 0;
                            }

                            break;
                        }
                    }
                }

                // Removals wait until here because a foreach cannot change the list it walks; a
                // split batch stays in place and keeps its spoil progress.
                foreach (TradeInformation removeInfo in removeList) {
                    good.tradeInformations.Remove(removeInfo);
                    tradeInformations.Remove(removeInfo);
                    spoilProgresses.Remove(removeInfo);
                }
                good.UpdateValues();
            }

            // Emptied goods are collected first and deleted afterward, for the same enumeration
            // reason.
            ArrayList abc = new ArrayList();
            foreach (TradeGood good in _storageRoom.Values) {
                if (good.count == 0) {
                    abc.Add(good.goodID);
                }
            }
            foreach (goodId ass in abc) {
                _storageRoom.Remove(ass);
            }

            GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(false);

            return removed;
        }
    }

    /// <summary>
    /// Drops a batch and its spoil progress without touching the totals, because its units were
    /// already moved to the spoiled dictionary.
    /// </summary>
    private void Remove(TradeInformation ti, Dictionary<goodId, TradeGood> _storageRoom) {
        spoilProgresses.Remove(ti);

        TradeGood good;
        _storageRoom.TryGetValue(ti.id, out good);
        if (good != null) {
            good.tradeInformations.Remove(ti);
            good.UpdateValues();
        }
    }

    /// <summary>
    /// Counts sellable cargo only, at each good's average price.
    /// </summary>
    public float TotalValueOfGoods {
        get {
            float result = 0.0f;
            foreach (TradeGood good in storageRoom.Values) {
                result += good.AveragePrice * good.count;
            }
            return result;
        }
    }

    public void MarkAllGoodsAsGratis() {
        foreach (TradeGood good in storageRoom.Values) {
            good.AveragePrice = 0;
            good.tradeInformations.ForEach(info => info.price = 0);
        }
    }

    /// <summary>
    /// Only perishable goods age. Batches that reach zero are removed after the inner loop, and
    /// goods left empty after the outer one. Losing a whole good rebuilds the town and ship
    /// windows; otherwise only the open menus refresh their item data.
    /// </summary>
    public void UpdateSpoiledGoods(DateTime _now) {
        bool updateWindow = false;
        List<TradeGood> toRemove = new List<TradeGood>();
        foreach (TradeGood tg in storageRoom.Values) {
            List<TradeInformation> infoToRemove = new List<TradeInformation>();
            foreach (TradeInformation info in tg.tradeInformations) {
                if (tg.weakness == goodWeakness.perishable) {
                    SpoilGood(tg, info, _now);
                    if (info.count <= 0) {
                        infoToRemove.Add(info);
                    }
                }
            }
            foreach (TradeInformation info in infoToRemove) {
                Remove(info, storageRoom);
            }
            tg.UpdateValues();

            // There is no remaining good for this tg, delete the whole tg
            if (tg.count <= 0)
            {
                toRemove.Add(tg);
                updateWindow = true;
            }
        }

        foreach (TradeGood tg in toRemove)
        {
            storageRoom.Remove(tg.goodID);
        }

        if (updateWindow) {
            GameController.instance.ui.townMenuController.UpdateWindow();
            GameController.instance.ui.shipMenu.UpdateWindow();
        } else {
            if (GameController.instance.ui.townMenuController.IsOpen) {
                GameController.instance.ui.townMenuController.RefreshMarketItemData();
            }
            if (GameController.instance.ui.shipMenu.IsOpen) {
                GameController.instance.ui.shipMenu.RefreshItemTooltips();
            }
        }
    }

    /// <summary>
    /// This method is used to throw away any spoiled goods which could not be stored into a town.
    /// This is done once during a month.
    /// </summary>
    public void ThrowSpoiledGoodsOverBoard()
    {
        // Spoiled units were not subtracted when they spoiled, so the totals drop here before the
        // dictionary is cleared.
        foreach (TradeGood tg in storageRoomSpoiled.Values)
        {
            foreach (TradeInformation info in tg.tradeInformations)
            {
                totalWeight -= info.count;
                totalVolume -= GameController.instance.mBaseGoods[info.id].volume * info.count;
            }
        }

        storageRoomSpoiled.Clear();
    }

    private void SpoilGood(TradeGood tg, TradeInformation info, DateTime now) {
        // Batches without a purchase date never spoil.
        if (info.dateBought == DateTime.MinValue) {
            return;
        }
        // Days past the end of the resistance period: with resistance 10, a good bought 13 days
        // ago is 3 days overdue, and anything under 11 full days returns below.
        TimeSpan offsetSinceDegenerationEnds = now - info.dateBought.AddDays(tg.resistance);
        if (offsetSinceDegenerationEnds.Days <= 0) {
            return;
        }
        float successChance = tg.resistance - offsetSinceDegenerationEnds.Days; // increase with every day after the degeneration ends
        // The roll spans 0 to 100, so in that example a step happens unless the roll is at most 10
        // - 3 = 7. The progress then grows by the overdue days squared over resistance, times the
        // config modifier: here 3 / 10 * 3 = 0.9 times it.
        if (UnityEngine.Random.Range(0.0f, 100.0f) > successChance) {
            float spoilProgress;
            if (!spoilProgresses.TryGetValue(info, out spoilProgress)) {
                spoilProgresses.Add(info, 0.0f);
            }
            spoilProgress += (float)offsetSinceDegenerationEnds.Days / tg.resistance * offsetSinceDegenerationEnds.Days * GameController.instance.generalConfig.spoilOverdueModifier;
            spoilProgresses[info] = spoilProgress;

            // handle spoiled goods
            if (spoilProgress > 1.0f) {
                // At least one unit spoils, but never more than the batch holds. With 20 units,
                // progress 1.5 and a summed percentage of 0.1, floor(20 * 1.5 * 0.1) = 3 units
                // spoil, and the progress drops to max(0, 1.5 - 3) = 0.
                int spoiledCount = Math.Min(info.count, (int)Mathf.Max(1.0f, (float)Mathf.FloorToInt(info.count * (spoilProgress * (GameController.instance.generalConfig.spoilPercentage + UnityEngine.Random.Range(GameController.instance.generalConfig.spoilPercentageModifierRangeMin, GameController.instance.generalConfig.spoilPercentageModifierRangeMax)))))); // first condition checks if spoilCount is valid e.g. when count = 1 then spoilCount = 1
                spoilProgress -= spoiledCount;
                spoilProgress = Mathf.Max(0, spoilProgress);
                spoilProgresses[info] = spoilProgress;
                info.count -= spoiledCount;
                // The spoiled units move as a clone into the spoiled dictionary, which adds
                // nothing to the totals because they were already counted.
                TradeInformation spoil = info.Clone();
                spoil.count = spoiledCount;
                Store(spoil, storageRoomSpoiled);
            }
        }
    }

    #endregion             
}
