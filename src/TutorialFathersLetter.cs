/*
 * Toggles the tutorial letter in the main UI with its text and parents' portraits, choosing
 * lateDateID when the game started in 1500. Clicked also sends a close-letter mission event, while
 * OpenLetterNoEvent does not.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialFathersLetter : MonoBehaviour {
    public string textID;
    public string dateID;
    public string lateDateID;

    public PortraitParents parents;
    public ParticleSystem particles;

    public void Clicked() {
        GameController.instance.ui.ToggleLetter(textID, GameController.instance.startedIn1500 ? lateDateID : dateID, parents);
        MissionManager.instance.OnMissionEvent(new MissionEventCloseLetter(false));
    }

    public void OpenLetterNoEvent() {
        GameController.instance.ui.ToggleLetter(textID, GameController.instance.startedIn1500 ? lateDateID : dateID, parents);
    }
}
