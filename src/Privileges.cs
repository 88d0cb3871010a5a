/// <summary>
/// What a market grants the traders of one faction. A faction without an entry gets the
/// defaults, so the berthage fee is charged.
/// </summary>
[System.Serializable]
public class Privileges
{
    public factions fraction;
    public bool BerthageFree;
}
