/*
 * Central game-state singleton for a trading game played on a world map. It loads static data
 * once, advances an in-game calendar from Unity's scaled time every frame, and drives the monthly
 * simulation of towns, councils, AI traders, plague outbreaks and delivery quests. Init runs once
 * in a fixed order and then sets gameIsReady; Update does nothing until that flag is set. A change
 * of month always goes through the gameMonths setter, which notifies nextMonthHandler subscribers
 * and then runs NextMonth. SaveGame and LoadGame write and read the same objects in the same
 * order, and LoadGame makes the deserialized controller the static instance after copying scene
 * references into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// Derives from SerializableMonoBehaviour, so SaveGame and LoadGame can write and rebuild the whole
/// controller through the serializer's mono-object calls.
/// </summary>
public class GameController : SerializableMonoBehaviour
{
    #region Public Members

    public static string fileNameLocalization = "loca.csv";

    /// <summary>
    /// Static access point. Awake sets it, and LoadGame replaces it with the deserialized
    /// controller. Much of this class reads state through instance rather than this, so after a
    /// load it must already point at the new object.
    /// </summary>
    public static GameController instance;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Scene References
    ////////////////////////////////////////////////////////////////////////////////////////////////

    public GameObject sceneContent;
    /// <summary>
    /// Init enables these three world objects, together with worldmap2D, at the start of its setup.
    /// </summary>
    public GameObject birdObject;
    public GameObject animalObject;
    public GameObject worldmap2D;


    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Date and Time - Ingame
    ////////////////////////////////////////////////////////////////////////////////////////////////

    DateTime lastSupplyUpdate;
    /// <summary>
    /// Date of the last spoilage pass; Update runs one pass each time currentDate moves past it.
    /// lastSupplyUpdate, declared above, tracks the separate multi-day supply cycle.
    /// </summary>
    DateTime lastSpoilingUpdate;
    /// <summary>
    /// Set only by DiscoverAmerica. It gates American-good requests in NextMonth, hides American
    /// goods in SeparateGoodsByCategoryAndQuality, and restores the camera's left limit after a
    /// load.
    /// </summary>
    public bool americaDiscovered;
    /// <summary>
    /// Game time in seconds counted from month 0 of year 1; dividing it by
    /// generalConfig.secondsMonth gives months elapsed. It grows by Time.time differences, so the
    /// game speed scales how fast it advances.
    /// </summary>
    double totalTime;
    /// <summary>
    /// Time.time at the last update of totalTime. Init and LoadGame reset it, so time spent before
    /// play or while loading is not added to totalTime.
    /// </summary>
    double lastTimeStamp;
    /// <summary>
    /// Set near the end of Init; until then Update returns at once.
    /// </summary>
    bool gameIsReady;
    /// <summary>
    /// preventEvents and isPresimulating are true only while PreSimulate runs.
    /// </summary>
    public bool preventEvents;
    public bool isPresimulating;
    [Header("Game Time")]
    public int startOffset = 0;
    /// <summary>
    /// Calendar date rebuilt every running frame from the month index and dayInMonth; the supply
    /// and spoilage checks compare against it.
    /// </summary>
    public DateTime currentDate;
    public Individual startCharacter;

    /// <summary>
    /// InitPlayers finds DemandAI and SupplyAI by GameObject name.
    /// </summary>
    public PlayerTrader DemandAI;
    public PlayerTrader SupplyAI;

    /// <summary>
    /// Whole months elapsed. While the game runs, it is written through the gameMonths setter, so
    /// month events fire; while paused it is written directly, so they don't.
    /// </summary>
    int _gameMonths;
    /// <summary>
    /// Minimum gap in days before Update charges convoy supplies. The real gap is what gets passed
    /// on, so a pass that happens after 11 days charges 11 days.
    /// </summary>
    public int daysBetweenSupplyUpdates = 10;
    /// <summary>
    /// 1-based day within the current month.
    /// </summary>
    int _dayInMonth = 1;

    public delegate void NextDayDel();
    public delegate void OnInitialized();
    /// <summary>
    /// hasDocked distinguishes docking from undocking in the same callback.
    /// </summary>
    public delegate void OnConvoyDockAndUndockHandler(Convoy convoy, Town town, bool hasDocked);
    public delegate void OnTownPricesChanged(Town town);

    /// <summary>
    /// The gameMonths setter invokes this without a null check, so it needs at least one subscriber
    /// before the first month change. Convoys subscribe in OnConvoyCreated, and LoadGame adds the
    /// status bar.
    /// </summary>
    public NextDayDel nextMonthHandler;
    /// <summary>
    /// Raised through OnNextDay only when the day actually changes; a null value is allowed.
    /// </summary>
    public NextDayDel nextDayHandler;
    public OnConvoyDockAndUndockHandler convoyDockAndUndockHandler;
    public OnTownPricesChanged townPricesChangedHandler;
    /// <summary>
    /// Init invokes this if it is set, keeps it on instance only while ui.Init runs, then clears
    /// it. A null value afterwards lets Init dock the player's first convoy.
    /// </summary>
    public OnInitialized OnInitializedHandler;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // UI, Cameras and Sounds
    ////////////////////////////////////////////////////////////////////////////////////////////////

    public UiMain ui;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Players
    ////////////////////////////////////////////////////////////////////////////////////////////////

    PlayerTrader controlledPlayer;
    public List<PlayerTrader> Players = new List<PlayerTrader>();
    /// <summary>
    /// Compared by reference in SetCrest. It is also the key into town kontor storages in the broke
    /// game-over check.
    /// </summary>
    public PlayerFamily playerFamily;
    /// <summary>
    /// An empty fleet is the first condition of CheckForPossibleGameOver; LoadGame clears this list
    /// on the new controller.
    /// </summary>
    public List<Convoy> playerFleet = new List<Convoy>();

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Computation References
    ////////////////////////////////////////////////////////////////////////////////////////////////

    public WorldController worldController;
    public PirateManager pirateController;
    /// <summary>
    /// Months left until each American good, keyed by goodId cast to uint, is requested again.
    /// NextMonth counts every entry down and triggers a quest when an entry hits exactly 0; it
    /// skips the whole table while it is null.
    /// </summary>
    public Dictionary<uint, int> nextTimeAmericanGoodRequested;

    /// <summary>
    /// Creates random and American-good quests. LoadGame hands this object over to the new
    /// controller.
    /// </summary>
    public QuestManager questManager = new QuestManager();
    /// <summary>
    /// Completed American-good deliveries per good, keyed by goodId as uint.
    /// TriggerQuestForAmericanGood starts each entry at 0.
    /// </summary>
    public Dictionary<uint, int> numQuestsFinishedToUnlockGood = new Dictionary<uint, int>();
    /// <summary>
    /// Deliveries needed to unlock each American good in Europe. The value is drawn once per good,
    /// between minQuestsToUnlockGood and maxQuestsToUnlockGood inclusive.
    /// </summary>
    public Dictionary<uint, int> numQuestsNeededToFinishedUnlockGood = new Dictionary<uint, int>();

    public Dictionary<factions, bool> willGetAchievementIfWinsNextBattleAgainst = new Dictionary<factions, bool>();
    public List<factions> factionsDefeatedInElectionByPlayer = new List<factions>();
    public List<Town> townsFromTheNewWorldWithWonElection = new List<Town>();

    /// <summary>
    /// Standing-change bands, symmetric around zero: ±4 for slight changes and ±15 for strong ones.
    /// </summary>
    public float maxSlightlyPositiveStandingChange = 4f;
    public float maxPositiveStandingChange = 15f;
    public float minSlightlyNegativeStandingChange = -4f;
    public float minNegativeStandingChange = -15f;
    
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Regular Data
    ////////////////////////////////////////////////////////////////////////////////////////////////

    private Convoy _currentlySelectedConvoy = null;

    /// <summary>
    /// Highlight marker for the selected convoy. It is created on first use and reparented to the
    /// selection so it moves with it.
    /// </summary>
    private GameObject lightShaftConvoy = null;
    public GameObject lightShaftConvoyPrefab;
    public GameObject lightShaftTownPrefab;
    public GameObject lightShaftKnifePrefab;
    public GameObject convoyPrefab;

    /// <summary>
    /// Countdown to CouncilManager.DistributeFactionGoods. NextMonth and PreSimulate both decrement
    /// it, but only NextMonth distributes the goods and resets the count.
    /// </summary>
    public int numMonthsUntilCouncilGoodsAreDistributed;

    /// <summary>
    /// Counts Update frames. When it drops from 1 to 0, every sound except music is unmuted; 0
    /// means no unmute is pending.
    /// </summary>
    public int numRoundsToUnmute = 0;

    /// <summary>
    /// Set only by StartIn1500 and read through startedIn1500.
    /// </summary>
    private bool _startedIn1500 = false;

    /// <summary>
    /// Months to skip before the broke prompt may appear again. NextMonth sets it to 12 after each
    /// prompt.
    /// </summary>
    private int numRoundsUntilNextGameOverQuestion = 0;

    #endregion Public Members

    #region Private Members

    private Town _currentlySelectedTown = null;

    public Dictionary<goodId, Good> mBaseGoods = new Dictionary<goodId, Good>();

    public Dictionary<goodCategory, List<goodId>> goodCategories = new Dictionary<goodCategory, List<goodId>>();
    public Dictionary<goodQuality, List<goodId>> goodQualities = new Dictionary<goodQuality, List<goodId>>();

    public Dictionary<string, Sprite> goodIcons = new Dictionary<string, Sprite>();

    public Dictionary<fertility, FertilityContainer> fertilityData = new Dictionary<fertility, FertilityContainer>();

    private GameObject lightShaftTown = null;

    /// <summary>
    /// Scales the fixed per-hex base population in PopulationPerHex.
    /// </summary>
    public int populationHexMultiplikator = 3;

    public Dictionary<string, Market> mBaseMarkets = new Dictionary<string, Market>();

    public TownLevel[] townLevel = new TownLevel[1];

    public Dictionary<string, TraderData> mBaseTraderData = new Dictionary<string, TraderData>();

    public Dictionary<string, List<MarketGood>> mMarketGoodLists = new Dictionary<string, List<MarketGood>>();

    public Dictionary<ShipType, ShipData> mShipTypesList = new Dictionary<ShipType, ShipData>();

    public Dictionary<marketLevel, GoodCategoryProfile[]> levelProfilesPerGood = new Dictionary<marketLevel, GoodCategoryProfile[]>();

    public ProductionGeneralConfig productionGeneralConfig = new ProductionGeneralConfig();

    public List<ProductionChain> productionChains = new List<ProductionChain>();

    /// <summary>
    /// Average local sell price per good across all base markets, rebuilt by
    /// CalculateAveragePrices.
    /// </summary>
    public Dictionary<goodId, float> averagePrices = new Dictionary<goodId, float>();

    public Dictionary<factions, List<string>> lastNamesForFaction = new Dictionary<factions, List<string>>();

    public Dictionary<factions, List<string>> firstFemaleNamesForFaction = new Dictionary<factions, List<string>>();

    public Dictionary<factions, List<string>> firstMaleNamesForFaction = new Dictionary<factions, List<string>>();

    /// <summary>
    /// Playable factions only. Init fills it from the enum minus the AI, pirate, player and
    /// placeholder values; the random faction pickers draw from it.
    /// </summary>
    public List<factions> realFactionList = new List<factions>();

    /// <summary>
    /// LoadGame hands this table to the new controller.
    /// </summary>
    private Dictionary<string, Scene> loadedScenes = new Dictionary<string, Scene>();

    private bool allScenesLoaded;
    private const string sceneUIName = "UI";
    private const string sceneWorldmapName = "WorldmapLoader";
    private const string sceneFamilyTreeName = "FamilyTree";

    /// <summary>
    /// Lets Init run its body only once; cleared at the end of that body.
    /// </summary>
    private bool needsInitialization = true;

    /// <summary>
    /// Per-faction ship name lists filled by LoadNames. A faction with no list gets the fixed
    /// fallback name in GetShipNameFaction.
    /// </summary>
    private Dictionary<factions, List<string>> shipNamesForFaction = new Dictionary<factions, List<string>>();

    /// <summary>
    /// Inclusive bounds, in months, between random delivery quests. Callers pass max + 1 because
    /// the int overload of Random.Range excludes its upper bound, so the defaults give 3 to 6.
    /// </summary>
    public int minMonthsBetweenRandomTasks = 3;
    public int maxMonthsBetweenRandomTasks = 6;
    /// <summary>
    /// Months until NextMonth tries to place a random delivery quest.
    /// </summary>
    private int monthsUntilNextRandomTask = 1;

    /// <summary>
    /// Inclusive bounds, in months, before the same American good is requested again; the defaults
    /// give 11 to 25.
    /// </summary>
    public int minMonthsUntilNextAmericanGoodTask = 11;
    public int maxMonthsUntilNextAmericanGoodTask = 25;

    public List<Family> allFamilies = new List<Family>();

    /// <summary>
    /// Init copies this to NavMesh.pathfindingIterationsPerFrame.
    /// </summary>
    public int navMeshPathfindingIterations = 250;

    #endregion Private Members
    #region Status

    /// <summary>
    /// Shortcut to instance.ui; it throws if instance has not been set yet.
    /// </summary>
    public static UiMain UI
    {
        get
        {
            return instance.ui;
        }
    }

    public double TotalTime
    {
        get
        {
            return totalTime;
        }
    }

    public bool GameIsReady
    {
        get
        {
            return gameIsReady;
        }
    }

    /// <summary>
    /// Setting a different value first lets MessageSystem drop stale messages, then stores the
    /// month, notifies subscribers, and finally runs this controller's NextMonth. Setting the
    /// current value does nothing. A jump of several months in one frame fires all of this only
    /// once.
    /// </summary>
    public int gameMonths
    {
        get
        {
            return _gameMonths;
        }
        set
        {
            if (value != _gameMonths)
            {
                MessageSystem.instance.CheckForMessagesToDelete();
                _gameMonths = value;

                nextMonthHandler();

                NextMonth();
            }
        }
    }

    public int dayInMonth
    {
        get
        {
            return _dayInMonth;
        }
    }
    /// <summary>
    /// Only a changed day refreshes the status bar and raises nextDayHandler; setting the current
    /// day is a no-op.
    /// </summary>
    public void SetDayInMonth(int day)
    {
        if (day != _dayInMonth)
        {
            _dayInMonth = day;
            ui.statusBar.UpdateText();
            OnNextDay();
        }
    }

    public PlayerTrader ControlledPlayer
    {
        get
        {
            return controlledPlayer;
        }
        set
        {
            controlledPlayer = value;
        }
    }

    /// <summary>
    /// Selecting a convoy moves the convoy light shaft onto it and parents the shaft there, so it
    /// follows the ship. Null hides and detaches the shaft. The shaft is created here if
    /// InitLightShafts has not run yet.
    /// </summary>
    public Convoy currentlySelectedConvoy
    {
        get
        {
            return _currentlySelectedConvoy;
        }
        set
        {
            if (lightShaftConvoy == null)
            {
                lightShaftConvoy = Instantiate(lightShaftConvoyPrefab, instance.sceneContent.transform);
            }

            if (value != null)
            {
                lightShaftConvoy.SetActive(true);
                lightShaftConvoy.transform.position = value.transform.position;
                lightShaftConvoy.transform.SetParent(value.transform);
            }
            else
            {
                lightShaftConvoy.SetActive(false);
                lightShaftConvoy.transform.SetParent(null);
            }

            _currentlySelectedConvoy = value;
        }
    }

    public bool startedIn1500
    {
        get
        {
            return _startedIn1500;
        }
    }

    /// <summary>
    /// Follows the same scheme as the convoy selection, with its own town light shaft; null hides
    /// it.
    /// </summary>
    public Town currentlySelectedTown
    {
        get
        {
            return _currentlySelectedTown;
        }
        set
        {
            if (lightShaftTown == null)
            {
                lightShaftTown = Instantiate(lightShaftTownPrefab, instance.sceneContent.transform);
            }

            if (value != null)
            {
                lightShaftTown.SetActive(true);
                lightShaftTown.transform.position = value.transform.position;
                lightShaftTown.transform.SetParent(value.transform);
            }
            else
            {
                lightShaftTown.SetActive(false);
                lightShaftTown.SetActive(false);
            }

            _currentlySelectedTown = value;
        }
    }

    void OnNextDay()
    {
        if (nextDayHandler != null)
        {
            nextDayHandler();
        }
    }

    GameObject _currentlySelectedKnife;
    /// <summary>
    /// Marks the selected object with a shaft made from the knife prefab. The attacker and defender
    /// selections below use the same prefab but keep separate instances, so all three markers can
    /// show at once.
    /// </summary>
    public GameObject currentlySelectedKnife
    {
        get
        {
            return _currentlySelectedKnife;
        }
        set
        {
            if (lightShaftKnife == null)
            {
                lightShaftKnife = Instantiate(lightShaftKnifePrefab, instance.sceneContent.transform);
            }

            if (value != null)
            {
                lightShaftKnife.SetActive(true);
                lightShaftKnife.transform.position = value.transform.position;
                lightShaftKnife.transform.SetParent(value.transform);
            }
            else
            {
                lightShaftKnife.SetActive(false);
            }

            _currentlySelectedKnife = value;
        }
    }
    GameObject lightShaftKnife;

    GameObject _currentlySelectedAttackerShip;
    public GameObject currentlySelectedAttackerShip
    {
        get
        {
            return _currentlySelectedAttackerShip;
        }
        set
        {
            if (lightShaftAttackerShip == null)
            {
                // InitLightShafts does not pre-create this marker, so it is instantiated on the
                // first assignment, even when the value is null.
                lightShaftAttackerShip = Instantiate(lightShaftKnifePrefab, instance.sceneContent.transform);
            }

            if (value != null)
            {
                lightShaftAttackerShip.SetActive(true);
                lightShaftAttackerShip.transform.position = value.transform.position;
                lightShaftAttackerShip.transform.SetParent(value.transform);
            }
            else
            {
                lightShaftAttackerShip.SetActive(false);
            }

            _currentlySelectedAttackerShip = value;
        }
    }
    GameObject lightShaftAttackerShip;

    GameObject _currentlySelectedDefenderShip;
    public GameObject currentlySelectedDefenderShip
    {
        get
        {
            return _currentlySelectedDefenderShip;
        }
        set
        {
            if (lightShaftDefenderShip == null)
            {
                // Like the attacker marker, this one is made from the knife prefab on its first
                // assignment.
                lightShaftDefenderShip = Instantiate(lightShaftKnifePrefab, instance.sceneContent.transform);
            }

            if (value != null)
            {
                lightShaftDefenderShip.SetActive(true);
                lightShaftDefenderShip.transform.position = value.transform.position;
                lightShaftDefenderShip.transform.SetParent(value.transform);
            }
            else
            {
                lightShaftDefenderShip.SetActive(false);
            }

            _currentlySelectedDefenderShip = value;
        }
    }
    GameObject lightShaftDefenderShip;
    #endregion Status

    #region Init

    /// <summary>
    /// Runs the base Awake first, then registers the first GameController as instance. A later
    /// GameController leaves instance pointing at the existing one.
    /// </summary>
    void Awake()
    {
        base.Awake();
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
        }
    }

    /// <summary>
    /// Base population per hex. PopulationPerHex multiplies it by populationHexMultiplikator, so
    /// the default of 3 gives 3000.
    /// </summary>
    const int oldPopulationPerHex = 1000;

    public int PopulationPerHex
    {
      get { return oldPopulationPerHex * populationHexMultiplikator;}
    }


    public Sprite[] factionIcons;

    /// <summary>
    /// Builds the running game in a single guarded pass. Order matters: InitPlayers must set
    /// controlledPlayer before the convoy loop compares owners with it. The date must exist before
    /// council histories are written. The six-month presimulation runs before ui.Init.
    /// </summary>
    public void Init()
    {
        if (needsInitialization)
        {
            LoadResources();

            worldmap2D.gameObject.SetActive(true);
            birdObject.gameObject.SetActive(true);
            animalObject.gameObject.SetActive(true);

            // Every enum value except the AI, none, player, _num and pirate entries counts as a
            // real faction.
            realFactionList = new List<factions>((factions[])System.Enum.GetValues(typeof(factions)));
            realFactionList.Remove(factions.demandAI);
            realFactionList.Remove(factions.supplyAI);
            realFactionList.Remove(factions.none);
            realFactionList.Remove(factions.player);
            realFactionList.Remove(factions._num);
            realFactionList.Remove(factions.pirates);

            // Family names load first, then ship names from StreamingAssets.
            Family.InitNamesFromFile();
            LoadNames();

            // Both managers are looked up in the scene here; TownManager.Init, a few lines below,
            // depends on this.
            TownManager.instance = FindObjectOfType<TownManager>();
            CouncilManager.instance = FindObjectOfType<CouncilManager>();

            BalancingManager balancingManager = new BalancingManager();
            balancingManager.LoadData();

            InitPlayers();

            TownManager.instance.Init();

            // Setup convoy ship templates
            foreach (Convoy convoy in FindObjectsOfType<Convoy>())
            {
                // The human player's convoys get one cog and one carrack. Other owners' convoys
                // flagged fakeConvoy are randomized, and any remaining convoys are left as placed.
                if (convoy.owner == controlledPlayer)
                {
                    convoy.CreateShip(ShipType.cog);
                    convoy.CreateShip(ShipType.carrack);
                }
                else if (convoy.fakeConvoy == true)
                {
                    convoy.RandomizeConvoy();
                }
            }

            CameraController.instance = FindObjectOfType<CameraController>();
            CameraController.instance.Init();

            // Pre-creates the hidden convoy, town and knife highlights, so the selection setters
            // find them already made.
            InitLightShafts();

            // The plague countdown starts at a full period, so no outbreak can occur in the first
            // months.
            monthsUntilPlague = instance.generalConfig.plagueMonths;

            EventController.instance.Init();

            // Example: startOffset 0 gives totalTime 0 and month index 0. Then month = 0 % 12 + 1
            // = 1 and year = 0 / 12 + 1 = 1, so play starts in January of year 1. The supply and
            // spoilage markers start on the same date, so neither check fires at once.
            totalTime = startOffset * generalConfig.secondsMonth;
            lastTimeStamp = Time.time;

            int startOffsetMonths = Mathf.FloorToInt((float)(totalTime / generalConfig.secondsMonth));
            float fraction = ((int)totalTime % generalConfig.secondsMonth) / generalConfig.secondsMonth;
            int month = (startOffsetMonths % 12) + 1;
            int year = (startOffsetMonths / 12) + 1;
            int daysInMonth = DateTime.DaysInMonth(year, month);
            int day = Mathf.FloorToInt(daysInMonth * fraction) + 1;
            currentDate = new DateTime(year, month, dayInMonth);
            lastSupplyUpdate = currentDate;
            lastSpoilingUpdate = currentDate;

            // First random quest comes after 3 to 6 months with the defaults.
            monthsUntilNextRandomTask = UnityEngine.Random.Range(minMonthsBetweenRandomTasks, maxMonthsBetweenRandomTasks + 1);

            UnityEngine.AI.NavMesh.pathfindingIterationsPerFrame = navMeshPathfindingIterations;

            // Each town council logs a leader election at a random past month. The int form of
            // Random.Range excludes its upper bound, so at month 100 the logged month lies between
            // 53 and 99.
            TownCouncil[] towns = FindObjectsOfType<TownCouncil>();
            foreach (TownCouncil town in towns)
            {
                town.WriteSessionHistory(ECouncilSessionTopic.CST_LEADER_ELECTION,
                    UnityEngine.Random.Range(Mathf.FloorToInt((float)(totalTime / generalConfig.secondsMonth)) - 47, Mathf.FloorToInt((float)(totalTime / generalConfig.secondsMonth))));
            }

            // Messages produced during setup are discarded before play starts.
            MessageSystem.instance.DiscardAllMessages();

            SwitchToLocation(GameLocation.Worldmap);

            // Set Player Crests

            Family[] families = FindObjectsOfType<Family>();

            // init family crests
            List<int> availableCrests = new List<int>();
            // Twenty crest indices are handed out without repeats. Once all are used, the loop
            // stops, and any further families keep the crest they already had.
            for (int i = 0; i < 20; i++)
            {
                availableCrests.Add(i);
            }

            foreach (Family family in families)
            {
                int crest = UnityEngine.Random.Range(0, availableCrests.Count);
                family.familyCrest = availableCrests[crest];
                availableCrests.RemoveAt(crest);
                if (availableCrests.Count == 0)
                {
                    break;
                }
            }

            // Convoys are initialized only after families have their crests.
            foreach (Convoy convoy in FindObjectsOfType<Convoy>())
            {
                convoy.Init();
            }

            gameIsReady = true;

            // Unless the game was started from the main menu load path, the family tree is
            // enabled, pushed speeds are cleared, the game is set to speed 0, and the character
            // creation window is shown.
            if (!IOManager.instance.loadingFromMainMenu)
            {
                ui.SetFamilyTreeStatus(true);

                StatusBar.instance.ClearAllPushedSpeedsAndResumeGame();
                StatusBar.instance.SetSpeed(0);

                ui.characterCreationMenu.ShowWindow(false);
            }

            knownGoodHistoricStatistics = new KnownGoodHistoricStatistics();

            if (pirateController)
            {
                pirateController.Init();
            }

            // Six months of town and AI simulation run before play, with events suppressed.
            PreSimulate(6);

            if (OnInitializedHandler != null)
            {
                OnInitializedHandler();
            }

            // OnInitializedHandler is exposed on instance only while ui.Init runs, then cleared.
            instance.OnInitializedHandler = OnInitializedHandler;

            ui.Init();

            instance.OnInitializedHandler = null;

            needsInitialization = false;

            if (IOManager.instance.autosaveEnabled)
            {
                // Example: an autosave interval of 0 minutes is raised to 1, so the first autosave
                // is due 60 unscaled seconds from now.
                IOManager.instance.nextAutosaveTime = Time.unscaledTime + System.Math.Max(IOManager.instance.minutesBetweenAutosaves, 1) * 60;
            }

            // With no init handler left, the first convoy owned by the controlled player is moved
            // to the pier of the town named id_name_luebeck, docked there if that town exists, and
            // renamed.
            if (OnInitializedHandler == null)
            {
                foreach (Convoy convoy in allConvoys)
                {
                    if (convoy.owner == controlledPlayer)
                    {
                        Town town = null;
                        foreach (Transform t in TownManager.instance.allTowns)
                        {
                            if (t.GetComponent<Town>().name == "id_name_luebeck")
                            {
                                town = t.GetComponent<Town>();
                                break;
                            }
                        }

                        if (town != null)
                        {
                            convoy.transform.position = town.pierPosition;
                            convoy.DockingTarget = town;
                            convoy.Dock();
                        }
                        convoy.name = "Fürst von Lübeck";
                        break;
                    }
                }
            }

            // Reset after PreSimulate, so the decrements made during presimulation don't shorten
            // the first real period.
            numMonthsUntilCouncilGoodsAreDistributed = generalConfig.numMonthsBetweenCouncilGoodsDistribution;
        }
    }

    /// <summary>
    /// Moves the start to an offset of 17989 months and repeats Init's date setup, giving year =
    /// 17989 / 12 + 1 = 1500 and month = 17989 % 12 + 1 = 2. It then discovers America at once and
    /// runs another six presimulated months. It relies on the managers and UI that Init sets up.
    /// </summary>
    public void StartIn1500()
    {
        _startedIn1500 = true;
        startOffset = 17989;
        
        totalTime = startOffset * generalConfig.secondsMonth;

        int startOffsetMonths = Mathf.FloorToInt((float)(totalTime / generalConfig.secondsMonth));
        float fraction = ((int)totalTime % generalConfig.secondsMonth) / generalConfig.secondsMonth;
        int month = (startOffsetMonths % 12) + 1;
        int year = (startOffsetMonths / 12) + 1;
        int daysInMonth = DateTime.DaysInMonth(year, month);
        int day = Mathf.FloorToInt(daysInMonth * fraction) + 1;
        currentDate = new DateTime(year, month, dayInMonth);
        lastSupplyUpdate = currentDate;
        lastSpoilingUpdate = currentDate;

        DiscoverAmerica();

        PreSimulate(6);
    }

    /// <summary>
    /// Assigns crests at random without repeats, as Init does, then calls InitMutinyIconController
    /// on every convoy in the scene.
    /// </summary>
    public void SetCrest()
    {
        Family[] families = FindObjectsOfType<Family>();

        List<int> availableCrests = new List<int>();
        for (int i = 0; i < 20; i++)
        {
            availableCrests.Add(i);
        }

        foreach (Family family in families)
        {
            int crest = UnityEngine.Random.Range(0, availableCrests.Count);
            family.familyCrest = availableCrests[crest];
            availableCrests.RemoveAt(crest);
            if (availableCrests.Count == 0)
            {
                break;
            }
        }

        foreach (Convoy convoy in FindObjectsOfType<Convoy>())
        {
            convoy.InitMutinyIconController();
        }
    }

    /// <summary>
    /// Linear search of allFamilies by reference; returns null when no family has this trader.
    /// </summary>
    public Family GetFamilyFor(PlayerTrader trader)
    {
        foreach(Family f in allFamilies)
        {
            if (f.playerTrader == trader)
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// A crest outside 0..19 falls back to the fully random SetCrest. Otherwise the player family
    /// takes that index first; the list holds 0..19 in order, so availableCrests[n] is n. The other
    /// families then draw from the 19 indices left.
    /// </summary>
    public void SetCrest(int _playerCrest)
    {
        if (_playerCrest < 0 || _playerCrest >= 20)
        {
            SetCrest();
            return;
        }

        Family[] families = FindObjectsOfType<Family>();

        // init family crests
        List<int> availableCrests = new List<int>();
        for (int i = 0; i < 20; i++)
        {
            availableCrests.Add(i);
        }

        // first set player crest
        foreach (Family family in families)
        {
            if (family == playerFamily)
            {
                family.familyCrest = availableCrests[_playerCrest];
                availableCrests.RemoveAt(_playerCrest);
                if (availableCrests.Count == 0)
                {
                    break;
                }
            }
        }

        // then set random crests
        foreach (Family family in families)
        {
            if (family != playerFamily)
            {
                int crest = UnityEngine.Random.Range(0, availableCrests.Count);
                family.familyCrest = availableCrests[crest];
                availableCrests.RemoveAt(crest);
                if (availableCrests.Count == 0)
                {
                    break;
                }
            }
        }

        foreach (Convoy convoy in FindObjectsOfType<Convoy>())
        {
            convoy.InitMutinyIconController();
        }
    }

    /// <summary>
    /// Shows the generic game-over screen with localized text.
    /// </summary>
    public void GameOver()
    {
        ui.gameOverScreen.gameOverText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_game_over_text");
        ui.gameOverScreen.ShowWindow();

        Debug.Log("Game Over");
    }

    /// <summary>
    /// Broke variant of the game-over screen: the family name fills the placeholder in the
    /// localized text. NextMonth passes this method to the broke popup.
    /// </summary>
    private void GameOverMoney()
    {
        LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
        localizationDictionaryHelper.AddKeyForString(playerFamily.familyName);
        ui.gameOverScreen.gameOverText.text = localizationDictionaryHelper.Replace("id_ui_game_over_money_text");
        ui.gameOverScreen.ShowWindow();

        Debug.Log("Game Over");
    }

    /// <summary>
    /// Loads every sprite under Resources/goodIcons, keyed by sprite name. Dictionary.Add throws on
    /// a repeated key, so sprite names must be unique. Good, fertility and building icons are all
    /// looked up in this table.
    /// </summary>
    private void LoadResources()
    {
        Sprite[] sprites = Resources.LoadAll<Sprite>("goodIcons");

        for (int i = 0; i < sprites.Length; i++)
        {
            Debug.Log(sprites[i].name);
            goodIcons.Add(sprites[i].name, sprites[i]);
        }
    }

    /// <summary>
    /// Rebuilds the ship name table from seven text files in StreamingAssets, one per faction, with
    /// one name per line. A missing file makes the StreamReader constructor throw.
    /// </summary>
    public void LoadNames()
    {
        shipNamesForFaction = new Dictionary<factions, List<string>>();

        // Name file hanse
        string line;
        string path = Application.streamingAssetsPath + "/shipNamesHanse.txt";

        StreamReader theReader = new StreamReader(path);

        List<string> list = new List<string>();
        while ((line = theReader.ReadLine()) != null)
        {
            list.Add(line);
        }

        shipNamesForFaction.Add(factions.hanse, list);

        // Name file HollandKoop
        string lineHolland;
        string pathHolland = Application.streamingAssetsPath + "/shipNamesHollandKoop.txt";

        StreamReader theReaderHolland = new StreamReader(pathHolland);

        List<string> listHolland = new List<string>();
        while ((lineHolland = theReaderHolland.ReadLine()) != null)
        {
            listHolland.Add(lineHolland);
        }

        shipNamesForFaction.Add(factions.netherland, listHolland);

        // Name file Knusdilige
        string lineDenmark;
        string pathDenmark = Application.streamingAssetsPath + "/shipNamesKnudsgilde.txt";

        StreamReader theReaderDenmark = new StreamReader(pathDenmark);

        List<string> listDenmark = new List<string>();
        while ((lineDenmark = theReaderDenmark.ReadLine()) != null)
        {
            listDenmark.Add(lineDenmark);
        }

        shipNamesForFaction.Add(factions.danmark, listDenmark);

        // Name file GermoMerc
        string lineSpain;
        string pathSpain = Application.streamingAssetsPath + "/shipNamesGremioMerc.txt";

        StreamReader theReaderSpain = new StreamReader(pathSpain);

        List<string> listSpain = new List<string>();
        while ((lineSpain = theReaderSpain.ReadLine()) != null)
        {
            listSpain.Add(lineSpain);
        }

        shipNamesForFaction.Add(factions.spain, listSpain);

        // Name file MerchAdvent
        string lineEngland;
        string pathEngland = Application.streamingAssetsPath + "/shipNamesMerchAdvent.txt";

        StreamReader theReaderEngland = new StreamReader(pathEngland);

        List<string> listEngland = new List<string>();
        while ((lineEngland = theReaderEngland.ReadLine()) != null)
        {
            listEngland.Add(lineEngland);
        }

        shipNamesForFaction.Add(factions.england, listEngland);

        // Name file GuildMarch
        string lineFrance;
        string pathFrance = Application.streamingAssetsPath + "/shipNamesGuildeDesMarch.txt";

        StreamReader theReaderFrance = new StreamReader(pathFrance);

        List<string> listFrance = new List<string>();
        while ((lineFrance = theReaderFrance.ReadLine()) != null)
        {
            listFrance.Add(lineFrance);
        }

        shipNamesForFaction.Add(factions.france, listFrance);

        // Name file Pirates
        string linePirate;
        string pathPirate = Application.streamingAssetsPath + "/shipNamesPirates.txt";

        StreamReader theReaderPirate = new StreamReader(pathPirate);

        List<string> listPirate = new List<string>();
        while ((linePirate = theReaderPirate.ReadLine()) != null)
        {
            listPirate.Add(linePirate);
        }

        shipNamesForFaction.Add(factions.pirates, listPirate);
    }

    [HideInInspector]
    public FamilyConfig familyConfig;

    /// <summary>
    /// Writes the controller, the scenario, the town, council and event helpers, then hint,
    /// mission, message and battle state. LoadGame reads them back in exactly this order, so the
    /// two lists must change together.
    /// </summary>
    public void SaveGame(SerializerWrite serializer, string saveGameName)
    {
        SerializableMonoBehaviour gameController = this;
        serializer.SerializeMonoObject(ref gameController);

        SerializableMonoBehaviour scenario = ScenarioManager.instance;
        serializer.SerializeMonoObject(ref scenario);

        SerializableNoMonoBehaviour townManager = TownManager.instance.serializationHelper;
        serializer.SerializeNonMonoObject(ref townManager);

        SerializableNoMonoBehaviour councilManager = CouncilManager.instance.serializationHelper;
        serializer.SerializeNonMonoObject(ref councilManager);

        SerializableNoMonoBehaviour eventController = EventController.instance.helper;
        serializer.SerializeNonMonoObject(ref eventController);

        HintManager.instance.Serialize(serializer);
        MissionManager.instance.Serialize(serializer);
        MessageSystem.instance.Serialize(serializer);
        BattleManager.instance.Serialize(serializer);
        
    }

    /// <summary>
    /// Asks every faction council to set up its first relationships and first gathering time.
    /// </summary>
    public void InitialSetupFactionCouncils()
    {
        foreach (var pair in CouncilManager.instance.FactionCouncils)
        {
            pair.Value.SetupFirstRelationshipsAndFirstGatheringTime();
        }
    }

    /// <summary>
    /// Replaces the live game with a saved one. A new controller is deserialized and receives this
    /// one's scene references, prefabs and managers, then becomes instance. The objects that
    /// existed before loading are then destroyed, and the serializer finalizes. Every path shown
    /// returns true.
    /// </summary>
    public bool LoadGame(SerializerRead serializer)
    {
        // Sounds and all five highlights are cleared first, while the old controller still owns
        // its light shafts.
        SoundManager.instance.Clear();

        currentlySelectedAttackerShip = null;
        currentlySelectedConvoy = null;
        currentlySelectedDefenderShip = null;
        currentlySelectedKnife = null;
        currentlySelectedTown = null;

        ui.DeleteTownCrestControllers();

        CameraController.instance.ClearZoomObjects();

        // Captured before anything is read, so only objects from the old session are destroyed
        // later.
        SerializableMonoBehaviour[] objectsInScene = FindObjectsOfType<SerializableMonoBehaviour>();

        SerializableMonoBehaviour gameController = null;
        serializer.SerializeMonoObject(ref gameController);

        GameController tempGameControllerInstance = gameController as GameController;

        // The scenario is read right after the controller, matching the order in SaveGame.
        SerializableMonoBehaviour scenario = ScenarioManager.instance;
        serializer.SerializeMonoObject(ref scenario);
        ScenarioManager.instance = scenario as ScenarioManager;

        (gameController as GameController).worldController = worldController;
        // The old controller drops its world controller once the new one holds it.
        worldController = null;
        (gameController as GameController).ui = ui;

        (gameController as GameController).nextMonthHandler += ui.statusBar.UpdateText;

        (gameController as GameController).goodIcons = goodIcons;
        (gameController as GameController).lightShaftConvoyPrefab = lightShaftConvoyPrefab;
        (gameController as GameController).lightShaftTownPrefab = lightShaftTownPrefab;
        (gameController as GameController).lightShaftKnifePrefab = lightShaftKnifePrefab;         
        (gameController as GameController).convoyPrefab = convoyPrefab;
        (gameController as GameController).InitLightShafts();
        (gameController as GameController).factionIcons = factionIcons;
        (gameController as GameController).loadedScenes = loadedScenes;

        // From here on, instance is the new controller; it is set again after the manager helpers
        // are read.
        instance = gameController as GameController;

        (gameController as GameController).prefabNames = prefabNames;

        (gameController as GameController).maleTownspeoplePrefabs = maleTownspeoplePrefabs;
        (gameController as GameController).femaleTownspeoplePrefabs = femaleTownspeoplePrefabs;

        (gameController as GameController).familyConfig = familyConfig;

        (gameController as GameController).questManager = questManager;
        (gameController as GameController).sceneContent = sceneContent;

        // Manager helpers are read in SaveGame's order and handed back to the live singleton
        // managers.
        SerializableNoMonoBehaviour townManager = null;
        serializer.SerializeNonMonoObject(ref townManager);
        TownManager.instance.serializationHelper = townManager as TownSerializationHelper;

        SerializableNoMonoBehaviour councilManager = null;
        serializer.SerializeNonMonoObject(ref councilManager);
        CouncilManager.instance.serializationHelper = councilManager as CouncilSerializationHelper;

        SerializableNoMonoBehaviour eventController = null;
        serializer.SerializeNonMonoObject(ref eventController);
        EventController.instance.helper = eventController as EventControllerSerializationHelper;

        HintManager.instance.Serialize(serializer);
        MissionManager.instance.Serialize(serializer);
        MessageSystem.instance.Serialize(serializer);
        BattleManager.instance.Serialize(serializer);
        
        GameController oldInstance = this;
        instance = tempGameControllerInstance;

        // Balancing data is reloaded against the freshly loaded state.
        BalancingManager balancingManager = new BalancingManager();
        balancingManager.ReloadDataAfterLoad();

        (gameController as GameController).playerFleet.Clear();

        // Destroys every serializable object from the old session, including this controller's own
        // GameObject.
        foreach (SerializableMonoBehaviour behaviour in objectsInScene)
        {
            Destroy(behaviour.gameObject);
        }

        // The world zoom object is registered again, because ClearZoomObjects emptied the list
        // earlier.
        WorldZoom zoomController = FindObjectOfType<WorldZoom>();
        CameraController.instance.AddZoomObject(zoomController);

        (gameController as GameController).lastTimeStamp = Time.time;

        Destroy(oldInstance.gameObject);
        
        // Pushed speeds are cleared, then the game is paused, keeping the previous speed.
        StatusBar.instance.ClearAllPushedSpeedsAndResumeGame();
        StatusBar.instance.PauseGameAndSaveSpeedIfUnpaused();

        // Mission events are ignored while the serializer finalizes, and re-enabled afterwards.
        MissionManager.instance.ignoreEvents = true;
        serializer.FinalizeSerialization();
        MissionManager.instance.ignoreEvents = false;

        (gameController as GameController).ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
        (gameController as GameController).ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
        (gameController as GameController).ui.dropDownList.HardRefresh(DropDownListMode.Hanse);
        (gameController as GameController).ui.dropDownList.HardRefresh(DropDownListMode.Towns);
        (gameController as GameController).ui.statusBar.UpdateText();

        // Discovering America widens the camera limit, and that limit is not part of the save, so
        // it is reapplied here.
        if ((gameController as GameController).americaDiscovered)
        {
            CameraController.instance.leftLimit = FindObjectOfType<WorldController>().americanLeftLimit;
        }

        if (IOManager.instance.autosaveEnabled)
        {
            IOManager.instance.nextAutosaveTime = Time.unscaledTime + System.Math.Max(IOManager.instance.minutesBetweenAutosaves, 1) * 60;
        }

        // find all convoys
        StrategyTradingFamilyAI.convoysDealingWithPlague.value = new List<Convoy>();
        // The plague list is rebuilt from scratch. Any council family convoy waiting for work
        // whose next task carries Serum or quinine is listed.
        foreach (FamilyAI fam in CouncilManager.instance.CouncilFamilies)
        {
            List<Convoy> list = new List<Convoy>();
            fam.playerTrader.GetConvoysWaitingForNewTasks(ref list);
            foreach (Convoy convoy in list)
            {
                AITask nextTask = fam.playerTrader.GetNextTask(convoy);
                if (nextTask != null)
                {
                    if (nextTask.NextGood.GoodId == goodId.Serum || nextTask.NextGood.GoodId == goodId.quinine)
                    {
                        StrategyTradingFamilyAI.convoysDealingWithPlague.value.Add(convoy);
                    }
                }
            }
        }

        return true;
    }

    #endregion Init
    /// <summary>
    /// Registers a convoy once; duplicates are ignored. Comparing its owner with the pirate
    /// controller's owner sorts it into the pirate or non-pirate list, so pirateController must be
    /// set. Its OnNextMonth is then subscribed to instance.nextMonthHandler.
    /// </summary>
    public void OnConvoyCreated(Convoy convoy)
    {
        if (!allConvoys.Contains(convoy))
        {
            allConvoys.Add(convoy);
            if (convoy.owner == pirateController.owner)
            {
                pirateConvoys.Add(convoy);
            }
            else
            {
                nonPirateConvoys.Add(convoy);
            }
            instance.nextMonthHandler += convoy.OnNextMonth;
        }
    }

    /// <summary>
    /// Removes the convoy from all three lists; removing one that is absent does nothing.
    /// </summary>
    public void OnConvoyDestroyed(Convoy convoy)
    {
        allConvoys.Remove(convoy);
        pirateConvoys.Remove(convoy);
        nonPirateConvoys.Remove(convoy);
    }

    public List<Convoy> pirateConvoys = new List<Convoy>();
    public List<Convoy> nonPirateConvoys = new List<Convoy>();
    public List<Convoy> allConvoys = new List<Convoy>();

    /// <summary>
    /// Creates the three hidden highlight objects only if they are missing, so calling it again
    /// does not duplicate them.
    /// </summary>
    private void InitLightShafts()
    {
        if (lightShaftConvoy == null)
        {
            lightShaftConvoy = Instantiate(lightShaftConvoyPrefab, instance.sceneContent.transform);
            lightShaftConvoy.SetActive(false);
        }

        if (lightShaftTown == null)
        {
            lightShaftTown = Instantiate(lightShaftTownPrefab, instance.sceneContent.transform);
            lightShaftTown.SetActive(false);
        }

        if (lightShaftKnife == null)
        {
            lightShaftKnife = Instantiate(lightShaftKnifePrefab, instance.sceneContent.transform);
            lightShaftKnife.SetActive(false);
        }
    }

    /// <summary>
    /// Derives the date from totalTime without changing any state. Example: month index 13 gives
    /// month 2 of year 2, which has 28 days; a fraction of 0.5 of the month then gives day floor(28
    /// × 0.5) + 1 = 15.
    /// </summary>
    public DateTime GetRealIngameDate()
    {
        float fraction = (float)(((totalTime) / generalConfig.secondsMonth) - gameMonths);
        if (fraction < 0)
        {
            fraction = 0;
        }

        int month = (instance.gameMonths % 12) + 1;
        int year = (instance.gameMonths / 12) + 1;
        int daysInMonth = DateTime.DaysInMonth(year, month);
        int day = Mathf.FloorToInt(daysInMonth * fraction) + 1;

        if (day == 0)
        {
            day = 1;
        }

        return new DateTime(year, month, day);
    }

    /// <summary>
    /// Per frame, the code advances the calendar and runs supply and spoilage updates while not
    /// paused. It then handles hotkeys, the cheat-code sequence and autosave, and refreshes the
    /// individual view when a job waiting period ends.
    /// </summary>
    void Update()
    {
        if (!GameIsReady) return;

        if (numRoundsToUnmute > 0)
        {
            numRoundsToUnmute--;
            if (numRoundsToUnmute == 0)
            {
                SoundManager.instance.UnmuteAllButMusic();
            }
        }

        // Snapshot of whether the selected individual still waits for each of five job modes,
        // taken before time moves. It is compared at the end of Update.
        List<bool> hadAWaitingPeriodBefore = new List<bool>();

        if (ui.currentSelectedIndividual != null)
        {
            hadAWaitingPeriodBefore.Add(ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.captain) > 0);
            hadAWaitingPeriodBefore.Add(ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent) > 0);
            hadAWaitingPeriodBefore.Add(ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.mayor) > 0);
            hadAWaitingPeriodBefore.Add(ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.mayorCandidate) > 0);
            hadAWaitingPeriodBefore.Add(ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.none) > 0);
        }


        // A zero delta means the game is paused. Month and day are written to their backing
        // fields, so no month or day events fire, and only the status bar text is refreshed.
        if (Time.deltaTime <= 0)
        {
            // pause
            double curTime = Time.time;
            totalTime += curTime - lastTimeStamp;
            lastTimeStamp = curTime;
            _gameMonths = Mathf.FloorToInt((float)(((totalTime) / generalConfig.secondsMonth)));
            float fraction = (float)(((totalTime) / generalConfig.secondsMonth) - gameMonths);
            if (fraction < 0)
            {
                fraction = 0;
            }
            int month = (instance.gameMonths % 12) + 1;
            int year = (instance.gameMonths / 12) + 1;
            int daysInMonth = DateTime.DaysInMonth(year, month);
            _dayInMonth = Mathf.FloorToInt(daysInMonth * fraction) + 1;

            if (_dayInMonth == 0)
            {
                _dayInMonth = 1;
            }
            ui.statusBar.UpdateText();
        }
        else
        {
            // running
            double curTime = Time.time;
            totalTime += curTime - lastTimeStamp;
            lastTimeStamp = curTime;
            // Goes through the setter, so the month-change work runs here, before the day is set.
            gameMonths = Mathf.FloorToInt((float)(((totalTime) / generalConfig.secondsMonth)));
            float fraction = (float)(((totalTime) / generalConfig.secondsMonth) - gameMonths);
            if (fraction < 0)
            {
                fraction = 0;
            }

            int month = (instance.gameMonths % 12) + 1;
            int year = (instance.gameMonths / 12) + 1;
            int daysInMonth = DateTime.DaysInMonth(year, month);
            int day = Mathf.FloorToInt(daysInMonth * fraction) + 1;

            // The day must be set before currentDate is rebuilt, because currentDate reads
            // dayInMonth.
            SetDayInMonth(day);

            if (dayInMonth == 0)
            {
                SetDayInMonth(1);
            }

            currentDate = new DateTime(year, month, dayInMonth);
            // Example: last supply update on the 3rd and now the 14th of the same month gives 11
            // days, which meets the default gap of 10, so every convoy is charged 11 days.
            int daysSinceLasSupplyUpdate = (currentDate - lastSupplyUpdate).Days;
            if (daysSinceLasSupplyUpdate >= daysBetweenSupplyUpdates)
            {
                lastSupplyUpdate = currentDate;
                foreach (Convoy convoy in allConvoys)
                {
                    convoy.UpdateSupplies(daysSinceLasSupplyUpdate);
                }
                ui.convoyMenu.RefreshSupplyVisuals();
            }

            // Spoilage runs once per new date, for each ship in every convoy.
            if (currentDate > lastSpoilingUpdate)
            {
                lastSpoilingUpdate = currentDate;
                foreach (Convoy convoy in allConvoys)
                {
                    foreach (Ship ship in convoy.shipList)
                    {
                        ship.storage.UpdateSpoiledGoods(currentDate);
                    }
                }
            }

        }

        // F5 and F9 work regardless of KeyInputAllowed.
        if (Input.GetKeyDown(KeyCode.F5))
        {
            IOManager.instance.QuickSave();
        }

        if (Input.GetKeyDown(KeyCode.F9))
        {
            IOManager.instance.QuickLoad();
        }

        // Half a second of unscaled time without the next letter resets the code sequence.
        if (Time.unscaledTime > timeStampCheatMenuReset)
        {
            cheatMenuState = 0;
        }

        // Each letter of the sequence C, H, E, A, T, M, F, L advances cheatMenuState by one when
        // pressed in order, and restarts the half-second window. A wrong letter from C to F resets
        // the state to 0.
        if (Input.GetKeyDown(KeyCode.C))
        {
            if (cheatMenuState == 0)
            {
                cheatMenuState = 1;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            if (cheatMenuState == 1)
            {
                cheatMenuState = 2;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            if (cheatMenuState == 2)
            {
                cheatMenuState = 3;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            if (cheatMenuState == 3)
            {
                cheatMenuState = 4;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            if (cheatMenuState == 4)
            {
                cheatMenuState = 5;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            if (cheatMenuState == 5)
            {
                cheatMenuState = 6;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            if (cheatMenuState == 6)
            {
                cheatMenuState = 7;
                timeStampCheatMenuReset = Time.unscaledTime + 0.5f;
            }
            else
            {
                cheatMenuState = 0;
            }
        }

        // Completing the sequence shows the dev menu button, which also enables the P key below.
        if (Input.GetKeyDown(KeyCode.L))
        {
            if (cheatMenuState == 7)
            {
                cheatMenuState = 0;

                ui.devMenuButton.SetActive(true);
            }
        }

        // Dev-only key: starts a plague in a uniformly random town.
        if (ui.KeyInputAllowed && ui.devMenuButton.activeSelf && Input.GetKeyDown(KeyCode.P))
        {
            var towns = TownManager.instance.townIDs.Values.ToList();
            Town town = towns[UnityEngine.Random.Range(0,towns.Count)];
            EventController.instance.StartEvent(town, EventController.EventType.ET_PLAGUE);
        }

        if (ui.KeyInputAllowed)
        {
            if (Input.GetKeyDown(KeyCode.U))
            {
                // Toggles the status bar, the drop-down list and the options button together,
                // based on the status bar's current visibility.
                bool toggle = !ui.statusBar.gameObject.activeInHierarchy;
                ui.statusBar.gameObject.SetActive(toggle);
                ui.dropDownList.gameObject.SetActive(toggle);
                ui.buttonOptions.SetActive(toggle);
            }
        }

        // The individual view is refreshed only when a waiting period flips between zero and
        // nonzero during this frame.
        if (ui.currentSelectedIndividual != null)
        {
            bool needsUpdateOfIndividualView = false; ;

            needsUpdateOfIndividualView |= hadAWaitingPeriodBefore[0] != ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.captain) > 0;
            needsUpdateOfIndividualView |= hadAWaitingPeriodBefore[1] != ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent) > 0;
            needsUpdateOfIndividualView |= hadAWaitingPeriodBefore[2] != ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.mayor) > 0;
            needsUpdateOfIndividualView |= hadAWaitingPeriodBefore[3] != ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.mayorCandidate) > 0;
            needsUpdateOfIndividualView |= hadAWaitingPeriodBefore[4] != ui.currentSelectedIndividual.GetNumMonthsBeforeCanTakeJob(Jobmode.none) > 0;

            if (needsUpdateOfIndividualView)
            {
                ui.individualView.UpdateWindow();
            }
        }

        // An autosave time of 0 means none is scheduled, so nothing is saved until Init or
        // LoadGame sets one.
        if (IOManager.instance.autosaveEnabled && IOManager.instance.nextAutosaveTime != 0 && Time.unscaledTime > IOManager.instance.nextAutosaveTime)
        {
            IOManager.instance.Autosave();
            IOManager.instance.nextAutosaveTime = Time.unscaledTime + System.Math.Max(IOManager.instance.minutesBetweenAutosaves, 1) * 60;
        }

        ui.mapFilter.CheckForTownUpdate();

    }

    /// <summary>
    /// True only when the player has no ships and cannot afford any ship type. Example: 500 money
    /// plus 300 in goods gives 800, so the game is over only if every ship type costs more than
    /// 800.
    /// </summary>
    bool CheckForPossibleGameOver()
    {
        if (playerFleet.Count > 0)
        {
            return false;
        }

        // Only kontors in towns whose mayor belongs to the player's faction add their goods value
        // to the money.
        float totalMoney = ControlledPlayer.Data.Money;

        foreach (Transform t in TownManager.instance.allTowns)
        {
            Town town = t.GetComponent<Town>();
            if (town.mayor.faction == ControlledPlayer.Data.Faction)
            {
                if (town.kontorStorages.ContainsKey(playerFamily))
                {
                    totalMoney += town.kontorStorages[playerFamily].TotalValueOfGoods;
                }
            }
        }

        foreach (var pair in instance.mShipTypesList)
        {
            if (pair.Value.price <= totalMoney)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Inventive is checked before Simple, so a captain with both traits gets the inventive
    /// multiplier. No captain, or neither trait, gives 1.
    /// </summary>
    public float GetSupplyConsumptionMultiplierFor(Individual captain)
    {
        if (captain != null)
        {
            if (captain.HasTrait(Trait.Inventive))
            {
                return instance.familyConfig.inventiveMultiplier;
            }
            else if (captain.HasTrait(Trait.Simple))
            {
                return instance.familyConfig.simpleMindedMultiplier;
            }
        }
        return 1f;
    }

    /// <summary>
    /// Runs whole simulation months without the player and without events. Each month simulates
    /// towns, faction councils and AI families, then the faction-goods checks, then finishes the
    /// town step. AI traders advance one cycle after the loop.
    /// </summary>
    private void PreSimulate(int months_)
    {
        isPresimulating = true;
        preventEvents = true;
        for (int i = 0; i < months_; i++)
        {
            foreach (Transform c in TownManager.instance.allTowns)
            {
                c.GetComponent<Town>().townSimulation.SimulateStep();
            }

            foreach (var pair in CouncilManager.instance.FactionCouncils)
            {
                pair.Value.GetComponent<StrategyTrading>().OnNextMonth();
            }

            foreach (Transform t in CouncilManager.instance.AIPlayers)
            {
                t.GetComponent<StrategyTradingFamilyAI>().OnNextMonth();
            }

            // Every town finishes nutrition before any town starts clothing, and clothing before
            // utility; NextMonth uses the same order.
            foreach (Transform c in TownManager.instance.allTowns)
            {
                c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.nutrition);
            }
            foreach (Transform c in TownManager.instance.allTowns)
            {
                c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.clothing);
            }
            foreach (Transform c in TownManager.instance.allTowns)
            {
                c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.utility);
            }

            foreach (Transform c in TownManager.instance.allTowns)
            {
                c.GetComponent<Town>().townSimulation.FinishSimulateStep();
            }

            // Only counts down here; distribution happens in NextMonth.
            numMonthsUntilCouncilGoodsAreDistributed--;

        }

        foreach (FamilyAI family in CouncilManager.instance.CouncilFamilies)
        {
            family.playerTrader.OnNextCycle();
        }

        isPresimulating = false;
        preventEvents = false;
    }

    /// <summary>
    /// Callback set by TriggerQuestForAmericanGood on completion of an American delivery quest. It
    /// counts the delivery toward that good's unlock.
    /// </summary>
    public void OnAmericanGoodsDelivered(Quest quest)
    {
        numQuestsFinishedToUnlockGood[(uint)quest.requestedGoods]++;
        // The equality check fires once, when the count reaches the need: towns recompute their
        // production chains, and a historical-event message names the good.
        if (numQuestsNeededToFinishedUnlockGood[quest.requestedGoods.GetId()] == numQuestsFinishedToUnlockGood[quest.requestedGoods.GetId()])
        {
            foreach (Town t in TownManager.instance.townIDs.Values)
            {
                t.townSimulation.UpdateProdcutionChains();
            }

            MessageData messageData = new MessageData();
            LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();

            messageData.titleKey = "id_message_event_new_production_chain_title";
            messageData.descriptionKey = "id_message_event_new_production_chain";
            localizationDictionaryHelper.AddKeyForString(LocalizationDictionaryHelper.LocalizeGood(quest.requestedGoods));

            messageData.replacedValues = localizationDictionaryHelper.KeyValues;
            messageData.messageType = MessageDataType.historicalEvents;
            MessageSystem.instance.AddMessage(messageData);
        }
    }

    /// <summary>
    /// Result is cached per good. A good is American unless some production chain outputs it while
    /// being European or not American. A good that no chain produces therefore counts as American.
    /// </summary>
    public bool IsAmericanGood(goodId good)
    {
        bool isAmericanGood = false;
        if (knownAsAmericanGood.TryGetValue(good, out isAmericanGood))
        {
            return isAmericanGood;
        }

        isAmericanGood = true;
        foreach (ProductionChain prodChain in productionChains)
        {
            foreach (var entry in prodChain.output)
            {
                if (((goodId)entry.id) == good)
                {
                    if (prodChain.european || !prodChain.american)
                    {
                        isAmericanGood = false;
                        break;
                    }
                }
            }
        }

        knownAsAmericanGood[good] = isAmericanGood;

        return isAmericanGood;
    }

    Dictionary<goodId, bool> knownAsAmericanGood = new Dictionary<goodId, bool>();

    /// <summary>
    /// True if any production chain has the good as an input or an output.
    /// </summary>
    public bool IsUsedInProductionChain(goodId good)
    {
        foreach (ProductionChain prodChain in productionChains)
        {
            foreach (var entry in prodChain.input)
            {
                if (((goodId)entry.id) == good)
                {
                    return true;
                }
            }
            foreach (var entry in prodChain.output)
            {
                if (((goodId)entry.id) == good)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Non-American goods are always known. An American good becomes known once its finished
    /// deliveries reach the need; without a counter entry it stays unknown.
    /// </summary>
    public bool IsKnownInEurope(goodId good)
    {
        if (!IsAmericanGood(good))
        {
            return true;
        }

        if (numQuestsFinishedToUnlockGood.ContainsKey((uint)good))
        {
            return numQuestsFinishedToUnlockGood[(uint)good] >= numQuestsNeededToFinishedUnlockGood[(uint)good];
        }

        return false;
    }

    /// <summary>
    /// Overseas markets know every good, European towns follow IsKnownInEurope, and a null town
    /// knows none.
    /// </summary>
    public bool IsGoodKnownInTown(goodId good, Town town)
    {
        if (town == null)
        {
            return false;
        }

        if (town.market.aerea == economicAera.oversea)
        {
            return true;
        }

        return IsKnownInEurope(good);
    }

    /// <summary>
    /// Monthly simulation, called from the gameMonths setter after subscribers run. It handles the
    /// plague, random quests, American-good requests, councils, the scenario, faction goods, town
    /// finishing, council goods distribution and the broke check, in that order.
    /// </summary>
    public void NextMonth()
    {

        // With plagueProbability read as a percentage, a roll of 0..99 below it starts an
        // outbreak. A failed roll restarts the full countdown.
        monthsUntilPlague--;
        if (monthsUntilPlague <= 0)
        {
            int rand = UnityEngine.Random.Range(0, 100);
            if (rand < instance.generalConfig.plagueProbability)
            {
                Town target = null;
                List<Town> towns = TownManager.instance.townIDs.Values.ToList();
                // Towns on fire are dropped and another town is drawn. If every town is on fire,
                // the countdown stays at or below 0 and the roll repeats next month.
                while (target == null && towns.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, towns.Count);
                    if (EventController.instance.IsEventRunning(towns[index], EventController.EventType.ET_FIRE))
                    {
                        towns.RemoveAt(index);
                    }
                    else
                    {
                        target = towns[index];
                    }
                }
                if (target != null)
                {
                    monthsUntilPlague = instance.generalConfig.plagueMonths;
                    EventController.instance.StartEvent(target, EventController.EventType.ET_PLAGUE);

                    HintManager.instance.TriggerHint(HintManager.HintTrigger.HintPlagueCity, HintWindow.HintWindowPosition.noChange);
                }
            }
            else
            {
                monthsUntilPlague = instance.generalConfig.plagueMonths;
            }
        }

        // Random towns are tried until one without fire or plague and with fewer than three quests
        // yields a quest. Each failed town is removed, and the countdown resets even if no town
        // qualified.
        monthsUntilNextRandomTask--;
        if (monthsUntilNextRandomTask <= 0)
        {
            Town target = null;
            List<Town> towns = TownManager.instance.townIDs.Values.ToList();
            while(towns.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, towns.Count);
                target = towns[index];
                if (!EventController.instance.IsEventRunning(target, EventController.EventType.ET_FIRE) && !EventController.instance.IsEventRunning(target, EventController.EventType.ET_PLAGUE)
                    && target.allQuests.Count < 3)
                {
                    Quest quest = questManager.CreateQuest(QuestPrototype.QuestType.RandomDelivery, target);
                    if (quest != null)
                    {
                        target.AddQuest(quest);
                        break;
                    }
                }
                towns.RemoveAt(index);
            }

            monthsUntilNextRandomTask = UnityEngine.Random.Range(instance.minMonthsBetweenRandomTasks, instance.maxMonthsBetweenRandomTasks + 1);
        }

        if (americaDiscovered && nextTimeAmericanGoodRequested != null)
        {
            // Keys are copied to a list so TriggerQuestForAmericanGood can write to the dictionary
            // inside the loop. A good triggers only on reaching exactly 0, and the trigger sets a
            // new delay.
            List<uint> keys = new List<uint>(nextTimeAmericanGoodRequested.Keys);
            foreach (uint key in keys)
            {
                nextTimeAmericanGoodRequested[key]--;
                if (nextTimeAmericanGoodRequested[key] == 0)
                {
                    TriggerQuestForAmericanGood((goodId)key);
                }
            }
        }

        // Councils and the scenario advance before the towns' faction goods checks.
        foreach (var pair in CouncilManager.instance.FactionCouncils)
        {
            pair.Value.GetComponent<StrategyTrading>().OnNextMonth();
        }

        ScenarioManager.instance.currentScenario.OnNextMonth();

        foreach (Transform c in TownManager.instance.allTowns)
        {
            c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.nutrition);
        }
        foreach (Transform c in TownManager.instance.allTowns)
        {
            c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.clothing);
        }
        foreach (Transform c in TownManager.instance.allTowns)
        {
            c.GetComponent<Town>().townSimulation.CheckForFactionGoods(goodCategory.utility);
        }

        // Each town finishes its step and updates its population slider.
        foreach (Transform c in TownManager.instance.allTowns)
        {
            c.GetComponent<Town>().townSimulation.FinishSimulateStep();
            c.gameObject.GetComponent<Town>().townCrest.UpdatePopulationSlider();
        }

        // With the full period restored, goods go out once every
        // numMonthsBetweenCouncilGoodsDistribution months.
        numMonthsUntilCouncilGoodsAreDistributed--;
        if (numMonthsUntilCouncilGoodsAreDistributed <= 0)
        {
            numMonthsUntilCouncilGoodsAreDistributed = generalConfig.numMonthsBetweenCouncilGoodsDistribution;
            CouncilManager.instance.DistributeFactionGoods();
        }

        ui.townMenuController.UpdateWindow();

        // After the broke prompt, 12 months are skipped, and the check runs again in the 13th.
        if (numRoundsUntilNextGameOverQuestion > 0)
        {
            numRoundsUntilNextGameOverQuestion--;
        }
        else
        {
            if (CheckForPossibleGameOver())
            {
                numRoundsUntilNextGameOverQuestion = 12;
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).
                    ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_message_broke_game_over"), null, GameOverMoney);
            }
        }
    }

    /// <summary>
    /// Places one delivery quest for an American good in a random European town that can make or
    /// process it, has no fire or plague, and holds fewer than three quests. The first request for
    /// a good fixes how many deliveries unlock it. The next request date is reset whether or not a
    /// quest was placed.
    /// </summary>
    public void TriggerQuestForAmericanGood(goodId good)
    {
        Town target = null;
        List<Town> towns = TownManager.instance.townIDs.Values.ToList();
        while (towns.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, towns.Count);
            target = towns[index];
            if (target.market.aerea != economicAera.oversea &&
                target.HasBuildingsToProcessOrCreateGood(good, true) &&
                !EventController.instance.IsEventRunning(target, EventController.EventType.ET_FIRE) && 
                !EventController.instance.IsEventRunning(target, EventController.EventType.ET_PLAGUE) && 
                target.allQuests.Count < 3)
            {
                Quest quest = questManager.CreateDeliverGoodFromAmerica(target, good);
                if (quest != null)
                {
                    target.AddQuest(quest);

                    // Later requests keep the original need and count, so progress toward an
                    // unlock carries over.
                    if (!numQuestsNeededToFinishedUnlockGood.ContainsKey((uint)quest.requestedGoods))
                    {
                        numQuestsNeededToFinishedUnlockGood[(uint)quest.requestedGoods] 
                            = UnityEngine.Random.Range(minQuestsToUnlockGood, maxQuestsToUnlockGood + 1);
                    }

                    if (!numQuestsFinishedToUnlockGood.ContainsKey((uint)quest.requestedGoods))
                    {
                        numQuestsFinishedToUnlockGood[(uint)quest.requestedGoods] = 0;
                    }

                    quest.completedCallback = OnAmericanGoodsDelivered;

                    break;
                }
            }
            towns.RemoveAt(index);
        }

        // nextTimeAmericanGoodRequested must not be null here, since the indexer writes into it.
        nextTimeAmericanGoodRequested[(uint)good]
            = UnityEngine.Random.Range(instance.minMonthsUntilNextAmericanGoodTask, instance.maxMonthsUntilNextAmericanGoodTask + 1);
    }

    public int minQuestsToUnlockGood = 2;
    public int maxQuestsToUnlockGood = 5;


    /// <summary>
    /// Sums local sell prices per good over all base markets and divides by the market count, so a
    /// market without the good counts as 0. Example: two markets, one selling at 10 and one without
    /// the good, give 5. With no markets, every average becomes NaN.
    /// </summary>
    private void CalculateAveragePrices()
    {
        averagePrices = new Dictionary<goodId, float>();
        foreach (uint key in instance.mBaseGoods.Keys)
        {
            averagePrices.Add((goodId)key, 0f);
        }
        foreach (Market m in mBaseMarkets.Values)
        {
            foreach (MarketGood good in m.stocklist.Values)
            {
                averagePrices[(goodId)good.mGoodID] += good.localSellPrice;
            }
        }
        float div = mBaseMarkets.Count;
        var keys = new List<goodId>(averagePrices.Keys);
        foreach (uint key in keys)
        {
            averagePrices[(goodId)key] /= div;
        }
    }

    /// <summary>
    /// Returns a 4×4 grid indexed by category and quality enum values; a cell stays null when no
    /// good falls in it. Before America is discovered, American goods are left out.
    /// </summary>
    public List<Good>[,] SeparateGoodsByCategoryAndQuality()
    {
        List<Good>[,] separatedGoods = new List<Good>[4, 4];

        foreach (KeyValuePair<goodId, Good> pair in instance.mBaseGoods)
        {
            // Enum values used as indices must stay below 4, or the grid index throws.
            if (!instance.americaDiscovered && instance.IsAmericanGood((goodId)pair.Value.mID))
            {
                continue;
            }

            int catIndex = -1;
            if (pair.Value.category == goodCategory.nutrition)
            {
                catIndex = (int)goodCategory.nutrition;
            }
            else if (pair.Value.category == goodCategory.clothing)
            {
                catIndex = (int)goodCategory.clothing;
            }
            else if (pair.Value.category == goodCategory.utility)
            {
                catIndex = (int)goodCategory.utility;
            }
            else
            {
                catIndex = (int)goodCategory.none;
            }

            int qualityIndex = -1;
            // A quality of 0 maps to the basic index. Any quality not listed leaves -1, and the
            // good is skipped.
            if ((int)pair.Value.mQuality == 0)
            {
                qualityIndex = (int)goodQuality.basic;
            }
            else if (pair.Value.mQuality == goodQuality.plain)
            {
                qualityIndex = (int)goodQuality.plain;
            }
            else if (pair.Value.mQuality == goodQuality.noble)
            {
                qualityIndex = (int)goodQuality.noble;
            }
            else if (pair.Value.mQuality == goodQuality.luxury)
            {
                qualityIndex = (int)goodQuality.luxury;
            }
            if (catIndex != -1 && qualityIndex != -1)
            {
                if (separatedGoods[catIndex, qualityIndex] == null)
                {
                    separatedGoods[catIndex, qualityIndex] = new List<Good>();
                }

                separatedGoods[catIndex, qualityIndex].Add(pair.Value);
            }
        }

        return separatedGoods;
    }

    /// <summary>
    /// Finds the three players by GameObject name; any missing object makes GetComponent throw.
    /// </summary>
    private void InitPlayers()
    {
        ControlledPlayer = GameObject.Find("HumanPlayer").GetComponent<PlayerTrader>();
        DemandAI = GameObject.Find("DemandAI").GetComponent<PlayerTrader>();
        SupplyAI = GameObject.Find("SupplyAI").GetComponent<PlayerTrader>();
    }

    /// <summary>
    /// An unknown id gets a new entry that copies faction and money from id_default and is cached,
    /// so repeated calls return the same object. An id_default entry must exist.
    /// </summary>
    public TraderData GetTraderData(string id)
    {
        if (mBaseTraderData.ContainsKey(id))
        {
            return mBaseTraderData[id];
        }

        TraderData defaultData = mBaseTraderData["id_default"];
        TraderData result = new TraderData();

        result.ID = id;
        result.Faction = defaultData.Faction;
        result.Money = defaultData.Money;

        mBaseTraderData.Add(result.ID, result);

        return result;
    }

    /// <summary>
    /// Spawns a copy five units from the sibling in a random direction within the positive x and z
    /// quarter. It copies owner and known towns, then refreshes the convoy list and the job screen.
    /// </summary>
    public Convoy SpawnSiblingConvoy(Convoy sibling)
    {
        Vector3 randomPosOffset = Vector3.zero;
        randomPosOffset.x = UnityEngine.Random.Range(0f, 1f);
        randomPosOffset.y = 0;
        randomPosOffset.z = UnityEngine.Random.Range(0f, 1f);
        // Normalizing, then scaling by 5, fixes the distance at five units whatever the random
        // draws are.
        randomPosOffset = randomPosOffset.normalized * 5;

        Convoy newConvoy = instance.SpawnConvoy(sibling.transform.position + randomPosOffset);
        newConvoy.name = sibling.name + " Clone";

        newConvoy.owner = sibling.owner;

        newConvoy.AddKnownTownsFrom(sibling);

        instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
        instance.ui.individualView.jobScreen.UpdateWindow();

        return newConvoy;
    }

    /// <summary>
    /// The new convoy is parented under sceneContent; the caller sets name and owner.
    /// </summary>
    public Convoy SpawnConvoy(Vector3 pos)
    {
        GameObject newConvoy = Instantiate(convoyPrefab, pos, Quaternion.identity, instance.sceneContent.transform);
        Convoy convoy = newConvoy.GetComponent<Convoy>();

        return convoy;
    }

    /// <summary>
    /// Uniform pick from realFactionList; an empty list throws.
    /// </summary>
    public factions GetRandomFaction()
    {
        System.Random random = new System.Random();
        return realFactionList[random.Next(realFactionList.Count)];
    }

    /// <summary>
    /// Removes every excluded faction from a copy of the list before picking. Excluding all
    /// factions leaves an empty list, and the pick throws.
    /// </summary>
    public factions GetRandomFactionExceptOf(params factions[] excludeFactions_)
    {
        List<factions> factionListWithout = new List<factions>(realFactionList);

        for (int i = 0; i < excludeFactions_.Length; i++)
        {
            factionListWithout.Remove(excludeFactions_[i]);
        }

        System.Random random = new System.Random();
        return factionListWithout[random.Next(factionListWithout.Count)];
    }

    /// <summary>
    /// Icon keyed by the good's name id. A missing sprite logs an error and returns the
    /// longdistancetrade icon, while an unknown good id throws.
    /// </summary>
    public Sprite GetIconFromGoodId(goodId id)
    {
        Sprite image;
        goodIcons.TryGetValue(mBaseGoods[id].mGoodNameID, out image);
        if (image == null)
        {
            Debug.LogError(("Kein Sprite für: " + mBaseGoods[id].mGoodNameID));
            return goodIcons["longdistancetrade"];
        }

        return image;
    }

    /// <summary>
    /// Maps a fertility to its icon key in goodIcons. A missing sprite logs an error and returns
    /// null.
    /// </summary>
    public Sprite GetIconFromFertility(fertility id)
    {
        string sID = string.Empty;
        switch (id)
        {
            case fertility.fish:
                sID = "fish";
                break;
            case fertility.forestry:
                sID = "forestry";
                break;
            case fertility.crops:
                sID = "crops";
                break;
            case fertility.furs:
                sID = "furs";
                break;
            case fertility.mineraldeposits:
                sID = "mineraldeposits";
                break;
            case fertility.longdistancetrade:
                sID = "longdistancetrade";
                break;
            case fertility.stonesand:
                sID = "stonesand";
                break;
            case fertility.cattle:
                sID = "cattle";
                break;
            case fertility.flaxfields:
                sID = "flaxfield";
                break;
            case fertility.sheepflocks:
                sID = "sheepflocks";
                break;
            case fertility.vineyard:
                sID = "vine";
                break;
            case fertility.plantations:
                sID = "plantanions";
                break;
        }

        Sprite newSprite;
        goodIcons.TryGetValue(sID, out newSprite);
        if (newSprite == null)
        {
            Debug.LogError(("Kein Sprite für: " + sID));
        }
        return newSprite;
    }

    /// <summary>
    /// Same lookup as GetIconFromFertility, with the keys for button sprites.
    /// </summary>
    public Sprite GetButtonFromFertility(fertility id)
    {
        string sID = string.Empty;
        switch (id)
        {
            case fertility.fish:
                sID = "fertilitiesFish";
                break;
            case fertility.forestry:
                sID = "fertilitiesForestry";
                break;
            case fertility.crops:
                sID = "fertilitiesCrops";
                break;
            case fertility.furs:
                sID = "fertilitiesFurs";
                break;
            case fertility.mineraldeposits:
                sID = "fertilitiesMineraldeposits";
                break;
            case fertility.longdistancetrade:
                sID = "fertilitiesLongDistanceTrade";
                break;
            case fertility.stonesand:
                sID = "fertilitiesStoneSand";
                break;
            case fertility.cattle:
                sID = "fertilitiesCattle";
                break;
            case fertility.flaxfields:
                sID = "fertilitiesFlaxfields";
                break;
            case fertility.sheepflocks:
                sID = "fertilitiesSheepflocks";
                break;
            case fertility.vineyard:
                sID = "fertilitiesVine";
                break;
            case fertility.plantations:
                sID = "fertilitiesPlantanions";
                break;
        }

        Sprite newSprite;
        goodIcons.TryGetValue(sID, out newSprite);
        if (newSprite == null)
        {
            Debug.LogError(("Kein Sprite für: " + sID));
        }
        return newSprite;
    }

    /// <summary>
    /// Same lookup, with the keys for hover sprites.
    /// </summary>
    public Sprite GetHoverIconFromFertility(fertility id)
    {
        string sID = string.Empty;
        switch (id)
        {
            case fertility.fish:
                sID = "fertilitiesFishHover";
                break;
            case fertility.forestry:
                sID = "fertilitiesForestryHover";
                break;
            case fertility.crops:
                sID = "fertilitiesCropsHover";
                break;
            case fertility.furs:
                sID = "fertilitiesFursHover";
                break;
            case fertility.mineraldeposits:
                sID = "fertilitiesMineraldepositsHover";
                break;
            case fertility.longdistancetrade:
                sID = "fertilitiesLongDistanceTradeHover";
                break;
            case fertility.stonesand:
                sID = "fertilitiesStoneSandHover";
                break;
            case fertility.cattle:
                sID = "fertilitiesCattleHover";
                break;
            case fertility.flaxfields:
                sID = "fertilitiesFlaxfieldsHover";
                break;
            case fertility.sheepflocks:
                sID = "fertilitiesSheepflocksHover";
                break;
            case fertility.vineyard:
                sID = "fertilitiesVineHover";
                break;
            case fertility.plantations:
                sID = "fertilitiesPlantanionsHover";
                break;
        }

        Sprite newSprite;
        goodIcons.TryGetValue(sID, out newSprite);
        if (newSprite == null)
        {
            Debug.LogError(("Kein Sprite für: " + sID));
        }
        return newSprite;
    }

    /// <summary>
    /// Builds the localization key from the good's name id; an unknown good id throws.
    /// </summary>
    public string GetNameFromGoodId(goodId id_)
    {
        return LocalizationManager.instance.GetLocalizedValue("id_goodname_" + mBaseGoods[id_].mGoodNameID);
    }

    /// <summary>
    /// Returns a tooltip key with the prefix id_tooltip_fertility_ for the given fertility.
    /// </summary>
    public string GetKeyFromFertility(fertility id)
    {
        string result = string.Empty;
        switch (id)
        {
            case fertility.fish:
                result = "fish";
                break;
            case fertility.forestry:
                result = "forestry";
                break;
            case fertility.crops:
                result = "crops";
                break;
            case fertility.furs:
                result = "furs";
                break;
            case fertility.mineraldeposits:
                result = "mineraldeposits";
                break;
            case fertility.longdistancetrade:
                result = "longdistancetrade";
                break;
            case fertility.stonesand:
                result = "stonesand";
                break;
            case fertility.cattle:
                result = "cattle";
                break;
            case fertility.flaxfields:
                result = "flaxfields";
                break;
            case fertility.vineyard:
                result = "vineyard";
                break;
            case fertility.sheepflocks:
                result = "flaxfields";
                break;
            case fertility.plantations:
                result = "plantanions";
                break;
        }

        return "id_tooltip_fertility_" + result;
    }

    /// <summary>
    /// Picks a random name for the faction, leaving out excluded names. If every name is excluded,
    /// or the faction has no list, the fixed fallback name is returned.
    /// </summary>
    public string GetShipNameFaction(factions faction, List<string> excludeNames = null)
    {
        if (shipNamesForFaction.ContainsKey(faction))
        {
            if (excludeNames != null && excludeNames.Count > 0)
            {
                List<string> names = new List<string>(shipNamesForFaction[faction]);

                foreach (string name in excludeNames)
                {
                    names.Remove(name);
                }

                if (names.Count > 0)
                {
                    int rand = UnityEngine.Random.Range(0, names.Count);
                    return names[rand];
                }
            }
            else
            {
                var namesFaction = shipNamesForFaction[faction];

                int rand = UnityEngine.Random.Range(0, namesFaction.Count);
                return namesFaction[rand];
            }
        }

        return "Redrum";
    }

    /// <summary>
    /// Linear search of prefabNames; falls back to DummyCube when no entry matches.
    /// </summary>
    public string GetPrefabNameProductionBuilding(productionBuilding building)
    {
        for (int i = 0; i < prefabNames.Length; i++)
        {
            if (prefabNames[i].type == building)
            {
                return prefabNames[i].prefabName;
            }
        }

        return "DummyCube";
    }

    /// <summary>
    /// The indexer throws when goodIcons has no sprite for the prefab name.
    /// </summary>
    public Sprite GetIconFromProductionBuilding(productionBuilding building)
    {
        return goodIcons[GetPrefabNameProductionBuilding(building)];
    }

    public static Texture GetPortraitForIndividual(Individual individual)
    {
        return GetPortraitForIndividual(individual.portraitID, individual.male, individual.dead);
    }
    /// <summary>
    /// Example: portraitID 7, male and dead loads Portraits/male/m7dead; female and alive loads
    /// Portraits/female/w7. It returns null if nothing loads or the asset is not a Texture.
    /// </summary>
    public static Texture GetPortraitForIndividual(int portraitID, bool male, bool dead)
    {
        string tempFilePath;
        if (dead)
        {
            tempFilePath = "Portraits/" + (male ? "male/m" : "female/w") + portraitID + "dead";
        }
        else
        {
            tempFilePath = "Portraits/" + (male ? "male/m" : "female/w") + portraitID;
        }

        return Resources.Load(tempFilePath) as Texture;
    }

    /// <summary>
    /// Uniform pick from the matching prefab array; an empty array throws.
    /// </summary>
    public GameObject GetRandomTownspeoplePrefab(bool male)
    {
        if (male)
        {
            return maleTownspeoplePrefabs[UnityEngine.Random.Range(0, maleTownspeoplePrefabs.Length)];
        }
        else
        {
            return femaleTownspeoplePrefabs[UnityEngine.Random.Range(0, femaleTownspeoplePrefabs.Length)];
        }
    }

    #region Score

    /// <summary>
    /// Runs only once. It widens the camera limit, posts a historical message, places the American
    /// towns, refreshes production chains and map filters, and raises the mission event and the
    /// hint.
    /// </summary>
    public void DiscoverAmerica()
    {
        if (americaDiscovered)
        {
            return;
        }

        americaDiscovered = true;
        CameraController.instance.leftLimit = FindObjectOfType<WorldController>().americanLeftLimit;

        MessageData messageData = new MessageData();

        messageData.titleKey = "id_glossary_discovery_america";
        messageData.locationName = String.Empty;
        messageData.descriptionKey = "id_message_america_discovered_description";
        messageData.location = null;
        messageData.messageType = MessageDataType.historicalEvents;

        MessageSystem.instance.AddMessage(messageData);

        // Towns are placed before production chains refresh, so the new towns are included.
        TownManager.instance.PlaceTowns(true);

        foreach (Town t in TownManager.instance.townIDs.Values)
        {
            t.townSimulation.UpdateProdcutionChains();
        }

        ui.townMenuController.UpdateWindow();

        ui.mapFilter.AddAmericanGoodsIfAllOtherGoodsAreSelected();
        ui.mapFilter.NotifyTownUpdateNeeded();
        ui.filterWindow.UpdateWindow();

        MissionManager.instance.OnMissionEvent(new MissionEventDiscoverAmeraica(true));
        HintManager.instance.TriggerHint(HintManager.HintTrigger.HintAmerica, HintWindow.HintWindowPosition.left);
    }
    #endregion

    private GameLocation currentLocation = GameLocation.Worldmap;

    public GameLocation CurrentLocation
    {
        get { return currentLocation; }
    }

    /// <summary>
    /// Stores the location and switches UI state and music. Ambient light is reset to 1 everywhere
    /// except the family tree.
    /// </summary>
    public void SwitchToLocation(GameLocation _location)
    {
        currentLocation = _location;
        ui.ToggleUIState(_location);
        BackgroundMusic.instance.SwitchToLocation(_location);

        if (_location != GameLocation.FamilyTree)
        {
            RenderSettings.ambientIntensity = 1f;
        }
    }

    #region Input Commands

    /// <summary>
    /// Pairs a production building type with its prefab name, the value
    /// GetPrefabNameProductionBuilding looks up.
    /// </summary>
    [Serializable]
    public struct stringBuilding
    {
        public string prefabName;
        public productionBuilding type;
    }

    public stringBuilding[] prefabNames;

    /// <summary>
    /// Pools that GetRandomTownspeoplePrefab picks from; LoadGame hands both to the new controller.
    /// </summary>
    public GameObject[] maleTownspeoplePrefabs, femaleTownspeoplePrefabs;

    /// <summary>
    /// Position in the cheat sequence: 0 means none matched, 7 means C to F matched.
    /// </summary>
    private int cheatMenuState = 0;
    private float timeStampCheatMenuReset;

    #endregion Input Commands

    /// <summary>
    /// Created fresh by Init.
    /// </summary>
    public KnownGoodHistoricStatistics knownGoodHistoricStatistics;
    #region Cash

    /// <summary>
    /// Source of month length, plague timing and the council distribution period; most timing above
    /// depends on it.
    /// </summary>
    public GeneralConfig generalConfig;
    /// <summary>
    /// Months until the next plague roll.
    /// </summary>
    int monthsUntilPlague = 0;

    #endregion Cash
}
