/*
 * Tutorial step asking the player to open the town council, with caption and description filled
 * with a stored last name. Creating it with a name lights the council tab; opening the council
 * swaps that highlight for the manual election one and completes the step.
 */
using UnityEngine;

public class MissionOpenCouncil : Mission
{
    private string lastName;
    public MissionOpenCouncil()
        : base()
    {
    }

    public MissionOpenCouncil(string lastName)
    {
        this.lastName = lastName;
        // The highlight is set inside the constructor, so creating this instance already changes
        // the town menu.
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabCouncil, true);
    }

    public override string GetCaption()
    {
        // Both texts bind lastName to slot 0 before Replace resolves the localized key.
        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        conversion.AddKeyForString(lastName, 0);
        return conversion.Replace("id_tut_tutorial13_title");
    }

    public override string GetDescription()
    {
        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        conversion.AddKeyForString(lastName, 0);
        return conversion.Replace("id_tut_tutorial13");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.OpenTownCouncil)
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabCouncil, false);
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.ManualElection, true);
            accomplished = true;
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // After reading, both highlights are on while the step is pending and off once
            // accomplished.
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabCouncil, accomplished != true);
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.ManualElection, accomplished != true);
        }
    }
}
