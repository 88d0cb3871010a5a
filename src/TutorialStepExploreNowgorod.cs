/*
 * Runs a chain of seven tutorial missions in the Nowgorod town. The player opens the production
 * and consumption tabs, then the council, starts an election, selects a council member, runs the
 * election, sees its outcome and finally undocks. Each mission is created only when
 * OnMissionAccomplished sees the previous one finish, so the mission fields fill in order and
 * later ones stay null until their turn. OnMissionEvent turns game UI events into the accomplished
 * flag of the current mission. The crest of the target town is highlighted while the step runs.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using UnityEngine;

public class TutorialStepExploreNowgorod : TutorialStep
{
    private MissionOpenTasks _mission;
    private Mission _mission2;
    private Mission _mission3;
    private Mission _mission4;
    private Mission _mission5;
    private Mission _mission6;
    private Mission _mission7;
    private Town _targetTown;

    /// <summary>
    /// Assigned only when the first mission completes; the election event handler and the later
    /// missions read its family.
    /// </summary>
    private Individual bodo; 
    /// <summary>
    /// Set by the RunElection event and read when the fifth mission completes, to pick the won or
    /// lost closing text.
    /// </summary>
    private bool electionWon;

    /// <summary>
    /// Both tabs must be opened in the target town, in either order, before the first mission
    /// counts as done.
    /// </summary>
    private bool tabProductionOpend;
    private bool tabConsumptionOpend;

    /// <summary>
    /// Starts true, so BlockCouncilBell reports the bell as blocked; cleared when the
    /// select-council-member mission completes, just before the run-election mission is triggered.
    /// </summary>
    private bool blockCouncilBell = true;

    public TutorialStepExploreNowgorod()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        // Looks up the target town by its name key; the loop stops at the first match.
        List<Town> tmpTownList = Enumerable.ToList(TownManager.instance.townIDs.Values);
        foreach (Town town in tmpTownList)
        {
            if (town.name == "id_name_nowgorod")
            {
                _targetTown = town;
                break;
            }
        }

        _mission = new MissionOpenTasks();
        ((MissionOpenTasks)_mission).Init();
        MissionManager.instance.TriggerMission(_mission, true);

        // Switches on the crest highlight of the target town found above, so the lookup must come
        // first.
        InitAfterLoad();
    }

    public override bool BlockSellShip()
    {
        return true;
    }

    public override bool BlockCouncilBell()
    {
        return this.blockCouncilBell;
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        // Each tab handler sets its own flag and then checks both, so whichever tab is opened
        // second completes the mission; events from other towns are ignored.
        if (missionEvent.type == MissionEvent.EventType.OpenTownProduction)
        {
            MissionEventOpenTownProduction tmpEvent = (MissionEventOpenTownProduction)missionEvent;
            if (tmpEvent.town == _targetTown)
            {
                tabProductionOpend = true;
                if (tabProductionOpend && tabConsumptionOpend)
                {
                    _mission.accomplished = true;
                }
            }
        }

        if (missionEvent.type == MissionEvent.EventType.OpenTownConsumption)
        {
            MissionEventOpenTownConsumption tmpEvent = (MissionEventOpenTownConsumption)missionEvent;
            if (tmpEvent.town == _targetTown)
            {
                tabConsumptionOpend = true;
                if (tabProductionOpend && tabConsumptionOpend)
                {
                    _mission.accomplished = true;
                }
            }
        }

        if (missionEvent.type == MissionEvent.EventType.OpenTownCouncil)
        {
            MissionEventOpenTownCouncil tmpEvent = (MissionEventOpenTownCouncil)missionEvent;
            if (tmpEvent.town == _targetTown)
            {
                // The null check means a council visit before the second mission exists completes
                // nothing.
                if (_mission2 != null)
                {
                    _mission2.accomplished = true;
                }
            }
        }

        if (missionEvent.type == MissionEvent.EventType.StartElection)
        {
            MissionEventStartElection tmpEvent = (MissionEventStartElection)missionEvent;
            // Starting an election adds 11000 money to the player trader of the bodo family and
            // completes the third mission; unlike the handlers above, this one does not compare
            // the town.
            bodo.family.playerTrader.Money += 11000;
            _mission3.accomplished = true;
        }

        // Any run completes the fifth mission; only a won result sets electionWon, which otherwise
        // stays false.
        if (missionEvent.type == MissionEvent.EventType.RunElection)
        {
            MissionEventRunElection tmpEvent = (MissionEventRunElection)missionEvent;
            if (tmpEvent.won)
            {
                electionWon = true;
            }

            _mission5.accomplished = true;
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        if (mission == _mission)
        {
            // Builds the bodo individual in the target town and attaches it to the family at index
            // 0 of the hanse council's sorted standings; that family's name then labels the
            // council, council-member and closing missions.
            bodo = new Individual(false, new Location(_targetTown), null, null, false, factions._num);
            bodo.age = 648;
            bodo.portraitID = 4;
            bodo.name = "Bodo";
            bodo.faction = factions.hanse;
            bodo.family = CouncilManager.instance.FactionCouncils[factions.hanse].CouncilFactionData.familyDiplomacy.GetSortedStandings(false)[0].Key;
            bodo.family.AddFamilyMember(bodo);
            bodo.male = true;

            _mission2 = new MissionOpenCouncil(bodo.family.familyName);
            MissionManager.instance.TriggerMission(_mission2, true);
        }

        if (mission == _mission2)
        {            
            // Prepares the target town's council for a leader election with bodo as mayor
            // candidate and 5 diplomatic points. It registers the current mayor's complete name
            // with the localization helper before building the start-election mission for that
            // mayor. It also pauses and pushes game speed, which stays pushed until the sixth
            // mission completes.
            _targetTown.Council.WriteSessionHistory(ECouncilSessionTopic.CST_LEADER_ELECTION, 5);
            _targetTown.Council.waitForPlayerAction = 1000;

            bodo.diplomaticPoints = 5;
            _targetTown.Council.AskForNewMayor(true, null);
            _targetTown.mayorCandidate = bodo;

            _targetTown.mayor.currentLocation = new Location(_targetTown);

            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(_targetTown.mayor.CompleteName, 0);

            _mission3 = new MissionStartElection(_targetTown.mayor);
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.ManualElection, false);
            MissionManager.instance.TriggerMission(_mission3, true);
            GameController.instance.ui.statusBar.PauseAndPushSpeed();
        }

        if (mission == _mission3)
        {
            _targetTown.townCrest.SetHighlight(false);
            _mission4 = new MissionSelectCouncilMember(bodo.family.familyName);
            MissionManager.instance.TriggerMission(_mission4, true);
        }

        if (mission == _mission4)
        {
            blockCouncilBell = false;
            _mission5 = new MissionRunElection();
            MissionManager.instance.TriggerMission(_mission5, true);
        }

        // Registers the family name with the localization helper and picks the won or lost closing
        // text from electionWon.
        if (mission == _mission5)
        {
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(bodo.family.familyName, 0);
            if (electionWon)
            {
                _mission6 = new MissionEndElection("id_tut_tutorial17_won", bodo.family.familyName);
            }
            else
            {
                _mission6 = new MissionEndElection("id_tut_tutorial17_lost", bodo.family.familyName);
            }
            MissionManager.instance.TriggerMission(_mission6, true);
        }

        if (mission == _mission6)
        {
            // Rewards the player with a new carrack in the first fleet convoy and 1000 money, then
            // triggers the undock mission for the target town and resumes the paused game.
            GameController.instance.playerFleet[0].CreateShip(ShipType.carrack);
            GameController.instance.ControlledPlayer.Money += 1000;
            _mission7 = new MissionUndockNowgorod(_targetTown);
            MissionManager.instance.TriggerMission(_mission7, true);
            StatusBar.instance.ClearAllPushedSpeedsAndResumeGame();
        }

        if (mission == _mission7)
        {   
            // Ends the step, then removes the crest highlight through FinishAfterLoad.
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);           
            FinishAfterLoad();
        }
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();
        _targetTown.townCrest.SetHighlight(true);
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();
        _targetTown.townCrest.SetHighlight(false);
    }

    /// <summary>
    /// The constant overrides from here on keep council autoplay and the second message option
    /// blocked, put elections and battles in tutorial mode, set the minimum camera zoom to 0 and
    /// take the border map colour value from the green channel.
    /// </summary>
    public override bool BlockAutoCouncilGame()
    {
        return true;
    }

    public override bool BlockMessageOption2()
    {
        return true;
    }

    public override bool TutorialElection()
    {
        return true;
    }

    public override bool TutorialBattle()
    {
        return true;
    }

    public override float GetMinZoomLevelCamera(Vector3 pos)
    {
        return 0f;
    }

    public override float GetBorderMapColorValue(Color c)
    {
        return c.g;
    }
}
