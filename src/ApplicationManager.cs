/*
 * Keeps one manager object that loads and unloads a fixed set of scenes additively, using the
 * names of the Scenes enum, and tracks each one in a SceneInfo record keyed by that enum. Start
 * builds the records, subscribes to Unity's scene loaded and unloaded events and requests the
 * splash screen. Those event handlers map a scene name back to its enum value, fire the matching
 * per-scene delegate and update the record's loaded flag. The load, unload and activate calls all
 * check that flag. Each scene's SceneController registers itself here and is then ticked every
 * frame from Update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// Record for one managed scene; isLoaded and scene are refreshed by ApplicationManager's load and
/// unload handlers, and controller is set when the scene's controller registers.
/// </summary>
public class SceneInfo
{
	public string sceneName;
	public bool isLoaded;
	public Scene scene;
	public SceneController controller;

	public SceneInfo(string name)
	{
		sceneName = name;
		// Looked up at Start, possibly before the scene is loaded, so OnSceneLoaded later replaces
		// this handle with the one Unity passes in.
		scene = SceneManager.GetSceneByName(name);
		controller = null;
	}
}

public class ApplicationManager : MonoBehaviour
{
	public delegate void SceneLoaded(Scene scene);

	public delegate void SceneUnloaded(Scene scene);

	public static ApplicationManager instance;  // Singleton instance
	private Dictionary<Scenes, SceneInfo> allScenes = new Dictionary<Scenes, SceneInfo>();

	[Header("Game Info")]
	[SerializeField]
	private string versionString;

	public SceneLoaded OnSplashScreenLoaded;
	public SceneLoaded OnUIPersistentLoaded;
	public SceneLoaded OnMainMenuLoaded;
	public SceneLoaded OnLoadingScreenLoaded;
	public SceneLoaded OnWorldmapLoaded;
	public SceneLoaded OnUILoaded;
	public SceneLoaded OnFamilyTreeLoaded;
	public SceneLoaded OnBattleSceneLoaded;
	public SceneLoaded OnCouncilSceneLoaded;

	public SceneUnloaded OnSplashScreenUnloaded;
	public SceneUnloaded OnUIPersistentUnloaded;
	public SceneUnloaded OnMainMenuUnloaded;
	public SceneUnloaded OnLoadingScreenUnloaded;
	public SceneUnloaded OnWorldmapUnloaded;
	public SceneUnloaded OnUIUnloaded;
	public SceneUnloaded OnFamilyTreeUnloaded;
	public SceneUnloaded OnBattleSceneUnloaded;
	public SceneUnloaded OnCouncilSceneUnloaded;

	private Scene persistentScene;
	/// <summary>
	/// The first instance to wake claims the static instance; any later copy destroys its own game
	/// object, so other scripts keep talking to one manager.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}
	}

	private void Start()
	{
		// Handle that SetPersistentActive makes the active scene again.
		persistentScene = SceneManager.GetSceneByName("Persistent 2");

		// Subscribing before the first LoadScene call means the splash screen's load event reaches
		// OnSceneLoaded and marks its record as loaded.
		SceneManager.sceneLoaded += OnSceneLoaded;
		SceneManager.sceneUnloaded += OnSceneUnloaded;

		// Each enum value gets a record under its own name; the switch blocks in the two handlers
		// must list the same names, or those scenes' events are dropped with a warning.
		allScenes[Scenes.SplashScreen] = new SceneInfo(Scenes.SplashScreen.ToString());
		allScenes[Scenes.UIPersistent] = new SceneInfo(Scenes.UIPersistent.ToString());
		allScenes[Scenes.MainMenu] = new SceneInfo(Scenes.MainMenu.ToString());
		allScenes[Scenes.LoadingScreen] = new SceneInfo(Scenes.LoadingScreen.ToString());
		allScenes[Scenes.WorldmapLoader] = new SceneInfo(Scenes.WorldmapLoader.ToString());
		allScenes[Scenes.UI] = new SceneInfo(Scenes.UI.ToString());
		allScenes[Scenes.FamilyTree] = new SceneInfo(Scenes.FamilyTree.ToString());
        allScenes[Scenes.BattleScene] = new SceneInfo(Scenes.BattleScene.ToString());
		allScenes[Scenes.CouncilScene] = new SceneInfo(Scenes.CouncilScene.ToString());

        // LoadSceneAsync finishes on a later frame, so the manager setup below runs before the
        // splash screen is actually loaded.
        LoadScene(Scenes.SplashScreen);

        LocalizationManager.instance = new LocalizationManager();
        IOManager.instance = FindObjectOfType<IOManager>();

        SoundManager.instance.LoadAudioClips();
    }

    private void Update()
	{
		// Scenes whose controller has not registered yet are skipped.
		foreach (SceneInfo scene in allScenes.Values)
		{
			SceneController ctrl = scene.controller;
			if (ctrl == null)
			{
				continue;
			}

			ctrl.SceneUpdate();
		}
	}

	/// <summary>
	/// Returns the async operation for the caller to track, or null with a warning when the record
	/// already says the scene is loaded.
	/// </summary>
	public AsyncOperation LoadScene(Scenes scene)
	{
		if (allScenes[scene].isLoaded)
		{
			Debug.LogWarning("Scene " + scene + " is already loaded!");
			return null;
		}

		return SceneManager.LoadSceneAsync(scene.ToString(), LoadSceneMode.Additive);
	}

	public bool IsSceneLoaded(Scenes scene)
	{
		return allScenes[scene].isLoaded;
	}

	/// <summary>
	/// Returns null when the scene is not marked loaded; otherwise the controller's Unload hook
	/// runs and hides its content before Unity starts the async unload, and OnSceneUnloaded clears
	/// the flag later.
	/// </summary>
	public AsyncOperation UnloadScene(Scenes scene)
	{
		if (!allScenes[scene].isLoaded)
		{
			Debug.LogWarning("Scene " + scene + " is already unloaded!");
			return null;
		}

		if (allScenes[scene].controller != null)
		{
			allScenes[scene].controller.Unload();
		}

		return SceneManager.UnloadSceneAsync(scene.ToString());
	}

	public void SetPersistentActive()
	{
		SceneManager.SetActiveScene(persistentScene);
	}

	/// <summary>
	/// Uses the Scene handle stored by OnSceneLoaded; logs an error and changes nothing if the
	/// scene is not marked loaded.
	/// </summary>
	public void SetActiveScene(Scenes scene)
	{
		if (!allScenes[scene].isLoaded)
		{
			Debug.LogError("Can't set scene as active scene when it's not loaded!");
			return;
		}

		SceneManager.SetActiveScene(allScenes[scene].scene);
	}

	/// <summary>
	/// Called from SceneController.Start; stores the controller so Update ticks it and UnloadScene
	/// can reach it, then runs its Init at once. A later registration for the same scene replaces
	/// the stored one.
	/// </summary>
	public void RegisterSceneController(Scenes scene, SceneController controller)
	{
		allScenes[scene].controller = controller;
		controller.Init();
	}

	public SceneInfo GetSceneInfo(Scenes scene)
	{
		return allScenes[scene];
	}

	public string GetGameVersion()
	{
		return versionString;
	}

	/// <summary>
	/// Maps the loaded scene's name to its enum value and fires the matching delegate if anything
	/// subscribed. Names not listed log a warning and return before any record is touched. Example:
	/// loading "BattleScene" calls OnBattleSceneLoaded, then sets that record's isLoaded and stores
	/// the new handle.
	/// </summary>
	private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		Scenes parsedScene;
		switch (scene.name)
		{
			case "SplashScreen":
				parsedScene = Scenes.SplashScreen;
				if (OnSplashScreenLoaded != null)
				{
					OnSplashScreenLoaded(scene);
				}
				break;
			case "UIPersistent":
				parsedScene = Scenes.UIPersistent;
				if (OnUIPersistentLoaded != null)
				{
					OnUIPersistentLoaded(scene);
				}
				break;
			case "MainMenu":
				parsedScene = Scenes.MainMenu;
				if (OnMainMenuLoaded != null)
				{
					OnMainMenuLoaded(scene);
				}
				break;
			case "LoadingScreen":
				parsedScene = Scenes.LoadingScreen;
				if (OnLoadingScreenLoaded != null)
				{
					OnLoadingScreenLoaded(scene);
				}
				break;
			case "WorldmapLoader":
				parsedScene = Scenes.WorldmapLoader;
				if (OnWorldmapLoaded != null)
				{
					OnWorldmapLoaded(scene);
				}
				break;
			case "UI":
				parsedScene = Scenes.UI;
				if (OnUILoaded != null)
				{
					OnUILoaded(scene);
				}
				break;
			case "FamilyTree":
				parsedScene = Scenes.FamilyTree;
				if (OnFamilyTreeLoaded != null)
				{
					OnFamilyTreeLoaded(scene);
				}
				break;
			case "BattleScene":
				parsedScene = Scenes.BattleScene;
				if (OnBattleSceneLoaded != null)
				{
					OnBattleSceneLoaded(scene);
				}
				break;
			case "CouncilScene":
				parsedScene = Scenes.CouncilScene;
				if (OnCouncilSceneLoaded != null)
				{
					OnCouncilSceneLoaded(scene);
				}
				break;
			default:
				Debug.LogWarning("Unknown Scene Loaded!");
				return;
		}

		// The record is updated after the delegate runs, so a subscriber calling IsSceneLoaded for
		// this scene still sees false.
		SceneInfo info = allScenes[parsedScene];
		info.isLoaded = true;
		info.scene = scene;
	}

	/// <summary>
	/// Same mapping as OnSceneLoaded for the unload event; the stored Scene handle is left
	/// unchanged.
	/// </summary>
	private void OnSceneUnloaded(Scene scene)
	{
		Scenes parsedScene;
		switch (scene.name)
		{
			case "SplashScreen":
				parsedScene = Scenes.SplashScreen;
				if (OnSplashScreenUnloaded != null)
				{
					OnSplashScreenUnloaded(scene);
				}
				break;
			case "UIPersistent":
				parsedScene = Scenes.UIPersistent;
				if (OnUIPersistentUnloaded != null)
				{
					OnUIPersistentUnloaded(scene);
				}
				break;
			case "MainMenu":
				parsedScene = Scenes.MainMenu;
				if (OnMainMenuUnloaded != null)
				{
					OnMainMenuUnloaded(scene);
				}
				break;
			case "LoadingScreen":
				parsedScene = Scenes.LoadingScreen;
				if (OnLoadingScreenUnloaded != null)
				{
					OnLoadingScreenUnloaded(scene);
				}
				break;
			case "WorldmapLoader":
				parsedScene = Scenes.WorldmapLoader;
				if (OnWorldmapUnloaded != null)
				{
					OnWorldmapUnloaded(scene);
				}
				break;
			case "UI":
				parsedScene = Scenes.UI;
				if (OnUIUnloaded != null)
				{
					OnUIUnloaded(scene);
				}
				break;
			case "FamilyTree":
				parsedScene = Scenes.FamilyTree;
				if (OnFamilyTreeUnloaded != null)
				{
					OnFamilyTreeUnloaded(scene);
				}
				break;
			case "BattleScene":
				parsedScene = Scenes.BattleScene;
				if (OnBattleSceneUnloaded != null)
				{
					OnBattleSceneUnloaded(scene);
				}
				break;
			case "CouncilScene":
				parsedScene = Scenes.CouncilScene;
				if (OnCouncilSceneUnloaded != null)
				{
					OnCouncilSceneUnloaded(scene);
				}
				break;
			default:
				Debug.LogWarning("Unknown Scene Loaded!");
				return;
		}

		// As with loading, subscribers run before the flag is cleared, so during their call the
		// scene still reads as loaded.
		SceneInfo info = allScenes[parsedScene];
		info.isLoaded = false;
	}

}
