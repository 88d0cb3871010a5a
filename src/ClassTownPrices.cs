/*
 * Keeps, per good and per town, the latest buy price seen when docking there, and averages these
 * into a known price. UpdateGoodData fills a dictionary keyed by good and then by town. Each later
 * visit overwrites that town's entry. GetAverageKnownPrice reads the entries back and skips towns
 * that have a council mayor, taking those towns' live market price instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class KnownGoodHistoricPriceData : SerializableNoMonoBehaviour
{
	public KnownGoodHistoricPriceData()
	{ }
	
	public KnownGoodHistoricPriceData(Town _dockingTown, DateTime _dockingDate, float _price)
	{
		this.dockingTown = _dockingTown;
		this.dockingDate = _dockingDate;
		this.price = _price;
	}
	
	public Town dockingTown;
	public DateTime dockingDate;
	public float price;
}

[Serializable]
public class KnownGoodHistoricStatistics : SerializableNoMonoBehaviour
{
	/// <summary>
	/// Outer key is the good and inner key the town; each pair holds one entry, the last one
	/// recorded.
	/// </summary>
	private Dictionary<goodId, Dictionary<Town, KnownGoodHistoricPriceData>> goodTownStatistics;
	
	public KnownGoodHistoricStatistics()
	{	
		goodTownStatistics = new Dictionary<goodId, Dictionary<Town, KnownGoodHistoricPriceData>>();
	}
	
	/// <summary>
	/// The inner dictionary is created on the first price for a good. For a known good and town the
	/// stored object is changed in place, so only the latest date and price survive.
	/// </summary>
	public void UpdateGoodData(goodId goodID, Town town, DateTime dockingDate, float price)
	{
		Dictionary<Town, KnownGoodHistoricPriceData> townStatistics;
		if(!goodTownStatistics.TryGetValue(goodID, out townStatistics))
		{
			townStatistics = new Dictionary<Town, KnownGoodHistoricPriceData>();
			townStatistics.Add(town, new KnownGoodHistoricPriceData(town, dockingDate, price));
			goodTownStatistics.Add(goodID, townStatistics);
		}
		else
		{
			KnownGoodHistoricPriceData goodStatistics;
			if(!townStatistics.TryGetValue(town, out goodStatistics))
			{
				townStatistics.Add(town, new KnownGoodHistoricPriceData(town, dockingDate, price));
			}
			else
			{
				goodStatistics.dockingDate = dockingDate;
				goodStatistics.price = price;
			}
		}
	}
	
	public void UpdateGoodData(Town town, DateTime dockingDate, Dictionary<goodId, MarketGood> market)
	{
		foreach(MarketGood good in market.Values)
		{
			UpdateGoodData((goodId)good.mGoodID, town, dockingDate, good.localBuyPrice);
		}
	}
	
	public float GetAverageKnownPrice(goodId goodID, DateTime now, int daysToGoBack = 180)
	{
		float total = 0;
		int numItems = 0;
		List<Town> towns = GameController.instance.playerFamily.council.GetTownsWithCouncilMayor();
		Dictionary<Town, KnownGoodHistoricPriceData> goodStatistics;
		if(goodTownStatistics.TryGetValue(goodID, out goodStatistics))
		{
			// Subtracting days from DateTime.MinValue would throw, so for that date the cutoff is
			// now itself; otherwise only entries docked after now minus daysToGoBack count.
			DateTime date = now.Date != DateTime.MinValue ? now.AddDays(-daysToGoBack) : now;
			foreach(KnownGoodHistoricPriceData data in goodStatistics.Values)
			{
				// Mayor towns are left out here because their live price is added below, so each
				// town is counted once.
				if(towns.Contains(data.dockingTown))
				{
					continue;
				}
				if(data.dockingDate > date)
				{
					total += data.price;
					numItems++;
				}
			}
		}
		foreach(Town town in towns)
		{
			total += town.market.stocklist[goodID].localBuyPrice;
			numItems++;
		}
		// Example: stored prices 10 and 14 plus one mayor town at 12 give 36 / 3 = 12. With
		// nothing counted, the good's base price is returned.
		return numItems > 0 ? total / numItems : GameController.instance.mBaseGoods[goodID].mBasePrice;
	}
}
