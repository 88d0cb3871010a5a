/*
 * A portrait button for a marriage candidate in the voting window. Init stores the individual,
 * index and window, and a click sends that index back through ClickOnMarriagePortrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionSmallPortrait : MonoBehaviour
{
    public RawImage portraitImage;
    public GameObject highlight;
    public Individual individual;
    public int id;
    MayorElectionVotingWindow votingWindow;
    public StyledButton styledButton;

    public void Init(Individual _individual, int _id, MayorElectionVotingWindow _votingWindow)
    {
        individual = _individual;
        id = _id;
        votingWindow = _votingWindow;
        portraitImage.texture = GameController.GetPortraitForIndividual(individual);
    }

    public void SetSelectionState(bool selected)
    {
        highlight.SetActive(selected);
    }

    public void Clicked()
    {
        votingWindow.ClickOnMarriagePortrait(id);
    }

    /// <summary>
    /// Toggles the button's state, not the GameObject itself.
    /// </summary>
    public void SetActive(bool active)
    {
        styledButton.SetActive(active);
    }
}
