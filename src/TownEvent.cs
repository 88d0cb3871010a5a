using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An event that strikes a town (fire, plague): each month it costs LossPopulationFactor of the
/// population, and its visuals spread over the town's hexes.
/// </summary>
public abstract class TownEvent : EventBase
{
    protected TownEvent(SerializableMonoBehaviour owner_)
        : base(owner_)
    {
    }

    protected abstract float LossPopulationFactor { get; }

    /// <summary>
    /// The loss is taken before the duration counts down, so the last month counts too. Example:
    /// factor 0.1 and 4000 people cost 400.
    /// </summary>
    public override void OnNextMonth()
    {
        if (isRunning)
        {
            Town town = Owner.GetComponent<Town>();
            town.townSimulation.ChangePopulation(-Mathf.RoundToInt(town.market.population * LossPopulationFactor));
        }
        base.OnNextMonth();
    }

    /// <summary>
    /// The event spreads to one more hex every SecondsToSpreadOneUnit game seconds.
    /// </summary>
    public override IEnumerator UpdateEventVisuals()
    {
        // Copied, because the town may gain or lose hexes while the event spreads.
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
    /// Tells the player of the disaster in the town, with the town's name in the text.
    /// </summary>
    protected void SendDisasterMessage(Town town, string titleKey, string descriptionKey)
    {
        MessageData data = new MessageData();
        data.titleKey = titleKey;
        data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name);
        data.descriptionKey = descriptionKey;
        data.location = new MessageLocation(town);
        data.messageType = MessageDataType.disasters;

        LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
        dictionaryHelper.AddKeyForString(data.locationName, 0);
        data.replacedValues = dictionaryHelper.KeyValues;

        MessageSystem.instance.AddMessage(data);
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
