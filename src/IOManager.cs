using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

/// <summary>
/// Manager of input and output. Mainly handles savegames and settings
/// </summary>
public class IOManager : MonoBehaviour
{

    #region Singleton
    /// <summary>
    /// Set in Awake so that other objects can reach it in their Start; a second instance would
    /// overwrite it.
    /// </summary>
    public static IOManager instance;
    #endregion

    #region Public Properties

    /// <summary>
    /// Screen resolution width
    /// </summary>
    public int resolutionWidth;
    /// <summary>
    /// Screen resolution height
    /// </summary>
    public int resolutionHeight;
    /// <summary>
    /// Screen resolution refresh rate
    /// </summary>
    public int resolutionRefreshRate;
    /// <summary>
    /// Whether to display in fullscreen mode
    /// </summary>
    public bool fullScreen;
    /// <summary>
    /// Flag whether to allow the game to run in background
    /// </summary>
    public bool gameRunsInBackground;
    /// <summary>
    /// Flag whether to use the auto save feature
    /// </summary>
    public bool autosaveEnabled;
    /// <summary>
    /// Time in minutes between auto saves
    /// </summary>
    public int minutesBetweenAutosaves = 5;
    /// <summary>
    /// If true we run an autosave after each battle
    /// </summary>
    public bool autosaveBattleEnabled = true;
    /// <summary>
    /// If true we run an autosave after each trigger
    /// </summary>
    public bool autosaveMayorGameEnabled = true;
    /// <summary>
    /// Time in seconds for the next autosave
    /// </summary>
    public float nextAutosaveTime;

    /// <summary>
    /// Option where to automatically show hints for first time users
    /// </summary>
    public bool autoShowHints = true;

    /// <summary>
    /// Option whether to pause the game when town menu is opened
    /// </summary>
    public bool pauseWhenTownMenuOpen = true;
    /// <summary>
    /// Option wether to pause the game when player ship docks
    /// </summary>
    public bool pauseWhenShipDocks = true;
    /// <summary>
    /// The Unpause Ship Movement option
    /// </summary>
    public UnpauseShipMovement unpauseShipMovement = UnpauseShipMovement.Always;
    /// <summary>
    /// The Unpause Town Menu On Close option
    /// </summary>
    public UnpauseTownMenuClose unpauseTownMenuClose = UnpauseTownMenuClose.PausedByOpeningAndShipDocking;

    /// <summary>
    /// Flag whether a game load prrocess is currently running
    /// </summary>
    public bool isLoadingGame;
    /// <summary>
    /// Name of the text asset the credits text is read from
    /// </summary>
    public string creditsDataName;
    #endregion

    #region Private Properties
    private SceneInfo worldmapSceneInfo;
    private WorldmapSceneController worldmapSceneController;
    /// <summary>
    /// Flag whether we are loading from main menu.
    /// It is reset once loading if finished
    /// </summary>
    public bool loadingFromMainMenu;

    /// <summary>
    /// The user's documents folder, which holds the game's folder
    /// </summary>
    public static string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    private string currentFilename = string.Empty;
    private string saveGameName;
    private string saveGameFileName;
    private int numScenesToUnload;
    private int numUpdatesToSwitchToFullscreen;
    private bool needsToRestoreValuesAfterFocusLost;
    private bool hasInitializedSettings; // Whether the application has initialized settings

    // Locks to prevent the player from saving the game
    private NamedLock saveLock = new NamedLock();
    #endregion

    #region Constructors

    void Awake()
    {
        
        instance = this;
       
    }

    // Use this for initialization
    void Start()
    {
        LoadSettings();

        ApplicationManager.instance.OnWorldmapLoaded += OnWorldmapLoaded;

        worldmapSceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.WorldmapLoader);
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Stops the user from being able to manually save the game
    /// </summary>
    public void ForbidSave(string key)
    {
        // Locks are keyed, so several callers can forbid saving at once; the button is only
        // re-enabled when the last key is released.
        saveLock.Lock(key);
        (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).EnableSaveGameButton(false);        
    }

