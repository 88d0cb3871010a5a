/*
 * A mission that completes when a docking event reports a convoy owned by the controlled player
 * arriving at the configured town. The description registers the town's localized market name with
 * the placeholder helper and applies it to the description key, so the town must be set.
 */
using System;
using UnityEngine;

public class MissionReachTown : Mission {
	string _description;
	string _caption;
	Town _town;

	public MissionReachTown() : base(){
	}
	public MissionReachTown(string _caption, string _description, Town _town) : base(){
		this._caption = _caption;
		this._description = _description;
		this._town = _town;
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_caption);
	}
	
	public override string GetDescription ()
	{
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(_town.market.mNameID));
		return helper.Replace(_description);
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.ShipDockOnTown){
			MissionEventShipDockOnTown _missionEvent = missionEvent as MissionEventShipDockOnTown;
			// Both the town and the owner must match, so convoys of other owners docking at the
			// same town are ignored.
			if(this._town == _missionEvent.town && _missionEvent.convoy.owner == GameController.instance.ControlledPlayer){
				accomplished = true;
			}
		}
	}
}
