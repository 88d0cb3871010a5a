/*
 * A mission that completes when a reputation event arrives while the player family's standing in
 * its council faction's family diplomacy is at least the constructor's amount. The caption is
 * localized from the given key. The description fills the amount into a fixed localization key.
 */
using System;
using UnityEngine;

public class MissionGetReputationForFaction : Mission {
	string _caption;
	factions _faction;
	int _amount;
	int _amountSub;

	public MissionGetReputationForFaction() : base(){
	}
	public MissionGetReputationForFaction(string _caption, factions _faction, int _amount) : base(){
		this._caption = _caption;
		this._faction = _faction;
		this._amount = _amount;
		_amountSub = _amount * 100;
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_caption);
	}
	
	public override string GetDescription ()
	{
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForValue(_amount);
		return helper.Replace("id_mission_getreputationForHanse");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.GetReputation){
			MissionEventGetReputationforFaction _missionEvent = missionEvent as MissionEventGetReputationforFaction;
			// The result depends only on the standing read from the player family at event time.
			// For example, a standing of 5 with _amount 5 completes, and 4 does not.
			if(GameController.instance.playerFamily.council.CouncilFactionData.familyDiplomacy.GetStanding(GameController.instance.playerFamily) >= _amount ){
				accomplished = true;
			}
		}
	}
}
