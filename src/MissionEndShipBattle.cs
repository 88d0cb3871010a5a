/*
 * A tutorial step whose caption comes from a fixed localized title and whose description is
 * localized from the key passed to the constructor; it completes as soon as the mission window is
 * closed.
 */
using UnityEngine;

public class MissionEndShipBattle : Mission {
	string _description;

	public MissionEndShipBattle() : base(){
	}
	public MissionEndShipBattle (string _description) : base(){
		this._description = _description;
	}
	
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial20_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_description);
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.CloseMissionWindow){
			accomplished = true;
		}
	}
}
