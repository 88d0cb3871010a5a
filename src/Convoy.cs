/*
 * Moves a fleet of up to five ships across the NavMesh map. A NavMeshAgent on this object steers
 * the flagship, and four navigator objects steer the other ships at formation offsets, all at the
 * slowest ship's speed. Destination, DockingTarget and BattleTarget are rival goals: setting one
 * clears the others, and Update checks each frame whether to dock, arrive on open sea or start a
 * battle, while non-player convoys at war hunt targets inside aggroRange. GameController's day and
 * month callbacks run trading-route trade actions, ship wear and plague healing; UpdateSupplies
 * handles provisions, morale and mutiny. Supplies are held as one convoy total that is spread to
 * ships in proportion to their supply space when ships join, leave or are saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Convoy : SerializableMonoBehaviourWithLocation
{
    /// <summary>
    /// Set by Update after a medicine search that found no medicine; the next frame's else branch
    /// clears it again.
    /// </summary>
    private bool hadPlagueLastUpdate = false;

    public GameObject visualMergeRange;

    public PlayerTrader owner;

    public DockDel dockingHandler;
    public ArriveDel arriveHandler;
    public ArriveDel arriveHandlerBackup;
    public BattleDel battleEndHandler;

    public GameObject cogPrefab;
    public GameObject carrackPrefab;
    public GameObject shipPrefab;
    public GameObject linerPrefab;
    public GameObject flutePrefab;
    public GameObject galeonPrefab;

    public GameObject arrowPrefab;
    public GameObject navigatorPrefab;
    public GameObject aggrorangeObject;
    public GameObject singleShip;

    public Texture2D[] sailFactionEmblems;
    public Texture2D sailTextNomal;
    public Texture2D sailTextPirate;

    /// <summary>
    /// AddShip refuses ships beyond this count, and the formation code below expects one flagship
    /// slot plus four navigator slots.
    /// </summary>
    public const int MAX_SHIPS_IN_CONVOY = 5;

    /// <summary>
    /// Radius around targetPos inside which Update docks at dockingTarget, or calls Arrive when
    /// there is no docking target.
    /// </summary>
    public int dockingDistance;
    /// <summary>
    /// Used both as the chasing agent's stopping distance and as the range at which Update starts a
    /// battle with battleTarget.
    /// </summary>
    public int battleDistance = 5;

    /// <summary>
    /// Loaded into dockingTime by DoTradeActions on the first trade pass after docking; it caps how
    /// long a route stop waits for better prices.
    /// </summary>
    public int numDaysToStayDockedOnTradeRoute = 3;

    /// <summary>
    /// Index 0 holds the flagship; indices 1 to 4 hold the other ships in list order (see
    /// UpdateNavMeshAgents).
    /// </summary>
    public Transform[] formationPoints;
    /// <summary>
    /// Indices 1 to 4 parent the navigator objects made in CreateNavMeshAgents; index 0 is not read
    /// here.
    /// </summary>
    public Transform[] navigatorFormationPoints;

    public GameObject ShipContainer;
    public bool docked;
    public bool inBattle;
    public bool fakeConvoy;

    /// <summary>
    /// oldAggressive keeps the last value the Aggressive setter acted on, so the crest and range
    /// indicator refresh only when the value changes.
    /// </summary>
    private bool aggressive = false;
    private bool oldAggressive = false;

    /// <summary>
    /// Distance within which an aggressive AI convoy picks an enemy convoy as BattleTarget in
    /// Update.
    /// </summary>
    private float aggroRange = 35f;
    /// <summary>
    /// Set to 50 when this convoy starts a battle and counted down once per day in OnNextDay; AI
    /// convoys can only turn aggressive while it is zero.
    /// </summary>
    private int numDaysUntilNextAttack;
    /// <summary>
    /// Sum of cannons times attack over all ships, refreshed by CalculateAttackValue whenever ships
    /// are added or removed.
    /// </summary>
    private float attackValue;

    private bool _isMutinying = false;
    private bool isSelected = false;

    private LineRenderer lineRenderer;

    public Color TargetWater;
    public Color TargetTown;
    public Color TargetEnemy;
    public Action updatedStartTarget;

    /// <summary>
    /// Navigator objects for the non-flagship ships; the ship at formation slot k uses
    /// allNavigators[k - 1].
    /// </summary>
    private List<GameObject> allNavigators = new List<GameObject>();
    private List<GameObject> arrows = new List<GameObject>();

    public NavMeshAgent navAgent;

    private Town dockingTarget;
    private Convoy battleTarget;

    private Ship flagShip;

    private Vector3 targetPos;
    /// <summary>
    /// Sends the convoy to a point on open water. Setting it drops any docking or battle goal
    /// first, so open water becomes the only target.
    /// </summary>
    public Vector3 Destination
    {
        get
        {
            return targetPos;
        }
        set
        {
            // Ignored during battle, so a running fight cannot be cancelled by a move order.
            if (inBattle)
            {
                return;
            }

            // A pending docking target gives up its reserved pier position and is cleared through
            // the DockingTarget setter, which also sends the "no longer expected" notice and the
            // mission event; a battle target is dropped silently, without EndBattle.
            if (dockingTarget != null)
            {
                dockingTarget.FreePosition(this);
                DockingTarget = null;
            }
            else if (battleTarget != null)
            {
                battleTarget = null;
            }

            // The path line turns to the water colour only when no chase remains.
            if (BattleTarget == null)
            {
                lineRenderer.material.color = TargetWater;
            }

            targetPos = value;

            // Before America is discovered, a target within 75 units of the camera's left limit
            // posts a message, but the move still goes ahead.
            if (!GameController.instance.americaDiscovered)
            {
                if (targetPos.x < CameraController.instance.leftLimit.position.x + 75f)
                {
                    MessageData data = new MessageData();
                    LocalizationDictionaryHelper dh = new LocalizationDictionaryHelper();
                    data.titleKey = "id_glossary_morality";
                    data.descriptionKey = "id_message_america_undiscovered";
                    data.messageType = MessageDataType.historicalEvents;
                    MessageSystem.instance.AddMessage(data);
                }
            }

            // Enabling comes first, so the destination is set on active agents; each ship receives
            // its own offset target from SetNavMeshAgentDestination.
            SetNavMeshAgentEnabled(true);
            SetNavMeshAgentDestination(targetPos);
            SetNavMeshAgentStopped(false);
        }
    }

    private Vector3 travelTarget = Vector3.zero;

    public List<Ship> shipList = new List<Ship>(5);

    /// <summary>
    /// Making another ship flagship swaps captains, so the commanding captain moves onto the new
    /// flagship and the former flagship receives the new one's captain; both Locations are rebuilt
    /// to match.
    /// </summary>
    public Ship FlagShip
    {
        get
        {
            return flagShip;
        }
        set
        {
            // A ship from outside the convoy is added first; if the convoy was empty, AddShip has
            // already made it flagship, so the swap below exchanges a captain with itself.
            if (!shipList.Contains(value))
            {
                AddShip(value, true);
            }

            // The old captain must be read before flagShip is reassigned, or the swap would copy
            // the same captain twice.
            Individual oldFlagShipCaptain = FlagShip.Captain;

            flagShip.Captain = value.Captain;
            flagShip.Captain.currentLocation = new Location(flagShip);

            value.Captain = oldFlagShipCaptain;
            value.Captain.currentLocation = new Location(value);

            flagShip = value;

            // Re-parents every ship so the new flagship sits at formationPoints[0] and uses the
            // convoy's own agent.
            UpdateNavMeshAgents();

            GameController.instance.ui.individualView.jobScreen.UpdateWindow();
            GameController.instance.ui.shipMenu.UpdateWindow();
            GameController.instance.ui.townMenuController.UpdateWindow();
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
        }
    }

    private string startPosName = string.Empty;

    public string StartPosName
    {
        get
        {
            return startPosName;
        }
        set
        {
            startPosName = value;
        }
    }

    /// <summary>
    /// Text for the UI: the localized town name when docking, the enemy convoy's object name when
    /// chasing, otherwise the localized open-sea label.
    /// </summary>
    public string DestinationPosName
    {
        get
        {
            if (dockingTarget != null)
            {
                return LocalizationManager.instance.GetLocalizedValue(dockingTarget.name);
            }
            else if (battleTarget != null)
            {
                return battleTarget.name;
            }
            else
            {
                return LocalizationManager.instance.GetLocalizedValue("id_ui_open_sea");
            }
        }
    }

    /// <summary>
    /// Sends the convoy to a town's pier and reserves it there. A town with no free positions is
    /// rejected with a log line and nothing changes.
    /// </summary>
    public Town DockingTarget {
        get
        {
            return dockingTarget;
        }
        set
        {
            // Ignored during battle, like Destination.
            if (inBattle)
            {
                return;
            }

            if (value != null && value.freePositions.Count == 0)
            {
                Debug.Log("Keine Anlegestellen frei");
                return;
            }

            // Leaving the current harbour first lets Undock free the old pier and cast off the
            // ships before the new target is set.
            if (docked)
            {
                Undock();
            }

            // The previous target town is told to stop expecting this convoy.
            if (dockingTarget != null)
            {
                dockingTarget.AnnounceConvoyNoLongerExpected(this);
            }

            // Going through the setter runs EndBattle and resets the path line.
            if (battleTarget != null)
            {
                BattleTarget = null;
            }

            if (value != null)
            {
                // Destination's setter runs while dockingTarget still holds the old town, so it
                // frees that town's position and clears DockingTarget again before the new town is
                // stored on the next lines.
                Destination = value.pierPosition;
                value.AnnounceConvoyExpected(this);
            }
            dockingTarget = value;

            // Sent also when value is null, so missions see cancelled targets too.
            MissionManager.instance.OnMissionEvent(new MissionEventShipTargetTown(this, value));

            // The town colour and the callback apply only when a listener is attached.
            if (updatedStartTarget != null)
            {
                lineRenderer.material.color = TargetTown;
                updatedStartTarget.Invoke();
            }
        }
    }

    /// <summary>
    /// Setting null ends any chase: it resets inBattle, runs EndBattle (which sends a route convoy
    /// back to its current waypoint) and hides the line unless the convoy is selected. A non-null
    /// value starts a chase only when the target has another owner, this convoy is not in battle
    /// and the target is not docked.
    /// </summary>
    public Convoy BattleTarget {
        get {
            return battleTarget;
        }
        set {
            if (value == null)
            {
                battleTarget = null;
                inBattle = false;
                EndBattle();
                if (!isSelected && lineRenderer != null)
                {
                    lineRenderer.positionCount = 0;
                }
                return;
            }

            // Same-owner targets are not chased, but the colour and callback steps below still
            // run.
            if (value.owner != this.owner)
            {
                if (docked)
                {
                    Undock();
                }

                if (!inBattle)
                {
                    if (!value.docked)
                    {
                        // Destination is set before battleTarget is stored, because Destination's
                        // setter clears battleTarget.
                        Destination = value.transform.position;
                        battleTarget = value;
                        SetNavMeshAgentStoppingDistance(battleDistance);
                        if (DockingTarget != null)
                        {
                            DockingTarget = null;
                        }
                    }
                }
            }
            // Pirate convoys show the enemy colour even when the chase was not started.
            if (owner.Data.Faction == factions.pirates)
            {
                lineRenderer.material.color = TargetEnemy;
            }

            if (updatedStartTarget != null)
            {
                lineRenderer.material.color = TargetEnemy;
                updatedStartTarget.Invoke();
            }
        }
    }

    /// <summary>
    /// Sum of each ship's supplySpace; 0 for an empty convoy.
    /// </summary>
    public int TotalSupplySpace
    {
        get
        {
            int total = 0;
            foreach (Ship ship in shipList)
            {
                total += ship.shipData.supplySpace;
            }
            return total;
        }
    }

    /// <summary>
    /// Days the current supplies last with the captain's modifier, rounded down. Example: 45
    /// supplies at 10 per day gives floor(4.5) = 4. Zero consumption returns 0 instead of dividing
    /// by zero.
    /// </summary>
    public int NumDaysSupplySufficient
    {
        get
        {
            float moralDecrease = TotalSupplyConsumptionPerDay;
            if (moralDecrease == 0)
            {
                return 0;
            }
            return Mathf.FloorToInt(suppliesTotal / TotalSupplyConsumptionPerDay);
        }
    }

    /// <summary>
    /// Same as NumDaysSupplySufficient but without the captain's multiplier, so the UI can show the
    /// captain's effect by comparing the two.
    /// </summary>
    public int NumDaysSupplySufficientWithoutCaptainBuff
    {
        get
        {
            float moralDecrease = TotalSupplyConsumptionPerDayWithoutCaptainBuff;
            if (moralDecrease == 0)
            {
                return 0;
            }
            return Mathf.FloorToInt(suppliesTotal / moralDecrease);
        }
    }

    /// <summary>
    /// Each ship's daily need times the flagship captain's multiplier; 0 when there is no flagship.
    /// </summary>
    public float TotalSupplyConsumptionPerDay
    {
        get
        {
            if (flagShip == null)
            {
                return 0;
            }

            float captainSupplyConsumptionMultiplier = GameController.instance.GetSupplyConsumptionMultiplierFor(flagShip.Captain);
            float total = 0;
            foreach (Ship ship in shipList)
            {
                total += ship.shipData.numSupplyNeededPerDay * captainSupplyConsumptionMultiplier;
            }
            return total;
        }
    }

    public float TotalSupplyConsumptionPerDayWithoutCaptainBuff
    {
        get
        {
            float total = 0;
            foreach (Ship ship in shipList)
            {
                total += ship.shipData.numSupplyNeededPerDay;
            }
            return total;
        }
    }

    /// <summary>
    /// The shared fleet speed from RecalculateSpeed, already reduced for sail damage and adjusted
    /// for the captain's traits.
    /// </summary>
    private float speed
    {
        get {
            return _lowestSpeed;
        }
    }
    private float _lowestSpeed;

    /// <summary>
    /// Only the controlled player's convoys show the mutiny icon. Starting a mutiny also stops
    /// route following; only AddSupplies clears it, and only once supplies reach full capacity.
    /// </summary>
    public bool isMutinying
    {
        get
        {
            return _isMutinying;
        }
        private set
        {
            _isMutinying = value;
            if (owner == GameController.instance.ControlledPlayer)
            {
                mutinyIconController.mutinyImage.SetActive(value);
            }
            if (value)
            {
                followTradingRoute = false;
            }
        }
    }

    private ShipAmbient shipAmbient;

    public TradingRoute tradingRoute;

    private TradeWaypoint _currentWaypoint;

    private TradeWaypoint currentWaypoint
    {
        get
        {
            return _currentWaypoint;
        }
        set
        {
            _currentWaypoint = value;
        }
    }
    /// <summary>
    /// Position of currentWaypoint in tradingRoute.Waypoints; GetNextWaypoint advances it with
    /// wrap-around, and RestoreTradeRouteWaypoint rebuilds currentWaypoint from it.
    /// </summary>
    private int currentWaypointIndex;

    private bool _followTradingRoute;
    /// <summary>
    /// Route docking counter. Dock sets it to -1, meaning no trade pass yet. DoTradeActions keeps
    /// it at -1 while a ban is awaited on that first pass; otherwise it becomes
    /// numDaysToStayDockedOnTradeRoute, and OnNextDay counts it down to departure.
    /// </summary>
    private int dockingTime;
    private List<Town> knownTowns = new List<Town>();

    /// <summary>
    /// Also toggles the on-route icon, so the icon controller must exist before this is set.
    /// </summary>
    public bool followTradingRoute
    {
        get
        {
            return _followTradingRoute;
        }
        set
        {
            _followTradingRoute = value;
            mutinyIconController.isOnRoute.SetActive(value);
        }
    }

    /// <summary>
    /// Working copies of the current waypoint's trade actions for this visit; their amounts shrink
    /// as goods move, and Undock rebuilds them for the next waypoint.
    /// </summary>
    private TempTradeAction[] currentTradeActions;

    /// <summary>
    /// Mutable copy of a route TradeAction. price is a ceiling for buys and a floor for sells, and
    /// currentState records why an action is still open between trade passes.
    /// </summary>
    [Serializable]
    private class TempTradeAction
    {
        public int amount;
        public float price;
        public goodId good;
        public TradeAction.ActionType actionType;

        public State currentState;

        public TempTradeAction()
        {

        }

        public TempTradeAction(TradeAction action)
        {
            amount = action.amount;
            price = action.maxPrice;
            good = action.good;
            actionType = action.actionType;

            // Every copy starts open, so the first DoTradeActions pass tries all of them.
            currentState = State.Unfinshed;
        }

        /// <summary>
        /// Finished actions are never retried; the two waiting states keep the convoy docked (see
        /// DoTradeActions and OnNextDay).
        /// </summary>
        public enum State
        {
            Unfinshed,
            Finished,
            WaitingForBanLifted,
            WaitingForBetterPrice
        }
    }

    private MutinyIconController mutinyIconController;

    public override Transform GetLocationTransform()
    {
        return transform;
    }

    /// <summary>
    /// Resumes time after a move order according to the player's setting: either always, or only
    /// when the player's last chosen speed was not paused.
    /// </summary>
    public static void UnpauseForMovement()
    {
        if (IOManager.instance.unpauseShipMovement == IOManager.UnpauseShipMovement.Always)
        {
            StatusBar.instance.UnpauseGameAndRestoreLastUnpausedSpeedIfUnpaused();
        }
        else if (IOManager.instance.unpauseShipMovement == IOManager.UnpauseShipMovement.NotAfterUserPaused)
        {
            if (StatusBar.instance.GetLastUserSpeedSelection() != 0)
            {
                StatusBar.instance.UnpauseGameAndRestoreLastUnpausedSpeedIfUnpaused();
            }
        }
    }

    /// <summary>
    /// After loading, rebuilds runtime state that is not stored: icons, navigators, day and month
    /// hooks, fleet membership, formation, speed and supplies. It then re-applies the saved target
    /// through the setters to restart navigation.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);

        if (!serializer.IsWriting())
        {
            base.FinalizeSerializationFromSerializer(serializer);

            // A convoy whose owner did not load is removed instead of being set up.
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }

            SubInit();

            Ship previousFlagShip = flagShip;
            List<Ship> shipList2 = new List<Ship>();
            foreach (Ship ship in shipList)
            {
                shipList2.Add(ship);
            }
            // Spreading the saved total into each ship's shareOfSupplies before the list is
            // cleared lets AddShip add those shares back, so the total is restored while flagship,
            // formation and speed are recomputed.
            DistributeSupplies();
            shipList.Clear();
            suppliesTotal = 0;
            foreach (Ship ship in shipList2)
            {
                AddShip(ship, ship == previousFlagShip);
            }

            // Leaves initialized false, so a later Init call still runs OnConvoyCreated and
            // SubInit.
            initialized = false;

            foreach (Ship ship in shipList)
            {
                if (ship.hasPlague)
                {
                    ship.SetPlagueInfected(true);
                }
            }
            // Assigning a property to itself reruns its setter, which restores the mutiny and
            // route icons for the loaded values.
            isMutinying = isMutinying;
            followTradingRoute = _followTradingRoute;
            ShowPlagueIcon(HasPlague);
            if (this.docked && owner == GameController.instance.ControlledPlayer)
            {
                this.mutinyIconController.hasAnchoredImage.SetActive(true);
            }
            ShipContainer = GameObject.Find("ShipContainer");
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);

            // A saved docking target clears the battle goal and re-reserves the pier; a battle
            // that was already running when saved is dropped rather than resumed.
            if (dockingTarget != null)
            {
                BattleTarget = null;
                DockingTarget = dockingTarget;
            }
            else if (battleTarget != null)
            {
                if (!inBattle)
                {
                    BattleTarget = battleTarget;
                }
                else
                {
                    BattleTarget = null;
                }
            }
            else
            {
                Destination = targetPos;
            }

            // oldAggressive starts false, so this reassignment only refreshes the crest and range
            // indicator when the loaded value is true.
            Aggressive = Aggressive;
        }
    }

    /// <summary>
    /// Towns this convoy has docked at; GetClosestKnownTown prefers them when a mutiny forces a
    /// landing.
    /// </summary>
    public void AddKnownTown(Town town)
    {
        if (!knownTowns.Contains(town))
        {
            knownTowns.Add(town);
        }
    }

    public void AddKnownTownsFrom(Convoy convoy)
    {
        foreach (Town t in convoy.knownTowns)
        {
            AddKnownTown(t);
        }
    }

    /// <summary>
    /// Replacing an existing route stops the convoy where it is; route following always restarts
    /// switched off.
    /// </summary>
    public void SetTradingRoute(TradingRoute route)
    {
        if (tradingRoute != null)
        {
            Destination = transform.position;
        }
        tradingRoute = route;
        followTradingRoute = false;
    }

    public void ShowPlagueIcon(bool show)
    {
        mutinyIconController.hasPlagueImage.SetActive(show);
    }

    public void SetHighlight(bool show)
    {
        mutinyIconController.highlight.SetActive(show);
    }

    /// <summary>
    /// Switches route following on or off. Turning it on starts from the first waypoint if none is
    /// set yet, heads for the current waypoint's town and builds fresh trade actions for it;
    /// turning it off stops the convoy in place.
    /// </summary>
    public void ToggleTradingRoute()
    {
        // Routes without waypoints cannot be followed.
        if (tradingRoute == null || tradingRoute.Waypoints.Count == 0)
        {
            return;
        }

        followTradingRoute = !followTradingRoute;

        if (followTradingRoute)
        {
            if (currentWaypoint == null)
            {
                currentWaypoint = tradingRoute.Waypoints[0];
                int i = 0;
                currentTradeActions = new TempTradeAction[currentWaypoint.TradeActions.Count];
                foreach (TradeAction action in currentWaypoint.TradeActions)
                {
                    currentTradeActions[i] = new TempTradeAction(action);
                    i++;
                }
            }
            // Setting DockingTarget may call Undock while following is already on, and Undock can
            // advance currentWaypoint and rebuild the actions; saving and restoring the waypoint
            // and rebuilding afterwards keeps the convoy on the waypoint it was given.
            TradeWaypoint oldWaypoint = currentWaypoint;
            DockingTarget = oldWaypoint.Destination;
            currentWaypoint = oldWaypoint;
            int j = 0;
            currentTradeActions = new TempTradeAction[currentWaypoint.TradeActions.Count];
            foreach (TradeAction action in currentWaypoint.TradeActions)
            {
                currentTradeActions[j] = new TempTradeAction(action);
                j++;
            }
            CheckForTradingRouteAchievement();
        }
        else
        {
            Destination = transform.position;
        }
    }

    /// <summary>
    /// True when the convoy agent or any navigator agent is enabled and not stopped; an exception
    /// during the check is logged and counts as not moving.
    /// </summary>
    public bool IsMoving()
    {
        try
        {
            if (navAgent.isActiveAndEnabled && !navAgent.isStopped)
            {
                return true;
            }
            foreach (GameObject g in allNavigators)
            {
                if (g.GetComponent<NavMeshAgent>().isActiveAndEnabled && !g.GetComponent<NavMeshAgent>().isStopped)
                {
                    return true;
                }
            }
        }
        catch (System.Exception)
        {
            Debug.Log("EXCEPTION");
        }
        return false;
    }

    /// <summary>
    /// Grants the achievement for a followed player route that has at least one overseas waypoint
    /// and at least one waypoint elsewhere.
    /// </summary>
    public void CheckForTradingRouteAchievement()
    {
        if (followTradingRoute && tradingRoute != null)
        {
            if (owner == GameController.instance.ControlledPlayer)
            {
                bool oldWorld = false;
                bool newWorld = false;
                foreach (TradeWaypoint w in tradingRoute.Waypoints)
                {
                    if (w.Destination.market.aerea == economicAera.oversea)
                    {
                        oldWorld = true;
                    }
                    else
                    {
                        newWorld = true;
                    }
                }
                if (oldWorld && newWorld)
                {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_TRADING_ROUTE_BETWEEN_OLD_AND_NEW_WORLD");
                }
            }
        }
    }

    private void SetNavMeshAgentStoppingDistance(float distance)
    {
        navAgent.stoppingDistance = distance;
    }

    /// <summary>
    /// The convoy's own agent takes the requested state.
    /// </summary>
    private void SetNavMeshAgentEnabled(bool enabled)
    {
        navAgent.enabled = enabled;
        foreach (Ship ship in shipList)
        {
            ship.navAgent.enabled = true;
        }
    }

    /// <summary>
    /// Picks a town to head for when supplies run out, preferring the nearest known town, then the
    /// nearest town whose mayor is of the owner's faction, then the nearest town of all. Distances
    /// are measured to each pier. Example: a known town at 80 and an own-faction town at 20 gives
    /// the known town.
    /// </summary>
    private Town GetClosestKnownTown()
    {
        Town closestKnownTown = null;
        Town closestOurTown = null;
        Town closestTown = null;

        float greatestDistKnown = float.MaxValue;
        float greatestDistOurs = float.MaxValue;
        float greatestDistAny = float.MaxValue;

        for (int i = 0; i < TownManager.instance.allTowns.childCount; i++)
        {
            Town town = TownManager.instance.allTowns.GetChild(i).GetComponent<Town>();
            float distToTown = (transform.position - town.pierPosition).magnitude;
            if (knownTowns.Contains(town) && distToTown < greatestDistKnown)
            {
                greatestDistKnown = distToTown;
                closestKnownTown = town;
            }
            if ((town.mayor.faction == owner.Data.Faction) && distToTown < greatestDistOurs)
            {
                greatestDistOurs = distToTown;
                closestOurTown = town;
            }
            if (distToTown < greatestDistAny)
            {
                greatestDistAny = distToTown;
                closestTown = town;
            }
        }

        if (closestKnownTown != null)
        {
            return closestKnownTown;
        }
        else if (closestOurTown != null)
        {
            return closestOurTown;
        }
        else
        {
            return closestTown;
        }
    }

    /// <summary>
    /// Stops agents that have reached their goal, then fires updatedStartTarget once nothing moves
    /// so listeners can refresh.
    /// </summary>
    private void CheckAllNavMeshAgents()
    {
        CheckNavMeshAgent(navAgent);
        foreach (Ship ship in shipList)
        {
            CheckNavMeshAgent(ship.navAgent);
        }
        if (!IsMoving() && updatedStartTarget != null)
        {
            updatedStartTarget.Invoke();
        }
    }

    /// <summary>
    /// Stops an agent once it is within stopping distance and either has no path or no velocity.
    /// pathPending is checked first because remainingDistance does not yet describe the new path
    /// while Unity is still computing it.
    /// </summary>
    private void CheckNavMeshAgent(NavMeshAgent agent)
    {
        if (agent.isActiveAndEnabled && !agent.isStopped)
        {
            if (!agent.pathPending)
            {
                if (agent.remainingDistance <= agent.stoppingDistance)
                {
                    if (!agent.hasPath || agent.velocity.sqrMagnitude == 0f)
                    {
                        agent.isStopped = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives each ship its own goal: the ship's formation offset (its parent's local position) is
    /// added to pos and snapped to the NavMesh within 2 units, across all areas (mask -1). If no
    /// NavMesh point is found, the raw pos is used. Example: offset (3, 0, -2) and pos (100, 0, 50)
    /// aim at about (103, 0, 48).
    /// </summary>
    private void SetNavMeshAgentDestination(Vector3 pos)
    {
        navAgent.SetDestination(pos);

        foreach (Ship ship in shipList)
        {
            NavMeshAgent shipNavAgent = ship.navAgent;
            Vector3 targetContainerPosition = shipNavAgent.transform.parent.localPosition;
            Vector3 adjustedPosition = targetContainerPosition + pos;
            NavMeshHit hit;
            if (NavMesh.SamplePosition(adjustedPosition, out hit, 2f, -1))
            {
                adjustedPosition = hit.position;
            }
            else
            {
                adjustedPosition = pos;
            }
            ship.navAgent.GetComponent<NavMeshAgent>().SetDestination(adjustedPosition);
        }
    }

    private void SetNavMeshAgentStopped(bool stopped)
    {
        navAgent.isStopped = stopped;
        foreach (Ship ship in shipList)
        {
            ship.navAgent.isStopped = stopped;
        }
    }

    /// <summary>
    /// Caches components and wires the Selectable's select, deselect and action events to this
    /// convoy.
    /// </summary>
    private void Awake()
    {
        base.Awake();
        lineRenderer = GetComponent<LineRenderer>();
        navAgent = GetComponent<NavMeshAgent>();
        GetComponent<Selectable>().selectHandler += Select;
        GetComponent<Selectable>().deselectHandler += Deselect;
        GetComponent<Selectable>().actionHandler += ActionHandler;
        shipAmbient = GetComponent<ShipAmbient>();
    }

    public bool initialized;

    /// <summary>
    /// Runs the one-time creation path; repeat calls do nothing once initialized is set.
    /// </summary>
    public void Init()
    {
        if (initialized)
        {
            return;
        }

        GameController.instance.OnConvoyCreated(this);

        SubInit();

        initialized = true;
    }

    /// <summary>
    /// Creates the four navigator objects under navigatorFormationPoints 1 to 4; later calls do
    /// nothing once they exist.
    /// </summary>
    private void CreateNavMeshAgents()
    {
        if (allNavigators.Count > 0)
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            Transform formation = navigatorFormationPoints[i + 1];
            GameObject tmp = Instantiate(navigatorPrefab, formation);
            allNavigators.Add(tmp);
        }
    }

    /// <summary>
    /// Shared setup for new and loaded convoys: map icon, navigators, day and month hooks, scene
    /// container, player fleet membership and sail emblem.
    /// </summary>
    private void SubInit()
    {
        InitMutinyIconController();

        CreateNavMeshAgents();

        GameController.instance.nextDayHandler += OnNextDay;
        GameController.instance.nextMonthHandler += OnNextMonth;

        ShipContainer = GameObject.Find("ShipContainer");

        if (owner == GameController.instance.ControlledPlayer)
        {
            GameController.instance.playerFleet.Add(this);
            GameController.instance.ui.individualView.jobScreen.UpdateWindow();
        }

        InitConvoyEmblem();
    }

    /// <summary>
    /// Replaces any existing map icon with a new one, reapplies the map filter and shows the anchor
    /// image for the player's docked convoys.
    /// </summary>
    public void InitMutinyIconController()
    {
        if (mutinyIconController != null)
        {
            Destroy(mutinyIconController.gameObject);
        }

        mutinyIconController = GameController.instance.ui.SpawnConvoyIcon(this);
        GameController.instance.ui.mapFilter.ApplyFilterOnConvoy(this);

        if (owner == GameController.instance.ControlledPlayer)
        {
            mutinyIconController.hasAnchoredImage.SetActive(docked);
        }

        RefreshCrestTooltip();
    }

    public void RefreshCrestTooltip()
    {
        if (mutinyIconController != null)
        {
            mutinyIconController.gameObject.GetComponent<TransformIconController>().crest.InitForConvoy(this);
        }
    }

    public void ShowFlag()
    {
        if (mutinyIconController != null)
        {
            mutinyIconController.gameObject.SetActive(true);
        }
    }

    public void HideFlag()
    {
        if (mutinyIconController != null)
        {
            mutinyIconController.gameObject.SetActive(false);
        }
    }

    private void Destroy()
    {
    }

    /// <summary>
    /// Unregisters the convoy everywhere it was listed. Route following is switched off through the
    /// backing field first, so Undock and the DockingTarget setter below do not pick the next
    /// waypoint or touch the route icon.
    /// </summary>
    void OnDestroy()
    {
        if (owner == GameController.instance.ControlledPlayer)
        {
            GameController.instance.playerFleet.Remove(this);
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
            GameController.instance.ui.individualView.jobScreen.UpdateWindow();
        }
        else if (owner != null)
        {
            owner.RemoveAllTasks(this);
        }

        _followTradingRoute = false;

        if (docked)
        {
            Undock();
        }
        if (DockingTarget != null)
        {
            dockingTarget.FreePosition(this);
            DockingTarget = null;
        }

        arriveHandler = null;
        battleEndHandler = null;
        // Clearing BattleTarget runs EndBattle once more, but the handler has just been set to
        // null, so no battle-end listener is called.
        BattleTarget = null;

        if (isSelected)
        {
            GameController.instance.ui.DeselectConvoy();
        }

        if (tradingRoute != null)
        {
            tradingRoute.Convoys.Remove(this);
        }
        GameController.instance.OnConvoyDestroyed(this);

        // Unsubscribing from the day and month hooks stops callbacks on the destroyed object.
        GameController.instance.nextDayHandler -= OnNextDay;
        GameController.instance.nextMonthHandler -= OnNextMonth;
    }

    private float suppliesTotal = 0;
    public float SuppliesTotal
    {
        get
        {
            return suppliesTotal;
        }
    }

    /// <summary>
    /// Adds supplies up to TotalSupplySpace; reaching the cap also ends a mutiny. Example: space
    /// 200, 150 held, adding 80 gives 200.
    /// </summary>
    public void AddSupplies(int numToAdd)
    {
        suppliesTotal += numToAdd;

        if (suppliesTotal >= TotalSupplySpace)
        {
            suppliesTotal = TotalSupplySpace;
            isMutinying = false;
        }

        // Keeps each ship's shareOfSupplies in line with the new total.
        DistributeSupplies();
        GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
    }

    /// <summary>
    /// Applies numDaysSupplyConsumed days of provisions. Pirates skip it entirely. At sea, supplies
    /// fall by each ship's daily need times the captain multiplier; docked convoys that are not
    /// mutinying only regain morale.
    /// </summary>
    public void UpdateSupplies(int numDaysSupplyConsumed)
    {
        if (owner == GameController.instance.pirateController.owner)
        {
            return;
        }

        if (!docked)
        {
            // Fill level before consumption, compared against the 10% threshold below to detect
            // the moment supplies run low.
            float suppliesPercentOld = suppliesTotal / TotalSupplySpace;

            float totalMoralDecrease = 0;

            float captainSupplyConsumptionMultiplier = flagShip != null ? GameController.instance.GetSupplyConsumptionMultiplierFor(flagShip.Captain) : 1f;

            foreach (Ship ship in shipList)
            {
                totalMoralDecrease += numDaysSupplyConsumed * ship.shipData.numSupplyNeededPerDay * captainSupplyConsumptionMultiplier;
            }

            suppliesTotal -= totalMoralDecrease;
            if (suppliesTotal < 0)
            {
                suppliesTotal = 0;
            }

            float suppliesPercentNew = suppliesTotal / TotalSupplySpace;
            // At 10% or more, morale rises by need / 100 times maxMoral per day. The fractional
            // part carries over in moralIncreaseRemainder: at 1.5 per day a ship gains 1, then 2,
            // keeping 0 left over. Morale is capped at maxMoral and the remainder is cleared at
            // the cap.
            if (suppliesPercentNew >= 0.1f)
            {
                foreach (Ship ship in shipList)
                {
                    ship.moralIncreaseRemainder += numDaysSupplyConsumed * ship.shipData.numSupplyNeededPerDay / 100f * ship.shipData.maxMoral;
                    int newMoral = Mathf.FloorToInt(ship.moralIncreaseRemainder);
                    ship.moralIncreaseRemainder -= newMoral;
                    ship.shipData.moral += newMoral;
                    if (ship.shipData.moral > ship.shipData.maxMoral)
                    {
                        ship.shipData.moral = ship.shipData.maxMoral;
                        ship.moralIncreaseRemainder = 0;
                    }
                }
            }
            else
            {
                // On the update that crosses below 10%, the player is warned and each ship's
                // current morale is stored as the base that later morale values are scaled from.
                if (suppliesPercentOld >= 0.1f)
                {
                    if (owner == GameController.instance.ControlledPlayer)
                    {
                        MessageData data = new MessageData();
                        data.titleKey = "id_glossary_morality";
                        data.locationName = name;
                        data.descriptionKey = "id_message_provisions_low_description";
                        data.location = new MessageLocation(this);
                        data.messageType = MessageDataType.shipBattle;
                        MessageSystem.instance.AddMessage(data);
                    }

                    foreach (Ship ship in shipList)
                    {
                        ship.initialMoralWhenSuppliesStartedToRunOut = ship.shipData.moral;
                        ship.moralIncreaseRemainder = 0;
                    }
                }

                float newMoralFactor = 0;
                if (suppliesPercentNew >= 0.9f)
                {
                    newMoralFactor = 0.99f;
                }
                else if (suppliesPercentNew >= 0.8f)
                {
                    newMoralFactor = 0.97f;
                }
                else if (suppliesPercentNew >= 0.7f)
                {
                    newMoralFactor = 0.93f;
                }
                else if (suppliesPercentNew >= 0.6f)
                {
                    newMoralFactor = 0.85f;
                }
                else if (suppliesPercentNew >= 0.5f)
                {
                    newMoralFactor = 0.69f;
                }
                else if (suppliesPercentNew >= 0.4f)
                {
                    newMoralFactor = 0.53f;
                }
                else if (suppliesPercentNew >= 0.3f)
                {
                    newMoralFactor = 0.37f;
                }
                else if (suppliesPercentNew >= 0.2f)
                {
                    newMoralFactor = 0.21f;
                }
                else if (suppliesPercentNew >= 0.1f)
                {
                    newMoralFactor = 0.05f;
                }
                else if (suppliesTotal == 0)
                {
                    // A mutiny starts only once, when supplies are fully gone: the player gets a
                    // message and a hint, and the convoy is sent to the town chosen by
                    // GetClosestKnownTown.
                    if (!isMutinying)
                    {
                        newMoralFactor = 0;
                        isMutinying = true;
                        if (owner == GameController.instance.ControlledPlayer)
                        {
                            MessageData data = new MessageData();
                            data.titleKey = "id_glossary_morality";
                            data.locationName = name;
                            data.descriptionKey = "id_message_no_provisions";
                            data.location = new MessageLocation(this);
                            data.messageType = MessageDataType.shipBattle;
                            MessageSystem.instance.AddMessage(data);

                            HintManager.instance.TriggerHint(HintManager.HintTrigger.HintMutiny, HintWindow.HintWindowPosition.left);
                        }
                        DockingTarget = GetClosestKnownTown();
                    }
                }
                // Morale is rescaled from the stored base, not from the current value, so repeated
                // days at the same fill level do not compound.
                foreach (Ship ship in shipList)
                {
                    ship.shipData.moral = Mathf.RoundToInt(newMoralFactor * ship.initialMoralWhenSuppliesStartedToRunOut);
                }
            }

            DistributeSupplies();
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
        }
        else if (!isMutinying)
        {
            // Docked convoys that are not mutinying regain morale at 1.5 times the sea rate, with
            // the same carried remainder and cap.
            foreach (Ship ship in shipList)
            {
                ship.moralIncreaseRemainder += 1.5f * (numDaysSupplyConsumed * ship.shipData.numSupplyNeededPerDay / 100f * ship.shipData.maxMoral);
                int newMoral = Mathf.FloorToInt(ship.moralIncreaseRemainder);
                ship.moralIncreaseRemainder -= newMoral;
                ship.shipData.moral += newMoral;
                if (ship.shipData.moral > ship.shipData.maxMoral)
                {
                    ship.shipData.moral = ship.shipData.maxMoral;
                    ship.moralIncreaseRemainder = 0;
                }
            }
        }
    }

    /// <summary>
    /// Per-frame logic, in order: medicine use against plague, AI aggression and target search,
    /// chasing and starting a battle, then arrival handling (docking or open-sea arrival), and
    /// finally stopping agents that have reached their goal.
    /// </summary>
    private void Update()
    {
        if (HasPlague && !hadPlagueLastUpdate)
        {
            hadPlagueLastUpdate = true;

            foreach (Ship ship in shipList)
            {
                // The first ship holding at least one unit of the configured medicine good uses
                // one unit, which cures the whole convoy.
                if (ship.storage.storageRoom.ContainsKey((goodId)GameController.instance.generalConfig.medicineGoodId) && ship.storage.storageRoom[(goodId)GameController.instance.generalConfig.medicineGoodId].count > 0)
                {
                    ship.storage.storageRoom[(goodId)GameController.instance.generalConfig.medicineGoodId].count--;

                    HasPlague = false;

                    hadPlagueLastUpdate = false;

                    break;
                }
            }
        }
        else
        {
            hadPlagueLastUpdate = false;
        }

        // Only AI convoys that are not pirates decide their own aggression. They turn aggressive
        // while their faction is at war with the player's faction and the attack cooldown has run
        // out; a missing council, a missing player or a running cooldown turns aggression off.
        if (owner != GameController.instance.ControlledPlayer && owner.Data.Faction != factions.pirates)
        {
            FactionCouncil c = CouncilManager.instance.GetCouncil(owner.Data.Faction) as FactionCouncil;

            if (c != null && GameController.instance.ControlledPlayer != null && numDaysUntilNextAttack == 0)
            {
                if (c.GetRelationShipTo(GameController.instance.ControlledPlayer.Data.Faction) == FactionRelationship.War)
                {
                    Aggressive = true;
                }
            }
            else
            {
                Aggressive = false;
            }

            if (battleTarget == null && Aggressive && !docked && !inBattle)
            {
                // Every undocked convoy not in battle whose faction is at war with this one and
                // lies within aggroRange is assigned in turn, so the last such convoy in the list
                // ends up as the target.
                foreach (Convoy convoy in GameController.instance.allConvoys)
                {
                    if (!convoy.docked && !convoy.inBattle && c.GetRelationShipTo(convoy.owner.Data.Faction) == FactionRelationship.War)
                    {
                        float distToConvoy = Vector3.Distance(convoy.transform.position, this.transform.position);
                        if (distToConvoy < aggroRange)
                        {
                            BattleTarget = convoy;
                        }
                    }
                }
            }
        }

        if (battleTarget != null)
        {
            if (!battleTarget.docked)
            {
                // A moving target is followed by re-aiming every ship whenever its position
                // differs from the stored one.
                if (targetPos != battleTarget.transform.position)
                {
                    targetPos = battleTarget.transform.position;
                    SetNavMeshAgentDestination(targetPos);
                }

                // Once in range, the attack is reported to the victim's council unless pirates are
                // involved, the target is stopped, the 50-day attack cooldown starts and
                // BattleManager takes over both convoys.
                if (Vector3.Distance(targetPos, transform.position) < battleDistance && !inBattle && !battleTarget.docked)
                {
                    DrawArrowToSelf();
                    if (battleTarget.owner.Data.Faction != factions.pirates && owner.Data.Faction != factions.pirates)
                    {
                        FactionCouncil c = CouncilManager.instance.GetCouncil(battleTarget.owner.Data.Faction) as FactionCouncil;
                        c.NotifyShipAttackedBy(owner.Data.Faction);
                    }
                    inBattle = true;
                    StartPosName = battleTarget.name;
                    if (battleTarget.navAgent.isActiveAndEnabled && !battleTarget.navAgent.isStopped)
                    {
                        battleTarget.SetNavMeshAgentStopped(true);
                    }
                    numDaysUntilNextAttack = 50;

                    battleTarget.inBattle = true;
                    BattleManager.instance.InitBattle(this, battleTarget);
                    // Clearing the chase through the setter also resets this convoy's inBattle
                    // flag and runs EndBattle, while the target keeps its inBattle flag set.
                    BattleTarget = null;
                }
            }
            else
            {
                // A target that docked before being reached ends the chase.
                BattleTarget = null;
            }
        }
        else if (Vector3.Distance(targetPos, transform.position) < dockingDistance)
        {
            if (dockingTarget != null && !docked)
            {
                // On a route, a destination that is burning (when the route skips fires) or has
                // plague (when it skips plague) is passed over for the next waypoint. With plague
                // and no skip, the convoy neither docks nor moves on while the plague lasts.
                if (followTradingRoute)
                {
                    if (EventController.instance.IsEventRunning(currentWaypoint.Destination, EventController.EventType.ET_FIRE) && tradingRoute.skipWhenBurning)
                    {
                        GetNextWaypoint(currentWaypoint);
                        DockingTarget = currentWaypoint.Destination;
                    }
                    else if (EventController.instance.IsEventRunning(currentWaypoint.Destination, EventController.EventType.ET_PLAGUE))
                    {
                        if (tradingRoute.skipWhenPlague)
                        {
                            GetNextWaypoint(currentWaypoint);
                            DockingTarget = currentWaypoint.Destination;
                        }
                    }
                    else
                    {
                        if (!inBattle)
                        {
                            Dock();
                        }
                    }
                }
                else
                {
                    if (!inBattle)
                    {
                        Dock();
                    }
                }
            }
            else
            {
                // With no docking target, reaching the point stops the agents and notifies
                // arriveHandler.
                if (!inBattle)
                {
                    SetNavMeshAgentEnabled(false);
                    Arrive();
                }
            }
        }
        CheckAllNavMeshAgents();
    }

    /// <summary>
    /// Runs after Update, so the path line uses this frame's agent path; it is drawn while the
    /// convoy is selected or chasing, otherwise cleared.
    /// </summary>
    private void LateUpdate()
    {
        if (isSelected || battleTarget != null)
        {
            DrawArrowsToDestination();
        }
        else
        {
            lineRenderer.positionCount = 0;
        }
    }

    /// <summary>
    /// Setup for a purchased convoy. It parallels SubInit, but docks it at the buying town, which
    /// is set as DockingTarget before Dock so the pier is reserved.
    /// </summary>
    public void OnAfterBought(Town town)
    {
        CreateNavMeshAgents();

        InitMutinyIconController();

        if (town != null)
        {
            DockingTarget = town;
            Dock();
        }

        GameController.instance.nextDayHandler += OnNextDay;
        GameController.instance.nextMonthHandler += OnNextMonth;

        ShipContainer = GameObject.Find("ShipContainer");

        if (owner == GameController.instance.ControlledPlayer)
        {
            GameController.instance.playerFleet.Add(this);
            GameController.UI.dropDownList.HardRefresh(DropDownListMode.Convoys);
            MissionManager.instance.OnMissionEvent(new MissionEventAddShipToPlayerFleet(true));

            if (ScenarioManager.instance.currentScenario.HiglightNewShip())
            {
                SetHighlight(true);
            }
        }
        GameController.instance.OnConvoyCreated(this);
    }

    /// <summary>
    /// Marks the convoy docked at dockingTarget, which must already be set. It stops the agents,
    /// records the town as known, notifies listeners and missions, and pauses the game for the
    /// player unless the convoy is following a route or the pause option is off.
    /// </summary>
    public void Dock()
    {
        docked = true;
        foreach (Ship ship in shipList)
        {
            dockingTarget.Dock(this, false);
        }

        if (dockingHandler != null)
        {
            dockingHandler.Invoke(this, dockingTarget);
        }

        SetNavMeshAgentEnabled(false);
        dockingTarget.AnnounceConvoyNoLongerExpected(this);

        if (owner == GameController.instance.ControlledPlayer)
        {
            CameraController.instance.PlayShipDochingSound();
        }

        // -1 tells DoTradeActions that no trade pass has run yet for this stop.
        dockingTime = -1;
        AddKnownTown(dockingTarget);

        if (owner == GameController.instance.ControlledPlayer)
        {
            mutinyIconController.hasAnchoredImage.SetActive(true);
        }

        if (GameController.instance.convoyDockAndUndockHandler != null)
        {
            GameController.instance.convoyDockAndUndockHandler.Invoke(this, dockingTarget, true);
        }

        if (updatedStartTarget != null)
        {
            updatedStartTarget.Invoke();
        }

        if (dockingTarget.market.aerea == economicAera.oversea && owner == GameController.instance.ControlledPlayer)
        {
            if (GameController.instance.GetRealIngameDate().Year == 1492)
            {
                Achievements.instance.SetAchievement("ACHIEVEMENT_REACH_NEW_WORLD_IN_1492");
            }
        }

        MissionManager.instance.OnMissionEvent(new MissionEventShipDockOnTown(this, dockingTarget, false));

        if (owner == GameController.instance.ControlledPlayer && !followTradingRoute && IOManager.instance.pauseWhenShipDocks)
        {
            StatusBar.instance.PauseGameAndSaveSpeedIfUnpaused();
        }
    }

    private void Arrive()
    {
        if (arriveHandler != null)
        {
            arriveHandler.Invoke(this);
        }
    }

    /// <summary>
    /// Runs the battle-end callback and, on a route, re-targets the current waypoint's town.
    /// </summary>
    public void EndBattle()
    {
        if (battleEndHandler != null)
        {
            battleEndHandler.Invoke(this);
        }
        if (followTradingRoute)
        {
            DockingTarget = currentWaypoint.Destination;
        }
    }

    /// <summary>
    /// The getter is true when any ship is infected. The setter applies the value to every ship
    /// with one shared duration drawn from the configured range; Unity's integer Random.Range
    /// excludes the maximum.
    /// </summary>
    public bool HasPlague
    {
        get
        {
            foreach (Ship ship in shipList)
            {
                if (ship.hasPlague)
                {
                    return true;
                }
            }
            return false;
        }
        set
        {
            int numMonthsUntilPlagueHealed = UnityEngine.Random.Range(GameController.instance.generalConfig.plagueDurationShipMin, GameController.instance.generalConfig.plagueDurationShipMax);
            foreach (Ship ship in shipList)
            {
                ship.SetPlagueInfected(value);
                ship.numMonthsUntilPlagueIsHealed = numMonthsUntilPlagueHealed;
            }

            //HINT for plague
            if (value && owner == GameController.instance.ControlledPlayer)
            {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintPlagueOnShip, HintWindow.HintWindowPosition.noChange);
            }
        }
    }

    /// <summary>
    /// Once a month, each infected ship loses morale by the configured factor and counts down its
    /// remaining plague months. A roll of 0 to 99 above the ship's morale ends its counter early:
    /// at morale 40, rolls 41 to 99 do. The plague is lifted from all ships only when no infected
    /// ship still has months left.
    /// </summary>
    public void OnNextMonth()
    {
        if (HasPlague)
        {
            bool hasPlaguedShip = true;
            foreach (Ship ship in shipList)
            {
                if (ship.hasPlague)
                {
                    ship.numMonthsUntilPlagueIsHealed--;
                    ship.shipData.moral = Mathf.RoundToInt(ship.shipData.moral * GameController.instance.generalConfig.plagueLossShipMoraleFactor);
                    ship.initialMoralWhenSuppliesStartedToRunOut = Mathf.RoundToInt(ship.initialMoralWhenSuppliesStartedToRunOut * GameController.instance.generalConfig.plagueLossShipMoraleFactor);
                    
                    if (UnityEngine.Random.Range(0, 100) > ship.shipData.moral)
                    {
                        ship.numMonthsUntilPlagueIsHealed = 0;
                    }

                    if (ship.numMonthsUntilPlagueIsHealed > 0)
                    {
                        hasPlaguedShip = false;
                    }
                }
            }

            if (hasPlaguedShip)
            {
                HasPlague = false;
            }
        }
    }

    /// <summary>
    /// Makes the first listed ship the flagship through the FlagShip setter, which swaps captains;
    /// the list must not be empty.
    /// </summary>
    public void ResetFlagship()
    {
        FlagShip = shipList[0];
    }

    /// <summary>
    /// Builds a ship of the given type from its prefab; types without a dedicated prefab, frigate
    /// among them, use shipPrefab. The name is checked against the owner's fleet before AddShip, so
    /// the new ship is not yet in the list it is compared with.
    /// </summary>
    public Ship CreateShip(ShipType type)
    {
        GameObject tmpPrefab = shipPrefab;

        if (type == ShipType.cog)
            tmpPrefab = cogPrefab;
        else if (type == ShipType.carrack)
            tmpPrefab = carrackPrefab;
        else if (type == ShipType.galleon)
            tmpPrefab = galeonPrefab;
        else if (type == ShipType.flute)
            tmpPrefab = flutePrefab;
        else if (type == ShipType.liner)
            tmpPrefab = linerPrefab;
        else
            tmpPrefab = shipPrefab;

        GameObject tmp = Instantiate(tmpPrefab, GameController.instance.sceneContent.transform);
        Ship ship = tmp.GetComponent<Ship>();
        ship.shipData = GameController.instance.mShipTypesList[type];
        ship.battleShip = new BattleShip(ship);
        ship.realConvoy = this;

        ship.Init();
        CheckForDoubleShipNameAndReplace(ship);

        AddShip(ship);

        return ship;
    }

    /// <summary>
    /// Collects the names of all ships owned by this convoy's owner and, if the ship's name is
    /// already taken, asks GameController for a faction name outside that list.
    /// </summary>
    private void CheckForDoubleShipNameAndReplace(Ship shipToCheck)
    {
        List<string> ownShipNames = new List<string>();
        foreach (Convoy convoy in GameController.instance.allConvoys)
        {
            if (convoy.owner == this.owner)
            {
                foreach (Ship ship in convoy.shipList)
                {
                    ownShipNames.Add(ship.mName);
                }
            }
        }

        if (ownShipNames.Contains(shipToCheck.mName))
        {
            shipToCheck.mName = GameController.instance.GetShipNameFaction(shipToCheck.realConvoy.owner.Data.Faction, ownShipNames);
        }
    }

    /// <summary>
    /// Fills the convoy with up to five random ships: 1 or 2 light ships (Random.Range(1, 3)), then
    /// heavy ones. Before America is discovered only cogs, carracks and galleons appear; afterwards
    /// flutes, frigates and liners too. Seeding with the current millisecond resets Unity's shared
    /// random state.
    /// </summary>
    public void RandomizeConvoy()
    {
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        int numLightShips = UnityEngine.Random.Range(1, 3);
        int numLightShipsSpawned = 0;
        for (int i = 0; i < MAX_SHIPS_IN_CONVOY; i++)
        {
            if (numLightShipsSpawned < numLightShips)
            {
                if (!GameController.instance.americaDiscovered)
                {
                    CreateShip(ShipType.cog);
                }
                else
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        CreateShip(ShipType.cog);
                    }
                    else
                    {
                        CreateShip(ShipType.flute);
                    }
                }
                numLightShipsSpawned++;
            }
            else
            {
                if (!GameController.instance.americaDiscovered)
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        CreateShip(ShipType.carrack);
                    }
                    else
                    {
                        CreateShip(ShipType.galleon);
                    }
                }
                else
                {
                    switch (UnityEngine.Random.Range(0, 4))
                    {
                        case 0:
                            CreateShip(ShipType.carrack);
                            break;
                        case 1:
                            CreateShip(ShipType.galleon);
                            break;
                        case 2:
                            CreateShip(ShipType.frigate);
                            break;
                        case 3:
                            CreateShip(ShipType.liner);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Daily tick: counts down the attack cooldown, runs trade actions while docked on a route and
    /// decides when to leave, and wears down ships at sea.
    /// </summary>
    private void OnNextDay()
    {
        if (numDaysUntilNextAttack > 0)
        {
            numDaysUntilNextAttack--;
        }
        if (followTradingRoute && docked)
        {
            Town town = currentWaypoint.Destination;
            // A fire or plague at the stop ends trading for the day; the convoy leaves only if the
            // route skips such events, otherwise it waits docked.
            if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_FIRE))
            {
                if (tradingRoute.skipWhenBurning)
                    Undock();
                return;
            }
            if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE))
            {
                if (tradingRoute.skipWhenPlague)
                    Undock();
                return;
            }
            bool leave = DoTradeActions();
            // Leaving requires either all actions settled or the stay counter reaching zero.
            // Example: waiting for a better price with a stay of 3, the counter goes 3 to 2, 1, 0,
            // so the convoy leaves on the third tick. A ban seen on the first pass keeps the
            // counter at -1, so the convoy waits until the ban lifts.
            if (dockingTime > 0 || leave)
            {
                dockingTime--;
                if (dockingTime == 0 || leave)
                {
                    // Provisions are refilled before leaving when at or below a quarter of
                    // capacity, limited by money. Example: space 200, 40 held, 1000 money at price
                    // 10 buys min(160, 100) = 100 and pays 1000.
                    if (tradingRoute.refillProvisions && SuppliesTotal <= TotalSupplySpace / 4)
                    {
                        int amountToBuy = Mathf.FloorToInt(TotalSupplySpace - SuppliesTotal);
                        int amountIPossibleToBuy = Mathf.FloorToInt(owner.Data.Money / GameController.instance.generalConfig.pricePerSupply);
                        amountToBuy = Math.Min(amountToBuy, amountIPossibleToBuy);
                        AddSupplies(amountToBuy);
                        owner.Data.Money -= amountToBuy * GameController.instance.generalConfig.pricePerSupply;
                    }
                    Undock();
                }
            }
        }

        if (!docked && !inBattle)
        {
            WastingShips();
        }
    }

    /// <summary>
    /// Each day at sea there is a one-in-three chance that every ship loses one sail and one hull
    /// point, but neither value drops below 2 this way.
    /// </summary>
    private void WastingShips()
    {
        int capture = UnityEngine.Random.Range(0, 3);
        if (capture == 0)
        {
            foreach (Ship ship in shipList)
            {
                if (ship.shipData.sails > 2)
                {
                    ship.shipData.sails--;
                }
                if (ship.shipData.hull > 2)
                {
                    ship.shipData.hull--;
                }
            }
        }
    }

    /// <summary>
    /// Sells the action's remaining amount from the ships in list order if the town's price meets
    /// the action's minimum. Example: selling 30 with 20 on the first ship and 15 on the second
    /// takes 20 and 10. The town receives the total together with the average purchase price of the
    /// removed lots. Returns true if any goods moved.
    /// </summary>
    private bool HandleSellAction(TempTradeAction action)
    {
        bool tookAction = false;
        Town town = currentWaypoint.Destination;
        PriceInfoSell priceInfo = town.GetSellPriceFor(owner, action.good);
        // A banned good either waits for the ban to lift or, when the route skips bans, is dropped
        // as finished.
        if (priceInfo.banned)
        {
            if (!tradingRoute.skipBanns)
            {
                action.currentState = TempTradeAction.State.WaitingForBanLifted;
            }
            else
            {
                action.currentState = TempTradeAction.State.Finished;
            }
        }
        else if (priceInfo.finalPrice >= action.price)
        {
            int amount = 0;
            TradeGood tradeGood = new TradeGood();
            foreach (Ship ship in shipList)
            {
                int tmpAmount = action.amount;

                // Remove takes up to tmpAmount and leaves the unmet rest in it, so action.amount -
                // tmpAmount is the amount taken from this ship.
                List<TradeInformation> tis = ship.storage.Remove(action.good, ref tmpAmount);
                if (tis != null)
                {
                    foreach (TradeInformation ti in tis)
                    {
                        tradeGood.AddAmount(ti);
                    }
                }

                if (tmpAmount != action.amount)
                {
                    tookAction = true;
                }
                amount += (action.amount - tmpAmount);
                action.amount = tmpAmount;
                if (tmpAmount == 0)
                {
                    action.currentState = TempTradeAction.State.Finished;
                    break;
                }
            }
            Debug.Log("Convoy " + name + " sells " + amount + " to " + town.name);
            town.SellGood(owner, action.good, amount, flagShip.Captain, tradeGood.AveragePrice);
        }
        else
        {
            action.currentState = TempTradeAction.State.WaitingForBetterPrice;
            //trade impossible for now, try again next time
            Debug.Log("Too cheap (" + priceInfo.finalPrice + "/" + action.price + ")");
        }
        return tookAction;
    }

    /// <summary>
    /// Buys the remaining amount into the ships in list order while the price stays at or under the
    /// action's maximum. Each ship's share is limited by its free space and by the owner's money.
    /// Example: price 12 and 100 money cap 10 units at floor(100 / 12) = 8. Returns true if any
    /// unit was bought.
    /// </summary>
    private bool HandleBuyAction(TempTradeAction action)
    {
        bool tookAction = false;
        Town town = currentWaypoint.Destination;
        PriceInfoBuy priceInfo = town.GetBuyPriceFor(owner, action.good);
        if (priceInfo.banned)
        {
            if (!tradingRoute.skipBanns)
            {
                action.currentState = TempTradeAction.State.WaitingForBanLifted;
            }
            else
            {
                action.currentState = TempTradeAction.State.Finished;
            }
        }
        else if (priceInfo.finalPrice <= action.price)
        {
            foreach (Ship ship in shipList)
            {
                int amount = action.amount;
                amount = ship.storage.CheckStorageSpace(action.good, amount);

                if (priceInfo.finalPrice * amount > owner.Data.Money)
                {
                    amount = Mathf.FloorToInt(owner.Data.Money / priceInfo.finalPrice);
                }

                TradeInformation tradeInfo = town.BuyGood(owner, action.good, amount, FlagShip.Captain);
                ship.storage.Store(tradeInfo);
                // The town may deliver fewer units than asked, so the remaining amount is reduced
                // by the count actually received.
                action.amount -= tradeInfo.count;
                Debug.Log("Convoy " + name + " buys " + tradeInfo.count + " in " + town.name + "(still to buy " + action.amount + ")");
                if (tradeInfo.count > 0)
                {
                    tookAction = true;
                }

                if (action.amount == 0)
                {
                    action.currentState = TempTradeAction.State.Finished;
                    break;
                }
            }
        }
        else
        {
            action.currentState = TempTradeAction.State.WaitingForBetterPrice;
            //trade impossible for now, try again next time
            Debug.Log("Too expensive (" + priceInfo.finalPrice + "/" + action.price + ")");
        }
        return tookAction;
    }

    /// <summary>
    /// Moves goods from the ships into the player family's kontor in this town. The amount is first
    /// limited to the kontor's free space, and amount2 then carries the unmoved rest from ship to
    /// ship.
    /// </summary>
    private bool HandleStoreInKontorAction(TempTradeAction action)
    {
        bool tookAction = false;
        Town town = currentWaypoint.Destination;
        int destAmount = town.kontorStorages[GameController.instance.playerFamily].CheckStorageSpace(action.good, action.amount);
        int amount2 = destAmount;
        foreach (Ship ship in shipList)
        {
            List<TradeInformation> tis = ship.storage.Remove(action.good, ref amount2);
            if (tis == null)
            {
                continue;
            }
            foreach (TradeInformation ti in tis)
            {
                town.kontorStorages[GameController.instance.playerFamily].Store(ti);
                Debug.Log("Convoy " + name + " stores " + ti.count + " in kontor in " + town.name);
            }
            // Compared before action.amount is overwritten, so any reduction counts as progress.
            if (amount2 != action.amount)
            {
                tookAction = true;
            }
            action.amount = amount2;
            if (amount2 == 0)
            {
                action.currentState = TempTradeAction.State.Finished;
                break;
            }
        }
        return tookAction;
    }

    /// <summary>
    /// Moves goods from the player family's kontor onto the ships, capped by the kontor's stock and
    /// by each ship's free space. Remove leaves in tmp the part it could not supply, so destAmount
    /// - tmp is what actually moved.
    /// </summary>
    private bool HandleRetrieveFromKontorAction(TempTradeAction action)
    {
        bool tookAction = false;
        Town town = currentWaypoint.Destination;
        if (town.kontorStorages[GameController.instance.playerFamily].storageRoom.ContainsKey(action.good))
        {
            int amount2 = Math.Min(action.amount, town.kontorStorages[GameController.instance.playerFamily].storageRoom[action.good].count);
            foreach (Ship ship in shipList)
            {
                int destAmount = ship.storage.CheckStorageSpace(action.good, amount2);
                if (destAmount > amount2)
                {
                    destAmount = amount2;
                }
                if (amount2 > 0)
                {
                    int tmp = destAmount;
                    List<TradeInformation> tis = town.kontorStorages[GameController.instance.playerFamily].Remove(action.good, ref tmp);
                    if (tis != null)
                    {
                        foreach (TradeInformation ti in tis)
                        {
                            ship.storage.Store(ti);
                            Debug.Log("Convoy " + name + " fetches " + ti.count + " from kontor in " + town.name);
                        }
                        tookAction |= tmp < destAmount;
                        amount2 -= destAmount - tmp;
                        action.amount -= destAmount - tmp;
                    }
                }
            }
        }
        return tookAction;
    }

    public List<Ship> GetShipList()
    {
        return shipList;
    }

    /// <summary>
    /// Runs every open trade action repeatedly until a whole pass moves nothing, so a sale that
    /// frees hold space or money can let an earlier buy progress in the next pass. It then records
    /// waiting states and sets up the stay counter. Returns true when nothing waits for a ban or a
    /// better price.
    /// </summary>
    private bool DoTradeActions()
    {
        foreach (TempTradeAction action in currentTradeActions)
        {
            // Waiting actions are reopened so each day retries them against current prices and
            // bans.
            if (action.currentState != TempTradeAction.State.Finished)
            {
                action.currentState = TempTradeAction.State.Unfinshed;
            }
        }

        bool tookActionWhileIterating;
        do
        {
            tookActionWhileIterating = false;
            for (int i = 0; i < currentTradeActions.Length; i++)
            {
                TempTradeAction action = currentTradeActions[i];

                if (action.currentState == TempTradeAction.State.Unfinshed)
                {
                    Debug.Log("checking action " + i + ": " + action.good);
                    if (action.actionType == TradeAction.ActionType.Buy)
                    {
                        tookActionWhileIterating |= HandleBuyAction(action);
                    }
                    else if (action.actionType == TradeAction.ActionType.Sell)
                    {
                        tookActionWhileIterating |= HandleSellAction(action);
                    }
                    else if (action.actionType == TradeAction.ActionType.StoreInKontor)
                    {
                        tookActionWhileIterating |= HandleStoreInKontorAction(action);
                    }
                    else if (action.actionType == TradeAction.ActionType.RetrieveFromKontor)
                    {
                        tookActionWhileIterating |= HandleRetrieveFromKontorAction(action);
                    }
                }
            }
        }
        while (tookActionWhileIterating);

        bool noWaitingForBan = true;

        foreach (TempTradeAction action in currentTradeActions)
        {
            if (action.currentState == TempTradeAction.State.WaitingForBanLifted)
            {
                noWaitingForBan = false;
                // -2 briefly marks "ban seen on the first pass" so the check below returns the
                // counter to -1 rather than starting the stay.
                if (dockingTime == -1)
                {
                    dockingTime = -2;
                }
            }
            else if(action.currentState == TempTradeAction.State.WaitingForBetterPrice)
            {
                noWaitingForBan = false;
            }
            else
            {
                // Actions left open because nothing could move, such as goods missing from the
                // hold, are closed here and not retried.
                action.currentState = TempTradeAction.State.Finished;
            }
        }

        if (dockingTime == -1)
        {
            dockingTime = numDaysToStayDockedOnTradeRoute;
        }
        else if (dockingTime == -2)
        {
            dockingTime = -1;
        }

        return noWaitingForBan;
    }

    /// <summary>
    /// Restores currentWaypoint from the saved index, ignoring an index outside the route.
    /// </summary>
    public void RestoreTradeRouteWaypoint()
    {
        if (tradingRoute != null && currentWaypointIndex < tradingRoute.Waypoints.Count)
        {
            currentWaypoint = tradingRoute.Waypoints[currentWaypointIndex];
        }
    }

    /// <summary>
    /// Leaves the current town: frees the pier, casts off every ship and notifies missions and
    /// listeners. Scenarios can forbid undocking for the player's convoys. On a route, the next
    /// waypoint is chosen only when leaving the current waypoint's own town; its trade actions are
    /// rebuilt and its town becomes the new DockingTarget.
    /// </summary>
    public void Undock()
    {
        if(ScenarioManager.instance != null && ScenarioManager.instance.currentScenario != null)
        {
            if (this.owner == GameController.instance.ControlledPlayer)
            {
                if (ScenarioManager.instance.currentScenario.BlocShipUndock())
                {
                    return;
                }
            }
        }

        Town oldDockingTarget = dockingTarget;
        if (dockingTarget != null)
        {
            StartPosName = LocalizationManager.instance.GetLocalizedValue(dockingTarget.name);
        }
        if (owner == GameController.instance.ControlledPlayer)
        {
            mutinyIconController.hasAnchoredImage.SetActive(false);
        }
        docked = false;
        if (dockingTarget != null)
        {
            dockingTarget.FreePosition(this);
        }
        if (dockingTarget != null)
        {
            foreach (Ship ship in shipList)
            {
                dockingTarget.CastOff(ship);
            }
        }

        MissionManager.instance.OnMissionEvent(new MissionEventShipDockOnTown(this, dockingTarget, true));

        // Cleared directly so the DockingTarget setter below does not announce the old town a
        // second time.
        dockingTarget = null;
        if (followTradingRoute)
        {
            if (oldDockingTarget == currentWaypoint.Destination)
            {
                GetNextWaypoint(currentWaypoint);
            }
            int i = 0;
            currentTradeActions = new TempTradeAction[currentWaypoint.TradeActions.Count];
            foreach (TradeAction action in currentWaypoint.TradeActions)
            {
                currentTradeActions[i] = new TempTradeAction(action);
                i++;
            }
            DockingTarget = currentWaypoint.Destination;
        }
        if (GameController.instance.convoyDockAndUndockHandler != null)
        {
            GameController.instance.convoyDockAndUndockHandler.Invoke(this, oldDockingTarget, false);
        }
    }

    /// <summary>
    /// The parameter shadows the field. Its index is looked up when it is still on the route, then
    /// advanced with wrap-around: with 3 waypoints, index 2 becomes 0.
    /// </summary>
    private void GetNextWaypoint(TradeWaypoint currentWaypoint)
    {
        if (tradingRoute.Waypoints.Contains(currentWaypoint))
        {
            currentWaypointIndex = tradingRoute.Waypoints.IndexOf(currentWaypoint);
        }
        if (currentWaypointIndex >= tradingRoute.Waypoints.Count - 1)
        {
            currentWaypointIndex = 0;
        }
        else
        {
            currentWaypointIndex++;
        }
        this.currentWaypoint = tradingRoute.Waypoints[currentWaypointIndex];
    }

    /// <summary>
    /// Registers this convoy as the UI's selection and locks its map icon in the selected style.
    /// </summary>
    public void Select(PointerEventData eventData)
    {
        GameController.instance.ui.SelectConvoy(this);
        GameController.instance.currentlySelectedConvoy = this;
        isSelected = true;
        mutinyIconController.GetComponent<StyledButton>().StateTransition(StyledButton.Style.Selected);
        mutinyIconController.GetComponent<StyledButton>().IsLocked = true;
    }

    /// <summary>
    /// Clears the selection and the path line and destroys the arrow objects.
    /// </summary>
    public void Deselect(PointerEventData eventData)
    {
        GameController.instance.ui.DeselectConvoy();
        GameController.instance.currentlySelectedConvoy = null;
        isSelected = false;
        lineRenderer.positionCount = 0;
        mutinyIconController.GetComponent<StyledButton>().StateTransition(StyledButton.Style.Normal);
        mutinyIconController.GetComponent<StyledButton>().IsLocked = false;

        foreach (GameObject g in arrows)
        {
            Destroy(g);
        }
    }

    /// <summary>
    /// Handles an action on this convoy while another object is selected in slot 1, ignoring clicks
    /// that end a camera pan with button 1. The selected convoy is ordered to attack this one only
    /// if it belongs to the controlled player, is of another faction and is not mutinying. Unless
    /// this convoy is a pirate, at least one side's council must be at war with the other.
    /// </summary>
    private void ActionHandler(PointerEventData eventData)
    {
        if (Selectable.currentlySelected[1] != null)
        {
            if (!(CameraController.instance.WasMoving && CameraController.instance.panButton == 1))
            {
                if (Selectable.currentlySelected[1] != GetComponent<ZoomSelectable>())
                {
                    Convoy opponent = Selectable.currentlySelected[1].GetComponent<Convoy>();

                    if (owner.Data.Faction == opponent.owner.Data.Faction)
                    {
                        return;
                    }

                    if (opponent.owner != GameController.instance.ControlledPlayer)
                    {
                        return;
                    }

                    if (opponent.isMutinying)
                    {
                        return;
                    }

                    if (owner.Data.Faction != factions.pirates)
                    {
                        FactionCouncil c = CouncilManager.instance.GetCouncil(owner.Data.Faction) as FactionCouncil;
                        FactionCouncil c2 = CouncilManager.instance.GetCouncil(opponent.owner.Data.Faction) as FactionCouncil;

                        if (c.GetRelationShipTo(opponent.owner.Data.Faction) != FactionRelationship.War && c2.GetRelationShipTo(owner.Data.Faction) != FactionRelationship.War)
                        {
                            return;
                        }
                    }

                    opponent.BattleTarget = this;

                    //Unpause for ship movement if configured
                    Convoy.UnpauseForMovement();
                }
            }
        }
    }

    /// <summary>
    /// Only hanse and pirate convoys draw the line; the point is written without changing
    /// positionCount.
    /// </summary>
    private void DrawArrowToSelf()
    {
        if (owner.Data.Faction == factions.hanse || owner.Data.Faction == factions.pirates)
        {
            Vector3[] path = { transform.position };
            lineRenderer.SetPositions(path);
        }
    }

    /// <summary>
    /// Draws the convoy agent's current path corners as the line, again only for hanse and pirate
    /// convoys.
    /// </summary>
    private void DrawArrowsToDestination()
    {
        if (owner.Data.Faction == factions.hanse || owner.Data.Faction == factions.pirates)
        {
            Vector3[] path = navAgent.path.corners;
            lineRenderer.positionCount = path.Length;
            lineRenderer.SetPositions(path);
        }
    }

    /// <summary>
    /// Rebuilds the formation. Every navigator agent is disabled first; the flagship is parented to
    /// formationPoints[0] and steered by the convoy agent, and the k-th other ship is parented to
    /// formationPoints[k] and gets allNavigators[k - 1], all at the shared speed.
    /// </summary>
    private void UpdateNavMeshAgents()
    {
        if (allNavigators.Count == 0)
        {
            CreateNavMeshAgents();
        }
        foreach (GameObject g in allNavigators)
        {
            g.GetComponent<NavMeshAgent>().enabled = false;
        }
        int index = 1;
        foreach (Ship ship in shipList)
        {
            if (FlagShip == ship)
            {
                ship.transform.SetParent(formationPoints[0]);
                ship.navigator = null;
                ship.sailsNavAgent = GetComponent<NavMeshAgent>();
                ship.navAgent = GetComponent<NavMeshAgent>();
            }
            else
            {
                Transform formation = navigatorFormationPoints[index];
                ship.navigator = allNavigators[index - 1];
                ship.navAgent = ship.navigator.GetComponent<NavMeshAgent>();
                ship.sailsNavAgent = GetComponent<NavMeshAgent>();
                ship.transform.SetParent(formationPoints[index]);
                ship.navAgent.speed = _lowestSpeed;
                index++;
            }
            ship.sailsNavAgent.enabled = true;
            ship.transform.localPosition = Vector3.zero;
            ship.transform.localRotation = Quaternion.identity;
            navAgent.speed = _lowestSpeed;
        }
    }

    /// <summary>
    /// Adds a ship unless it is already present or the convoy is full. Plague spreads both ways
    /// between ship and convoy. The first ship, or any ship while no flagship exists, becomes
    /// flagship. The ship's carried share of supplies goes into the convoy total, and its captain
    /// takes the flagship captain's faction.
    /// </summary>
    public void AddShip(Ship ship, bool setFlagShip = false)
    {
        if (shipList.Contains(ship))
        {
            return;
        }

        if (shipList.Count == MAX_SHIPS_IN_CONVOY)
        {
            return;
        }

        if (ship.hasPlague)
        {
            HasPlague = true;
        }
        else if (HasPlague)
        {
            ship.hasPlague = true;
        }

        ship.realConvoy = this;

        // An empty convoy or one without a flagship always takes the new ship as flagship.
        if (shipList.Count == 0 || flagShip == null)
        {
            setFlagShip = true;
        }

        if (setFlagShip)
        {
            ship.sailsNavAgent = GetComponent<NavMeshAgent>();

            flagShip = ship;
        }

        shipList.Add(ship);

        int i = 1;
        bool hasTrader = false;
        bool hasWarship = false;
        bool hasProtection = false;
        // Records which battle roles are present; a full player convoy with protector, warship and
        // transporter earns an achievement.
        foreach (Ship addedShip in shipList)
        {
            BattleShipType battleShipType = addedShip.shipData.battleShipType;
            if (battleShipType == BattleShipType.protector)
            {
                hasProtection = true;
            }
            else if (battleShipType == BattleShipType.warship)
            {
                hasWarship = true;
            }
            else if (battleShipType == BattleShipType.transporter)
            {
                hasTrader = true;
            }
        }

        RecalculateSpeed();

        UpdateNavMeshAgents();

        // The ship's shareOfSupplies, set by RemoveShip or DistributeSupplies, is moved into the
        // total and zeroed so it is not counted twice.
        suppliesTotal += ship.shareOfSupplies;
        ship.shareOfSupplies = 0;
        ship.initialMoralWhenSuppliesStartedToRunOut = ship.shipData.moral;

        if (isSelected)
        {
            GameController.instance.ui.UpdateSelectedConvoy();
        }
        ship.SetFactioEmblems(GetFactionEmblem(), GetSailTextures());
        ship.Captain.faction = flagShip.Captain.faction;

        if (setFlagShip)
        {
            GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Convoys);
        }

        CalculateAttackValue();

        if (owner == GameController.instance.ControlledPlayer && shipList.Count == 5)
        {
            if (hasTrader && hasWarship && hasProtection)
            {
                Achievements.instance.SetAchievement("ACHIEVEMENT_CONVOY_WITH_ALL_TYPES");
            }
        }

        // A ship joining a docked convoy is also registered in the harbour's ship list and market.
        if (docked)
        {
            if (!DockingTarget.market.shipsInHarborList.Contains(ship))
            {
                DockingTarget.market.shipsInHarborList.Add(ship);
                ship.currentMarket = DockingTarget.townID;
                if (GameController.instance != null && GameController.instance.ui != null)
                {
                    GameController.instance.ui.CheckTownMenuForTownDataChange(DockingTarget);
                }
            }
        }
    }

    /// <summary>
    /// Sets the fleet speed to the slowest ship's speed. Sail damage scales speed linearly from the
    /// configured minimum up to 1. Example: 30 of 60 sails with minimum 0.2 gives 0.5 * 0.8 + 0.2 =
    /// 0.6; with speed 10 and global multiplier 1.5 that is 9. The flagship captain's Efficient or
    /// Sluggish trait then scales the result.
    /// </summary>
    public void RecalculateSpeed()
    {
        // Starting value for the minimum search; with no ships it stays 1000 before the trait
        // multiplier.
        _lowestSpeed = 1000;
        foreach (Ship ship in shipList)
        {
            float speedMultiplier = (float)ship.shipData.sails / ship.shipData.maxSails;
            speedMultiplier *= (1 - GameController.instance.generalConfig.minSailDamageSpeedMultiplier);
            speedMultiplier += GameController.instance.generalConfig.minSailDamageSpeedMultiplier;

            float newSpeed = ship.shipData.speed * speedMultiplier * GameController.instance.generalConfig.speedMultiplier;
            if (newSpeed < _lowestSpeed)
            {
                _lowestSpeed = newSpeed;
            }

            // A ship at 75% speed factor or below triggers the sail damage hint.
            if (speedMultiplier <= 0.75f)
            {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintSailDamage, HintWindow.HintWindowPosition.left);
            }
        }
        if (FlagShip.Captain.HasTrait(Trait.Efficient))
        {
            _lowestSpeed *= GameController.instance.familyConfig.efficientMultiplier;
        }
        else if (FlagShip.Captain.HasTrait(Trait.Sluggish))
        {
            _lowestSpeed *= GameController.instance.familyConfig.sluggishMultiplier;
        }

        if (navAgent != null)
        {
            navAgent.speed = _lowestSpeed;
        }
        foreach (Ship ship in shipList)
        {
            if (ship.navAgent != null)
            {
                ship.navAgent.speed = _lowestSpeed;
            }
        }
    }

    private string oldDestination = "";

    /// <summary>
    /// Takes a ship out of the convoy. The ship carries its proportional share of supplies, capped
    /// by the total and by its own space: 100 of 400 space with 200 supplies takes 50. A new
    /// flagship is chosen if needed, speed and formation are recomputed, and an emptied convoy
    /// recalls the last captain and destroys itself.
    /// </summary>
    public void RemoveShip(Ship ship)
    {
        // The share is computed before the ship leaves, while TotalSupplySpace still includes it.
        ship.shareOfSupplies = ship.shipData.supplySpace / (float)TotalSupplySpace * suppliesTotal;
        if (ship.shareOfSupplies > suppliesTotal)
        {
            ship.shareOfSupplies = suppliesTotal;
        }
        if (ship.shareOfSupplies > ship.shipData.supplySpace)
        {
            ship.shareOfSupplies = ship.shipData.supplySpace;
        }
        suppliesTotal -= ship.shareOfSupplies;
        shipList.Remove(ship);

        if (FlagShip == ship || flagShip == null)
        {
            if (shipList.Count > 0)
            {
                FlagShip = shipList[0];
                FlagShip.navAgent.enabled = false;
                FlagShip.navigator = null;
            }
        }

        RecalculateSpeed();

        UpdateNavMeshAgents();

        if (isSelected)
        {
            GameController.instance.ui.UpdateSelectedConvoy();
        }

        if (docked)
        {
            dockingTarget.CastOff(ship);
        }

        if (shipList.Count == 0)
        {
            ship.Captain.RecallFromJob(false);
            UnityEngine.Object.Destroy(gameObject);
        }

        if (ShipMenu.instance != null && ShipMenu.instance.SelectedShip == ship)
        {
            ShipMenu.instance.CloseWindow();
        }

        CalculateAttackValue();
    }

    /// <summary>
    /// Sets each ship's shareOfSupplies to its proportional part of suppliesTotal, capped by the
    /// total and by the ship's space; suppliesTotal itself is unchanged.
    /// </summary>
    public void DistributeSupplies()
    {
        foreach (Ship ship in shipList)
        {
            ship.shareOfSupplies = ship.shipData.supplySpace / (float)TotalSupplySpace * suppliesTotal;
            if (ship.shareOfSupplies > suppliesTotal)
            {
                ship.shareOfSupplies = suppliesTotal;
            }
            if (ship.shareOfSupplies > ship.shipData.supplySpace)
            {
                ship.shareOfSupplies = ship.shipData.supplySpace;
            }
        }
    }

    /// <summary>
    /// Maps the owner's faction to its sail emblem slot; unknown factions get no emblem.
    /// </summary>
    private Texture2D GetFactionEmblem()
    {
        Texture2D emblem;
        switch (owner.Data.Faction)
        {
            case factions.danmark:
                emblem = sailFactionEmblems[4];
                break;
            case factions.england:
                emblem = sailFactionEmblems[1];
                break;
            case factions.france:
                emblem = sailFactionEmblems[2];
                break;
            case factions.hanse:
                emblem = sailFactionEmblems[0];
                break;
            case factions.netherland:
                emblem = sailFactionEmblems[3];
                break;
            case factions.spain:
                emblem = sailFactionEmblems[5];
                break;
            case factions.pirates:
                emblem = sailFactionEmblems[6];
                break;
            default:
                emblem = null;
                break;
        }
        return emblem;
    }

    private Texture2D GetSailTextures()
    {
        if (owner.Data.Faction == factions.pirates)
        {
            return sailTextPirate;
        }
        return sailTextNomal;
    }

    public void InitConvoyEmblem()
    {
        if (singleShip != null)
        {
            singleShip.GetComponent<ShipSimple>().SetFactioEmblems(GetFactionEmblem(), GetSailTextures());
        }
    }

    public float AttackValue
    {
        get
        {
            return attackValue;
        }
    }

    private void CalculateAttackValue()
    {
        float value = 0;
        foreach (Ship shipInConvoy in shipList)
        {
            value += shipInConvoy.shipData.cannons * shipInConvoy.shipData.attack;
        }
        attackValue = value;
    }

    /// <summary>
    /// The setter stores the value every time but refreshes the crest tooltip and the aggro range
    /// object only when the value changes.
    /// </summary>
    public bool Aggressive
    {
        get
        {
            return aggressive;
        }
        set
        {
            aggressive = value;
            if (aggressive != oldAggressive)//optimization
            {
                oldAggressive = aggressive;
                RefreshCrestTooltip();
                if (aggressive)
                {
                    if (aggrorangeObject != null)
                    {
                        aggrorangeObject.SetActive(true);
                    }
                }
                else
                {
                    if (aggrorangeObject != null)
                    {
                        aggrorangeObject.SetActive(false);
                    }
                }
            }
        }
    }

    public delegate void ArriveDel(Convoy convoy);
    public delegate void BattleDel(Convoy convoy);
    public delegate void DockDel(Convoy convoy, Town town);
}
