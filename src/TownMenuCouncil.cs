/*
 * Fills a town window's council panel with the mayor's name and portrait, the faction standings,
 * the months to the next election and the election buttons, and passes button presses to the town
 * council. Init reads everything from townMenu.currentTown, so it must run after that is set;
 * StartElection only hands the choice to the council.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// This class controlls the Council tab in the harbor window
/// </summary>
public class TownMenuCouncil : MonoBehaviour
{
    /// <summary>
    /// The harbor window reference
    /// </summary>
    [HideInInspector]
    public TownMenu townMenu;

    /// <summary>
    /// Display for the mayor's name
    /// </summary>
    public Text mayorName;

    /// <summary>
    /// Display for the mayor's portrait
    /// </summary>
    public RawImage mayorPortrait;

    /// <summary>
    /// Display for the council data
    /// </summary>
    public Text councilData;

    public Text durationUntilNextElection;

    public GameObject startAutomaticElection;
    public GameObject startManualElection;

    /// <summary>
    /// Rows are filled in standings order; the array needs at least as many entries as there are
    /// standings, or Init throws.
    /// </summary>
    public CouncilFaction[] factions;

    /// <summary>
    /// Called to initialize
    /// </summary>
    public void Init()
    {
        mayorName.text = townMenu.currentTown.mayor.CompleteName;

        mayorPortrait.texture = GameController.GetPortraitForIndividual(townMenu.currentTown.mayor);

        string data = string.Empty;

        // The standings arrive sorted, so row 0 gets the first entry; the councilData text lists
        // the same order with whole standings only.
        List<KeyValuePair<factions, StandingData>> sortedStandings = townMenu.currentTown.Council.CouncilTownData.CouncilDiplomacy.GetSortedStandings();
        int factionIndex = 0;
        foreach (var item in sortedStandings)
        {
            data += LocalizationDictionaryHelper.LocalizeFaction(item.Key);
            data = data + ": " + item.Value.Standing + "\n";

            factions[factionIndex++].SetStanding(item.Key, item.Value);
        }

        councilData.text = data;

        LocalizationDictionaryHelper parser = new LocalizationDictionaryHelper();

        CouncilSessionHistory previousSession = townMenu.currentTown.Council.GetSessionHistoryEntry(ECouncilSessionTopic.CST_LEADER_ELECTION);
        // Months left is the election period minus the months since the last leader election,
        // floored at 0: a period of 24 with an election 10 months ago gives 14, and 30 months ago
        // gives 0. The value fills placeholder 0 of the localized text.
        int monthsSinceElection = GameController.instance.gameMonths - previousSession.sessionMonth;

        int staticPause = CouncilManager.instance.councilConfig.periodBetweenElections;
        parser.AddKeyForString(Math.Max(0, staticPause - monthsSinceElection).ToString(), 0);

        durationUntilNextElection.text = parser.Replace("id_ui_timelefttoelection");

        // Set before the buttons are toggled, so disabling them does not reset their style.
        startAutomaticElection.GetComponent<StyledButton>().resetStyleWhenDisabled = false;
        startManualElection.GetComponent<StyledButton>().resetStyleWhenDisabled = false;


        // Both buttons are usable only when a mayor candidate exists. Otherwise the tooltip says
        // whether the council is waiting for a player candidate or no election is pending.
        if (townMenu.currentTown.mayorCandidate != null)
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
            if (townMenu.currentTown.Council.waitForPlayerAction > 0)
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

    public void StartElection(bool automatic)
    {
        // automatic picks between the council's automatic and manual player election calls.
        if (automatic)
        {
            townMenu.currentTown.Council.PlayerElectionAutomatic();
        }
        else
        {
            townMenu.currentTown.Council.PlayerElectionManual();
        }
    }
}
