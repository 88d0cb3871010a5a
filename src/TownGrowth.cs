/// <summary>
/// Population trend of a town, shown by the town crest and menu icons.
/// </summary>
public enum TownGrowth
{
    Growing,
    Shrinking,
    Stable
}
