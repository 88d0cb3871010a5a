/*
 * Simulates one production building in a town. It keeps the chains the building may run and, when
 * a run ends or a choice is pending, picks one by input availability, products already running
 * elsewhere and plague demand. It then buys the inputs and turns them into outputs, which it sells
 * back to the town over several Produce calls. CalculateCostsAndRevenue prices every chain from
 * the town market and decides whether the inputs can be supplied, counting a faction reserve kept
 * in secretGoodStorage; Produce calls it for each chain at every choice. ForceProduction and
 * AutoSelectProduction only set pending ProductionSelection states, and the next Produce call
 * resolves them. Init has to run before AddProduction or Produce, and each choice raises demand
 * statistics for inputs used or lacking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Type of a production building (the class ProductionBuilding below is one building in a town).
/// The names are the ones in productionChains.json, fertilities.json, the prefab name table and the
/// localisation keys "id_tooltip_production_" + name. TownHexes picks the generic workshops at
/// random from the values 9 to 17, so those nine must stay there; the resource buildings of the
/// fertilities are the others.
/// </summary>
public enum productionBuilding
{
    none = 0,
    fishery = 1,
    lumberjack = 2,
    farm = 3,
    hunter = 4,
    mine = 5,
    quarry = 6,
    cattlefarm = 7,
    sheepfarm = 8,
    brewery = 9,
    bakery = 10,
    weaving = 11,
    tailor = 12,
    smithy = 13,
    carpentry = 14,
    pottery = 15,
    ropery = 16,
    apothecary = 17,
    flaxfarm = 18,
    winery = 19,
    plantation = 20,
    tradingpost = 21
}

public class ProductionBuilding : SerializableNoMonoBehaviour
{
    public int hexID;
    /// <summary>
    /// Set for buildings that really produce: such a building waits out pauseMonthsRemaining after
    /// a run before choosing again, and only these count as producers when Produce looks at the
    /// other buildings of the town.
    /// </summary>
    public bool isProduction;
    /// <summary>
    /// Number of Produce calls an idle producing building waits before choosing again; armed only
    /// when the counter is exactly zero at the end of Produce.
    /// </summary>
    const int PRODUCTION_LENGTH = 6;

    /// <summary>
    /// Transitions: ForceProduction sets ForcePending, AutoSelectProduction sets Automatically or
    /// AutomaticallyPending, and Produce turns ForcePending into Forced or ForcedNextMonth and
    /// AutomaticallyPending into Automatically.
    /// </summary>
    public enum ProductionSelection
    {
        Automatically,
        AutomaticallyPending,
        ForcePending,
        Forced,
        ForcedNextMonth  // wird beim start eines Monats gesetzt wenn forcePending gesetzt wurde, aber nicht mehr geklappt hat. Bedeutet, dass "forcePending" auf "forced"
        // gesetzt wird, sobald es wieder geklappt hat.
    }

    public GameObject graphic;

    public productionBuilding type;

    /// <summary>
    /// Units already produced in the running chain, summed over all its outputs; the run counts as
    /// finished once this reaches currentProductionOutput.
    /// </summary>
    int currentProductionAmount;
    /// <summary>
    /// Total output units of the running chain; both counters start at zero, so 0 &gt;= 0 lets the
    /// first Produce call choose a chain.
    /// </summary>
    int currentProductionOutput;

    /// <summary>
    /// Fractional carry per good id for spreading inputs (here) and outputs (next field) over
    /// several calls; it is kept across runs and chains, so leftovers from one run count toward the
    /// next.
    /// </summary>
    private Dictionary<uint, float> partiallyProcessed = new Dictionary<uint, float>();
    private Dictionary<uint, float> partiallyProduced = new Dictionary<uint, float>();

    /// <summary>
    /// Per good, the part of the faction's stock this building may draw on when the town market is
    /// short; refilled in CalculateCostsAndRevenue, capped at twice the chain's need, and reduced
    /// in Produce by what the market purchase could not cover.
    /// </summary>
    private VersionedMember<Dictionary<goodId, int>> secretGoodStorage = new VersionedMember<Dictionary<goodId, int>>(new Dictionary<goodId, int>(), 12);

    /// <summary>
    /// Every chain this building may run; created by Init and appended to by AddProduction.
    /// </summary>
    public List<ProductionData> goodsToProduce;

    /// <summary>
    /// Counts down by one on each Produce call and may go below zero; it only blocks a new choice
    /// while it is positive and the building is a producing one.
    /// </summary>
    private int pauseMonthsRemaining;

    /// <summary>
    /// Progress of the running chain as a whole percentage, e.g. 3 of 4 units gives 75; clamped at
    /// 100, and 0 when no run has a target.
    /// </summary>
    public int GetFinishedPercent()
    {
        if (currentProductionOutput <= 0)
            return 0;

        float percent = (float)currentProductionAmount / (float)currentProductionOutput;
        if (percent > 1f)
            percent = 1f;
        return Mathf.RoundToInt(percent * 100f);
    }

    private ProductionSelection _forcedProduction;  // private da beim Setzen noch aktionen ausgef√ºhrt werdenm√ºssen
    public ProductionSelection forcedProduction
    {
        get { return _forcedProduction; }
    }

    private ProductionData _forcedProductionData; // private da beim Setzen noch aktionen ausgef√ºhrt werdenm√ºssen
    public ProductionData forcedProductionData
    {
        get { return _forcedProductionData; }
    }

    /// <summary>
    /// Only records the wish; the next Produce call keeps the current run if it already is this
    /// chain, otherwise it chooses anew and then tries the forced chain.
    /// </summary>
    public void ForceProduction(ProductionData data)
    {
        _forcedProduction = ProductionSelection.ForcePending;
        _forcedProductionData = data;
    }

    /// <summary>
    /// True for every forced state, pending ones included, so callers see a forced choice before
    /// Produce has applied it.
    /// </summary>
    public bool IsProductionForced()
    {
        if (_forcedProduction == ProductionSelection.ForcePending)
            return true;

        if (_forcedProduction == ProductionSelection.ForcedNextMonth)
        {
            return true;
        }

        if (_forcedProduction == ProductionSelection.Forced)
        {

            return true;
        }
        return false;
    }

    /// <summary>
    /// A force still pending has not yet touched the running chain, so it can drop straight back to
    /// Automatically; from any other state it becomes AutomaticallyPending, so the next Produce
    /// call chooses again while keeping an unfinished run.
    /// </summary>
    public void AutoSelectProduction()
    {
        if (_forcedProduction== ProductionSelection.ForcePending || _forcedProduction ==ProductionSelection.Automatically)
        {
            _forcedProduction = ProductionSelection.Automatically;
        }
        else
        {
            _forcedProduction = ProductionSelection.AutomaticallyPending;
        }
       
    }

    /// <summary>
    /// The chain the building will run once pending choices are applied: the running one in
    /// automatic states, otherwise the forced chain, even before Produce has switched to it.
    /// </summary>
    public ProductionData IntendedProductionData
    {
        get
        {
            if (_forcedProduction == ProductionSelection.Automatically || _forcedProduction== ProductionSelection.AutomaticallyPending)
            {
                return currentProductionData;
            }
            else
            {
                return forcedProductionData;
            }
           
        }
    }
    public ProductionData CurrentProductionData
    {
        get { return currentProductionData; }
    }

    ProductionData currentProductionData;

    public TownSimulation townSimulation;
    /// <summary>
    /// Must be called before AddProduction or Produce; it replaces goodsToProduce with a new empty
    /// list, dropping any chains added before.
    /// </summary>
    public void Init(TownSimulation simulation)
    {
        goodsToProduce = new List<ProductionData>();
        townSimulation = simulation;
    }

    /// <summary>
    /// Prices the new chain at the given town's market, so its profit is known before the first
    /// choice, then refreshes the production window when a UI exists.
    /// </summary>
    public void AddProduction(ProductionChain newChain, Town town)
    {

        ProductionData data = new ProductionData();

        data.chain = newChain;

        CalculateCostsAndRevenue(data, town);
        goodsToProduce.Add(data);
        if (GameController.instance != null && GameController.instance.ui != null)
            GameController.instance.ui.productionBuildingWindowController.UpdateWindow();

    }

    /// <summary>
    /// Checks the building's chains for one that can create the good. The running chain is only
    /// checked when checkActiveChain is set, and all others only when checkInactiveChains is set,
    /// so both flags false or no chains give false.
    /// </summary>
    public bool CanCreateGood(goodId good, bool checkActiveChain, bool checkInactiveChains)
    {
        foreach (var production in goodsToProduce)
        {
            if (production == currentProductionData)
            {
                if (checkActiveChain == false)
                    continue;
            }
            else
            {
                if (checkInactiveChains == false)
                    continue;
            }


            if (production.chain.CanCreateGood(good))
                return true;


        }
        return false;
    }
   

    /// <summary>
    /// Same filter as CanCreateGood, but it asks each chain's CanProcessGood.
    /// </summary>
    public bool CanProcessGood(goodId good, bool checkActiveChain, bool checkInactiveChains)
    {
        foreach (var production in goodsToProduce)
        {
            if (production == currentProductionData)
            {
                if (checkActiveChain == false)
                    continue;
            }
            else
            {
                if (checkInactiveChains == false)
                    continue;
            }

            if (production.chain.CanProcessGood(good))
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Refreshes the prices in data from the town market and returns whether its inputs can be
    /// supplied. The result says nothing about profit, which is left in totalProfit; Produce treats
    /// true as a feasible candidate.
    /// </summary>
    public bool CalculateCostsAndRevenue(ProductionData data, Town town)
    {
        // Slot i belongs to input i, so a chain is expected to have at most three inputs; a fourth
        // would throw IndexOutOfRangeException.
        data.costs = new float[3];
        data.costs[0] = 0;
        data.costs[1] = 0;
        data.costs[2] = 0;
        data.costsForSingleItem = new float[3];
        data.costsForSingleItem[0] = 0;
        data.costsForSingleItem[1] = 0;
        data.costsForSingleItem[2] = 0;
        bool result = true;

        float costs = 0;
        float revenue = 0;
        float revenueForSingleItem = 0;
        for (int i = 0; i < data.chain.input.Count; i++)
        {
            productionGoodIO input = data.chain.input[i];
            // Cost of an input is its local buy price times its count, e.g. 2 units at 5 give 10.
            data.costs[i] = town.market.stocklist[(goodId)input.id].localBuyPrice * input.count;
            data.costsForSingleItem[i] = town.market.stocklist[(goodId)input.id].localBuyPrice;
            costs += data.costs[i];

            // When the market alone is short, the faction's stored goods are copied into
            // secretGoodStorage, capped at twice the need: need 4, market 1 and faction 10 give
            // min(10, 8) = 8, and 8 + 1 >= 4 keeps the chain feasible.
            if (town.market.stocklist[(goodId)input.id].count < input.count)
            {
                int count;
                if (CouncilManager.instance.FactionCouncils[town.Council.GetFaction()].factionGoods.StoredGoods.TryGetValue(input.id, out count))
                    secretGoodStorage.value[(goodId)input.id] = Math.Min(count, input.count * 2);

                // If the faction has no entry this time, an amount left from an earlier call is
                // used; with no entry at all the chain is infeasible.
                if (secretGoodStorage.value.TryGetValue((goodId)input.id, out count))
                {
                    if (count + town.market.stocklist[(goodId)input.id].count < input.count)
                        result = false;
                }
                else
                    result = false;

            }

        }

        foreach (productionGoodIO output in data.chain.output)
        {
            // Any exception for an output, such as a good missing from the stocklist, is only
            // logged, and that output then adds no revenue.
            try
            {
                revenue += town.market.stocklist[(goodId)output.id].localSellPrice * output.count;
                revenueForSingleItem += town.market.stocklist[(goodId)output.id].localSellPrice;
            }
            catch
            {
                Debug.Log(output.id + " missing" + data.chain.productName);
            }
        }


        data.completeOutputRevenue = revenue;
        data.outputRevenueForSingleItem = revenueForSingleItem;
        data.totalProfit = revenue - costs;

        return result;

    }
    /// <summary>
    /// Same profit as CalculateCostsAndRevenue, but it neither writes into data nor touches
    /// secretGoodStorage, so Produce can compare chains after the purchase without changing them.
    /// </summary>
    private float CalculateProfit(ProductionData data, Town town)
    {
        float costs = 0;
        float revenue = 0;

        for (int i = 0; i < data.chain.input.Count; i++)
        {
            productionGoodIO input = data.chain.input[i];
            costs += town.market.stocklist[(goodId)input.id].localBuyPrice * input.count;

        }

        foreach (productionGoodIO output in data.chain.output)
        {
            try
            {
                revenue += town.market.stocklist[(goodId)output.id].localSellPrice * output.count;
            }
            catch
            {
                Debug.Log(output.id + " missing" + data.chain.productName);
            }
        }

        float totalProfit = revenue - costs;
        return totalProfit;
    }

   

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {

        base.FinalizeSerializationFromSerializer(serializer);

    }


    public void Produce(Town town)
    {

        pauseMonthsRemaining--;

        List<ProductionData> currentBestProductions = new List<ProductionData>();
        List<goodId> inputNeeded = new List<goodId>();

        bool calculateProduction = false;
        // Pending automatic choices and forced runs that failed last time always choose again. A
        // pending force only needs a new choice when it names a different chain than the running
        // one; otherwise it becomes Forced at once and the run goes on.
        if(forcedProduction == ProductionSelection.AutomaticallyPending || forcedProduction == ProductionSelection.ForcedNextMonth)
        {
            calculateProduction = true;
        }
       else
        if (forcedProduction == ProductionSelection.ForcePending)
        {
            if (forcedProductionData != CurrentProductionData)
            {
                calculateProduction = true;
            }
            else
                _forcedProduction = ProductionSelection.Forced;

        }
    


        // A new choice happens when the run is complete or a choice is pending; a producing
        // building that completed a run also waits until pauseMonthsRemaining is zero or below.
        if (currentProductionAmount >= currentProductionOutput ||calculateProduction==true)
        {
            if (!isProduction || pauseMonthsRemaining <= 0 || calculateProduction==true)
            {
                // The previous chain is kept in oldCurrentProductionData before clearing, so it can
                // be recognised again inside the loop.
                var oldCurrentProductionData = CurrentProductionData;
                currentProductionData = null;
                bool currentProductionFoundAgain = false;
                // Every chain is repriced here, and only those whose inputs can be supplied become
                // candidates.
                for (int j = 0; j < goodsToProduce.Count; j++)
                {
                    bool accaptable = CalculateCostsAndRevenue(goodsToProduce[j], town);

                    if (accaptable== true)
                    {
                        
                            if (goodsToProduce[j] == oldCurrentProductionData)
                            {
                                currentProductionFoundAgain = true;

                            }
                            currentBestProductions.Add(goodsToProduce[j]);
                        
                    }
                }

                // When switching back to automatic, an unfinished run that is no longer a feasible
                // candidate is still added, so the switch need not throw away its progress.
                if (forcedProduction == ProductionSelection.AutomaticallyPending &&  currentProductionAmount < currentProductionOutput && currentProductionFoundAgain==false && oldCurrentProductionData != null)
                {
                    currentBestProductions.Add(oldCurrentProductionData);
                    
                }

                // Sorted by descending profit. The final automatic pick is random, so the order
                // mainly makes the plague branch take the most profitable medicine chain.
                currentBestProductions.Sort(delegate (ProductionData pd1, ProductionData pd2) {
                    if (pd1.totalProfit > pd2.totalProfit)
                        return -1;
                    else if (pd1.totalProfit < pd2.totalProfit)
                        return 1;
                    return 0;
                });

                //Produce which needed in plage

                if (currentBestProductions.Count > 0)
                {
                    bool plageIsHappening = EventController.instance.IsEventRunning(EventController.EventType.ET_PLAGUE);   //is Plage happening
                    List<ProductionBuilding> homes = new List<ProductionBuilding>();
                    List<string> currentlyproducedGoods = new List<string>();
                    // homes collects producing buildings of the town that can make medicine with
                    // any of their chains. currentlyproducedGoods lists product names running in
                    // producing buildings, which leaves out this one because its chain was cleared
                    // above.
                    foreach (ProductionBuilding productionBuilding in town.townSimulation.productionBuildings)
                    {
                        //find production building which can produce medicine
                        if (plageIsHappening &&
                            productionBuilding.isProduction &&
                            productionBuilding.CanCreateGood(goodId.medicine, true, true))
                        {
                            homes.Add(productionBuilding);
                        }
                        //buildings who are currently producing
                        if (productionBuilding.isProduction &&
                             productionBuilding.currentProductionData != null)
                        {
                            currentlyproducedGoods.Add(productionBuilding.currentProductionData.chain.productName);
                        }

                    }

                    ProductionData productionChainToProduceMedicine = null;
                    List<ProductionData> productionDataAlreadyForChoosing = new List<ProductionData>();
                    foreach (ProductionData productionData in currentBestProductions)
                    {
                        // Only chains with at least one input can be taken as the medicine chain.
                        if (plageIsHappening &&
                            productionChainToProduceMedicine == null &&
                            productionData.chain.input.Count > 0 &&
                            productionData.chain.CanCreateGood(goodId.medicine))
                        {
                            //only save first found production chain which can produce medicine
                            productionChainToProduceMedicine = productionData;

                        }
                        // Candidates whose product already runs elsewhere in the town are
                        // remembered, so they can be avoided below.
                        if (currentlyproducedGoods.Contains(productionData.chain.productName))
                        {
                            productionDataAlreadyForChoosing.Add(productionData);
                        }
                    }


                    if (plageIsHappening)
                        if (productionChainToProduceMedicine != null)
                            if (homes.Contains(this))
                            {
                                // Counts buildings among homes already running a chain named
                                // medicine, stopping at two; the medicine chain is only taken when
                                // fewer than two do so.
                                int plageInterpreter = 0;
                                foreach (ProductionBuilding productionBuilding in homes)
                                {
                                    if (plageInterpreter < 2)     //maximal 2 productionBuilding which can produce medicine can produce medicine at the same time
                                    {
                                        if (productionBuilding.currentProductionData != null)
                                            if (productionBuilding.currentProductionData.chain.productName == "medicine")
                                                plageInterpreter++;
                                    }
                                }
                                 if (plageInterpreter < 2)     //maximal 2 productionBuilding which can produce medicine can produce medicine at the same time               
                                       currentProductionData = productionChainToProduceMedicine;                                    
                            }

                    

                    if (currentProductionData == null) {
                        //only produce a different product if there are existing alternative
                        foreach (ProductionData productionData in productionDataAlreadyForChoosing)
                        {
                            currentBestProductions.Remove(productionData);
                        }

                        if (currentBestProductions.Count>0)
                            currentProductionData = currentBestProductions[UnityEngine.Random.Range(0, currentBestProductions.Count)];
                        else
                            if (productionDataAlreadyForChoosing.Count > 0)
                            currentProductionData = productionDataAlreadyForChoosing[UnityEngine.Random.Range(0, productionDataAlreadyForChoosing.Count)];

                       
                    }
                }


                

                // A pending automatic choice is settled here. If it picked the same unfinished
                // run, the method returns at once, so nothing is bought, no statistics change and
                // no output is made on this call.
                if (forcedProduction == ProductionSelection.AutomaticallyPending)
                {
                    _forcedProduction = ProductionSelection.Automatically;
                    if (currentProductionAmount < currentProductionOutput && oldCurrentProductionData == currentProductionData)
                        return;
                }

                // Forced states override the automatic pick. With inputs short, the building stays
                // idle as ForcedNextMonth, which makes the next call try again; otherwise the
                // forced chain runs.
                if (forcedProduction == ProductionSelection.ForcePending || forcedProduction == ProductionSelection.Forced || forcedProduction == ProductionSelection.ForcedNextMonth)
                {
                   

                    // This call also reprices the forced chain and refills its reserve entries
                    // before the check.
                    if (forcedProductionData != null && CalculateCostsAndRevenue(forcedProductionData, town) == false)
                    {
                        //forced production is only possible if enough resources exist

                        currentProductionData = null;
                        _forcedProduction = ProductionSelection.ForcedNextMonth;
                        
                    }
                      else
                    
                    {
                        _forcedProduction = ProductionSelection.Forced;

                        currentProductionData = forcedProductionData;
                    }

                }

                else _forcedProduction = ProductionSelection.Automatically;

                // Starting a run resets the target to the chain's total output, e.g. outputs 3 and
                // 2 give 5, and the produced amount to zero; the run ends by that amount, not by
                // monthsRemaining.
                if (currentProductionData != null)
                {
                    if (isProduction)
                        currentProductionData.monthsTotal = 1;
                    else
                        currentProductionData.monthsTotal = 1;

                    currentProductionData.monthsRemaining = currentProductionData.monthsTotal;

                    currentProductionOutput = 0;
                    foreach (productionGoodIO output in currentProductionData.chain.output)
                    {
                        // The target is replaced by the outputs of the newly selected run.
                        currentProductionOutput += output.count;
                    }
                    currentProductionAmount = 0;

                    foreach (productionGoodIO input in CurrentProductionData.chain.input)
                    {
                        // transport clases(we buy good,only this function is for transportation) It is not BUYING the product, but it is transpurt the goods.
                        TradeInformation trade = town.BuyGood(GameController.instance.SupplyAI, (goodId)input.id, input.count, (List<Individual>)null);

                        // Any shortfall of the purchase is taken from the faction reserve, never
                        // below zero: need 4, got 1 and reserve 8 leave 8 - min(8, 3) = 5.
                        if (trade.count < input.count && secretGoodStorage.value.ContainsKey((goodId)input.id))
                        {
                            secretGoodStorage.value[(goodId)input.id] -= Math.Min(secretGoodStorage.value[(goodId)input.id], input.count - trade.count);
                        }




                        // Each input entry adds once, and starting a run that has inputs ends any
                        // pause.
                        inputNeeded.Add((goodId)input.id);
                        pauseMonthsRemaining = 0;
                        
                    }


                }
                else
                {
                    currentProductionData = null;
                }


                // Inputs lacking on the market for chains more profitable than the chosen one (or
                // than zero when none was chosen) get their demand raised once each, except goods
                // just used; goods used by the new run get their own increase below.
                List<goodId> preventedProfitGoods = new List<goodId>();
                float currentProfit;
                if (currentProductionData == null)
                    currentProfit = 0;
                else
                    currentProfit = CalculateProfit(CurrentProductionData, town);
                for (int i = 0; i < goodsToProduce.Count; i++)
                {
                    float price = CalculateProfit(goodsToProduce[i], town);
                    if (price > currentProfit)
                    {
                        for (int j = 0; j < goodsToProduce[i].chain.input.Count; j++)
                        {
                            if (town.market.stocklist[(goodId)goodsToProduce[i].chain.input[j].id].count < goodsToProduce[i].chain.input[j].count)
                            {
                                if (preventedProfitGoods.Contains((goodId)goodsToProduce[i].chain.input[j].id) == false)
                                    if (inputNeeded.Contains((goodId)goodsToProduce[i].chain.input[j].id) == false)
                                        preventedProfitGoods.Add((goodId)goodsToProduce[i].chain.input[j].id);
                            }
                        }
                    }
                }

                for (int i = 0; i < preventedProfitGoods.Count; i++)
                {
                    var statisticData = townSimulation.statistics[preventedProfitGoods[i]].GetDataForCurrentCyle();
                    statisticData.ProductionDemandFactor += GameController.instance.generalConfig.productionDemandFactorIncrease;
                }

                for (int i = 0; i < inputNeeded.Count; i++)
                {
                    var statisticData2 = townSimulation.statistics[inputNeeded[i]].GetDataForCurrentCyle();
                    statisticData2.ProductionDemandFactor += GameController.instance.generalConfig.productionDemandFactorIncreaseForUsed;

                }

               

                // Refreshes the production window after every choice, even when nothing was
                // selected.
                GameController.instance.ui.productionBuildingWindowController.UpdateWindow();

               
            }
        }





        if (currentProductionData != null)
        {
            currentProductionData.monthsRemaining--;
            // Each call processes and produces about a quarter to a seventh of the chain's
            // amounts, since Random.Range with ints excludes 8.
            int factor = UnityEngine.Random.Range(4, 8);
            foreach (productionGoodIO input in currentProductionData.chain.input)
            {
                // Whole share plus a carried remainder: input 10 with factor 4 gives 2 now and
                // carries 0.5, and a carry of 0.6 becomes 1.1, adding 1 unit and leaving 0.1. The
                // inputs were bought when the run started, so this only feeds statistics.
                int count = input.count / factor;
                 if (partiallyProcessed.ContainsKey(input.id) == false)
                    partiallyProcessed[input.id] = 0;
                partiallyProcessed[input.id] += (float)(input.count % factor) / (float)factor;
                int add = Mathf.FloorToInt(partiallyProcessed[input.id]);
                count += add;
                partiallyProcessed[input.id] -= (float)add;

                var data = townSimulation.statistics[(goodId)input.id].GetDataForCurrentCyle();
                data.processed += count;

            }
            foreach (productionGoodIO output in currentProductionData.chain.output)
            {


                var data = townSimulation.statistics[(goodId)output.id].GetDataForCurrentCyle();
                int count = output.count / factor;
                 if (partiallyProduced.ContainsKey(output.id) == false)
                    partiallyProduced[output.id] = 0;
                partiallyProduced[output.id] += (float)(output.count % factor) / (float)factor;
                int add = Mathf.FloorToInt(partiallyProduced[output.id]);
                count += add;
                partiallyProduced[output.id] -= (float)add;


                // The clamp works on the total of all outputs, so once the target is reached,
                // later outputs get zero.
                if (currentProductionAmount + count > currentProductionOutput)
                    count = currentProductionOutput - currentProductionAmount;

                data.produced += count;
                currentProductionAmount += count;
                // Produced units are sold into the town on each call, not at the end of the run.
                town.SellGood(GameController.instance.SupplyAI, (goodId)output.id, count, (List<Individual>)null, 0f);

                // For goods of this kind a quest is triggered unless a request for the good is
                // already recorded.
                if (GameController.instance.IsAmericanGood((goodId)output.id))
                    if (GameController.instance.nextTimeAmericanGoodRequested != null)
                        if (GameController.instance.nextTimeAmericanGoodRequested.ContainsKey(output.id) == false)
                            GameController.instance.TriggerQuestForAmericanGood((goodId)output.id);
            }
        } 
        // Only an exact zero arms the pause, so a counter already below zero lets an idle
        // producing building try again on the next call.
        if (currentProductionData == null && pauseMonthsRemaining == 0)
            pauseMonthsRemaining = PRODUCTION_LENGTH;


    }

    /// <summary>
    /// Accepts a chain that makes a profit, or a loss smaller than AcceptedLossPercentagFromMoney
    /// of the supply AI's money that keeps the money at or above MaxNegativeMoney: profit -50,
    /// money 1000 and 0.1 give 50 &lt; 100.
    /// </summary>
    private bool AcceptableToProduceGood(ProductionData product, Town town)
    {
        //calculations which prooves if it is acceptable to produce own goods
        //acceptable if:
        //1. product is in profit or
        //2. negative profit is equal to or less than percentage of own money
        //     + production factors at the location is lower than lower border
        
        
        if (product.totalProfit > 0 || (Mathf.Abs(product.totalProfit) < Mathf.Abs(GameController.instance.SupplyAI.Data.Money * GameController.instance.productionGeneralConfig.AcceptedLossPercentagFromMoney) && GameController.instance.SupplyAI.Data.Money + product.totalProfit >= GameController.instance.productionGeneralConfig.MaxNegativeMoney))
        {
            return true;
        }

        // Failing that, a loss is still accepted when an output's need fulfillment for its
        // category and quality lies at or below the lower threshold or at or above the higher one,
        // and the loss is below AcceptedLossPercentageWhenNeeded of the money.
        foreach (productionGoodIO output in product.chain.output)
        {
            goodCategory tempCat = GameController.instance.mBaseGoods[(goodId)output.id].category;
            goodQuality tempQuality = GameController.instance.mBaseGoods[(goodId)output.id].mQuality;
            float percentage = town.townSimulation.needFulfillmentPercentages[tempCat].percentage[(int)tempQuality];

            //only use percentages when it gets acceptable, otherwise item is not produced
            if (percentage <= GameController.instance.productionGeneralConfig.PercentageNeededLowerThanToAcceptLoss || percentage >= GameController.instance.productionGeneralConfig.PercentageNeededHigherThanToAcceptLoss)
            {
                if (Mathf.Abs(product.totalProfit) < Mathf.Abs(GameController.instance.SupplyAI.Data.Money * GameController.instance.productionGeneralConfig.AcceptedLossPercentageWhenNeeded))
                    return true;
            }
        }

        return false;
    }

}
