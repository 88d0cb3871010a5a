/*
 * Defines the abstract mission base, which holds accomplished and failed state, progress counters
 * and an optional deadline, and concrete missions that react to MissionEvent objects.
 * MissionManager.OnMissionEvent passes each event to every triggered mission whose open is true.
 * Each subclass checks the event type, casts to the matching event class, updates its own flags
 * and sets accomplished once its condition holds. Any change to accomplished or failed notifies
 * the current scenario and MissionManager, which forwards it to the mission button. Several
 * tutorial missions switch UI highlights on and off, and restore them in
 * FinalizeSerializationFromSerializer after reading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public abstract class Mission : SerializableNoMonoBehaviour
{
	/// <summary>
	/// Separates regular missions from scenario missions. Only MissionDeliverGoods sets _type here;
	/// the other classes keep the default value, Mission.
	/// </summary>
	public enum MissionType
	{
		Mission,
		Scenario
	}

	/* pure get data */
	protected bool _hasCountableConditions = false;
	public bool hasCountableConditions
	{
		get { return _hasCountableConditions; }
	}

	/// <summary>
	/// Progress toward _numTotalConditions. Nothing caps it, so it can exceed the total;
	/// MissionDeliverGoods shows a case.
	/// </summary>
	protected int _numFulfilledConditions = 0;
	public int numFulfilledConditions
	{
		get { return _numFulfilledConditions; }
	}

	protected int _numTotalConditions = 0;
	public int numTotalConditions
	{
		get { return _numTotalConditions; }
	}

	/// <summary>
	/// When _hasTimeLimit is true, the mission fails once Time.time (seconds since the game
	/// started) passes _endTime. Without a time limit, _endTime is not read.
	/// </summary>
	protected bool _hasTimeLimit = false;
	protected float _endTime;

	protected string _localizationKey;


	protected Mission.MissionType _type;

	#region Interface
	/// <summary>
	/// Subclasses build both texts from LocalizationManager keys, so the strings follow the active
	/// language.
	/// </summary>
	public abstract string GetDescription();
	public abstract string GetCaption();
	#endregion

	public string caption
	{
		get { return GetCaption(); }
	}

	public Mission.MissionType type
	{
		get { return _type; }
	}

	/// <summary>
	/// Backing value for accomplished; assign through the property so the notifications fire.
	/// </summary>
	bool _accomplished = false;

	public bool accomplished
	{
		get { return _accomplished; }

		set
		{
			// The equality guard keeps repeated assignments of the same value silent. The scenario
			// and the mission button hear only about real changes.
			if ( _accomplished != value )
			{
				_accomplished = value;
				ScenarioManager.instance.currentScenario.OnMissionAccomplished( this ); // This is also called when values are serialised/deserialised - this is definitly what we want for scenario missions (so that when a scenario is finished, if the last mission is accomplished, the player is informed).
				MissionManager.instance.OnMissionUpdated( this );
			}
		}
	}

	bool _failed = false;
	public bool failed
	{
		// Reading this property can change state. The first read after the deadline runs the
		// setter and fires both notifications; later reads find _failed already true. Example:
		// with endTime 120, Time.time 120.4 fails the mission, but Time.time of exactly 120 does
		// not, since the test is strict.
		get 
		{
			if ( hasTimeLimit && endTime < Time.time ) // assignment should not be necessary, but set this object to failed - important for case in which serialisation takes place
			{
				failed = true;
			}
			return _failed; 
		}
		// Protected, so only the deadline check above or a subclass can fail a mission.
		protected set
		{
			if ( _failed != value )
			{
				_failed = value;
				ScenarioManager.instance.currentScenario.OnMissionFailed( this ); // This is also called when values are serialised/deserialised - this is definitly what we want for scenario missions (so that when a scenario is finished, if the last mission is accomplished, the player is informed).
				MissionManager.instance.OnMissionUpdated( this );
			}
		}
	}

	public bool open
	{
		// Because && short-circuits, failed is never read for an accomplished mission. An
		// accomplished mission past its deadline is therefore not marked failed by this check.
		get { return !accomplished && !failed; }
	}

	public bool hasTimeLimit
	{
		get { return _hasTimeLimit; }
	}

	public float endTime
	{
		get { return _endTime; }
	}
	
	// default behaviour
	public virtual void OnMissionEvent( MissionEvent missionEvent )
	{
		//nothing to do here - overwrite in derived type, if required
	}
}

/// <summary>
/// Counts units of one good that the controlled player sells to one town. The mission is
/// accomplished when the count reaches numGoods.
/// </summary>
public class MissionDeliverGoods : Mission
{
	private goodId id;
	private Town targetTown;
	
	public MissionDeliverGoods() : base() {}

