/*
 * One faction toggle in the convoy map filter. A click stores its state in mapFilter, reapplies
 * the filter to all convoys and updates the filter window's reset buttons. SetToggleValue reads
 * the state back from mapFilter.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConvoyFilterToggle : MonoBehaviour
{
	public factions faction;
	public Image factionCrest;
	public Toggle toggle;
	public TooltipTrigger tooltip;

	public void OnToggleCliked()
    {
        SoundManager.instance.PlaySound("UI_close_element");
		GameController.instance.ui.mapFilter.SetConvoyFactionVisibility(faction, toggle.isOn);
		GameController.instance.ui.mapFilter.ApplyFilterOnConvoyList(GameController.instance.allConvoys);
		GameController.instance.ui.filterWindow.UpdateResetButtons();
	}

	public void SetToggleValue()
    {
		toggle.isOn = GameController.instance.ui.mapFilter.IsConvoyFactionVisible(faction);
	}

	private void Start ()
    {
		// Pirates have no flag entry of their own, so they use the fixed flag slot 6.
		if (faction == factions.pirates)
        {
			factionCrest.sprite = SpriteManager.instance.factionFlags[6];
		}
        else
        {
			// Other factions index factionFlags by their enum value.
			factionCrest.sprite = SpriteManager.instance.factionFlags[(int)faction];
		}

		// The tooltip key is id_faction_ followed by the enum name, for example
		// id_faction_pirates.
		tooltip.SetAndDisplayNewKey("id_faction_" + faction.ToString()); 
	}
}
