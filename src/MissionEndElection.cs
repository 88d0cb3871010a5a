/*
 * Election tutorial step whose description has slot 0 filled with a family name; it completes on
 * any EndElection event.
 */
using UnityEngine;

public class MissionEndElection : Mission
{
    private string _description;
    private string _familyName;

    public MissionEndElection ()
        : base()
    {
    }

    public MissionEndElection(string _description, string _familyName)
    {
        this._description = _description;
        this._familyName = _familyName;
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial17_title");
    }

    public override string GetDescription()
    {
        // A fresh helper on each call binds _familyName to slot 0, and Replace then resolves
        // _description with that substitution.
        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        conversion.AddKeyForString(_familyName, 0);
        return conversion.Replace(_description);
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.EndElection)
        {
            accomplished = true;
        }
    }
}
