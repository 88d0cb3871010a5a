/*
 * Tutorial step for a mission that combines becoming a commercial agent with selling office goods
 * in the town named "id_name_luebeck". It makes the player clickable in the family tree, finds the
 * target town, and triggers the mission. When a commercial-agent job lands in that town, it shows
 * the family tree button. The step ends when its own mission is accomplished.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialStepBecomeCommercialAgentAndSellGoods : TutorialStep
{
    private Mission _mission;
    private Town _targetTown;

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        GameController.instance.ui.familyTree.MakePlayerClickable();

        List<Town> towns = TownManager.instance.townIDs.Values.ToList();
        // The first matching town wins; if no name matches, the mission receives a null town.
        foreach (Town t in towns)
            if (t.name == "id_name_luebeck")
            {
                this._targetTown = t;
                break;
            }

        this._mission = new MissionBecomeCommercialAgentAndSellOfficeGoods(this._targetTown);
        MissionManager.instance.TriggerMission(this._mission, false);
    }

    public override bool OnlyLuebeck()
    {
        return true;
    }

    public override void OnToggleFamilyTree()
    {
        if (!GameController.instance.ui.familyMenuOpen)
        {
        }
    }

    public override void OnMissionWindowTriggered()
    {
        base.OnMissionWindowTriggered();
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        if (missionEvent.type == MissionEvent.EventType.IndividualGetsJob)
        {
            MissionEventIndividualGetsJob missionEventIndividualGetsJob = (MissionEventIndividualGetsJob)missionEvent;
            // Both the job mode and the reference to the target town must match; a commercial
            // agent placed in another town leaves the button hidden.
            if (missionEventIndividualGetsJob.mode == Jobmode.commercialAgent && missionEventIndividualGetsJob.location == this._targetTown)
            {
                Debug.LogError("Set Worldmap active");
                GameController.instance.ui.statusBar.familyTreeButton.SetActive(true);
            }
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        // Other missions finishing do not end this step.
        if (mission == this._mission)
        {
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }
}
