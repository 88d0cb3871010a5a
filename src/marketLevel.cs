/// <summary>
/// Size of a town's market. The value is also the highest goodQuality index the market trades
/// and the index into GameController.townLevel and generalConfig.monthyMayorPayment, so the
/// order must stay outpost, colony, town, bigtown.
/// </summary>
public enum marketLevel
{
    outpost = 0,
    colony = 1,
    town = 2,
    bigtown = 3
}
