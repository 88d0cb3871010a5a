/*
 * Guides the player to Nowgorod in three missions: set a ship's target to the town, dock there,
 * then deliver 50 of salt. OnMissionEvent marks the first two missions accomplished when a convoy
 * of the player's fleet targets or docks at the target town. OnMissionAccomplished creates the
 * next mission and, after the last one, ends the step. The town crest is highlighted only while
 * the delivery mission runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialStepFindNowgorod : TutorialStep
{
    private Mission _mission;
    private Mission _mission2;
    private Mission _mission3;
    private Town _targetTown;

    private goodId _goodID;

    public TutorialStepFindNowgorod()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        List<Town> tmpTownList = Enumerable.ToList(TownManager.instance.townIDs.Values);
        foreach (Town town in tmpTownList)
        {
            if (town.name == "id_name_nowgorod")
            {
                _targetTown = town;
                break;
            }
        }

        // Finds the goodId whose name ID is salt; if no good matches, _goodID keeps its default
        // value.
        foreach (KeyValuePair<goodId, Good> goodPair in GameController.instance.mBaseGoods)
        {
            if (goodPair.Value.mGoodNameID == "salt")
            {
                _goodID = goodPair.Key;
                break;
            }
        }

        _mission = new MissionFindNowgorod();
        MissionManager.instance.TriggerMission(_mission, false);

        InitAfterLoad();
    }

    public override bool BlockSellShip()
    {
        return true;
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        if (missionEvent.type == MissionEvent.EventType.ShipTargetTown)
        {
            MissionEventShipTargetTown tmpEvent = (MissionEventShipTargetTown)missionEvent;
            // Ignores convoys outside the player's fleet and events for other towns; the null
            // checks skip events that arrive with no controller or fleet.
            if (GameController.instance != null && GameController.instance.playerFleet != null &&
                GameController.instance.playerFleet.Contains(tmpEvent.convoy) && tmpEvent.town == _targetTown)
            {
                if (_mission != null)
                {
                    _mission.accomplished = true;
                }
            }
        }

        if (missionEvent.type == MissionEvent.EventType.ShipDockOnTown)
        {
            MissionEventShipDockOnTown tmpEvent = (MissionEventShipDockOnTown)missionEvent;
            if (GameController.instance != null && GameController.instance.playerFleet != null &&
                GameController.instance.playerFleet.Contains(tmpEvent.convoy) && tmpEvent.town == _targetTown)
            {
                // _mission2 is null until the first mission completes, so docking earlier
                // completes nothing.
                if (_mission2 != null)
                {
                    _mission2.accomplished = true;
                }
            }
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        if (mission == _mission)
        {
            _mission2 = new MissionArriveTown(_targetTown, "id_tut_tutorial10_title", "id_tut_tutorial10");
            MissionManager.instance.TriggerMission(_mission2, true);
        }

        if (mission == _mission2)
        {
            _targetTown.townCrest.SetHighlight(true);
            // The delivery mission asks for 50 units of salt at the target town.
            _mission3 = new MissionDeliverGoodsTutorial(_goodID, _targetTown, 50, "id_tut_tutorial11_title", "id_tut_tutorial11");
            MissionManager.instance.TriggerMission(_mission3, true);
        }

        if (mission == _mission3)
        {
            _targetTown.townCrest.SetHighlight(false);
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();

        // Clears pushed speeds each time this runs, and restores the crest highlight only when the
        // arrival mission was already done, which matches the state OnMissionAccomplished sets
        // while delivery is pending.
        GameController.instance.ui.statusBar.ClearAllPushedSpeedsAndResumeGame();
        if ( _mission2 != null && _mission2.accomplished)
        {
            _targetTown.townCrest.SetHighlight(true);
        }
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();

        _targetTown.townCrest.SetHighlight(false);
    }

    public override float GetMinZoomLevelCamera(Vector3 pos)
    {
        return 0f;
    }
}
