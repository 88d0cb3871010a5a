/*
 * Scenario step that reacts to the discovery of America: it triggers a mission to reach the town
 * named id_name_jamestown, and when that mission is accomplished it raises the player family's
 * standing by 1000 with the family head as the only candidate, then ends the step.
 */
using System.Collections.Generic;
using System.Linq;

public class CarrotMissionReachAmerica : ScenarioStep
{
	private Mission _mission;

	public override void OnStepStarted()
	{
		base.OnStepStarted();
		InitAfterLoad();
	}

	public override void OnMissionEvent(MissionEvent missionEvent)
	{
		base.OnMissionEvent(missionEvent);
		if (missionEvent.type == MissionEvent.EventType.DiscoverAmerica)
		{
			List<Town> list = TownManager.instance.townIDs.Values.ToList();
			Town town = null;
			foreach (Town item in list)
			{
				if (item.name == "id_name_jamestown")
				{
					town = item;
					break;
				}
			}
			// Each DiscoverAmerica event creates a new mission and overwrites _mission, so only
			// the most recent one ends the step; town stays null if no name matches.
			_mission = new MissionReachTown("id_mission_reachAmericanTown_title", "id_mission_reachAmericanTown", town);
			MissionManager.instance.TriggerMission(_mission, true);
		}
	}

	public override void OnMissionAccomplished(Mission mission)
	{
		base.OnMissionAccomplished(mission);
		if (mission == _mission)
		{
			List<Individual> candidatesForAction = new List<Individual>
			{
				GameController.instance.playerFamily.paterfamilias
			};
			GameController.instance.playerFamily.council.CouncilFactionData.familyDiplomacy.ChangeStanding(GameController.instance.playerFamily, 1000f, candidatesForAction);
			ScenarioManager.instance.currentScenario.EndCurrentStep(true);
		}
	}

	public override void InitAfterLoad()
	{
		base.InitAfterLoad();
	}

	public override void FinishAfterLoad()
	{
		base.FinishAfterLoad();
	}
}
