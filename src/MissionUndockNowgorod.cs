/*
 * A mission that completes when a docking event at the configured town involves a convoy contained
 * in the player's fleet. Caption and description come from fixed localization keys; the town is
 * used only for the match.
 */
using System;
using UnityEngine;

public class MissionUndockNowgorod : Mission {
	Town _town;
	
	public MissionUndockNowgorod() : base(){
	}
	/// <summary>
	/// Without a town, the match needs the event's town to be null as well.
	/// </summary>
	public MissionUndockNowgorod (Town _town) : base(){
		this._town = _town;
	}


	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial23_title");
	}
	
	public override string GetDescription ()
	{
		return LocalizationManager.instance.GetLocalizedValue ("id_tut_tutorial23");
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.ShipDockOnTown){
			MissionEventShipDockOnTown _missionEvent = missionEvent as MissionEventShipDockOnTown;
			if(GameController.instance.playerFleet.Contains(_missionEvent.convoy) && _missionEvent.town == this._town){
				accomplished = true;
			}
		}
	}
}
