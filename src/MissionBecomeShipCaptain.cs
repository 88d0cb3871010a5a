/*
 * Tutorial step that highlights the family list in the status bar and completes once an individual
 * is given the captain job. Init turns the highlight on, the event handler turns it off on
 * success, and loading re-derives it from the accomplished flag.
 */
using UnityEngine;

public class MissionBecomeShipCaptain : Mission
{
    private bool isCaptain = false;
    public MissionBecomeShipCaptain()
        : base()
    {
    }

    public void Init()
    {
        GameController.instance.ui.statusBar.SetHighlightFamilyList(true);
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial7_title");
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial7");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        if (missionEvent.type == MissionEvent.EventType.IndividualGetsJob)
        {
            MissionEventIndividualGetsJob ev = (MissionEventIndividualGetsJob)missionEvent;
            // Any captain assignment counts; which individual got the job is not checked.
            if (ev.mode == Jobmode.captain)
            {
                GameController.instance.ui.statusBar.SetHighlightFamilyList(false);
                accomplished = true;
            }
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // Only when reading: shows the highlight again while the step is still open and hides
            // it once accomplished.
            GameController.instance.ui.statusBar.SetHighlightFamilyList(accomplished != true);
        }
    }
}
