using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Filter utility class. 
/// </summary>
public class GoodFilter : MonoBehaviour 
{
	// Filter UI menu toggles
	public Toggle[] qualityToggles;
	public Toggle[] categoryToggles;
	public Toggle totalToggle;
	public LocalizedText selectAllText;

	/// <summary>
	/// blockToggles stops UpdateToggleAllFilter while ToggleAllFiltersUI sets every toggle.
	/// inAllToggleUpdate stops ToggleAllFiltersUI while the All toggle is being set. Together they
	/// keep the two handlers from calling each other in a loop.
	/// </summary>
	private bool blockToggles = false;
	private bool inAllToggleUpdate = false;

    //Used for market convoy filtering.
	private List<MarketGoodFilter> marketFilters = new List<MarketGoodFilter>();
    //Used to filter based on quality.
	private List<TradeInfoFilter> tradeFilters = new List<TradeInfoFilter>();


    /// <summary>
    /// Rebuilds the MarketGoodFilters using the UI Toggles for this Filter.
    /// </summary>
    public void RebuildFiltersMarketGood()
	{
		//Rebuild list
		this.marketFilters.Clear();

		//Gather quality filters
		if (qualityToggles.Length >= 4)
		{
			//Gather selected qualities
			List<goodQuality> qualities = new List<goodQuality>();

			// The toggle order is fixed as basic, plain, noble, luxury. With fewer than four
			// toggles, no quality filter is added at all.
			if (qualityToggles[0].isOn)
				qualities.Add(goodQuality.basic);

			if (qualityToggles[1].isOn)
				qualities.Add(goodQuality.plain);

			if (qualityToggles[2].isOn)
				qualities.Add(goodQuality.noble);

			if (qualityToggles[3].isOn)
				qualities.Add(goodQuality.luxury);

			// An empty selection still adds a filter, and that filter rejects every good.
			this.marketFilters.Add(new MGQualityFilter(qualities.ToArray()));
		}

		//Gather category filters
		if (categoryToggles.Length >= 4)
		{
			//Gather selected categories
			List<goodCategory> categories = new List<goodCategory>();

			// The toggle order is fixed as clothing, nutrition, utility, none.
			if (categoryToggles[0].isOn)
				categories.Add(goodCategory.clothing);

			if (categoryToggles[1].isOn)
				categories.Add(goodCategory.nutrition);

			if (categoryToggles[2].isOn)
				categories.Add(goodCategory.utility);

			if (categoryToggles[3].isOn)
				categories.Add(goodCategory.none);

			this.marketFilters.Add(new MGCategoryFilter(categories.ToArray()));
		}


		//Update All toggle
		this.UpdateToggleAllFilter();
	}

	/// <summary>
	/// Builds the filters and saves them to local list.
	/// </summary>
	public void RebuildFiltersTradeInfo()
	{
		//Rebuild list
		this.tradeFilters.Clear();

		//Gather quality filters
		if (qualityToggles.Length >= 4)
		{
			//Gather selected qualities
			List<goodQuality> qualities = new List<goodQuality>();

			// This uses the same toggle-to-value mapping as the market version, so both must
			// change together.
			if (qualityToggles[0].isOn)
				qualities.Add(goodQuality.basic);

			if (qualityToggles[1].isOn)
				qualities.Add(goodQuality.plain);

			if (qualityToggles[2].isOn)
				qualities.Add(goodQuality.noble);

			if (qualityToggles[3].isOn)
				qualities.Add(goodQuality.luxury);

			this.tradeFilters.Add(new TIQualityFilter(qualities.ToArray()));
		}

		//Gather category filters
		if (categoryToggles.Length >= 4)
		{
			//Gather selected categories
			List<goodCategory> categories = new List<goodCategory>();

			if (categoryToggles[0].isOn)
				categories.Add(goodCategory.clothing);

			if (categoryToggles[1].isOn)
				categories.Add(goodCategory.nutrition);

			if (categoryToggles[2].isOn)
				categories.Add(goodCategory.utility);

            if (categoryToggles[3].isOn)
                categories.Add(goodCategory.none);

            this.tradeFilters.Add(new TICategoryFilter(categories.ToArray()));
		}


		//Update All toggle
		this.UpdateToggleAllFilter();
	}

