/*
 * Tutorial step that points the player at the harbour tab and completes when a ship is added to
 * the player fleet. Init lights the tab, opening the shipyard clears it, and the fleet event
 * highlights the first fleet entry and marks success. A transport event from the controlled player
 * separately sets byShip. After loading, the tab highlight is restored from accomplished.
 */
using UnityEngine;

public class MissionByTransporter : Mission
{
    private bool byShip = false;
    private bool hasShip = false;
    public MissionByTransporter()
        : base()
    {
    }

    public void Init()
    {
        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabHarbour, true);
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial5_title");
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial5");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.OpenShipyard)
        {
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabHarbour, false);
        }
        if (missionEvent.type == MissionEvent.EventType.playerByTransporter)
        {
            MissionEventPlayerByTransporter ev = (MissionEventPlayerByTransporter)missionEvent;
            // Only transports by the currently controlled player count; events from other traders
            // leave byShip unchanged.
            if(ev.trader == GameController.instance.ControlledPlayer)
            {
                byShip = true;
            }
        }
        if (missionEvent.type == MissionEvent.EventType.AddShipToPlayerFleet)
        {
            // Highlights index 0, so the fleet must hold at least one convoy when this event
            // arrives; the event itself is not inspected.
            GameController.instance.playerFleet[0].SetHighlight(true);
            hasShip = true;
            accomplished = true;
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // A pending step keeps the harbour tab lit after loading, a finished one clears it.
            if (!accomplished)
            {
                GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabHarbour, true);
            }
            else
            {
                GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabHarbour, false);
            }
        }
    }
}
