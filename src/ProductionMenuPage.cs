/*
 * Lists the production buildings of the current town for one of its two fertilities. Slots 0 to 2
 * of the chosen building array are raw-material buildings shown as icons with tooltips naming
 * their outputs, and slots 3 to 7 become spawned list items. SelectFertility restyles the two
 * fertility buttons and rebuilds only when the choice changes, which is why OnShowPage first
 * clears fertility1Selected and then selects fertility 1. ToggleProductionList switches the header
 * and every item between active and alternative chains.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProductionMenuPage : TabPageController {
    [SerializeField]
    RectTransform contentParent;
    [SerializeField]
    GameObject productionItemPrefab;
	[SerializeField]
	Image fertility1;
	[SerializeField]
	Image fertility2;
    [SerializeField]
    Image fertility1Hover;
    [SerializeField]
    Image fertility2Hover;
    [SerializeField]
    Image[] resourceBuilding;
    TownMenuController townMenuController;
    /// <summary>
    /// Set by RefreshProductionList when any slot of the second fertility array holds a building.
    /// </summary>
    bool hasFertility2;
    [SerializeField]
    TooltipTrigger[] resourceTooltips;
    [SerializeField]
    Toggle alternativeChains;
    [SerializeField]
    LocalizedText chainHeader;
    [SerializeField]
    StyledButton fertility1Button;
    [SerializeField]
    StyledButton fertility2Button;

    List<TownProductionItem> productionItems = new List<TownProductionItem>();
    /// <summary>
    /// Chooses which array RefreshProductionList reads.
    /// </summary>
    bool fertility1Selected = true;

    public void SelectFertility(bool fertility1)
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        // The chosen button is locked in the selected style, and the other is unlocked and reset
        // to normal.
        if (fertility1)
        {
            fertility1Button.StateTransition(StyledButton.Style.Selected);
            fertility1Button.IsLocked = true;
            fertility2Button.IsLocked = false;
            fertility2Button.StateTransition(StyledButton.Style.Normal);
        } else
        {            
            fertility2Button.StateTransition(StyledButton.Style.Selected);
            fertility2Button.IsLocked = true;
            fertility1Button.IsLocked = false;
            fertility1Button.StateTransition(StyledButton.Style.Normal);
        }
        
        // Rebuilding happens only when the selection actually changes.
        if(fertility1Selected != fertility1)
        {
            fertility1Selected = fertility1;
            RefreshProductionList();
        }

        // hasFertility2 comes from the last rebuild, so the second button is hidden again for
        // towns without second-fertility buildings even though it was restyled above.
        if (!hasFertility2)
        {
            fertility2Button.SetActive(false);
        }
    }

    public void ToggleProductionList()
    {
        // With alternativeChains on, the alternative header is shown and every item gets false, so
        // it shows alternative rather than active production.
        if (alternativeChains.isOn)
        {
            chainHeader.SetNewKey("id_ui_alt_production_chains");
        } else
        {
            chainHeader.SetNewKey("id_ui_production_chains");
        }

        foreach(TownProductionItem t in productionItems)
        {
            t.ShowActiveProduction(!alternativeChains.isOn);
        }
    }

    void RefreshProductionList()
    {
        // Old items are destroyed before the list is cleared. Destroy takes effect at the end of
        // the frame.
        for(int i = productionItems.Count - 1; i >= 0; i--)
        {
            Destroy(productionItems[i].gameObject);
        }
        productionItems.Clear();

        ProductionBuilding[] items;
        if (fertility1Selected)
        {
            items = townMenuController.CurrentTown.townSimulation.fertility1;
        } else
        {
            items = townMenuController.CurrentTown.townSimulation.fertility2;
        }
		// Slots 3 to 7 become list entries, so both fertility arrays need at least eight entries.
		// Empty slots are skipped.
		for(int i = 3; i < 8; i++)
        {
            if(items[i] != null)
            {
                TownProductionItem p = Instantiate(productionItemPrefab, contentParent).GetComponent<TownProductionItem>();
                productionItems.Add(p);
                p.SetProductionBuilding(items[i], !alternativeChains.isOn);
            }
        }

        // Slots 0 to 2 map one to one onto resourceBuilding and resourceTooltips, and an empty
        // slot disables both.
        for (int i = 0; i < 3; i++)
        {
            if (items[i] == null)
            {
                resourceBuilding[i].enabled = false;
                resourceTooltips[i].enabled = false;
            }
            else
            {
                resourceBuilding[i].enabled = true;
                resourceBuilding[i].sprite = GameController.instance.GetIconFromProductionBuilding(items[i].type);
                resourceTooltips[i].enabled = true;

                string produceString = string.Empty;
                // Every output of every chain is joined into one comma-separated text. For
                // example, outputs with counts 2 and 1 give 2x <good>, 1x <good>.
                for(int j = 0; j < items[i].goodsToProduce.Count; j++)
                {
                    for (int k = 0; k < items[i].goodsToProduce[j].chain.output.Count; k++)
                    {
                        string str = items[i].goodsToProduce[j].chain.output[k].count + "x " + LocalizationDictionaryHelper.LocalizeGood((goodId)items[i].goodsToProduce[j].chain.output[k].id);
                        if(produceString != string.Empty)
                        {
                            produceString += ", ";
                        }
                        produceString += str;
                    }
                }

                // The tooltip is the building type's description, a line break, then the
                // raw-material label followed by the outputs.
                string tooltip = LocalizationManager.instance.GetLocalizedValue("id_tooltip_production_" + items[i].type) + "\r\n" + LocalizationManager.instance.GetLocalizedValue("id_tooltip_rawmaterial_production") + produceString;
                resourceTooltips[i].tooltipText = tooltip;
            }
        }

        Vector2 sizeDelta = contentParent.sizeDelta;
        // Each item takes 130 units of height, so five items give 650.
        sizeDelta.y = productionItems.Count * 130;
        contentParent.sizeDelta = sizeDelta;

        // Checked on the second array no matter which fertility is shown.
        hasFertility2 = false;
        foreach(ProductionBuilding p in townMenuController.CurrentTown.townSimulation.fertility2)
        {
            if(p != null)
            {
                hasFertility2 = true;
                break;
            }
        }

        // Takes the first TooltipTrigger found on the image or its parents, inactive ones
        // included.
        TooltipTrigger tt = fertility2.GetComponentsInParent<TooltipTrigger>(true)[0];
        fertility2Button.SetActive(hasFertility2);
        if (hasFertility2)
        {
            tt.SetNewKey("id_tooltip_fertility_" + townMenuController.CurrentTown.GetFertilityFromNr(1).ToString());
        } else
        {
            tt.SetNewKey("id_tooltip_fertility_second_inactive");
        }
    }

    protected override void OnInit()
    {
        townMenuController = (TownMenuController)WindowController;
    }

    protected override void OnShowPage()
    {
        fertility1.sprite = GameController.instance.GetButtonFromFertility(townMenuController.CurrentTown.GetFertilityFromNr(0));
        fertility2.sprite = GameController.instance.GetButtonFromFertility(townMenuController.CurrentTown.GetFertilityFromNr(1));
        fertility1Hover.sprite = GameController.instance.GetHoverIconFromFertility(townMenuController.CurrentTown.GetFertilityFromNr(0));
        fertility2Hover.sprite = GameController.instance.GetHoverIconFromFertility(townMenuController.CurrentTown.GetFertilityFromNr(1));

        TooltipTrigger tt1 = fertility1.GetComponentsInParent<TooltipTrigger>(true)[0];
        TooltipTrigger tt2 = fertility2.GetComponentsInParent<TooltipTrigger>(true)[0];
        tt1.SetNewKey("id_tooltip_fertility_" + townMenuController.CurrentTown.GetFertilityFromNr(0).ToString());
        tt2.SetNewKey("id_tooltip_fertility_" + townMenuController.CurrentTown.GetFertilityFromNr(1).ToString());


        // Setting this to false before SelectFertility(true) makes it see a change and rebuild.
        // The alternative chains toggle is reset and applied first.
        fertility1Selected = false;
        alternativeChains.isOn = false;
        ToggleProductionList();
        SelectFertility(true);
        MissionManager.instance.OnMissionEvent(new MissionEventOpenTownProduction(true, this.townMenuController.CurrentTown));
    }

    protected override void OnUpdatePage()
    {
        RefreshProductionList();
    }
}
