using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fire in a town. It burns for one month and takes fireLossPopulationFactor of the population
/// when the month ends. While it burns the town menu locks market and council, the townspeople
/// stay inside and no other fire is rolled there.
/// </summary>
public class FireEvent : TownEvent
{
    private const int FIRE_DURATION_MONTHS = 1;

    /// <summary>
    /// Used when a save game recreates the event; the members are restored afterwards.
    /// </summary>
    public FireEvent()
        : base(null)
    {
    }

    public FireEvent(SerializableMonoBehaviour owner_)
        : base(owner_)
    {
        currentPrefabName = TownManager.instance.firePrefabName;
        TimeData.MinDuration = FIRE_DURATION_MONTHS;
        TimeData.MaxDuration = FIRE_DURATION_MONTHS;
    }

    public override EventController.EventType GetEventType()
    {
        return EventController.EventType.ET_FIRE;
    }

    public override void StartEvent()
    {
        base.StartEvent();

        Town town = Owner.GetComponent<Town>();
        town.townSimulation.ambience.PlayFireSound();

        SendDisasterMessage(town, "id_message_event_townfire_title", "id_message_event_townfire");
    }

    public override void EndEvent()
    {
        base.EndEvent();

        // The controller has already dropped this event, so only another running event keeps its
        // sound.
        if (!EventController.instance.IsEventRunning(Owner))
        {
            Owner.GetComponent<Town>().townSimulation.ambience.PlayDefaultSound();
        }
    }

    protected override float LossPopulationFactor
    {
        get { return GameController.instance.generalConfig.fireLossPopulationFactor; }
    }
}
