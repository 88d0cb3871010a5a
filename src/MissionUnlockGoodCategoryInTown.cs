/*
 * A mission that completes when an unlock event names both the configured town and the configured
 * good category. The description maps the category to a localization id. It then registers the
 * town's localized market name and the localized category name with the placeholder helper and
 * applies them to the description key.
 */
using System;
using UnityEngine;

public class MissionUnlockGoodCategoryInTown : Mission {
	string _description;
	string _caption;
	Town _town;
	goodCategory _category;

	public MissionUnlockGoodCategoryInTown() : base(){
	}
	public MissionUnlockGoodCategoryInTown(string _caption, string _description, Town _town,goodCategory _category) : base(){
		this._caption = _caption;
		this._description = _description;
		this._town = _town;
		this._category = _category;
	}
	
	public override string GetCaption ()
	{
		return LocalizationManager.instance.GetLocalizedValue (_caption);
	}
	
	public override string GetDescription ()
	{
		string _newlocId;
		// Only clothing, nutrition and utility have ids; any other category leaves the id empty.
		switch (_category) 
		{
		case goodCategory.clothing:
			_newlocId = "id_ui_category_clothing";
			break;
		case goodCategory.nutrition:
			_newlocId = "id_ui_category_nutrition";
			break;
		case goodCategory.utility:
			_newlocId = "id_ui_category_utility";
			break;
		default:
			_newlocId = string.Empty;
			break;						
		}				
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(_town.market.mNameID));
		// The category name goes in at index 1. An empty id is passed through without a lookup, so
		// a category outside the three gives an empty second substitution.
		helper.AddKeyForString(_newlocId.Length > 0 ? LocalizationManager.instance.GetLocalizedValue(_newlocId) : _newlocId, 1);
		return helper.Replace(_description);
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent){
		base.OnMissionEvent(missionEvent);
		if(missionEvent.type == MissionEvent.EventType.UnlockGoodCategory){
			MissionEventUnlockGoodCategory _missionEvent = missionEvent as MissionEventUnlockGoodCategory;
			if(this._town == _missionEvent._town && this._category == _missionEvent._category){
				accomplished = true;
			}
		}
	}
}
