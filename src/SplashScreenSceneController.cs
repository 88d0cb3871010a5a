/*
 * Scene controller that plays its splash screens in array order, chaining each one's finish
 * callback to start the next, and sets ready after the last; if the persistent UI scene is already
 * loaded it skips them all.
 */
using UnityEngine;

public class SplashScreenSceneController : SceneController
{
	[Header("Splash Screen")]
	[SerializeField]
	private SingleSplashScreenBase[] splashScreens;

	[HideInInspector]
	public bool ready;

	private int currentSplashScreen = -1;

	protected override void OnInit()
	{
		foreach (SingleSplashScreenBase singleSplashScreenBase in splashScreens)
		{
			singleSplashScreenBase.gameObject.SetActive(false);
		}
		SceneInfo sceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent);
		if (sceneInfo.isLoaded)
		{
			sceneInfo.controller.Init();
			ready = true;
			return;
		}
		ApplicationManager.instance.LoadScene(Scenes.UIPersistent);
		OnSplashScreenFinished();
	}

	protected override void OnSceneUpdate()
	{
	}

	protected override void OnUnload()
	{
	}

	private void OnSplashScreenFinished()
	{
		// Starting from -1, two screens go 0, 1, then 2 sets ready.
		currentSplashScreen++;
		if (splashScreens.Length <= currentSplashScreen)
		{
			ready = true;
		}
		else
		{
			splashScreens[currentSplashScreen].Show(OnSplashScreenFinished);
		}
	}
}
