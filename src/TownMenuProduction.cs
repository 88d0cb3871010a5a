/*
 * Fills the town window's production tab for one of the town's two fertility slots: the two
 * fertility icons and their tooltips, a scrollable list of production rows, and up to three
 * resource-building icons. Init must run after townMenu and its current town are set. It resets
 * the tab to the first fertility and the running-chain view, then rebuilds. SelectFertility
 * rebuilds only when the choice changes. ToggleProductionList switches every existing row between
 * showing the running chain and browsing alternatives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownMenuProduction : MonoBehaviour
{
    private List<TownProductionItem> productionItems = new List<TownProductionItem>();
    public RectTransform contentParent;
    public GameObject productionItemPrefab;

    public Image fertility1;
    public Image fertility2;

    public Image fertility1Hover;
    public Image fertility2Hover;

    public Image[] resourceBuilding;
    public TooltipTrigger[] resourceTooltips;

    [HideInInspector]
    public TownMenu townMenu;

    public Toggle alternativeChains;

    public LocalizedText chainHeader;

    private bool fertility1Selected = true;

    public void Init()
    {
        fertility1.sprite = GameController.instance.GetIconFromFertility(townMenu.currentTown.GetFertilityFromNr(0));
        fertility2.sprite = GameController.instance.GetIconFromFertility(townMenu.currentTown.GetFertilityFromNr(1));

        fertility1Hover.sprite = GameController.instance.GetHoverIconFromFertility(townMenu.currentTown.GetFertilityFromNr(0));
        fertility2Hover.sprite = GameController.instance.GetHoverIconFromFertility(townMenu.currentTown.GetFertilityFromNr(1));

        // GetComponentsInParent with true also searches inactive objects and starts at the icon
        // itself; indexing [0] throws if no TooltipTrigger exists there or above.
        TooltipTrigger tooltip1 = fertility1.GetComponentsInParent<TooltipTrigger>(true)[0];
        TooltipTrigger tooltip2 = fertility2.GetComponentsInParent<TooltipTrigger>(true)[0];


        tooltip1.SetNewKey("id_tooltip_fertility_" + townMenu.currentTown.GetFertilityFromNr(0).ToString());
        tooltip2.SetNewKey("id_tooltip_fertility_" + townMenu.currentTown.GetFertilityFromNr(1).ToString());
        fertility1Selected = true;
        alternativeChains.isOn = false;
        // Called before the rebuild, so apart from setting the header it only touches the previous
        // rows, which RefreshProductionList then destroys.
        ToggleProductionList();
        RefreshProductionList();
    }
    public void SelectFertility(bool fertility1)
    {
        // Skipping the rebuild when nothing changed avoids destroying and re-instantiating every
        // row on repeated clicks.
        if (fertility1Selected != fertility1)
        {
            fertility1Selected = fertility1;
            RefreshProductionList();
        }
    }

    private void ToggleProductionList()
    {
        if(alternativeChains.isOn)
        {
            chainHeader.SetNewKey("id_ui_alt_production_chains");
        }
        else
        {
            chainHeader.SetNewKey("id_ui_production_chains");
        }
        foreach(TownProductionItem item in productionItems)
        {
            item.ShowActiveProduction(!alternativeChains.isOn);
        }
    }

    private void RefreshProductionList()
    {
        // Unity defers Destroy to the end of the frame, so the list is cleared explicitly to drop
        // the stale references at once.
        for(int i = productionItems.Count-1; i >= 0; --i)
        {
            Destroy(productionItems[i].gameObject);    
        }
        productionItems.Clear();

        ProductionBuilding[] buildings;

        if (fertility1Selected)
        {
            buildings = townMenu.currentTown.townSimulation.fertility1;
        }
        else
        {
            buildings = townMenu.currentTown.townSimulation.fertility2;
        }
        // The building array is read as eight slots: 3 to 7 become list rows and 0 to 2 drive the
        // resource icons. It therefore needs at least eight entries, and resourceBuilding and
        // resourceTooltips need at least three each.
        for (int index = 3; index < 8; ++index)
        {
            if (buildings[index] == null)
                continue;
            GameObject newChain = Instantiate(productionItemPrefab, contentParent);
            TownProductionItem item = newChain.GetComponent<TownProductionItem>();
            productionItems.Add(item); 
            item.SetProductionBuilding(buildings[index], !alternativeChains.isOn);
        }
        for (int i = 0; i < 3; ++i)
        {
            ProductionBuilding building = buildings[i];
            if (building == null)
            {
                resourceBuilding[i].enabled = false;
                resourceTooltips[i].enabled = false;
            }
            else
            {
                resourceBuilding[i].enabled = true;
                resourceBuilding[i].sprite = GameController.instance.GetIconFromProductionBuilding(building.type);
                resourceTooltips[i].enabled = true;
            }
        }

        Vector2 oldSize = contentParent.sizeDelta;
        // Each row takes 130 units of height, so four rows give the content a height of 520 while
        // its width stays unchanged.
        oldSize.y = productionItems.Count * 130;
        contentParent.sizeDelta = oldSize;
    }
}
