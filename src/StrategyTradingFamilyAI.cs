/*
 * Runs the sea trading of one AI family. Once a month it ranks goods across towns into favourite
 * buying and selling lists, and for each good it records the cheapest buying towns and the
 * best-paying selling towns. Once a day it gives new trade tasks to idle convoys. For each idle
 * convoy it tries a plague route for medicine or herbs while a plague runs, then a route that
 * feeds the inputs of an idle production building, then a plain buy-here, sell-elsewhere route
 * from the favourite lists. When a convoy docks, OnDocking replenishes supplies and repairs ships,
 * runs the queued task for that town, and then trades on its own for profit. Initialize must run
 * before any other call because every method reads Owner, and the static plague convoy list is
 * shared by all instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class StrategyTradingFamilyAI : SerializableMonoBehaviour
{
    /// <summary>
    /// Caps on how many goods each favourite list holds. IsFavouriteGood and CreateTradingTasks
    /// also limit the indices they pick from by these values, so only the first five entries are
    /// ever chosen.
    /// </summary>
    private const int MAX_NUM_FAVOURITE_BUYING_GOODS = 5;
    private const int MAX_NUM_FAVOURITE_SELLING_GOODS = 5;
    /// <summary>
    /// Caps on the per-good town lists in BestBuyingTowns and BestSellingTowns.
    /// EvaluateFavouriteBuyingGoods and EvaluateFavouriteSellingGoods also use them as the size of
    /// the ranked pool they draw favourites from.
    /// </summary>
    private const int MAX_NUM_BEST_BUYING_TOWNS = 10;
    private const int MAX_NUM_BEST_SELLING_TOWNS = 10;
    /// <summary>
    /// Rebuilt every month from currentGoodsSnapshot. Each entry gets PriceData with random bounds
    /// around its six-month average price before it is added.
    /// </summary>
    public List<FavouriteGoodsData> FavouriteBuyingGoods;
    public List<FavouriteGoodsData> FavouriteSellingGoods;
    /// <summary>
    /// Input goods of the production chain picked by EvaluateInactiveProductions. The list is
    /// cleared and refilled each day that idle convoys exist, and while it is non-empty OnNextDay
    /// tries the production-feeding route before the favourite route.
    /// </summary>
    public List<goodId> GoodsForInactiveChains;
    /// <summary>
    /// Static, so every family's instance reads and writes the same convoy list. OnNextDay uses its
    /// size to limit how many convoys are sent on plague routes, CreateTradingTasksPlague adds to
    /// it, and DoTaskOrientedTrade removes a convoy once it sells medicine or herbs.
    /// </summary>
    public static ExcludedFromSerialization<List<Convoy>> convoysDealingWithPlague = new ExcludedFromSerialization<List<Convoy>>(new List<Convoy>());

    /// <summary>
    /// Set in Initialize. Almost every method reaches the trader, the council and the faction
    /// through it, so calls before Initialize would find it null.
    /// </summary>
    private FamilyAI Owner;
    /// <summary>
    /// Per good, up to ten towns where the trader may buy and stock exceeds 1.25 times local
    /// consumption. Entries are added or overwritten by CheckBuyingTownAdd, and nothing in this
    /// class removes them.
    /// </summary>
    private Dictionary<goodId, List<TownGoodPricingData>> BestBuyingTowns = new Dictionary<goodId, List<TownGoodPricingData>>();
    /// <summary>
    /// Per good, up to ten towns where the good may be sold and stock is low. CheckSellingTownAdd
    /// fills it and stores sell prices inside a PriceInfoBuy, so both dictionaries share one entry
    /// type.
    /// </summary>
    private Dictionary<goodId, List<TownGoodPricingData>> BestSellingTowns = new Dictionary<goodId, List<TownGoodPricingData>>();
    /// <summary>
    /// Per-good aggregate over the council towns, built by GatherGoodsData and read by both
    /// favourite evaluations. Nothing in this class clears it, so stock counts and statistics add
    /// onto whatever earlier calls stored.
    /// </summary>
    private Dictionary<goodId, FavouriteGoodsData> currentGoodsSnapshot = new Dictionary<goodId, FavouriteGoodsData>();
    private List<Convoy> convoysReadyToUndock = new List<Convoy>();
    /// <summary>
    /// The production building whose inputs fill GoodsForInactiveChains. The inactive-chain route
    /// delivers every bought input to this building's town, and the field is null whenever no
    /// building was picked.
    /// </summary>
    private ProductionBuilding BuildingInactive;

    //
    public void Initialize(FamilyAI owner_)
    {
        // The trader is set up with the council's faction and money. The list sizes passed below
        // are only starting capacities, not limits.
        Owner = owner_;
        Owner.playerTrader.Init("EconomistStrategyTrading " + Owner.council.GetFaction(), Owner.council.GetFaction(), Owner.council.GetMoney());
        FavouriteBuyingGoods = new List<FavouriteGoodsData>(MAX_NUM_FAVOURITE_BUYING_GOODS);
        FavouriteSellingGoods = new List<FavouriteGoodsData>(MAX_NUM_FAVOURITE_SELLING_GOODS);
        GoodsForInactiveChains = new List<goodId>();

        // Ties the monthly evaluation and the daily task handling to the game clock.
        // FinalizeSerializationFromSerializer attaches these handlers again after loading.
        GameController.instance.nextMonthHandler += new GameController.NextDayDel(OnNextMonth);
        GameController.instance.nextDayHandler += new GameController.NextDayDel(OnNextDay);
    }
    //
    private List<Town> GetValidTowns()
    {
        // Copies the towns whose mayor is this family's council into a new list, so removing
        // overseas towns leaves the council's own collection unchanged.
        List<Town> towns = new List<Town>(Owner.council.GetTownsWithCouncilMayor());

        // Walks backwards so RemoveAt doesn't shift entries that have not been visited yet.
        // Overseas towns drop out until America is discovered.
        for (int i = towns.Count - 1; i >= 0; --i)
        {
            if (towns[i].market.aerea == economicAera.oversea && !GameController.instance.americaDiscovered)
            {
                towns.RemoveAt(i);
            }
        }
        return towns;
    }
    //
    private List<Town> GetAllValidTowns()
    {
        // Same overseas filter as GetValidTowns, but over every town TownManager knows, whoever is
        // mayor.
        List<Town> towns = new List<Town>(TownManager.instance.townIDs.Values);
        for (int i = towns.Count - 1; i >= 0; --i)
        {
            if (towns[i].market.aerea == economicAera.oversea && !GameController.instance.americaDiscovered)
            {
                towns.RemoveAt(i);
            }
        }
        return towns;
    }
    //
    public void OnNextMonth()
    {
        // The whole monthly rebuild; EvaluateCurrentSituation sets the order of the steps.
        EvaluateCurrentSituation();
    }
    //
    public void OnNextDay()
    {
        // With no convoy at all, the family tries to spawn its first one through
        // CreateTradingTasks(null, true). Otherwise idle convoys get new routes and stuck ones are
        // restarted now and then.
        if (Owner.playerTrader.HasConvoys)
        {
            List<Convoy> nonReadyConvoys = new List<Convoy>();

            // Returns the convoys waiting for new tasks and fills nonReadyConvoys through the ref
            // list; both groups are handled below.
            List<Convoy> convoysWithNoTasks = Owner.playerTrader.GetConvoysWaitingForNewTasks(ref nonReadyConvoys);

            if (convoysWithNoTasks.Count > 0)
            {
                // Checked once per day and applied to every idle convoy of that day.
                bool doPlagueStrategy = EventController.instance.IsEventRunning(EventController.EventType.ET_PLAGUE);

                // add new tasks 
                EvaluateInactiveProductions();
                // EvaluateInactiveProductions has just picked one building for the whole day, so
                // every idle convoy that takes the production route works toward the same
                // building's inputs.
                foreach (Convoy c in convoysWithNoTasks)
                {
                    bool doMakeTasks = false;
                    if (doPlagueStrategy)
                    {
                        // Integer Random.Range excludes its maximum, so it draws 0 to 3. With no
                        // plague convoys the test always passes, with one it passes three times in
                        // four, with three once in four, and with four or more never.
                        if (UnityEngine.Random.Range(0, 4) < 4 - convoysDealingWithPlague.value.Count)
                        {
                            doMakeTasks = CreateTradingTasksPlague(c);
                        }
                    }
                    // Fallback order: first the production-feeding route when inputs were chosen,
                    // then the favourite-goods route starting from the convoy's current docking
                    // target.
                    if (!doMakeTasks)
                    {
                        if (GoodsForInactiveChains.Count > 0)
                        {
                            doMakeTasks = CreateTradingTasks(c);
                            if (!doMakeTasks)
                            {
                                // Because GoodsForInactiveChains is non-empty here,
                                // CreateTradingTasks(Convoy) returns false only when no building
                                // was chosen, and the favourite route takes over.
                                CreateTradingTasks(c, c.DockingTarget);
                            }
                        }
                        else
                        {
                            CreateTradingTasks(c, c.DockingTarget);
                        }
                    }
                }
            }
            //
            foreach (Convoy c in nonReadyConvoys)
            {
                //convoys that a still waiting for their next task probably got blocked or aren't docked, so don't evaluate them
                //they'll be evaluated the next time they're wating for NextTasks
                if (UnityEngine.Random.Range(0, 100) < 14)
                {
                    // With a chance of 14 in 100 per day, a convoy still busy with its tasks has
                    // its next task's processing flag cleared and is told to start it again, so a
                    // convoy that stays blocked is retried from time to time.
                    AITask task = c.owner.GetNextTask(c);
                    if (task != null)
                    {
                        task.IsProcessing = false;
                    }
                    c.owner.StartNextTask(c);
                }
            }
        }
        else
        {
            // First convoy: the favourite route spawns a convoy at the buy town. If
            // FavouriteBuyingGoods is empty, nothing is spawned and OnDocking receives nulls, logs
            // a warning and returns.
            CreateTradingTasks(null, true);
        }
    }

    /// <summary>
    /// Merges both favourite lists into a new list and sorts it by wantedFactor, highest first. A
    /// good that is in both lists appears twice.
    /// </summary>
    public List<FavouriteGoodsData> GetFavouriteGoodsSorted()
    {
        List<FavouriteGoodsData> sortedList = new List<FavouriteGoodsData>();

        foreach (FavouriteGoodsData goodsData in FavouriteBuyingGoods)
        {
            sortedList.Add(goodsData);
        }

        foreach (FavouriteGoodsData goodsData in FavouriteSellingGoods)
        {
            sortedList.Add(goodsData);
        }

        // Comparing y with x gives descending order: factors 2, 7, 4 become 7, 4, 2.
        sortedList.Sort((x, y) => y.wantedFactor.CompareTo(x.wantedFactor));
        return sortedList;
    }
    //
    public void EvaluateCurrentSituation()
    {
        // Order matters. The snapshot is gathered before both favourite lists are rebuilt from it,
        // and only then are the town lists extended for the goods the new favourites name. Convoys
        // are evaluated first, independently of the goods data.
        EvaluateConvoys();
        //
        GatherGoodsData();
        //
        EvaluateFavouriteBuyingGoods();
        //
        EvaluateFavouriteSellingGoods();

        // Every valid town, not only council towns, is checked as a place to buy and sell the
        // favourites.
        List<Town> towns = GetAllValidTowns();
        foreach (Town town in towns)
        {
            CheckBuyingTownAdd(town);
            CheckSellingTownAdd(town);
        }
    }
    //
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        // Base serialization runs first. Only when reading, the clock handlers from Initialize and
        // the docking and battle handlers set at spawn are attached again for every convoy owned
        // by this family's trader.
        base.FinalizeSerializationFromSerializer(serializer);

		if (!serializer.IsWriting())
        {
            GameController.instance.nextMonthHandler += new GameController.NextDayDel(OnNextMonth);
            GameController.instance.nextDayHandler += new GameController.NextDayDel(OnNextDay);

            foreach (Convoy convoy in GameController.instance.allConvoys)
            {
                if (convoy.owner == Owner.playerTrader)
                {
                    convoy.dockingHandler += new Convoy.DockDel(OnDocking);
                    convoy.battleEndHandler += new Convoy.BattleDel(OnBattleEnd);
                }
            }
        }
    }
    //add town to best buying towns (must be valid)
    private void CheckBuyingTownAdd(Town town, List<goodId> goods)
    {
        // A plague town is skipped with the configured percent chance, so a setting of 30 skips it
        // in about 30 of 100 calls. All three Check*TownAdd methods use the same gate.
        if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE) &&
            UnityEngine.Random.Range(0, 100) < GameController.instance.generalConfig.plagueTownIgnoringProbabilityAI) //Plague and super poor Town don't count
        {
            return;
        }
        foreach (var good in goods)
        {
            // A town qualifies only if the trader may buy there and its stock exceeds 1.25 times
            // the town's own consumption of that category and quality. With consumption 40, stock
            // must be above 50.
            if (town.CanBuy(Owner.playerTrader, good)
                    && town.market.stocklist[good].count >
                    town.townSimulation.GetConsumption(GameController.instance.mBaseGoods[(goodId)good].category
                                                        , GameController.instance.mBaseGoods[(goodId)good].mQuality) * 1.25f)
            {
                PriceInfoBuy priceInfoBuy = town.GetBuyPriceFor(Owner.playerTrader, good);
                List<TownGoodPricingData> bestBuyingTowns;

                // The first qualifying town for a good starts that good's list.
                if (!BestBuyingTowns.TryGetValue(good, out bestBuyingTowns)) // If this good is new
                {
                    bestBuyingTowns = new List<TownGoodPricingData>(MAX_NUM_BEST_BUYING_TOWNS);
                    bestBuyingTowns.Add(new TownGoodPricingData(town, priceInfoBuy));
                    BestBuyingTowns.Add(good, bestBuyingTowns);
                }
                else
                {
                    // While the list has fewer than ten entries, the town is appended. The scan
                    // then overwrites the first entry whose final price is higher than this
                    // town's, so a cheaper town can push out an earlier one even when the list is
                    // full.
                    if (bestBuyingTowns.Count < MAX_NUM_BEST_BUYING_TOWNS)
                    {
                        TownGoodPricingData townToAdd = new TownGoodPricingData(town, priceInfoBuy);
                        bestBuyingTowns.Add(townToAdd);
                    }
                    for (int j = 0; j < bestBuyingTowns.Count; ++j)
                    {
                        if (priceInfoBuy.finalPrice < bestBuyingTowns[j].PriceInfo.finalPrice)
                        {
                            TownGoodPricingData townToReplace = new TownGoodPricingData(town, priceInfoBuy);
                            bestBuyingTowns[j] = townToReplace;
                            break;
                        }
                    }
                }
            }
        }
    }
    //
    private void CheckBuyingTownAdd(Town town)
    {
        // Same rules as the overload above, but the goods come from FavouriteBuyingGoods, and
        // entries with goodId.none are skipped.
        if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE) &&
            UnityEngine.Random.Range(0, 100) < GameController.instance.generalConfig.plagueTownIgnoringProbabilityAI) //Plague and super poor Town don't count
        {
            return;
        }
        foreach (var goodWanted in FavouriteBuyingGoods)
        {
            if (goodWanted.GoodId == goodId.none
                ||
                !(town.CanBuy(Owner.playerTrader, goodWanted.GoodId)
                    && town.market.stocklist[goodWanted.GoodId].count > town.townSimulation.GetConsumption(goodWanted.category, goodWanted.quality) * 1.25f))
            {
                continue;
            }
            PriceInfoBuy priceInfoBuy = town.GetBuyPriceFor(Owner.playerTrader, goodWanted.GoodId);
            List<TownGoodPricingData> bestBuyingTowns;

            if (!BestBuyingTowns.TryGetValue(goodWanted.GoodId, out bestBuyingTowns)) // If this good is new
            {
                bestBuyingTowns = new List<TownGoodPricingData>(MAX_NUM_BEST_BUYING_TOWNS);
                bestBuyingTowns.Add(new TownGoodPricingData(town, priceInfoBuy));
                BestBuyingTowns.Add(goodWanted.GoodId, bestBuyingTowns);
            }
            else
            {
                if (bestBuyingTowns.Count < MAX_NUM_BEST_BUYING_TOWNS)
                {
                    TownGoodPricingData townToAdd = new TownGoodPricingData(town, priceInfoBuy);
                    bestBuyingTowns.Add(townToAdd);
                }
                for (int j = 0; j < bestBuyingTowns.Count; ++j)
                {
                    if (priceInfoBuy.finalPrice < bestBuyingTowns[j].PriceInfo.finalPrice)
                    {
                        TownGoodPricingData townToReplace = new TownGoodPricingData(town, priceInfoBuy);
                        bestBuyingTowns[j] = townToReplace;
                        break;
                    }
                }
            }
        }
    }
    //
    private void CheckSellingTownAdd(Town town)
    {
        // Selling side: the town must accept the good and hold less than twice its consumption.
        // For a good with no category, only the sell permission is checked.
        if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE) &&
            UnityEngine.Random.Range(0, 100) < GameController.instance.generalConfig.plagueTownIgnoringProbabilityAI) //Plague and super poor Town don't count
        {
            return;
        }
        foreach (var goodWanted in FavouriteSellingGoods)
        {
            if (goodWanted.GoodId == goodId.none || !town.CanSell(Owner.playerTrader, goodWanted.GoodId, null))
            {
                continue;
            }
            if (goodWanted.category == goodCategory.none || town.market.stocklist[goodWanted.GoodId].count < town.townSimulation.GetConsumption(goodWanted.category, goodWanted.quality) * 2.0f)
            {
                // The sell price fields are copied into a PriceInfoBuy so the entry fits
                // TownGoodPricingData, the same type used for buying.
                PriceInfoSell priceInfoSell = town.GetSellPriceFor(Owner.playerTrader, goodWanted.GoodId);
                PriceInfoBuy priceInfoBuy = new PriceInfoBuy();
                priceInfoBuy.basicPrice = priceInfoSell.basicPrice;
                priceInfoBuy.councilCosts = priceInfoSell.councilCosts;
                priceInfoBuy.finalPrice = priceInfoSell.finalPrice;
                List<TownGoodPricingData> bestSellingTowns;
                if (!BestSellingTowns.TryGetValue(goodWanted.GoodId, out bestSellingTowns)) // If this good is new
                {
                    bestSellingTowns = new List<TownGoodPricingData>(MAX_NUM_BEST_SELLING_TOWNS);
                    bestSellingTowns.Add(new TownGoodPricingData(town, priceInfoBuy));
                    BestSellingTowns.Add(goodWanted.GoodId, bestSellingTowns);
                }
                else
                {
                    if (bestSellingTowns.Count < MAX_NUM_BEST_SELLING_TOWNS)
                    {
                        TownGoodPricingData townToAdd = new TownGoodPricingData(town, priceInfoBuy);
                        bestSellingTowns.Add(townToAdd);
                    }

                    // Mirror of the buying rule: the first entry priced lower than this town is
                    // overwritten, so towns that pay more push out those that pay less.
                    for (int j = 0; j < bestSellingTowns.Count; ++j)
                    {
                        if (priceInfoBuy.finalPrice > bestSellingTowns[j].PriceInfo.finalPrice)
                        {
                            TownGoodPricingData townToReplace = new TownGoodPricingData(town, priceInfoBuy);
                            bestSellingTowns[j] = townToReplace;
                            break;
                        }
                    }
                }
            }
        }
    }
    //
    public bool IsFavouriteGood(goodId id_, bool buying_)
    {
        // buying_ chooses which favourite list and which cap are searched. The result is true if
        // id_ is among the entries up to that cap.
        List<FavouriteGoodsData> favouriteGoods = buying_ ? FavouriteSellingGoods : FavouriteBuyingGoods;
        int counterMax = buying_ ? MAX_NUM_FAVOURITE_BUYING_GOODS : MAX_NUM_FAVOURITE_SELLING_GOODS;
        for (int i = 0; i < counterMax && i < favouriteGoods.Count; ++i)
        {
            if (favouriteGoods[i].GoodId == id_)
            {
                return true;
            }
        }

        return false;
    }
    //
    private void GatherGoodsData()
    {
        // Only council towns feed the snapshot, so the favourites are ranked on the family's own
        // markets.
        List<Town> towns = GetValidTowns();

        foreach (Town town in towns)
        {
            List<MarketGood> marketGoods = new List<MarketGood>(town.market.stocklist.Values);
            for (int i = 0; i < marketGoods.Count; ++i)
            {
                FavouriteGoodsData favouriteGoodsData;

                // Statistics for this good in this town, summed over the last six periods.
                GoodStatisticData statisticLast6Months = town.townSimulation.statistics[(goodId)(marketGoods[i].mGoodID)].GetCumulatedDataForLastTimePeriod(6, true);
                // A zero price means the statistics hold no trades for the good, so the market's
                // current local price is used instead. A good never traded has buyPrice 0 and
                // takes localBuyPrice.
                if (statisticLast6Months.buyPrice == 0.0f) // Statistics might be empty for that good, so take last price from market
                {
                    statisticLast6Months.buyPrice = marketGoods[i].localBuyPrice;
                }
                if (statisticLast6Months.sellPrice == 0.0f) // Statistics might be empty for that good, so take last price from market
                {
                    statisticLast6Months.sellPrice = marketGoods[i].localSellPrice;
                }
                // For a good already in the snapshot, stock is added and statistics are summed.
                // The buy and sell prices are then put back to their earlier values, so they stay
                // the ones first stored while counts and other statistics keep growing across
                // towns.
                if (currentGoodsSnapshot.TryGetValue((goodId)(marketGoods[i].mGoodID), out favouriteGoodsData)) // If this good is not new
                {
                    favouriteGoodsData.GoodId = (goodId)(marketGoods[i].mGoodID);
                    favouriteGoodsData.count += marketGoods[i].count;
                    favouriteGoodsData.category = GameController.instance.mBaseGoods[(goodId)(marketGoods[i].mGoodID)].category;
                    favouriteGoodsData.quality = GameController.instance.mBaseGoods[(goodId)(marketGoods[i].mGoodID)].mQuality;
                    float oldBuy = favouriteGoodsData.statsData.buyPrice;
                    float oldSell = favouriteGoodsData.statsData.sellPrice;
                    favouriteGoodsData.statsData += statisticLast6Months;
                    favouriteGoodsData.statsData.buyPrice = oldBuy;
                    favouriteGoodsData.statsData.sellPrice = oldSell;
                    // The factor is computed for the current town only, so after the loop each
                    // good's factor reflects the last town that listed it.
                    favouriteGoodsData.wantedFactor = CalculateGoodWantedFactor(town, favouriteGoodsData);
                    favouriteGoodsData.isBuying = true; //default value for isBuying true
                    currentGoodsSnapshot[(goodId)(marketGoods[i].mGoodID)] = favouriteGoodsData;
                }
                else // If this good is new
                {
                    // A new entry takes this town's statistics as they are. isBuying is left at
                    // its default here, unlike the update branch above.
                    favouriteGoodsData = new FavouriteGoodsData();
                    favouriteGoodsData.GoodId = (goodId)(marketGoods[i].mGoodID);
                    favouriteGoodsData.count = marketGoods[i].count;
                    favouriteGoodsData.category = GameController.instance.mBaseGoods[(goodId)(marketGoods[i].mGoodID)].category;
                    favouriteGoodsData.quality = GameController.instance.mBaseGoods[(goodId)(marketGoods[i].mGoodID)].mQuality;
                    favouriteGoodsData.statsData = new GoodStatisticData();
                    favouriteGoodsData.statsData = statisticLast6Months;
                    favouriteGoodsData.wantedFactor = CalculateGoodWantedFactor(town, favouriteGoodsData);
                    currentGoodsSnapshot.Add((goodId)(marketGoods[i].mGoodID), favouriteGoodsData);
                }
            }
        }
    }
    //
    private void EvaluateInactiveProductions()
    {
        // Both are reset on each call, so an input chosen on an earlier day does not linger.
        GoodsForInactiveChains.Clear();
        BuildingInactive = null;
        List<Town> towns = GetValidTowns();
        List<ProductionBuilding> productionsInactive = new List<ProductionBuilding>();
        foreach (var town in towns)
        {
            // Inactive buildings from all council towns are pooled before one of them is drawn at
            // random.
            productionsInactive.AddRange(town.GetInactiveProductionBuildings());
        }
        ProductionBuilding building = null;

        if (productionsInactive.Count > 0)
        {
            building = productionsInactive[UnityEngine.Random.Range(0, productionsInactive.Count)];
        }
        else
        {
            // With no inactive building anywhere, a production building of a random council town
            // is chosen instead, so the production route still gets inputs.
            if (towns.Count > 0)
            {
                Town town = towns[UnityEngine.Random.Range(0, towns.Count)];
                building = town.townSimulation.productionBuildings[UnityEngine.Random.Range(0, town.townSimulation.productionBuildings.Count)];
            }
        }
        if (building != null)
        {
            BuildingInactive = building;
            // One product of the building is chosen at random, and every input of its chain
            // becomes a wanted good.
            ProductionData productionData = building.goodsToProduce[UnityEngine.Random.Range(0, building.goodsToProduce.Count)];
            foreach (var input in productionData.chain.input)
            {
                GoodsForInactiveChains.Add((goodId)input.id);
            }

            // be sure computations are done in for next day, so add sellers and buyers via market comparison again
            List<Town> townsAll = new List<Town>(TownManager.instance.townIDs.Values);
            // Scans every town, overseas ones included, so BestBuyingTowns has sources for these
            // inputs before CreateTradingTasks(Convoy) reads them later in the same OnNextDay
            // call.
            foreach (var town in townsAll)
            {
                CheckBuyingTownAdd(town, GoodsForInactiveChains);
            }
        }
    }
    //
    private void EvaluateFavouriteBuyingGoods()
    {
        // Ranks buying candidates by highest wantedFactor, then lower six-month buy price, then
        // smaller aggregate count.
        List<FavouriteGoodsData> sortedGoods = new List<FavouriteGoodsData>(currentGoodsSnapshot.Values);
        sortedGoods = sortedGoods.OrderByDescending(fgd => fgd.wantedFactor).ThenBy(fgd => fgd.statsData.buyPrice).ThenBy(fgd => fgd.count).ToList();
        FavouriteBuyingGoods.Clear();
        List<int> indexList = new List<int>();

        // The top ten ranks form the pool. Favourites are drawn from it at random with no repeats,
        // so the chosen goods change from month to month even when the ranking does not.
        for (int i = 0; i < MAX_NUM_BEST_BUYING_TOWNS && i < sortedGoods.Count; ++i)
        {
            indexList.Add(i);
        }
        for (int i = 0; i < MAX_NUM_FAVOURITE_BUYING_GOODS && i < indexList.Count; ++i)
        {
            int randIndex = indexList[UnityEngine.Random.Range(0, indexList.Count - 1)];
            indexList.Remove(randIndex);
            FavouriteGoodsData fgd = sortedGoods[randIndex];
            // The first argument is the average buy price divided by a random 1 to 2, the second
            // is the average times a random 1 to 1.5, and the third is the average itself. With an
            // average of 20, the first falls between 10 and 20 and the second between 20 and 30.
            fgd.PriceData.SetPricingData(fgd.statsData.buyPrice / UnityEngine.Random.Range(1.0f, 2.0f), fgd.statsData.buyPrice * UnityEngine.Random.Range(1.0f, 1.5f), fgd.statsData.buyPrice);
            FavouriteBuyingGoods.Add(fgd);
        }
    }
    //
    private void EvaluateFavouriteSellingGoods()
    {
        List<FavouriteGoodsData> sortedGoods = new List<FavouriteGoodsData>(currentGoodsSnapshot.Values);
        // Selling candidates are ranked the other way: lowest wantedFactor first, then larger
        // count, then higher sell price. Goods in surplus that still fetch a good price come
        // first.
        sortedGoods = sortedGoods.OrderBy(fgd => fgd.wantedFactor).ThenByDescending(fgd => fgd.count).ThenByDescending(fgd => fgd.statsData.sellPrice).ToList();
        FavouriteSellingGoods.Clear();
        List<int> indexList = new List<int>();

        for (int i = 0; i < MAX_NUM_BEST_SELLING_TOWNS && i < sortedGoods.Count; ++i)
        {
            indexList.Add(i);
        }
        for (int i = 0; i < MAX_NUM_FAVOURITE_SELLING_GOODS && i < indexList.Count; ++i)
        {
            int randIndex = indexList[UnityEngine.Random.Range(0, indexList.Count - 1)];
            indexList.Remove(randIndex);
            FavouriteGoodsData fgd = sortedGoods[randIndex];
            // Same random price bounds as for buying, but based on the six-month sell price.
            fgd.PriceData.SetPricingData(fgd.statsData.sellPrice / UnityEngine.Random.Range(1.0f, 2.0f), fgd.statsData.sellPrice * UnityEngine.Random.Range(1.0f, 1.5f), fgd.statsData.sellPrice);
            FavouriteSellingGoods.Add(fgd);
        }
    }

    //
    private void EvaluateConvoys()
    {
        // No ships are bought while the game is presimulating.
        if (GameController.instance.isPresimulating)
        {
            return;
        }
        float shipMoney = 0.0f;

        float[] numShipsPerType = new float[Enum.GetValues(typeof(ShipType)).Length];
        float numShipsOwn = 0.0f;
        float numConvoysOwn = 0.0f;

        float shipMoneyControlled = 0.0f;
        float numConvoysControlled = 0.0f;

        float[] numShipsPerTypeControlled = new float[Enum.GetValues(typeof(ShipType)).Length];
        float numShipsControlled = 0.0f;
        List<Convoy> dockedConvoys = new List<Convoy>();
        List<Convoy> councilConvoys = new List<Convoy>();

        List<PlayerTrader> playerTraders = new List<PlayerTrader>();

        // Fleet strength is pooled over every council family of the same faction, not just this
        // one.
        foreach (FamilyAI fai in CouncilManager.instance.CouncilFamilies)
        {
            if (fai.playerTrader.Data.Faction == Owner.playerTrader.Data.Faction)
            {
                playerTraders.Add(fai.playerTrader);
            }
        }

        foreach (Convoy convoy in GameController.instance.allConvoys)
        {
            if (playerTraders.Contains(convoy.owner))
            {
                ++numConvoysOwn;

                foreach (Ship ship in convoy.shipList)
                {
                    numShipsPerType[(int)(ship.shipData.type)] += 1.0f;
                    ++numShipsOwn;
                    shipMoney += ship.shipData.price;
                }
                // Only docked convoys with fewer than five ships can receive bought ships. Five is
                // also the cap used by PurchaseShipForConvoy and AIBuyShips(Convoy, Town).
                if (convoy.docked && convoy.shipList.Count < 5)
                {
                    dockedConvoys.Add(convoy);
                }
                if (convoy.owner.Data.Faction == Owner.council.GetFaction())
                {
                    councilConvoys.Add(convoy);
                }
            }
            else if (convoy.owner == GameController.instance.ControlledPlayer)
            {
                ++numConvoysControlled;
                foreach (Ship ship in convoy.shipList)
                {
                    numShipsPerTypeControlled[(int)(ship.shipData.type)] += 1.0f;
                    ++numShipsControlled;
                    shipMoneyControlled += ship.shipData.price;
                }
            }
        }

        // The target is 1.5 times the controlled player's ship count. With 2 own ships against 4
        // of the player, 2 - 6 = -4, so diff becomes 4.
        int diff = (int)(numShipsOwn - (numShipsControlled * 1.5f));

        if (diff < 0) //  if there are less ships than 1.5 times the player's ships, the AI will consider buying another ship
        {
            diff = Math.Abs(diff);

            // With diff 4, Random.Range(0, 10) < 4 passes in about 4 of 10 months. A faction with
            // no ships at all always tries.
            if (numShipsOwn == 0.0f || UnityEngine.Random.Range(0, 10) < diff) // AI try at least to buy one ship, that they can influence trading
            {
                // Buying goes ahead only when the faction has fewer ships than the player or a
                // docked convoy can take more ships.
                if (numShipsOwn < numShipsControlled || dockedConvoys.Count > 0) // don't buy another ship if players don't have another ship
                {
                    // Integer Range excludes its maximum, so diff 6 gives Range(1, 3) and buys 1
                    // or 2 ships.
                    int numShipsToBuy = UnityEngine.Random.Range(1, diff / 2);

                    // A faction with no ships whose trader has less than 5000 gets its money set
                    // to 5000, and 5000 is taken from the faction council's funds.
                    if (numShipsOwn == 0.0f && Owner.playerTrader.Money < 5000.0f) // Initial money for the traders
                    {
                        Owner.playerTrader.Money = 5000.0f;
                        CouncilManager.instance.FactionCouncils[Owner.playerTrader.Data.Faction].AddMoney(-5000.0f);
                    }

                    AIBuyShips(numShipsToBuy, dockedConvoys);
                }
            }
        }
    }
    //
    private float CalculateGoodWantedFactor(Town town, FavouriteGoodsData goodData)
    {
        // Starts at 1 and grows with unmet need. Only relative size matters, because the factor is
        // used only for sorting.
        float wantedFactor = 1.0f;

        // Factor if there are unsatisfied needs of that category
        GoodCategoryPercentage goodCategoryPercentage;
        // Fulfilment below 1 percent counts as 1, so zero fulfilment multiplies the factor by 100
        // instead of dividing by zero. In the same way, a count below 1 counts as 1 in the
        // consumption term.
        if (goodData.category != goodCategory.none && town.townSimulation.needFulfillmentPercentages.TryGetValue(goodData.category, out goodCategoryPercentage))
        {
            // Better if the town has no need at all at this quality
            if (!goodCategoryPercentage.hasNeed[(int)goodData.quality])
            {
                wantedFactor = 0.5f;
            }
            // Better if town's need is not satisfied
            wantedFactor *= (100.0f / Mathf.Max(goodCategoryPercentage.percentage[(int)goodData.quality], 1.0f));
        }

        // General necessity, the more is demanded or the less is in stock the more necessary
        wantedFactor += town.townSimulation.GetConsumption(goodData.category, goodData.quality) / Math.Max(goodData.count, 1);

        // Hunger Control
        List<TownNeedsInfo> needInfo = Owner.council.GetComponent<StrategyTrading>().GetTownNeedsInfo(town, new goodCategory[] { goodData.category }, new goodQuality[] { goodData.quality });
        // Worked example: need at 25 percent gives 1 * 100 / 25 = 4, and consumption 10 against a
        // count of 5 adds 2, for 6. A need entry below 50 percent doubles that to 12, then
        // consumption 8 minus amount 3 adds 5, for 17. The need entries come from the council's
        // StrategyTrading component.
        foreach (var townNeedInfo in needInfo)
        {
            if (townNeedInfo.fullfillment < 50.0f)
            {
                wantedFactor = wantedFactor * 2.0f; // will be double if the percentage is below 50% for the priority quality. low quality will use low priority, therefore low quality people wont cause this
            }

            wantedFactor += (townNeedInfo.consumption - townNeedInfo.amount); // a need is stronger if the amount is smaller than the consumption 
        }

        // Plague
        if (goodData.GoodId == goodId.medicine && EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE))
        {
            // Medicine in a plague town gets 1000 added, so it outranks ordinary goods in the
            // buying order.
            wantedFactor += 1000.0f;
        }

        return wantedFactor;
    }
    //
    private void CreateTradingTasks(Convoy convoy_, bool spawn)
    {
        System.Random random = new System.Random();

        Convoy convoy = convoy_;
        Town firstTown = null;
        // While FavouriteBuyingGoods is empty, no tasks are added and no convoy is spawned.
        if (FavouriteBuyingGoods.Count > 0)
        {
            AITaskTrading task = new AITaskTrading();
            // Picks at random among the first five favourites, or among all of them if there are
            // fewer.
            FavouriteGoodsData goodData = FavouriteBuyingGoods[random.Next(FavouriteBuyingGoods.Count > MAX_NUM_FAVOURITE_BUYING_GOODS ? MAX_NUM_FAVOURITE_BUYING_GOODS : FavouriteBuyingGoods.Count)];
            goodData.isBuying = true;
            Town townBuy = null;
            List<TownGoodPricingData> bestBuyingTowns;
            // A listed town for the good is preferred, drawn at random from its up to ten entries.
            if (BestBuyingTowns.Count > 0 && BestBuyingTowns.TryGetValue(goodData.GoodId, out bestBuyingTowns) && bestBuyingTowns.Count > 0)
            {
                // if there is a town, that sales this good, take this
                townBuy = bestBuyingTowns[random.Next(bestBuyingTowns.Count)].Town;
            }
            // If no good is found, just take any town (path is also valid)
            if (townBuy == null)
            {
                // Fallback: the council town with the lowest first sorted standing. If that
                // standing is above 40, any town is taken at random.
                townBuy = GetTownWithLowestFactionStanding(Owner.playerTrader.Data.Faction);
                if (townBuy.Council.CouncilTownData.CouncilDiplomacy.GetStanding(Owner.playerTrader.Data.Faction) > 40)
                {
                    townBuy = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
                }
                
            }
            task.AddGoodAndTown(goodData, townBuy);
            // With no convoy given, one is spawned at the buy town, so the first task starts where
            // the convoy already is.
            if (convoy == null)
            {
                convoy = SpawnTradeConvoy(townBuy);
            }
            Owner.playerTrader.AddTask(task, convoy);

            // Remembered so the sell town can be forced to differ from it.
            firstTown = townBuy;

            // ensure, that the convoy can always be full by just one buy (all goods have always less volume than 4 big volume goods) and that the buying and selling happen in different towns
            task = new AITaskTrading();
            // here the minimum amount is taken into account
            // The sell task gets its own goods data, so a buy task holding the same good keeps isBuying set.
            FavouriteGoodsData sellPick = FavouriteSellingGoods[random.Next(FavouriteSellingGoods.Count > MAX_NUM_FAVOURITE_SELLING_GOODS ? MAX_NUM_FAVOURITE_SELLING_GOODS : FavouriteSellingGoods.Count)];
            // Only GoodId and isBuying are set; every other field of the sell data keeps its
            // default.
            goodData = new FavouriteGoodsData();
            goodData.isBuying = false;
            goodData.GoodId = sellPick.GoodId;
            Town townSell = null;
            List<TownGoodPricingData> bestSellingTowns;
            if (BestSellingTowns.Count > 0 && BestSellingTowns.TryGetValue(goodData.GoodId, out bestSellingTowns) && bestSellingTowns.Count > 0)
            {
                // if there is a town, that buys this good, take this
                townSell = bestSellingTowns[random.Next(bestSellingTowns.Count)].Town;
            }
            // If no good is found, just take any town (path is also valid)
            if (townSell == null)
            {
                townSell = GetTownWithLowestFactionStanding(Owner.playerTrader.Data.Faction);
                if (townSell.Council.CouncilTownData.CouncilDiplomacy.GetStanding(Owner.playerTrader.Data.Faction) > 40)
                {
                    townSell = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count - 1)).Value;
                }
            }
            // Draws again until the sell town differs from the buy town.
            while (townSell == firstTown) // and this is the other town, so the same path isn't takem twice for one ship (Rule)
            {
                townSell = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count - 1)).Value;
            }
            task.AddGoodAndTown(goodData, townSell);
            Owner.playerTrader.AddTask(task, convoy);
        }
        if (spawn)
        {
            // For a newly spawned convoy, the docking logic runs at once at the buy town, so the
            // buy task runs without waiting for a docking event.
            OnDocking(convoy, firstTown);
        }
    }

    /// <summary>
    /// use this method to set new tasks for individual convoys
    /// this version has no PriceData and just looks at a good and a town 
    /// </summary>
    /// <param name="convoy_">the convoy that gets new tasks</param>
    /// <param name="town_">the town where the convoy currently is</param>
    private void CreateTradingTasks(Convoy convoy_, Town town_)
    {
        // Buy-here route: the first favourite buying good that town_ has in stock is bought there
        // and sold elsewhere. The break below adds at most one buy and one sell task.
        System.Random random = new System.Random();

        Convoy convoy = convoy_;
        Town firstTown = null;

        // first find a good in the favourite list that the town offers and buy it
        foreach (FavouriteGoodsData item in FavouriteBuyingGoods)
        {
            MarketGood marketCheck;
            // Goods that the market doesn't list, or that have a count of 0, are passed over.
            if (town_.market.stocklist.TryGetValue(item.GoodId, out marketCheck))
            {
                if (marketCheck.count <= 0)
                {
                    continue;
                }

                AITaskTrading task = new AITaskTrading();
                // item is used for the buy task only; the sell task gets its own goods data so the
                // buy task keeps isBuying set.
                item.isBuying = true;
                task.AddGoodAndTown(item, town_);
                Owner.playerTrader.AddTask(task, convoy);

                firstTown = town_;

                // ensure, that the convoy can always be full by just one buy (all goods have always less volume than 4 big volume goods) and that the buying and selling happen in different towns
                task = new AITaskTrading();
                FavouriteGoodsData sellData = new FavouriteGoodsData();
                sellData.isBuying = false;
                sellData.GoodId = item.GoodId;
                Town townSell = null;
                List<TownGoodPricingData> bestSellingTowns;
                // Same sell-town choice as the other overload, but keyed on the good just bought,
                // so the convoy sells what it carries.
                if (BestSellingTowns.Count > 0 && BestSellingTowns.TryGetValue(item.GoodId, out bestSellingTowns) && bestSellingTowns.Count > 0)
                {
                    // if there is a town, that buys this good, take this
                    townSell = bestSellingTowns[random.Next(bestSellingTowns.Count)].Town;
                }
                // If no good is found, just take any town (path is also valid)
                if (townSell == null)
                {
                    townSell = GetTownWithLowestFactionStanding(Owner.playerTrader.Data.Faction);
                    if (townSell.Council.CouncilTownData.CouncilDiplomacy.GetStanding(Owner.playerTrader.Data.Faction) > 40)
                    {
                        townSell = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
                    }
                }
                while (townSell == firstTown) // and this is the other town, so the same path isn't takem twice for one ship (Rule)
                {
                    townSell = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
                }
                task.AddGoodAndTown(sellData, townSell);
                Owner.playerTrader.AddTask(task, convoy);

                break;
            }
        }

        // When no favourite was in stock and no task is queued, the general overload adds a route
        // from anywhere without spawning.
        if (Owner.playerTrader.GetNextTask(convoy) == null) // nothing that fits the current town/market - make a totally new task, sally forth
        {
            CreateTradingTasks(convoy, false);
        }
        // The docking logic runs at town_ at once, so a buy task for this town runs while the
        // convoy is still there.
        OnDocking(convoy, town_);
    }

    private bool CreateTradingTasks(Convoy convoy_)
    {
        // Without inputs or a building, no tasks are added and false is returned, so OnNextDay
        // falls back to the favourite route.
        if (GoodsForInactiveChains.Count == 0 || BuildingInactive == null)
        {
            return false;
        }

        System.Random random = new System.Random();

        Convoy convoy = convoy_;
        List<KeyValuePair<goodId, Town>> buyAndSellTasks = new List<KeyValuePair<goodId, Town>>();
        // find a town to buy each input good of the inactive production
        foreach (var good in GoodsForInactiveChains)
        {
            // Each input good gets its own source town: a listed buying town first, else the
            // lowest-standing fallback, but never the building's own town.
            MarketGood marketCheck;
            Town town = null;
            List<TownGoodPricingData> bestBuyingTowns;
            if (BestBuyingTowns.Count > 0 && BestBuyingTowns.TryGetValue(good, out bestBuyingTowns) && bestBuyingTowns.Count > 0)
            {
                // if there is a town, that sells this good, take this
                town = bestBuyingTowns[random.Next(bestBuyingTowns.Count)].Town;
            }
            // If no good is found, just take any town (path is also valid)
            if (town == null)
            {
                town = GetTownWithLowestFactionStanding(Owner.playerTrader.Data.Faction);
                if (town.Council.CouncilTownData.CouncilDiplomacy.GetStanding(Owner.playerTrader.Data.Faction) > 40)
                {
                    town = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
                }

            }
            // Drawn again at random until it differs from the production town, so every input is
            // bought elsewhere.
            while (town == BuildingInactive.townSimulation.townHexes.town) // don't take the same town as the productions town, but always find a town to buy this good 
            {
                town = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
            }
            // An input the chosen market doesn't list adds no task. An empty stock switches the
            // source to a random valid town that has the input, with the production town left out.
            if (town.market.stocklist.TryGetValue(good, out marketCheck))
            {
                if (marketCheck.count <= 0)
                {
                    // if the target town has none of the input, go totally random
                    List<Town> townsAll = new List<Town>(GetAllValidTowns());
                    List<Town> townsToRemove = new List<Town>();
                    townsAll.Remove(BuildingInactive.townSimulation.townHexes.town);

                    // A town is dropped only when it lists the good with a count of 0. Towns that
                    // don't list the good at all stay in as candidates.
                    foreach (Town townFilter in townsAll)
                    {
                        if (townFilter.market.stocklist.TryGetValue(good, out marketCheck))
                        {
                            if (marketCheck.count <= 0)
                            {
                                townsToRemove.Add(townFilter); // can't alter list while being used in foreach loop, hence new list townsToRemove
                            }
                        }
                    }
                    foreach (Town remove in townsToRemove)
                    {
                        townsAll.Remove(remove);
                    }
                    if (townsAll.Count > 0)
                    {
                        town = townsAll[UnityEngine.Random.Range(0, townsAll.Count)];
                    }
                    else
                    {
                        // With no candidate left, this input is skipped.
                        town = null;
                    }
                }
                if (town != null)
                {
                    buyAndSellTasks.Add(new KeyValuePair<goodId, Town>(good, town));
                }
            }
        }

        // add all buyTasks for inactive chains
        foreach (var goodTown in buyAndSellTasks)
        {
            // All buy tasks are queued before any sell task, so the convoy collects every input
            // first and then delivers them one by one.
            AITaskTrading taskBuy = new AITaskTrading();
            FavouriteGoodsData goodData = new FavouriteGoodsData();
            goodData.isBuying = true;
            goodData.GoodId = goodTown.Key;
            taskBuy.AddGoodAndTown(goodData, goodTown.Value);
            Owner.playerTrader.AddTask(taskBuy, convoy);
        }

        // then their corresponding sales tasks
        // maybe this is evil for TownSimulation/GoodsStatistics or Prices or ProductionCapacity, maybe this is clever from an overall simulation perspective
        foreach (var goodTown in buyAndSellTasks)
        {
            AITaskTrading taskSell = new AITaskTrading();
            FavouriteGoodsData goodDataSale = new FavouriteGoodsData();
            goodDataSale.isBuying = false;
            goodDataSale.GoodId = goodTown.Key;
            // Every input is sold in the town of BuildingInactive.
            taskSell.AddGoodAndTown(goodDataSale, BuildingInactive.townSimulation.townHexes.town);
            Owner.playerTrader.AddTask(taskSell, convoy);
        }

        // If no task ended up queued, the general overload adds a route from anywhere without
        // spawning.
        if (Owner.playerTrader.GetNextTask(convoy) == null) // nothing that fits the current town/market - make a totally new task, sally forth
        {
            CreateTradingTasks(convoy, false);
        }
        OnDocking(convoy, convoy.DockingTarget); // DockingTarget might be outdated for new routes not directly started in OnDocking
        return true;
    }

    private bool CreateTradingTasksPlague(Convoy convoy_)
    {
        // Plague route: medicine goes from a town that stocks it to a plague town. When no town
        // stocks medicine, herbs go to a town with a building that can make medicine.
        List<Town> townsAll = new List<Town>(GetAllValidTowns());
        List<Town> townsMedicin = new List<Town>();
        List<Town> townsHerbs = new List<Town>();
        List<Town> townsProduction = new List<Town>();

        foreach (Town townMedicin in townsAll)
        {
            // The stocklist is indexed directly, so every valid town's market must have entries
            // for medicine and plague_herbs.
            if (townMedicin.market.stocklist[goodId.medicine].count > 0)
            {
                townsMedicin.Add(townMedicin);
            }
            if (townMedicin.market.stocklist[goodId.plague_herbs].count > 0)
            {
                townsHerbs.Add(townMedicin);
            }
            foreach (ProductionBuilding building in townMedicin.townSimulation.productionBuildings)
            {
                // The break keeps a town from being added twice when it has several such
                // buildings.
                if (building.CanCreateGood(goodId.medicine, true, true))
                {
                    townsProduction.Add(townMedicin);
                    break;
                }
            }
        }
        // With no source of either good, false is returned and OnNextDay tries the other routes.
        if (townsMedicin.Count == 0 && townsHerbs.Count == 0)
        {
            return false;
        }

        System.Random random = new System.Random();

        Convoy convoy = convoy_;

        // buy medicine if possible, otherwise herbs
        MarketGood marketCheck;
        Town town = null;
        bool buyMedicin = false;
        // Medicine comes before herbs when both are available.
        if (townsMedicin.Count > 0)
        {
            town = townsMedicin[random.Next(townsMedicin.Count)];
            buyMedicin = true;
        }
        if (town == null)
        {
            town = townsHerbs[random.Next(townsHerbs.Count)];
        }
        Town townPlague = null;

        if (buyMedicin)
        {
            // The destination is a random object carrying the plague event, read through its Town
            // component.
            List<SerializableMonoBehaviour> towns = EventController.instance.GetObjectsWithEvent(EventController.EventType.ET_PLAGUE);

            // no towns - no plague - no case
            if (towns.Count == 0)
            {
                return false;
            }
            townPlague = towns[random.Next(towns.Count)].GetComponent<Town>();
        }
        else
        {
            // Herbs need a town able to make medicine; without one there is no route.
            if (townsProduction.Count == 0)
            {
                return false;
            }
            townPlague = townsProduction[random.Next(townsProduction.Count)];
        }


        // buy medicine and take it to a town with the plague, or buy herbs and take them to a town that can produce medicine
        AITaskTrading taskBuyThere = new AITaskTrading();
        FavouriteGoodsData goodDataThere = new FavouriteGoodsData();
        goodDataThere.isBuying = true;
        goodDataThere.GoodId = buyMedicin ? goodId.medicine : goodId.plague_herbs;
        // The buy at the source town is queued before the sale at the destination, and both tasks
        // carry the same good.
        taskBuyThere.AddGoodAndTown(goodDataThere, town);
        Owner.playerTrader.AddTask(taskBuyThere, convoy);
        AITaskTrading taskBuyHere = new AITaskTrading();
        FavouriteGoodsData goodDataHere = new FavouriteGoodsData();
        goodDataHere.isBuying = false;
        goodDataHere.GoodId = buyMedicin ? goodId.medicine : goodId.plague_herbs;
        taskBuyHere.AddGoodAndTown(goodDataHere, townPlague);
        Owner.playerTrader.AddTask(taskBuyHere, convoy);

        if (Owner.playerTrader.GetNextTask(convoy) == null) // nothing that fits the current town/market - make a totally new task, sally forth
        {
            CreateTradingTasks(convoy, false);
        }
        // Registered so that OnNextDay's limit counts this convoy. DoTaskOrientedTrade removes it
        // after it sells medicine or herbs.
        convoysDealingWithPlague.value.Add(convoy);
        OnDocking(convoy, convoy.DockingTarget); // DockingTarget might be outdated for new routes not directly started in OnDocking
        return true;
    }

    //
    private Convoy SpawnTradeConvoy(Town town_)
    {
        // Creates a convoy at the town's pier under the trader's ID, fills it with ships from the
        // AI budget, and hooks its docking and battle-end events to this class before it docks.
        GameObject convoyGameObject = (GameObject)Instantiate(Resources.Load("Loadable/ConvoyPrefab"), town_.pierPosition, Quaternion.identity);
        convoyGameObject.name = Owner.playerTrader.Data.ID;
        Convoy convoy = convoyGameObject.GetComponent<Convoy>();
        convoy.owner = Owner.playerTrader;
        convoy.InitMutinyIconController();
        InitAIConvoy(convoy);
        convoy.dockingHandler += new Convoy.DockDel(OnDocking);
        convoy.battleEndHandler += new Convoy.BattleDel(OnBattleEnd);
        convoy.InitConvoyEmblem();
        GameController.instance.OnConvoyCreated(convoy);
        convoyGameObject.transform.SetParent(GameController.instance.sceneContent.transform);

        //positioning and docking
        town_.Dock(convoy, false);
        return convoy;
    }

    //
    private Convoy SpawnConvoy(Town town_)
    {
        // Like SpawnTradeConvoy but without InitAIConvoy, so the convoy starts with no ships.
        // AIBuyShips then buys ships for it and destroys it if none were bought.
        GameObject convoyGameObject = (GameObject)Instantiate(Resources.Load("Loadable/ConvoyPrefab"), town_.pierPosition, Quaternion.identity);
        convoyGameObject.name = Owner.playerTrader.Data.ID;
        Convoy convoy = convoyGameObject.GetComponent<Convoy>();
        convoy.owner = Owner.playerTrader;
        convoy.InitMutinyIconController();
        convoy.dockingHandler += new Convoy.DockDel(OnDocking);
        convoy.battleEndHandler += new Convoy.BattleDel(OnBattleEnd);
        convoy.InitConvoyEmblem();
        GameController.instance.OnConvoyCreated(convoy);
        convoyGameObject.transform.SetParent(GameController.instance.sceneContent.transform);

        //positioning and docking
        town_.Dock(convoy, false);
        return convoy;
    }

    private void InitAIConvoy(Convoy convoy_)
    {
        // Ships are bought from a budget that comes from the configuration.
        float shipMoneyLeft = GameController.instance.generalConfig.aiInitialShipBudget;

        // The counter goes back to 0 after each ship is added, so the loop ends only after about
        // 15 picks in a row cost more than the budget left. Each added ship changes the convoy's
        // mix, and with it the next pick of SelectShipToBuy.
        for (int i = 0; i < 15; i++)
        {
            ShipType shipType = SelectShipToBuy(convoy_);
            if (GameController.instance.mShipTypesList[shipType].price > shipMoneyLeft)
            {
                continue;
            }
            convoy_.CreateShip(shipType);
            shipMoneyLeft -= GameController.instance.mShipTypesList[shipType].price;
            i = 0;
        }
        // A convoy left empty by the budget still gets one cog, which isn't taken from the budget.
        if (convoy_.shipList.Count <= 0)
        {
            convoy_.CreateShip(ShipType.cog);
        }
    }

    /// <summary>
    /// purchase a ship
    /// </summary>
    /// <param name="convoy_">the convoy to purchase a ship for</param>
    /// <param name="town_">the town to be docked at</param>
    private void PurchaseShipForConvoy(Convoy convoy_, Town town_, ShipType shipType)
    {
        // Unity's implicit bool on objects is false both for null and for destroyed instances, so
        // both are rejected here.
        if (!convoy_ || !town_)
        {
            Debug.LogWarning("Invalid convoy or town in PurchaseShipForConvoy");
            return;
        }

        // Five ships is the convoy cap.
        if (convoy_.GetShipList().Count >= 5)
        {
            return;
        }

        bool shipAvailable = false;
        ShipOffer offer = new ShipOffer();
        // Only a ship type that town_ currently offers can be bought, and the first matching offer
        // is used.
        foreach (ShipOffer menuOffer in town_.offerList)
        {
            if (menuOffer.type == shipType)
            {
                shipAvailable = true;
                offer = menuOffer;
                break;
            }
        }

        if (!shipAvailable)
        {
            return;
        }

        // The purchase must leave at least the configured minimum. With 12000 money, a price of
        // 9000 and a minimum of 5000, it fails because only 3000 would be left.
        if ((convoy_.owner.Money - offer.price) >= GameController.instance.generalConfig.minMoneyLeftToBuyShip)
        {
            town_.BuyShip(convoy_.owner, offer, convoy_);
        }
    }

    public void OnDocking(Convoy convoy_, Town town_)
    {
        // The spawn path in CreateTradingTasks(null, true) with no favourites also ends up here.
        if (convoy_ == null || town_ == null)
        {
            Debug.LogWarning("StrategyTrading.OnDocking convoy_ or town is null.");
            return;
        }

        // Supplies and repairs come first. Task trade runs before profit trade, which skips goods
        // still needed by any task.
        ReplenishSuppliesAndRepair(convoy_, town_);

        DoTaskOrientedTrade(convoy_, town_);
        DoProfitOrientedTrade(convoy_, town_);
    }

    private void ReplenishSuppliesAndRepair(Convoy convoy_, Town town_)
    {
        //basic supply topping up
        if (convoy_.SuppliesTotal < convoy_.TotalSupplySpace)
        {
            // The refill stops one unit short of capacity: space 100 with 60 aboard refills 39. If
            // that costs more than the owner has, the amount becomes money divided by price minus
            // one, so money 50 at price 2 refills 24 for 48.
            float possibleRefill = convoy_.TotalSupplySpace - convoy_.SuppliesTotal - 1f;
            float restockPrice = possibleRefill * GameController.instance.generalConfig.pricePerSupply;
            if (restockPrice > convoy_.owner.Money)
            {
                possibleRefill = convoy_.owner.Money / GameController.instance.generalConfig.pricePerSupply - 1;
                restockPrice = possibleRefill * GameController.instance.generalConfig.pricePerSupply;
            }
            // The refill amount is cut to an integer when added, while the money taken is based on
            // the amount before cutting.
            convoy_.AddSupplies((int)possibleRefill);
            convoy_.owner.Money -= restockPrice;
        }

        for (int i = 0; i < convoy_.GetShipList().Count; i++)
        {
            Ship ship = convoy_.GetShipList()[i];
            // Hull and sails are each repaired fully or not at all. When the hull repair can't be
            // paid, continue moves on to the next ship, so that ship's sails are not checked.
            if (ship.shipData.hull < ship.shipData.maxHull)
            {
                // The cost is missing points times the price per point, with the fraction dropped:
                // 30 missing hull points at 2.5 cost 75.
                int repairCost = (int)((ship.shipData.maxHull - ship.shipData.hull) * ship.shipData.repairPricePerHullPoint);
                if (repairCost > convoy_.owner.Money)
                {
                    continue;
                }
                ship.shipData.hull = ship.shipData.maxHull;
                convoy_.owner.Money -= repairCost;
            }
            if (ship.shipData.sails < ship.shipData.maxSails)
            {
                int repairCost = (int)((ship.shipData.maxSails - ship.shipData.sails) * ship.shipData.repairPricePerSailsPoint);
                if (repairCost > convoy_.owner.Money)
                {
                    continue;
                }
                ship.shipData.sails = ship.shipData.maxSails;
                convoy_.owner.Money -= repairCost;
            }
        }
    }

    private void DoTaskOrientedTrade(Convoy convoy_, Town town_)
    {
        // Nothing happens for an empty convoy, for a convoy with no task, or when the next task
        // names another town.
        if (convoy_.GetShipList().Count == 0)
        {
            return;
        }

        AITask task = Owner.playerTrader.GetNextTask(convoy_);
        if (task == null)
        {
            return;
        }
        if (town_ != task.NextTown)
        {
            return;
        }
        task.IsProcessing = false;

        FavouriteGoodsData goodData = task.NextGood;
        if (goodData.isBuying)
        {
            // The target amount is drawn between the configured minimum and the task good's count,
            // with the count itself excluded.
            int randomAmount = UnityEngine.Random.Range(GameController.instance.generalConfig.minItemsForTraderToBuy, task.NextGood.count);
            List<int> freeSpaceList = new List<int>();
            for (int i = 0; i < convoy_.shipList.Count; ++i)
            {
                int freeSpace = convoy_.shipList[i].storage.CheckStorageSpace(task.NextGood.GoodId, randomAmount);
                freeSpaceList.Add(freeSpace);
            }
            int shipWithMaxFreeSpace = -1; // stays -1 if there is no ship
            int maxFreeSpace = -1;
            // The first ship that can take the whole amount is chosen. Otherwise the ship with the
            // most room is used: a target of 30 with room 10, 25 and 20 picks the second ship and
            // buys 25.
            for (int i = 0; i < freeSpaceList.Count; ++i)
            {
                if (freeSpaceList[i] == randomAmount)
                {
                    maxFreeSpace = freeSpaceList[i];
                    shipWithMaxFreeSpace = i;
                    break;
                }
                if (freeSpaceList[i] > maxFreeSpace)
                {
                    maxFreeSpace = freeSpaceList[i];
                    shipWithMaxFreeSpace = i;
                }
            }
            if (shipWithMaxFreeSpace != -1)
            {
                TradeInformation tradeInfo = town_.BuyGood(Owner.playerTrader, task.NextGood.GoodId, maxFreeSpace, convoy_.FlagShip.Captain);
                convoy_.GetShipList()[shipWithMaxFreeSpace].storage.Store(tradeInfo);
            }
        }
        else
        {
            List<TradeGood> tradesToRemove = new List<TradeGood>();
            List<TradeInformation> tradesToRemove2 = new List<TradeInformation>();
            // Each ship's stock of the task good is sold record by record wherever the record's
            // origin allows it. Sold records are removed, and the stored good is removed only when
            // all its records were sold.
            for (int i = 0; i < convoy_.GetShipList().Count; ++i)
            {
                foreach (TradeGood good in convoy_.GetShipList()[i].storage.storageRoom.Values)
                {
                    if (good.goodID == goodData.GoodId)
                    {
                        bool canSellAll = true;

                        foreach (TradeInformation tradeInfo in good.tradeInformations)
                        {
                            if (town_.CanSell(Owner.playerTrader, good.goodID, tradeInfo.origin))
                            {
                                town_.SellGood(Owner.playerTrader, good.goodID, tradeInfo.count, convoy_.FlagShip.Captain, good.AveragePrice);
                                tradesToRemove2.Add(tradeInfo);
                            }
                            else
                            {
                                canSellAll = false;
                            }
                        }
                        // Removal waits until after the foreach, so the collection is not changed
                        // while it is being enumerated.
                        while (tradesToRemove2.Count > 0)
                        {
                            good.tradeInformations.Remove(tradesToRemove2[0]);
                            tradesToRemove2.RemoveAt(0);
                        }
                        if (canSellAll)
                        {
                            tradesToRemove.Add(good);
                        }
                    }
                }
                // The stored goods are removed in the same deferred way, after the loop over
                // storageRoom.
                while (tradesToRemove.Count > 0)
                {
                    convoy_.GetShipList()[i].storage.storageRoom.Remove(tradesToRemove[0].goodID);
                    tradesToRemove.RemoveAt(0);
                }
            }
        }

        // The task is removed and marked finished whether or not anything was traded.
        Owner.playerTrader.RemoveTask(task, convoy_);
        task.IsFinished = true;

        if (!goodData.isBuying)
        {
            // Selling medicine or herbs ends the convoy's plague duty and frees a place under
            // OnNextDay's limit.
            if (goodData.GoodId == goodId.medicine || goodData.GoodId == goodId.plague_herbs)
            {
                convoysDealingWithPlague.value.Remove(convoy_);
            }
        }

        // A following task for the same town is run now through recursion, such as a second buy in
        // one town on the inactive-chain route.
        AITask nextTask = Owner.playerTrader.GetNextTask(convoy_);
        if (nextTask != null && nextTask.NextTown == town_)
        {
            DoTaskOrientedTrade(convoy_, town_);
        }
    }

    private void DoProfitOrientedTrade(Convoy convoy_, Town town_)
    {
        // The owner label is used only in the warning and needs a FamilyAI component on the
        // owner's object.
        string convoyOwner = convoy_.owner.Data.Faction + ", " + convoy_.owner.gameObject.GetComponent<FamilyAI>().familyName;
        if (convoy_.GetShipList().Count == 0)
        {
            Debug.LogWarning("Convoy " + convoyOwner + " without ships tried to trade!");
            return;
        }

        // 1. Sell stuff that this town needs
        List<TradeInfoContainer> tradeInfoContainerList = new List<TradeInfoContainer>();
        for (int i = 0; i < convoy_.GetShipList().Count; ++i)
        {
            Ship ship = convoy_.GetShipList()[i];
            foreach (TradeGood good in ship.storage.storageRoom.Values)
            {
                // Goods that any task still needs are left aboard, neither sold nor counted here.
                if (Owner.playerTrader.IsGoodSubjectOfAnyTask(good.goodID)) // do not delete goods and do not sell goods needed by tasks
                {
                    continue;
                }
                if (good.count < 1)
                {
                    continue;
                }

                // A good is sold only where the market holds no more than the configured maximum,
                // and where the local price beats the average paid times the profit factor. Paid
                // 10 with factor 1.2 needs a local price above 12.
                MarketGood marketGood = town_.market.stocklist[good.goodID];
                // 1.1 Sale filter: check if the item is still needed (enough stock, poor town with high prices...)
                if (marketGood.count > GameController.instance.generalConfig.maxNumItemsInTownToSell)
                {
                    continue;
                }
                // 1.2 Sale filter: Check if the local price is higher than what the player paid for the item
                if (!(marketGood.localSellPrice > good.AveragePrice * GameController.instance.generalConfig.minProfitFactorToSell))
                {
                    continue;
                }
                // 1.3 Sale data: find how many items can be sold (at what price per item)
                int amountCanSell = good.count;
                int freeStorageSpace = amountCanSell; // CORRECT (free storage is handled in TradeModule.SellGood)
                // Goods that are banned for sale in this town are left aboard.
                if (town_.GetSellPriceFor(Owner.playerTrader, good.goodID).banned)
                {
                    continue;
                }
                //
                TradeInfoContainer tradeInfoContainer = new TradeInfoContainer(ship, ship.realConvoy.FlagShip.Captain, good.tradeInformations, amountCanSell, freeStorageSpace);
                tradeInfoContainerList.Add(tradeInfoContainer);
            }
        }
        // Sell the goods for the best price, (new: if multiple ships have the good and multiple storages)
        for (int i = 0; i < tradeInfoContainerList.Count; ++i)
        {
            TradeInfoContainer container = tradeInfoContainerList[i];
            // The chosen trade records are taken out of the ship's storage and sold in one call.
            List<TradeInformation> sellingTradesTemp = container.ship.storage.Remove(container.tradeInfos, ref container.totalAmount);
            town_.SellGood(Owner.playerTrader, container.sellAmount, sellingTradesTemp, container.tradeInitiator);
        }

        // 2. Buy stuff if you can turn a profit
        foreach (MarketGood marketGood in town_.market.stocklist.Values)
        {
            // 2.1 Buy filter: if there are some items to buy
            if (marketGood.count < GameController.instance.generalConfig.minItemsForTraderToBuy)
            {
                continue;
            }
            // 2.2 Buy filter: if the local price is lower than base price.
            if (!(marketGood.localBuyPrice < GameController.instance.mBaseGoods[(goodId)marketGood.mGoodID].mBasePrice))
            {
                continue;
            }
            // 2.3 Buy data: bring the amount that this ships carries
            float randomAmount = UnityEngine.Random.Range(GameController.instance.generalConfig.minItemsForTraderToBuy, marketGood.count);
            // A random amount between the minimum and the market count is cut to 75 percent,
            // dropping the fraction. A draw of 30 gives 22.
            int buyAmount = (int)(randomAmount * 0.75f);
            List<int> freeSpaceList = new List<int>();
            for (int i = 0; i < convoy_.shipList.Count; ++i)
            {
                int freeSpace = convoy_.shipList[i].storage.CheckStorageSpace((goodId)marketGood.mGoodID, buyAmount);
                freeSpaceList.Add(freeSpace);
            }
            int shipWithMaxFreeSpace = -1; // stays -1 if there is no ship
            int maxFreeSpace = -1;
            // Same ship choice as in task trade: the first ship with room for all of it, else the
            // ship with the most room.
            for (int i = 0; i < freeSpaceList.Count; ++i)
            {
                if (freeSpaceList[i] == buyAmount)
                {
                    maxFreeSpace = freeSpaceList[i];
                    shipWithMaxFreeSpace = i;
                    break;
                }
                if (freeSpaceList[i] > maxFreeSpace)
                {
                    maxFreeSpace = freeSpaceList[i];
                    shipWithMaxFreeSpace = i;
                }
            }
            if (shipWithMaxFreeSpace == -1)
            {
                break; // cause this loop takes effect to all goods
            }
            TradeInformation tradeInfo = town_.BuyGood(Owner.playerTrader, (goodId)marketGood.mGoodID, maxFreeSpace, convoy_.FlagShip.Captain);
            // Only a purchase that delivered goods is stored in the ship.
            if (tradeInfo.count > 0)
            {
                convoy_.GetShipList()[shipWithMaxFreeSpace].storage.Store(tradeInfo);
            }
        }
    }

    private void AIBuyShips(Convoy convoy_, Town town_)
    {
        // Tries up to the configured number of purchases for one convoy and stops at five ships.
        // Without a convoy, SelectShipToBuy always picks a cog, or a flute once America is
        // discovered.
        for (int i = 0; i < GameController.instance.generalConfig.maxShipsPurchasedPerTown; i++)
        {
            if (convoy_.GetShipList().Count >= 5)
            {
                return;
            }
            PurchaseShipForConvoy(convoy_, town_, SelectShipToBuy());
        }
    }

    private void AIBuyShips(int numShipsToBuy, List<Convoy> convoysDockedInTown)
    {
        Convoy convoyDocked = null;
        Town town = null;
        bool bShipBought = false;

        // A docked convoy is chosen at random and ships are bought in its town. Without one, an
        // empty convoy is spawned in a random council town.
        if (convoysDockedInTown.Count > 0)  // There are currently convoy of the AI docked, buy something, if it can be bought
        {
            convoyDocked = convoysDockedInTown[UnityEngine.Random.Range(0, convoysDockedInTown.Count - 1)];
            town = convoyDocked.DockingTarget;
        }
        else // There are no convoys in a town, so spawn one near the town with the council
        {
            List<Town> towns = CouncilManager.instance.GetCouncil(Owner.council.GetFaction(), null).GetTownsWithCouncilMayor();
            if (towns.Count > 0)
            {
                town = towns[UnityEngine.Random.Range(0, towns.Count - 1)];
                convoyDocked = SpawnConvoy(town);
            }
        }
        if (convoyDocked != null && town != null)
        {
            while (numShipsToBuy > 0)
            {
                ShipType shipTypeToBuy = SelectShipToBuy(convoyDocked);
                bool badShipTypeFound = false;

                // The offer for the preferred type is used when the town has one. Otherwise a
                // random offer from the town is used, if the town has any.
                ShipOffer offer = new ShipOffer(shipTypeToBuy);
                foreach (ShipOffer menuOffer in town.offerList)
                {
                    if (menuOffer.type == shipTypeToBuy)
                    {
                        badShipTypeFound = true;
                        offer = menuOffer;
                        break;
                    }
                }
                if (!badShipTypeFound && town.offerList.Count > 0)
                {
                    offer = town.offerList[UnityEngine.Random.Range(0, town.offerList.Count - 1)];
                }

                // Each pass buys one ship while enough money stays left over. A failed purchase or
                // too little money ends the loop.
                if (convoyDocked.owner.Money - offer.price >= GameController.instance.generalConfig.minMoneyLeftToBuyShip)
                {
                    Ship shipBought = town.BuyShip(convoyDocked.owner, offer, convoyDocked);
                    if (shipBought != null)
                    {
                        --numShipsToBuy;
                        bShipBought = true;
                    }
                    else // Ship couldn't be bought, stop trying
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            // A convoy that got new ships receives fresh tasks starting from this town.
            if (bShipBought)
            {
                CreateTradingTasks(convoyDocked, town);
            }
        }
        // A convoy that is still without ships, such as a spawned one where nothing could be
        // bought, is destroyed.
        if (convoyDocked != null && convoyDocked.shipList.Count == 0)
        {
            Destroy(convoyDocked.gameObject);
        }
    }

    private ShipType SelectShipToBuy(Convoy convoy_ = null)
    {
        // Ships are counted by battle role; with no convoy, all counts stay 0.
        int numProtectors = 0;
        int numWarships = 0;
        int numPlayerShips = 0;


        if (convoy_ != null)
        {
            foreach (var ship_ in convoy_.GetShipList())
            {
                var battleShipType = ship_.shipData.battleShipType;

                if (battleShipType == BattleShipType.protector)
                {
                    numProtectors++;

                }
                else if (battleShipType == BattleShipType.warship)
                {
                    numWarships++;
                }
                else if (battleShipType == BattleShipType.transporter)
                {
                    numPlayerShips++;
                }
            }
        }


        ShipType shipTypeToBuy = ShipType.cog;

        // Order of needs: a first transporter, then a protector, then a second transporter, then a
        // warship, and after that one of three types at random. Each choice depends on whether
        // America is discovered; one transporter and no protector gives a carrack, or a frigate
        // after discovery.
        if (numPlayerShips < 1)
        {
            int rand = UnityEngine.Random.Range(0, 2);
            if (!GameController.instance.americaDiscovered)
            {
                shipTypeToBuy = ShipType.cog;
            }
            else
            {
                shipTypeToBuy = ShipType.flute;
            }
        }
        else if (numProtectors < 1)
        {
            if (!GameController.instance.americaDiscovered)
            {
                shipTypeToBuy = ShipType.carrack;
            }
            else
            {
                shipTypeToBuy = ShipType.frigate;
            }
        }
        else if (numPlayerShips < 2)
        {
            if (!GameController.instance.americaDiscovered)
            {
                shipTypeToBuy = ShipType.cog;
            }
            else
            {
                shipTypeToBuy = ShipType.flute;
            }
        }
        else if (numWarships < 1)
        {
            if (!GameController.instance.americaDiscovered)
            {
                shipTypeToBuy = ShipType.galleon;
            }
            else
            {
                shipTypeToBuy = ShipType.liner;
            }
        }
        else
        {
            // Integer Range(0, 3) draws 0 to 2, so each of the three cases is reached.
            int rand = UnityEngine.Random.Range(0, 3);
            if (!GameController.instance.americaDiscovered)
            {
                switch (rand)
                {
                    case 0:
                        shipTypeToBuy = ShipType.cog;
                        break;
                    case 1:
                        shipTypeToBuy = ShipType.carrack;
                        break;
                    case 2:
                        shipTypeToBuy = ShipType.galleon;
                        break;

                    default:
                        shipTypeToBuy = ShipType.cog;
                        break;
                }
            }
            else
            {
                switch (rand)
                {
                    case 0:
                        shipTypeToBuy = ShipType.flute;
                        break;
                    case 1:
                        shipTypeToBuy = ShipType.frigate;
                        break;
                    case 2:
                        shipTypeToBuy = ShipType.liner;
                        break;

                    default:
                        shipTypeToBuy = ShipType.flute;
                        break;
                }
            }
        }

        return shipTypeToBuy;
    }

    private void OnBattleEnd(Convoy convoy_)
    {
        // After a battle the docking target is set back to the next task's town, so the convoy
        // resumes its route.
        AITask task = Owner.playerTrader.GetNextTask(convoy_);
        if (task != null)
        {
            convoy_.DockingTarget = task.NextTown;
        }
    }

    private Town GetTownWithLowestFactionStanding(factions faction_)
    {
        // Starts from a random town and a threshold of 100. A council town replaces it when the
        // first entry of its sorted standings is lower, so the random town is kept only if no
        // council town has a first standing below 100.
        List<Town> council = CouncilManager.instance.FactionCouncils[faction_].GetTownsWithCouncilMayor();
        Town result = TownManager.instance.townIDs.ElementAt(UnityEngine.Random.Range(0, TownManager.instance.townIDs.Count)).Value;
        int lowestStanding = 100;
        foreach (Town townIt in council)
        {
            List<KeyValuePair<factions, StandingData>> standings = townIt.Council.CouncilTownData.CouncilDiplomacy.GetSortedStandings(true);
            // Only standings[0] is read, so every council town needs at least one standing entry.
            if (standings[0].Value.Standing < lowestStanding)
            {
                result = townIt;
                lowestStanding = standings[0].Value.Standing;
            }
        }

        return result;
    }

}