	public MissionDeliverGoods(goodId id, Town targetTown, int numGoods) : base()
	{
		_type = Mission.MissionType.Mission;
		_numTotalConditions = numGoods;
		this.id = id;
		this.targetTown = targetTown;
	}

	/// <summary>
	/// Chains to the untimed constructor, then adds the deadline. endTime is an absolute value
	/// compared with Time.time, not a duration.
	/// </summary>
	public MissionDeliverGoods(goodId id, Town targetTown, int numGoods, float endTime) : this( id, targetTown, numGoods )
	{
		_hasTimeLimit = true;
		_endTime = endTime;
	}
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_mission_caption_deliver_goods");
	}
	
	public override void OnMissionEvent( MissionEvent missionEvent )
	{
		base.OnMissionEvent( missionEvent );
		
		if ( missionEvent.type == MissionEvent.EventType.GoodSold )
		{
			// The cast holds because MissionEventGoodSold is the only class that passes GoodSold
			// to the base constructor.
			MissionEventGoodSold eventGoodSold = (MissionEventGoodSold)missionEvent;
			// All three must match. The seller is compared by reference with the controlled
			// player, the buyer with the target town, and the traded good id with this mission's
			// good.
			if ( eventGoodSold.seller == GameController.instance.ControlledPlayer &&
			     eventGoodSold.buyer == targetTown &&
				eventGoodSold.tradeInfo.id == id
			   )
			{
				// A single sale can overshoot. With numGoods 10, selling 4 and then 7 gives 4,
				// then 11, and 11 >= 10 sets accomplished on the second sale.
				_numFulfilledConditions += eventGoodSold.tradeInfo.count;
				if ( _numFulfilledConditions >= _numTotalConditions )
					accomplished = true;
			}
		}
	}
	
	public override string GetDescription()
	{
		// Placeholders are numbered per kind. Good 0 is the good's name key, values 0 and 2 both
		// hold the total, value 1 holds the progress, and string 0 is the localized town name.
		// Replace fills them into the description template.
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		helper.AddKeyForGood( GameController.instance.mBaseGoods[id].mGoodNameID, 0);
		helper.AddKeyForValue( _numTotalConditions, 0 );
		helper.AddKeyForValue( _numFulfilledConditions, 1 );
		helper.AddKeyForValue( _numTotalConditions, 2 );
		helper.AddKeyForString( LocalizationManager.instance.GetLocalizedValue( targetTown.name ), 0 );
		return helper.Replace("id_mission_description_deliver_goods");
	}
}

/// <summary>
/// Tutorial step: the player must take the commercial agent job in the given town and open the
/// world map. Either can happen first.
/// </summary>
public class MissionBecomeCommercialAgent : Mission
{
	private Town town;
	
	private bool isCommercialAgent = false;
	private bool hasOpenWorldmap = false;
	private bool hasOpenMissionWindow = false;
	
	public MissionBecomeCommercialAgent() : base() {}
	
	public MissionBecomeCommercialAgent(Town town)
	{
		this.town = town;
	}
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial2_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial2");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		// Are the conditions for completing the tutorial met?
		if ( missionEvent.type == MissionEvent.EventType.IndividualGetsJob )
		{
			MissionEventIndividualGetsJob eventIndividualGetsJob = (MissionEventIndividualGetsJob)missionEvent;
			// Only a commercial agent job in this mission's town counts. It also highlights the
			// world map button to guide the player.
			if ( eventIndividualGetsJob.mode == Jobmode.commercialAgent &&
			     eventIndividualGetsJob.location == town )
			{
				GameController.instance.ui.statusBar.SetHighlightWoldmapButton (true);
				isCommercialAgent = true;
			}
		}
		
		if ( missionEvent.type == MissionEvent.EventType.OpenWorldMap )
		{
			// Opening the world map clears that highlight whenever it happens.
			hasOpenWorldmap = true;
			GameController.instance.ui.statusBar.SetHighlightWoldmapButton( false );
		}
		
		if ( missionEvent.type == MissionEvent.EventType.OpenMissionWindow )
		{
			hasOpenMissionWindow = true;		
		}
		
		// Tested after every event, so whichever flag is set second completes the mission.
		if ( isCommercialAgent && hasOpenWorldmap )
		{
			accomplished = true;
		}
	}
	
	/// <summary>
	/// After a read, rebuilds the world map highlight from the saved flags. The world map check
	/// runs last, so with both flags true the highlight ends off, matching the live sequence.
	/// </summary>
	override public void FinalizeSerializationFromSerializer( Serializer serializer )
	{
		base.FinalizeSerializationFromSerializer( serializer );
		
		if ( !serializer.IsWriting() && !accomplished ) // do not do this again, if this is a write operation - actually this post action does not write the values any more somewhere...
		{
			if ( isCommercialAgent )
			{
				GameController.instance.ui.statusBar.SetHighlightWoldmapButton( true );
			}
			if ( hasOpenWorldmap )
			{
				GameController.instance.ui.statusBar.SetHighlightWoldmapButton( false );
			}
		}
	}
}

