/// <summary>
/// Natural resource of a town; it selects the resource building and the icons.
/// </summary>
public enum fertility
{
    fish,
    forestry,
    crops,
    furs,
    mineraldeposits,
    longdistancetrade,
    stonesand,
    cattle,
    flaxfields,
    sheepflocks,
    vineyard,
    plantations
}
