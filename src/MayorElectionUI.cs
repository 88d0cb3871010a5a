/*
 * Holds the election's UI parts for the game scripts, shows help texts by key, and can swap the
 * normal button set for the tutorial one.
 */
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionUI : MonoBehaviour
{
    public MayorElectionThoughtBubble thoughtBubble;
    public MayorElectionVotingWindow votingWindow;
    public MayorElectionResultWindow resultWindow;
    public LocalizedText playerTurn;
    public Transform floatingParent;
    public TutorialHelpText helpText;
    public GameObject tutorialButtons;
    public GameObject normalButtons;

    public void ShowHelp(string id)
    {
        // Passes this object along with the key to the help text.
        helpText.SetKey(id, gameObject);
    }

    public void ActivatTutorialUI()
    {
        tutorialButtons.SetActive(true);
        normalButtons.SetActive(false);
    }
}
