/*
 * Tutorial step that finds the town named "id_name_luebeck", starts a commercial-agent mission for
 * it, and changes UI visibility and highlights as mission events arrive. The family tree button is
 * hidden at start and shown again only when an IndividualGetsJob event reports a commercial agent
 * in that town. That outcome is kept in isAgentInTargetTown so that InitAfterLoad can rebuild the
 * same UI after a load. Opening the mission window turns on the agent-button highlight that
 * HiglightAgentButton reports, and the step ends when its own mission is accomplished.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialStepBecomeCommercialAgent : TutorialStep
{
    /// <summary>
    /// The mission started by this step; OnMissionAccomplished compares against this reference so
    /// that other missions do not end the step.
    /// </summary>
    private Mission _mission;
    private Town _targetTown;

    private bool highlightAgentButton;
    /// <summary>
    /// Set once the commercial agent is placed in the target town; InitAfterLoad reads it to decide
    /// whether to restore the UI from after that point.
    /// </summary>
    private bool isAgentInTargetTown;

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        GameController.instance.ui.statusBar.familyTreeButton.SetActive(false);

        List<Town> towns = TownManager.instance.townIDs.Values.ToList();
        // Stops at the first matching town; if none matches, _targetTown stays null and the
        // mission is built with null.
        foreach (Town t in towns)
            if (t.name == "id_name_luebeck")
            {
                this._targetTown = t;
                break;
            }

        this._mission = new MissionBecomeCommercialAgent(this._targetTown);
        MissionManager.instance.TriggerMission(this._mission, false);
    }

    public override void OnToggleFamilyTree()
    {
        if (!GameController.instance.ui.familyMenuOpen)
        {
            return;
        }

    }

    public override bool OnlyLuebeck()
    {
        return true;
    }

    public override bool HiglightAgentButton()
    {
        // Logs on every call, so the output repeats as often as callers poll this.
        Debug.Log("highlightAgentButton " + highlightAgentButton);
        return highlightAgentButton;
    }

    public override void OnMissionWindowOpen()
    {
        base.OnMissionWindowOpen();
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        // This check stands apart from the if/else chain below, so an OpenMissionWindow event also
        // reaches the third branch there and runs both blocks.
        if(missionEvent.type == MissionEvent.EventType.OpenMissionWindow)
        {
            highlightAgentButton = true;
        }

        if (missionEvent.type == MissionEvent.EventType.IndividualGetsJob)
        {
            MissionEventIndividualGetsJob missionEventIndividualGetsJob = (MissionEventIndividualGetsJob)missionEvent;
            // The town is compared by reference, so only a job in the exact Town object found at
            // start counts.
            if (missionEventIndividualGetsJob.mode == Jobmode.commercialAgent && missionEventIndividualGetsJob.location == this._targetTown)
            {
                isAgentInTargetTown = true;

                // Turns off both the flag and the visible highlight, so the agent button is no
                // longer marked once the goal is met.
                highlightAgentButton = false;
                GameController.instance.ui.individualView.SetAgentHiglight(false);

                GameController.instance.ui.statusBar.familyTreeButton.SetActive(true);
                GameController.instance.ui.statusBar.familyTreeWorldMapParent.SetActive(true);
            }
        }
        else if (missionEvent.type == MissionEvent.EventType.OpenIndividualView)
        {
            GameController.instance.ui.familyTree.playerParentsFrame.SetHighlightPlayer(false);
        }
        else if(missionEvent.type == MissionEvent.EventType.OpenMissionWindow)
        {
            GameController.instance.ui.familyTree.MakePlayerClickable();
            GameController.instance.ui.individualView.canBeAgent = true;
            GameController.instance.ui.statusBar.missionButton.GetComponent<MissionButton>().SetHighlight(false);
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        // Only this step's own mission ends the step; any other accomplished mission is passed to
        // the base class and otherwise ignored.
        if (mission == this._mission)
        {
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();

        // The button is hidden first and then shown again below only if the agent was already
        // placed, which mirrors the two states reached through OnStepStarted and OnMissionEvent.
        GameController.instance.ui.statusBar.familyTreeButton.SetActive(false);

        GameController.instance.ui.familyTree.MakePlayerClickable();
        GameController.instance.ui.individualView.canBeAgent = true;

        GameController.instance.ui.statusBar.missionButton.GetComponent<MissionButton>().SetHighlight(false);

        if (isAgentInTargetTown)
        {
            GameController.instance.ui.familyTree.playerParentsFrame.SetHighlightPlayer(false);
            GameController.instance.ui.individualView.SetAgentHiglight(false);

            GameController.instance.ui.statusBar.familyTreeButton.SetActive(true);
            GameController.instance.ui.statusBar.familyTreeWorldMapParent.SetActive(true);
        }

        CameraController.instance.InitCameraForTutorial();
    }
}