    /// <summary>
    /// Allows the user to manually save the game agian
    /// </summary>
    public void AllowSave(string key)
    {
        saveLock.Unlock(key);       
        if(!saveLock.IsLocked())
        {
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).EnableSaveGameButton(true);
        }
    }

    /// <summary>
    /// Checks wheter there exists a restriction to deny the save of the game
    /// </summary>
    public bool IsSaveAllowed()
    {        
        if (saveLock.IsLocked())
        {
            return false;
        }

        return true;
    }

    public void QuickSave()
    {
        if(IsSaveAllowed())
        {
            string base_path = GetWritePath();
            string savegamePath = System.IO.Path.Combine(base_path, "quicksave.sav");

            SaveGame(savegamePath, "quicksave");
        }else
        {
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowNoQuickSaveAllowed();
        }
        
    }

    public void QuickLoad()
    {
        if (!HasQuickSave())
        {
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowNoQuickSaveAvailable();
            return;
        }

        string base_path = GetWritePath();
        string savegamePath = System.IO.Path.Combine(base_path, "quicksave.sav");

        LoadGame(savegamePath);
    }

    /// <summary>
    /// Do we have a quicksave?
    /// </summary>
    /// <returns>True for having a quicksave in our saves else false</returns>
    public bool HasQuickSave()
    {
        List<SaveGameInfo> save_list = GetAllSaveGames();

        foreach(SaveGameInfo item in save_list)
        {
            // Matches any file whose path contains the name, not only the exact quicksave file.
            if (item.fileName.Contains("quicksave.sav"))
            {
                return true;
            }
        }
      
        return false;
    }

    public void BackToMainMenu()
    {
        if (ApplicationManager.instance.IsSceneLoaded(Scenes.CouncilScene))
        {
            ApplicationManager.instance.UnloadScene(Scenes.CouncilScene);
        }

        if (ApplicationManager.instance.IsSceneLoaded(Scenes.BattleScene))
        {
            // Clearing the handler prevents the battle unload from returning to ship mode.
            ApplicationManager.instance.OnBattleSceneUnloaded = null; // So we do not go back to shipmode
            ApplicationManager.instance.UnloadScene(Scenes.BattleScene);
        }

        ApplicationManager.instance.UnloadScene(Scenes.WorldmapLoader);
        ApplicationManager.instance.UnloadScene(Scenes.FamilyTree);
        ApplicationManager.instance.UnloadScene(Scenes.UI);
        ApplicationManager.instance.LoadScene(Scenes.SplashScreen);
    }

    /// <summary>
    /// getS all stored save games
    /// </summary>
    public List<SaveGameInfo> GetAllSaveGames()
    {
        List<SaveGameInfo> result = new List<SaveGameInfo>();

        // Every file in the folder is probed, including the settings file; files whose header
        // cannot be read or whose version is out of range are silently skipped.
        string[] files = Directory.GetFiles(GetWritePath());
        foreach (string file in files)
        {
            SerializerRead serializer = new SerializerRead();
            serializer.Open(file);

            bool correctlyRead = true;

            // First peek whether the savegame is still valid
            SaveGameHeader header = new SaveGameHeader();
            try
            {
                serializer.Serialize<SaveGameHeader>(ref header);

                // Verify that we accept the version number in the savegame
                if (header.version < minSupportedSaveGameVersion || header.version > maxSupportedSaveGameVersion)
                {
                    correctlyRead = false;
                }

                serializer.SerializeTexture(ref header.texture);
            }
            catch (Exception)
            {
                correctlyRead = false;
            }

            serializer.Close();

            if (correctlyRead)
            {
                SaveGameInfo info = new SaveGameInfo();
                info.header = header;
                info.lastWriteTime = File.GetLastWriteTime(file);
                info.fileName = file;

                result.Add(info);
            }
        }

        return result;
    }

    /// <summary>
    /// gets absolute path on user coputer where to save the savegame
    /// </summary>
    public string GetWritePath()
    {
        // Called for every path lookup, and creates the folder on demand so writes never fail on a
        // missing directory.
        string path = Path.Combine(documentsFolder, "Hanse");
        Directory.CreateDirectory(path);

        return path;
    }

    #region Settings
    /// <summary>
    /// Saves the current settings made by the user
    /// </summary>
    public void SaveSettings()
    {
        try
        {
            SerializerWrite serializer = new SerializerWrite();
            serializer.Open(GetSettingsFile());

            // Save sound settings
            SoundManager.instance.SaveSettings(serializer);

            // Get screen properties
            Resolution resolution = Screen.currentResolution;
            int width = resolution.width;
            int height = resolution.height;
            int refreshRate = resolution.refreshRate;

            bool fullScreen = Screen.fullScreen;
            bool runsInBackground = Application.runInBackground;

            bool pauseWhenTownMenuOpen;
            bool pauseWhenShipDocks;
            UnpauseShipMovement unpauseShipMovement;
            UnpauseTownMenuClose unpauseTownMenuClose;
            pauseWhenTownMenuOpen = this.pauseWhenTownMenuOpen;
            pauseWhenShipDocks = this.pauseWhenShipDocks;
            unpauseShipMovement = this.unpauseShipMovement;
            unpauseTownMenuClose = this.unpauseTownMenuClose;


            // In windowed mode the window size is stored rather than the monitor resolution.
            if (!fullScreen)
            {
                width = Screen.width;
                height = Screen.height;
            }

            // Get camera settings
            float zoomSensitivity = CameraManager.instance.zoomSensitivity;
            float moveSensitivity = CameraManager.instance.horizontalSensitivity;
            float vSensitivity = CameraManager.instance.verticalSensitivity;

            bool autosaveEnabled = this.autosaveEnabled;
            int autosaveTimeInMinutes = this.minutesBetweenAutosaves;
            bool autosaveBattleEanbled = this.autosaveBattleEnabled;
            bool autosaveMayorGameEnabled = this.autosaveMayorGameEnabled;

            bool autoShowHints = this.autoShowHints;

            int language = LocalizationManager.instance.CurrentLanguage;
            bool vSynch = (QualitySettings.vSyncCount > 0);
            int qualityLevel = QualitySettings.GetQualityLevel();

            // Write settings to disk
            serializer.Serialize(ref width);
            serializer.Serialize(ref height);
            serializer.Serialize(ref refreshRate);

            serializer.Serialize(ref fullScreen);
            serializer.Serialize(ref runsInBackground);

            serializer.Serialize(ref zoomSensitivity);
            serializer.Serialize(ref autosaveEnabled);
            serializer.Serialize(ref autosaveTimeInMinutes);
            serializer.Serialize(ref autosaveBattleEanbled);
            serializer.Serialize(ref autosaveMayorGameEnabled);

            serializer.Serialize(ref language);
            serializer.Serialize(ref vSynch);
            serializer.Serialize(ref qualityLevel);

            serializer.Serialize(ref moveSensitivity);
            serializer.Serialize(ref vSensitivity);
            serializer.Serialize(ref autoShowHints);

            serializer.Serialize(ref pauseWhenTownMenuOpen);
            serializer.Serialize(ref pauseWhenShipDocks);
            serializer.Serialize(ref unpauseTownMenuClose);
            serializer.Serialize(ref unpauseShipMovement);
            

            // Update next autosave time
            if (autosaveEnabled)
            {
                // At least one minute between autosaves, so a stored 0 or negative still yields a
                // future time; for 5 minutes this is now plus 300 seconds.
                this.nextAutosaveTime = Time.unscaledTime + (Math.Max(autosaveTimeInMinutes, 1) * 60);
            }
            else
            {
                this.nextAutosaveTime = 0;
            }

            resolutionWidth = width;
            resolutionHeight = height;
            resolutionRefreshRate = refreshRate;
            this.fullScreen = fullScreen;
            gameRunsInBackground = runsInBackground;
            this.autoShowHints = autoShowHints;

            serializer.Close();
        }
        catch (Exception e)
        {
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(e.Message, 0);
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowInfoWindow(helper.Replace("id_ui_error_save_options"), null);
        }
    }

    /// <summary>
    /// Loads the saved settings
    /// </summary>
    public void LoadSettings()
    {
        bool pauseWhenTownMenuOpen = true;
        bool pauseWhenShipDocks = true;
        UnpauseShipMovement unpauseShipMovement = UnpauseShipMovement.Always;
        UnpauseTownMenuClose unpauseTownMenuClose = UnpauseTownMenuClose.PausedByOpeningAndShipDocking;

        int width = Screen.currentResolution.width;
        int height = Screen.currentResolution.height;
        int rR = Screen.currentResolution.refreshRate;
        bool fullS = Screen.fullScreen;
        bool runsInBg = Application.runInBackground;

        float zSens = CameraManager.instance.zoomSensitivity;
        float mSens = CameraManager.instance.horizontalSensitivity;
        float vSens = CameraManager.instance.verticalSensitivity;

        bool aEnabled = autosaveEnabled;
        int aTime = minutesBetweenAutosaves;
        bool aBattleEnabled = autosaveBattleEnabled;
        bool aMayorGameEanbled = autosaveMayorGameEnabled;
        bool showHints = autoShowHints;

        int lanuage = 1;
        bool vSynch = true;
        int qualityLevel = 5;

        if (File.Exists(GetSettingsFile()))
        {
            SerializerRead serializer = new SerializerRead();
            serializer.Open(GetSettingsFile());
            try
            {
                SoundManager.instance.LoadSettings(serializer);

                // Resolution settings
                serializer.Serialize(ref width);
                serializer.Serialize(ref height);
                serializer.Serialize(ref rR);
                serializer.Serialize(ref fullS);
                serializer.Serialize(ref runsInBg);
                serializer.Serialize(ref zSens);

                serializer.Serialize(ref aEnabled);
                serializer.Serialize(ref aTime);
                serializer.Serialize(ref aBattleEnabled);
                serializer.Serialize(ref aMayorGameEanbled);

                serializer.Serialize(ref lanuage);
                serializer.Serialize(ref vSynch);
                serializer.Serialize(ref qualityLevel);

                serializer.Serialize(ref mSens);
                serializer.Serialize(ref vSens);

                serializer.Serialize(ref showHints);
                serializer.Serialize(ref pauseWhenTownMenuOpen);
                serializer.Serialize(ref pauseWhenShipDocks);
                serializer.Serialize(ref unpauseTownMenuClose);
                serializer.Serialize(ref unpauseShipMovement);
            }
            catch (Exception)
            {
                Debug.Log("Options file is old");
            }

            serializer.Close();
        }

        // Language-System is optionally and does not break our game, so we allow errors here
        if (lanuage == 0)
        {
            lanuage = 1;
        }

        // Apply the loaded settings
        Application.runInBackground = runsInBg;
        // Always starts windowed; fullscreen is applied later from Update after a frame delay.
        Screen.SetResolution(width, height, false, rR);

        QualitySettings.SetQualityLevel(qualityLevel, true);
        QualitySettings.vSyncCount = vSynch ? 1 : 0;

        LocalizationManager.instance.CurrentLanguage = lanuage;

        if (fullS)
        {
            // Ten Update calls later the fullscreen switch happens, letting the window settle
            // first.
            numUpdatesToSwitchToFullscreen = 10;
        }

        CameraManager.instance.zoomSensitivity = zSens;
        CameraManager.instance.horizontalSensitivity = mSens;
        CameraManager.instance.verticalSensitivity = vSens;


        autosaveEnabled = aEnabled;
        minutesBetweenAutosaves = aTime;
        autosaveMayorGameEnabled = aMayorGameEanbled;
        autosaveBattleEnabled = aBattleEnabled;

        resolutionWidth = width;
        resolutionHeight = height;
        resolutionRefreshRate = rR;
        fullScreen = fullS;
        gameRunsInBackground = runsInBg;
        autoShowHints = showHints;

        this.pauseWhenTownMenuOpen = pauseWhenTownMenuOpen;
        this.pauseWhenShipDocks = pauseWhenShipDocks;
        this.unpauseShipMovement = unpauseShipMovement;
        this.unpauseTownMenuClose = unpauseTownMenuClose;

        // Save settings to asure that updated values are save in the file
        SaveSettings();
        // Only after this do focus changes trigger a restore, so a focus loss during startup does
        // not apply uninitialized values.
        hasInitializedSettings = true;
    }
    #endregion

    public void Autosave(bool immediately = true)
    {
        string savegame_name = "autosave.sav";
        string base_path = IOManager.instance.GetWritePath();
        string savegamePath = System.IO.Path.Combine(base_path, savegame_name);
        // Immediate writes skip the coroutine and its overlay frame, so the save is complete when
        // this returns.
        if (immediately)
        {
            WriteSaveGame(savegamePath, "Autosave");
        }
        else
        {
            SaveGame(savegamePath, "Autosave");
        }
    }

    /// <summary>
    /// Runs a coroutine to safe the game.
    /// This way the game doesn't freeze completely and the player
    /// gets an OK sign that it works
    /// </summary>    
    public void SaveGame(string fileName, string saveGameName)
    {
        this.saveGameFileName = fileName;
        this.saveGameName = saveGameName;
        (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowSaveOverlay(true);
        StartCoroutine(SaveGame());
    }

    /// <summary>
    /// Loads the savegame with the given filename.
    /// The specific Load Method which is called depends on whether we currently
    /// are in the worldmap or not.
    /// </summary>    
    public bool LoadGame(string fileName)
    {
        if (worldmapSceneInfo.scene.isLoaded)
        {
            return LoadFromWorldmap(fileName);
        }
        return LoadFromMainMenu(fileName);
    }
    #endregion

    #region Private Functions
    private IEnumerator SaveGame()
    {       
        // Lets the save overlay render before the blocking write starts.
        yield return null; // Wait a frame so that the screen we have already shown is really rendered

        WriteSaveGame(saveGameFileName, saveGameName);

        yield return null; // Wait a frame so that the user can actually take action after the loading is finished
    }

    /// <summary>
    /// Actual function which stores a new savegame with the given filename and savegame name (shown in the load dialog)
    /// </summary>    
    private void WriteSaveGame(string saveGameFileName, string saveGameName)
    {
        try
        {
            SerializerWrite serializer = new SerializerWrite();
            serializer.Open(saveGameFileName);
            // The writer version must be set before any versioned member is written.
            serializer.versionNumber = currentSaveGameVersion;

            SaveGameHeader header = new SaveGameHeader();
            header.version = currentSaveGameVersion;
            header.playerName = GameController.instance.playerFamily.paterfamilias.name;
            header.ingameDate = GameController.instance.GetRealIngameDate();
            header.texture = ScreenShotHelper.instance.GetScreenshot(CaptureMethod.RenderToTex_Synch);

            header.portraitID = GameController.instance.playerFamily.paterfamilias.portraitID;
            header.male = GameController.instance.playerFamily.paterfamilias.male;
            header.age = GameController.instance.playerFamily.paterfamilias.age;

            // Month and year are computed here but never written to the header.
            int month = GameController.instance.gameMonths % 12;
            int year = (GameController.instance.gameMonths / 12) + 1;

            string name = saveGameName;
            header.name = name;

            // Serialize header
            serializer.Serialize(ref header);
            serializer.SerializeTexture(ref header.texture);

            // Serialize the game
            GameController.instance.SaveGame(serializer, saveGameName);

            serializer.FinalizeSerialization();
            // Close writer
            serializer.Close();

            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowSaveOverlay(false);
        }
        catch (Exception e)
        {
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowSaveOverlay(false);
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(e.Message, 0);
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowInfoWindow(helper.Replace("id_ui_error_save"), null);
        }
    }

    private bool LoadFromWorldmap(string fileName)
    {
        this.isLoadingGame = true;
        // Counts each scene unload requested; OnSceneUnloaded loads the loading screen when this
        // returns to zero.
        this.numScenesToUnload = 0;

        if (ApplicationManager.instance.IsSceneLoaded(Scenes.CouncilScene))
        {
            ApplicationManager.instance.OnCouncilSceneUnloaded += OnSceneUnloaded;
            ApplicationManager.instance.UnloadScene(Scenes.CouncilScene);
            this.numScenesToUnload++;
        }

        if (ApplicationManager.instance.IsSceneLoaded(Scenes.BattleScene))
        {
            // Replaces any existing handler so unloading the battle does not return to ship mode.
            ApplicationManager.instance.OnBattleSceneUnloaded = null; // So we do not go back to shipmode
            ApplicationManager.instance.OnBattleSceneUnloaded += OnSceneUnloaded;
            ApplicationManager.instance.UnloadScene(Scenes.BattleScene);
            this.numScenesToUnload++;
        }

        ApplicationManager.instance.UnloadScene(Scenes.WorldmapLoader);
        this.numScenesToUnload++;

        ApplicationManager.instance.UnloadScene(Scenes.FamilyTree);
        this.numScenesToUnload++;

        ApplicationManager.instance.UnloadScene(Scenes.UI);
        this.numScenesToUnload++;

        ApplicationManager.instance.OnWorldmapUnloaded += OnSceneUnloaded;
        ApplicationManager.instance.OnFamilyTreeUnloaded += OnSceneUnloaded;
        ApplicationManager.instance.OnUIUnloaded += OnSceneUnloaded;

        // Set even when loading from the worldmap, so OnWorldmapLoaded later restores the chosen
        // file.
        loadingFromMainMenu = true;

        this.currentFilename = fileName;
        return true;
    }

    private void OnSceneUnloaded(Scene scene)
    {
        numScenesToUnload--;

        // Battle and council handlers are removed as each fires, since those scenes are only
        // sometimes unloaded.
        if (scene.name == "BattleScene")
        {
            ApplicationManager.instance.OnBattleSceneUnloaded -= OnSceneUnloaded;
        }
        else if (scene.name == "CouncilScene")
        {
            ApplicationManager.instance.OnCouncilSceneUnloaded -= OnSceneUnloaded;
        }

        if (numScenesToUnload == 0) // All scenes unloaded, load loading screen
        {
            ApplicationManager.instance.OnWorldmapUnloaded -= OnSceneUnloaded;
            ApplicationManager.instance.OnFamilyTreeUnloaded -= OnSceneUnloaded;
            ApplicationManager.instance.OnUIUnloaded -= OnSceneUnloaded;

            ApplicationManager.instance.LoadScene(Scenes.LoadingScreen);
        }
    }

    private bool LoadFromMainMenu(string fileName)
    {
        loadingFromMainMenu = true;
        this.currentFilename = fileName;
        this.isLoadingGame = true;
        ApplicationManager.instance.LoadScene(Scenes.LoadingScreen);
        return true;
    }

    /// <summary>
    /// Deletes the given savegame
    /// </summary>
    /// <param name="info">The savegame to delete from hard drive.</param>
    public void DeleteSaveGame(SaveGameInfo info)
    {
        File.Delete(info.fileName);

        //Update Continue Button if we are in the Main Menu
        MainMenuController mainMenuScript = FindObjectOfType<MainMenuController>();
        if (mainMenuScript != null)
        {
            mainMenuScript.UpdateCOntinueButton();
        }
    }

    private void OnWorldmapLoaded(Scene scene)
    {
        // A newly loaded worldmap clears every save lock left from the previous session.
        saveLock.UnlockAll();

        if (!loadingFromMainMenu)
        {
            return;
        }

        // Loading waits until the game controller reports it is initialized.
        GameController.instance.OnInitializedHandler += OnGameControllerReady;
    }

    private void OnGameControllerReady()
    {
        try
        {
            if (!File.Exists(currentFilename))
            {
                throw new Exception("File not found");
            }

            // Makes the worldmap the active scene so objects created while reading land in it.
            ApplicationManager.instance.SetActiveScene(Scenes.WorldmapLoader);

            SerializerRead serializer = new SerializerRead();
            serializer.Open(currentFilename);

            SaveGameHeader header = new SaveGameHeader();
            serializer.Serialize(ref header);

            // Verify that we accept the version number in the savegame
            if (header.version < minSupportedSaveGameVersion || header.version > maxSupportedSaveGameVersion)
            {
                throw new Exception("File has wrong version");
            }

            serializer.SerializeTexture(ref header.texture);

            // Set deserialization mode based on savegame version
            serializer.versionNumber = header.version;
            bool success = GameController.instance.LoadGame(serializer);

            serializer.Close();

            loadingFromMainMenu = false;
            ApplicationManager.instance.SetPersistentActive();
            isLoadingGame = false;
        }
        catch (Exception e)
        {
            loadingFromMainMenu = isLoadingGame = false;
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(e.Message, 0);
            (ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller as UIPersistentSceneController).ShowInfoWindow(helper.Replace("id_ui_error_load"), OnLoadFailed);
        }
    }

    private void OnLoadFailed()
    {
        BackToMainMenu();
    }

    private string GetSettingsFile()
    {
        string path = GetWritePath();
        string file = Path.Combine(path, "settings.opt");

        return file;
    }

    void Update()
    {
        if (Screen.fullScreen)
        {
            // The cursor is kept inside the window only while in fullscreen.
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        if (numUpdatesToSwitchToFullscreen > 0)
        {
            numUpdatesToSwitchToFullscreen--;
            if (numUpdatesToSwitchToFullscreen == 0) // Perform the switch to fullscreen here so the title bar gets removed
            {
                Screen.SetResolution(Screen.width, Screen.height, true, Screen.currentResolution.refreshRate);
            }
        }
    }

    /// <summary>
    /// When the game loses focus the game sets it's resolution and fullscreen state to the values a standard Unity app would have.
    /// Plus the runsInBackground setting is disabled.
    /// Otherwise our game might stay running in the background at its own specified resolution which
    /// can be a pain to force through a window title or taskmanager.
    /// When the game regains focus it restores the actual settings.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            if (needsToRestoreValuesAfterFocusLost)
            {
                needsToRestoreValuesAfterFocusLost = false;
                // Restores windowed first and returns to fullscreen after a delay, as at startup.
                Screen.SetResolution(resolutionWidth, resolutionHeight, false, resolutionRefreshRate);
                if (fullScreen)
                {
                    this.numUpdatesToSwitchToFullscreen = 10; // Leave title bar and select border for a few frames, otherwise a vertical bar appears above our game
                }
                Application.runInBackground = gameRunsInBackground;
            }
        }
        else
        {
            if (this.hasInitializedSettings)
            {
                // Only marks that a restore is needed; nothing is changed on losing focus.
                needsToRestoreValuesAfterFocusLost = true;
            }
        }
    }
    #endregion

    public enum UnpauseShipMovement
    {
        Never,
        Always,
        NotAfterUserPaused,
    }

    public enum UnpauseTownMenuClose
    {
        Never,
        OnlyPausedByOpening,
        PausedByOpeningAndShipDocking,
        Always,
    }

    /// <summary>
    /// Saves outside the min and max range are hidden from the list and rejected on load; new saves
    /// use the current version.
    /// </summary>
    public static int minSupportedSaveGameVersion = 11;
    public static int maxSupportedSaveGameVersion = 13;
    public static int currentSaveGameVersion = 13;
}
