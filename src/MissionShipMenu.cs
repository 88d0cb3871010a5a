/*
 * Tutorial step that points the player at their ships by highlighting the first fleet convoy and
 * the status-bar convoy list, and completes when a convoy is selected. Init turns both on,
 * selection turns both off, and loading re-derives them from accomplished.
 */
using UnityEngine;

public class MissionShipMenu : Mission
{
    public MissionShipMenu()
        : base()
    {
    }

    public void Init()
    {
        GameController.instance.playerFleet[0].SetHighlight(true);
        GameController.instance.ui.statusBar.SetHighlightConvoyList(true);
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial6_title");
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial6");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        // Any SelectAConvoy event completes the step; which convoy was chosen is not checked.
        if (missionEvent.type == MissionEvent.EventType.SelectAConvoy)
        {
            GameController.instance.playerFleet[0].SetHighlight(false);
            GameController.instance.ui.statusBar.SetHighlightConvoyList(false);
            accomplished = true;
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // Indexes playerFleet[0], so the fleet must be non-empty when reading.
            GameController.instance.playerFleet[0].SetHighlight(accomplished != true);
            GameController.instance.ui.statusBar.SetHighlightConvoyList(accomplished != true);
        }
    }
}