	#region Filter UpdateFilters
	/// <summary>
	/// Sets all toggles to the same value as the toggle All button.
	/// </summary>
	public void ToggleAllFiltersUI()
	{
		if (this.inAllToggleUpdate)
			return;

		// This is set before the toggles change so that each single change does not recount the
		// All state in the middle of the loop.
		this.blockToggles = true;

		foreach (Toggle t in this.qualityToggles)
		{
			t.isOn = this.totalToggle.isOn;
		}

		foreach (Toggle t in this.categoryToggles)
		{
			t.isOn = this.totalToggle.isOn;
		}

		this.blockToggles = false;

        //Update filters, they were blocked.
        RebuildFiltersTradeInfo();
	}

	/// <summary>
	/// Sets the toggle all to off if any filter is off... 
	/// </summary>
	public void UpdateToggleAllFilter()
	{
		if (this.blockToggles)
			return;

		int onCounter = 0;

		foreach (Toggle t in this.qualityToggles)
		{
			if (t.isOn)
				onCounter++;
		}

		foreach (Toggle t in this.categoryToggles)
		{
			if (t.isOn)
				onCounter++;
		}


		//Disable to make sure the toggle change does not set our individual toggles
		this.inAllToggleUpdate = true;
		// The All toggle is on only when every quality and category toggle is on. The label shows
		// what pressing it would do.
		if (onCounter < this.qualityToggles.Length + this.categoryToggles.Length)
		{
			this.selectAllText.SetNewKey("id_ui_select_all");
			this.totalToggle.isOn = false;
		}
		else
		{
			this.selectAllText.SetNewKey("id_ui_deselect_all");
			this.totalToggle.isOn = true;
		}
		this.inAllToggleUpdate = false;
	}

	#endregion
	#region TradeInfo Version
	/// <summary>
	/// Filters TradeInfos into smaller lists
	/// </summary>
	/// <returns>The filtered good, or null.</returns>
	public TradeGood FilterTradeGood(TradeGood tg)
	{
		//Make sure there are any filters
		foreach (TradeInfoFilter filter in this.tradeFilters)
		{
			// The filters chain as AND: every filter must pass the good, and the first null ends
			// the check.
			tg = filter.ApplyFilter(tg);

			//Here we filtered everything out, return null
			if (tg == null)
				return null;
		}

		return tg;
	}
	#endregion
	#region MarketGood Version
	/// <summary>
	/// Filters MarketGoodInfos into smaller lists
	/// </summary>
	/// <returns>The filtered good, or null.</returns>
	public MarketGood FilterMarketGood(MarketGood mg)
	{
		//Filter out any base good that has 0 on locals
		if (mg.count == 0)
			return null;

		//Make sure there are any filters
		foreach (MarketGoodFilter filter in this.marketFilters)
		{
			// Goods with a zero count were already dropped above; the filters then chain as AND.
			mg = filter.ApplyFilter(mg);

			//Here we filtered everything out, return null
			if (mg == null)
				return null;
		}

		return mg;
	}
    #endregion
}

/// <summary>
/// Abstract cilter class.
/// </summary>
public abstract class MarketGoodFilter
{
	public abstract MarketGood ApplyFilter(MarketGood inputFilter);
}

/// <summary>
/// Filters base goods based on quality
/// </summary>
public class MGQualityFilter : MarketGoodFilter
{
	private goodQuality[] qualities;

	public MGQualityFilter(goodQuality[] _qualities)
	{
		this.qualities = _qualities;
	}

	//Returns the input if its a valid type output, null if not.
	public override MarketGood ApplyFilter(MarketGood inputFilter)
	{
        //Check the quality of this base good.
        goodQuality thisQuality = GameController.instance.mBaseGoods[(goodId)inputFilter.mGoodID].mQuality;

		// On a match the same instance is returned, so callers only need to check for null.
		foreach (goodQuality q in this.qualities)
		{
			if (q == thisQuality)
				return inputFilter;
		}

		return null;
	}
}

/// <summary>
/// Filters base goods based on category
/// </summary>
public class MGCategoryFilter : MarketGoodFilter
{
	private goodCategory[] categories;

