using System;
using UnityEngine;
using static SceneWiring;

/// <summary>
/// The engine's part of the game: the scenes the game loads, built as their scene files would
/// hold them, the persistent scene it starts from, and the frame loop.
/// </summary>
public static class GameHost
{
	public const float FrameTime = 1f / 60f;

	/// <summary>Starts the engine on the persistent scene, which loads the splash screen and the menu.</summary>
	public static void Boot()
	{
		EngineHost.Reset();
		SceneWiring.Reset();
		EngineHost.RegisterScene(Scenes.SplashScreen.ToString(), BuildSplashScreen);
		EngineHost.RegisterScene(Scenes.UIPersistent.ToString(), BuildUIPersistent);
		EngineHost.RegisterScene(Scenes.MainMenu.ToString(), BuildMainMenu);
		EngineHost.CreateScene("Persistent 2", BuildPersistent);
	}

	public static void Frame()
	{
		EngineHost.Frame(FrameTime);
	}

	/// <summary>Runs frames until the condition holds; false if it didn't within maxFrames.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition())
			{
				return true;
			}
			Frame();
		}
		return condition();
	}

	public static T Controller<T>(Scenes scene) where T : SceneController
	{
		if (ApplicationManager.instance == null || !Get<System.Collections.IDictionary>(ApplicationManager.instance, "allScenes").Contains(scene))
		{
			return null;
		}
		return ApplicationManager.instance.GetSceneInfo(scene).controller as T;
	}

	public static bool MainMenuShown
	{
		get
		{
			MainMenuSceneController menu = Controller<MainMenuSceneController>(Scenes.MainMenu);
			return menu != null && menu.Content.activeSelf && Get<bool>(menu, "contentVisible");
		}
	}

	static T SceneRoot<T>(Scenes scene) where T : SceneController
	{
		T controller = Create<T>(scene + "Controller", null, false);
		Set(controller, "scene", scene);
		Set(controller, "sceneContent", NewObject("Content", controller.transform));
		return controller;
	}

	static void BuildPersistent()
	{
		Create<ApplicationManager>("ApplicationManager");
		Create<SoundManager>("SoundManager");
		Create<IOManager>("IOManager");
		Create<CameraManager>("CameraManager");
		Create<BackgroundMusic>("BackgroundMusic");
		Create<UIStyleConfig>("UIStyleConfig");
		Create<ScreenShotHelper>("ScreenShotHelper");
	}

	static void BuildSplashScreen()
	{
		Wire(SceneRoot<SplashScreenSceneController>(Scenes.SplashScreen));
	}

	static void BuildUIPersistent()
	{
		UIPersistentSceneController controller = SceneRoot<UIPersistentSceneController>(Scenes.UIPersistent);
		// The options window carries its tabs on its own object.
		GameObject options = NewObject("OptionsWindow", controller.Content.transform);
		options.AddComponent<TabController>();
		OptionsMenuController optionsMenu = options.AddComponent<OptionsMenuController>();
		Wire(optionsMenu);
		Set(controller, "optionsMenuController", optionsMenu);
		Wire(controller);
	}

	static void BuildMainMenu()
	{
		MainMenuSceneController controller = SceneRoot<MainMenuSceneController>(Scenes.MainMenu);
		MainMenuController window = Create<MainMenuController>("MainMenuWindow", controller.Content.transform);
		Set(controller, "mainMenuWindow", window);
		Set(window, "localizedLogos", new[] { new Sprite(), new Sprite() });
		Wire(controller);
	}
}
