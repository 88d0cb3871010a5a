using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// Runs the ship battles. A battle of the player is offered as a decision message: fought on the
/// battle board (ManualBattle) or resolved by the state machine (SkipBattle). Only one player
/// battle is offered or fought at a time, later ones wait in a queue. Battles between two AI sides
/// are resolved at once, a step per frame. A convoy in a battle is not put into a second one.
/// </summary>
public class BattleManager : MonoBehaviour
{
    public static BattleManager instance;

    //Own serialization helper
    private BattleManagerSerializationHelper serializationHelper = new BattleManagerSerializationHelper();

    private bool manualBattleRestoredFromSave;

    private void Awake()
    {
        instance = this;

        serializationHelper.skippedBattles = new List<BattleStateMachine>();
        serializationHelper.finishedBattles = new List<BattleStateMachine>();
        serializationHelper.pendingBattles = new Queue<BattleInfo>();
    }

    /// <summary>
    /// Resolved battles advance one state per frame, paused or not. Battles that ended are removed
    /// first, so an ended one is not stepped again.
    /// </summary>
    private void Update()
    {
        foreach (BattleStateMachine finished in serializationHelper.finishedBattles)
        {
            serializationHelper.skippedBattles.Remove(finished);
        }
        serializationHelper.finishedBattles.Clear();

        // Copied, because a battle that ends during its step reports back to EndBattle.
        List<BattleStateMachine> battles = new List<BattleStateMachine>(serializationHelper.skippedBattles);
        foreach (BattleStateMachine battle in battles)
        {
            battle.ProcessBattleTurnSkip();
        }
    }

    /// <summary>
    /// Both convoys keep their arrival handler aside until the battle is over; the state machine
    /// puts it back in its EndBattle.
    /// </summary>
    public void InitBattle(Convoy attacker, Convoy defender)
    {
        // The attacker clears its own battle state when this returns; a free defender goes on.
        bool defenderInBattle = IsInBattle(defender);
        if (defenderInBattle || IsInBattle(attacker))
        {
            if (!defenderInBattle)
            {
                ReleaseConvoy(defender);
            }
            return;
        }

        BattleInfo info = new BattleInfo(attacker, defender);

        attacker.arriveHandlerBackup = attacker.arriveHandler;
        attacker.arriveHandler = null;
        defender.arriveHandlerBackup = defender.arriveHandler;
        defender.arriveHandler = null;

        if (info.IsPlayerBattle)
        {
            if (serializationHelper.pendingPlayerBattle != null || serializationHelper.manualBattle != null)
            {
                serializationHelper.pendingBattles.Enqueue(info);
            }
            else
            {
                OfferPlayerBattle(info);
            }
        }
        else
        {
            // skip stays null: neither side is played by the player.
            StartResolvedBattle(info);
        }
    }

    /// <summary>
    /// The player chose to fight: the battle scene is loaded and the state machine runs on its
    /// board. The game stays paused until the result window is confirmed.
    /// </summary>
    public void ManualBattle()
    {
        BattleInfo info = serializationHelper.pendingPlayerBattle;
        serializationHelper.pendingPlayerBattle = null;
        info.skip = false;

        StatusBar.instance.PauseAndPushSpeed();
        MissionManager.instance.OnMissionEvent(new MissionEventStartBattle(true));

        serializationHelper.manualBattle = new BattleStateMachine(info);
        manualBattleRestoredFromSave = false;
        LoadBattleScene();
    }

    /// <summary>
    /// The player chose to let the battle be resolved. The game stays paused until the result
    /// window is confirmed.
    /// </summary>
    public void SkipBattle()
    {
        BattleInfo info = serializationHelper.pendingPlayerBattle;
        serializationHelper.pendingPlayerBattle = null;
        info.skip = true;

        StatusBar.instance.PauseAndPushSpeed();
        MissionManager.instance.OnMissionEvent(new MissionEventStartBattle(false));

        StartResolvedBattle(info);
    }

    /// <summary>
    /// Called when the result of a battle is final: by the state machine for AI battles, by the
    /// result window for battles of the player.
    /// </summary>
    public void EndBattle(BattleInfo info, BattleStateMachine stateMachine)
    {
        stateMachine.EndBattle();

        if (stateMachine == serializationHelper.manualBattle)
        {
            serializationHelper.manualBattle = null;
            ApplicationManager.instance.UnloadScene(Scenes.BattleScene);
        }
        else
        {
            serializationHelper.finishedBattles.Add(stateMachine);
        }

        ReleaseConvoy(info.attacker);
        ReleaseConvoy(info.defender);

        if (info.IsPlayerBattle)
        {
            OfferNextPlayerBattle();
        }
    }

