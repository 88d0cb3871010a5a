/*
 * Tutorial step asking the player to start an election, with a description naming the mayor and
 * worded by the mayor's gender. Starting the election clears the manual election highlight and
 * completes the step; loading restores that highlight while the step is pending.
 */
using UnityEngine;

public class MissionStartElection : Mission
{
    Individual mayor;
    public MissionStartElection ()
        : base()
    {
    }

    public MissionStartElection(Individual mayor)
    {
        this.mayor = mayor;
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial14_title");
    }

    public override string GetDescription()
    {
        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        // mayor must be non-null here; its full name fills slot 0 of whichever text is chosen.
        conversion.AddKeyForString(mayor.CompleteName, 0);

        // male true selects id_tut_tutorial14, otherwise the id_tut_tutorial14_female text is
        // used.
        if (mayor.male)
        {
            return conversion.Replace("id_tut_tutorial14");
        }
        return conversion.Replace("id_tut_tutorial14_female");
    } 

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.StartElection)
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.ManualElection, false);
            accomplished = true;
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.ManualElection, accomplished != true);
        }
    }
}
