/*
 * A mission that completes when a reputation event for the configured town arrives while that
 * town's standing meets the target. The description registers the town's localized market name
 * first and the amount second with the placeholder helper, then applies them to the description
 * key.
 */
using System;
using UnityEngine;

public class MissionGetReputationInTown : Mission {
	string _description;
	string _caption;
	Town _town;
	int _amount;

	public MissionGetReputationInTown() : base(){
	}
	public MissionGetReputationInTown(string _caption, string _description, Town _town, int _amount) : base(){
		this._caption = _caption;
		this._description = _description;
		this._town = _town;
		this._amount = _amount;
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_caption);
	}
	
	public override string GetDescription ()
	{
		// The market name is read from _town, so this needs a town, which the parameterless
		// constructor does not set.
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(_town.market.mNameID));
		helper.AddKeyForValue(_amount);
		return helper.Replace(_description);
	}

	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.GetReputation){
			MissionEventGetReputationInTown _missionEvent = missionEvent as MissionEventGetReputationInTown;
			// The standing comes from the town council toward the Hanse, not from the event; the
			// mission completes when that standing is at least _amount.
			if(this._town == _missionEvent._town && _amount <= _town.Council.CouncilTownData.CouncilDiplomacy.GetStanding(factions.hanse) ){
				accomplished = true;
			}
		}
	}
}
