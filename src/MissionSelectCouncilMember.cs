/*
 * Tutorial step for choosing a council member, with the description's slot 0 filled by a family
 * name; it completes when a SelectCouncilmenber event reports a member who is not loyal.
 */
using UnityEngine;

public class MissionSelectCouncilMember : Mission
{
    private string familyName;

    public MissionSelectCouncilMember ()
        : base()
    {
    }

    public MissionSelectCouncilMember(string familyName)
    {
        this.familyName = familyName;
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial15_title");
    }

    public override string GetDescription()
    {
        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        conversion.AddKeyForString(familyName, 0);
        return conversion.Replace("id_tut_tutorial15");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.SelectCouncilmenber)
        {
            MissionEventSelectCouncilMember ev = (MissionEventSelectCouncilMember)missionEvent;
            // Selections with loyal set to true leave the step open, so only a non-loyal pick
            // finishes it.
            if (ev.loyal == false)
            {
                accomplished = true;
            }
        }
    }
}
