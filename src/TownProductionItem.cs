/*
 * Shows one row for a production building and one of its chains: up to three input goods with
 * counts, one output good, cost and profit tooltips, and markers for running, unprofitable or
 * inactive chains. As a town list row it is set up through SetProductionBuilding and
 * ShowActiveProduction, and its arrows page through ChangeProductionIndex. As an entry in a chain
 * selection it is set up through ShowProductionChain, where the index can also mean no production
 * (-1) or automatic production (-2). Every path ends in SetData, which reads the current town and
 * player from GameController; the callers then partly hide or override its output.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownProductionItem : MonoBehaviour
{
    public Image productionIcon;

    public Image goodIcon1;
    public Image goodIcon2;
    public Image goodIcon3;

    public Text goodCount1;
    public Text goodCount2;
    public Text goodCount3;

    public Text et1;
    public Text et2;

    public Image outputGoodIcon1;
    public Text outputGoodCount1;

    public StyledButton editButton;
    public StyledButton viewButton;


    public GameObject separator1;
    public GameObject separator2;

    /// <summary>
    /// Index of the running chain in goodsToProduce, or -1 when nothing runs; browsing skips this
    /// index.
    /// </summary>
    private int activeProduction;
    private int productionChainIndex;
    /// <summary>
    /// True when the shown chain is the running one; it spins the cogs and suppresses the
    /// unprofitable marker.
    /// </summary>
    private bool activeMode;

    public GameObject arrowLeft;
    public GameObject arrowRight;
    public GameObject inactiveText;

    public RectTransform cog1;
    public RectTransform cog2;

    public RectTransform productionNotProfitable;

    public GameObject doneTick;
    public GameObject doneTickNoProduction;
    public Toggle activeToggle;

    public GameObject noProductionTextInChainSelection;
    public GameObject automaticProductionTextInChainSelection;


    public ProductionData currentChainData;
    public bool isAutomaticProduction;

    ProductionBuilding currentBuilding;

    public void Update()
    {
        // The cogs spin at 45 degrees per second in opposite directions. Unscaled time keeps the
        // speed independent of game speed, while a time scale of zero stops them.
        if (activeMode && cog1.gameObject.activeInHierarchy && Time.timeScale!=0.0f)
        {
            cog1.Rotate(0, 0, 45*Time.unscaledDeltaTime);
            cog2.Rotate(0, 0, -45 * Time.unscaledDeltaTime);
        }
    }

    public void SetProductionBuilding(ProductionBuilding building, bool showActive)
    {
        // Row mode hides the selection-only toggle and text, then lets ShowActiveProduction choose
        // which chain to display.
        noProductionTextInChainSelection.gameObject.SetActive(false);

        currentBuilding = building;
        activeToggle.gameObject.SetActive(false);

        ShowActiveProduction(showActive);
    }

    /// <summary>
    /// index picks a chain in goodsToProduce, or is -1 for the no-production entry and -2 for the
    /// automatic-production entry. The toggle starts off and is switched on only for the entry that
    /// matches the building's current choice.
    /// </summary>
    public void ShowProductionChain(ProductionBuilding building, int index, bool canBeSelected)
    {
        activeToggle.gameObject.SetActive(canBeSelected);
        activeToggle.isOn = false;

        noProductionTextInChainSelection.gameObject.SetActive(false);
        currentBuilding = building;
        isAutomaticProduction = false;
        if (index >= 0)
        {
            // Compared by reference with the running chain; this decides the done tick and the
            // spinning cogs in SetData.
            activeMode = building.goodsToProduce[index] == building.CurrentProductionData;
            SetData(building.goodsToProduce[index]);
            // With forced production, the entry whose chain equals IntendedProductionData shows
            // its toggle on, even when that chain is not the one running now.
            if (canBeSelected && currentBuilding.IsProductionForced() && currentBuilding.IntendedProductionData == building.goodsToProduce[index])
            {
                activeToggle.gameObject.SetActive(true);
                activeToggle.isOn = true;
            }
            
        }
        else if (index == -1)
        {
            noProductionTextInChainSelection.gameObject.SetActive(true);
            SetData(null);
            // SetData has already cleared the ticks, so this tick is shown again only when the
            // building currently produces nothing.
            doneTickNoProduction.SetActive(currentBuilding.CurrentProductionData == null);
            if (canBeSelected && currentBuilding.IsProductionForced() && currentBuilding.IntendedProductionData == null)
            {
                activeToggle.gameObject.SetActive(true);
                activeToggle.isOn = true;
            }
        }
        else if (index == -2)
        {
            isAutomaticProduction = true;
            automaticProductionTextInChainSelection.gameObject.SetActive(true);
            SetData(null);
            // The automatic entry is marked as chosen when the player cannot select at all, or
            // when the building's production is not forced.
            if (!canBeSelected)
            {
                activeToggle.gameObject.SetActive(true);
                activeToggle.isOn = true;
            }
            else if (!currentBuilding.IsProductionForced())
            {
                activeToggle.gameObject.SetActive(true);
                activeToggle.isOn = true;
            }
        }
        // These parts belong to the list row only, so they are hidden after SetData, which turns
        // on the edit or view button.
        productionIcon.gameObject.SetActive(false);
        arrowLeft.SetActive(false);
        arrowRight.SetActive(false);
        inactiveText.SetActive(false);

        editButton.gameObject.SetActive(false);
        viewButton.gameObject.SetActive(false);

        separator1.SetActive(false);
        separator2.SetActive(false);
        // Disabling the Toggle component blocks clicks but keeps the toggle visible with its
        // state.
        activeToggle.enabled = canBeSelected;
        // Restores the done tick that SetData switched off, so only the running chain's entry
        // shows it.
        doneTick.SetActive(activeMode);
        cog1.gameObject.SetActive(false);
        cog2.gameObject.SetActive(false);
    }

    public void SetProductionIndex(int _index)
    {
        productionChainIndex = _index;
    }

    /// <summary>
    /// Steps the browsed chain with wrap-around while skipping the running one. Example with four
    /// chains and chain 1 running: from 0 with diff +1 the index becomes 1, hits the running chain,
    /// recurses with +1 and lands on 2. From 0 with diff -1 it becomes -1, is reset to 3, and 3 % 4
    /// stays 3. A diff of 0 that hits the running chain moves forward.
    /// </summary>
    public void ChangeProductionIndex(int diff)
    {
        productionChainIndex = productionChainIndex + diff;
        if (productionChainIndex < 0)
        {
            // Negative indices jump to the last chain, which covers steps of -1; the modulo then
            // wraps steps past the end back to 0.
            productionChainIndex = currentBuilding.goodsToProduce.Count-1;
        }
        productionChainIndex %= currentBuilding.goodsToProduce.Count;
        // If only the running chain exists, this recursion never ends; ShowActiveProduction does
        // not step in that case.
        if(productionChainIndex == activeProduction)
        {
            if (diff < 0)
            {
                ChangeProductionIndex(-1);
            }
            else
            {
                ChangeProductionIndex(1);
            }
        }
        else
        {
            SetData(currentBuilding.goodsToProduce[productionChainIndex]);
        }
    }

    public void ShowActiveProduction(bool active)
    {
        activeMode = active;
        if(currentBuilding.CurrentProductionData != null)
        {
            // IndexOf looks up the building's running chain in its list and gives -1 if it is not
            // there.
            activeProduction = currentBuilding.goodsToProduce.IndexOf(currentBuilding.CurrentProductionData);
        }
        else
        {
            activeProduction = -1;
        }
        bool showData = true;
        arrowLeft.SetActive(false);
        arrowRight.SetActive(false);
        // In active mode the row shows the running chain, or the inactive text if nothing runs.
        if (active)
        {
            if (activeProduction != -1)
            {
                productionChainIndex = activeProduction;
            }
            else
            {
                showData = false;
            }
        }
        else
        {
            productionChainIndex = 0;
            // Browsing skips the running chain, so the arrows need more than minChains chains.
            // With one chain running, three chains leave two alternatives to page through, while
            // two chains leave just one, shown without arrows.
            byte minChains = 1;
            if (activeProduction != -1)
                minChains = 2;
            if(currentBuilding.goodsToProduce.Count > minChains)
            {
                arrowLeft.SetActive(true);
                arrowRight.SetActive(true);
            }
            // ChangeProductionIndex(0) starts at chain 0 and moves forward if that is the running
            // one. It already calls SetData, and the showData branch below repeats that call with
            // the same chain.
            if (currentBuilding.goodsToProduce.Count >= minChains)
                ChangeProductionIndex(0);
            else
                showData = false;

        }
        if(showData)
        {
            SetData(currentBuilding.goodsToProduce[productionChainIndex]);
        }
        else
        {
            SetData(null);
        }
    }

    private void SetData(ProductionData data)
    {
        // Decides whether tooltips include prices and whether the unprofitable marker may appear.
        bool knowsStockAndPrice = GameController.instance.ui.currentTown.KnowsPricesAndStock(GameController.instance.ControlledPlayer);
        editButton.gameObject.SetActive(false);
        viewButton.gameObject.SetActive(false);
        // Only the mayor's family gets the edit button; everyone else gets the view button.
        if (GameController.instance.ui.currentTown.mayor.family == GameController.instance.playerFamily)
        {
            editButton.gameObject.SetActive(true);
        }
        else
        {
            viewButton.gameObject.SetActive(true);
        }
        
        currentChainData = data;
        // All input slots, connectors and ticks are reset first, so a chain with fewer inputs than
        // the previous one leaves no stale icons.
        goodIcon1.gameObject.SetActive(false);
        goodIcon2.gameObject.SetActive(false);
        goodIcon3.gameObject.SetActive(false);
        goodCount1.enabled = false;
        goodCount2.enabled = false;
        goodCount3.enabled = false;
        et1.enabled = false;
        et2.enabled = false;
        doneTick.SetActive(false);

        productionIcon.sprite = GameController.instance.GetIconFromProductionBuilding(currentBuilding.type);
        TooltipTrigger buildingTooltip = productionIcon.GetComponent<TooltipTrigger>();
        buildingTooltip.SetNewKey("id_tooltip_production_" + currentBuilding.type);

        // Without a chain the row shows only the building icon and the inactive text, and returns
        // before any good or profit is read.
        if (data != null)
        {
            outputGoodIcon1.gameObject.SetActive(true);
            inactiveText.SetActive(false);
        }
        else
        {
            outputGoodIcon1.gameObject.SetActive(false);
            inactiveText.SetActive(true);
            productionNotProfitable.gameObject.SetActive(false);
            return;
        }
        bool openOrCloseChain = false;
        if (activeMode)
        {
            cog1.gameObject.SetActive(true);
            cog2.gameObject.SetActive(true);
            productionNotProfitable.gameObject.SetActive(false);
        }
        else
        {
            cog1.gameObject.SetActive(false);
            cog2.gameObject.SetActive(false);
            // A false result from CalculateCostsAndRevenue marks the chain unprofitable, but only
            // when the player knows the town's prices. The same flag later adds a note to the
            // output tooltip.
            if(!currentBuilding.CalculateCostsAndRevenue(currentChainData, GameController.instance.ui.currentTown) && knowsStockAndPrice)
            {
                productionNotProfitable.gameObject.SetActive(true);
                openOrCloseChain = true;
            }
            else
            {
                productionNotProfitable.gameObject.SetActive(false);
            }
        }
        // Deactivating and reactivating the cogs' parent makes its components run OnDisable and
        // OnEnable again.
        cog1.transform.parent.gameObject.SetActive(false);
        cog1.transform.parent.gameObject.SetActive(true);
        // Any chain other than the running one is drawn in the inactive colour; the running chain
        // uses white icons and the default text colour.
        if (data != currentBuilding.CurrentProductionData)
        {
            Color color = UIStyleConfig.instance.inactiveColor;
            goodIcon1.color = color;
            goodIcon2.color = color;
            goodIcon3.color = color;
            goodCount1.color = color;
            goodCount2.color = color;
            goodCount3.color = color;
            outputGoodIcon1.color = color;
            outputGoodCount1.color = color;
        }
        else
        {
            Color goodCol = UIStyleConfig.instance.defaultTextColor;
            goodIcon1.color = Color.white;
            goodIcon2.color = Color.white;
            goodIcon3.color = Color.white;
            goodCount1.color = goodCol;
            goodCount2.color = goodCol;
            goodCount3.color = goodCol;
            outputGoodIcon1.color = Color.white;
            outputGoodCount1.color = goodCol;
        }
        string currency = string.Empty;
        float costs = 0.0f;

        // Each shown input adds its count times its single-item cost, read at the same position,
        // to costs. For 2 units at 1.50, the tooltip shows the good name, then 2 x 1.50 = 3.00 and
        // the currency.
        if (data.chain.input.Count > 0)
        {
            currency = LocalizationManager.instance.GetLocalizedValue("id_currency");

            goodIcon1.gameObject.SetActive(true);
            goodIcon1.sprite = GameController.instance.GetIconFromGoodId((goodId)data.chain.input[0].id);
            goodCount1.enabled = true;
            goodCount1.text = data.chain.input[0].count.ToString();
            buildingTooltip = goodIcon1.GetComponent<TooltipTrigger>();
            float singleStockCosts = data.costsForSingleItem[0] * data.chain.input[0].count;
            costs += singleStockCosts;
            string buildingTooltipStockCosts;
            if (knowsStockAndPrice == true)
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[0].id].mGoodNameID)
                    + "\r\n" + goodCount1.text + " x " + data.costsForSingleItem[0].ToString("0.00") + " = " + singleStockCosts.ToString("0.00") + " " + currency;
            }
            else
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[0].id].mGoodNameID);
            }
            buildingTooltip.tooltipText = buildingTooltipStockCosts;
        }

        // The second input also enables the first connector text, et1; a third input enables et2.
        // Inputs beyond the third are not shown or costed.
        if (data.chain.input.Count > 1)
        {
            goodIcon2.gameObject.SetActive(true);
            goodIcon2.sprite = GameController.instance.GetIconFromGoodId((goodId)data.chain.input[1].id);
            goodCount2.enabled = true;
            goodCount2.text = data.chain.input[1].count.ToString();
            et1.enabled = true;
            buildingTooltip = goodIcon2.GetComponent<TooltipTrigger>();
            float singleStockCosts = data.costsForSingleItem[1] * data.chain.input[1].count;
            costs += singleStockCosts;
            string buildingTooltipStockCosts;
            if(knowsStockAndPrice == true)
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[1].id].mGoodNameID)
                + "\r\n" + goodCount2.text + " x " + data.costsForSingleItem[1].ToString("0.00") + " = " + singleStockCosts.ToString("0.00") + " " + currency;
            }
            else
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[1].id].mGoodNameID);
            }
            buildingTooltip.tooltipText = buildingTooltipStockCosts;
        }

        if (data.chain.input.Count > 2)
        {
            goodIcon3.gameObject.SetActive(true);
            goodIcon3.sprite = GameController.instance.GetIconFromGoodId((goodId)data.chain.input[2].id);
            goodCount3.enabled = true;
            goodCount3.text = data.chain.input[2].count.ToString();
            et2.enabled = true;

            buildingTooltip = goodIcon3.GetComponent<TooltipTrigger>();
            float singleStockCosts = data.costsForSingleItem[2] * data.chain.input[2].count;
            costs += singleStockCosts;
            string buildingTooltipStockCosts;
            if (knowsStockAndPrice == true)
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[2].id].mGoodNameID)
                   + "\r\n" + goodCount3.text + " x " + data.costsForSingleItem[2].ToString("0.00") + " = " + singleStockCosts.ToString("0.00") + " " + currency;
            }
            else
            {
                buildingTooltipStockCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.input[2].id].mGoodNameID);
            }
            buildingTooltip.tooltipText = buildingTooltipStockCosts;

        }
        // Only the first output is shown, so output must hold at least one entry.
        outputGoodCount1.text = data.chain.output[0].count.ToString();
        outputGoodIcon1.sprite = GameController.instance.GetIconFromGoodId((goodId)data.chain.output[0].id);
        buildingTooltip = outputGoodIcon1.GetComponent<TooltipTrigger>();

        // Profit is output revenue minus the summed input costs: one unit at 10.00 with inputs
        // costing 3.00 gives 7.00.
        float singleOutputCash = data.outputRevenueForSingleItem * data.chain.output[0].count;
        float profit = singleOutputCash - costs;
        string buildingTooltipOutputCosts;
        if (knowsStockAndPrice == true)
        {

            buildingTooltipOutputCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.output[0].id].mGoodNameID)
                    + "\r\n" + outputGoodCount1.text + " x " + data.outputRevenueForSingleItem.ToString("0.00") + " = " + singleOutputCash.ToString("0.00") + " " + currency
                    + "\r\n" + LocalizationManager.instance.GetLocalizedValue("id_tooltip_production_chain_end_profit") + profit.ToString("0.00") + " " + currency;
        }
        else
        {
            buildingTooltipOutputCosts = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[(goodId)data.chain.output[0].id].mGoodNameID);
        }
        buildingTooltip.tooltipText = buildingTooltipOutputCosts;

        if (knowsStockAndPrice)
        {
            // Only a browsed chain with a profit of zero or less gets the not-profitable note; the
            // running chain never does.
            if (!activeMode && profit <= 0)
            {
                buildingTooltip.tooltipText += "\n" + LocalizationManager.instance.GetLocalizedValue("id_tooltip_production_notprofitable");
            }
            // Set above only outside active mode, when CalculateCostsAndRevenue returned false and
            // prices are known.
            if (openOrCloseChain)
            {
                buildingTooltip.tooltipText += "\n" + LocalizationManager.instance.GetLocalizedValue("id_tooltip_not_enough_resources");
            }
        }
    }

    public void OnEditButtonClicked()
    {
        // Opens the production building window for this row's building in the town the UI
        // currently shows.
        GameController.instance.ui.productionBuildingWindowController.ShowForBuilding(currentBuilding, GameController.instance.ui.currentTown);
    }
}
