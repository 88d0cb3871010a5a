/*
 * Runs a scenario as an ordered list of steps, one at a time. StartScenario resets the index to -1
 * and calls EndCurrentStep(true), which moves to step 0. Each step then calls EndCurrentStep when
 * it is done: success moves to the next step, and failure clears the current step and tells
 * ScenarioManager. Passing the last step reports the scenario as accomplished. Game events go to
 * the current step and then to the permanent background step. Most queries ask the current step,
 * then the background step, then fall back to a default, while the Block and Tutorial queries ask
 * only the current step.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scenario : SerializableMonoBehaviour {
    public UnserializedString titleID;
    public ScenarioStep[] scenarioStepSequence;
    /// <summary>
    /// Null means no step is active, which scenarioRunning reports; it is null before start, after
    /// a failure and after the last step.
    /// </summary>
    ScenarioStep      _currentStep;
    /// <summary>
    /// Index of the active step: -1 before the first step, and scenarioStepSequence.Length after
    /// the last one. A failure leaves it on the failed step.
    /// </summary>
    int _currentIndex = -1;
    [SerializeField]
    ScenarioStep _permanentBackgroundStep;

    public bool scenarioRunning { get { return _currentStep != null; } }

    /// <summary>
    /// Worked example with 3 steps: StartScenario sets the index to -1, so this call moves it to 0
    /// and starts step 0. Three more successful calls move it to 1, then 2, then 3; since 3 is not
    /// less than 3, the current step is cleared and the manager is told.
    /// </summary>
    public void EndCurrentStep(bool accomplished) {
        if (!accomplished) {
            // On failure the outgoing step gets no OnStepEnded call, and the OnStepStarted block
            // below is skipped because _currentStep is now null.
            _currentStep = null;
            ScenarioManager.instance.OnCurrentScenarioFailed();
            return;
        }
        else {
            if (_currentStep != null) {
                // The outgoing step ends before the index moves, so it finishes its work before
                // the next step starts.
                _currentStep.OnStepEnded();
            }
            _currentIndex++;
            if (_currentIndex < scenarioStepSequence.Length) {
                _currentStep = scenarioStepSequence[_currentIndex];
            }
            else {
                _currentStep = null;
                // The manager switches back to its empty placeholder scenario, so a new scenario
                // can be started.
                ScenarioManager.instance.OnCurrentScenarioAccomplished();
            }
        }

        // This runs after _currentStep already points at the new step, so anything OnStepStarted
        // triggers sees that step as current.
        if (_currentStep != null) {
            _currentStep.OnStepStarted();
        }
    }

    public void StartScenario() {
        // Does nothing while a step is running. After a failure or after the last step,
        // _currentStep is null, so the scenario can start again from step 0.
        if (_currentStep == null) {
            _currentIndex = -1;
            EndCurrentStep(true);
        }
    }

    /// <summary>
    /// Each forwarder passes the event to both steps: the current step first, then the background
    /// step.
    /// </summary>
    public void OnHintWindowTriggered() {
        if (_currentStep != null) {
            _currentStep.OnHintWindowTriggered();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnHintWindowTriggered();
        }
    }

    public void OnMissionWindowTriggered() {
        if (_currentStep != null) {
            _currentStep.OnMissionWindowTriggered();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionWindowTriggered();
        }
    }

    public void OnMissionWindowClosed() {
        if (_currentStep != null) {
            _currentStep.OnMissionWindowClosed();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionWindowClosed();
        }
    }

    public void OnMissionWindowOpen() {
        if (_currentStep != null) {
            _currentStep.OnMissionWindowOpen();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionWindowOpen();
        }
    }

    public bool OnlyLuebeck() {
        // When a current step exists, its answer is returned even if it is false; the background
        // step is asked only when there is no current step.
        if (_currentStep != null) {
            return _currentStep.OnlyLuebeck();
        }
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.OnlyLuebeck();
        }
        return false;
    }

    public bool IsStandingUpdated() {
        if (_currentStep != null) {
            return _currentStep.IsStandingUpdated();
        }
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.IsStandingUpdated();
        }
        // The fallback of true matches ScenarioStep's own default for this query.
        return true;
    }

    public bool HiglightAgentButton() {
        if (_currentStep != null) {
            return _currentStep.HiglightAgentButton();
        }
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.HiglightAgentButton();
        }
        return false;
    }

    public bool HiglightCaptainButton() {
        if (_currentStep != null) {
            return _currentStep.HiglightCaptainButton();
        }
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.HiglightCaptainButton();
        }
        return false;
    }

    public bool HiglightMarryButton() {
        // Unlike the other Higlight queries, this one never asks the background step.
        if (_currentStep != null) {
            return _currentStep.HiglightMarryButton();
        }
        return false;
    }

    public bool HiglightNewShip() {
        if (_currentStep != null) {
            return _currentStep.HiglightNewShip();
        }
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.HiglightNewShip();
        }
        return false;
    }

    public void OnMissionAccomplished(Mission mission) {
        if (_currentStep != null) {
            _currentStep.OnMissionAccomplished(mission);
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionAccomplished(mission);
        }
    }

    public void OnMissionFailed(Mission mission) {
        if (_currentStep != null) {
            _currentStep.OnMissionFailed(mission);
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionFailed(mission);
        }
    }

    public void OnToggleFamilyTree() {
        if (_currentStep != null) {
            _currentStep.OnToggleFamilyTree();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnToggleFamilyTree();
        }
    }

    public void OnCloseLetter() {
        if (_currentStep != null) {
            _currentStep.OnCloseLetter();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnCloseLetter();
        }
    }

    public void OnOpenWorldMap() {
        if (_currentStep != null) {
            _currentStep.OnOpenWorldMap();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnOpenWorldMap();
        }
    }

    public void OnMissionEvent(MissionEvent missionEvent) {
        if (_currentStep != null) {
            _currentStep.OnMissionEvent(missionEvent);
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnMissionEvent(missionEvent);
        }
    }

    public void OnNextMonth() {
        if (_currentStep != null) {
            _currentStep.OnNextMonth();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnNextMonth();
        }
    }

    public void OnNextDay() {
        if (_currentStep != null) {
            _currentStep.OnNextDay();
        }
        if (_permanentBackgroundStep != null) {
            _permanentBackgroundStep.OnNextDay();
        }
    }

    public float GetBorderMapColorValue(Color c) {
        if (_currentStep != null) {
            return _currentStep.GetBorderMapColorValue(c);
        }
        else
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.GetBorderMapColorValue(c);
        }
        // The fallback returns the blue channel, the same as the ScenarioStep default.
        return c.b;
    }

    public float GetMaxZoomLevelForForbiddenPos() {
        if (_currentStep != null) {
            return _currentStep.GetMaxZoomLevelForForbiddenPos();
        }
        else
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.GetMaxZoomLevelForForbiddenPos();
        }
        return 0f;
    }

    public float GetMinZoomLevelCamera(Vector3 pos) {
        if (_currentStep != null) {
            return _currentStep.GetMinZoomLevelCamera(pos);
        }
        else
        if (_permanentBackgroundStep != null) {
            return _permanentBackgroundStep.GetMinZoomLevelCamera(pos);
        }
        return 0f;
    }

    public void RestoreAfterLoad() {
        // Relies on the loaded _currentIndex. Example with index 2: steps 0 and 1 get
        // InitAfterLoad and then FinishAfterLoad, and step 2 gets only InitAfterLoad. With index
        // -1, nothing runs. With an index equal to Length, every step gets both calls.
        for (int i = 0; i < _currentIndex; i++) {
            scenarioStepSequence[i].InitAfterLoad();
            scenarioStepSequence[i].FinishAfterLoad();
        }
        // This bound check keeps the -1 and past-the-end index values out of the array access.
        if (_currentIndex >= 0 && _currentIndex < scenarioStepSequence.Length) {
            scenarioStepSequence[_currentIndex].InitAfterLoad();
        }
    }

    public bool BlockSellShip() {
        // The Block and Tutorial queries ask only the current step and ignore the background step;
        // with no current step they return false.
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlockSellShip();
        }
        return block;
    }

    public bool BlockAutoCouncilGame() {
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlockAutoCouncilGame();
        }
        return block;
    }

    public bool BlockCouncilBell() {
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlockCouncilBell();
        }
        return block;
    }

    public bool BlockMessageOption2() {
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlockMessageOption2();
        }
        return block;
    }

    public bool TutorialBattle() {
        bool enable = false;
        if (_currentStep != null) {
            enable = _currentStep.TutorialBattle();
        }
        return enable;
    }

    public bool TutorialElection() {
        bool enable = false;
        if (_currentStep != null) {
            enable = _currentStep.TutorialElection();
        }
        return enable;
    }

    public bool BlockWorldRightClick() {
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlockWorldRightClick();
        }
        return block;
    }

    public bool BlocShipUndock() {
        bool block = false;
        if (_currentStep != null) {
            block = _currentStep.BlocShipUndock();
        }
        return block;
    }

    public string GetTitle() {
        // The title comes from the localized value of titleID and does not depend on any step.
        return LocalizationManager.instance.GetLocalizedValue(titleID.value);
    }
}
