/*
 * Prices a good in a town from that town's recorded statistics for the good. The base-price
 * overload returns the base price for both sides. The town overload builds a buy price from three
 * parts: a historical average, a short-term modifier comparing current stock with the previous
 * cycle, and a long-term modifier. The long-term modifier compares stock with the recent average
 * and is adjusted by whether the town processes the good, creates it, or neither. The sell price
 * is that buy price times a random factor, and the long-term modifier is also stored in the
 * current cycle's statistics.
 */
using UnityEngine;
using System.Linq;

public class SimpleMarketPriceCalculation : IPriceCalculation
{
	public SimpleMarketPriceCalculation()
	{
	}
	
	public void CalculatePrice(float goodBasePrice, out float buyPrice_, out float sellPrice_)
	{
		buyPrice_ = goodBasePrice;
        sellPrice_ = buyPrice_;
	}
	
	public void CalculatePrice(Town town, MarketGood good, out float buyPrice_, out float sellPrice_)
	{
        buyPrice_ = CalculateMarketOfferDemandPrice(town, good);

        // The sell price is the buy price scaled by a random factor between the configured
        // borders, so it changes on each call.
        sellPrice_ = buyPrice_ * Random.Range(GameController.instance.generalConfig.randomSellPriceModifierLowBorder, GameController.instance.generalConfig.randomSellPriceModifierHighBorder);
	}
	
