using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Singleton that routes gameplay events to open missions and keeps the triggered and read lists
/// inside one helper so they save and load together.
/// </summary>
public class MissionManager : MonoBehaviour
{
	public static MissionManager instance;

	/* serialization helper */
	MissionSerializationHelper serializationHelper = new MissionSerializationHelper();
	public List<Mission> triggeredMissions
	{
		get { return serializationHelper._triggeredMissions; }
	}
	public List<Mission> readMissions
	{
		get { return serializationHelper._readMissions; }
	}

	public MissionButton missionButton;
	public bool ignoreEvents = false;

	/// <summary>
	/// Events are dropped while ignoreEvents is set or no scenario is loaded. The scenario is
	/// notified after every mission has seen the event.
	/// </summary>
	public void OnMissionEvent( MissionEvent missionEvent )
	{
		if ( ignoreEvents ) 
		{ 
			return;
		}

		// If no scenario loaded, no missions are active. This can happen when serialisation is performed - because creating the
		// serializable object may trigger one or more events.
		if( ScenarioManager.instance.currentScenario == null )
		{
			return;
		}

		// Access a CLONE of the list of triggered missions - because calling mission.OnMissionEvent
		// below may cause triggeredMissions to be modified (triggered or accomplished missions
		// will be removed from the list). 
		List<Mission> missions = new List<Mission>();
		// Iterating the live list would throw if a mission handler adds or removes missions during
		// the loop.
		foreach( Mission mission in serializationHelper._triggeredMissions )
		{
			missions.Add( mission );
		}

		foreach ( Mission mission in missions )
		{
			// Missions that are accomplished or failed receive nothing further. Reading open can
			// itself mark a timed-out mission as failed.
			if ( mission.open )
			{
				mission.OnMissionEvent( missionEvent );
			}
		}
		
		// Also send events to the scenario object
		ScenarioManager.instance.currentScenario.OnMissionEvent( missionEvent );
	}

	public void OnMissionUpdated( Mission mission )
	{
		missionButton.OnMissionUpdated( mission );
	}

	/// <summary>
	/// Open missions are appended, so the list keeps trigger order. The window is refreshed only
	/// when it is already showing.
	/// </summary>
	public void TriggerMission( Mission mission, bool openMissionWindow )
	{
		serializationHelper._triggeredMissions.Add( mission );
		missionButton.OnMissionAdded();
		if (openMissionWindow) {
			missionButton.OpenMissionWindow (true);
		}
		if( GameController.instance.ui.MissionWindow.activeSelf )
			missionButton.RefreshMissionWindow();
	}

	/// <summary>
	/// Keeps each mission in the read list at most once.
	/// </summary>
	public void MarkMissionAsRead( Mission mission )
	{
		if ( !serializationHelper._readMissions.Contains( mission ) )
		{
			serializationHelper._readMissions.Add( mission );
		}
	}

    /// <summary>
    /// The serializer may replace the helper object, so the result is written back before any
    /// mission list is used again.
    /// </summary>
    public void Serialize(Serializer serializer)
    {
        SerializableNoMonoBehaviour serializable = serializationHelper;
        serializer.SerializeNonMonoObject(ref serializable);
        serializationHelper = (MissionSerializationHelper)serializable;


        // call OnMissionAdded() on all mission buttons
        GameObject[] gameObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];
		foreach (GameObject go in gameObjects)
		{
			MissionButton missionButton = go.GetComponent<MissionButton>();
			if (missionButton != null)
            {
                missionButton.OnMissionAdded();
            }
		}

    }

	public void Clear()
	{
		triggeredMissions.Clear();
		readMissions.Clear();
	}

	// Use this for initialization
	void Start ()
	{
		// instance stays null until Start runs, so events or missions touching
		// MissionManager.instance before then fail.
		instance = this;
	}
}
