/*
 * Shows one faction's share of a town council as a row with a crest, a localized name, a tooltip
 * and a percentage of the summed standings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CouncilFaction : MonoBehaviour
{
    public Image factionCrest;
    public Text factionName;
    public Text factionPercent;

    public TooltipTrigger tooltip;

    public float allAddedStandings;

    public factions faction
    {
        get
        {
            return _faction;
        }
    }

    private factions _faction;

    public void SetStanding(factions faction, StandingData data)
    {
        // Standing plus SubStanding as hundredths: 3 and 50 give 3.5, and with allAddedStandings
        // at 14 the row shows "25%", rounded to one decimal. allAddedStandings must be set before
        // this call.
        float decimalStanding = (data.Standing + (data.SubStanding / 100f));

        decimalStanding = (decimalStanding / allAddedStandings) * 100f;

        _faction = faction;
        factionName.text = LocalizationDictionaryHelper.LocalizeFaction(faction);
        factionPercent.text = Math.Round(decimalStanding, 1).ToString() + "%";
        factionCrest.sprite = SpriteManager.instance.guildCrests[(int)faction];

		// Update Tooltip
		tooltip.tooltipText = LocalizationDictionaryHelper.LocalizeFaction( faction );
		tooltip.UpdateText();
    }
}
