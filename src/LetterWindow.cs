/*
 * Shows a letter whose text is localized with the name of the family ranked first in the hanse
 * faction's sorted standings. Init stores the text and date keys and the portrait parents before
 * calling SetText. CloseLetter hides the letter, calls KillParents, and notifies the mission and
 * scenario managers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LetterWindow : MonoBehaviour
{
    public Text letterText;
    public Text letterDate;
    public StyledButton confirmButton;

    public PortraitParents parents;
    private string textID = string.Empty;
    private string dateID = string.Empty;

    public void Init(string textID, string dateID, PortraitParents _parents)
    {	
        this.textID = textID;
        this.dateID = dateID;
        parents = _parents;

        SetText();       
    }

    public void SetText()
    {
        // Takes the Key of the first entry returned by GetSortedStandings(false) as the family
        // whose name fills the text.
        Family hanseRep = CouncilManager.instance.FactionCouncils[factions.hanse].CouncilFactionData.familyDiplomacy.GetSortedStandings(false)[0].Key;
        LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
        dict.AddKeyForString(hanseRep.familyName);
        letterText.text = dict.Replace(textID);
        letterDate.text = LocalizationManager.instance.GetLocalizedValue(dateID);
    }
    
    public void CloseLetter()
    {
        gameObject.SetActive(false);
        parents.KillParents();
        MissionManager.instance.OnMissionEvent(new MissionEventCloseLetter(true));
        ScenarioManager.instance.currentScenario.OnCloseLetter();
    }
}
