/*
 * A tutorial step with fixed localized caption and description keys. It completes when the mission
 * window is closed; no marriage event is checked.
 */
using UnityEngine;

public class MissionMarrySpouse : Mission {

	public MissionMarrySpouse() : base(){

	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial22_title");
	}
	
	public override string GetDescription ()
	{
	    	return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial22");
	}	
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.CloseMissionWindow){
			accomplished = true;
		}
	}
}
