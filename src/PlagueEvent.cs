using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The plague in a town. It lasts plagueDurationTownMin to plagueDurationTownMax months and takes
/// plagueLossPopulationFactor of the population every month. The town asks for medicine with a
/// plague quest; delivering it ends the plague at once. Docking convoys may catch it (Town.Dock).
/// </summary>
public class PlagueEvent : TownEvent
{
    /// <summary>
    /// Set when a docking convoy brought the plague into the town.
    /// </summary>
    public bool causedByShip;

    public Quest medicineQuest;

    /// <summary>
    /// Used when a save game recreates the event; the members are restored afterwards.
    /// </summary>
    public PlagueEvent()
        : base(null)
    {
    }

    public PlagueEvent(SerializableMonoBehaviour owner_, bool causedByShip_)
        : base(owner_)
    {
        causedByShip = causedByShip_;
        currentPrefabName = TownManager.instance.plaguePrefabName;
        TimeData.MinDuration = GameController.instance.generalConfig.plagueDurationTownMin;
        TimeData.MaxDuration = GameController.instance.generalConfig.plagueDurationTownMax;
    }

    public override EventController.EventType GetEventType()
    {
        return EventController.EventType.ET_PLAGUE;
    }

    public override void StartEvent()
    {
        base.StartEvent();

        Town town = Owner.GetComponent<Town>();
        town.townSimulation.ambience.PlayPlaqueSound();

        // The quest comes from the Plague prototypes of the quest list. It is mandatory, so it
        // pushes out the oldest quest of a full town, and it stays as long as the plague does.
        medicineQuest = GameController.instance.questManager.CreateQuest(QuestPrototype.QuestType.Plague, town);
        if (medicineQuest != null)
        {
            medicineQuest.durationInMonths = -1;
            medicineQuest.completedCallback = OnMedicineDelivered;
            town.AddQuest(medicineQuest, true);
        }

        SendDisasterMessage(town, "id_message_event_plague_title", causedByShip ? "id_message_event_plague_ship" : "id_message_event_plague");
    }

    public override void EndEvent()
    {
        base.EndEvent();

        Town town = Owner.GetComponent<Town>();
        town.RemoveAllQuestsOfType(QuestPrototype.QuestType.Plague);
        GameController.instance.ui.CheckTownMenuForTownDataChange(town);

        // The controller has already dropped this event, so only another running event keeps its
        // sound.
        if (!EventController.instance.IsEventRunning(Owner))
        {
            town.townSimulation.ambience.PlayDefaultSound();
        }
    }

    /// <summary>
    /// Delegates are not saved: after loading the quest is tied to the plague again.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting() && isRunning)
        {
            if (medicineQuest != null)
            {
                medicineQuest.completedCallback = OnMedicineDelivered;
            }
        }
    }

    protected override float LossPopulationFactor
    {
        get { return GameController.instance.generalConfig.plagueLossPopulationFactor; }
    }
}
