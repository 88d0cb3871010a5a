/*
 * Decides which town crests and convoy flags show on the map. A town shows if it is in the
 * always-visible set; otherwise its mayor's faction must not be hidden, and, when goods are
 * selected, the town must offer at least one of them. A convoy shows only by its owner's faction.
 * A faction with no entry counts as visible. Town refreshes can run at once or be deferred: a
 * pending flag plus a countdown over CheckForTownUpdate calls merges many requests into one pass
 * over all towns. Each list refresh also updates the status bar's filter icon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapFilter {
    /// <summary>
    /// Selected goods, combined with OR: a town needs only one of them. An empty set means goods do
    /// not filter towns at all.
    /// </summary>
    private HashSet<goodId> goodIdsFilters = new HashSet<goodId>();
    /// <summary>
    /// Only an explicit false hides a faction. Setting a faction back to true keeps its entry,
    /// which the "active" checks ignore.
    /// </summary>
    private Dictionary<factions, bool> townFactionVisibility = new Dictionary<factions, bool>();
    private HashSet<Town> alwaysVisibleTowns = new HashSet<Town>();
    private Dictionary<factions, bool> convoyFactionVisibility = new Dictionary<factions, bool>();
    /// <summary>
    /// Number of CheckForTownUpdate calls left before a deferred refresh runs. Both refresh paths
    /// reset it to 10.
    /// </summary>
    private int numChecksUntilUpdated = 10;

    /// <summary>
    /// These flags choose which sources CheckForTownGoodAvailability accepts as the town having a
    /// good.
    /// </summary>
    public bool filterGoodsOnMarket = true;
    public bool filterGoodsInWarehouse = true;
    public bool filterProducedGoodsInActiveProductionChain = true;
    public bool filterProcessedGoodsInActiveProductionChain = true;

    public bool filterProducedGoodsInInactiveProductionChain = false;
    public bool filterProcessedGoodsInInactiveProductionChain = false;

	/// <summary>
	/// Set by a deferred NotifyTownUpdateNeeded and cleared when a refresh runs.
	/// </summary>
	private bool townUpdatePending;

	public MapFilter() {
		
	}

	/// <summary>
	/// Each category/quality cell is handled on its own. American goods in a cell are added only
	/// when every non-American good in that cell is already selected. For example, a cell holding
	/// selected A, American B and unselected C stops at C, so B is not added. A cell holding only
	/// American goods adds them all.
	/// </summary>
	public void AddAmericanGoodsIfAllOtherGoodsAreSelected() {
		List<Good>[,] separatedGoods = GameController.instance.SeparateGoodsByCategoryAndQuality();

		for (int category = 0; category < separatedGoods.GetLength(0); category++) {
			for (int quality = 0; quality < separatedGoods.GetLength(1); quality++) {
				List<Good> tempAmericanGoodList = new List<Good>();
				bool shouldAddGoods = true;
				foreach (Good good in separatedGoods[category, quality]) {
					if (GameController.instance.IsAmericanGood((goodId)good.mID)) {
						tempAmericanGoodList.Add(good);
					} else if (!IsGoodInFilter((goodId)good.mID)) {
						shouldAddGoods = false;
						break;
					}
				}

				if (shouldAddGoods) {
					foreach (Good americanGood in tempAmericanGoodList) {
						AddGoodToFilter((goodId)americanGood.mID);
					}
				}
			}
		}
	}

	/// <summary>
	/// The checks run in order of priority: always-visible towns override faction hiding and good
	/// filters.
	/// </summary>
	public bool IsTownVisible(Town town) {
		// Always visible towns like there convoy goals
		if (alwaysVisibleTowns.Contains(town)) {
			return true;
		}

		// Test if the faction is visible
		if (!IsTownFactionVisible(town.mayor.faction)) {
			return false;
		}

		// There are no good filters
		if (goodIdsFilters.Count == 0) {
			return true;
		}

		// search for a good filter on the town
		foreach (goodId good in goodIdsFilters) {
			if (CheckForTownGoodAvailability(town, good)) {
				return true;
			}
		}

		return false;
	}

	public bool IsTownFactionVisible(factions faction) {
		if (townFactionVisibility.ContainsKey(faction)) {
			return townFactionVisibility[faction];
		}

		return true;
	}

	/// <summary>
	/// A good that is already selected leaves the set unchanged.
	/// </summary>
	public void AddGoodToFilter(goodId good) {
		if (!goodIdsFilters.Contains(good)) {
			goodIdsFilters.Add(good);
		}
	}

	public void RemoveGoodIdFromFilter(goodId good) {
		goodIdsFilters.Remove(good);
	}

	public bool IsGoodInFilter(goodId good) {
		return goodIdsFilters.Contains(good);
	}

	public void SetTownFactionVisibility(factions faction, bool visible) {
		// The indexer adds the entry or overwrites it. The map is only redrawn after a town update
		// is requested.
		townFactionVisibility[faction] = visible;
	}

	public void AddAlwaysVisibleTown(Town town) {
		if (!alwaysVisibleTowns.Contains(town)) {
			alwaysVisibleTowns.Add(town);
		}
	}

	public void RemoveAlwaysVisibleTown(Town town) {
		alwaysVisibleTowns.Remove(town);
	}

	public void ClearAlwaysVisibleTowns() {
		alwaysVisibleTowns.Clear();
	}

	/// <summary>
	/// None of the Clear methods reapplies filters. The caller must request a refresh afterwards.
	/// </summary>
	public void ClearConvoyFilters() {
		convoyFactionVisibility.Clear();
	}

	public void ClearTownFilters() {
		townFactionVisibility.Clear();
	}

	public void ClearGoodFilters() {
		goodIdsFilters.Clear();
	}

	/// <summary>
	/// Handles one crest only. The status bar icon is updated by ApplyFilterOnTownList, not here.
	/// </summary>
	public void ApplyFilterOnTown(Town town) {
		if (IsTownVisible(town)) {
			town.townCrest.ShowInFilter();
		}
		else {
			town.townCrest.HideInFilter();
		}
	}

	public bool IsConvoyVisible(Convoy convoy) {
		return IsConvoyFactionVisible(convoy.owner.Data.Faction);
	}

	public bool IsConvoyFactionVisible(factions faction) {
		if (convoyFactionVisibility.ContainsKey(faction)) {
			return convoyFactionVisibility[faction];
		}

		return true;
	}

	public void SetConvoyFactionVisibility(factions faction, bool visible) {
		convoyFactionVisibility[faction] = visible;
    }

    /// <summary>
    /// Each convoy is applied first, then the icon is refreshed once for the whole list.
    /// </summary>
    public void ApplyFilterOnConvoyList(List<Convoy> convoys)
    {
        foreach(Convoy convoy in convoys)
        {
            ApplyFilterOnConvoy(convoy);
        }
        UpdateFilterIcon();
    }

    public void ApplyFilterOnConvoy(Convoy convoy) {
		if (IsConvoyVisible(convoy)) {
			convoy.ShowFlag();
		}
		else {
			convoy.HideFlag();
		}
	}

    /// <summary>
    /// The immediate path resets the countdown too, so a later deferred request waits the full 10
    /// checks.
    /// </summary>
    public void NotifyTownUpdateNeeded(bool immediately = false)
    {
		if (immediately) {
			ApplyFilterOnTownList(new List<Town>(TownManager.instance.townIDs.Values));
			townUpdatePending = false;
			numChecksUntilUpdated = 10;
		} else {
			townUpdatePending = true;
		}
	}

	/// <summary>
	/// Example: after one deferred notify, calls 1 to 9 lower the counter from 10 to 1, and call 10
	/// reaches 0 and refreshes. Further notifies in between do not restart the count.
	/// </summary>
	public void CheckForTownUpdate() {
		if (townUpdatePending) {
			numChecksUntilUpdated--;
			if (numChecksUntilUpdated <= 0) {
				ApplyFilterOnTownList(new List<Town>(TownManager.instance.townIDs.Values));
				townUpdatePending = false;
				numChecksUntilUpdated = 10;
			}
		}
	}

	/// <summary>
	/// Active only while some faction is explicitly set to false.
	/// </summary>
	public bool IsConvoyFilterActive() {
		foreach (var visible in convoyFactionVisibility) {
			if (!visible.Value) {
				return true;
			}
		}

		return false;
	}

	public bool IsTownFilterActive() {
		foreach (var visible in townFactionVisibility) {
			if (!visible.Value) {
				return true;
			}
		}

		return false;
	}

	public bool IsGoodFilterActive() {
		return goodIdsFilters.Count > 0;
	}

	public bool IsAnyFilterActive() {
		if (IsGoodFilterActive()) {
			return true;
		}

		if (IsTownFilterActive()) {
			return true;
		}

		if (IsConvoyFilterActive()) {
			return true;
		}

		return false;
	}

	private void UpdateFilterIcon() {
		StatusBar.instance.filterActiveIcon.gameObject.SetActive(IsAnyFilterActive());
	}

	private void ApplyFilterOnTownList(List<Town> towns) {
		foreach (Town town in towns) {
			ApplyFilterOnTown(town);
		}

		UpdateFilterIcon();
	}

	/// <summary>
	/// The production-chain checks need no market knowledge. Market and warehouse stock count only
	/// when the controlled player knows the town's prices and stock.
	/// </summary>
	private bool CheckForTownGoodAvailability(Town t, goodId good) {
		if (t.CanGoodBeCreated(good, filterProducedGoodsInActiveProductionChain, filterProducedGoodsInInactiveProductionChain)) {
			return true;
		}

		if (t.CanGoodBeProcessed(good, filterProcessedGoodsInActiveProductionChain, filterProcessedGoodsInInactiveProductionChain)) {
			return true;
		}

		// The player does not have the relevant information.
		if (!t.KnowsPricesAndStock(GameController.instance.ControlledPlayer)) {
			return false;
		}
		
		// The good must be listed with a count above zero. A listed good with count 0 does not
		// match.
		if (filterGoodsOnMarket && t.market.stocklist.ContainsKey(good) && t.market.stocklist[good].count > 0) {
			return true;
		}

		// Town is controlled by player and he has goods in his warehouse.
		if (filterGoodsInWarehouse && t.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction &&
			t.kontorStorages[GameController.instance.playerFamily].storageRoom.ContainsKey(good) &&
			t.kontorStorages[GameController.instance.playerFamily].storageRoom[good].count > 0) {

			return true;
		}

		return false;
	}
}
