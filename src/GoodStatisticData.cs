/*
 * Holds one good's statistics for a period: flow counts, consumption accumulators, market and
 * trader totals, price factors, prices and a per-faction pair of trade counts. The + operator
 * merges two records field by field. Read-only properties derive ratios and balances from the
 * counts. Three demand and supply factors can only be set through clamping properties, whose
 * bounds come from GameController.instance.generalConfig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The attribute lets the formatter in the serializers handle this type, including its private
/// factor fields and the dictionary.
/// </summary>
[System.Serializable]
public class GoodStatisticData
{
    public int month;
    public int received;
    public int consumed;
    public int processed;
    public int produced;

    /// <summary>
    /// Float accumulators; ConsumptionFulfillmentRatio divides the first by the second.
    /// </summary>
    public float currentConsumptionAmountAccum;
    public float expectedConsumptionAmountAccum;

    public int amountOnMarket;
    public int demandedConsumption;
    public int demandedProduction;
    public int boughtFromTraders;
    public int soldToTraders;
    /// <summary>
    /// These start at 1.0 without being clamped, and the + operator writes them directly, so only
    /// values passed through the properties are known to lie within the configured range.
    /// </summary>
    private float consumptionDemandFactor = 1.0f;
    private float productionDemandFactor = 1.0f;
    private float marketSupplyFactor = 1.0f;

    public float randomPriceFactor = 1.0f;
    public float exoticFactor = 1.0f;
    public float mostNeededFactor = 1.0f;

    public bool wasMostNeededGood;

    public float buyPrice;
    public float sellPrice;

    public float marketPriceCalculationFactor = 1.0f;

    /// <summary>
    /// Each value is a two-slot array; the + operator adds slot 0 to slot 0 and slot 1 to slot 1.
    /// </summary>
    public Dictionary<factions, int[]> boughtAndSoldByFaction = new Dictionary<factions, int[]>();

    /// <summary>
    /// Sums two records into a new one. Counts, accumulators, factors and prices are all added, so
    /// merging two default records gives factors of 2.0. wasMostNeededGood is OR-ed, and month is
    /// not copied, so the result keeps 0.
    /// </summary>
    public static GoodStatisticData operator +(GoodStatisticData operand1_, GoodStatisticData operand2_)
    {
        GoodStatisticData result = new GoodStatisticData();
        result.received = operand1_.received + operand2_.received;
        result.consumed = operand1_.consumed + operand2_.consumed;
        result.processed = operand1_.processed + operand2_.processed;
        result.produced = operand1_.produced + operand2_.produced;
        result.currentConsumptionAmountAccum = operand1_.currentConsumptionAmountAccum + operand2_.currentConsumptionAmountAccum;
        result.expectedConsumptionAmountAccum = operand1_.expectedConsumptionAmountAccum + operand2_.expectedConsumptionAmountAccum;
        result.amountOnMarket = operand1_.amountOnMarket + operand2_.amountOnMarket;
        result.demandedConsumption = operand1_.demandedConsumption + operand2_.demandedConsumption;
        result.demandedProduction = operand1_.demandedProduction + operand2_.demandedProduction;
        result.boughtFromTraders = operand1_.boughtFromTraders + operand2_.boughtFromTraders;
        result.soldToTraders = operand1_.soldToTraders + operand2_.soldToTraders;
        result.consumptionDemandFactor = operand1_.consumptionDemandFactor + operand2_.consumptionDemandFactor;
        result.productionDemandFactor = operand1_.productionDemandFactor + operand2_.productionDemandFactor;
        result.marketSupplyFactor = operand1_.marketSupplyFactor + operand2_.marketSupplyFactor;
        result.randomPriceFactor = operand1_.randomPriceFactor + operand2_.randomPriceFactor;
        result.exoticFactor = operand1_.exoticFactor + operand2_.exoticFactor;
        result.mostNeededFactor = operand1_.mostNeededFactor + operand2_.mostNeededFactor;
        result.wasMostNeededGood = operand1_.wasMostNeededGood || operand2_.wasMostNeededGood;
        result.buyPrice = operand1_.buyPrice + operand2_.buyPrice;
        result.sellPrice = operand1_.sellPrice + operand2_.sellPrice;
        result.marketPriceCalculationFactor = operand1_.marketPriceCalculationFactor + operand2_.marketPriceCalculationFactor;

        // Fresh arrays are made for every faction, so the result never shares an array with either
        // operand and later edits to it leave the inputs unchanged.
        foreach (var tradeValue in operand1_.boughtAndSoldByFaction)
        {
            result.boughtAndSoldByFaction[tradeValue.Key] = new int[2];
            result.boughtAndSoldByFaction[tradeValue.Key][0] = operand1_.boughtAndSoldByFaction[tradeValue.Key][0];
            result.boughtAndSoldByFaction[tradeValue.Key][1] = operand1_.boughtAndSoldByFaction[tradeValue.Key][1];
        }

        // Factions found only in the second operand get a copy; shared factions are added per
        // slot, e.g. [2,3] and [1,4] give [3,7].
        foreach (var tradeValue in operand2_.boughtAndSoldByFaction)
        {
            if (!result.boughtAndSoldByFaction.ContainsKey(tradeValue.Key))
            {
                result.boughtAndSoldByFaction[tradeValue.Key] = new int[2];
                result.boughtAndSoldByFaction[tradeValue.Key][0] = operand2_.boughtAndSoldByFaction[tradeValue.Key][0];
                result.boughtAndSoldByFaction[tradeValue.Key][1] = operand2_.boughtAndSoldByFaction[tradeValue.Key][1];
            }
            else
            {

                result.boughtAndSoldByFaction[tradeValue.Key][0] += operand2_.boughtAndSoldByFaction[tradeValue.Key][0];
                result.boughtAndSoldByFaction[tradeValue.Key][1] += operand2_.boughtAndSoldByFaction[tradeValue.Key][1];
            }
        }

        return result;
    }

    public float ProductionRatio
    {
        // Max(processed, 1) avoids dividing by zero: produced 6 and processed 0 gives 6.0,
        // produced 6 and processed 4 gives 1.5.
        get { return (float)produced / Mathf.Max(processed, 1); }
    }

    public float ProductionBalance
    {
        // Integer difference converted to float, so it can be negative: produced 3 and processed 5
        // gives -2.
        get { return produced - processed; }
    }

    public float ConsumingRatio
    {
        // Same guard as ProductionRatio: consumed 5 and received 0 gives 5.0.
        get { return (float)consumed / Mathf.Max(received, 1); }
    }

    public float ConsumingBalance
    {
        get { return consumed - received; }
    }

    public float ConsumptionFulfillmentRatio
    {
        get 
        {
            // Only 0/0 gives NaN here; a positive current amount over a zero expected amount gives
            // infinity, which is returned as is.
            float fulfillment = currentConsumptionAmountAccum / expectedConsumptionAmountAccum;
            if (float.IsNaN(fulfillment))
            {
                // With nothing expected and nothing consumed, the ratio counts as fully met.
                fulfillment = 1.0f;
            }
            return fulfillment;
        }
    }

    public float ConsumptionDemandFactor
    {
        get
        {
            return consumptionDemandFactor;
        }
        set
        {
            // Clamps into the configured range, e.g. with bounds 0.5 and 2 an assignment of 3
            // stores 2. GameController.instance must be set before any assignment.
            consumptionDemandFactor = Mathf.Clamp(value, GameController.instance.generalConfig.consumptionDemandFactorMin,GameController.instance.generalConfig.consumptionDemandFactorMax);
        }
    }

    public float ProductionDemandFactor
    {
        get
        {
            return productionDemandFactor;
        }
        set
        {
            productionDemandFactor = Mathf.Clamp(value, GameController.instance.generalConfig.productionDemandFactorMin, GameController.instance.generalConfig.productionDemandFactorMax);
        }
        
    }

    public float MarketSupplyFactor
    {
        get
        {
            return marketSupplyFactor;
        }
        set
        {
            marketSupplyFactor = Mathf.Clamp(value, GameController.instance.generalConfig.marketSupplyFactorMin, GameController.instance.generalConfig.marketSupplyFactorMax);
        }

    }
}
