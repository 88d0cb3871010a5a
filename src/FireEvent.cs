using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fire in a town. It burns for one month and takes fireLossPopulationFactor of the population
/// when the month ends. While it burns the town menu locks market and council, the townspeople
/// stay inside and no other fire is rolled there.
/// </summary>
public class FireEvent : EventBase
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

        MessageData data = new MessageData();
        data.titleKey = "id_message_event_townfire_title";
        data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name);
        data.descriptionKey = "id_message_event_townfire";
        data.location = new MessageLocation(town);
        data.messageType = MessageDataType.disasters;

        LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
        dictionaryHelper.AddKeyForString(data.locationName, 0);
        data.replacedValues = dictionaryHelper.KeyValues;

        MessageSystem.instance.AddMessage(data);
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

    /// <summary>
    /// The loss is taken before the duration counts down, so the last month burns too. Example:
    /// factor 0.1 and 4000 people cost 400.
    /// </summary>
    public override void OnNextMonth()
    {
        if (isRunning)
        {
            Town town = Owner.GetComponent<Town>();
            town.townSimulation.ChangePopulation(-Mathf.RoundToInt(town.market.population * GameController.instance.generalConfig.fireLossPopulationFactor));
        }
        base.OnNextMonth();
    }

    /// <summary>
    /// The fire spreads to one more hex every SecondsToSpreadOneUnit game seconds.
    /// </summary>
    public override IEnumerator UpdateEventVisuals()
    {
        // Copied, because the town may gain or lose hexes while the fire spreads.
        List<HexZoom> hexZooms = new List<HexZoom>(Owner.GetComponent<TownHexes>().instantiatedHexdata.Values);
        foreach (HexZoom hexZoom in hexZooms)
        {
            if (!isRunning)
            {
                yield break;
            }
            if (hexZoom != null)
            {
                hexZoom.SetEventVisual(currentPrefabName);
            }
            yield return new WaitForSeconds(TimeData.SecondsToSpreadOneUnit);
        }
    }

    /// <summary>
    /// The visuals are spread again after loading, since coroutines are not saved.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting() && isRunning)
        {
            EventController.instance.StartCoroutine(UpdateEventVisuals());
        }
    }
}
