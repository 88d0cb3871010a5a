/// <summary>
/// Scenario step that reads the player family's current standing with the Hanse council, triggers a
/// mission to reach that standing plus 10 (for example 35 becomes 45), and, when that mission is
/// accomplished, adds 2000 to the controlled player's money and ends the step.
/// </summary>
public class CarrotMissionReputationForHanse : ScenarioStep
{
	private Mission _mission;

	private int reward = 2000;

	public override void OnStepStarted()
	{
		base.OnStepStarted();
		FactionCouncil factionCouncil = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		int num = factionCouncil.CouncilFactionData.familyDiplomacy.GetStanding(GameController.instance.GetFamilyFor(GameController.instance.ControlledPlayer));
		num += 10;
		LocalizationDictionaryHelper ldh = new LocalizationDictionaryHelper();
		ldh.AddKeyForValue(num, 0);
		_mission = new MissionGetReputationForFaction("id_mission_getreputationForHanse_title", factions.hanse, num);
		MissionManager.instance.TriggerMission(_mission, true);
		InitAfterLoad();
	}

	public override void OnMissionAccomplished(Mission mission)
	{
		base.OnMissionAccomplished(mission);
		if (mission == _mission)
		{
			GameController.instance.ControlledPlayer.Money += 2000f;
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
