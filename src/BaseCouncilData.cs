/*
 * Holds the data a council keeps, including faction, money, actions, strategy, session history and
 * diplomacy. FactionConsumption is a plain container of counters for goods a faction bought from
 * or sold to towns. Those counters are split into ban, high-custom and low-custom relevance, each
 * with a total, a per-key tally and a most-traded good.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BaseCouncilData : SerializableNoMonoBehaviour {

    public factions Faction;
    public float Money;

    /// <summary>
    /// [NonSerialized] keeps this field out of serializers that honour the attribute, so after
    /// loading it holds its default of 0.
    /// </summary>
    [NonSerialized]
    public int LastQuarterWithUpdate;
    public List<CCouncilAction> AllActions = new List<CCouncilAction>();
    public strategyType StrategyType;
    public List<CouncilSessionHistory> SessionHistory = new List<CouncilSessionHistory>();
    public Diplomacy CouncilDiplomacy;
}
    /// <summary>
    /// Three relevance buckets (ban, high custom, low custom) appear for each direction, so every
    /// bucket has a matching total, dictionary and most-traded field.
    /// </summary>
    class FactionConsumption
    {

        //Pelzbanzahl
        public int numTotalGoodsBoughtFromTownsRelevantForBan;
        public int numTotalGoodsBoughtFromTownsRelevantForHighCustom;
        public int numTotalGoodsBoughtFromTownsRelevantForLowCustom;
        public int numTotalGoodsSoldToTownsRelevantForBan;
        public int numTotalGoodsSoldToTownsRelevantForHighCustom;
        public int numTotalGoodsSoldToTownsRelevantForLowCustom;
        public factions faction = factions.none;
        /// <summary>
        /// The per-good tallies are keyed by uint rather than goodId.
        /// </summary>
        public Dictionary<uint, int> numberOfGoodsBoughtFromTownsRelevantForBan = new Dictionary<uint, int>();
        public Dictionary<uint, int> numberOfGoodsBoughtFromTownsRelevantForHighCustom = new Dictionary<uint, int>();
        public Dictionary<uint, int> numberOfGoodsBoughtFromTownsRelevantForLowCustom = new Dictionary<uint, int>();
        public Dictionary<uint, int> numberOfGoodsSoldToTownsRelevantForBan = new Dictionary<uint, int>();
        public Dictionary<uint, int> numberOfGoodsSoldToTownsRelevantForHighCustom = new Dictionary<uint, int>();
        public Dictionary<uint, int> numberOfGoodsSoldToTownsRelevantForLowCustom = new Dictionary<uint, int>();

        //Pelzbangood
        public goodId mostBoughtGoodFromTownsRelevantForBan = (goodId)(-1);
        public goodId mostBoughtGoodFromTownsRelevantForHighCustom = (goodId)(-1);
        public goodId mostBoughtGoodFromTownsRelevantForLowCustom = (goodId)(-1);
        public goodId mostSoldGoodToTownsRelevantForBan = (goodId)(-1);
        public goodId mostSoldGoodToTownsRelevantForHighCustom = (goodId)(-1);
        public goodId mostSoldGoodToTownsRelevantForLowCustom = (goodId)(-1);
    }
