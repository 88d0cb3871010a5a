/*
 * Runs one town's monthly economy. Each month SimulateStep records prices and may start a fire. It
 * then lets buildings produce, producers of a good before its consumers, takes council fees, and
 * has the population buy goods by category and quality. FinishSimulateStep turns that buying into
 * need-fulfilment percentages, changes population and town level, updates demand and supply
 * factors and sets new prices. Both phases share the [category, quality] arrays
 * theoreticalConsumptionThisPeriod and realConsumptionThisPeriod, and the per-category
 * needFulfillmentPercentages, whose noLockDuration counts months into a 36-month consumption
 * period. Awake must run before Init, and Init before the first month.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TownSimulation : SerializableMonoBehaviour
{
    /// <summary>
    /// Every building created by AddProduction ends up here. SimulateStep splits the list on
    /// isProduction: buildings with it false produce first in list order, and buildings with it
    /// true produce afterwards in supply-chain order.
    /// </summary>
    public List<ProductionBuilding> productionBuildings = new List<ProductionBuilding>();

    public ProductionBuilding[] fertility1 = new ProductionBuilding[8];
    public ProductionBuilding[] fertility2 = new ProductionBuilding[8];

    /// <summary>
    /// Per-category fulfilment state. Init creates one separate entry for each of none, nutrition,
    /// clothing and utility. CheckTownLevel replaces an entry with a fresh object whenever that
    /// category's period ends or completes.
    /// </summary>
    public Dictionary<goodCategory, GoodCategoryPercentage> needFulfillmentPercentages;
    /// <summary>
    /// Snapshot of needFulfillmentPercentages, rebuilt from Clone calls at the end of each
    /// CalculateNeedFulfillment run.
    /// </summary>
    public Dictionary<goodCategory, GoodCategoryPercentage> needFulfillmentPercentagesPrevious;

    /// <summary>
    /// Multiplier on desired consumption for the price-aware market pass, indexed by a good's rank
    /// after sorting by sell price within one quality. For example, the cheapest good gets 0.55 of
    /// the desire and the second 0.35. Ranks past the end of the array use
    /// POPULATION_PRICE_SENSITIVITY_MISSING_VALUE.
    /// </summary>
    private float[] PopulationPriceSensitivity = new float[] { 0.55f, 0.35f, 0.25f, 0.15f, 0.8f, 0.04f };
    private const float POPULATION_PRICE_SENSITIVITY_MISSING_VALUE = 0.02f;

    /// <summary>
    /// A consumption period in this class spans three of these, CATEGORY_LOCKING_DURATION * 3 = 36
    /// months. The date texts also use it as months per year when splitting gameMonths into month
    /// and year.
    /// </summary>
    private const int CATEGORY_LOCKING_DURATION = 12; //12 month per period
    /// <summary>
    /// Target amount for the whole period, indexed [(int)goodCategory, (int)goodQuality], so both
    /// enums are used as indices 0 to 3. A zero entry means no need for that pair.
    /// </summary>
    private float[,] theoreticalConsumptionThisPeriod = new float[4, 4];
    /// <summary>
    /// Amount actually obtained this period from the market and faction goods. It is zeroed for a
    /// category when that category's noLockDuration is 0 at the start of SimulateStep's
    /// consumption.
    /// </summary>
    private float[,] realConsumptionThisPeriod = new float[4, 4];

    public int highWoodPricesDuration = 0;
    /// <summary>
    /// Game month of the last category reset in CheckTownLevel. GetConsumptionPeriodText treats 0
    /// as not yet set and estimates a value.
    /// </summary>
    private int lastLockDurationChange = 0;

    /// <summary>
    /// Monthly history per good. Init adds an entry for every stocklist key, which is why later
    /// code can index statistics with any market good id.
    /// </summary>
    public Dictionary<goodId, GoodStatistics> statistics;

    /// <summary>
    /// UpdatePrices writes a scaled display price for this good and DoAdditionalStatistics gives it
    /// mostNeededFactor. CalculateMostNeededGood chooses it.
    /// </summary>
    public goodId mostNeededGood;
    /// <summary>
    /// Counts months since the last change of mostNeededGood. It resets only when a new choice is
    /// made.
    /// </summary>
    private int monthsSinceMostNeededGoodChanged;

    private Town town;
    public Market market;
    public TownHexes townHexes;
    public TownAmbience ambience;


    /// <summary>
    /// Both strings are filled only by DebugOutputSimulation.
    /// </summary>
    public string statisticString;
    public string percentageString;

    /// <summary>
    /// Caches sibling components, so Town, TownHexes and TownAmbience must sit on the same
    /// GameObject. Init relies on town being set here.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        town = GetComponent<Town>();
        townHexes = GetComponent<TownHexes>();
        ambience = GetComponent<TownAmbience>();
    }

    /// <summary>
    /// Needs town.townID from Awake. It binds the town's market, subscribes the monthly and daily
    /// handlers, creates empty fulfilment state and one statistics history per market good.
    /// </summary>
    public void Init()
    {
        market = GameController.instance.mBaseMarkets[town.townID];

        // Each += adds one more invocation of the handler. Running Init twice would therefore
        // simulate every month twice.
        GameController.instance.nextMonthHandler += SimulateStep;
        GameController.instance.nextDayHandler += OnNextDay;

        needFulfillmentPercentages = new Dictionary<goodCategory, GoodCategoryPercentage>();
        needFulfillmentPercentagesPrevious = new Dictionary<goodCategory, GoodCategoryPercentage>();

        // Four separate instances, so the categories never share the same lockedDuration or
        // percentage arrays.
        GoodCategoryPercentage none = new GoodCategoryPercentage();
        GoodCategoryPercentage nutrition = new GoodCategoryPercentage();
        GoodCategoryPercentage clothing = new GoodCategoryPercentage();
        GoodCategoryPercentage utility = new GoodCategoryPercentage();

        needFulfillmentPercentages.Add(goodCategory.none, none);
        needFulfillmentPercentages.Add(goodCategory.nutrition, nutrition);
        needFulfillmentPercentages.Add(goodCategory.clothing, clothing);
        needFulfillmentPercentages.Add(goodCategory.utility, utility);

        statistics = new Dictionary<goodId, GoodStatistics>();

        // Statistics cover exactly the goods in the stocklist at this moment. A good added to the
        // stocklist later would have no entry and would fail the later lookups.
        foreach (goodId guid in market.stocklist.Keys)
        {
            statistics.Add(guid, new GoodStatistics());
        }

        ambience.PlayDefaultSound();
    }

    /// <summary>
    /// Once per game day, each kontor storage updates spoiled goods against the current date.
    /// </summary>
    private void OnNextDay()
    {
        foreach(StorageRoom storage in town.kontorStorages.Values)
        {
            storage.UpdateSpoiledGoods(GameController.instance.currentDate);
        }
    }

    /// <summary>
    /// Monthly handler. Order: seed statistics, maybe start a fire, update quests and offers, run
    /// non-production then sorted production buildings, take council fees, set period targets, then
    /// buy from the market twice. It fills realConsumptionThisPeriod, which FinishSimulateStep
    /// later reads.
    /// </summary>
    public void SimulateStep()
    {
        foreach (KeyValuePair<goodId, GoodStatistics> goodStat in statistics)
        {
            // Records this month's prices before UpdatePrices changes them, so the entry holds the
            // prices the month was played at.
            GoodStatisticData data = goodStat.Value.GetOrCreateDataForCycle(GameController.instance.gameMonths);
            data.buyPrice = market.stocklist[goodStat.Key].localBuyPrice;
            data.sellPrice = market.stocklist[goodStat.Key].localSellPrice;
            data.month = GameController.instance.gameMonths;

            int numMonthsForAverage = GameController.instance.generalConfig.numMonthsForAverage;
            GoodStatisticData avg = goodStat.Value.GetCumulatedDataForLastTimePeriod(numMonthsForAverage);

            // Each month's factors start from the running average, and FinalizeStatistics later
            // nudges them by fixed steps. For example, a 3-month cumulated ConsumptionDemandFactor
            // of 3.3 with numMonthsForAverage 3 seeds 1.1.
            data.ConsumptionDemandFactor = avg.ConsumptionDemandFactor / numMonthsForAverage;
            data.ProductionDemandFactor = avg.ProductionDemandFactor / numMonthsForAverage;
            data.MarketSupplyFactor = avg.MarketSupplyFactor / numMonthsForAverage;
        }
        EventController.instance.DecreaseMonthsUntilFire(town);

        // A fire is only rolled once the town's countdown has run out and no other event is active
        // there.
        if (EventController.instance.GetMonthsUntilFire(town) <= 0 && !EventController.instance.IsEventRunning(town))
        {
            // The configured chance is split over all buildings, counting non-production ones, and
            // each production building then rolls once. With fireProbability 0.5 and 10 buildings,
            // each roll succeeds with 0.05. The first success starts a single fire and ends the
            // loop.
            float fireProbability = GameController.instance.generalConfig.fireProbability / productionBuildings.Count;
            foreach(ProductionBuilding production in productionBuildings)
            {
                if (production.isProduction)
                {
                    if (UnityEngine.Random.Range(0f, 1f) < fireProbability)
                    {
                        HintManager.instance.TriggerHint(HintManager.HintTrigger.HintFire, HintWindow.HintWindowPosition.noChange);
                        EventController.instance.StartEvent(town, EventController.EventType.ET_FIRE, false);
                        break;
                    }
                }
            }
        }

        town.UpdateQuests();
        town.UpdateShipOffers();

        // Buildings with isProduction false produce first, in list order, before any sorted
        // production.
        foreach (ProductionBuilding production in productionBuildings)
        {
            if (!production.isProduction)
            {
                production.Produce(town);
            }
        }

        // Only buildings with isProduction set take part in the chain-ordered pass below.
        List<ProductionBuilding> productionBuildingsCopy = new List<ProductionBuilding>();
        foreach (ProductionBuilding building in productionBuildings)
        {
            if (building.isProduction)
            {
                productionBuildingsCopy.Add(building);
            }
        }

        // A building with no CurrentProductionData sorts first. If b1's chain outputs a good that
        // b2's chain takes as input, b1 goes first. If b1 needs something b2 outputs, b2 goes
        // first. Otherwise the pair counts as equal. List.Sort is not stable, so equal pairs may
        // change order.
        productionBuildingsCopy.Sort((b1, b2) => {
            if (b1.CurrentProductionData == null)
            {
                if(b2.CurrentProductionData == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            if(b2.CurrentProductionData == null)
            {
                return 1;
            }
            // A building whose chain outputs good X sorts before one whose chain takes X as input,
            // so X is produced before the consumer's Produce runs this month.
            foreach (productionGoodIO io in b2.CurrentProductionData.chain.input)
            {
                foreach (productionGoodIO io2 in b1.CurrentProductionData.chain.output)
                {
                    if (io2.id == io.id)
                    {
                        return -1;
                    }
                }
            }
            foreach (productionGoodIO io in b1.CurrentProductionData.chain.input)
            {
                foreach (productionGoodIO io2 in b2.CurrentProductionData.chain.output)
                {
                    if (io2.id == io.id)
                    {
                        return 1;
                    }
                }
            }
            return 0;
        });

        foreach (ProductionBuilding production in productionBuildingsCopy)
        {
            production.Produce(town);
        }

        // Fees are taken after production and before the population buys, so they come out of this
        // month's stock.
        PayCouncilFees();

        // Targets are only recomputed for categories at month 0 of their period. The first buying
        // pass weights each good by its price rank. The second buys at full desire, and since
        // GetDesiredConsumptionThisMonth subtracts what was already consumed, it only tops up what
        // the first pass left.
        CalculateTheoreticalConsumptionForPeriod(false);
        ConsumeFromMarket(considerPrice: true);
        ConsumeFromMarket(considerPrice: false);

        // Council and UI refresh run after all market changes of this step.
        town.Council.NextMonth();
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(false);
        GameController.instance.ui.productionBuildingWindowController.UpdateWindow();
    }

    /// <summary>
    /// Chooses one category and quality the faction's stock can serve, then consumes from it. It
    /// needs period targets from CalculateTheoreticalConsumptionForPeriod: while the target arrays
    /// are all zero, nothing is chosen.
    /// </summary>
    public void CheckForFactionGoods(goodCategory preferredCategory)
    {
        CalculateNeedsFromFactionGoods(preferredCategory);
        ConsumeFromFactionGoods();
    }

    /// <summary>
    /// Order matters. CalculateNeedFulfillment counts down locks and sets percentages.
    /// CheckTownLevel reads those percentages, advances or resets noLockDuration and may change
    /// population. FinalizeStatistics then reads the advanced durations. UpdatePrices runs after
    /// all factors for the month are set.
    /// </summary>
    public void FinishSimulateStep()
    {
        CalculateNeedFulfillment();
        CheckTownLevel();
        FinalizeStatistics();
        UpdatePrices();

        monthsSinceMostNeededGoodChanged++;
        // Range(0, 2) on ints returns 0 or 1. Once more than mostNeededGoodChangeTime months have
        // passed, the good therefore changes with a one-in-two chance each month.
        if (monthsSinceMostNeededGoodChanged > GameController.instance.generalConfig.mostNeededGoodChangeTime && UnityEngine.Random.Range(0, 2) == 0)
        {
            monthsSinceMostNeededGoodChanged = 0;
            CalculateMostNeededGood();
        }

        // Pruning runs last, so every average and previous-cycle lookup above still sees the older
        // history.
        foreach (KeyValuePair<goodId, GoodStatistics> goodStatistics in statistics)
        {
            goodStatistics.Value.CleanupOldStatistics(9);
        }
    }
    public override void OnAfterCreatedDuringSerialization()
    {
        base.OnAfterCreatedDuringSerialization();
    }

    /// <summary>
    /// For each good, fee = RoundToInt(fee percentage × stock). For example, 0.1 × 47 = 4.7 gives
    /// 5. Mathf.RoundToInt rounds halves to even, so 2.5 gives 2. The fee is credited to the
    /// faction's goods and bought out of the town's market under DemandAI.
    /// </summary>
    private void PayCouncilFees()
    {
        FactionCouncil factionCouncil = CouncilManager.instance.GetCouncil(town.Council.GetFaction()) as FactionCouncil;

        foreach (MarketGood good in market.stocklist.Values)
        {
            int fee = UnityEngine.Mathf.RoundToInt(factionCouncil.factionGoods.GetFeePercentageForGood((goodId)good.mGoodID) * good.count);
            factionCouncil.factionGoods.AddGoods((goodId)good.mGoodID, fee);
            int toRemove = town.BuyGood(GameController.instance.DemandAI, (goodId)good.mGoodID, fee, (List<Individual>)null).count;
        }
    }

    /// <summary>
    /// Consumption factors first, then production factors, then supply factors and the other
    /// per-month price inputs.
    /// </summary>
    private void FinalizeStatistics()
    {
        CalculateConsumeDemandFactor();
        CheckProductionDemandFactor();
        DoAdditionalStatistics();
    }

    /// <summary>
    /// The calculator writes new buy and sell prices straight into each MarketGood through out
    /// parameters. The statistics then record them: the most needed good gets a display price
    /// scaled by (2 − mostNeededGoodFactorPrice). For example, a factor of 1.25 stores 0.75 of the
    /// market price.
    /// </summary>
    private void UpdatePrices()
    {
        foreach (MarketGood good in market.stocklist.Values)
        {
            SimpleMarketPriceCalculation marketPriceCalculation = new SimpleMarketPriceCalculation();
            marketPriceCalculation.CalculatePrice(town, good, out good.localBuyPrice, out good.localSellPrice);
            GoodStatisticData data = statistics[(goodId)good.mGoodID].GetDataForCurrentCyle();

            //set the most needed goodstat data to display-only, we dont want the stuff depending on stats to have weird results - this should happen after calculations
            if (town.townSimulation.mostNeededGood == (goodId)good.mGoodID)
            {
                data.buyPrice = good.localBuyPrice * (1 - (GameController.instance.generalConfig.mostNeededGoodFactorPrice - 1));
                data.sellPrice = good.localSellPrice * (1 - (GameController.instance.generalConfig.mostNeededGoodFactorPrice - 1));
            }
            else
            {
                data.buyPrice = good.localBuyPrice;
                data.sellPrice = good.localSellPrice;
            }
        }
        // Listeners are told once, after every good in the town has its new price.
        if (GameController.instance.townPricesChangedHandler != null)
        {
            GameController.instance.townPricesChangedHandler(town);
        }
    }

    /// <summary>
    /// The building is only created when its graphic could be placed. Otherwise nothing is added
    /// and the method returns null.
    /// </summary>
    public ProductionBuilding BuildProduction(productionBuilding type, HexModel model, Transform parent, int hexID, bool isProduction)
    {
        GameObject graphic;
        if (townHexes.AddProductionBuildingGraphic(type, model, parent, out graphic))
        {
            return AddProduction(type, hexID, isProduction, graphic);
        }

        return null;
    }

    /// <summary>
    /// Creates and initialises the building, then attaches every production chain for this building
    /// type that fits the region and discovery state. Chains marked american go to oversea markets
    /// and chains marked european to all others. afterAmericanDiscovery chains only count once
    /// America is discovered.
    /// </summary>
    public ProductionBuilding AddProduction(productionBuilding type, int hexIndex, bool isProduction, GameObject graphic = null)
    {
        ProductionBuilding production = new ProductionBuilding();
        production.hexID = hexIndex;
        production.isProduction = isProduction;
        production.type = type;
        production.graphic = graphic;
        production.Init(this);

        foreach (ProductionChain chain in GameController.instance.productionChains)
        {
            if (chain.building == type)
            {
                if ((chain.american && town.market.aerea == economicAera.oversea) || (chain.european && town.market.aerea != economicAera.oversea))
                {
                    if ((chain.afterAmericanDiscovery && GameController.instance.americaDiscovered) || !chain.afterAmericanDiscovery)
                    {
                        production.AddProduction(chain, town);
                    }
                }
            }
        }
        // Being in the list is what makes the building part of the next SimulateStep.
        productionBuildings.Add(production);
        return production;
    }

    //adds available production when american discovered; does not remove it tho.
    public void UpdateProdcutionChains()
    {
        // Revisits every building against every chain, so it can be called again whenever
        // discovery or quest progress changes.
        foreach (ProductionBuilding production in productionBuildings)
        {
            foreach (ProductionChain chain in GameController.instance.productionChains)
            {
                // Chains a building already has are skipped, so repeated calls never attach the
                // same chain twice.
                bool isChainAlreadyKnown = production.goodsToProduce.Any<ProductionData>(pd => pd.chain == chain);
                if (!isChainAlreadyKnown)
                {
                    bool isEndProductChainUnlocked = false;

                    // An american-only chain for this building type can unlock in any region once
                    // America is discovered and at least one of its input or output goods has
                    // reached its quest count. For example, 3 finished quests against 3 needed
                    // unlocks it.
                    if (chain.building == production.type && chain.american && !chain.european && GameController.instance.americaDiscovered)
                    {
                        foreach (productionGoodIO io in chain.input)
                        {
                            // ContainsKey guards the finished-count lookup. The needed-count
                            // dictionary is indexed directly, so it must hold every good that
                            // appears in the finished counts.
                            if (GameController.instance.numQuestsFinishedToUnlockGood.ContainsKey(io.id)
                                && GameController.instance.numQuestsFinishedToUnlockGood[io.id] >= GameController.instance.numQuestsNeededToFinishedUnlockGood[io.id])
                            {
                                isEndProductChainUnlocked = true;
                                break;
                            }
                        }
                        if (!isEndProductChainUnlocked)
                        {
                            foreach (productionGoodIO io in chain.output)
                            {
                                if (GameController.instance.numQuestsFinishedToUnlockGood.ContainsKey(io.id)
                                    && GameController.instance.numQuestsFinishedToUnlockGood[io.id] >= GameController.instance.numQuestsNeededToFinishedUnlockGood[io.id])
                                {
                                    isEndProductChainUnlocked = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Same regional and discovery rule as AddProduction, or the quest unlock
                    // above. The unlock flag is only set for chains of this building's type, so
                    // the OR never attaches a chain to the wrong building.
                    if (((chain.building == production.type) &&
                        ((chain.american && (town.market.aerea == economicAera.oversea)) || (chain.european && (town.market.aerea != economicAera.oversea))) &&
                        ((chain.afterAmericanDiscovery && GameController.instance.americaDiscovered) || (!chain.afterAmericanDiscovery))) || isEndProductChainUnlocked)
                    {
                        production.AddProduction(chain, town);                       
                    }
                    // Set each time a quest-unlocked chain is attached here.
                    if (isEndProductChainUnlocked)
                    {
                        Achievements.instance.SetAchievement("ACHIEVEMENT_BRING_GOOD_FROM_NEW_WORLD_TO_EUROPE");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the profile consumption for the town's level, scaled by population per hex. For
    /// example, population 3000, PopulationPerHex 1000 and basicConsumption 2 give 6. Unlike the
    /// period targets, there is no minimum of 1 and no period multiplier. It returns 0 for none or
    /// for a category missing from the profile.
    /// </summary>
    public float GetConsumption(goodCategory category_, goodQuality quality_)
    {
        if (category_ == goodCategory.none)
            return 0;
        float populationFactor = (float)market.population / (float)GameController.instance.PopulationPerHex;
        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            if (categoryLevelProfile.category == category_)
            {
                switch (quality_)
                {
                    case goodQuality.basic: return categoryLevelProfile.basicConsumption * populationFactor;
                    case goodQuality.plain: return categoryLevelProfile.plainConsumption * populationFactor;
                    case goodQuality.noble: return categoryLevelProfile.nobleConsumption * populationFactor;
                    case goodQuality.luxury: return categoryLevelProfile.luxuryConsumption * populationFactor;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Sums the stock of every good in the category with the given quality. Every such good must
    /// exist in the stocklist.
    /// </summary>
    public int GetStockAmount(goodCategory category_, goodQuality quality_)
    {
        int count = 0;
        List<goodId> goods = GameController.instance.goodCategories[category_];
        foreach (goodId id in goods)
        {
            if (GameController.instance.mBaseGoods[id].mQuality == quality_)
            {
                count += market.stocklist[id].count;
            }
        }
        return count;
    }

    /// <summary>
    /// Target = max(1 if the profile rate is positive, rate × population / PopulationPerHex) ×
    /// periodConsumptionMultiplier. For example, rate 0.4 with factor 2 gives max(1, 0.8) = 1,
    /// times the multiplier. A rate of 0 stays 0, so that pair has no need. With force set, targets
    /// are recomputed mid-period without clearing what was already consumed.
    /// </summary>
    private void CalculateTheoreticalConsumptionForPeriod(bool force)
    {
        float populationFactor = (float)market.population / (float)GameController.instance.PopulationPerHex;
        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            GoodCategoryPercentage catPercentage = needFulfillmentPercentages[categoryLevelProfile.category];
            if (catPercentage.noLockDuration == 0 || force)
            {
                theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, 0] =
                    UnityEngine.Mathf.Max(categoryLevelProfile.basicConsumption > 0f ? 1f : 0f, categoryLevelProfile.basicConsumption * populationFactor) * GameController.instance.generalConfig.periodConsumptionMultiplier;
                theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, 1] =
                    UnityEngine.Mathf.Max(categoryLevelProfile.plainConsumption > 0f ? 1f : 0f, categoryLevelProfile.plainConsumption * populationFactor) * GameController.instance.generalConfig.periodConsumptionMultiplier;
                theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, 2] =
                    UnityEngine.Mathf.Max(categoryLevelProfile.nobleConsumption > 0f ? 1f : 0f, categoryLevelProfile.nobleConsumption * populationFactor) * GameController.instance.generalConfig.periodConsumptionMultiplier;
                theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, 3] =
                    UnityEngine.Mathf.Max(categoryLevelProfile.luxuryConsumption > 0f ? 1f : 0f, categoryLevelProfile.luxuryConsumption * populationFactor) * GameController.instance.generalConfig.periodConsumptionMultiplier;

                // Consumption so far is cleared only at a true period start, not on a forced
                // recompute.
                if (catPercentage.noLockDuration == 0)
                {
                    realConsumptionThisPeriod[(int)categoryLevelProfile.category, 0] = 0;
                    realConsumptionThisPeriod[(int)categoryLevelProfile.category, 1] = 0;
                    realConsumptionThisPeriod[(int)categoryLevelProfile.category, 2] = 0;
                    realConsumptionThisPeriod[(int)categoryLevelProfile.category, 3] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Expected consumption so far = (noLockDuration + 1) × target / 36. Trace with target 36 at
    /// noLockDuration 4, so 5 expected. Real 3 is behind, so (5 − 3) × 1.5 = 3. Real 5 is not ahead
    /// by two months, so 1. Real 8 gives a quarter month, 0.25. Real 36 gives 0. The behind case is
    /// not capped at the remaining target.
    /// </summary>
    private float GetDesiredConsumptionThisMonth(goodCategory category, goodQuality quality)
    {
        int monthInPeriod = needFulfillmentPercentages[category].noLockDuration + 1; //+1 because again, this is run at end of month, so 12 month to go (before end of month execution) IS 0 NOW (after LockDurationReduction)
        float theoreticalConsumptionThisMonth = theoreticalConsumptionThisPeriod[(int)category, (int)quality] / (CATEGORY_LOCKING_DURATION * 3);

        float theoreticalConsumption = monthInPeriod * theoreticalConsumptionThisMonth;
        float realConsumption = realConsumptionThisPeriod[(int)category, (int)quality];

        if (realConsumption >= theoreticalConsumptionThisPeriod[(int)category, (int)quality])
        {
            //have already consumed everything; don't take more; wait for next consumption period.
            return 0;
        }

        if (theoreticalConsumption <= realConsumption)
        {
            //this is if the amount of goods in the town is high enough
            float giveOut = theoreticalConsumptionThisMonth / 4;
            //little extra consumption to prevent ultimate starvation; as early as possible
            if (theoreticalConsumption + 2 * theoreticalConsumptionThisMonth > realConsumption)
            {
                giveOut = theoreticalConsumptionThisMonth;
            }
            // simple rounding error prevention
            if (realConsumption + giveOut > theoreticalConsumptionThisPeriod[(int)category, (int)quality])
            {
                giveOut = theoreticalConsumptionThisPeriod[(int)category, (int)quality] - realConsumption;
            }
            return giveOut;
        }
        else
        {
            //this is when the amount of goods is low-ish in the town
            float toConsume = (theoreticalConsumption - realConsumption) * 1.5f; //give 50% more than needed to compensate half-starvation - a bit like a cure
            return toConsume;
        }
    }

    /// <summary>
    /// The selection made by CalculateNeedsFromFactionGoods and read by ConsumeFromFactionGoods.
    /// Category and quality of -1 mean nothing was chosen.
    /// </summary>
    private float highestRestInFactionGoods = float.MinValue;
    private int highestRestCategory = -1;
    private int highestRestQuality = -1;
    /// <summary>
    /// If no quality of the preferred category has met its target yet and the faction holds any of
    /// it, only that category is considered. Within a category, qualities are scanned upward. Zero
    /// targets are skipped, and the first quality already met ends that category's scan and drops a
    /// selection taken from it. Among the rest, the unmet pair with the largest (faction stock −
    /// target) wins. For example, 50 held against a target of 36 (14) beats 20 held against 40
    /// (−20).
    /// </summary>
    private void CalculateNeedsFromFactionGoods(goodCategory preferredCategory)
    {
        highestRestInFactionGoods = float.MinValue;
        highestRestCategory = -1;
        highestRestQuality = -1;

        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];

        FactionCouncil factionCouncil = CouncilManager.instance.GetCouncil(town.Council.GetFaction()) as FactionCouncil;
        bool isPreferredFinished = false;
        bool hasGoodsForPreferred = false;
        // isPreferredFinished becomes true if any single quality of the preferred category has met
        // its target.
        for (int q = 0; q < 4; q++)
        {
            if (theoreticalConsumptionThisPeriod[(int)preferredCategory, q] > 0
                && realConsumptionThisPeriod[(int)preferredCategory, q] >= theoreticalConsumptionThisPeriod[(int)preferredCategory, q])
            {
                isPreferredFinished = true;
            }
            if (factionCouncil.factionGoods.GetNumGoods(preferredCategory, (goodQuality)q) > 0)
            {
                hasGoodsForPreferred = true;
            }
        }
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            if (!isPreferredFinished && hasGoodsForPreferred && categoryLevelProfile.category != preferredCategory)
            {
                continue;
            }
            for (int q = 0; q < 4; q++)
            {
                if (theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, q] > 0)
                {
                    if (realConsumptionThisPeriod[(int)categoryLevelProfile.category, q] >= theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, q])
                    {
                        if (highestRestCategory == (int)categoryLevelProfile.category)
                        {
                            highestRestInFactionGoods = float.MinValue;
                            highestRestCategory = -1;
                            highestRestQuality = -1;
                        }
                        // A met quality stops this category's scan, so higher qualities of it are
                        // not chosen from faction goods this call.
                        break;
                    }
                    int countInFactionGoods = factionCouncil.factionGoods.GetNumGoods(categoryLevelProfile.category, (goodQuality)q);
                    if (countInFactionGoods > 0)
                    {
                        float rest = countInFactionGoods - theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, q];
                        if (realConsumptionThisPeriod[(int)categoryLevelProfile.category, q] < theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, q]
                            && rest > highestRestInFactionGoods)
                        {
                            highestRestInFactionGoods = rest;
                            highestRestCategory = (int)categoryLevelProfile.category;
                            highestRestQuality = q;
                        }
                    }   
                }
            }
        }
    }

    /// <summary>
    /// Takes Ceil of the desired monthly amount, for example 2.3 gives 3, and adds to real
    /// consumption only what RemoveGoods reports as removed.
    /// </summary>
    private void ConsumeFromFactionGoods()
    {
        if (highestRestCategory != -1 && highestRestQuality != -1)
        {
            FactionCouncil factionCouncil = CouncilManager.instance.GetCouncil(town.Council.GetFaction()) as FactionCouncil;

            float desiredConsumption = GetDesiredConsumptionThisMonth((goodCategory)highestRestCategory, (goodQuality)highestRestQuality);
            int desiredAmount = UnityEngine.Mathf.CeilToInt(desiredConsumption);
            int realAmount = factionCouncil.factionGoods.RemoveGoods((goodCategory)highestRestCategory, (goodQuality)highestRestQuality, desiredAmount);
            realConsumptionThisPeriod[highestRestCategory, highestRestQuality] += realAmount;
        }
    }

    /// <summary>
    /// Goods of each category are bucketed by quality and sorted by ascending sell price. Each
    /// known good then buys part of the desire that remains. Desire is recomputed before every
    /// good, so earlier purchases shrink it for the next, pricier good. Rank i counts unknown goods
    /// too, because they stay in the sorted list.
    /// </summary>
    private void ConsumeFromMarket(bool considerPrice)
    {
        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            List<goodId> goods = GameController.instance.goodCategories[categoryLevelProfile.category];
            List<MarketGood>[] qualitySortedGoods = new List<MarketGood>[4];
            for (int q = 0; q < 4; q++)
            {
                qualitySortedGoods[q] = new List<MarketGood>();
            }
            foreach (goodId id in goods)
            {
                qualitySortedGoods[(int)GameController.instance.mBaseGoods[id].mQuality].Add(market.stocklist[id]);
            }
            for (int q = 0; q < 4; q++)
            {
                qualitySortedGoods[q].Sort((x, y) => x.localSellPrice.CompareTo(y.localSellPrice));
            }

            for (int q = 0; q < 4; q++)
            {
                for (int i = 0; i < qualitySortedGoods[q].Count; i++)
                {
                    if (GameController.instance.IsGoodKnownInTown((goodId)qualitySortedGoods[q][i].mGoodID, town))
                    {
                        // For example, a desire of 4 lets the cheapest good buy Ceil(0.55 × 4) = 3
                        // units. The ceiling means any positive desire buys at least one unit.
                        float cheapnessFactor = considerPrice ? GetPopulationPriceSensitivityAmount(i) : 1f;
                        float desiredConsumption = GetDesiredConsumptionThisMonth(categoryLevelProfile.category, (goodQuality)q);
                        int desiredAmount = UnityEngine.Mathf.CeilToInt(cheapnessFactor * desiredConsumption);
                        if (desiredAmount > desiredConsumption)
                        {
                            desiredAmount = UnityEngine.Mathf.CeilToInt(desiredConsumption);
                        }else if (desiredAmount < 0)
                        {
                            desiredAmount = 0;
                        }
                        // Only the count BuyGood reports as bought is added to consumption.
                        realConsumptionThisPeriod[(int)categoryLevelProfile.category, q] 
                             += town.BuyGood(GameController.instance.DemandAI, (goodId)qualitySortedGoods[q][i].mGoodID, desiredAmount).count;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores a Clone of each entry instead of sharing the live objects.
    /// </summary>
    private void RememberPreviousFulfillment()
    {
        needFulfillmentPercentagesPrevious.Clear();
        foreach (KeyValuePair<goodCategory, GoodCategoryPercentage> pair in needFulfillmentPercentages)
        {
            needFulfillmentPercentagesPrevious.Add(pair.Key, pair.Value.Clone());
        }
    }

    /// <summary>
    /// For each quality: count the lock down, set hasNeed to target &gt; 0, then choose the
    /// percentage. Needed and unlocked gives min(100, 100 × real / target): a target of 36 with 27
    /// consumed gives 75. Locked or completed gives 100, and otherwise 0.
    /// </summary>
    private void CalculateNeedFulfillment()
    {
        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            GoodCategoryPercentage catPercentage = needFulfillmentPercentages[categoryLevelProfile.category];

            for (int i = 0; i < 4; i++)
            {
                if(catPercentage.lockedDuration[i] > 0)
                {
                    catPercentage.lockedDuration[i]--;
                }

                float theoreticalConsumption = theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, i];
                catPercentage.hasNeed[i] = theoreticalConsumption > 0;

                if (catPercentage.hasNeed[i] && catPercentage.lockedDuration[i] == 0)
                {
                    if (theoreticalConsumption <= realConsumptionThisPeriod[(int)categoryLevelProfile.category, i])
                    {
                        catPercentage.percentage[i] = 100f;
                    }
                    else
                    {
                        catPercentage.percentage[i] = 100f / (float)theoreticalConsumption * (float)realConsumptionThisPeriod[(int)categoryLevelProfile.category, i];
                    }
                }
                else if (catPercentage.lockedDuration[i] > 0 || catPercentage.completed)
                {
                    catPercentage.percentage[i] = 100f;
                }
                else
                {
                    catPercentage.percentage[i] = 0;
                }
                
            }

            // Writes back the same object. The dictionary is not enumerated here, so assigning
            // inside this loop is allowed.
            needFulfillmentPercentages[categoryLevelProfile.category] = catPercentage;
        }

        // The snapshot is taken before CheckTownLevel may replace entries for this month.
        RememberPreviousFulfillment();
    }

    /// <summary>
    /// Works on expected-so-far consumption, (noLockDuration + 1) × target / 36, read after
    /// CheckTownLevel has advanced or reset noLockDuration. Goods of category none, goods unknown
    /// in the town, and qualities above the market level get fixed defaults. For the rest the
    /// factor moves by a configured step when consumption falls outside a band. Inside the band it
    /// snaps to the default unless already exactly 1.0.
    /// </summary>
    private void CalculateConsumeDemandFactor()
    {
        int[] i_months = new int[4];
        float[,] theConsPerMonth = new float[4, 4];
        float[,] theoConsPerMonth = new float[4, 4];
        float[,] currCons = new float[4, 4];
        float[,] consRatio = new float[4, 4];

        for(int gCat = 0; gCat < 4; gCat++)
        {
            i_months[gCat] = needFulfillmentPercentages[(goodCategory)gCat].noLockDuration + 1;

            for (int quality = 0; quality < 4; quality++)
            {
                theConsPerMonth[gCat, quality] = theoreticalConsumptionThisPeriod[gCat, quality] / (CATEGORY_LOCKING_DURATION * 3);
                currCons[gCat, quality] = realConsumptionThisPeriod[gCat, quality];
                //take actual months into account
                theoConsPerMonth[gCat, quality] = i_months[gCat] * theConsPerMonth[gCat, quality];

                consRatio[gCat, quality] = currCons[gCat, quality] / theoConsPerMonth[gCat, quality]; // <1 means too little was consumed
            }
        }

        foreach (KeyValuePair<goodId, MarketGood> stocklist in market.stocklist)
        {
            MarketGood stock = stocklist.Value;
            Good baseGood = GameController.instance.mBaseGoods[stocklist.Key];

            GoodStatisticData stat = statistics[stocklist.Key].GetDataForCurrentCyle();
            if (baseGood.category == goodCategory.none)
            {
                stat.ConsumptionDemandFactor = GameController.instance.generalConfig.consumptionDemandFactorDefault;
                continue;
            }
            if (!GameController.instance.IsGoodKnownInTown(stocklist.Key, town))
            {
                stat.ConsumptionDemandFactor = GameController.instance.generalConfig.consumptionDemandFactorDefault;
                continue;
            }
            int categoryInd = (int)baseGood.category;
            int qualityInd = (int)baseGood.mQuality;
            // The quality index is compared with the market level's enum index, so a town at level
            // index 1 only rates the first two qualities.
            if (qualityInd > (int)market.level)
            {
                stat.ConsumptionDemandFactor = GameController.instance.generalConfig.noConsumptionDefault;
                continue;
            }

            stat.currentConsumptionAmountAccum = currCons[categoryInd, qualityInd];
            stat.expectedConsumptionAmountAccum = theoConsPerMonth[categoryInd, qualityInd];
            // Band = [e × (2 − L), e × L] for expected e and leeway L. For example, e = 10 and L =
            // 1.2 give [8, 12].
            float leewayLow = theoConsPerMonth[categoryInd, qualityInd] - (theoConsPerMonth[categoryInd, qualityInd] * GameController.instance.generalConfig.consumptionPercentageLeeway - theoConsPerMonth[categoryInd, qualityInd]);
            float leewayHigh = theoConsPerMonth[categoryInd, qualityInd] + (theoConsPerMonth[categoryInd, qualityInd] * GameController.instance.generalConfig.consumptionPercentageLeeway - theoConsPerMonth[categoryInd, qualityInd]);

            if (currCons[categoryInd, qualityInd] < leewayLow)
            {
                stat.ConsumptionDemandFactor += GameController.instance.generalConfig.consumptionDemandFactorDecrease;
            }
            else if (currCons[categoryInd, qualityInd] > leewayHigh)
            {
                stat.ConsumptionDemandFactor += GameController.instance.generalConfig.consumptionDemandFactorIncrease;
            }
            else if (stat.ConsumptionDemandFactor > 1.0)
            {
                stat.ConsumptionDemandFactor = GameController.instance.generalConfig.consumptionDemandFactorDefault;
            }
            else if (stat.ConsumptionDemandFactor < 1.0)
            {
                stat.ConsumptionDemandFactor = GameController.instance.generalConfig.consumptionDemandFactorDefault;
            }
        }
    }

    /// <summary>
    /// Same expected-so-far figure as CalculateConsumeDemandFactor, but it works per category
    /// profile and skips qualities without need. Here under-consumption adds
    /// consumptionDemandFactorIncrease, whereas CalculateConsumeDemandFactor adds the Decrease
    /// value in that case.
    /// </summary>
    private void CalculateConsumeDemandFactorOLD()
    {
        GoodCategoryProfile[] levelprofiles = GameController.instance.levelProfilesPerGood[market.level];
        foreach (GoodCategoryProfile categoryLevelProfile in levelprofiles)
        {
            if (categoryLevelProfile.category == goodCategory.none)
            {
                continue;
            }
            List<goodId> goods = GameController.instance.goodCategories[categoryLevelProfile.category];

            int months = needFulfillmentPercentages[categoryLevelProfile.category].noLockDuration + 1;


            GoodCategoryPercentage catPercentage = needFulfillmentPercentages[categoryLevelProfile.category];
            for (int i = 0; i < 4; i++)
            {
                if (!catPercentage.hasNeed[i]) continue;

                float theoConsPerMonth = theoreticalConsumptionThisPeriod[(int)categoryLevelProfile.category, i] / (CATEGORY_LOCKING_DURATION * 3);
                float theoreticalConsumption = months * theoConsPerMonth;
                float realConsumption = realConsumptionThisPeriod[(int)categoryLevelProfile.category, i];

                float consumptionRatio = realConsumption / theoreticalConsumption; // <1 means too little was consumed

                foreach (goodId id in goods)
                {
                    if ((int)GameController.instance.mBaseGoods[id].mQuality == i)
                    {
                        GoodStatisticData stat = statistics[id].GetDataForCurrentCyle();
                        stat.currentConsumptionAmountAccum = realConsumption;
                        stat.expectedConsumptionAmountAccum = theoreticalConsumption;
                        if (realConsumption < theoreticalConsumption)
                        {
                            stat.ConsumptionDemandFactor += GameController.instance.generalConfig.consumptionDemandFactorIncrease;
                        }
                        if (realConsumption > theoreticalConsumption)
                        {
                            stat.ConsumptionDemandFactor += GameController.instance.generalConfig.consumptionDemandFactorDecrease;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each good it records the amount on the market and draws a random price factor between
    /// the configured bounds, both inclusive for float Random.Range. It sets the exotic factor from
    /// whether the good is known, and the most-needed factor. The supply factor is only adjusted
    /// once a previous cycle exists.
    /// </summary>
    private void DoAdditionalStatistics()
    {
        foreach (KeyValuePair<goodId, MarketGood> keyvalue in market.stocklist)
        {
            int count = keyvalue.Value.count;
            GoodStatisticData stat = statistics[keyvalue.Key].GetDataForCurrentCyle();

            stat.amountOnMarket = count;

            GeneralConfig cfg = GameController.instance.generalConfig;

            float randomPriceFactor = UnityEngine.Random.Range(GameController.instance.generalConfig.randomPriceFactorMin, GameController.instance.generalConfig.randomPriceFactorMax);
            stat.randomPriceFactor = randomPriceFactor;

            if (GameController.instance.IsGoodKnownInTown(keyvalue.Key, town))
            {
                stat.exoticFactor = cfg.notExoticFactor;
            }
            else
            {
                stat.exoticFactor = cfg.exoticGooodFactor;
            }

            if (mostNeededGood == keyvalue.Key)
            {
                stat.mostNeededFactor = cfg.mostNeededGoodFactorPrice;
            }
            else
            {
                stat.mostNeededFactor = 1f;
            }
            statistics[keyvalue.Key].GetDataForCurrentCyle().amountOnMarket = count;

            try
            {
                if (statistics[keyvalue.Key].GetDataForCurrentCyle() != null && statistics[keyvalue.Key].GetDataForPreviousCyle() != null)
                {
                    int numMonthsForAverage = GameController.instance.generalConfig.numMonthsForAverage;
                    GoodStatisticData avg = statistics[keyvalue.Key].GetCumulatedDataForLastTimePeriod(numMonthsForAverage);

                    // The average stock picks one band step, from min supply up to extreme.
                    // Current stock above avgMarketAmountMax or highMarketAmountMax then adds a
                    // second decrease. For example, a good averaging and currently holding above
                    // highMarketAmountMax gets the extreme decrease twice.
                    if ((avg.amountOnMarket / numMonthsForAverage) < GameController.instance.generalConfig.minMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.minMarketSupplyFactorIncrease;
                    }
                    else if ((avg.amountOnMarket / numMonthsForAverage) < GameController.instance.generalConfig.lowMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.lowMarketSupplyFactorIncrease;
                    }
                    else if ((avg.amountOnMarket / numMonthsForAverage) < GameController.instance.generalConfig.avgMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.avgMarketSupplyFactorIncrease;
                    }
                    else if ((avg.amountOnMarket / numMonthsForAverage) < GameController.instance.generalConfig.highMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.highMarketSupplyFactorDecrease;
                    }
                    else
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.extremeMarketSupplyFactorDecrease;
                    }

                    if (statistics[keyvalue.Key].GetDataForCurrentCyle().amountOnMarket > GameController.instance.generalConfig.highMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.extremeMarketSupplyFactorDecrease;
                    }
                    else if (statistics[keyvalue.Key].GetDataForCurrentCyle().amountOnMarket > GameController.instance.generalConfig.avgMarketAmountMax)
                    {
                        statistics[keyvalue.Key].GetDataForCurrentCyle().MarketSupplyFactor += GameController.instance.generalConfig.highMarketSupplyFactorDecrease;
                    }
                }
            }
            catch
            {
                Debug.Log("Cought thing");
            }
        }

    }

    /// <summary>
    /// End products reset to the default each month. For other goods the current factor is compared
    /// with its running average: above it adds productionDemandFactorIncrease and below it adds
    /// productionDemandFactorDecrease. Equal leaves it unchanged, and so does a first month without
    /// a previous cycle.
    /// </summary>
    private void CheckProductionDemandFactor()
    {
        foreach (KeyValuePair<goodId, GoodStatistics> goodStat in statistics)
        {
            if (GameController.instance.mBaseGoods[goodStat.Key].isEndProduct)
            {
                statistics[goodStat.Key].GetDataForCurrentCyle().ProductionDemandFactor
                = GameController.instance.generalConfig.productionDemandFactorDefault;

                continue;
            }

            if (statistics[goodStat.Key].GetDataForPreviousCyle() != null
                && statistics[goodStat.Key].GetDataForCurrentCyle() != null)
            {
                int numMonthsForAverage = GameController.instance.generalConfig.numMonthsForAverage;
                GoodStatisticData avg = goodStat.Value.GetCumulatedDataForLastTimePeriod(numMonthsForAverage);

                if (statistics[goodStat.Key].GetDataForCurrentCyle().ProductionDemandFactor > avg.ProductionDemandFactor / numMonthsForAverage)
                {
                    statistics[goodStat.Key].GetDataForCurrentCyle().ProductionDemandFactor += 
                        GameController.instance.generalConfig.productionDemandFactorIncrease;
                }
                else if (statistics[goodStat.Key].GetDataForCurrentCyle().ProductionDemandFactor < avg.ProductionDemandFactor / numMonthsForAverage)
                {
                    statistics[goodStat.Key].GetDataForCurrentCyle().ProductionDemandFactor += 
                        GameController.instance.generalConfig.productionDemandFactorDecrease;
                }
            }
        }
    }

    /// <summary>
    /// anyUnfullfilled stays true only when no needed quality is below 100. In that case a category
    /// not yet completed adds 1000 population and is marked completed. Qualities at 100 are locked
    /// for the rest of the period. Completed categories reset at once. Others advance
    /// noLockDuration and reset at month 36, where a category with no quality at 100 costs 1000
    /// population.
    /// </summary>
    private void CheckTownLevel()
    {
        int populationChange = 0;
        List<goodCategory> categoriesToBeReset = new List<goodCategory>();

        foreach (KeyValuePair<goodCategory, GoodCategoryPercentage> catPerc in needFulfillmentPercentages)
        {
            if (catPerc.Key == goodCategory.none) continue;
            bool anyUnfullfilled = true;
            bool noneFullfilled = true;
            for (int i = 0; i < catPerc.Value.percentage.Length; i++)
            {
                if (catPerc.Value.hasNeed[i] && catPerc.Value.percentage[i] < 100f)
                {
                    anyUnfullfilled = false;
                }
                else if (catPerc.Value.percentage[i] >= 100)
                {
                    noneFullfilled = false;
                    // Locks the quality until the period ends. For example, noLockDuration 10
                    // gives 36 − 10 − 1 = 25 months.
                    catPerc.Value.lockedDuration[i] = CATEGORY_LOCKING_DURATION * 3 - (catPerc.Value.noLockDuration) - 1;
                }
            }
            if (anyUnfullfilled && !catPerc.Value.completed)
            {
                populationChange += 1000;
                catPerc.Value.completed = true;
            }

            if (catPerc.Value.completed)
            {
                categoriesToBeReset.Add(catPerc.Key);
            }
            else
            {
                catPerc.Value.noLockDuration++;
                if (catPerc.Value.noLockDuration == CATEGORY_LOCKING_DURATION * 3)
                {
                    if (noneFullfilled)
                    {
                        if (market.population > 1000)
                        {
                            populationChange -= 1000;
                        }
                        else
                        {
                            populationChange = 0;
                        }
                    }
                    categoriesToBeReset.Add(catPerc.Key);
                }
            }
        }

        if (populationChange != 0)
        {
            ChangePopulation(populationChange);
        }

        // Resets happen after the loop because replacing dictionary values while enumerating it
        // makes the enumerator throw.
        foreach (goodCategory resetThis in categoriesToBeReset)
        {
            needFulfillmentPercentages[resetThis] = new GoodCategoryPercentage();
            lastLockDurationChange = GameController.instance.gameMonths;
        }
    }

    /// <summary>
    /// Population is clamped to at least 1. The level becomes that of the last townLevel entry
    /// whose minimumPopulation is below the population, so the array is expected in ascending
    /// order. If no entry matches, the level is unchanged. Targets are then recomputed with force,
    /// without clearing consumption so far.
    /// </summary>
    public void ChangePopulation(int change)
    {
        market.population += change;
        if (market.population <= 0)
        {
            market.population = 1;
        }


        for (int i = 0; i < GameController.instance.townLevel.Length; i++)
        {
            if (market.population > GameController.instance.townLevel[i].minimumPopulation)
            {
                market.level = GameController.instance.townLevel[i].level;
            }
        }
        townHexes.CheckForHexField(change > 0);

        GameController.instance.ui.CheckTownMenuForTownDataChange(town);
        CalculateTheoreticalConsumptionForPeriod(true);
    }

    //new way. call this when an event like a shortage event changes the need of a town to a want
    private void ResetLockedCategories()
    {
        // With noLockDuration at 0, the next CalculateTheoreticalConsumptionForPeriod recomputes
        // targets and clears consumption for these three categories. The none category is left as
        // it is.
        needFulfillmentPercentages[goodCategory.nutrition].noLockDuration = 0;
        needFulfillmentPercentages[goodCategory.clothing].noLockDuration = 0;
        needFulfillmentPercentages[goodCategory.utility].noLockDuration = 0;
    }

    private float GetPopulationPriceSensitivityAmount(int index)
    {
        return index < PopulationPriceSensitivity.Length ? PopulationPriceSensitivity[index] : POPULATION_PRICE_SENSITIVITY_MISSING_VALUE;
    }

    /// <summary>
    /// Keeps only a good whose ConsumingRatio over the last 6 cycles beats every earlier one, so
    /// the candidate list holds at most one entry. mostNeededGood changes only if some ratio
    /// exceeds −1.
    /// </summary>
    public void CalculateMostNeededGoodOLD()
    {
        float highestRatio = -1;
        List<KeyValuePair<goodId, GoodStatisticData>> candidates = new List<KeyValuePair<goodId, GoodStatisticData>>();

        highestRatio = -1;
        foreach (KeyValuePair<goodId, GoodStatistics> keyVal in statistics)
        {
            GoodStatisticData last = keyVal.Value.GetCumulatedDataForLastTimePeriod(6, false);
            if (last.ConsumingRatio > highestRatio)
            {
                highestRatio = Mathf.Max(new float[] { last.ConsumingRatio });
                candidates.Clear();
                candidates.Add(new KeyValuePair<goodId, GoodStatisticData>(keyVal.Key, last));
            }
        }

        if (candidates.Count == 1)
        {
            mostNeededGood = candidates[0].Key;
        }
    }

    /// <summary>
    /// Collects every (category, quality) pair, qualities 0 up to the market level's index, sharing
    /// the lowest fulfilment percentage. Ties at 100 are collected too, so all pairs qualify when
    /// everything is met. Among known goods in those pairs it picks the highest
    /// ConsumptionDemandFactor × MarketSupplyFactor × ProductionDemandFactor, and on equal products
    /// the higher base price. For example, nutrition basic at 80 and clothing basic at 80 make both
    /// pairs candidates.
    /// </summary>
    public void CalculateMostNeededGood()
    {
        marketLevel townLevel = town.market.level;
        int maxLevelIndex = (int)townLevel;
        List<CategoryQuality> lowestCategoryPerformance = new List<CategoryQuality>();
        float lowestNeedFulfillment = 100f;

        for (int i = 0; i < 4; i++)
        {
            goodCategory gCategory = (goodCategory)i;
            if (gCategory == goodCategory.none)
            {
                continue;
            }

            GoodCategoryPercentage catPercentages = needFulfillmentPercentages[gCategory];
            for (int q = 0; q <= maxLevelIndex; q++)
            {
                float percentage = catPercentages.percentage[q];
                if (percentage < lowestNeedFulfillment)
                {
                    lowestCategoryPerformance.Clear();
                    lowestCategoryPerformance.Add(new CategoryQuality(gCategory, q));
                    lowestNeedFulfillment = percentage;
                }
                else if (percentage == lowestNeedFulfillment)
                {
                    lowestCategoryPerformance.Add(new CategoryQuality(gCategory, q));
                }
            }
        }

        if (lowestCategoryPerformance.Count > 0)
        {
            goodId mostNeededGoodCandidate = goodId.none;
            float highestDemandRelevantFactor = 0; //the key factors of demand and price: demandFactor and marketSupply
            float highestCandidatePrice = 0;
            foreach (KeyValuePair<goodId, GoodStatistics> keyVal in statistics)
            {
                if (!GameController.instance.IsGoodKnownInTown(keyVal.Key, town))
                {
                    continue;
                }
                GoodStatisticData last = keyVal.Value.GetDataForCurrentCyle();
                Good candidate = GameController.instance.mBaseGoods[keyVal.Key];

                if (lowestCategoryPerformance.Contains(new CategoryQuality(candidate.category, candidate.mQuality)))
                {
                    float currentDemandRelevantFactor = last.ConsumptionDemandFactor * last.MarketSupplyFactor * last.ProductionDemandFactor;
                    if (currentDemandRelevantFactor > highestDemandRelevantFactor)
                    {
                        mostNeededGoodCandidate = keyVal.Key;
                        highestDemandRelevantFactor = currentDemandRelevantFactor;
                        highestCandidatePrice = candidate.mBasePrice;
                    }
                    // Runs after the first check, so a good that just became the leader never
                    // replaces itself. Only a later good with an equal product and a higher base
                    // price wins the tie.
                    if (currentDemandRelevantFactor == highestDemandRelevantFactor && candidate.mBasePrice > highestCandidatePrice)
                    {
                        mostNeededGoodCandidate = keyVal.Key;
                        highestDemandRelevantFactor = currentDemandRelevantFactor;
                        highestCandidatePrice = candidate.mBasePrice;
                    }
                }
            }

            mostNeededGood = mostNeededGoodCandidate;
            statistics[mostNeededGood].GetDataForCurrentCyle().wasMostNeededGood = true;
        }
        else
        {
            Debug.Log(town.townID + " didn't need ANY items in GetMostNeededGood!");

            // Same selection as above, but over every known good without the category filter.
            goodId mostNeededGoodCandidate = goodId.none;
            float highestDemandRelevantFactor = 0; //the key factors of demand and price: demandFactor and marketSupply
            float highestCandidatePrice = 0;
            foreach (KeyValuePair<goodId, GoodStatistics> keyVal in statistics)
            {
                if (!GameController.instance.IsGoodKnownInTown(keyVal.Key, town))
                {
                    continue;
                }
                GoodStatisticData last = keyVal.Value.GetDataForCurrentCyle();
                Good candidate = GameController.instance.mBaseGoods[keyVal.Key];
                {
                    float currentDemandRelevantFactor = last.ConsumptionDemandFactor * last.MarketSupplyFactor * last.ProductionDemandFactor;
                    if (currentDemandRelevantFactor > highestDemandRelevantFactor)
                    {
                        mostNeededGoodCandidate = keyVal.Key;
                        highestDemandRelevantFactor = currentDemandRelevantFactor;
                        highestCandidatePrice = candidate.mBasePrice;
                    }
                    if (currentDemandRelevantFactor == highestDemandRelevantFactor && candidate.mBasePrice > highestCandidatePrice)
                    {
                        mostNeededGoodCandidate = keyVal.Key;
                        highestDemandRelevantFactor = currentDemandRelevantFactor;
                        highestCandidatePrice = candidate.mBasePrice;
                    }
                }
            }

            mostNeededGood = mostNeededGoodCandidate;
            statistics[mostNeededGood].GetDataForCurrentCyle().wasMostNeededGood = true;
        }
    }

    /// <summary>
    /// Maps the market level to the highest quality index to inspect. It picks a random pair among
    /// those with the lowest percentage, then a random known good of that pair. If no pair
    /// qualifies, it picks a random known basic good of nutrition, clothing or utility.
    /// </summary>
    public void CalculateMostNeededGoodALSOOLD()
    {
        int minIndex = 0;
        switch (town.market.level)
        {
            case marketLevel.outpost:
                minIndex = 0;
                break;
            case marketLevel.colony:
                minIndex = 1;
                break;
            case marketLevel.town:
                minIndex = 2;
                break;
            case marketLevel.bigtown:
                minIndex = 3;
                break;
            default:
                minIndex = 0;
                break;
        }

        List<CategoryQuality> candidates = new List<CategoryQuality>();
        float currentLowest = 100;

        foreach (goodCategory i in Enum.GetValues(typeof(goodCategory)))
        {
            if (i == goodCategory.none)
            {
                continue;
            }
            GoodCategoryPercentage catPercentages = needFulfillmentPercentages[i];

            for (int q = 0; q <= minIndex; q++)
            {
                float perc = catPercentages.percentage[q];
                if (perc < currentLowest)
                {
                    candidates.Clear();
                    candidates.Add(new CategoryQuality(i, q));
                    currentLowest = perc;
                }
                else if (perc == currentLowest)
                {
                    candidates.Add(new CategoryQuality(i, q));
                }
            }
        }

        if (candidates.Count == 0)
        {
            //choose one of the lowest quality, if everything is ok
            List<goodId> possibilities = new List<goodId>();
            List<KeyValuePair<goodId, GoodStatisticData>> candidateStuff = new List<KeyValuePair<goodId, GoodStatisticData>>();

            foreach (KeyValuePair<goodId, GoodStatistics> keyval in statistics)
            {
                Good candidate = GameController.instance.mBaseGoods[keyval.Key];
                if (candidate.category == goodCategory.clothing || candidate.category == goodCategory.nutrition || candidate.category == goodCategory.utility)
                {
                    if ((int)candidate.mQuality == 0 && GameController.instance.IsGoodKnownInTown(keyval.Key, town))
                    {
                        possibilities.Add(keyval.Key);
                    }
                }
            }
            if (possibilities.Count == 0)
            {
                //should not happen...
                Debug.LogError("THIS SHHOULD NOT HAPPEN!! -Dev");
                return;
            }
            int randomIndex = UnityEngine.Random.Range(0, possibilities.Count);
            mostNeededGood = possibilities[randomIndex];
        }
        else
        {
            int randomIndex = UnityEngine.Random.Range(0, candidates.Count);
            CategoryQuality randomCatQuality = candidates[randomIndex];
            List<goodId> possibilities = new List<goodId>();
            List<KeyValuePair<goodId, GoodStatisticData>> candidateStuff = new List<KeyValuePair<goodId, GoodStatisticData>>();
            foreach (KeyValuePair<goodId, GoodStatistics> keyval in statistics)
            {
                Good candidate = GameController.instance.mBaseGoods[keyval.Key];
                if (candidate.category == randomCatQuality.category && candidate.mQuality == randomCatQuality.quality && GameController.instance.IsGoodKnownInTown(keyval.Key, town))
                {
                    possibilities.Add(keyval.Key);
                }
            }
            if (possibilities.Count == 0)
            {
                //should not happen...
                Debug.LogError("THIS SHOULD NOT HAPPEN EITHER!! -Dev");
                return;
            }
            int randomIndex2 = UnityEngine.Random.Range(0, possibilities.Count);
            mostNeededGood = possibilities[randomIndex2];
        }

    }

    /// <summary>
    /// When loading, not writing, it subscribes the monthly and daily handlers that Init otherwise
    /// subscribes.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);

        if (!serializer.IsWriting())
        {
            GameController.instance.nextMonthHandler += SimulateStep;
            GameController.instance.nextDayHandler += OnNextDay;
        }
    }

    #region DebugFunctions

    /// <summary>
    /// The header shows month = gameMonths % 12 and year = gameMonths / 12 + 1. For example, 50
    /// gives month id 2 of year 5. Goods with nonzero consumed, processed or produced totals over
    /// the last 3 cycles are logged one by one.
    /// </summary>
    public void DebugOutputSimulation()
    {
        statisticString = town.townID + "  ";
        int id = GameController.instance.gameMonths % CATEGORY_LOCKING_DURATION;
        statisticString += LocalizationManager.instance.GetLocalizedValue("id_month_" + id) + "  ";
        statisticString += ((GameController.instance.gameMonths / CATEGORY_LOCKING_DURATION) + 1).ToString() + ". " + "\n";

        statisticString += "name / consumed / processed / produced \n";
        foreach (KeyValuePair<goodId, GoodStatistics> goodStat in statistics)
        {
            GoodStatisticData stat = goodStat.Value.GetCumulatedDataForLastTimePeriod(3);
            if (stat.consumed != 0 || stat.processed != 0 || stat.produced != 0)
            {
                statisticString = goodStat.Key + "(" + GameController.instance.mBaseGoods[goodStat.Key].mGoodNameID + ")" + " / " + stat.consumed + " / " + stat.processed + " / " + stat.produced + " " + "\n";

                Debug.Log(statisticString);
            }
        }
        percentageString = town.townID + "\n";
        percentageString += "\n \n Need Fullfilment Percentages \n";

        foreach(KeyValuePair<goodCategory, GoodCategoryPercentage> percentages in needFulfillmentPercentages)
        {
            percentageString = string.Empty;

            if (percentages.Value.hasNeed[0])
            {
                percentageString += "Basic: " + percentages.Value.percentage[0] + " % erfüllt \n";
            }
            else
            {
                percentageString += "Basic: kein Bedarf -> 100% \n";
            }

            percentageString = string.Empty;
            if (percentages.Value.hasNeed[1])
            {
                percentageString += "Plain: " + percentages.Value.percentage[1] + " % erfüllt \n";
            }
            else
            {
                percentageString += "Plain: kein Bedarf -> 100% \n";
            }

            percentageString = string.Empty;
            if (percentages.Value.hasNeed[2])
            {
                percentageString += "Noble: " + percentages.Value.percentage[2] + " % erfüllt \n";
            }
            else
            {
                percentageString += "Noble: kein Bedarf -> 100% \n";
            }

            percentageString = string.Empty;

            if (percentages.Value.hasNeed[3])
            {
                percentageString += "Luxury: " + percentages.Value.percentage[3] + " % erfüllt \n";
            }
            else
            {
                percentageString += "Luxury: kein Bedarf -> 100% \n";
            }
        }
    }

    private void DebugOutputPriceDevelopment(MarketGood mg)
    {
        // cycleMessage labels at most three cycles, current, last and the one before, so the data
        // list must not be longer.
        var dataForPrice = statistics[(goodId)mg.mGoodID].GetDataForLastTimePeriod(3, false);
        string debugMessage = "Preisentwicklung (Buy/Sell) in " + town.name + " für " + GameController.instance.mBaseGoods[(goodId)mg.mGoodID].mGoodNameID + " der letzten drei Zyklen (falls vorhanden): ";

        string[] cycleMessage = { "Aktuell: ", " Letzte: ", " Vorletzte: " };
        for (int i = 0; i < dataForPrice.Count; i++)
        {
            debugMessage += cycleMessage[i] + dataForPrice[i].buyPrice + "/" + dataForPrice[i].sellPrice;
        }

        Debug.Log(debugMessage);
    }

    /// <summary>
    /// Builds one text block of prices, stock and the five price factors per good. Text longer than
    /// 16382 characters is logged whole and then again from index 16300 onward.
    /// </summary>
    public void DebugPrintPriceList()
    {
        string town = "Price List for " + this.town.townID + ":\r\n\r\n";
        foreach (KeyValuePair<goodId, MarketGood> goodAndMarket in market.stocklist)
        {
            MarketGood marketGood = goodAndMarket.Value;
            GoodStatisticData dataOfInterest = statistics[goodAndMarket.Key].GetDataForCurrentCyle();

            string debugMessage = string.Empty;
            debugMessage +=
                "\"" + LocalizationDictionaryHelper.LocalizeGood(goodAndMarket.Key) + "\"" + ", id " + marketGood.mGoodID
                    + ", BasePrice: " + GameController.instance.mBaseGoods[goodAndMarket.Key].mBasePrice + "\r\n"
                + "Buy: " + marketGood.localBuyPrice.ToString("0.00") + " Sell: " + marketGood.localSellPrice.ToString("0.00") + " Amount: " + marketGood.count + "\r\n"
                + "Factors: Total: " + dataOfInterest.MarketSupplyFactor * dataOfInterest.ConsumptionDemandFactor * dataOfInterest.ProductionDemandFactor * dataOfInterest.randomPriceFactor * dataOfInterest.exoticFactor
                    + " Market: " + dataOfInterest.MarketSupplyFactor + " Consume: " + dataOfInterest.ConsumptionDemandFactor
                    + " Production: " + dataOfInterest.ProductionDemandFactor + " Exotic: " + dataOfInterest.exoticFactor
                    + " Random: " + dataOfInterest.randomPriceFactor + "\r\n";

            town = town + debugMessage + "\r\n";
        }

        town += "List complete\r\n";
        if (town.Length > 16382)
        {
            Debug.Log(town);
            Debug.Log("cont. : \r\n" + town.Substring(16300));
        }
        else
        {
            Debug.Log(town);
        }
    }

    public string GetConsumptionPeriodText()
    {
        // Without a recorded reset it estimates the start as gameMonths − noLockDuration of
        // nutrition. For example, 50 − 14 = 36.
        if (lastLockDurationChange == 0)
        {
            lastLockDurationChange = GameController.instance.gameMonths + ((CATEGORY_LOCKING_DURATION*3) - needFulfillmentPercentages[goodCategory.nutrition].noLockDuration) - CATEGORY_LOCKING_DURATION*3;
        }

        // Trace with start 36 and gameMonths 50. The start is month 0 of year 4 and the end, 36 +
        // 36 = 72, is month 0 of year 7. The current month uses gameMonths − 1 = 49, so month 1 of
        // year 5.
        int startingMonthID = lastLockDurationChange % CATEGORY_LOCKING_DURATION;
        int startingActualPeriodNumber = (lastLockDurationChange / CATEGORY_LOCKING_DURATION) + 1;
        int endingMonthID = (lastLockDurationChange + CATEGORY_LOCKING_DURATION*3) % CATEGORY_LOCKING_DURATION;
        int endingActualPeriodNumber = ((lastLockDurationChange + CATEGORY_LOCKING_DURATION*3) / CATEGORY_LOCKING_DURATION) + 1;
        int currentMonthID = (GameController.instance.gameMonths - 1) % CATEGORY_LOCKING_DURATION;
        int currentPeriodNumber = ((GameController.instance.gameMonths - 1) / CATEGORY_LOCKING_DURATION) + 1;

        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();

        dict.AddKeyForValue(startingActualPeriodNumber,
            index: 0);
        dict.AddKeyForString(
            LocalizationManager.instance.GetLocalizedValue("id_month_abbrev_" + startingMonthID),
            index: 0);
        dict.AddKeyForValue(endingActualPeriodNumber,
            index: 1);

        dict.AddKeyForString(
            LocalizationManager.instance.GetLocalizedValue("id_month_abbrev_" + endingMonthID),
            index: 1);
        dict.AddKeyForValue(currentPeriodNumber,
            index: 2);
        dict.AddKeyForString(
            LocalizationManager.instance.GetLocalizedValue("id_month_abbrev_" + currentMonthID),
            index: 2);
        return dict.Replace("id_tut_population_consumption_title");
    }

    public string GetCoveredUntilText(goodCategory category)
    {
        // The end month is gameMonths + 36 − noLockDuration, or plain gameMonths when
        // noLockDuration is 0. Trace with gameMonths 50 and noLockDuration 14: 72 % 12 − 1 = −1
        // becomes month 11, and year 72 / 12 + 1 = 7 drops to 6. With noLockDuration 0: 50 % 12 −
        // 1 = 1 of year 5.
        int lateLock = needFulfillmentPercentages[category].noLockDuration != 0 ? (CATEGORY_LOCKING_DURATION*3) : 0;
        int endingMonthID = ((GameController.instance.gameMonths + lateLock) - needFulfillmentPercentages[category].noLockDuration) % CATEGORY_LOCKING_DURATION - 1;
        int endingActualPeriodNumber = ((GameController.instance.gameMonths + lateLock) - needFulfillmentPercentages[category].noLockDuration) / CATEGORY_LOCKING_DURATION + 1;
        if (endingMonthID < 0)
        {
            endingMonthID = 11;
            endingActualPeriodNumber--;
        }

        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();

        dict.AddKeyForValue(endingActualPeriodNumber,
            index: 0);
        dict.AddKeyForString(
            LocalizationManager.instance.GetLocalizedValue("id_month_abbrev_" + endingMonthID),
            index: 0);
        return dict.Replace("id_ui_population_covered_until");
    }
    #endregion
}
