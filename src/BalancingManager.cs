/*
 * Reads the game's balancing data from JSON files in Unity's StreamingAssets folder with
 * Newtonsoft.Json and writes it into shared singletons: GameController.instance,
 * TownManager.instance, CouncilManager.instance and the quest manager. LoadData runs every loader
 * in a fixed order, and each loader sets its own readiness flag; IsReady reports true once all
 * twelve flags are set. The file also declares the serializable classes these files deserialize
 * into. It adds Display variants of the production chain types, whose implicit conversions swap
 * good ids for good names and back.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System;
using System.Linq;

public class BalancingManager
{
    private bool isReady;
    private bool generalConfigReady= false;
    private bool familyConfigReady = false;
    private bool goodsAreReady = false;
    private bool marketsAreReady = false;
    private bool shipTypesAreReady = false;
    private bool consumptionProfilesAreReady = false;
    private bool productionChainsAreReady = false;
    private bool townsAreReady = false;
    private bool tradersAreReady = false;
    private bool councilsAreReady = false;
    private bool fertilitysAreReady = false;
    private bool questsAreReady = false;

    /// <summary>
    /// Public static file names, so each is resolved under Application.streamingAssetsPath and can
    /// be changed before LoadData runs.
    /// </summary>
    public static string fileNameGeneralConfig = "generalConfig.json";
    public static string fileNameFamilyConfig = "familyConfig.json";
    public static string fileNameGoodlist = "goodList.json";
    public static string fileNameMarketlist = "marketslist.json";
    public static string fileNameShipTypeList = "shipTypes.json";
    public static string fileNameConsumptionProfiles = "consumptionProfiles.json";
    public static string fileNameProductionChains = "productionChains.json";
    public static string fileNameTownData = "townData.json";
    public static string fileNameTownTraders= "townTraders.json";
    public static string fileNameCouncilData = "CouncilData.json";
    public static string fileNameFertilityData = "fertilities.json";
    public static string fileNameQuestData = "questlist.json";

    public void LoadData()
    {
        // JsonConvert.DefaultSettings is process-wide, so after this every JsonConvert call
        // without explicit settings uses TolerantEnumConverter, not only the loaders here. It must
        // be set before the first loader deserializes anything.
        JsonConvert.DefaultSettings = () =>
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new TolerantEnumConverter());
            return settings;
        };

        // The order matters: goods must be loaded before markets, because LoadMarketsData builds
        // each market's stocklist from the keys of mBaseGoods. Councils must be loaded before
        // CreateCouncilFamilies runs at the end.
        LoadGeneralConfig(fileNameGeneralConfig);
        LoadFamilyConfig(fileNameFamilyConfig);
        LoadGoodData(fileNameGoodlist);
        LoadMarketsData(fileNameMarketlist);
        LoadTownTraderData(fileNameTownTraders);
        LoadConsumptionProfileData(fileNameConsumptionProfiles);
        LoadProductionChainsData(fileNameProductionChains);
       LoadCouncilData(fileNameCouncilData);
        LoadFertilityData(fileNameFertilityData);
        LoadHexTownData(fileNameTownData);
        LoadShipData(fileNameShipTypeList);
        LoadQuestData(fileNameQuestData);
        CouncilManager.instance.CreateCouncilFamilies ();
    }

    /// <summary>
    /// Re-reads only the general config and the production chains from their files. Every other
    /// collection filled by LoadData is left as it is.
    /// </summary>
    public void ReloadDataAfterLoad()
    {
        JsonConvert.DefaultSettings = () =>
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new TolerantEnumConverter());
            return settings;
        };

        LoadGeneralConfig(fileNameGeneralConfig);
        LoadProductionChainsData(fileNameProductionChains);
    }

    /// <summary>
    /// Sets the readiness flag only when the file exists, so a missing general config keeps IsReady
    /// false.
    /// </summary>
    public void LoadGeneralConfig (string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath, filename);
        if (File.Exists (filePath)) {
            string dataAsJson = File.ReadAllText (filePath);
            GeneralConfig loadedData = JsonConvert.DeserializeObject<GeneralConfig> (dataAsJson);
            GameController.instance.generalConfig = loadedData;
            generalConfigReady = true;
        } else {
            Debug.LogError("file: " + filename + " not found");
        }
    }

    /// <summary>
    /// Unlike LoadGeneralConfig, this marks itself ready even when the file is missing. In that
    /// case familyConfig keeps whatever value it had before.
    /// </summary>
    public void LoadFamilyConfig(string filename)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, filename);
        if (File.Exists(filePath))
        {
            string dataAsJson = File.ReadAllText(filePath);
            FamilyConfig loadedData = JsonConvert.DeserializeObject<FamilyConfig>(dataAsJson);
            GameController.instance.familyConfig = loadedData;
        }
        else
        {
            Debug.LogError("file: " + filename + " not found");
        }
        familyConfigReady = true;
    }

    public void LoadGoodData (string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath, filename);

        // All three collections are cleared first, so a second call replaces their contents
        // instead of appending. If the file is missing they stay empty, yet goodsAreReady is still
        // set.
        GameController.instance.mBaseGoods.Clear();
        GameController.instance.goodCategories.Clear();
        GameController.instance.goodQualities.Clear();

        if (File.Exists (filePath)) {
            string dataAsJson = File.ReadAllText (filePath);

            // Only the second '|'-separated segment is parsed. A file with no '|' at all makes
            // parts[1] throw an index exception.
            string[] parts = dataAsJson.Split('|');
            //the first part is the outdated good in version 66
            Goodlist loadedData = JsonConvert.DeserializeObject<Goodlist> (parts[1]);

            for (int i = 0; i < loadedData.items.Length; i++) {

                // A good whose mID was already added is logged and skipped, so the first entry
                // with that id wins. The skipped entry is also left out of the category and
                // quality groups.
                if (GameController.instance.mBaseGoods.ContainsKey ((goodId)loadedData.items[i].mID)) {
				    Debug.Log ("DoubleKey " + loadedData.items[i].mID + " : " + loadedData.items[i].mGoodNameID);
                    continue;
                }

                GameController.instance.mBaseGoods.Add ((goodId)loadedData.items[i].mID, loadedData.items[i]);

                // goodCategories maps each category to the ids of its goods, built as goods are
                // read. The first good of a category creates that category's list.
                if(GameController.instance.goodCategories.ContainsKey(loadedData.items[i].category))
                {
                    GameController.instance.goodCategories[loadedData.items[i].category].Add((goodId)loadedData.items[i].mID);
                }
                else
                {
                    GameController.instance.goodCategories.Add(loadedData.items[i].category, new List<goodId>());
                    GameController.instance.goodCategories[loadedData.items[i].category].Add((goodId)loadedData.items[i].mID);
                }


                // goodQualities is grouped the same way, by mQuality. Goods that omit a quality in
                // the JSON fall under goodQuality.plain, the field's default.
                if (GameController.instance.goodQualities.ContainsKey(loadedData.items[i].mQuality))
                {
                    GameController.instance.goodQualities[loadedData.items[i].mQuality].Add((goodId)loadedData.items[i].mID);
                }
                else
                {
                    GameController.instance.goodQualities.Add(loadedData.items[i].mQuality, new List<goodId>());
                    GameController.instance.goodQualities[loadedData.items[i].mQuality].Add((goodId)loadedData.items[i].mID);
                }
            }
        } else {
            Debug.LogError("file: " + filename + " not found");
        }
        goodsAreReady = true;
    }

    /// <summary>
    /// Trader entries are keyed by their ID, and unlike the goods loader there is no duplicate
    /// check here.
    /// </summary>
    public void LoadTownTraderData(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);

        GameController.instance.mBaseTraderData.Clear();

        if (File.Exists(filePath))
        {
            string dataAsJson = File.ReadAllText(filePath);
            Traderlist loadedData = JsonConvert.DeserializeObject<Traderlist>(dataAsJson);

            for (int i = 0; i < loadedData.items.Length; i++)
            {
                GameController.instance.mBaseTraderData.Add(loadedData.items[i].ID, loadedData.items[i]);
            }
            // The flag is set only when the file exists, and a missing file logs nothing. Either
            // way, mBaseTraderData has already been cleared.
            tradersAreReady = true;
        }
    }

    
    /// <summary>
    /// Markets are keyed by mNameID. The townLevel table from the same file is copied into
    /// GameController as a whole.
    /// </summary>
    public void LoadMarketsData (string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath,filename);

        GameController.instance.mBaseMarkets.Clear();

        if (File.Exists (filePath)) {
            string dataAsJson = File.ReadAllText (filePath);
            Marketslist loadedData = JsonConvert.DeserializeObject<Marketslist> (dataAsJson);

            GameController.instance.townLevel = loadedData.townLevel;
            for (int i = 0; i < loadedData.items.Length; i++) {

                GameController.instance.mBaseMarkets.Add (loadedData.items[i].mNameID, loadedData.items[i]);
                // stocklist is always replaced here, so whatever the JSON put in it is discarded.
                GameController.instance.mBaseMarkets[loadedData.items[i].mNameID].stocklist = new  Dictionary <goodId, MarketGood>();

                // Each market gets one MarketGood per loaded good, built with 0. With 40 goods and
                // 10 markets that is 400 entries; this only works if LoadGoodData ran first.
                foreach(goodId goodKey in GameController.instance.mBaseGoods.Keys)
                {
                    GameController.instance.mBaseMarkets[loadedData.items[i].mNameID].stocklist.Add(goodKey, new MarketGood(goodKey, 0));
                }
            }

        } else {
            Debug.LogError("file: " + filename + " not found");
        }
        marketsAreReady = true;
    }
    

    public void LoadShipData (string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath,filename);

        GameController.instance.mShipTypesList.Clear();

        if (File.Exists (filePath)) {

            Debug.Log ("loading Markets Data");

            string dataAsJson = File.ReadAllText (filePath);
            ShipDataList loadedData = JsonConvert.DeserializeObject<ShipDataList> (dataAsJson);

            for (int i = 0; i < loadedData.items.Length; i++) {

                // Ship types are keyed by their type field, so each type can appear only once in
                // the file.
                GameController.instance.mShipTypesList.Add (loadedData.items[i].type, loadedData.items [i]);
            }

        } else {
            Debug.LogError("file: " + filename + " not found");
        }
        shipTypesAreReady = true;
    }

    
    public void LoadConsumptionProfileData (string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath, filename);

        GameController.instance.levelProfilesPerGood.Clear();

        if (File.Exists (filePath)) {
            string dataAsJson = File.ReadAllText (filePath);
            GoodProfileList loadedData = JsonConvert.DeserializeObject<GoodProfileList> (dataAsJson);

            for (int i = 0; i < loadedData.items.Length; i++) {
                // Each entry's goodProfiles list is stored under its level, giving one set of
                // consumption profiles per town level.
                GameController.instance.levelProfilesPerGood.Add (loadedData.items[i].level ,loadedData.items[i].goodProfiles);
                
            }
        } else {
            Debug.LogError("file: " + filename + " not found");
        }
        consumptionProfilesAreReady = true;
    }

    public void LoadProductionChainsData(string filename)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, filename);

        GameController.instance.productionChains.Clear();

        if (File.Exists(filePath))
        {
            string dataAsJson = File.ReadAllText(filePath);
            //no good reason to have more than one file for this, but I still want the data set up like this
            ProductionChainList loadedData = JsonConvert.DeserializeObject<ProductionChainList>(dataAsJson);
            // ProductionGeneralConfig is a class, so this variable refers to the shared instance,
            // and the assignments below change GameController's config in place. Only these four
            // fields are copied from the file; PercentageNeededLowerThanToAcceptLoss and
            // PercentageNeededHigherThanToAcceptLoss keep their existing values.
            ProductionGeneralConfig tempGeneralConfig = GameController.instance.productionGeneralConfig;
            tempGeneralConfig.AcceptedLossPercentagFromMoney = loadedData.generalConfig.AcceptedLossPercentagFromMoney;
            tempGeneralConfig.AcceptedLossPercentageWhenNeeded = loadedData.generalConfig.AcceptedLossPercentageWhenNeeded;
            tempGeneralConfig.AcceptedDifferencePercentagSameGoods = loadedData.generalConfig.AcceptedDifferencePercentagSameGoods;
            tempGeneralConfig.MaxNegativeMoney = loadedData.generalConfig.MaxNegativeMoney;
            // Chains are appended in file order to the list cleared above.
            for (int i = 0; i < loadedData.items.Length; i++)
            {
                GameController.instance.productionChains.Add(loadedData.items[i]);

            }
        }
        else
        {
            Debug.LogError("file: " + filename + " not found");
        }
        productionChainsAreReady = true;
    }

                                                                    
    public void LoadHexTownData(string filename)
    {
        string filePath = Path.Combine (Application.streamingAssetsPath, filename);
        if (File.Exists (filePath)) {
            string dataAsJson = File.ReadAllText (filePath);
            TownDataList townData = JsonConvert.DeserializeObject<TownDataList> (dataAsJson);
            // The whole list goes to TownManager, which builds the towns. Nothing is cleared here
            // first.
            TownManager.instance.CreateTowns (townData);
        } 
        else {
            Debug.LogError("file: " + filename + " not found");
        }
        townsAreReady = true;
    }
     
    public void LoadCouncilData(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        if (File.Exists(filePath))
        {
            List<FactionCouncilData> councilDataMajor = null;
            List<TownCouncilData> councilDataTown = null;
            CouncilConfig cConfig = null;
            CouncilLoaderHelper helper = new CouncilLoaderHelper();
            // The helper fills the three ref variables from the file. They start as null, and the
            // values below are whatever the helper left in them.
            helper.LoadCouncilData(filePath, ref councilDataMajor, ref councilDataTown, ref cConfig);
            // The council config is assigned before CreateCouncils runs, in case council creation
            // reads it.
            CouncilManager.instance.councilConfig = cConfig;
            CouncilManager.instance.CreateCouncils(councilDataMajor, councilDataTown);
            // Like the trader loader, this sets its flag only when the file exists, and logs
            // nothing when it is missing.
            councilsAreReady = true;
        }
    }

    public void LoadFertilityData(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        GameController.instance.fertilityData.Clear();
        if (File.Exists(filePath))
        {
            string dataAsJson = File.ReadAllText(filePath);
            FertilityList fertilityData = JsonConvert.DeserializeObject<FertilityList>(dataAsJson);
            foreach(FertilityContainer fertility in fertilityData.items)
            {
                // Fertility entries are keyed by their fertility value, so each value can appear
                // once.
                GameController.instance.fertilityData.Add(fertility.fertility, fertility);
            }
        }
        fertilitysAreReady = true;
    }

    public void LoadQuestData(string fileName)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        // Existing prototypes are removed first, so a missing file leaves the quest manager with
        // none, even though questsAreReady is still set.
        GameController.instance.questManager.RemoveAllPrototypes();
        if (File.Exists(filePath))
        {
            string dataAsJson = File.ReadAllText(filePath);
            QuestPrototypeList questPrototypeData = JsonConvert.DeserializeObject<QuestPrototypeList>(dataAsJson);
            foreach (QuestPrototype prototype in questPrototypeData.prototypes)
            {
                GameController.instance.questManager.AddQuestPrototype(prototype);
            }
        }
        questsAreReady = true;
    }


    //checks if everything loaded is ready
    public bool IsReady ()
    {
        // isReady latches: once every flag has been true it stays true, even if a later reload
        // would leave a flag unset.
        if (generalConfigReady && familyConfigReady && goodsAreReady && marketsAreReady && shipTypesAreReady && consumptionProfilesAreReady && productionChainsAreReady 
            && townsAreReady && tradersAreReady && councilsAreReady && fertilitysAreReady && questsAreReady) {
            isReady = true;
        }
        return isReady;
    }
}

/// <summary>
/// Flat set of global tuning values, filled in one step by JsonConvert from generalConfig.json and
/// stored in GameController.instance.generalConfig. The Header and Tooltip attributes only affect
/// how these fields show in the Unity inspector.
/// </summary>
[Serializable]
public class GeneralConfig
{
    [Header("Events")]
    public float fireProbability;
    public int fireMonthsMin;
    public int fireMonthsMax;
    public float fireLossPopulationFactor;
    public int minimumNeededWood;

    public int plagueMonths;
    public int plagueProbability;
    public int chanceToInfectShip;
    public int plagueTownIgnoringProbabilityAI;
    public float neededMedicineFactor;
    public int plagueDurationShipMin;
    public int plagueDurationShipMax;
    public int plagueDurationTownMin;
    public int plagueDurationTownMax;
    [Tooltip("Town of own faction, changes the substanding")]
    public int lossOfReputationWhenInfectingTownOwnFaction;
    [Tooltip("Town of other faction, changes the substanding")]
    public int lossOfReputationWhenInfectingTownOtherFaction;
    public float plagueLossPopulationFactor;
    public float plagueLossShipMoraleFactor;

    [Header("Towns")]
    public int numMonthsBetweenCouncilGoodsDistribution;
    public int maxOfficeStorageWeight;
    public int maxOfficeStorageVolume;
    public int shipBuildTime;
    public int periodConsumptionMultiplier;
    public float factionFeeShare;  //percent of studt's money that tradegood fees get multiplied with, and money given to student's faction
    public int mostNeededGoodChangeTime;

    //Standing and reputation
    public uint medicineGoodId;
    public int[] monthyMayorPayment;
    public int[] minReputationToTradeGoodQuality;
    public float standingChangePerTradedGood;
    public float standingChangeFactorHighStanding;
    public float standingChangeFactorLowStanding;
    public float lowStandingBelowValue;
    public float highStandingAboveValue;
    public float ownFactionFactor;
    public float mostNeededGoodFactor;

    //price calculation
    [Header("PriceCalculation")]
    [Tooltip("a good's price can NEVER be below this factor.")]
    public float absoluteMinimumPriceFactor;
    [Tooltip("a good's price can NEVER be below this factor.")]
    public float absoluteMaximumPriceFactor;
    public float consumptionFulfillmentRatioPriceFactor;
    public float maxConsumptionFulfillmentRatioPriceFactor;
    public float marketSupplyPriceFactor;
    [Tooltip("minimum fluctuation")]
    public float randomPriceFactorMin;
    [Tooltip("maximum fluctuation")]
    public float randomPriceFactorMax;
    [Tooltip("Price factor to apply if this good IS NOT known in the city")]
    public float exoticGooodFactor;
    [Tooltip("Price factor to apply if this good IS known in the city (should be 1)")]
    public float notExoticFactor;
    [Tooltip("Price factor to apply if this good IS the most needed good in the city. NOTE: is also used by pricing alternative.")]
    public float mostNeededGoodFactorPrice;
    public float consumptionDemandFactorMin;
    public float consumptionDemandFactorMax;
    public float consumptionDemandFactorIncrease;
    [Tooltip("Amount should be negative")]
    public float consumptionDemandFactorDecrease;
    public float consumptionDemandFactorDefault;
    [Tooltip("value of price factor in towns where a consumable good cannot be consumed, due to the town's level.")]
    public float noConsumptionDefault;
    [Tooltip("if the actual consumption is within this range of the expected, do not increase or decrease the demand factor.")]
    public float consumptionPercentageLeeway;
    public float productionDemandFactorMin;
    public float productionDemandFactorMax;
    public float productionDemandFactorIncrease;
    public float productionDemandFactorIncreaseForUsed;
    [Tooltip("Amount should be negative")]
    public float productionDemandFactorDecrease;
    public float productionDemandFactorDefault;
    public float marketSupplyFactorDefault;
    public float marketSupplyFactorMin;
    public float marketSupplyFactorMax;
    public float marketSupplyFactorIncrease;
    [Tooltip("Amount should be negative")]
    public float marketSupplyFactorDecrease;
    public float minMarketSupplyFactorIncrease;
    public float lowMarketSupplyFactorIncrease;
    public float avgMarketSupplyFactorIncrease;
    [Tooltip("Amount should be negative")]
    public float highMarketSupplyFactorDecrease;
    [Tooltip("Amount should be negative")]
    public float extremeMarketSupplyFactorDecrease;
    public int minMarketAmountMax;
    public int lowMarketAmountMax;
    public int avgMarketAmountMax;
    public int highMarketAmountMax;
    public float randomSellPriceModifierLowBorder;
    public float randomSellPriceModifierHighBorder;

    //price calculation alternative
    [Header("PriceCalculationAlternative")]
    public int numMonthsForAverage;
    public int shortTermDifferenceThreshold;
    public int longTermDifferenceThreshold;
    public bool useShortTermTreshold;
    public bool useLongTermTreshold;
    public float shortTermWeighFactor;
    public float longTermWeighFactor;
    public float longTermProductionBalanceWeighFactor; //weight on current long term production balance
    public float modifierLowBorderProcess;   //lower price modifier cap for processed goods
    public float modifierHighBorderProcess;   //upper  price modifier cap for processed goods
    public float modifierLowBorderCreate;   //lower price modifier cap for created goods
    public float modifierHighBorderCreate;   //upper  price modifier cap for created goods
    public float processModifierLowBorder; //lower modifier cap for processed goods
    public float processModifierHighBorder; //upper modifier cap for processed goods
    public float createModifierLowBorder;  //lower modifier cap for created goods
    public float createModifierHighBorder; //upper modifier cap for created goods
    public float normalModifierLowBorder; //lower modifier cap for normal goods (neither processed nor created)
    public float normalModifierHighBorder; //upper modifier cap for normal goods (neither processed nor created)
    public float categoryNoneModifier; //if a good's category is unknown (c# -1) this modifier is used on the price.)
    public float sanityThreshold;   // consumption higher -production is higher than this and consumption is lower than production, trends have to flip.
    public float sanityCorrectionFactor; // correction to apply to long term balance
    public float maxMergeDistance;  // distance other markets are away from each other. 
    public float pricePerSupply;    // abstract price calculation for splitting and merging markets. Only needed if the wealth of the markets is not evened out.
    public float speedMultiplier;   // calculate per MONTH to increase speed.

    [Header("Jobs")]
    public int[] numMonthsBetweenSameJobAfterRecall;

    [Header("TraderAI")]
    public int minItemsForTraderToBuy;
    [Tooltip("< 1 amounts means they will take losses")]
    public float minProfitFactorToSell;
    public int maxNumItemsInTownToSell;
    [Tooltip("traders will only invest in a new ship, if they have at least this much money left after buying the ship.")]
    public float minMoneyLeftToBuyShip;
    [Tooltip("if the AI's budget is ever below this amount, it'll be set to this amount. (should be at least price for a kog + minMoneyLeftToBuyShip")]
    public float aiTradersMinimumBudget;
    [Tooltip("Amount of money that AI has to buy ships at the start of the game")]
    public float aiInitialShipBudget;
    [Tooltip("AI will at most buy this many ships in a town (per OnDock())")]
    public int maxShipsPurchasedPerTown;

    [Header("DiplomacyAndWarAI")]
    public int numMonthsToObserve;
    public int numAttacksForWar;
    public int numBansForWar;
    public int numBadCustomsForWar;
    public float minCustomValueConsideredBad;
    public int minLowCustomsPercent;
    public int maxLowCustomsPercent;
    public int minHighCustomsPercent;
    public int maxHighCustomsPercent;

    [Header("Achievements")]
    public float minMoneyForBigMoneyAchievement;
    public float minMoneyForSmallMoneyAchievement;
    public float minProfitForProfitAchievement;
    public int numTownsFromNewWorldToWinElectionInForAchievement;

    [Header("Good Spoiling")]
    public float spoilPercentage;
    public float spoilPercentageModifierRangeMin;
    public float spoilPercentageModifierRangeMax;
    public float spoilOverdueModifier;

    [Header("Misc")]
    public float secondsMonth;

    [Header("Convoy")]
    public float minSailDamageSpeedMultiplier = 0.2f;
}

/// <summary>
/// Wrapper for the second '|' segment of goodList.json; items holds every good in file order,
/// duplicates included.
/// </summary>
[Serializable]
public class Goodlist
{
    public Good[] items;
}

[Serializable]
public class Good
{
    public string mGoodNameID;
    /// <summary>
    /// These initial values (100 base price, volume 1, plain quality) apply to any good whose JSON
    /// entry omits the field.
    /// </summary>
    public float mBasePrice = 100.0f;
    public float volume = 1.0f;
    public goodCategory category;
    public goodQuality mQuality = goodQuality.plain;
    /// <summary>
    /// Cast to goodId and used as the key in mBaseGoods, goodCategories, goodQualities and every
    /// market stocklist.
    /// </summary>
    public uint mID;
    public goodWeakness mWeakness;
    public int resistance;
    public bool isEndProduct;
}

/// <summary>
/// Contents of marketslist.json: the market definitions plus the population ranges that map to each
/// market level.
/// </summary>
[Serializable]
public class Marketslist : SerializableNoMonoBehaviour {
    public Market[] items;
    public TownLevel[] townLevel;
}

[Serializable]
public class Traderlist
{
    public TraderData[] items;
}

[Serializable]
public class TownLevel
{
    public int minimumPopulation;
    public int maximumPopulation;
    public marketLevel level;
}

/// <summary>
/// Static definition of one market as read from JSON. stocklist is rebuilt by LoadMarketsData,
/// while startStocklist keeps what the file lists.
/// </summary>
[Serializable]
public class Market : SerializableNoMonoBehaviour {
    public string mNameID;
    public string mDescriptionID;
    public int population;
    public int lastGrowth;
    public int nextGrowth;

    public marketLevel level;

    public List<fertility> fertilitysList;

    public economicAera aerea;
    public bool wasHanseMember;

    public List<MarketGood> startStocklist;
    public Dictionary<goodId, MarketGood> stocklist;

    public List<Ship> shipsInHarborList;

    public List<Privileges> privilegesPerFraction;

    public List<ShipOfferConfig> standartShipOffers;

    //Problem: ID=0 is reserved as NULL, so the first market ID MUST be 0. For reasons this results in serialization problems.
	//Since after loading the game, faulty ships are only a transient problem, we just DELETE them from the harbor - that temporarily fixes that problem.
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        // The base finalization runs first, and the cleanup only happens when the serializer is
        // reading, not writing.
        base.FinalizeSerializationFromSerializer(serializer);
        if(!serializer.IsWriting())
        {
            // The list is copied before clearing so its entries can be re-added without changing a
            // collection while enumerating it. The result keeps the non-null ships in their
            // original order.
            List<Ship> shipsTemp = new List<Ship>(shipsInHarborList);
            shipsInHarborList.Clear();
            foreach(Ship s in shipsTemp)
            {
                if(s != null)
                {
                    shipsInHarborList.Add(s);
                }
            }
        }
    }

}

/// <summary>
/// One entry of a market's standard ship offers: a ship type and how many of it are offered.
/// </summary>
[Serializable]
public class ShipOfferConfig
{
    public ShipType type;
    public int count;
}

/// <summary>
/// Shape of productionChains.json: one general block and the start chains. LoadProductionChainsData
/// copies only four fields of generalConfig.
/// </summary>
[Serializable]
public class ProductionChainList
{
    [Header("General Production Data")]
    public ProductionGeneralConfig generalConfig;
    [Header("Start Production Chains")]
    public ProductionChain[] items;
}


/// <summary>
/// Loss and tolerance settings for production, stored as
/// GameController.instance.productionGeneralConfig and partly overwritten by
/// LoadProductionChainsData.
/// </summary>
[Serializable]
public class ProductionGeneralConfig
{
    [Header("Accepted Loss Money When Producing")]
    public float AcceptedLossPercentagFromMoney;
    public float AcceptedLossPercentageWhenNeeded;
    public float AcceptedDifferencePercentagSameGoods;
    public float PercentageNeededLowerThanToAcceptLoss;
    public float PercentageNeededHigherThanToAcceptLoss;
    public float MaxNegativeMoney;
}

/// <summary>
/// Editable mirror of ProductionChainList in which goods appear by name. Both implicit conversions
/// run the element conversions of ProductionChainDisplay on each chain.
/// </summary>
[Serializable]
public class ProductionChainListDisplay
{
    public ProductionChainDisplay[] items;

    /// <summary>
    /// Every conversion, in either direction, replaces LocalizationManager.instance with a new
    /// instance and reloads the localized text.
    /// </summary>
    public static implicit operator ProductionChainListDisplay(ProductionChainList other_)
    {
        ProductionChainListDisplay result = new ProductionChainListDisplay();

        //this must be set in the tool for saving
        LocalizationManager.instance = new LocalizationManager();
        LocalizationManager.instance.LoadLocalizedText();
        result.items = new ProductionChainDisplay[other_.items.Length];

        for (int i = 0; i < other_.items.Length; i++)
        {
            // This assignment goes through ProductionChainDisplay's implicit conversion from
            // ProductionChain.
            result.items[i] = other_.items[i];
        }

        return result;
    }

    public static implicit operator ProductionChainList(ProductionChainListDisplay other_)
    {
        ProductionChainList result = new ProductionChainList();

        //this must be set in the tool for saving
        LocalizationManager.instance = new LocalizationManager();
        LocalizationManager.instance.LoadLocalizedText();

        result.items = new ProductionChain[other_.items.Length];

        for (int i = 0; i < other_.items.Length; i++)
        {
            // Goes through the conversion from ProductionChainDisplay back to ProductionChain,
            // which builds a new chain for each item.
            result.items[i] = other_.items[i];
        }

        return result;
    }
}

/// <summary>
/// One production recipe: the building that runs it, the goods it consumes and produces, and region
/// and era flags.
/// </summary>
[Serializable]
public class ProductionChain : SerializableNoMonoBehaviour
{
    public string productName;
    public productionBuilding building;
    public List<productionGoodIO> input;
    public List<productionGoodIO> output;
    public bool american;
    public bool european;
    public bool afterAmericanDiscovery;

    /// <summary>
    /// Linear scan of output; returns true at the first output whose id equals the good, and false
    /// for an empty list.
    /// </summary>
    public bool CanCreateGood(goodId good)
    {
        foreach (productionGoodIO goodIO in output)
        {
            if ((goodId)goodIO.id == good)
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Same scan over input, answering whether this chain consumes the good.
    /// </summary>
    public bool CanProcessGood(goodId good)
    {
        foreach (productionGoodIO goodIO in input)
        {
            if ((goodId)goodIO.id == good)
            {
                return true;
            }
        }

        return false;
    }


}

/// <summary>
/// Display form of a chain with named goods. It carries no american, european or
/// afterAmericanDiscovery flags, so a round trip through it resets all three to false.
/// </summary>
[Serializable]
public class ProductionChainDisplay
{
    public string productName;
    public productionBuilding building;
    public List<productionGoodIODisplay> input;
    public List<productionGoodIODisplay> output;

    public static implicit operator ProductionChainDisplay(ProductionChain other_)
    {
        ProductionChainDisplay result = new ProductionChainDisplay();

        result.building = other_.building;
        result.productName = other_.productName;

        result.input = new List<productionGoodIODisplay>();

        // Each Add converts productionGoodIO to productionGoodIODisplay, which looks the good's
        // name up by id.
        foreach (productionGoodIO io in other_.input)
        {
            result.input.Add(io);
        }
        result.output = new List<productionGoodIODisplay>();

        foreach (productionGoodIO io in other_.output)
        {
            result.output.Add(io);
        }

        return result;
    }

    public static implicit operator ProductionChain(ProductionChainDisplay other_)
    {
        ProductionChain result = new ProductionChain();

        result.building = other_.building;
        result.productName = other_.productName;

        result.input = new List<productionGoodIO>();
        result.output = new List<productionGoodIO>();

        // Converting back drops goodName and keeps only the id and count of each entry.
        foreach (productionGoodIODisplay io in other_.input)
        {
            result.input.Add(io);
        }
        foreach (productionGoodIODisplay io in other_.output)
        {
            result.output.Add(io);
        }

        return result;
    }
}

/// <summary>
/// One input or output of a production chain: a good id and its count per production run.
/// </summary>
[Serializable]
public struct productionGoodIO
{
    public uint id;
    public int count;
}

/// <summary>
/// Display form of one production input or output. goodName is filled from the goods data when
/// converting, and id stays private, so only the name and count are public members.
/// </summary>
[Serializable]
public struct productionGoodIODisplay
{
    public string goodName;
    private uint id;
    public int count;

    /// <summary>
    /// Copies count and id, and reads the name from GoodDataProvider.instance.Goods using the id
    /// cast to goodId.
    /// </summary>
    public static implicit operator productionGoodIODisplay(productionGoodIO other_)
    {
        return new productionGoodIODisplay {
            count = other_.count,
            id = other_.id,
            goodName = GoodDataProvider.instance.Goods[(goodId)other_.id].mGoodNameID
        };
    }

    /// <summary>
    /// goodName is discarded; only the id carried from the original entry and the count survive.
    /// </summary>
    public static implicit operator productionGoodIO(productionGoodIODisplay other_)
    {
        return new productionGoodIO
        {
            id = other_.id,
            count = other_.count
        };
    }
}

/// <summary>
/// Contents of shipTypes.json; LoadShipData stores each entry under its type.
/// </summary>
[Serializable]
public class ShipDataList
{
	public ShipData[] items;
}
