/*
 * A mission that completes when a kontor event names the mission's town. Caption and description
 * are localization keys. With a town set, the description key goes through the placeholder helper
 * with the town's localized market name registered. Without a town, the description is localized
 * directly.
 */
using System;
using UnityEngine;

public class MissionGetKontor : Mission {
	string _description;
	string _caption;
	Town _town;

	public MissionGetKontor() : base(){
	}
	public MissionGetKontor(string _caption, string _description, Town _town = null) : base(){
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
		if(_town != null){
			LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
			helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(_town.market.mNameID));
			return helper.Replace(_description);
		}else return LocalizationManager.instance.GetLocalizedValue (_description);
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.GetKontor){
			MissionEventGetKontor _missionEvent = missionEvent as MissionEventGetKontor;
			// With no town given, only an event whose town is also null matches.
			if(this._town == _missionEvent._town){
				accomplished = true;
			}
		}
	}
}
