/*
 * FactionCrestAndFamilyIcon.cs
 * 
 * This file calls for the initialization and visual formatting of Convoy objects according to their type -- face (person/commander)/flags (ship/convoy).
 * 
 */

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a faction crest or flag plus an optional family icon, switching between a person layout
/// and a ship layout, and builds a hover tooltip from faction, family and aggression.
/// </summary>
public class FactionCrestAndFamilyIcon : MonoBehaviour
{
    public GameObject parentPerson;
    public GameObject parentShip;

    public Image imageFactionPerson;
    public Image imageFactionShip;
    public Image imageFamilyPerson;
    public Image imageFamilyShip;

    //TOOLTIP
    TooltipTrigger tooltip;

    /// <summary>
    /// Initializes the FactionCrestAndFamilyIcon object and its properties according to the type of convoy.
    /// </summary>
    public void InitForConvoy(Convoy convoy)
    {
        // Linear search for the family whose trader is the convoy owner; the first match wins, and
        // family stays null when none matches, which hides the family icons later.
        Family family = null;
        foreach (Family f in CouncilManager.instance.GetAllFamilies())
        {
            if (f.playerTrader == convoy.owner)
            {
                family = f;
                break;
            }
        }
        // The owner's faction serves both as the displayed faction and as the family color source,
        // and the convoy's aggression flag goes into the tooltip.
        InitFor(convoy.owner.Data.Faction, family, false, convoy.owner.Data.Faction, false, convoy.Aggressive, true);
    }

    public void InitForPerson(Individual person)
    {
        // displayAggressive is false here, so a person never gets an aggression line.
        InitFor(person.faction, person.family, true, person.faction, false, true, false);
    }

    public void InitFor(factions faction, Family family, bool isPerson, factions factionForFamilyColor, bool doNotDisplayFamilyName = false, bool aggressive = true, bool displayAggressive = false)
    {
        // The tooltip component is added on first use and reused afterwards, so later calls only
        // replace its text.
        if (tooltip == null)
            tooltip = gameObject.AddComponent<TooltipTrigger>();
        // Without a family, or with the family name suppressed, the tooltip comes from a faction
        // localization key; the pirates value gives "id_faction_pirates".
        if (family == null || doNotDisplayFamilyName)
        {
            tooltip.SetAndDisplayNewKey("id_faction_" + faction.ToString());
            if(!isPerson)
            {
                // The text set from the key is read back, extended with the aggression line for
                // ships, and redrawn with UpdateText.
                string text = tooltip.tooltipText;
                if (displayAggressive)
                {
                    if(aggressive)
                    {
                        text += "\n";
                        text += LocalizationManager.instance.GetLocalizedValue("id_tooltip_aggressive");
                    }
                    else
                    {
                        text += "\n";
                        text += LocalizationManager.instance.GetLocalizedValue("id_tooltip_nonaggressive");
                    }
                }
                tooltip.tooltipText = text;
                tooltip.UpdateText();
            }
        }
        else
        {
            // With a family the text is built directly: localized faction "X" and family "Y" give
            // "X (Y)", then an aggression line if requested, for people as well as ships.
            string tooltipText = LocalizationDictionaryHelper.LocalizeFaction(faction) + " (" + family.familyName + ")";
            if (displayAggressive)
            {
                if (aggressive)
                {
                    tooltipText += "\n";
                    tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_aggressive");
                }
                else
                {
                    tooltipText += "\n";
                    tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_nonaggressive");
                }
            }
            tooltip.tooltipText = tooltipText;
            tooltip.UpdateText();
        }

        parentPerson.SetActive(isPerson);
        parentShip.SetActive(!isPerson);
        // Family images start hidden when there is no family; the faction branches below can still
        // change the ship family image.
        imageFamilyShip.gameObject.SetActive(family != null);
        imageFamilyPerson.gameObject.SetActive(family != null);

        // Regular factions index the flag and crest arrays by their enum value, and both family
        // icons are tinted with the color of factionForFamilyColor.
        if (faction != factions.pirates && faction != factions.none)
        {
            imageFactionShip.sprite = SpriteManager.instance.factionFlags[(int)faction];
            imageFactionPerson.sprite = SpriteManager.instance.guildCrests[(int)faction];
            imageFamilyPerson.sprite = SpriteManager.instance.GetFamilyIcon(family);
            imageFamilyShip.sprite = SpriteManager.instance.GetFamilyFlagIcon(family);
            imageFamilyPerson.color = UIStyleConfig.instance.factionColors[(int)factionForFamilyColor];
            imageFamilyShip.color = UIStyleConfig.instance.factionColors[(int)factionForFamilyColor];
            imageFamilyShip.gameObject.SetActive(true);
        }
        else if(faction == factions.pirates)
        {
            // Pirates use a fixed index into the crest and flag arrays, and the ship family image
            // is hidden.
            imageFactionPerson.sprite = SpriteManager.instance.guildCrests[6];
            imageFactionShip.sprite = SpriteManager.instance.factionFlags[6];
            imageFamilyShip.gameObject.SetActive(false);
        }
        else
        {
            // For factions.none only the person crest and family icon are set, from a fixed crest
            // index; the ship flag keeps whatever sprite it already had.
            imageFactionPerson.sprite = SpriteManager.instance.guildCrests[7];
            imageFamilyPerson.sprite = SpriteManager.instance.GetFamilyIcon(family);
            imageFamilyPerson.color = UIStyleConfig.instance.factionColors[(int)factionForFamilyColor];
            imageFamilyPerson.color = UIStyleConfig.instance.factionColors[(int)factionForFamilyColor];
        }
    }
}
