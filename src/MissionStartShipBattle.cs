/*
 * A tutorial step with fixed localized caption and description keys. It completes on any
 * start-battle event without checking which battle was started.
 */
using UnityEngine;

public class MissionStartShipBattle : Mission {
	public MissionStartShipBattle () : base(){
	}

	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial18_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial18");
	}
	
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.StartBattle){
			MissionEventStartBattle _missionEvent = missionEvent as MissionEventStartBattle;

			accomplished = true;
		}
	}
}
