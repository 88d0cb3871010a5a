/*
 * TutorialStep is the shared tutorial base. It turns the border map into a red-channel threshold,
 * sets fixed zoom limits, turns off standing updates, and opens the mission window on
 * InitAfterLoad. TutorialStepFindLetter triggers a MissionFindLetter. When that mission is
 * accomplished, it moves the scenario on and closes the individual view.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class TutorialStep : ScenarioStep {
    /// <summary>
    /// Example: a red value of 0.7 gives 1, and 0.3 gives 0.
    /// </summary>
    public override float GetBorderMapColorValue(Color c) { return c.r >= 0.5f ? 1f : 0f; }

    public override void InitAfterLoad() {
        base.InitAfterLoad();
        MissionManager.instance.missionButton.OpenMissionWindow(true);
    }

    public override float GetMaxZoomLevelForForbiddenPos() { return 100f; }
    public override float GetMinZoomLevelCamera(Vector3 pos) { return 50f; }
    public override bool IsStandingUpdated() {
        return false;
    }
}

public class TutorialStepFindLetter : TutorialStep {
    Mission _mission;

    public override void OnStepStarted() {
        base.OnStepStarted();
        _mission = new MissionFindLetter();
        MissionManager.instance.TriggerMission(_mission, true);
    }

    public override void OnMissionWindowTriggered() {
        base.OnMissionWindowTriggered();
    }

    public override void OnMissionAccomplished(Mission mission) {
        base.OnMissionAccomplished(mission);
        if (mission == _mission) {
            // The next step starts before the individual view closes.
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
            GameController.instance.ui.individualView.CloseWindow();
        }
    }

    public override void FinishAfterLoad() {
        base.FinishAfterLoad();
        // On completion, or when a completed step is replayed after a load, the player's parents
        // are removed through KillParents.
        GameController.instance.ui.familyTree.playerParentsFrame.KillParents();
    }

    public override void InitAfterLoad() {
        base.InitAfterLoad();
        MissionFindLetter mission = _mission as MissionFindLetter;
        // After a load, if the mission is not yet accomplished, the letter is shown again. If it
        // was open, it is reopened through OpenLetterNoEvent.
        if (!mission.accomplished) {
            FindObjectOfType<ClickOnParents>().ShowLetter();
            if (mission.letterOpen) {
                FindObjectOfType<TutorialFathersLetter>().OpenLetterNoEvent();
            }
        }
    }
}
