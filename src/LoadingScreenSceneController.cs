/*
 * Controls the loading screen. On init it mutes everything but music, looks up six scenes and
 * unloads any that are loaded. It also shows a localized message that depends on whether a saved
 * game is being loaded. Each update then polls until the main menu, world map loader, family tree
 * and UI scenes all report unloaded, and then requests the world map loader exactly once. The
 * battle and council scenes are unloaded here but are not part of that wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenSceneController : SceneController
{
    public Text loadingText;
    private SceneInfo mainMenuSceneInfo;
    private SceneInfo worldmapSceneInfo;
    private SceneInfo familyTreeSceneInfo;
    private SceneInfo uiSceneInfo;
    private SceneInfo battleSceneInfo;
    private SceneInfo councilSceneInfo;
    /// <summary>
    /// Set once the world map load has been requested, so later updates neither poll again nor
    /// issue a second load.
    /// </summary>
    private bool loadingGame = false;



    protected override void OnInit()
    {
        SoundManager.instance.MuteAllButMusic();
        mainMenuSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.MainMenu);
        worldmapSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.WorldmapLoader);
        familyTreeSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.FamilyTree);
        uiSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.UI);
        battleSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.BattleScene);
        councilSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.CouncilScene);
        if (battleSceneInfo.isLoaded)
        {
            // The callback is cleared before this unload, so any handler registered there is
            // dropped rather than reached through this unload.
            ApplicationManager.instance.OnBattleSceneUnloaded = null;
            ApplicationManager.instance.UnloadScene(Scenes.BattleScene);
        }

        if (mainMenuSceneInfo.isLoaded)
            ApplicationManager.instance.UnloadScene(Scenes.MainMenu);

        if (worldmapSceneInfo.isLoaded)
            ApplicationManager.instance.UnloadScene(Scenes.WorldmapLoader);

        if (familyTreeSceneInfo.isLoaded)
            ApplicationManager.instance.UnloadScene(Scenes.FamilyTree);

		if (uiSceneInfo.isLoaded)
			ApplicationManager.instance.UnloadScene(Scenes.UI);

		if (councilSceneInfo.isLoaded)
			ApplicationManager.instance.UnloadScene(Scenes.CouncilScene);

        if (IOManager.instance.isLoadingGame)
        {
            loadingText.text = LocalizationManager.instance.GetLocalizedValue("id_loading_savegame");
        }
        else
        {
            loadingText.text = LocalizationManager.instance.GetLocalizedValue("id_loading");
        }
    }

    protected override void OnSceneUpdate()
    {
        if (loadingGame)
            return;

        // The world map loader is in this check, so a copy that was still loaded must finish
        // unloading before the fresh load is requested.
        bool allScenesUnloaded = !mainMenuSceneInfo.isLoaded && !worldmapSceneInfo.isLoaded && !familyTreeSceneInfo.isLoaded && !uiSceneInfo.isLoaded;

        if (allScenesUnloaded)
        {
            loadingGame = true;
            ApplicationManager.instance.LoadScene(Scenes.WorldmapLoader);
        }
    }

    protected override void OnUnload()
    {
    }
}
