/*
 * Gathers monthly trade statistics for the towns a council controls and answers ranked queries
 * about them. OnNextMonth rebuilds two lists: per-good totals summed across valid towns, and
 * per-town shortfalls by category and quality. Each GetGoods query filters the per-good totals by
 * category and quality, sorts by one measure and takes the top or bottom entries through
 * FillReturnList. Initialize must run first, since it sets the owner and creates the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class StrategyTrading : SerializableMonoBehaviour
{
	private BaseCouncil Owner;
	private List<FavouriteGoodsData> goodsData;
	private List<TownNeedsInfo> needsInfo;
	
	public void Initialize(BaseCouncil owner_)
	{
		Owner = owner_;
		goodsData = new List<FavouriteGoodsData>();
		needsInfo = new List<TownNeedsInfo>();
	}

	private List<Town> GetValidTowns()
	{
		// Works on a copy, so removals leave the owner's list intact; iterating backwards keeps
		// RemoveAt from skipping the element after a removed one. Towns with an oversea market are
		// dropped until GameController.instance.americaDiscovered is true.
		List<Town> townsWithCouncilMayor = new List<Town>(Owner.GetTownsWithCouncilMayor());
		for (int i = townsWithCouncilMayor.Count - 1; i >= 0; i--)
		{
			if (townsWithCouncilMayor[i].market.aerea == economicAera.oversea && !GameController.instance.americaDiscovered)
			{
				townsWithCouncilMayor.RemoveAt(i);
			}
		}
		return townsWithCouncilMayor;
	}

	public void OnNextMonth()
	{
		EvaluateCurrentSituation();
	}

	public override void FinalizeSerializationFromSerializer(Serializer serializer)
	{
		base.FinalizeSerializationFromSerializer(serializer);
		// After reading, needsInfo starts empty and is refilled at the next monthly evaluation.
		if (!serializer.IsWriting())
		{
			needsInfo = new List<TownNeedsInfo>();
		}
	}


	private void EvaluateCurrentSituation()
	{
		// Both lists are rebuilt from scratch, so results reflect only the latest evaluation.
		needsInfo = new List<TownNeedsInfo>();
		goodsData = new List<FavouriteGoodsData>();
		List<Town> validTowns = GetValidTowns();
		foreach (Town town in validTowns)
		{
			foreach (KeyValuePair<goodId, GoodStatistics> statsData in town.townSimulation.statistics)
			{
				// The same good in several towns merges into one entry found by linear search;
				// statistics and stock counts add up, while category and quality come from the
				// base good definition.
				GoodStatisticData cumulatedDataForLastTimePeriod = statsData.Value.GetCumulatedDataForLastTimePeriod(6, false);
				FavouriteGoodsData favouriteGoodsData = goodsData.Find((FavouriteGoodsData g) => g.GoodId == statsData.Key);
				if (favouriteGoodsData == null)
				{
					favouriteGoodsData = new FavouriteGoodsData();
					favouriteGoodsData.GoodId = statsData.Key;
					favouriteGoodsData.statsData = new GoodStatisticData();
					goodsData.Add(favouriteGoodsData);
				}
				favouriteGoodsData.statsData += cumulatedDataForLastTimePeriod;
				favouriteGoodsData.count += town.market.stocklist[favouriteGoodsData.GoodId].count;
				favouriteGoodsData.category = GameController.instance.mBaseGoods[favouriteGoodsData.GoodId].category;
				favouriteGoodsData.quality = GameController.instance.mBaseGoods[favouriteGoodsData.GoodId].mQuality;
			}
			foreach (goodCategory category in Enum.GetValues(typeof(goodCategory)))
			{
				foreach (goodQuality quality in Enum.GetValues(typeof(goodQuality)))
				{
					int stockAmount = town.townSimulation.GetStockAmount(category, quality);
					// A category without a fulfilment entry counts as fully met, so it never
					// yields a need.
					float percentage = 100f;
					GoodCategoryPercentage value;
					if (town.townSimulation.needFulfillmentPercentages.TryGetValue(category, out value))
					{
						percentage = value.percentage[(int)quality];
					}
					float consumption = town.townSimulation.GetConsumption(category, quality);
					// Example: fulfilment 60 percent, stock 10 and consumption 15 record a need;
					// with stock 20 the same town records none.
					if (percentage < 75f && stockAmount < consumption)
					{
						needsInfo.Add(new TownNeedsInfo(town, category, quality, stockAmount, percentage, consumption));
					}
				}
			}
		}
	}

	private FavouriteGoodsData GetGoodData(goodId goodId_)
	{
		return goodsData.Find((FavouriteGoodsData g) => g.GoodId == goodId_);
	}

	/// <summary>
	/// Expects list_ sorted ascending; ascending_ takes the first entries in order, otherwise takes
	/// them from the end so the largest come first. Example: counts 1,3,5,7 with num_ 2 give 1,3 or
	/// 7,5. A num_ above the list size is capped; a negative num_ becomes a negative list capacity
	/// and throws.
	/// </summary>
	private List<FavouriteGoodsData> FillReturnList(int num_, bool ascending_, List<FavouriteGoodsData> list_)
	{
		int count = Math.Min(num_, list_.Count);
		List<FavouriteGoodsData> returnList = new List<FavouriteGoodsData>(count);
		if (ascending_)
		{
			for (int index = 0; index < count; ++index)
			{
				returnList.Add(list_[index]);
			}
		}
		else
		{
			for (int index = list_.Count - 1; index >= list_.Count - count; --index)
			{
				returnList.Add(list_[index]);
			}
		}
		return returnList;
	}
	
	public List<FavouriteGoodsData> GetGoodsAmount(int num_, bool ascending_, goodCategory category_, goodQuality quality_)
	{
		// Wraps the single category and quality in arrays for the overload below.
		return GetGoodsAmount(num_, ascending_, new goodCategory[] {category_}, new[] {quality_});
	}

	/// <summary>
	/// A null array skips that filter; goods are ranked by summed stock count.
	/// </summary>
	public List<FavouriteGoodsData> GetGoodsAmount(int num_, bool ascending_, goodCategory[] category_, goodQuality[] quality_)
	{
		return FillReturnList(num_, ascending_,
			goodsData.Where(g => category_ == null || category_.Contains(g.category))
				.Where(g => quality_ == null || quality_.Contains(g.quality))
				.OrderBy(g => g.count)
				.ToList());
	}
	
	public List<FavouriteGoodsData> GetGoodsProduced(int num_, bool ascending_, goodCategory category_, goodQuality quality_)
	{
		return GetGoodsProduced(num_, ascending_, new goodCategory[] {category_}, new[] {quality_});
	}

	/// <summary>
	/// Ranked by units produced in the last evaluation's statistics.
	/// </summary>
	public List<FavouriteGoodsData> GetGoodsProduced(int num_, bool ascending_, goodCategory[] category_, goodQuality[] quality_)
	{
		return FillReturnList(num_, ascending_,
			goodsData.Where(g => category_ == null || category_.Contains(g.category))
				.Where(g => quality_ == null || quality_.Contains(g.quality))
				.OrderBy(g => g.statsData.produced)
				.ToList());
	}
	
	public List<FavouriteGoodsData> GetGoodsProcessed(int num_, bool ascending_, goodCategory category_, goodQuality quality_)
	{
		return GetGoodsProcessed(num_, ascending_, new goodCategory[] {category_}, new []{quality_});
	}

	/// <summary>
	/// Ranked by units processed.
	/// </summary>
	public List<FavouriteGoodsData> GetGoodsProcessed(int num_, bool ascending_, goodCategory[] category_, goodQuality[] quality_)
	{
		return FillReturnList(num_, ascending_,
			goodsData.Where(g => category_ == null || category_.Contains(g.category))
				.Where(g => quality_ == null || quality_.Contains(g.quality))
				.OrderBy(g => g.statsData.processed)
				.ToList());
	}

	public List<FavouriteGoodsData> GetGoodsConsumed(int num_, bool ascending_, goodCategory category_, goodQuality quality_)
	{
		return GetGoodsConsumed(num_, ascending_, new[] {category_}, new[] {quality_});
	}

	/// <summary>
	/// Ranked by units consumed.
	/// </summary>
	public List<FavouriteGoodsData> GetGoodsConsumed(int num_, bool ascending_, goodCategory[] category_, goodQuality[] quality_)
	{
		return FillReturnList(num_, ascending_,
			goodsData.Where(g => category_ == null || category_.Contains(g.category))
				.Where(g => quality_ == null || quality_.Contains(g.quality))
				.OrderBy(g => g.statsData.consumed)
				.ToList());
	}
	
	public List<FavouriteGoodsData> GetGoodsReceived(int num_, bool ascending_, goodCategory category_, goodQuality quality_)
	{
		return GetGoodsReceived(num_, ascending_, new[] {category_}, new[] {quality_});
	}

	/// <summary>
	/// Ranked by units received.
	/// </summary>
	public List<FavouriteGoodsData> GetGoodsReceived(int num_, bool ascending_, goodCategory[] category_, goodQuality[] quality_)
	{
		return FillReturnList(num_, ascending_,
			goodsData.Where(g => category_ == null || category_.Contains(g.category))
				.Where(g => quality_ == null || quality_.Contains(g.quality))
				.OrderBy(g => g.statsData.received)
				.ToList());
	}

	/// <summary>
	/// Returns the shortfalls recorded for town_, optionally narrowed by category and quality;
	/// empty until the first evaluation has run.
	/// </summary>
	public List<TownNeedsInfo> GetTownNeedsInfo(Town town_, goodCategory[] category_, goodQuality[] quality_)
	{
		return needsInfo.Where(i => i.town == town_)
			.Where(i => category_ == null || category_.Contains(i.category))
			.Where(i => quality_ == null || quality_.Contains(i.quality))
			.ToList();
	}
}
