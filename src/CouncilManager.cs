using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns the councils of the world: one FactionCouncil per faction from CouncilData.json, one
/// TownCouncil per placed town, the player's family and the AI families that sit in the faction
/// councils. Its state lives in the serialization helper, so a loaded helper replaces all of it.
/// </summary>
public class CouncilManager : MonoBehaviour
{
    /// <summary>
    /// FamilyDiplomacy gives a standing to exactly three families per faction council.
    /// </summary>
    private const int NUM_FAMILIES_PER_COUNCIL = 3;

    public static CouncilManager instance;

    [HideInInspector]
    public CouncilConfig councilConfig;

    /// <summary>
    /// Parent of the AI family objects; every child carries a FamilyAI and its StrategyTradingFamilyAI.
    /// </summary>
    public Transform AIPlayers;

    //Town council data from the json, used when a town is placed (oversea towns come later)
    private List<TownCouncilData> townCouncilDataList = new List<TownCouncilData>();

    //Own serialization helper
    private CouncilSerializationHelper _serializationHelper = new CouncilSerializationHelper();
    public CouncilSerializationHelper serializationHelper
    {
        get
        {
            return _serializationHelper;
        }
        set
        {
            _serializationHelper = value;
            // Loaded families are created under the scene content, so they are moved back below
            // AIPlayers where the monthly AI pass looks for them.
            foreach (FamilyAI family in _serializationHelper.councilFamilies)
            {
                family.transform.SetParent(AIPlayers);
            }
        }
    }

    public Dictionary<factions, FactionCouncil> FactionCouncils
    {
        get
        {
            return serializationHelper.factionCouncils;
        }
    }

    public Dictionary<string, TownCouncil> TownCouncils
    {
        get
        {
            return serializationHelper.townCouncils;
        }
    }

    public List<FamilyAI> CouncilFamilies
    {
        get
        {
            return serializationHelper.councilFamilies;
        }
    }

    /// <summary>
    /// Creates a FactionCouncil object per faction entry. The town entries are kept until their
    /// towns are placed.
    /// </summary>
    public void CreateCouncils(List<FactionCouncilData> factionCouncilsData, List<TownCouncilData> townCouncilsData)
    {
        townCouncilDataList = townCouncilsData;

        foreach (FactionCouncilData data in factionCouncilsData)
        {
            GameObject councilObject = new GameObject("FactionCouncil " + data.Faction);
            councilObject.transform.SetParent(transform);

            // Init builds the trade events and the diplomacy map before anything reads them.
            data.Init();

            FactionCouncil council = councilObject.AddComponent<FactionCouncil>();
            council.CouncilFactionData = data;

            StrategyTrading trading = councilObject.AddComponent<StrategyTrading>();
            trading.Initialize(council);

            FactionCouncils[data.Faction] = council;
        }
    }

    /// <summary>
    /// The town must already be registered in TownManager.townIDs, because TownCouncil.Init finds
    /// its town there. Every placed town needs an entry with its id in CouncilData.json.
    /// </summary>
    public void CreateTownCouncil(Town town)
    {
        TownCouncilData data = townCouncilDataList.Find(d => d.TownId == town.townID);
        data.CouncilDiplomacy.Init();

        TownCouncil council = town.gameObject.AddComponent<TownCouncil>();
        council.CouncilTownData = data;
        town.Council = council;
        council.Init();

        StrategyTrading trading = town.gameObject.AddComponent<StrategyTrading>();
        trading.Initialize(council);

        TownCouncils[town.townID] = council;
    }

    /// <summary>
    /// The mayor comes from the faction of the town council: the first family by standing that has
    /// a free adult, the player's family left out. If none has one, the leading family gets a new
    /// member, as TownCouncil does for an election. A town of no faction council gets a townsman.
    /// </summary>
    public void AssignMayorToTown(Town town)
    {
        factions faction = town.Council.GetFaction();
        Individual mayor = null;

        FactionCouncil council;
        if (FactionCouncils.TryGetValue(faction, out council))
        {
            List<KeyValuePair<Family, StandingData>> standings = council.CouncilFactionData.familyDiplomacy.GetSortedStandings(false);
            Family leadingFamily = null;
            foreach (KeyValuePair<Family, StandingData> standing in standings)
            {
                if (standing.Key == GameController.instance.playerFamily)
                {
                    continue;
                }
                if (leadingFamily == null)
                {
                    leadingFamily = standing.Key;
                }
                mayor = standing.Key.FindCandidateForElection(town);
                if (mayor != null)
                {
                    break;
                }
            }

            if (mayor == null && leadingFamily != null)
            {
                Individual head = leadingFamily.paterfamilias;
                if (head.male)
                {
                    mayor = new Individual(true, new Location(town), head, head.spouse, false);
                }
                else
                {
                    mayor = new Individual(true, new Location(town), head.spouse, head, false);
                }
                // Ages are in months: 20 to 33 years.
                mayor.age = UnityEngine.Random.Range(20 * 12, 400);
                leadingFamily.AddFamilyMember(mayor);
                mayor.family = leadingFamily;
            }
        }

        if (mayor == null)
        {
            mayor = new Individual(UnityEngine.Random.Range(0, 5) < 4, new Location(town), null, null, false);
            mayor.age = UnityEngine.Random.Range(20 * 12, 400);
            mayor.faction = faction;
        }

        mayor.jobMode = Jobmode.mayor;
        mayor.currentLocation = new Location(town);
        town.mayor = mayor;
    }

