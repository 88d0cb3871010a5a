/*
 * Builds the text for a trait tooltip. SetTrait stores the trait and individual, then rebuilds the
 * text. Start also rebuilds once, so the default state (no individual, Trait.None) leaves the
 * tooltip disabled. The text is a filled template followed by the trait's own description.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffTooltip : MonoBehaviour {

    public TooltipTrigger tooltip;

    Individual individual;
    Trait trait = Trait.None;

    // Use this for initialization
    void Start () {
        UpdateTooltip();
    }

    public void SetTrait(Trait trait_, Individual individual_)
    {
        trait = trait_;
        individual = individual_;
        UpdateTooltip();
    }

    void UpdateTooltip()
    {

        if (individual == null)
        {
            tooltip.enabled = false;
        }
        else
        {
            // A trait of None disables the tooltip even when an individual is set. The text below
            // is still built and assigned in either case.
            tooltip.enabled = !(trait == Trait.None);
        }

        //<name> ist ein/e <eigenschaft(en)>, deshalb hilft es die <Anzahl betroffener Einheiten>.
        string baseStringKey = "id_tooltip_trait_base_ingame";
        switch (trait)
        {
            case Trait.Inventive:
            case Trait.Simple:
            case Trait.Efficient:
            case Trait.Sluggish:
            case Trait.Bold:
            case Trait.Hesitant:
                // The six listed traits use the captain template, picked by the individual's male
                // flag. A null individual falls to the male variant.
                if (individual == null || individual.male)
                {
                    baseStringKey = "id_tooltip_trait_base_captain_ingame";    
                }
                else
                {
                    baseStringKey = "id_tooltip_trait_base_captain_female_ingame";    
                }
                break;
        }

        LocalizationDictionaryHelper localizationHelper = new LocalizationDictionaryHelper();
        if (individual != null)
        {
            // Slot 0 takes the individual's name and slot 1 the localized trait name. For a trait
            // whose int value is 3, the keys read are id_trait_3 and then
            // id_tooltip_trait_3_ingame.
            localizationHelper.AddKeyForString(individual.name, 0);
        }
        else
        {
            localizationHelper.AddKeyForString(string.Empty, 0);
        }
        localizationHelper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue("id_trait_" + ((int)trait)), 1);
        string text = localizationHelper.Replace(baseStringKey);
        text += LocalizationManager.instance.GetLocalizedValue("id_tooltip_trait_" + ((int)trait)+"_ingame");

        tooltip.tooltipText = text;
        tooltip.UpdateText();
    }

}
