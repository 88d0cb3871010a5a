/// <summary>
/// Tutorial step that, once started, creates a get-Kontor mission, hands it to the mission manager,
/// and ends the current scenario step when that same mission is reported accomplished.
/// </summary>
public class CarrotMissionGetKontor : TutorialStep
{
	private Mission _mission;

	public override void OnStepStarted()
	{
		base.OnStepStarted();
		_mission = new MissionGetKontor("id_mission_getkontor_title", "id_mission_getkontor", null);
		MissionManager.instance.TriggerMission(_mission, true);
		InitAfterLoad();
	}

	public override void OnMissionAccomplished(Mission mission)
	{
		base.OnMissionAccomplished(mission);
		if (mission == _mission)
		{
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
