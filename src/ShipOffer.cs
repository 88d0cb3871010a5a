/// <summary>
/// Serializable record of one ship for sale; the typed constructor copies its class and price from
/// the game's ship type table.
/// </summary>
[System.Serializable]
public class ShipOffer : SerializableNoMonoBehaviour
{
    public ShipType type;
    public BattleShipType battleShipType;
    public int price;

    public ShipOffer()
    {
    }

    public ShipOffer(ShipType _type)
    {
        type = _type;
        battleShipType = GameController.instance.mShipTypesList[type].battleShipType;
        price = GameController.instance.mShipTypesList[type].price;
    }
}
