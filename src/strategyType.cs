/// <summary>
/// Strategy named in a council's data (BaseCouncilData.StrategyType). Unknown names in the data
/// fall back to none.
/// </summary>
public enum strategyType
{
    none,
    trading
}
