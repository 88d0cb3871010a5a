using System;

/// <summary>
/// Pairs a faction with its standing in Diplomacy's list. The StandingData object is the one the
/// standings dictionary holds, not a copy.
/// </summary>
[Serializable]
public class StandingDataHelper
{
    public factions Faction;
    public StandingData StandingData;
}
