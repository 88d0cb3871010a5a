/*
 * Triggers a single load-ship mission and ends the step when it completes; while the step is
 * active, undocking and selling ships are blocked.
 */
using UnityEngine;

public class TutorialStepLoadShip : TutorialStep
{
    private Mission _mission;

    public TutorialStepLoadShip()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();
        MissionLoadShip tmpMission = new MissionLoadShip();
        // Initialize runs before the mission is stored and triggered.
        tmpMission.Initialize();
        _mission = tmpMission;
        MissionManager.instance.TriggerMission(_mission, true);
        InitAfterLoad();
    }

    public override bool BlocShipUndock()
    {
        return true;
    }

    public override bool BlockSellShip()
    {
        return true;
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        if (mission == _mission)
        {
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }
}
