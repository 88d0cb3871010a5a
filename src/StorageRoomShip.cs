/*
 * A hold bound to one ship. After the base store or removal it rebuilds the ship menu, and each
 * single store also raises a storage-changed mission event with the ship and the batch. The base
 * list overload of Store bypasses this override, so bulk stores do neither.
 */
using System.Collections.Generic;

public class StorageRoomShip : StorageRoom {
    private Ship ship;

    #region Constructors

    public StorageRoomShip() {
    }

    public StorageRoomShip(Ship _ship, int _maxWeight, int _maxVolume, PlayerTrader owner)
        : base(_maxWeight, _maxVolume, owner) {
        ship = _ship;
    }

    #endregion

    public Ship GetShip() {
        return ship;
    }

    public override void Store(TradeInformation info) {
        base.Store(info);
        GameController.instance.ui.shipMenu.UpdateWindow();
        // fulfilled if something is stored on a ship
        MissionManager.instance.OnMissionEvent(new MissionEventShipStorageChanged(ship, info));
    }

    public override List<TradeInformation> Remove(List<TradeInformation> tradeInformations, ref int totalCount) {
        List<TradeInformation> result = base.Remove(tradeInformations, ref totalCount);
        GameController.instance.ui.shipMenu.UpdateWindow();
        return result;
    }
}
