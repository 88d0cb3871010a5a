using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Starts, tracks and ends the town events (plague and fire) and keeps the per-town countdown
/// until a fire can break out. All of its state is in the helper, so a loaded helper replaces it.
/// </summary>
public class EventController : MonoBehaviour
{
    public enum EventType
    {
        ET_PLAGUE,
        ET_FIRE
    }

    public static EventController instance;

    public EventControllerSerializationHelper helper = new EventControllerSerializationHelper();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Needs the general config and the placed towns; every town starts its own fire countdown.
    /// </summary>
    public void Init()
    {
        helper.monthsUntilFire.Clear();
        foreach (Town town in TownManager.instance.townIDs.Values)
        {
            helper.monthsUntilFire[town.townID] = GetNewMonthsUntilFire();
        }
    }

    /// <summary>
    /// causedByShip is set when a docking convoy carried the plague in. Like council actions, no
    /// event starts while GameController prevents events (presimulation, tutorial).
    /// </summary>
    public void StartEvent(SerializableMonoBehaviour owner, EventType type, bool causedByShip = false)
    {
        if (GameController.instance.preventEvents)
        {
            return;
        }

        EventBase newEvent;
        if (type == EventType.ET_FIRE)
        {
            newEvent = new FireEvent(owner);
            // The next fire in this town can only come after a new countdown.
            helper.monthsUntilFire[owner.GetComponent<Town>().townID] = GetNewMonthsUntilFire();
        }
        else
        {
            newEvent = new PlagueEvent(owner, causedByShip);
        }

        // Random.Range with ints excludes the maximum, so +1 makes it reachable.
        newEvent.TimeData.CurrentDuration = UnityEngine.Random.Range(newEvent.TimeData.MinDuration, newEvent.TimeData.MaxDuration + 1);

        helper.runningEvents.Add(newEvent);
        newEvent.StartEvent();
        StartCoroutine(newEvent.UpdateEventVisuals());
    }

    /// <summary>
    /// Clears the event visuals of the owner's hexes; another event still running there spreads
    /// its visuals again.
    /// </summary>
    public void EndEvent(SerializableMonoBehaviour owner, EventBase ev)
    {
        helper.runningEvents.Remove(ev);
        ev.EndEvent();

        TownHexes hexes = owner.GetComponent<TownHexes>();
        foreach (HexZoom hexZoom in hexes.instantiatedHexdata.Values)
        {
            hexZoom.EndEventVisual();
        }

        foreach (EventBase runningEvent in helper.runningEvents)
        {
            if (runningEvent.Owner == owner)
            {
                StartCoroutine(runningEvent.UpdateEventVisuals());
            }
        }
    }

    public bool IsEventRunning(SerializableMonoBehaviour owner, EventType type)
    {
        foreach (EventBase runningEvent in helper.runningEvents)
        {
            if (runningEvent.Owner == owner && runningEvent.GetEventType() == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if any event runs for the owner.
    /// </summary>
    public bool IsEventRunning(SerializableMonoBehaviour owner)
    {
        foreach (EventBase runningEvent in helper.runningEvents)
        {
            if (runningEvent.Owner == owner)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if an event of this type runs anywhere.
    /// </summary>
    public bool IsEventRunning(EventType type)
    {
        foreach (EventBase runningEvent in helper.runningEvents)
        {
            if (runningEvent.GetEventType() == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each owner appears once, even with several events of the type.
    /// </summary>
    public List<SerializableMonoBehaviour> GetObjectsWithEvent(EventType type)
    {
        List<SerializableMonoBehaviour> owners = new List<SerializableMonoBehaviour>();
        foreach (EventBase runningEvent in helper.runningEvents)
        {
            if (runningEvent.GetEventType() == type && !owners.Contains(runningEvent.Owner))
            {
                owners.Add(runningEvent.Owner);
            }
        }
        return owners;
    }

    public void DecreaseMonthsUntilFire(Town town)
    {
        helper.monthsUntilFire[town.townID] = GetMonthsUntilFire(town) - 1;
    }

    /// <summary>
    /// Zero or less means a fire may break out. Towns placed after Init (oversea towns) get their
    /// countdown on first use.
    /// </summary>
    public int GetMonthsUntilFire(Town town)
    {
        int months;
        if (!helper.monthsUntilFire.TryGetValue(town.townID, out months))
        {
            months = GetNewMonthsUntilFire();
            helper.monthsUntilFire[town.townID] = months;
        }
        return months;
    }

    private int GetNewMonthsUntilFire()
    {
        return UnityEngine.Random.Range(GameController.instance.generalConfig.fireMonthsMin, GameController.instance.generalConfig.fireMonthsMax + 1);
    }
}
