/*
 * A hold bound to one town. After the base store or removal it asks the UI to check the town menu
 * for a change in this town's data. Bulk stores through the base list overload skip that check.
 */
using System.Collections.Generic;

public class StorageRoomTown : StorageRoom {
    private Town town;

    #region Constructors

    public StorageRoomTown() {
    }

    public StorageRoomTown(Town _town, int _maxWeight, int _maxVolume, PlayerTrader owner)
        : base(_maxWeight, _maxVolume, owner) {
        town = _town;
    }

    #endregion

    public Town GetTown() {
        return town;
    }

    public override void Store(TradeInformation info) {
        base.Store(info);
        GameController.instance.ui.CheckTownMenuForTownDataChange(town);
    }

    public override List<TradeInformation> Remove(List<TradeInformation> tradeInformations, ref int totalCount) {
        List<TradeInformation> result = base.Remove(tradeInformations, ref totalCount);
        GameController.instance.ui.CheckTownMenuForTownDataChange(town);
        return result;
    }
}
