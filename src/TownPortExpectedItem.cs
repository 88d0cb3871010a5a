using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for an expected item, which a player will see in an town.
/// </summary>
public class TownPortExpectedItem : MonoBehaviour
{
    public Text convoyName;
    public Image convoyFactionIcon;

    /// <summary>
    /// Sets the data for this convoy, which a player can see.
    /// </summary>
    /// <param name="convoy">Convoy.</param>
    public void SetData(Convoy convoy)
    {
        convoyName.text = convoy.name;
        // The faction enum value indexes factionIcons, so the array order must follow the Faction
        // enum.
        convoyFactionIcon.sprite = GameController.instance.factionIcons[(int)convoy.owner.Data.Faction];
    }
}
