/*
 * Window that lists every good, grouped by category and quality, with a toggle on each row bound
 * to the shared map filter. It also has market, warehouse and production-chain toggles and a reset
 * button for each part of the filter. Opening the window copies the filter state into the toggles,
 * and toggle changes write back into the filter and ask for a town refresh. FillGoodList destroys
 * and rebuilds the goods list on open and on every OnUpdate. filterListItems holds the current
 * rows so UpdateAllToggles can resync them after any one row changes the filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterWindowController : WindowController
{
    public TownFilterToggle[] townFilterToggles;
    public ConvoyFilterToggle[] convoyFilterToggles;

    public Transform goodsScrollViewContent;
    public GameObject goodPrefab;
    public GameObject categoryPrefab;
    public GameObject qualityPrefab;

    public Toggle goodToggleMarket;
    public Toggle goodToggleWarehouse;
    public Toggle producedGoodToggleActiveProductionChain;
    public Toggle producedGoodToggleInactiveProductionChain;
    public Toggle processedGoodToggleActiveProductionChain;
    public Toggle processedGoodToggleInactiveProductionChain;

    public StyledButton resetConvoyFilter;
    public StyledButton resetTownFilter;
    public StyledButton resetGoodsFilter;

    /// <summary>
    /// allGoods holds every spawned row object so the next rebuild can destroy it, and
    /// filterListItems holds those rows' toggle components for resyncing.
    /// </summary>
    private List<GameObject> allGoods = new List<GameObject>();
    private List<IFilterListItemType> filterListItems = new List<IFilterListItemType>();

    /// <summary>
    /// Set while OnWindowOpened assigns the toggles from the filter, so a change handler reacting
    /// to those assignments does not write back.
    /// </summary>
    private bool ignoreToggleUpdates;

    /// <summary>
    /// Is called e.g. when goods are reloaded to update the toggles.
    /// </summary>
    public void UpdateAllToggles()
    {
        // The goods rows call this after editing the filter, so category, quality and single-good
        // toggles all reflect the new filter contents.
        foreach (IFilterListItemType item in filterListItems)
        {
            item.UpdateToggle();
        }

        UpdateResetButtons();
    }

    public void OnGoodFilterToggleChanged()
    {
        if (ignoreToggleUpdates)
            return;

        GameController.instance.ui.mapFilter.filterGoodsOnMarket = goodToggleMarket.isOn;
        GameController.instance.ui.mapFilter.filterGoodsInWarehouse = goodToggleWarehouse.isOn;
        GameController.instance.ui.mapFilter.filterProcessedGoodsInActiveProductionChain = processedGoodToggleActiveProductionChain.isOn;
        GameController.instance.ui.mapFilter.filterProcessedGoodsInInactiveProductionChain = processedGoodToggleInactiveProductionChain.isOn;
        GameController.instance.ui.mapFilter.filterProducedGoodsInActiveProductionChain = producedGoodToggleActiveProductionChain.isOn;
        GameController.instance.ui.mapFilter.filterProducedGoodsInInactiveProductionChain = producedGoodToggleInactiveProductionChain.isOn;

        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
    }

    public void ResetConvoys()
    {
        GameController.instance.ui.mapFilter.ClearConvoyFilters();
        // Convoys are refiltered directly over the full convoy list instead of through the town
        // refresh the other resets use.
        GameController.instance.ui.mapFilter.ApplyFilterOnConvoyList(GameController.instance.allConvoys);
        UpdateAfterReset();
    }

    public void ResetTowns()
    {
        GameController.instance.ui.mapFilter.ClearTownFilters();
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
        UpdateAfterReset();
    }

    public void ResetGoods()
    {
        GameController.instance.ui.mapFilter.ClearGoodFilters();
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
        UpdateAfterReset();
    }

    public void UpdateResetButtons()
    {
        // Each reset button is shown inactive through StyledButton.SetActive(false) while its part
        // of the filter has nothing set, so a click then only plays the inactive-button sound.
        resetConvoyFilter.SetActive(GameController.instance.ui.mapFilter.IsConvoyFilterActive());
        resetTownFilter.SetActive(GameController.instance.ui.mapFilter.IsTownFilterActive());
        resetGoodsFilter.SetActive(GameController.instance.ui.mapFilter.IsGoodFilterActive());
    }

    protected override void OnInit()
    {
    }

    protected override void OnWindowOpened()
    {
        foreach (TownFilterToggle toggle in townFilterToggles)
        {
            toggle.SetToggleValue();
        }

        // Assigning Toggle.isOn raises the toggle's value-changed event, and this flag makes
        // OnGoodFilterToggleChanged return early so the filter is not overwritten with partly
        // restored values.
        ignoreToggleUpdates = true;

        goodToggleMarket.isOn = GameController.instance.ui.mapFilter.filterGoodsOnMarket;
        goodToggleWarehouse.isOn = GameController.instance.ui.mapFilter.filterGoodsInWarehouse;
        processedGoodToggleActiveProductionChain.isOn = GameController.instance.ui.mapFilter.filterProcessedGoodsInActiveProductionChain;
        processedGoodToggleInactiveProductionChain.isOn = GameController.instance.ui.mapFilter.filterProcessedGoodsInInactiveProductionChain;
        producedGoodToggleActiveProductionChain.isOn = GameController.instance.ui.mapFilter.filterProducedGoodsInActiveProductionChain;
        producedGoodToggleInactiveProductionChain.isOn = GameController.instance.ui.mapFilter.filterProducedGoodsInInactiveProductionChain;

        ignoreToggleUpdates = false;

        FillGoodList();
        UpdateResetButtons();
    }

    protected override void OnUpdate()
    {
        // The goods list is rebuilt on every OnUpdate call, so changes such as America being
        // discovered show up.
        FillGoodList();
    }

    protected override void OnWindowClosed()
    {
    }

    /// <summary>
    /// Unlike UpdateAllToggles, this also resyncs the town and convoy toggles, because all three
    /// reset actions share it.
    /// </summary>
    private void UpdateAfterReset()
    {
        foreach (TownFilterToggle toggle in townFilterToggles)
        {
            toggle.SetToggleValue();
        }

        foreach (ConvoyFilterToggle toggle in convoyFilterToggles)
        {
            toggle.SetToggleValue();
        }

        foreach (IFilterListItemType item in filterListItems)
        {
            item.UpdateToggle();
        }

        UpdateResetButtons();
    }

    private void FillGoodList()
    {
        foreach (var good in allGoods)
        {
            Destroy(good);
        }

        allGoods.Clear();
        filterListItems.Clear();

        // Rows of the returned array are categories, columns are qualities, and each cell is a
        // list of goods.
        List<Good>[,] allGoodsToSort = GameController.instance.SeparateGoodsByCategoryAndQuality();

        for (int i = 0; i < allGoodsToSort.GetLength(0); i++)
        {
            GameObject category = Instantiate(categoryPrefab, goodsScrollViewContent);

            // Row index maps to category: 1 is clothing, 2 is utility and 3 is none, while 0 or
            // any other index stays nutrition.
            goodCategory cat = goodCategory.nutrition;
            switch (i)
            {
                case 1:
                    cat = goodCategory.clothing;
                    break;
                case 2:
                    cat = goodCategory.utility;
                    break;
                case 3:
                    cat = goodCategory.none;
                    break;
            }
            // The category item gets the whole array and its row index, so its toggle acts on
            // every quality list in that row.
            category.GetComponent<GoodCategoryFilterItem>().Init(cat, allGoodsToSort, i);
            filterListItems.Add(category.GetComponent<GoodCategoryFilterItem>());
            allGoods.Add(category);

            for (int j = 0; j < allGoodsToSort.GetLength(1); j++)
            {
                // Column index maps the same way: 1 is plain, 2 is noble and 3 is luxury,
                // otherwise basic.
                goodQuality quality = goodQuality.basic;
                switch (j)
                {
                    case 1:
                        quality = goodQuality.plain;
                        break;
                    case 2:
                        quality = goodQuality.noble;
                        break;
                    case 3:
                        quality = goodQuality.luxury;
                        break;
                }

                GameObject qualityGameObject = Instantiate(qualityPrefab, goodsScrollViewContent);
                // The quality item keeps this same list object, so the sort below also reorders
                // its contents, and it acts on every good in the list, including goods skipped for
                // display.
                qualityGameObject.GetComponent<GoodQualityFilterItem>().Init(quality, allGoodsToSort[i, j]);
                filterListItems.Add(qualityGameObject.GetComponent<GoodQualityFilterItem>());
                // Goods are ordered by their localized names, so a good displayed as "Apples"
                // comes before one displayed as "Bread".
                allGoodsToSort[i, j].Sort((x, y) => LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)x.mID].mGoodNameID).CompareTo(LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)y.mID].mGoodNameID)));
                allGoods.Add(qualityGameObject);

                foreach (Good good in allGoodsToSort[i, j])
                {
                    goodId goodid = (goodId)good.mID;
                    // Goods flagged as American get a row only once America is discovered.
                    if (!GameController.instance.IsAmericanGood(goodid) || GameController.instance.americaDiscovered)
                    {
                        GameObject gameObject = Instantiate(goodPrefab, goodsScrollViewContent);
                        gameObject.GetComponent<GoodFilterItem>().Init((goodId)good.mID);
                        filterListItems.Add(gameObject.GetComponent<GoodFilterItem>());
                        allGoods.Add(gameObject);
                    }
                }
            }
        }

    }
}
