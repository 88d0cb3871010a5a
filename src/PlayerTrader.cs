/*
 * Keeps the money and per-convoy task queues of one trader, and defines the market entry a town
 * holds for a good. Tasks are queued per convoy with AddTask. On each month tick, hooked up in
 * Init or after loading, the first task of each convoy is started by pointing the convoy at its
 * next town. Money goes through a setter that rounds it and raises a mission event. For the
 * controlled player it also refreshes the town window and achievements, while other traders are
 * held at a minimum budget.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class MarketGood : SerializableNoMonoBehaviour
{
    public uint mGoodID;
    public float localBuyPrice;
    public float localSellPrice;
    public int count;
    /// <summary>
    /// Minus one until the constructor taking a good copies the base good's resistance.
    /// </summary>
    public int resistance = -1;

    public MarketGood()
    {

    }

    /// <summary>
    /// Both local prices start at the base good's price; the good must have an entry in mBaseGoods.
    /// </summary>
    public MarketGood(goodId _goodID, int _count)
    {
        mGoodID = (uint)_goodID;
        count = _count;
        localSellPrice = GameController.instance.mBaseGoods[(goodId)mGoodID].mBasePrice;
        localBuyPrice = GameController.instance.mBaseGoods[(goodId)mGoodID].mBasePrice;
        resistance = GameController.instance.mBaseGoods[(goodId)mGoodID].resistance;
    }
};

[System.Serializable]
public class PlayerTrader : SerializableMonoBehaviour
{
    /// <summary>
    /// Each convoy maps to a queue whose first element is the current task; a convoy keeps its key
    /// after its last task is removed, until RemoveAllTasks drops it.
    /// </summary>
    [System.NonSerialized]
    Dictionary<Convoy, List<AITask>> tasks = new Dictionary<Convoy, List<AITask>>();

    public bool showAnimations = false;
    public int numTradingRoutesCreated = 0;

    [System.NonSerialized]
    public System.Action<float> animationCallback;

    public TraderData Data = new TraderData();
    List<TradingRoute> tradingRoutes = new List<TradingRoute>();
    List<goodId> knownGoods = new List<goodId>();

    public List<TradingRoute> TradingRoutes
    {
        get { return tradingRoutes; }
        set { tradingRoutes = value; }
    }

    public List<goodId> KnownGoods
    {
        get { return knownGoods; }
        set { knownGoods = value; }
    }

    public float Money
    {
        get
        {
            return Data.Money;
        }

        set
        {

            // The callback gets the change, for example 80 when money goes from 120 to 200, and is
            // called only when the value differs.
            if (showAnimations && value != Data.Money)
            {
                animationCallback(value - Data.Money);
            }

            // Rounded to two decimals, so 1234.567 is stored as 1234.57; the achievement checks
            // below use the unrounded value.
            Data.Money = (float)System.Math.Round(value, 2);

            MissionManager.instance.OnMissionEvent(new MissionEventPlayerChangeMoney(true));

            if (this == GameController.instance.ControlledPlayer)
            {
                if (GameController.instance != null && GameController.instance.ui != null 
                    && GameController.instance.ui.townMenuController != null)
                {
                    GameController.instance.ui.townMenuController.UpdateWindow();
                }

                // The big threshold is checked first, so at most one of the two achievements is
                // set per change.
                if (value >= GameController.instance.generalConfig.minMoneyForBigMoneyAchievement)
                {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_OWN_MORE_THAN_XX_SILVER");
                }
                else if(value >= GameController.instance.generalConfig.minMoneyForSmallMoneyAchievement)
                {
                    Achievements.instance.SetAchievement("ACHIEVEMENT_OWN_MORE_THAN_X_SILVER");
                }
            }
            else
            {
                // Other traders never keep less than the configured minimum budget; the rounded
                // amount is replaced by it.
                if (Data.Money < GameController.instance.generalConfig.aiTradersMinimumBudget)
                {
                    Data.Money = GameController.instance.generalConfig.aiTradersMinimumBudget;
                }
            }
        }
    }

    public void Init(string id_, factions faction_, float money_)
    {
        // From here on OnNextCycle runs every month.
        GameController.instance.nextMonthHandler += OnNextCycle;

        Data.ID = id_;
        Data.Faction = faction_;
        Data.Money = money_;
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);

        // A loaded trader is not set up through Init, so the month handler is attached here, and
        // only when reading.
        if(!serializer.IsWriting())
        {
            GameController.instance.nextMonthHandler += OnNextCycle;
        }
    }

    /// <summary>
    /// Tries to start the first queued task of every convoy; StartTask skips one already
    /// processing.
    /// </summary>
    public void OnNextCycle()
    {
        foreach (KeyValuePair<Convoy, List<AITask>> taskKV in tasks)
        {
            StartNextTask(taskKV.Key);
        }
    }

    /// <summary>
    /// Appends to the convoy's queue, creating it on first use, so tasks run in the order they were
    /// added.
    /// </summary>
    public void AddTask(AITask task_, Convoy convoy_)
    {
        List<AITask> aiTasks;
        if(tasks.TryGetValue(convoy_, out aiTasks))
        {
            aiTasks.Add(task_);
        }
        else
        {
            aiTasks = new List<AITask>();
            aiTasks.Add(task_);
            tasks.Add(convoy_, aiTasks);
        }
    }

    public void RemoveTask(AITask task_, Convoy convoy_)
    {
        List<AITask> aiTasks;
        if (tasks.TryGetValue(convoy_, out aiTasks))
        {
            aiTasks.Remove(task_);
        }
    }

    public void RemoveAllTasks(Convoy convoy_)
    {
        if (tasks.ContainsKey(convoy_))
        {
            tasks.Remove(convoy_);
        }
    }

    public void StartNextTask(Convoy convoy_)
    {
        StartTask(convoy_, GetNextTask(convoy_));
    }

    /// <summary>
    /// A null task or one already processing is left untouched, so the monthly call does not
    /// restart a running task; starting sets the convoy's docking target and resets the cycle
    /// counter.
    /// </summary>
    void StartTask(Convoy convoy_, AITask task)
    {
        if (task != null && !task.IsProcessing)
        {
            convoy_.DockingTarget = task.NextTown;
            task.CyclesPassed = 0;
            task.IsProcessing = true;
        }
    }

    public AITask GetNextTask(Convoy convoy_)
    {
        List<AITask> aiTasks;
        if (tasks.TryGetValue(convoy_, out aiTasks))
        {
            return aiTasks != null && aiTasks.Count > 0 ? aiTasks[0] : null;
        }

        return null;
    }

    /// <summary>
    /// Returns the convoys whose queue is null or empty and adds the convoys that still have tasks
    /// to convoysNotWaiting.
    /// </summary>
    public List<Convoy> GetConvoysWaitingForNewTasks(ref List<Convoy> convoysNotWaiting)
    {
        List<Convoy> notWaitingConvoys = new List<Convoy>();
        foreach (KeyValuePair<Convoy, List<AITask>> kv in tasks)
        {
            if (kv.Value == null || kv.Value.Count == 0)
            {
                notWaitingConvoys.Add(kv.Key);
            }
            else
            {
                convoysNotWaiting.Add(kv.Key);
            }
        }

        return notWaitingConvoys;
    }

    /// <summary>
    /// True while any convoy has a key in the task map, even if its queue is empty.
    /// </summary>
    public bool HasConvoys
    {
        get
        {
            return !(tasks.Count == 0);
        }
    }

    /// <summary>
    /// Stops at the first task of any convoy that involves the good.
    /// </summary>
    public bool IsGoodSubjectOfAnyTask(goodId goodID)
    {
        foreach (KeyValuePair<Convoy, List<AITask>> kv in tasks)
        {
            foreach (AITask t in kv.Value)
            {
                if (t.IsGoodInTask(goodID))
                {
                    return true;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Data holder for a trader's identity, faction and money; PlayerTrader reads and writes Money
/// through it.
/// </summary>
[System.Serializable]
public class TraderData
{
    public string ID;
    public factions Faction;
    public float Money;
}
