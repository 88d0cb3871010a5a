/// <summary>
/// The values are fixed: the strategy buttons map button i to value i + 1, the icon and
/// localization arrays are indexed by value - 1, and the AI picks from 1 to 4 with Flee (5) as the
/// fallback.
/// </summary>
public enum BattleStrategy
{
    None = 0,
    MaximumDamage = 1,
    EnterFreighters = 2,
    Protection = 3,
    Regroup = 4,
    Flee = 5
}
