/*
 * One faction's checkbox in the map's town filter. On Start it shows that faction's crest and
 * tooltip. A click writes the faction's visibility to the map filter, asks for a town refresh and
 * updates the reset buttons, and SetToggleValue reads the visibility back into the checkbox.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownFilterToggle : MonoBehaviour
{
    public factions faction;
    public Image factionCrest;
    public Toggle toggle;
    public TooltipTrigger tooltip;
    public void OnToggleCliked()
    {
        GameController.instance.ui.mapFilter.SetTownFactionVisibility(faction, toggle.isOn);
        GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded(true);
        GameController.instance.ui.filterWindow.UpdateResetButtons();
    }

    public void SetToggleValue()
    {
        toggle.isOn = GameController.instance.ui.mapFilter.IsTownFactionVisible(faction);
    }

    private void Start()
    {
        factionCrest.sprite = SpriteManager.instance.guildCrests[(int)faction];
        tooltip.SetAndDisplayNewKey("id_faction_" + faction);
    }

}
