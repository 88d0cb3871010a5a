/*
 * A tutorial step showing fixed localized caption and description keys. It completes as soon as
 * the mission window is closed.
 */
using UnityEngine;

public class MissionTutorialEnded : Mission {
	
	public MissionTutorialEnded() : base(){
		
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial_placeholderending_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial_placeholderending");
	}	
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.CloseMissionWindow){
			accomplished = true;
		}
	}
}
