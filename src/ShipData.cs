/// <summary>
/// Values of one ship, loaded per type from shipTypes.json. A struct on purpose: every ship gets
/// its own copy of the type's template and changes hull, sails, moral and cannons on that copy.
/// </summary>
[System.Serializable]
public struct ShipData
{
    public ShipType type;
    public BattleShipType battleShipType;
    public AmmoType ammoType;
    public int price;

    public int hull;
    public int maxHull;
    public int sails;
    public int maxSails;
    public int moral;
    public int maxMoral;
    public int soldiers;
    public int cannons;
    public int maxCannons;
    public float attack;
    public float speed;

    public int supplySpace;
    public float numSupplyNeededPerDay;
    public int maxStorageWeight;
    public int maxStorageVolume;

    public int pricePerCannon;
    public float repairPricePerHullPoint;
    public float repairPricePerSailsPoint;
}
