/// <summary>
/// What can harm a good in storage. perish_wettish and break_heat combine two weaknesses; none is
/// 0, so a good without the key has none.
/// </summary>
public enum goodWeakness
{
    none = 0,
    breakable,
    perishable,
    wettish,
    heatsensitiv,
    perish_wettish,
    break_heat
}
