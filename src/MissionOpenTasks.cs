/*
 * Tutorial step that highlights the production and people tabs and clears each one as the player
 * opens the matching town view. Init lights both tabs, the production and consumption events turn
 * them off independently, and loading sets both from the accomplished flag.
 */
using UnityEngine;

public class MissionOpenTasks : Mission
{
    public MissionOpenTasks()
        : base()
    {
    }

    public void Init()
    {
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabProduction, true);
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabPeople, true);
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial12_title");
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial12");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        // The two events are handled separately, so the tabs can be cleared in either order and
        // one can stay lit while the other is off.
        if (missionEvent.type == MissionEvent.EventType.OpenTownProduction)
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabProduction, false);
        }
        if (missionEvent.type == MissionEvent.EventType.OpenTownConsumption)
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabPeople, false);
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // On load both tabs follow accomplished alone, regardless of which view had been
            // opened before saving.
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabProduction, accomplished != true);
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabPeople, accomplished != true);
        }
    }
}
