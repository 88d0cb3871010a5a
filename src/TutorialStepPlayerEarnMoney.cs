/*
 * Triggers a single earn-money mission, initialised before it is triggered, and ends the step once
 * that mission is accomplished; the other overrides only call the base.
 */
using UnityEngine;

public class TutorialStepPlayerEarnMoney : TutorialStep
{
    private MissionEarnMoney _mission;

    public TutorialStepPlayerEarnMoney()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        _mission = new MissionEarnMoney();
        _mission.Init();
        MissionManager.instance.TriggerMission(_mission, true);
    }

    public override void OnMissionWindowTriggered()
    {
        base.OnMissionWindowTriggered();
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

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