    /// <summary>
    /// Serializes both ways, so the helper may be replaced by the loaded one. A manual battle that
    /// was running is put on its board again.
    /// </summary>
    public void Serialize(Serializer serializer)
    {
        SerializableNoMonoBehaviour nonMonoObject = serializationHelper;
        serializer.SerializeNonMonoObject(ref nonMonoObject);
        serializationHelper = (BattleManagerSerializationHelper)nonMonoObject;

        if (!serializer.IsWriting() && serializationHelper.manualBattle != null)
        {
            manualBattleRestoredFromSave = true;
            LoadBattleScene();
        }
    }

    private void OfferPlayerBattle(BattleInfo info)
    {
        serializationHelper.pendingPlayerBattle = info;
        info.ShowUIMessage(new MessageCallbackManualBattle(), new MessageCallbackSkipBattle());
    }

    /// <summary>
    /// A waiting battle whose convoys have lost all ships in the meantime is dropped.
    /// </summary>
    private void OfferNextPlayerBattle()
    {
        while (serializationHelper.pendingBattles.Count > 0)
        {
            BattleInfo next = serializationHelper.pendingBattles.Dequeue();
            if (HasShips(next.attacker) && HasShips(next.defender))
            {
                OfferPlayerBattle(next);
                return;
            }

            RestoreArriveHandler(next.attacker);
            ReleaseConvoy(next.attacker);
            RestoreArriveHandler(next.defender);
            ReleaseConvoy(next.defender);
        }
    }

    private void StartResolvedBattle(BattleInfo info)
    {
        BattleStateMachine stateMachine = new BattleStateMachine(info);
        stateMachine.StartBattle();
        serializationHelper.skippedBattles.Add(stateMachine);
    }

    private void LoadBattleScene()
    {
        ApplicationManager.instance.OnBattleSceneLoaded += OnBattleSceneLoaded;
        ApplicationManager.instance.OnBattleSceneUnloaded += OnBattleSceneUnloaded;
        ApplicationManager.instance.LoadScene(Scenes.BattleScene);
    }

    /// <summary>
    /// Runs before the Start of the scene objects, so the board already knows the state machine
    /// when it hands it to the battle UI.
    /// </summary>
    private void OnBattleSceneLoaded(Scene scene)
    {
        ApplicationManager.instance.OnBattleSceneLoaded -= OnBattleSceneLoaded;

        BattleStateMachine stateMachine = serializationHelper.manualBattle;
        if (manualBattleRestoredFromSave)
        {
            stateMachine.InitAfterLoad();
        }
        else
        {
            stateMachine.StartBattle();
        }

        CameraManager.CurrentCamera = FindObjectOfType<BoardController>().battleCamera;
        GameController.instance.SwitchToLocation(GameLocation.ShipBattle);
        StartCoroutine(stateMachine.ProcessBattleTurn());
    }

    /// <summary>
    /// Back to the world map. Loading a game clears this handler before it unloads the battle.
    /// </summary>
    private void OnBattleSceneUnloaded(Scene scene)
    {
        ApplicationManager.instance.OnBattleSceneUnloaded -= OnBattleSceneUnloaded;

        CameraManager.CurrentCamera = null;
        GameController.instance.SwitchToLocation(GameLocation.Worldmap);
    }

    /// <summary>
    /// Clearing the battle target ends the convoy's battle state and resumes its trade route.
    /// Convoys without ships are left alone.
    /// </summary>
    private void ReleaseConvoy(Convoy convoy)
    {
        if (HasShips(convoy))
        {
            convoy.BattleTarget = null;
        }
    }

    private void RestoreArriveHandler(Convoy convoy)
    {
        if (convoy != null)
        {
            convoy.arriveHandler = convoy.arriveHandlerBackup;
            convoy.arriveHandlerBackup = null;
        }
    }

    /// <summary>
    /// Whether the convoy is in a battle that has not ended: offered, waiting, on the board or
    /// being resolved.
    /// </summary>
    private bool IsInBattle(Convoy convoy)
    {
        List<BattleInfo> battles = new List<BattleInfo>(serializationHelper.pendingBattles);
        battles.Add(serializationHelper.pendingPlayerBattle);
        if (serializationHelper.manualBattle != null)
        {
            battles.Add(serializationHelper.manualBattle.battleInfo);
        }
        foreach (BattleStateMachine battle in serializationHelper.skippedBattles)
        {
            if (!serializationHelper.finishedBattles.Contains(battle))
            {
                battles.Add(battle.battleInfo);
            }
        }
        return battles.Exists(info => info != null && (info.attacker == convoy || info.defender == convoy));
    }

    private bool HasShips(Convoy convoy)
    {
        return convoy != null && convoy.shipList.Count > 0;
    }
}
