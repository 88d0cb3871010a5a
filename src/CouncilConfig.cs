using System;

/// <summary>
/// Council settings, read from the third block of CouncilData.json. The field names are the JSON
/// keys.
/// </summary>
[Serializable]
public class CouncilConfig
{
    /// <summary>
    /// Months that must pass after a mayor election before the next one.
    /// </summary>
    public int periodBetweenElections;

    public minMaxInt familyReputation;

    // Standing changes
    public float marryPersonSameFaction;
    public float marryPersonDiplomaticFaction;
    public float marryPersonWarFaction;
    public float marryPersonTradeFaction;
    public float marryPersonElectionGame;
    public float useDiplomaticPoints;
    public float useBribery;
    public float donateToTheClergy;

    // Costs of winning over a member in the mayor election: diplomacy points, dowry, bribe
    public int pointsNoneCouncilman;
    public int pointsOtherLoyalCouncilman;
    public int pointsOtherDiplomat;
    public int pointsNoneOldMayor;
    public int pointsOtherLoyalMayor;

    public float dowryOtherDiplomat;
    public float dowryNoneCouncilman;
    public float dowryOtherLoyalCouncilman;
    public float dowryNoneOldMayor;

    public float briberyOtherDiplomat;
    public float briberyChurchRepresentative;
    public float briberyNoneOldMayor;
    public float briberyOtherLoyalMayor;
    public float briberyNoneCouncilman;
    public float briberyOtherLoyalCouncilman;

    /// <summary>
    /// Upper bound (exclusive) of the random amount an AI candidate adds to a bribe.
    /// </summary>
    public int randomBriberyOffsetMax;
}
