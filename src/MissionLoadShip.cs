/*
 * Tutorial step asking the player to load salt onto their first ship. Initialize finds the salt
 * good id, adds stock to the market of the town named id_name_luebeck, and lights the market tab
 * and that town's crest. The handler then watches storage changes until the first ship of the
 * first convoy holds enough, clearing both highlights. Loading re-applies them from accomplished.
 */
using UnityEngine;
using System.Collections.Generic;  
using System.Linq;

public class MissionLoadShip : Mission
{
    private int targetAmount;
    private int currentAmount;
    string goodName;
    goodId goodID;
    Convoy playerShip;
    Town _targetTown;

    public MissionLoadShip()
        : base()
    {
    }

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial8_title");
    }

    /// <summary>
    /// Must run before events arrive, since goodID, _targetTown and playerShip are only assigned
    /// here.
    /// </summary>
    public void Initialize()
    {
        targetAmount = 50;
        currentAmount = 0;
        goodName = "salt";
        // Matches on the good's name id; if nothing matches, goodID keeps its default value.
        foreach (KeyValuePair<goodId,Good> kvp in GameController.instance.mBaseGoods)
        {
            if(kvp.Value.mGoodNameID == goodName)
            {
                goodID = kvp.Key;
                break;
            }
        }

        GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabMarket, true);
        List<Town> Towns = TownManager.instance.townIDs.Values.ToList();
        foreach (Town town in Towns)
        {
            if (town.name == "id_name_luebeck")
            {
                _targetTown = town;
                // Adds 350 units to the town's stock so the market can supply the 50-unit target.
                _targetTown.market.stocklist[goodID].count += 350;
                _targetTown.townCrest.SetHighlight(true);
                break;
            }
        }

        playerShip = GameController.instance.playerFleet[0];
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue("id_tut_tutorial8");
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        if (missionEvent.type == MissionEvent.EventType.ShipStorageChanged)
        {
            MissionEventShipStorageChanged ev = (MissionEventShipStorageChanged)missionEvent;
            if (ev.info.id == goodID)
            {
                // Reads the count actually held rather than summing event amounts: loading 30 then
                // 25 gives 55 and completes, while unloading lowers the value again.
                currentAmount = playerShip.shipList[0].storage.storageRoom[goodID].count;
                if (currentAmount >= targetAmount)
                {
                    _targetTown.townCrest.SetHighlight(false);
                    GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabMarket, false);
                    accomplished = true;
                }
            }
        }
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        if (!serializer.IsWriting())
        {
            // Dereferences _targetTown, so it must be set when a saved mission is read back.
            _targetTown.townCrest.SetHighlight(accomplished != true);
            GameController.instance.ui.townMenuController.SetHighlight(TownMenuController.TownMenuHighlightSpots.TabMarket, accomplished != true);
        }
    }
}
