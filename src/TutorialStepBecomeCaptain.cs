/*
 * A tutorial step that creates and triggers a MissionBecomeShipCaptain. While it runs, it blocks
 * selling and undocking ships and asks for the captain button and the new ship to be highlighted.
 * When that mission is accomplished, it clears the highlights and moves the scenario on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepBecomeCaptain : TutorialStep {
    MissionBecomeShipCaptain _mission;
    Town _targetTown;
    public override void OnStepStarted() {
        base.OnStepStarted();
        _mission = new MissionBecomeShipCaptain();
        _mission.Init();
        MissionManager.instance.TriggerMission(_mission, true);
        // The UI setup lives in InitAfterLoad, so a fresh start and a reload from a save share it.
        InitAfterLoad();
    }

    public override bool BlockSellShip() {
        Debug.LogError(_mission);
        return true;
    }

    public override void OnToggleFamilyTree() {
        if (GameController.instance.ui.familyMenuOpen) {
        }
    }

    public override bool HiglightCaptainButton() {
        return true;
    }

    public override bool HiglightNewShip() {
        return true;
    }

    public override bool BlocShipUndock() {
        return true;
    }

    public override void OnMissionEvent(MissionEvent missionEvent) {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.AddShipToPlayerFleet) {
            Debug.LogError("TutorialStepBecomeCaptain: AddShipToPlayerFleet");
        }
    }

    public override void OnMissionAccomplished(Mission mission) {
        base.OnMissionAccomplished(mission);
        if (mission == _mission) {
            // Highlights are cleared before EndCurrentStep starts the next step. This relies on
            // the player fleet having at least one ship at index 0.
            FinishAfterLoad();
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override void InitAfterLoad() {
        base.InitAfterLoad();
        GameController.instance.ui.individualView.canBeCaptain = true;
    }

    public override void FinishAfterLoad() {
        base.FinishAfterLoad();
        GameController.instance.ui.individualView.SetCaptainHiglight(false);
        GameController.instance.playerFleet[0].SetHighlight(false);
    }
}
