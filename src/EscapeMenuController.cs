/*
 * Handles the in-game escape menu's buttons. New game, main menu and quit show a confirmation
 * popup on the persistent UI scene and pass a private handler as its callback. Options, save and
 * load open their windows there directly. OnInit must run before any click, because it fetches the
 * persistent UI controller that every handler uses.
 */
using UnityEngine;

public class EscapeMenuController : WindowController {

	[Header("Temp References")]
	[SerializeField]
	private GameObject creditsWindow;
	[SerializeField]
	private StyledButton saveButton;

	private UIPersistentSceneController uiPersistentController;

	public void OnNewGameClick() {

		// The popup text is two localized lines joined by a newline: the confirmation question,
		// then the warning that progress is lost.
		string popupMessage = string.Empty;
		popupMessage += LocalizationManager.instance.GetLocalizedValue("id_confirm_startnewgame");
		popupMessage += "\n";
		popupMessage += LocalizationManager.instance.GetLocalizedValue("id_text_allprogresslost");

		uiPersistentController.ShowPopup(popupMessage, NewGame);

	}

	public void OnMainMenuClick() {
		uiPersistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_exittodesktop"), BackToMainMenu);
	}

	public void OnOptionsClick() {

		uiPersistentController.ShowOptionsMenu();

	}

	public void OnSaveClick() {

        uiPersistentController.ShowSaveWindow();

    }

	public void OnLoadClick() {

        uiPersistentController.ShowLoadWindow();

    }

	public void OnQuitClick() {

		uiPersistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_exittodesktop"), ExitToDesktop);

	}

	public void EnableSaveButton(bool enable) {
		// Lets other code show or hide the save button outside of window opening.
		saveButton.SetActive(enable);
	}

	protected override void OnInit () {
		// The cast assumes that the UIPersistent scene's controller is a
		// UIPersistentSceneController; any other type makes it throw.
		uiPersistentController = (UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller;
	}

	protected override void OnWindowOpened () {
		// Rechecked on each open, so the button follows IOManager's rule at that moment.
		saveButton.SetActive (IOManager.instance.IsSaveAllowed ());
	}

	protected override void OnUpdate () {
		
	}

	protected override void OnWindowClosed ()
	{
		
	}

	private void NewGame() {

		ApplicationManager.instance.LoadScene (Scenes.LoadingScreen);
		CloseWindow ();

    }

	private void BackToMainMenu() {
		IOManager.instance.BackToMainMenu ();
		CloseWindow ();
	}

	private void ExitToDesktop() {
		// Application.Quit has no effect in the Unity editor.
		Application.Quit();
	}

}
