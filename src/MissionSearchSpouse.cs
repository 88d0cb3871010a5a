/*
 * A tutorial step with fixed localized caption and description keys. It completes on the first
 * marriage event it receives, whatever that event's details are.
 */
using UnityEngine;

public class MissionSearchSpouse : Mission {
	public MissionSearchSpouse() : base(){
	}

	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial21_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial21");
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.MarrySpouse){
			accomplished = true;
		}
	}
}
