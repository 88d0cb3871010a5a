/*
 * Tutorial step showing fixed localized caption and description text for running an election;
 * event handling is left entirely to the base Mission.
 */
using UnityEngine;

public class MissionRunElection : Mission
{
    private string _description;
    public MissionRunElection()
        : base()
    {
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial16_title");
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial16");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
    }
}