/// <summary>
/// Same job condition as MissionBecomeCommercialAgent, plus the player family's kontor storage in
/// this town must reach a total weight of exactly zero. The two conditions can be met in either
/// order.
/// </summary>
public class MissionBecomeCommercialAgentAndSellOfficeGoods : Mission
{
	private Town town;

	private bool isCommercialAgent = false;
	private bool hasSoldAllGoods = false;

	public MissionBecomeCommercialAgentAndSellOfficeGoods() : base() {}

	public MissionBecomeCommercialAgentAndSellOfficeGoods(Town town)
	{
		this.town = town;
	}

	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial2_title");
	}

	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial2"); 
	}

	public override void OnMissionEvent(MissionEvent missionEvent)
	{
	    base.OnMissionEvent(missionEvent);

		// Are the conditions for completing the tutorial met?
		if ( missionEvent.type == MissionEvent.EventType.IndividualGetsJob )
		{
			MissionEventIndividualGetsJob eventIndividualGetsJob = (MissionEventIndividualGetsJob)missionEvent;
			if ( eventIndividualGetsJob.mode == Jobmode.commercialAgent &&
			    eventIndividualGetsJob.location == town )
			{
				isCommercialAgent = true;
			}
		}
		else if(missionEvent.type == MissionEvent.EventType.TownStorageChanged)
		{
			// Reads the storage directly on every TownStorageChanged event, whichever town the
			// event names.
			if( town.kontorStorages[GameController.instance.playerFamily].TotalWeight == 0 )
			{
                // Once set, the flag stays true even if goods are stored again later.
                hasSoldAllGoods = true;
			}
		}

		if( hasSoldAllGoods && isCommercialAgent )
		{
			accomplished = true;
		}
	}
}

public class MissionLearnGameInputs : Mission
{
	// Camera Movements need to be counted
	private bool[] movements = new bool[ (int)MissionCameraEvent.CameraMoveType._Count ];
	
	/// <summary>
	/// movements has one slot per CameraMoveType before the _Count sentinel, seven in all. Adding a
	/// move type to the enum grows the array automatically.
	/// </summary>
	public MissionLearnGameInputs() : base()
	{
		for ( int i = 0; i < movements.Length; i++ )
		{
			movements[i] = false;
		}
	}
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1"); 
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		// Are the conditions for completing the tutorial met?
		if ( missionEvent.type == MissionEvent.EventType.CameraMove )
		{
			// The move type indexes the array directly, so repeating a move already seen changes
			// nothing.
			movements[(int)((MissionCameraEvent)missionEvent).MoveType] = true;
			// while on intermediate step
			for ( int i = 0; i < movements.Length; i++ )
			{
				// Returns at the first unseen type, so accomplished is set only when all slots are
				// true.
				if ( !movements[ i ] )
				{
					return;
				}
			}
			accomplished = true;
		}
	}
}

/// <summary>
/// Tutorial step accomplished by the first showFather event; the completion test does not depend on
/// showMother.
/// </summary>
public class MissionShowParents : Mission
{
	
	bool fatherShowed = false;
	bool motherShowed = false;
	
	public MissionShowParents() : base() {}
	
	#region implemented abstract members of Mission
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_1_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_1");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		if ( missionEvent.type == MissionEvent.EventType.showFather )
		{
			fatherShowed = true;
		}
		else if ( missionEvent.type == MissionEvent.EventType.showMother )
		{
			motherShowed = true;
		}
		
		// Runs after every event, but once accomplished the mission is no longer open and receives
		// no more events.
		if ( fatherShowed )
		{
			accomplished = true;
		}
	}
	
	#endregion
	
}

/// <summary>
/// Follows the letter's open state through CloseLetter events and is accomplished when the letter
/// is closed.
/// </summary>
public class MissionFindLetter : Mission
{
	
	bool fatherShowed = false;
	bool motherShowed = false;
	bool _letterOpen = false;
	
	public MissionFindLetter() : base() {}
	
	public bool letterOpen
	{
		get { return _letterOpen; }
	}
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_2_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_2");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		if ( missionEvent.type == MissionEvent.EventType.CloseLetter )
		{
            MissionEventCloseLetter e = missionEvent as MissionEventCloseLetter; 
            // True means the letter was closed, which completes the mission and clears letterOpen.
            // False means it was opened.
            if ( e.closeLetter )
            {
                accomplished = true;
                _letterOpen = false;
            }
            else
            {
                _letterOpen = true;
            }
		}
	}
}

