/*
 * A tutorial step with fixed localized caption and description keys. It completes on either a
 * fight-battle or an end-battle event, whichever reaches it first.
 */
using UnityEngine;

public class MissionShipBattle : Mission {
	
	public MissionShipBattle() : base(){
	}

	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial19_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial19");
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.FightBattle || missionEvent.type == MissionEvent.EventType.EndBattle){
			accomplished = true;
		}
	}
}
