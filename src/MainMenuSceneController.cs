/*
 * Waits, by checking on each scene update, for the splash screen to report ready. It then shows
 * this scene's content, initialises the menu window, shows the persistent UI and unloads the
 * splash scene. contentVisible makes this hand-off run only once.
 */
using UnityEngine;

public class MainMenuSceneController : SceneController {

	[Header("Scene Content")]
	[SerializeField]
	private MainMenuBackground mainMenuBackground;
	[SerializeField]
	private WindowController mainMenuWindow;

	private SplashScreenSceneController splashScreenController;
	private UIPersistentSceneController uiPersistentController;

	private bool contentVisible;

	protected override void OnInit () {

		// try get scene controller references
		SceneInfo splashScreen = ApplicationManager.instance.GetSceneInfo(Scenes.SplashScreen);
		// If the splash scene has no controller, the cast yields null, and OnSceneUpdate then logs
		// an error.
		splashScreenController = (SplashScreenSceneController)splashScreen.controller;

		SceneInfo uiPersistent = ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent);
		uiPersistentController = (UIPersistentSceneController)uiPersistent.controller;

    }
		
	protected override void OnSceneUpdate () {

		// Nothing here fetches the references again, so a missing controller logs this error on
		// each update until content is shown.
		if(splashScreenController == null && !contentVisible) {
			Debug.LogError("Coudln't get scene controller of Splash Screen!");
			return;
		}

		if(uiPersistentController == null && !contentVisible) {
			Debug.LogError("Coudln't get scene controller of UI Persistent!");
			return;
		}

		if(splashScreenController.ready && !contentVisible) {

			ShowContent();
			InitMenuWindow();
			// Set before the unload, so later updates skip the whole block.
			contentVisible = true;

			uiPersistentController.ShowContent();

			// The splash scene is unloaded only after the menu and persistent UI are shown.
			ApplicationManager.instance.UnloadScene(Scenes.SplashScreen);

		}

	}

	protected override void OnUnload() {

	}

	private void InitMenuWindow() {

		mainMenuWindow.Init ();

    }

}