/// <summary>
/// Accomplished when the mission window closes; closing it also highlights the mission button in
/// the status bar.
/// </summary>
public class MissionMissionWindow : Mission 
{
	public MissionMissionWindow () : base() {}
	
	
	#region implemented abstract members of Mission
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_3_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_3");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		if ( missionEvent.type == MissionEvent.EventType.CloseMissionWindow )
		{
            GameController.instance.ui.statusBar.missionButton.GetComponent<MissionButton>().SetHighlight(true);
			accomplished = true;
		}
	}
	
	override public void FinalizeSerializationFromSerializer( Serializer serializer )
	{
		base.FinalizeSerializationFromSerializer( serializer );
		
		if ( !serializer.IsWriting() )
		{
		}
	}
	#endregion
}

/// <summary>
/// Accomplished on the first OpenWorldMap event, which also makes the camera follow the town with
/// the matching name key.
/// </summary>
public class MissionOpenWorldMap : Mission
{
	public MissionOpenWorldMap () : base() {}
	
	
	#region implemented abstract members of Mission
	
	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial_2_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial1_2");
	}
	
	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		if ( missionEvent.type == MissionEvent.EventType.OpenWorldMap )
		{
			Town town = null;
			// Walks every town registered in TownManager and keeps the first whose name equals the
			// key.
			List<Town> towns = TownManager.instance.townIDs.Values.ToList();
			foreach( Town t in towns ) {
				if(t.name == "id_name_luebeck")
				{
					town = t;
					break;
				}
			}
			CameraController.instance.FollowObject( town.transform );

			accomplished = true;
		}
	}
	
	override public void FinalizeSerializationFromSerializer( Serializer serializer )
	{
		base.FinalizeSerializationFromSerializer( serializer );
		
		if ( !serializer.IsWriting() )
		{
		}
	}
	#endregion
}

/// <summary>
/// Counts good tooltip events and is accomplished on the fifth.
/// </summary>
public class MissionGoodInfo : Mission
{
	private int goodCounter = 0;
	private int goodCounterMax = 5;

	private bool showHighlight = true;

	public MissionGoodInfo() : base() {}

	/// <summary>
	/// The constructor does not turn on the good list highlight, so callers run Init to show it.
	/// </summary>
	public void Init()
	{
		GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.GoodList, true);
	}

	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial3_title");
	}
	
	public override string GetDescription()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial3"); 
	}

	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		if ( missionEvent.type == MissionEvent.EventType.ShowGoodToolTipp )
		{
			goodCounter++;

			// Equality decides. With goodCounterMax 5, the fifth event completes the mission, and
			// the mission then stops being open, so the counter never passes 5.
			if( goodCounter == goodCounterMax )
			{
				GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.GoodList, false);
				accomplished = true;
			}
		}
	}
	
	override public void FinalizeSerializationFromSerializer( Serializer serializer )
	{
		base.FinalizeSerializationFromSerializer( serializer );
		
		// After a read, sets the highlight from accomplished so it matches the saved state.
		if ( !serializer.IsWriting() )
		{
			if( !accomplished )
			{
				GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.GoodList, true);
			}
			else
			{
				GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.GoodList, false);
			}
		}
	}
}

/// <summary>
/// Accomplished when the controlled player's money is at least 1900 at the time of a money change
/// event.
/// </summary>
public class MissionEarnMoney : Mission
{
	public MissionEarnMoney() : base() {}

	/// <summary>
	/// Turns on three highlights that OnMissionEvent switches off on completion.
	/// </summary>
	public void Init()
	{
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.Categories, true);
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.SellCount, true);
        GameController.instance.ui.statusBar.SetHighlightMoney(true);
	}

	public override string GetCaption()
	{
		return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial4_title");
	}
	
	public override string GetDescription()
	{
		LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
		// Inserts the 1900 threshold as value 0. Keep it equal to the check in OnMissionEvent.
		helper.AddKeyForValue( 1900f, 0);
		return helper.Replace("id_tut_tutorial4"); 
	}

	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		
		// The event carries only a flag, so the test reads the player's current money. Exactly
		// 1900 counts; 1899.5 does not.
		if (missionEvent.type == MissionEvent.EventType.playerChangeMoney && GameController.instance.ControlledPlayer.Data.Money >= 1900f)
        {
            Debug.Log("Player has more than 1900 Money");
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.Categories, false);
			GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.SellCount, false);
            GameController.instance.ui.statusBar.SetHighlightMoney(false);
            accomplished = true;
        }
	}
	
	override public void FinalizeSerializationFromSerializer( Serializer serializer )
	{
		base.FinalizeSerializationFromSerializer( serializer );
		
		// All three highlights mirror !accomplished after a read: on while unfinished, off once
		// done.
		if ( !serializer.IsWriting() )
		{
			GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.Categories, !accomplished);
			GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.SellCount, !accomplished);
			GameController.instance.ui.statusBar.SetHighlightMoney(!accomplished);
		}
	}
}
