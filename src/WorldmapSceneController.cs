/*
 * Starts the world map: OnInit subscribes to the load callbacks, requests the UI and family tree
 * scenes and finds the CouncilManager. Once both callbacks have fired, OnSceneUpdate initializes
 * the game controller and shows content a single time, then arms a frame countdown. Update counts
 * it down and at zero asks the persistent UI scene for its transition screen, whose callback
 * unloads the loading screen. OnUnload drops the subscriptions and clears mission and scenario
 * state.
 */
using UnityEngine;

public class WorldmapSceneController : SceneController
{
    [SerializeField]
    private Camera worldmapCamera;

    private bool uiLoaded;
    private bool familyTreeLoaded;

    private bool canUnload;
    /// <summary>
    /// Counts Update calls remaining after canUnload is set.
    /// </summary>
    private int numCyclesTillLoadingScreenUnload;

    private bool gameControllerInitialized;

    protected override void OnInit()
    {
        canUnload = false;
        // The countdown is set to 10 again when initialization finishes.
        numCyclesTillLoadingScreenUnload = 10;
        
        uiLoaded = false;
        familyTreeLoaded = false;

        ApplicationManager.instance.OnUILoaded += OnUILoaded;
        ApplicationManager.instance.OnFamilyTreeLoaded += OnFamilyTreeLoaded;

        ApplicationManager.instance.LoadScene(Scenes.UI);
        ApplicationManager.instance.LoadScene(Scenes.FamilyTree);

        CouncilManager.instance = Object.FindObjectOfType<CouncilManager>();
    }

    private void Update()
    {
        if (canUnload)
        {
            // Starting from 10, the count goes 9, 8 and so on to 0, so the transition screen is
            // requested on the tenth Update after canUnload turns true.
            numCyclesTillLoadingScreenUnload--;
            if (numCyclesTillLoadingScreenUnload == 0)
            {
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowTransitionScreen(UnloadLoadingScreen);
                // Clearing canUnload makes the request happen only once.
                canUnload = false;
                numCyclesTillLoadingScreenUnload = 0;
            }
        }
	}

    private void UnloadLoadingScreen()
    {
        ApplicationManager.instance.UnloadScene(Scenes.LoadingScreen);

        // could do more sophisticated calculation depending on frame rate
        GameController.instance.numRoundsToUnmute = 10;
    }

    protected override void OnSceneUpdate()
    {
        // Both scene flags must be set, in either order. gameControllerInitialized then keeps this
        // block from running again.
        if (uiLoaded && familyTreeLoaded && !gameControllerInitialized)
        {
            // MessageSystem is found before GameController.Init and ShowContent run.
            MessageSystem.instance = Object.FindObjectOfType<MessageSystem>();

            GameController.instance.Init();

            ShowContent();

            gameControllerInitialized = true;

            // Updates the camera right away instead of waiting for the next frame.
            CameraController.instance.Update();

            // to unload the loading screen, we need to wait a couple of frames to allow the 
            // view to render.
            canUnload = true;
            numCyclesTillLoadingScreenUnload = 10;
        }
    }

    protected override void OnUnload()
    {
        // Unsubscribing keeps later UI or family tree loads from calling into this controller
        // after it has unloaded.
        ApplicationManager.instance.OnUILoaded -= OnUILoaded;
        ApplicationManager.instance.OnFamilyTreeLoaded -= OnFamilyTreeLoaded;

        // clears the cached converse events and modifier events and pending missions
        MissionManager.instance.Clear();
        // clears the scenario
        ScenarioManager.instance._currentScenario = null;
    }

    private void OnUILoaded(UnityEngine.SceneManagement.Scene scene)
    {
        uiLoaded = true;

        // The world map camera becomes both the main and the current camera once the UI scene has
        // loaded.
        CameraManager.instance.mainCam = worldmapCamera;
        CameraManager.CurrentCamera = worldmapCamera;
    }

    private void OnFamilyTreeLoaded(UnityEngine.SceneManagement.Scene scene)
    {
        familyTreeLoaded = true;
    }
}
