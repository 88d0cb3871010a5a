/*
 * Tutorial step whose description names the family with the top standing in the hanse faction
 * council; event handling stays with the base Mission.
 */
using UnityEngine;

public class MissionFindNowgorod : Mission
{
    private Convoy _convoy;
    public MissionFindNowgorod()
        : base()
    {
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial9_title");
    }

    public override string GetDescription()
    {
        // Takes the first sorted entry, so the standings must be non-empty; it is recomputed on
        // each call and can change as standings shift.
        Family bestFamily = CouncilManager.instance.FactionCouncils[factions.hanse].CouncilFactionData.familyDiplomacy.GetSortedStandings(false)[0].Key;

        LocalizationDictionaryHelper conversion = new LocalizationDictionaryHelper();
        conversion.AddKeyForString(bestFamily.familyName, 0);
        return conversion.Replace("id_tut_tutorial9");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
    }
}
