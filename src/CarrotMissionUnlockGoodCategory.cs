/*
 * Tutorial step that, on start, looks up the town whose name is id_name_luebeck and keeps it as
 * the target, and ends the step when its stored mission is reported accomplished.
 */
using System.Linq;
using UnityEngine;

public class CarrotMissionUnlockGoodCategory : TutorialStep
{
	private Mission _mission;

	private Town _targetTown;

	public override void OnStepStarted()
	{
		base.OnStepStarted();
		foreach (Town item in TownManager.instance.townIDs.Values.ToList())
		{
			// Logs every town visited, including the match, at error level.
			Debug.LogError("CarrotMissionUnlockGoodCategory " + item.name);
			if (item.name == "id_name_luebeck")
			{
				_targetTown = item;
				break;
			}
		}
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