    /// <summary>
    /// Runs after every town of a placing pass has its council, because gathering the towns of a
    /// faction reads the TownCouncil of every town.
    /// </summary>
    public void Init()
    {
        foreach (FactionCouncil council in FactionCouncils.Values)
        {
            council.GatherTownsWithFactionMayor();
        }
    }

    /// <summary>
    /// Creates the player's family and the AI families, three per faction council with the
    /// player's family first in the Hanse, gives each council its family standings and then a
    /// mayor to every town that has none yet. Needs the councils and the towns.
    /// </summary>
    public void CreateCouncilFamilies()
    {
        // PlayerFamily.Init makes the founder a member of the Hanse.
        PlayerFamily playerFamily = FindObjectOfType<PlayerFamily>();
        FactionCouncil playerCouncil = FactionCouncils[factions.hanse];
        playerFamily.Init(playerCouncil);

        foreach (FactionCouncil council in FactionCouncils.Values)
        {
            List<Family> families = new List<Family>();
            if (council == playerCouncil)
            {
                families.Add(playerFamily);
            }

            while (families.Count < NUM_FAMILIES_PER_COUNCIL)
            {
                families.Add(CreateFamilyAI(council));
            }

            council.CouncilFactionData.familyDiplomacy = new FamilyDiplomacy();
            council.CouncilFactionData.familyDiplomacy.Init(families, council == playerCouncil);
        }

        foreach (Town town in TownManager.instance.townIDs.Values)
        {
            if (town.mayor == null)
            {
                AssignMayorToTown(town);
            }
        }
    }

    private FamilyAI CreateFamilyAI(FactionCouncil council)
    {
        GameObject familyObject = new GameObject("FamilyAI");
        familyObject.transform.SetParent(AIPlayers);

        // Family.Init takes the trader from the same object.
        familyObject.AddComponent<PlayerTrader>();
        FamilyAI family = familyObject.AddComponent<FamilyAI>();
        family.Init(council);

        StrategyTradingFamilyAI trading = familyObject.AddComponent<StrategyTradingFamilyAI>();
        trading.Initialize(family);

        familyObject.name = "FamilyAI " + family.familyName;
        CouncilFamilies.Add(family);
        return family;
    }

    /// <summary>
    /// The faction council if there is one; otherwise the council of the given town, else null.
    /// </summary>
    public BaseCouncil GetCouncil(factions faction_, string townID_ = null)
    {
        FactionCouncil factionCouncil;
        if (FactionCouncils.TryGetValue(faction_, out factionCouncil))
        {
            return factionCouncil;
        }

        TownCouncil townCouncil;
        if (townID_ != null && TownCouncils.TryGetValue(townID_, out townCouncil))
        {
            return townCouncil;
        }
        return null;
    }

    /// <summary>
    /// The player's family first, then the AI families.
    /// </summary>
    public List<Family> GetAllFamilies()
    {
        List<Family> families = new List<Family>();
        if (GameController.instance.playerFamily != null)
        {
            families.Add(GameController.instance.playerFamily);
        }
        foreach (FamilyAI family in CouncilFamilies)
        {
            families.Add(family);
        }
        return families;
    }

    /// <summary>
    /// Hands the goods a faction council has collected back to the markets of its towns, each good
    /// split evenly. Example: 7 units over 3 towns give 3, 2 and 2.
    /// </summary>
    public void DistributeFactionGoods()
    {
        foreach (FactionCouncil council in FactionCouncils.Values)
        {
            List<Town> towns = council.GetTownsWithCouncilMayor();
            if (towns.Count == 0)
            {
                continue;
            }

            // Copied, because removing goods writes to the stored goods.
            List<uint> goods = new List<uint>(council.factionGoods.StoredGoods.Keys);
            foreach (uint good in goods)
            {
                int count = council.factionGoods.GetNumGoods((goodId)good);
                for (int i = 0; i < towns.Count; i++)
                {
                    int amount = count / towns.Count + (i < count % towns.Count ? 1 : 0);
                    if (amount > 0)
                    {
                        int removed = council.factionGoods.RemoveGoods((goodId)good, amount);
                        towns[i].market.stocklist[(goodId)good].count += removed;
                    }
                }
            }

            foreach (Town town in towns)
            {
                GameController.instance.ui.CheckTownMenuForTownDataChange(town);
            }
        }
    }
}
