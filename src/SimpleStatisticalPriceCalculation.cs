/*
 * Prices a good by scaling a base price with factors read from one GoodStatistics object. Both
 * public overloads use CalculateFactoredPrice, so buy and sell prices always come out equal. That
 * method multiplies the current cycle's demand, supply, random, exotic and most-needed factors,
 * clamps the product to configured bounds and applies it to the base price. The weighted helpers
 * instead blend up to four recent cycles with fixed weights and signed square roots of their
 * ratios and trends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SimpleStatisticalPriceCalculation : IPriceCalculation
{
    private const float NOT_CONSIDERING_THRESHOLD = 1f;
    private const float VALUE_WHEN_NOT_CONSIDERED = 1f;
    private const int NUM_CYCLES_FOR_PRICE_CALCULATION = 3;

    private GoodStatistics stats;
    /// <summary>
    /// Applied newest cycle first, since the statistics lists run from newest to oldest; the length
    /// also caps how many cycles are read.
    /// </summary>
    private readonly float[] weighFactors = new float[]{ 0.4f, 0.3f, 0.2f, 0.1f };

    public SimpleStatisticalPriceCalculation(GoodStatistics stats_)
    {
        this.stats = stats_;
    }

    public void CalculatePrice(Town town, MarketGood good, out float buyPrice_, out float sellPrice_)
    {
        // The good's current local buy price serves as the base price, and the town is not read.
        CalculatePrice(good.localBuyPrice, out buyPrice_, out sellPrice_);
    }

    public void CalculatePrice(float goodBasePrice, out float buyPrice_, out float sellPrice_)
    {
        buyPrice_ = CalculateFactoredPrice(goodBasePrice);
        
        sellPrice_ = buyPrice_;
    }

    private float CalculateFactoredPrice(float goodBasePrice)
    {
        // Needs at least one recorded cycle, since the product is taken from the last entry.
        GoodStatisticData data = stats.GetDataForCurrentCyle();
        float factor = NOT_CONSIDERING_THRESHOLD 
            * data.ProductionDemandFactor * data.ConsumptionDemandFactor * data.MarketSupplyFactor * data.randomPriceFactor
            * data.exoticFactor * data.mostNeededFactor;

        factor = Mathf.Min(factor, GameController.instance.generalConfig.absoluteMaximumPriceFactor);
        factor = Mathf.Max(factor, GameController.instance.generalConfig.absoluteMinimumPriceFactor);

        // A factor clamped to either bound gets a random multiplier, so the result can lie outside
        // the configured bounds.
        if((factor == GameController.instance.generalConfig.absoluteMaximumPriceFactor) 
            || (factor == GameController.instance.generalConfig.absoluteMinimumPriceFactor))
        {
            factor *= UnityEngine.Random.Range(GameController.instance.generalConfig.randomPriceFactorMin, GameController.instance.generalConfig.randomPriceFactorMax);
        }

        float result = goodBasePrice * factor;

        return result;
    }
    
    private float CalculateWeightedPrice(float goodBasePrice)
    {
        // data[0] is the newest cycle and data[Count - 1] the oldest fetched; at least one cycle
        // is required below.
        List<GoodStatisticData> data = stats.GetDataForLastTimePeriod(weighFactors.Length, false);
        float result = goodBasePrice;
        for(int i = 0; i < data.Count; i++)
        {
            GoodStatisticData cycle = data[i];

            float consumingRatio = ModifyByThreshold(cycle.ConsumingRatio);
            float productionRatio = ModifyByThreshold(cycle.ProductionRatio);

            // Each cycle shifts the price by its buy price times the signed root of consumption
            // minus production, scaled by 1/100 and its weight.
            float consumingRatioFactor = CalculateSqrt(consumingRatio) / 100f;
            float productionRatioFactor = CalculateSqrt(productionRatio) / 100f;
            float factor = consumingRatioFactor - productionRatioFactor;

            result += data[i].buyPrice * factor * this.weighFactors[i];
        }

        // A zero fulfillment ratio is replaced by 0.01 before inverting, avoiding division by
        // zero.
        float factorConsumptionFulfillmentRatio = (1 / (data[data.Count - 1].ConsumptionFulfillmentRatio == 0 ? 0.01f : data[data.Count - 1].ConsumptionFulfillmentRatio))
                                                                                           * GameController.instance.generalConfig.consumptionFulfillmentRatioPriceFactor;

        factorConsumptionFulfillmentRatio = CalculateSqrt(factorConsumptionFulfillmentRatio);

        // Adds the base price times the capped factor, minus the base price, so a factor of 1 adds
        // nothing.
        float priceFactor = ((goodBasePrice * Mathf.Min(factorConsumptionFulfillmentRatio, GameController.instance.generalConfig.maxConsumptionFulfillmentRatioPriceFactor)) - goodBasePrice);

        result += priceFactor;

        float marketSupplyFactor = (data[data.Count - 1].amountOnMarket / 50) * GameController.instance.generalConfig.marketSupplyPriceFactor;

        // With all four cycles present, the result is the mean of two prices, each raised by the
        // signed root of a trend; otherwise it is rounded to two decimals.
        if(data.Count >= weighFactors.Length)
        {
            float productionTendency = CalculateProcessingTendency(data);

            float consumingTendency = CalculateConsumingTendency(data);

            float marketPricePro = result + (result * CalculateSqrt(productionTendency) / 100);

            float marketPriceCons = result + (result * CalculateSqrt(consumingTendency) / 100);

            return (marketPricePro + marketPriceCons) / 2;
        }
        else
            return (float)System.Math.Round(result, 2);


    }

    private float CalculateWeightedBuyPrice()
    {
        List<GoodStatisticData> data = stats.GetDataForLastTimePeriod(weighFactors.Length, false);
        // Count never exceeds the weight count, so this index is Count - 1, the oldest fetched
        // cycle's buy price.
        float result = data[Mathf.Min(this.weighFactors.Length, data.Count) - 1].buyPrice;
        for (int i = 0; i < data.Count; i++)
        {
            GoodStatisticData cycle = data[i];

            float consumingRatio = ModifyByThreshold(cycle.ConsumingRatio);
            float productionRatio = ModifyByThreshold(cycle.ProductionRatio);

            float consumingRatioFactor = CalculateSqrt(consumingRatio) / 100f;
            float productionRatioFactor = CalculateSqrt(productionRatio) / 100f;
            float factor = consumingRatioFactor - productionRatioFactor;

            result += data[i].buyPrice * factor * this.weighFactors[i];
        }

        if (data.Count >= weighFactors.Length)
        {
            float productionTendency = CalculateProcessingTendency(data);

            float consumingTendency = CalculateConsumingTendency(data);


            float marketPricePro = result + (result * CalculateSqrt(productionTendency) / 100);
          
            float marketPriceCons = result + (result * CalculateSqrt(consumingTendency) / 100);

            return (marketPricePro + marketPriceCons) / 2;
        }
        else
        return (float)System.Math.Round(result, 2);

    }

    private float CalculateWeightedSellPrice()
    {
        List<GoodStatisticData> data = stats.GetDataForLastTimePeriod(weighFactors.Length, false);
        // Starts from the oldest fetched cycle's sell price and blends with production and
        // receiving trends instead of processing and consuming ones.
        float result = data[Mathf.Min(this.weighFactors.Length, data.Count) - 1].sellPrice;
        for (int i = 0; i < data.Count; i++)
        {
            GoodStatisticData cycle = data[i];

            float consumingRatio = ModifyByThreshold(cycle.ConsumingRatio);
            float productionRatio = ModifyByThreshold(cycle.ProductionRatio);

            float consumingRatioFactor = CalculateSqrt(consumingRatio) / 100f;
            float productionRatioFactor = CalculateSqrt(productionRatio) / 100f;
            float factor = consumingRatioFactor - productionRatioFactor;

            result += data[i].sellPrice * factor * this.weighFactors[i];
        }

        if (data.Count >= weighFactors.Length)
        {
            float productionTendency = CalculateProductionTendency(data);
            float receivingTendency = CalculateReceivingTendency(data);

            float marketPricePro = result + (result * CalculateSqrt(productionTendency) / 100);
           
            float marketPriceRec = result + (result * CalculateSqrt(receivingTendency) / 100);

            return  (marketPricePro + marketPriceRec) / 2;
        }
        else
            return (float)System.Math.Round(result, 2);
    }

    /// <summary>
    /// The newest value minus the sum of all older ones, divided by the count as integers. Example:
    /// 10, 4, 3, 1 gives 2 / 4 = 0.
    /// </summary>
    private float CalculateProductionTendency(List<GoodStatisticData> statsData_)
    {
        int result = statsData_[0].produced;
        for (int i = 1; i < statsData_.Count; i++)
        {
            result -= statsData_[i].produced;
        }
        return result / statsData_.Count;
    }
    private float CalculateProcessingTendency(List<GoodStatisticData> statsData_)
    {
        int result = statsData_[0].processed;
        for (int i = 1; i < statsData_.Count; i++)
        {
            result -= statsData_[i].processed;
        }
        return result / statsData_.Count;
    }

    private float CalculateConsumingTendency(List<GoodStatisticData> statsData_)
    {
        int result = statsData_[0].consumed;
        for (int i = 1; i < statsData_.Count; i++)
        {
            result -= statsData_[i].consumed;
        }
        return result / statsData_.Count;
    }
    private float CalculateReceivingTendency(List<GoodStatisticData> statsData_)
    {
        int result = statsData_[0].received;
        for (int i = 1; i < statsData_.Count; i++)
        {
            result -= statsData_[i].received;
        }
        return result / statsData_.Count;
    }

    /// <summary>
    /// Signed square root: -9 gives -3, 9 gives 3, 0 gives 0.
    /// </summary>
    private float CalculateSqrt(float f_)
    {
        float factor = Mathf.Sqrt(Mathf.Abs(f_));
        return (f_ > 0 ? factor : -factor);
    }

    private float ModifyByThreshold(float f_)
    {
        if (f_ > NOT_CONSIDERING_THRESHOLD && f_ < NOT_CONSIDERING_THRESHOLD)
            return VALUE_WHEN_NOT_CONSIDERED;

        return f_;
    }
    
}
