/*
 * Tutorial step that creates a MissionByTransporter, initialises it, triggers it, and highlights
 * the first fleet ship when a ship is added. While the step runs, its overrides return true for
 * highlighting the new ship and for blocking world right-click and ship selling. When its mission
 * is accomplished, FinishAfterLoad shows the status bar buttons again and clears the harbour tab
 * highlight before the step ends.
 */
using UnityEngine;

public class TutorialStepByTransporter : TutorialStep
{
    private MissionByTransporter _mission;

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        _mission = new MissionByTransporter();
        // Init runs before TriggerMission, so the mission is set up by the time the manager
        // receives it.
        _mission.Init();
        MissionManager.instance.TriggerMission(_mission, true);
    }

    public override bool OnlyLuebeck()
    {
        return true;
    }

    public override void OnMissionWindowTriggered()
    {
        base.OnMissionWindowTriggered();
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        if (missionEvent.type == MissionEvent.EventType.AddShipToPlayerFleet)
        {
            // Indexes the first fleet entry, so the fleet must be non-empty when this event
            // arrives.
            GameController.instance.playerFleet[0].SetHighlight(true);
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);
        if (mission == _mission)
        {
            // The UI is restored before EndCurrentStep, so the buttons are already visible when
            // the scenario moves to the next step.
            FinishAfterLoad();
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override bool HiglightNewShip()
    {
        return true;
    }

    public override bool BlockWorldRightClick()
    {
        return true;
    }

    public override bool BlockSellShip()
    {
        return true;
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();
        GameController.instance.ui.statusBar.showConvoyListButton.SetActive(true);
        GameController.instance.ui.statusBar.showHanseTownsButton.SetActive(true);
        GameController.instance.ui.statusBar.showFamilyMemberButton.SetActive(true);
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabHarbour, false);
    }

}