	private float CalculateMarketOfferDemandPrice(Town town, MarketGood good)
	{
        int numCyclesToConsider = GameController.instance.generalConfig.numMonthsForAverage;
        bool processing = town.CanGoodBeProcessed((goodId)good.mGoodID, true, true);
        bool creating = town.CanGoodBeCreated((goodId)good.mGoodID, true, true);
        float localBuyPrice = GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
        float productionBalanceAverage = 0;

        // Past cycles only, newest first, at most numMonthsForAverage of them.
        System.Collections.Generic.List<GoodStatisticData> currentMonthsStats = town.townSimulation.statistics[(goodId)good.mGoodID].GetDataForLastTimePeriod(numCyclesToConsider, true);

        foreach (GoodStatisticData data in currentMonthsStats)
		{
            // The base price is the starting value and a cycle with no positive buy price also
            // contributes the base price, so the divisor below is the cycle count plus one.
            // Example: base 10 and past prices 12 and 14 give (10 + 12 + 14) / 3 = 12.
            localBuyPrice += data.buyPrice > 0 ? data.buyPrice : GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
            productionBalanceAverage += data.ProductionBalance;
        }
	
		localBuyPrice /= System.Math.Min(currentMonthsStats.Count, numCyclesToConsider) + 1;
		productionBalanceAverage /= System.Math.Min(currentMonthsStats.Count, numCyclesToConsider) + 1;

		int diffShortTerm = 0;
        float shortTermPriceModifier = 1f;
        // Short-term change is current stock minus the previous cycle's amount on market; with no
        // previous cycle the modifier stays 1.
        if (town.townSimulation.statistics[(goodId)good.mGoodID].GetDataForPreviousCyle() != null)
            {
			diffShortTerm = good.count - town.townSimulation.statistics[(goodId)good.mGoodID].GetDataForPreviousCyle().amountOnMarket;
			
			if (GameController.instance.generalConfig.useShortTermTreshold && Mathf.Abs(diffShortTerm) > GameController.instance.generalConfig.shortTermDifferenceThreshold)
			{
				//Price going high if got reduced in amount and is a necessary good
				if((processing && diffShortTerm < 0) || (creating && diffShortTerm > 0) || (!processing && !creating))
				{
					// Fewer goods than before raise the modifier; for example, a change of -20
					// with weight 0.01 gives 1.2.
					shortTermPriceModifier = 1f - (diffShortTerm * GameController.instance.generalConfig.shortTermWeighFactor);
				}
			}
			else if (!GameController.instance.generalConfig.useShortTermTreshold)
			{
				//Price going high if got reduced in amount and is a necessary good
				shortTermPriceModifier = 1f - (diffShortTerm * GameController.instance.generalConfig.shortTermWeighFactor);
			}
			// The most needed good gets an extra multiplier whenever a previous cycle exists.
			if (town.townSimulation.mostNeededGood == (goodId)good.mGoodID)
			{
				shortTermPriceModifier *= GameController.instance.generalConfig.mostNeededGoodFactorPrice;
			}
		}

        GoodStatisticData currMonthsStatsCumulated = town.townSimulation.statistics[(goodId)good.mGoodID].GetCumulatedDataForLastTimePeriod(numCyclesToConsider, true);
        // The cumulated stock is divided by the configured cycle count even when fewer cycles were
        // summed; the division is between integers.
        int amountOnMarket = currMonthsStatsCumulated.amountOnMarket / numCyclesToConsider;

        int diffLongTerm = good.count - amountOnMarket;

        float longTimePriceModifier = 1f;
		if (GameController.instance.generalConfig.useLongTermTreshold && Mathf.Abs(diffLongTerm) > GameController.instance.generalConfig.longTermDifferenceThreshold)
		{
            // The change is taken relative to the average stock, at least 1. Example: average 100,
            // current 150, weight 0.2 gives 1 - 0.5 * 0.2 = 0.9.
            longTimePriceModifier = 1f - (diffLongTerm / Mathf.Max(1f, amountOnMarket) * GameController.instance.generalConfig.longTermWeighFactor);
		}
		else if (!GameController.instance.generalConfig.useLongTermTreshold)
		{
            longTimePriceModifier = 1f - (diffLongTerm / Mathf.Max(1f, amountOnMarket) * GameController.instance.generalConfig.longTermWeighFactor);
        }
		
		if(processing && creating)
		{
			// When the town both processes and creates the good, the averaged production balance
			// lowers the modifier by its weight.
			longTimePriceModifier -= productionBalanceAverage * GameController.instance.generalConfig.longTermProductionBalanceWeighFactor;
		}
		else if(processing)
		{
			// Random offsets are divided by the base price, so they move cheap goods more than
			// expensive ones; low stock adds fixed increases.
			longTimePriceModifier += Random.Range(GameController.instance.generalConfig.modifierLowBorderProcess, GameController.instance.generalConfig.modifierHighBorderProcess) / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
			if (good.count < GameController.instance.generalConfig.minMarketAmountMax)
				longTimePriceModifier += GameController.instance.generalConfig.minMarketSupplyFactorIncrease;
			else if (good.count < GameController.instance.generalConfig.lowMarketAmountMax)
				longTimePriceModifier += GameController.instance.generalConfig.lowMarketSupplyFactorIncrease;
			longTimePriceModifier += Random.Range(GameController.instance.generalConfig.processModifierLowBorder, GameController.instance.generalConfig.processModifierHighBorder) / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
		}
		else if(creating)
		{
			longTimePriceModifier += Random.Range(GameController.instance.generalConfig.modifierLowBorderCreate, GameController.instance.generalConfig.modifierHighBorderCreate) / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
			// Stock above the configured average or high limits adds the matching configured
			// value.
			if (good.count > GameController.instance.generalConfig.highMarketAmountMax)
				longTimePriceModifier += GameController.instance.generalConfig.extremeMarketSupplyFactorDecrease;
			else if (good.count > GameController.instance.generalConfig.avgMarketAmountMax)
				longTimePriceModifier += GameController.instance.generalConfig.highMarketSupplyFactorDecrease;
			longTimePriceModifier += Random.Range(GameController.instance.generalConfig.createModifierLowBorder, GameController.instance.generalConfig.createModifierHighBorder) / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
		}

        // Stock strictly between the low and average limits adds the same increase in every
        // branch.
        if (good.count > GameController.instance.generalConfig.lowMarketAmountMax && good.count < GameController.instance.generalConfig.avgMarketAmountMax)
		{
			longTimePriceModifier += GameController.instance.generalConfig.avgMarketSupplyFactorIncrease;
		}

		if(!processing && !creating)
		{
			goodCategory category = GameController.instance.mBaseGoods[(goodId)good.mGoodID].category;
			goodQuality quality = GameController.instance.mBaseGoods[(goodId)good.mGoodID].mQuality;
			
			if(category == goodCategory.none)
			{
				longTimePriceModifier += GameController.instance.generalConfig.categoryNoneModifier;
			}
			else
            if (town.townSimulation.needFulfillmentPercentages[category].hasNeed[(int)quality])
            {
				// Compares the fulfillment gain since the previous reading with the gain needed
				// per remaining day to reach 100 within 36 minus noLockDuration. Example: 68 to 70
				// gives 0.02, and the deviation 0.3 over 30 days expects 0.01, so -0.01 is added.
				float percentageIncrease = (town.townSimulation.needFulfillmentPercentages[category].percentage[(int)quality] - town.townSimulation.needFulfillmentPercentagesPrevious[category].percentage[(int)quality]) / 100f;
				
				float currentPercentageDeviation = (100 - town.townSimulation.needFulfillmentPercentages[category].percentage[(int)quality]) / 100f;
				
				int remainingDaysDesiredFullfillment = 36 - town.townSimulation.needFulfillmentPercentages[category].noLockDuration;
				float expectedPercentageIncrease = currentPercentageDeviation / remainingDaysDesiredFullfillment;
				
				float desiredPriceIncreaseOvershoot = expectedPercentageIncrease - percentageIncrease;
				
				longTimePriceModifier += desiredPriceIncreaseOvershoot;
			}
            
			longTimePriceModifier += Random.Range(GameController.instance.generalConfig.normalModifierLowBorder, GameController.instance.generalConfig.normalModifierHighBorder) / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice;
		}

        // Needs at least one recorded cycle for this good.
        town.townSimulation.statistics[(goodId)good.mGoodID].GetDataForCurrentCyle().marketPriceCalculationFactor = longTimePriceModifier;

        // If the averaged price has risen too far above the base price, the stored past buy prices
        // are scaled in place. Because these are the shared history objects, the correction
        // persists into later averages. All modifiers are then reset to 1.
        if (localBuyPrice  / GameController.instance.mBaseGoods[(goodId)good.mGoodID].mBasePrice > GameController.instance.generalConfig.sanityThreshold)
        {
            foreach (GoodStatisticData cs in currentMonthsStats)
            {
                cs.buyPrice *= GameController.instance.generalConfig.sanityCorrectionFactor;
            }
            localBuyPrice *= GameController.instance.generalConfig.sanityCorrectionFactor;
            town.townSimulation.statistics[(goodId)good.mGoodID].GetDataForCurrentCyle().marketPriceCalculationFactor = 1f;
            longTimePriceModifier = 1f;
            shortTermPriceModifier = 1f;
        }

        // Final buy price: averaged price times both modifiers.
        float price = localBuyPrice * longTimePriceModifier * shortTermPriceModifier;
		return price;
	}
}
