/*
 * Drives the main menu window. On init it shows Continue only when save games exist, picks the
 * logo for the current language, shows the version, switches the music and fetches the persistent
 * UI controller. Continue and New Game start a load and set loadingGame, so later clicks on either
 * are ignored. The other buttons open windows on the persistent UI scene or quit.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenuController : WindowController {

    [Header("Main Menu Scene")]
    [SerializeField]
    private Camera mainMenuCam;

    [Header("Buttons")]
	[SerializeField]
	private StyledButton continueButton;
    [SerializeField]
	private StyledButton newGameButton;
    [SerializeField]
	private StyledButton loadGameButton;
    [SerializeField]
	private StyledButton optionsButton;
    [SerializeField]
	private StyledButton creditsButton;
	[SerializeField]
	private StyledButton exitDesktopButton;

	[Header("Localized Hanse Logo")]
	[SerializeField]
	private Sprite[] localizedLogos;
	[SerializeField]
	private UnityEngine.UI.Image localizedLogo;

	[Header("Game Version")]
	[SerializeField]
	private UnityEngine.UI.Text gameVersionText;

	private bool loadingGame;	

	private UIPersistentSceneController uiPersistentController;

	/// <summary>
	/// Repeats the Continue check from OnInit, so the button can be refreshed after save games
	/// change.
	/// </summary>
	public void UpdateCOntinueButton () {

		List<SaveGameInfo> saveGames = IOManager.instance.GetAllSaveGames ();
		continueButton.SetActive(saveGames.Count > 0);
			
	}

	protected override void OnInit () {
		
		List<SaveGameInfo> saveGames = IOManager.instance.GetAllSaveGames ();
		continueButton.SetActive(saveGames.Count > 0);
		// The array index is the language enum value minus one, so a value of 1 uses
		// localizedLogos[0]; a value of 0, or one past the array's end, throws.
		localizedLogo.sprite = localizedLogos[(int)LocalizationManager.instance.CurrentLanguage - 1];

		gameVersionText.text = ApplicationManager.instance.GetGameVersion();

		// Assumes that a BackgroundMusic exists in a loaded scene; otherwise music is null and the
		// next line throws.
		BackgroundMusic music = FindObjectOfType<BackgroundMusic>();

		music.SwitchToLocation(GameLocation.MainMenu);	

		uiPersistentController = (UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller;

		loadingGame = false;

	}
		
	protected override void OnWindowOpened () {
		
	}

	protected override void OnUpdate () {
        
	}

	protected override void OnWindowClosed ()
	{
		
	}

	public void OnButtonContinueClick() {

        // Blocks a second load once Continue or New Game has already started one.
        if(loadingGame) {
            return;
        }

		List<SaveGameInfo> saveGames = IOManager.instance.GetAllSaveGames ();
		// With no saves there is nothing to continue, and loadingGame stays false, so the button
		// can be clicked again.
		if(saveGames.Count == 0) {
			return;
		}

		// The parameters are swapped (y, x), so the list sorts by newest lastWriteTime first;
		// saveGames[0] is then the latest save.
		saveGames.Sort(delegate(SaveGameInfo y, SaveGameInfo x) {return x.lastWriteTime.CompareTo(y.lastWriteTime);});

		IOManager.instance.LoadGame(saveGames[0].fileName);

		loadingGame = true;
	}

	public void OnButtonNewGameClick() {
		
        if(loadingGame) {
            return;
        }

		ApplicationManager.instance.LoadScene (Scenes.LoadingScreen);

		loadingGame = true;

	}

	public void OnButtonLoadGameClick() {

		uiPersistentController.ShowLoadWindow ();

	}

	public void OnButtonOptionsClick() {

		uiPersistentController.ShowOptionsMenu();

    }

	public void OnButtonCreditsClick() {

		uiPersistentController.ShowCredits ();

    }

	public void OnButtonExitDesktopClick() {

		Application.Quit ();

    }

}
