/*
 * Base class for scenario steps. Every hook here does nothing, and every query returns a neutral
 * default. Scenario forwards game events and UI queries to its steps, and subclasses override only
 * what they need. Steps are started and ended by Scenario.EndCurrentStep.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ScenarioStep : SerializableMonoBehaviour {
    public virtual void OnStepStarted() { }
    public virtual void OnStepEnded() { }
    public virtual void OnHintWindowTriggered() { }
    public virtual void OnMissionWindowTriggered() { }
    public virtual void OnMissionWindowClosed() { }
    public virtual void OnMissionWindowOpen() { }
    public virtual void OnMissionAccomplished(Mission mission) { }
    public virtual void OnMissionFailed(Mission mission) { }
    public virtual void OnToggleFamilyTree() { }
    public virtual void OnMissionEvent(MissionEvent missionEvent) { }
    public virtual void OnNextMonth() { }
    public virtual void OnNextDay() { }
    public virtual void OnOpenLetter() { }
    public virtual void OnCloseLetter() { }
    public virtual void OnOpenWorldMap() { }
    /// <summary>
    /// By default the value is the colour's blue channel.
    /// </summary>
    public virtual float GetBorderMapColorValue(Color c) { return c.b; }
    public virtual float GetMinZoomLevelCamera(Vector3 pos) { return 0f; }
    public virtual float GetMaxZoomLevelForForbiddenPos() { return 0f; }
    public virtual bool OnlyLuebeck() { return false; }
    public virtual bool HiglightAgentButton() { return false; }
    public virtual bool HiglightCaptainButton() { return false; }
    public virtual bool HiglightMarryButton() { return false; }
    public virtual bool HiglightNewShip() { return false; }
    public virtual bool BlockSellShip() { return false; }
    public virtual bool BlockAutoCouncilGame() { return false; }
    public virtual bool BlockCouncilBell() { return false; }
    public virtual bool BlockMessageOption2() { return false; }
    public virtual bool TutorialBattle() { return false; }
    public virtual bool TutorialElection() { return false; }
    public virtual bool BlockWorldRightClick() { return false; }
    public virtual bool BlocShipUndock() { return false; }
    /// <summary>
    /// Scenario.RestoreAfterLoad calls InitAfterLoad on completed steps and on the current step. It
    /// calls FinishAfterLoad only on the completed steps, after InitAfterLoad.
    /// </summary>
    public virtual void InitAfterLoad() { }
    public virtual void FinishAfterLoad() { }
    /// <summary>
    /// True by default; TutorialStep overrides this to false.
    /// </summary>
    public virtual bool IsStandingUpdated() { return true; }
    public virtual string GetTitle() { return string.Empty; }
}