	public MGCategoryFilter(goodCategory[] _categories)
	{
		this.categories = _categories;
	}

	//Returns the input if its a valid type output, null if not.
	public override MarketGood ApplyFilter(MarketGood inputFilter)
	{
		//Check the category of this base good.
		goodCategory thisCategory = GameController.instance.mBaseGoods[(goodId)inputFilter.mGoodID].category;

		foreach (goodCategory c in this.categories)
		{
			if (c == thisCategory)
				return inputFilter;
		}

		return null;
	}
}

/// <summary>
/// Allows for sorting of base goods.
/// </summary>
public abstract class MarketGoodSorter
{
	protected bool ascending;

	public abstract void ApplySort(List<MarketGood> unsorted);
}

/// <summary>
/// Sorts market goods by count
/// </summary>
public class MGCountSorter: MarketGoodSorter
{
	public MGCountSorter(bool _ascending)
	{
		this.ascending = _ascending;
	}

	//Sorts the goods
	public override void ApplySort(List<MarketGood> unsorted)
	{
		if (ascending)
		{
			// List.Sort is unstable, so goods with equal counts can end up in any order.
			unsorted.Sort((x, y) => x.count.CompareTo(y.count));
		}
		else
		{
			// The lambda parameters are swapped, which reverses the comparison and gives
			// descending order.
			unsorted.Sort((y, x) => x.count.CompareTo(y.count));
		}
	}
}

/// <summary>
/// Sorts market goods by volume
/// </summary>
public class MGVolumeSorter : MarketGoodSorter
{
	public MGVolumeSorter(bool _ascending)
	{
		this.ascending = _ascending;
	}

	//Sorts the goods
	public override void ApplySort(List<MarketGood> unsorted)
	{
		if (ascending)
		{
			// The volume is looked up in the base good table by id on each comparison.
			unsorted.Sort((x, y) => GameController.instance.mBaseGoods[(goodId)x.mGoodID].volume.CompareTo(GameController.instance.mBaseGoods[(goodId)y.mGoodID].volume));
		}
		else
		{
			// The swapped parameters give descending order.
			unsorted.Sort((y, x) => GameController.instance.mBaseGoods[(goodId)x.mGoodID].volume.CompareTo(GameController.instance.mBaseGoods[(goodId)y.mGoodID].volume));
		}
	}
}

/// <summary>
/// Sorts market goods by local buy price
/// </summary>
public class MGPriceSorter : MarketGoodSorter
{
	public MGPriceSorter(bool _ascending)
	{
		this.ascending = _ascending;
	}

	//Sorts the goods
	public override void ApplySort(List<MarketGood> unsorted)
	{
		if (ascending)
		{
			unsorted.Sort((x, y) => x.localBuyPrice.CompareTo(y.localBuyPrice));
		}
		else
		{
			// The swapped parameters give descending order.
			unsorted.Sort((y, x) => x.localBuyPrice.CompareTo(y.localBuyPrice));
		}
	}
}

#region TradeInfo filter version

/// <summary>
/// Abstract cilter class.
/// </summary>
public abstract class TradeInfoFilter
{
	public abstract TradeGood ApplyFilter(TradeGood inputFilter);
}

public class TIPriceFilter : TradeInfoFilter
{
	public override TradeGood ApplyFilter(TradeGood inputFilter)
	{
		// Lets every good through unchanged.
		return inputFilter;
	}
}

/// <summary>
/// Filters base goods based on quality
/// </summary>
public class TIQualityFilter : TradeInfoFilter
{
	private goodQuality[] qualities;

	public TIQualityFilter(goodQuality[] _qualities)
	{
		this.qualities = _qualities;
	}

	//Returns the input if its a valid type output, null if not.
	public override TradeGood ApplyFilter(TradeGood inputFilter)
	{
		//Check the quality of this base good.
		goodQuality thisQuality = GameController.instance.mBaseGoods[inputFilter.goodID].mQuality;

		// On a match the same instance is returned; if no quality matches, the result is null.
		foreach (goodQuality q in this.qualities)
		{
			if (q == thisQuality)
				return inputFilter;
		}

		return null;
	}
}
#endregion
