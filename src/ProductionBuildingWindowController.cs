/*
 * Shows the production chains of one production building and lets the player pick which one runs.
 * ShowForBuilding stores the building and town before opening, because opening and every update
 * rebuild the item list from them. Each rebuild destroys the old items, creates new ones and joins
 * their toggles into one group. Any toggle change marks a choice as pending and shows the apply
 * button, and a confirmation popup then leads to ApplyChanges, which hands the selection to the
 * building.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ProductionBuildingWindowController : WindowController 
{
    public Image productionIcon;
    public Text titleText;
    public GameObject chainPrefab;
    public Transform chainParent;    
    public StyledButton applyButton;
    public GameObject noMayorWarningText;
    public Text productionDurationText;
    public ToggleGroup toggleGroup;

    private ProductionBuilding currentBuilding;
    private Town currentTown;
    private List<TownProductionItem> itemList = new List<TownProductionItem>();
    private bool choicePending;

    /// <summary>
    /// Use this rather than ShowWindow alone; UpdateProductionChains dereferences currentBuilding
    /// and currentTown.
    /// </summary>
    public void ShowForBuilding(ProductionBuilding building, Town town)
    {
        currentBuilding = building;
        currentTown = town;
        ShowWindow();
    }

    protected override void OnInit()
    {
        
    }

    protected override void OnWindowOpened()
    {   
        UpdateProductionChains();
        applyButton.SetActive(false);
    }

    protected override void OnUpdate()
    {   
        // Keeps the player's unapplied choice while the family still holds the office.
        if (choicePending && currentTown.mayor.family == GameController.instance.playerFamily)
            return;
        UpdateProductionChains();
    }

    protected override void OnWindowClosed()
    {        
    }

    private void UpdateProductionChains()
    {
        // Only a mayor from the player's family can choose production; for any other mayor the
        // warning is shown and the apply button and duration text are hidden.
        bool playerOwned = currentTown.mayor.family == GameController.instance.playerFamily;
        noMayorWarningText.SetActive(!playerOwned);
        applyButton.gameObject.SetActive(playerOwned);
        productionDurationText.gameObject.SetActive(playerOwned);

        // The finished percent appears only while something is being produced; with no current
        // production the duration text is hidden even for the player.
        if(currentBuilding.CurrentProductionData != null)
        {
            LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
            dictionaryHelper.AddKeyForValue(currentBuilding.GetFinishedPercent());
            productionDurationText.text = dictionaryHelper.Replace("id_ui_production_chain_end");
        }
        else
            productionDurationText.gameObject.SetActive(false);
        
        productionIcon.sprite = GameController.instance.GetIconFromProductionBuilding(currentBuilding.type);
        titleText.text = LocalizationManager.instance.GetLocalizedValue("id_tooltip_production_"+ currentBuilding.type);
        
        // Old items are destroyed first so that each periodic update does not pile up duplicate
        // rows.
        foreach (TownProductionItem item in itemList)
        {
            Destroy(item.gameObject);
        }
        itemList.Clear();

        // The indexes -2 and -1 passed to ShowProductionChain mark two extra entries ahead of the
        // goods rows. The -2 entry appears only for the player's mayor, and the -1 entry also
        // appears when nothing is in production.
        if (playerOwned)
        {
            TownProductionItem chainItem = Instantiate(chainPrefab, chainParent).GetComponent<TownProductionItem>();
            itemList.Add(chainItem);
            chainItem.ShowProductionChain(currentBuilding, -2, playerOwned);
        }
        
        if (playerOwned || currentBuilding.CurrentProductionData == null)
        {
            TownProductionItem chainItem = Instantiate(chainPrefab, chainParent).GetComponent<TownProductionItem>();
            itemList.Add(chainItem);
            chainItem.ShowProductionChain(currentBuilding, -1, playerOwned);
        }
        
        // After those, one item is added per entry in goodsToProduce, passing its list index.
        for (int i = 0; i < currentBuilding.goodsToProduce.Count; i++) 
        {
            TownProductionItem chainItem = Instantiate(chainPrefab, chainParent).GetComponent<TownProductionItem>();
            itemList.Add(chainItem);
            chainItem.ShowProductionChain(currentBuilding, i, playerOwned);
        }

        // The rebuilt items hold no unapplied choice.
        choicePending = false;
        // Each foreach iteration has its own item variable, so every listener reports the toggle
        // of its own row.
        foreach(TownProductionItem item in itemList)
        {
            item.activeToggle.group = toggleGroup;
            item.activeToggle.onValueChanged.AddListener(
                (bool a)=> {    ToggleValueChanged( item.activeToggle );
                } );
        }
    }

    /// <summary>
    /// ApplyChanges runs only as the confirmation popup's callback.
    /// </summary>
    public void OnApplyClicked()
    {
        UIPersistentSceneController persistentController = ( (UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller);
        persistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_ui_confirm_production_chain"), ApplyChanges);
    }

    /// <summary>
    /// Any toggle change, on or off, counts as a pending choice.
    /// </summary>
    private void ToggleValueChanged(Toggle change)
    {
        choicePending = true;
        applyButton.SetActive(true);
    }

    private void ApplyChanges()
    {
        choicePending = false;
        applyButton.SetActive(false);

        // Every item whose toggle is on is applied: the automatic entry calls
        // AutoSelectProduction, and any other calls ForceProduction with its chain data.
        foreach (TownProductionItem item in itemList)
        {
            if (item.activeToggle.isOn)
            {
                if (item.isAutomaticProduction)
                {
                    currentBuilding.AutoSelectProduction();
                }
                else
                    currentBuilding.ForceProduction(item.currentChainData);
                    
            }
        }
    }
}
