/*
 * Shows the current town's council page: the mayor's name, portrait and crest, one row per faction
 * standing, the time left until the next election, and the two buttons that start one. OnInit
 * casts the owning window to TownMenuController once. OnShowPage and OnUpdatePage both redraw
 * everything through SetData, which reads that reference, so OnInit must run before either. An
 * automatic election goes straight to the town council, while a manual one first waits for an open
 * trading-routes window to close, through a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouncilMenuPage : TabPageController 
{
    [Header("Council Info")]
    [SerializeField] private Text mayorNameText;
    [SerializeField] private RawImage mayorPortrait;
    [SerializeField] private Text nextElectionText;
    [SerializeField] private GameObject startAutomaticElection;
    [SerializeField] private GameObject startManualElection;
    [SerializeField] private CouncilFaction[] factions;
    [SerializeField] FactionCrestAndFamilyIcon mayorCrest;
    [SerializeField] GameObject ButtonMayorAutomatic;
    [SerializeField] GameObject ButtonMayorHighlight;

    private TownMenuController townMenuController;

    /// <summary>
    /// With automatic true the council resolves the election at once; otherwise StartManualElection
    /// runs, either right away or as the close callback of the trading-routes window when that
    /// window is open.
    /// </summary>
    public void StartElection(bool automatic)
    {
        if (automatic)
        {
            townMenuController.CurrentTown.Council.PlayerElectionAutomatic();
        }
        else
        {
            if (GameController.instance.ui.tradingRoutesController.IsOpen)
                GameController.instance.ui.tradingRoutesController.RequestCloseWithCallback(StartManualElection);
            else
                StartManualElection();
        }
    }

    public void ShowMayorInfo()
    {
        SoundManager.instance.PlaySound("UI_click_button");
        GameController.instance.ui.individualView.Init(townMenuController.CurrentTown.mayor,false, false, false);
    }

    public void ShowFactionInfo(int index)
    {
        // The help key is built from the faction enum's name, and index must lie within the
        // factions array.
        string helpKey = "id_tut_faction_" + factions[index].faction.ToString();
        WindowController.ShowHelpText(helpKey);
    }

    protected override void OnInit()
    {
        townMenuController = (TownMenuController) WindowController;
    }

    protected override void OnShowPage()
    {
        MissionManager.instance.OnMissionEvent(new MissionEventOpenTownCouncil(true, townMenuController.CurrentTown));

        SetData();

        // When the scenario blocks the automatic council game, the automatic mayor button is
        // hidden and the highlight object is shown in its place; otherwise the reverse.
        if (ScenarioManager.instance.currentScenario.BlockAutoCouncilGame())
        {
            ButtonMayorAutomatic.SetActive(false);
            ButtonMayorHighlight.SetActive(true);
        }
        else
        {
            ButtonMayorAutomatic.SetActive(true);
            ButtonMayorHighlight.SetActive(false);
        }

    }

    protected override void OnUpdatePage()
    {
        SetData();
    }

    /// <summary>
    /// The mission event is sent before the council starts the manual election.
    /// </summary>
    private void StartManualElection()
    {
        MissionManager.instance.OnMissionEvent(new MissionEventStartElection(true));
        townMenuController.CurrentTown.Council.PlayerElectionManual();
    }

    private void SetData()
    {
        mayorCrest.InitForPerson(townMenuController.CurrentTown.mayor);
        
        mayorNameText.text = townMenuController.CurrentTown.mayor.CompleteName;
        mayorPortrait.texture = GameController.GetPortraitForIndividual(townMenuController.CurrentTown.mayor);
        
        // The total adds each faction's Standing plus SubStanding as hundredths, so Standing 3
        // with SubStanding 50 counts as 3.5. The same total is given to every faction row.
        List<KeyValuePair<factions, StandingData>> sortedStandings = townMenuController.CurrentTown.Council.CouncilTownData.CouncilDiplomacy.GetSortedStandings();
        int index = 0;
        float allAddedStandings = 0;
        foreach(KeyValuePair<factions, StandingData> data in sortedStandings)
            allAddedStandings += data.Value.Standing + (data.Value.SubStanding / 100.0f);

        index = 0;
        // Rows are filled in the order GetSortedStandings returns. The factions array needs at
        // least as many entries as there are standings, or the indexer throws.
        foreach (KeyValuePair<factions, StandingData> data in sortedStandings)
        {
            factions[index].allAddedStandings = allAddedStandings;
            factions[index++].SetStanding( data.Key, data.Value);
        }

        LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
        // While the council waits on the player, the count shown is waitForPlayerAction itself,
        // and the singular text is used only when it is exactly 1.
        if (townMenuController.CurrentTown.Council.waitForPlayerAction > 0)
        {
            dictionaryHelper.AddKeyForString(townMenuController.CurrentTown.Council.waitForPlayerAction.ToString());
            if (townMenuController.CurrentTown.Council.waitForPlayerAction != 1)
                nextElectionText.text = dictionaryHelper.Replace("id_ui_timeleftforplayerelection");
            else
                nextElectionText.text = dictionaryHelper.Replace("id_ui_timeleftforplayerelection_singular");            
        }
        else
        {
            // Months left are periodBetweenElections minus the months since the last leader
            // election session. For example, a period of 12 with 5 elapsed shows 7. The shown
            // number is clamped at 0, but the singular test uses the unclamped difference.
            int monthsSinceLastElection = GameController.instance.gameMonths - townMenuController.CurrentTown.Council.GetSessionHistoryEntry( ECouncilSessionTopic.CST_LEADER_ELECTION).sessionMonth;
            dictionaryHelper.AddKeyForString( Math.Max(0, CouncilManager.instance.councilConfig.periodBetweenElections - monthsSinceLastElection).ToString());
            if (CouncilManager.instance.councilConfig.periodBetweenElections - monthsSinceLastElection != 1)
                nextElectionText.text = dictionaryHelper.Replace("id_ui_timelefttoelection");
            else
                nextElectionText.text = dictionaryHelper.Replace("id_ui_timelefttoelection_singular");
        }

        // Both election buttons are enabled only when the town has a mayor candidate. Otherwise
        // the tooltips tell apart a waiting election with no candidate sent from no election
        // pending at all.
        if (townMenuController.CurrentTown.mayorCandidate != null)
        {
            startAutomaticElection.GetComponent<StyledButton>().SetActive(true);
            startManualElection.GetComponent<StyledButton>().SetActive(true);
            startManualElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_manual_mayor_election");
            startAutomaticElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_automatic_mayor_election");
        }
        else
        {
            startAutomaticElection.GetComponent<StyledButton>().SetActive(false);
            startManualElection.GetComponent<StyledButton>().SetActive(false);
            if (townMenuController.CurrentTown.Council.waitForPlayerAction > 0)
            {
                startManualElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_no_mayor_candidate_sent");
                startAutomaticElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_no_mayor_candidate_sent");
            }
            else
            {
                startManualElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_no_election_pending");
                startAutomaticElection.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_no_election_pending");
            }
             
        }
    }
    
}
