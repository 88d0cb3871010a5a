/*
 * Teaches marriage in two missions: find a spouse, then marry. On start, every non-player family
 * gets one new woman and one new man with a random age. The marriage highlight in the individual
 * view stays on until the search mission completes. Completing the marriage mission sets up the
 * faction councils, restores the UI and game systems that the family gallery step turned off, and
 * ends the step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TutorialStepMarriage : TutorialStep
{
    private Mission _missionSearchSpouse;
    private Mission _missionMarrySpouse;
    private Boolean startAttack;

    private int monthCounter;

    private Boolean missionStartBattleFinish = true;
    private int monthToWait = 1;

    /// <summary>
    /// Returned by HiglightMarryButton; true only until the search mission completes.
    /// </summary>
    private bool seachSpouse = true;

    public TutorialStepMarriage()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();
        InitAfterLoad();

        List<Family> families = new List<Family>();
        families = CouncilManager.instance.GetAllFamilies();
        for (int i = 0; i < families.Count; i++)
        {
            if (families[i] != GameController.instance.playerFamily)
            {
                Individual lady = new Individual(true, new Location(families[i].hometown), null, null, false, factions._num);
                lady.faction = families[i].council.GetFaction();
                // Random.Range with int arguments excludes the upper bound, so ages fall from 250
                // to 349.
                lady.age = UnityEngine.Random.Range(250, 350);
                lady.family = families[i];
                families[i].AddFamilyMember(lady);

                Individual man = new Individual(false, new Location(families[i].hometown), null, null, false, factions._num);
                man.faction = families[i].council.GetFaction();
                man.age = UnityEngine.Random.Range(250, 350);
                man.family = families[i];
                families[i].AddFamilyMember(man);
            }
        }

        GameController.instance.ui.individualView.canMarry = true;
        _missionSearchSpouse = new MissionSearchSpouse();
        MissionManager.instance.TriggerMission(_missionSearchSpouse, true);
        GameController.instance.ui.individualView.MarriageHighlight(true);
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);

        if (mission == _missionSearchSpouse)
        {
            _missionMarrySpouse = new MissionMarrySpouse();
            MissionManager.instance.TriggerMission(_missionMarrySpouse, true);
            GameController.instance.ui.individualView.MarriageHighlight(false);
            seachSpouse = false;
            // Tops the player's money up to at least 5000: a player with 3000 gets 5000, and one
            // with 7000 keeps 7000.
            if (GameController.instance.ControlledPlayer.Money < 5000)
            {
                GameController.instance.ControlledPlayer.Money = 5000;
            }
        }

        if (mission == _missionMarrySpouse)
        {
            // FinishAfterLoad runs before the step ends, so the UI is restored first.
            this.FinishAfterLoad();
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();

        GameController.instance.ui.individualView.canMarry = true;
        GameController.instance.ui.individualView.MarriageHighlight(true);
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();

        GameController.instance.ui.individualView.MarriageHighlight(false);
        // Shows the status bar buttons again that the family gallery step hid, apart from the
        // family tree ones.
        GameController.instance.InitialSetupFactionCouncils();

        GameController.instance.ui.statusBar.showConvoyListButton.SetActive(true);
        GameController.instance.ui.statusBar.showHanseTownsButton.SetActive(true);
        GameController.instance.ui.statusBar.showFamilyMemberButton.SetActive(true);
        GameController.instance.ui.statusBar.showHanseCouncil.SetActive(true);
        GameController.instance.ui.statusBar.showPoliticsButton.SetActive(true);
        GameController.instance.ui.statusBar.UpdateText();
        StatusBar.instance.editTradeRoutesButton.gameObject.SetActive(true);

        // The message system is shown again as well.
        MessageSystem.instance.gameObject.SetActive(true);
        GameController.instance.preventEvents = false;
        StatusBar.instance.ClearAllPushedSpeedsAndResumeGame();
    }

    public override void OnNextMonth()
    {
        base.OnNextMonth();
    }

    public override float GetMinZoomLevelCamera(Vector3 pos)
    {
        return 0f;
    }

    public override float GetBorderMapColorValue(Color c)
    {
        return c.g;
    }

    public override bool HiglightMarryButton()
    {
        return this.seachSpouse;
    }
}
