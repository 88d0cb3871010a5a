/*
 * A mission that completes once the controlled player's money reaches a target amount. The
 * description registers the amount, then the localized text of a fixed key, with the placeholder
 * helper and applies both to the description key.
 */
using System;
using UnityEngine;

public class MissionGetMoney : Mission {
	string _description;
	string _caption;
	float _amount;

	public MissionGetMoney() : base(){
	}
	public MissionGetMoney(string _caption, string _description, float amount) : base(){
		this._caption = _caption;
		this._description = _description;
		this._amount = amount;
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_caption);
	}
	
	public override string GetDescription ()
	{
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForValue(_amount);
		helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue("id_shiptypeCog"));
		return helper.Replace(_description);
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.playerChangeMoney){
			// Money is read again on every money-change event, so any change that leaves the
			// balance at or above _amount completes the mission.
			if(GameController.instance.ControlledPlayer.Data.Money >= _amount){
				accomplished = true;
			}
		}
	}
}
