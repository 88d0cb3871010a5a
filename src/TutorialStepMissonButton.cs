/*
 * Waits for the player to close the letter, then shows the family member button and triggers the
 * mission-window mission, whose completion ends the step. The mission object is created at start
 * but only triggered from OnCloseLetter.
 */
using UnityEngine;

public class TutorialStepMissonButton : TutorialStep
{
    private Mission _mission;

    public TutorialStepMissonButton()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        this._mission = new MissionMissionWindow();
    }

    public override void OnCloseLetter()
    {
        base.OnCloseLetter();

        GameController.instance.ui.statusBar.showFamilyMemberButton.SetActive(true);
        MissionManager.instance.TriggerMission(_mission, true);
    }

    public override void OnMissionWindowTriggered()
    {
        base.OnMissionWindowTriggered();
    }

    public override void OnOpenWorldMap()
    {
        base.OnOpenWorldMap();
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

        // Keeps the family member button visible when the step is set up again.
        GameController.instance.ui.statusBar.showFamilyMemberButton.SetActive(true);
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();
    }
}
