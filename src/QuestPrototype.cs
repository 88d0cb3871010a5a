/*
 * Defines quest templates kept as serializable data and turns them into concrete delivery quests
 * for a town, then checks and completes those quests against the player's goods. QuestManager
 * filters templates by type and by whether any of their good groups fits the town's area and known
 * goods, then picks one at random. From it, it rolls the requested good, amount, duration and one
 * reward or malus from each list, and posts a message for quests made by CreateQuest. A Quest
 * counts the requested good in the player's kontor in towns with a Hanse mayor and on the player's
 * ships in harbor. On completion it removes the goods and applies the rewards and malus for the
 * mayor's faction.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class QuestReward
{
    public enum RewardType
    {
        GoodPriceMultiplied,
        FamilyStanding,
        HanseStanding,
        Goods,
        CaptainPoints,
        ProvisionsFilledUp,
        DiplomaticPoints
    }

    public RewardType rewardType;
    /// <summary>
    /// Bounds of the value rolled per reward with the float form of UnityEngine.Random.Range, which
    /// includes both ends.
    /// </summary>
    public float min, max;
    public int goodId; // if rewardType is RewardGood
    /// <summary>
    /// Copied into the quest's overwrite key only while that key is still empty.
    /// </summary>
    public string questKeyOverwritten;
}

[System.Serializable]
public class QuestMalus
{
    public enum Malus
    {
        Money, 
        FamilyStanding,
        HanseStanding
    }

    public Malus malusType;
    /// <summary>
    /// Rolled like reward values and negated when applied, so positive bounds take something away.
    /// </summary>
    public float min, max;
}

[System.Serializable]
public class MultipleRewards
{
    /// <summary>
    /// One entry of this array is picked at random when a quest is built.
    /// </summary>
    public QuestReward[] rewards;
}

[System.Serializable]
public class MultipleMalus
{
    public QuestMalus[] malus;
}

[System.Serializable]
public class RequestedAmountGroup
{
    public enum Type
    {
        PopulationMultiplier,
        ValueRange,
        DiscreteValues
    }

    /// <summary>
    /// Zero becomes a quest duration of -1, which the creation message treats as the fast variant.
    /// </summary>
    public int duration;
    /// <summary>
    /// Selects which of the fields below set the requested count; DiscreteValues picks from
    /// possibleAmounts.
    /// </summary>
    public Type amountType;
    public float minPopulationMultiplier, maxPopulationMultiplier;
    public int minValue, maxValue;
    public int[] possibleAmounts;
    /// <summary>
    /// Each array element is one list from which a single reward is rolled; the Hanse set applies
    /// when the town's mayor belongs to the Hanse faction.
    /// </summary>
    public MultipleRewards[] rewardsForHanseTowns, rewardsForNonHanseTowns;
    public MultipleMalus[] malusForHanseTowns, malusForNonHanseTowns;
}

[System.Serializable]
public class PossibleGoods
{
    public enum Location
    {
        Everywhere,
        America,
        Europe,
        SingleTown,
        EuropeWithFertilityToPrecessOrCreate,
    }

    /// <summary>
    /// Decides for which towns this group can make a quest; SingleTown compares townName with the
    /// town's name.
    /// </summary>
    public Location location;
    public string townName;
    public int[] possibleGoods;
}

[System.Serializable]
public class QuestPrototype
{
    public enum QuestType
    {
        Plague,
        Fire,
        RandomDelivery,
        RandomDeliveryAmericanGoods
    }

    public QuestType type;
    public string questKey;
    public PossibleGoods[] possibleGoods;
    public RequestedAmountGroup[] requestedAmountGroups;
}

[System.Serializable]
public class QuestPrototypeList
{
    public QuestPrototype[] prototypes;
} 

/// <summary>
/// Holds every prototype added and builds Quest objects from them; it keeps no created quests
/// itself.
/// </summary>
public class QuestManager
{
    List<QuestPrototype> allQuests = new List<QuestPrototype>();

    public void AddQuestPrototype(QuestPrototype prototype)
    {
        allQuests.Add(prototype);
    }

    public void RemoveAllPrototypes()
    {
        allQuests.Clear();
    }

    /// <summary>
    /// Builds a quest from a random RandomDeliveryAmericanGoods prototype for a given good,
    /// skipping the location checks and posting no message; returns null when no such prototype is
    /// loaded.
    /// </summary>
    public Quest CreateDeliverGoodFromAmerica(Town town, goodId good)
    {
        List<QuestPrototype> randomDelivery = new List<QuestPrototype>();
        foreach (QuestPrototype prototype in allQuests)
        {
            if (prototype.type == QuestPrototype.QuestType.RandomDeliveryAmericanGoods)
            {
                randomDelivery.Add(prototype);
            }
        }

        if (randomDelivery.Count == 0)
        {
            return null;
        }

        // The integer form of Random.Range excludes the upper bound, so the index stays inside the
        // list.
        int randomIndex = UnityEngine.Random.Range(0, randomDelivery.Count);
        Quest newQuest = CreateQuestFromPrototypeWithGood(randomDelivery[randomIndex], town, good);

        return newQuest;
    }

    public Quest CreateQuest(QuestPrototype.QuestType type, Town town)
    {
        List<QuestPrototype> allPossibleQuests = new List<QuestPrototype>();
        foreach (QuestPrototype prototype in allQuests)
        {
            if (prototype.type == type)
            {
                foreach (PossibleGoods pgoods in prototype.possibleGoods)
                {
                    // Stays true, skipping this group, unless one of its goods is known in the
                    // town; for RandomDeliveryAmericanGoods it always stays true, so CreateQuest
                    // never builds that type.
                    bool continueOuterLoop = true;

                    foreach (goodId goodID in pgoods.possibleGoods)
                    {
                        if (GameController.instance.IsGoodKnownInTown(goodID, town) &&
                            type != QuestPrototype.QuestType.RandomDeliveryAmericanGoods)
                        {
                            continueOuterLoop = false;
                            break;
                        }
                    }

                    if (continueOuterLoop)
                    {
                        continue;
                    }

                    // Each break leaves the group loop, so a prototype is added at most once even
                    // when several groups match.
                    if (pgoods.location == PossibleGoods.Location.Everywhere)
                    {
                        allPossibleQuests.Add(prototype);
                        break;
                    }
                    else if (town.market.aerea == economicAera.oversea && pgoods.location == PossibleGoods.Location.America)
                    {
                        allPossibleQuests.Add(prototype);
                        break;
                    }
                    else if (town.market.aerea != economicAera.oversea && pgoods.location == PossibleGoods.Location.Europe)
                    {
                        allPossibleQuests.Add(prototype);
                        break;
                    }
                    else if (pgoods.location == PossibleGoods.Location.SingleTown)
                    {
                        if (pgoods.townName == town.name)
                        {
                            allPossibleQuests.Add(prototype);
                            break;
                        }
                    }
                    else if (pgoods.location == PossibleGoods.Location.EuropeWithFertilityToPrecessOrCreate)
                    {
                        // Oversea towns go on to the next group; a European town qualifies only if
                        // it has buildings that process or create one of the group's goods.
                        if (town.market.aerea == economicAera.oversea)
                        {
                            continue;
                        }

                        bool mustContinue = false;
                        foreach (goodId goodID in pgoods.possibleGoods)
                        {
                            if (town.HasBuildingsToProcessOrCreateGood(goodID, true))
                            {
                                allPossibleQuests.Add(prototype);
                                mustContinue = true;
                                break;
                            }
                        }

                        if (mustContinue)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // No quests possible
        if (allPossibleQuests.Count == 0)
        {
            return null;
        }

        // Each prototype that passed the filter is equally likely.
        int index = UnityEngine.Random.Range(0, allPossibleQuests.Count);

        Quest newQuest = CreateQuestFromPrototype(allPossibleQuests[index], town);
        SendMessage(newQuest);
        return newQuest;
    }

    /// <summary>
    /// Fills a quest from one randomly chosen amount group, so count, duration, rewards and malus
    /// all come from the same group.
    /// </summary>
    private Quest CreateQuestFromPrototypeWithGood(QuestPrototype prototype, Town town, goodId good)
    {
        Quest quest = new Quest();
        quest.town = town;
        quest.requestedGoods = good;
        quest.type = prototype.type;
        quest.textKey = prototype.questKey;
        quest.titleKey = prototype.questKey + "_title";

        RequestedAmountGroup selectedAmount = prototype.requestedAmountGroups[UnityEngine.Random.Range(0, prototype.requestedAmountGroups.Length)];

        quest.count = GetNumItemsRequested(selectedAmount, town);
        // A rolled count of zero, for example from a small population multiplier, is raised to
        // one.
        if (quest.count == 0)
        {
            quest.count = 1;
        }

        if (selectedAmount.duration == 0)
        {
            quest.durationInMonths = -1;
        }
        else
        {
            quest.durationInMonths = selectedAmount.duration;
        }

        // Both the Hanse and the non-Hanse rewards are rolled now; which set applies is decided at
        // completion. Each call passes its own overwrite key by reference.
        quest.rewardsForHanseTowns = GetRewardsForHanseTowns(selectedAmount, town, quest.requestedGoods, quest.count, ref quest.overwriteKeyForHanseTowns);
        quest.rewardsForNonHanseTowns = GetRewardsForNonHanseTowns(selectedAmount, town, quest.requestedGoods, quest.count, ref quest.overwriteKeyForNonHanseTowns);

        quest.malusForHanseTowns = GetMalusForHanseTowns(selectedAmount, town, quest.requestedGoods);
        quest.malusForNonHanseTowns = GetMalusForNonHanseTowns(selectedAmount, town, quest.requestedGoods);

        quest.completedCallback = null;

        return quest;
    }

    private Quest CreateQuestFromPrototype(QuestPrototype prototype, Town town)
    {
        // The requested good comes from GetRequestedGoodFor; for the fertility location it is a good
        // the town has buildings for.
        return CreateQuestFromPrototypeWithGood(prototype, town, GetRequestedGoodFor(prototype.possibleGoods, town));
    }

    private List<Reward> GetMalusForHanseTowns(RequestedAmountGroup amount, Town town, goodId requestedGood)
    {
        return GetMalusFrom(amount.malusForHanseTowns, town, requestedGood);
    }

    private List<Reward> GetMalusForNonHanseTowns(RequestedAmountGroup amount, Town town, goodId requestedGood)
    {
        return GetMalusFrom(amount.malusForNonHanseTowns, town, requestedGood);
    }

    private List<Reward> GetMalusFrom(MultipleMalus[] malus, Town town, goodId requestedGood)
    {
        List<Reward> rewardsToReturn = new List<Reward>();
        // One malus is rolled from each list; malus types without a matching branch give null and
        // are dropped.
        foreach (MultipleMalus mMalus in malus)
        {
            Reward rew = GetRewardFromQuestMalus(mMalus.malus[UnityEngine.Random.Range(0, mMalus.malus.Length)], town, requestedGood);
            if (rew != null)
            {
                rewardsToReturn.Add(rew);
            }
        }

        return rewardsToReturn;
    }

    private List<Reward> GetRewardsForHanseTowns(RequestedAmountGroup amount, Town town, goodId requestedGood, int requestedAmount, ref string overwriteKey)
    {
        return GetRewardsFrom(amount.rewardsForHanseTowns, town, requestedGood, requestedAmount, ref overwriteKey);
    }

    private List<Reward> GetRewardsForNonHanseTowns(RequestedAmountGroup amount, Town town, goodId requestedGood, int requestedAmount, ref string overwriteKey)
    {
        return GetRewardsFrom(amount.rewardsForNonHanseTowns, town, requestedGood, requestedAmount, ref overwriteKey);
    }

    private List<Reward> GetRewardsFrom(MultipleRewards[] rewards, Town town, goodId requestedGood, int requestedAmount, ref string overwriteKey)
    {
        List<Reward> rewardsToReturn = new List<Reward>();
        foreach (MultipleRewards mRewards in rewards)
        {
            // Only one per list should be added
            Reward rew = GetRewardFromQuestReward(mRewards.rewards[UnityEngine.Random.Range(0, mRewards.rewards.Length)], town, requestedGood, requestedAmount, ref overwriteKey);
            if (rew != null)
            {
                rewardsToReturn.Add(rew);
            }
        }
        
        return rewardsToReturn;
    }

    /// <summary>
    /// The key is taken from the reward while it is still empty, before the type is checked, so
    /// even a reward whose type yields null can set it.
    /// </summary>
    private Reward GetRewardFromQuestReward(QuestReward reward, Town town, goodId requestedGood, int requestedAmount, ref string overwriteKey)
    {
        if (overwriteKey == string.Empty)
        {
            overwriteKey = reward.questKeyOverwritten;
        }

        

        // Point and goods rewards round this roll, so a roll of 2.4 gives 2.
        var val = UnityEngine.Random.Range(reward.min, reward.max);
        if (reward.rewardType == QuestReward.RewardType.CaptainPoints)
        {
            return new RewardCaptainPoints(Mathf.RoundToInt(val));
        }
        else if (reward.rewardType == QuestReward.RewardType.DiplomaticPoints)
        {
            return new RewardDiplomaticPoints(Mathf.RoundToInt(val));
        }
        else if (reward.rewardType == QuestReward.RewardType.FamilyStanding)
        {
            return new RewardFamilyStanding(val);
        }
        else if (reward.rewardType == QuestReward.RewardType.GoodPriceMultiplied)
        {
            // Money scales with the town's buy price and the requested count: a roll of 1.5, a
            // price of 20 and a count of 100 give 3000.
            return new RewardMoney(val * town.market.stocklist[requestedGood].localBuyPrice * requestedAmount);
        }
        else if (reward.rewardType == QuestReward.RewardType.Goods)
        {
            // The good comes from the reward entry, not from the quest's requested good.
            return new RewardGoods((goodId)reward.goodId, Mathf.RoundToInt(val));
        }
        else if (reward.rewardType == QuestReward.RewardType.HanseStanding)
        {
            return new RewardFactionStanding(val);
        }
        else if (reward.rewardType == QuestReward.RewardType.ProvisionsFilledUp)
        {
            return new RewardProvisionsFilledUp();
        }
        else
        {
            return null;
        }
    }

    private Reward GetRewardFromQuestMalus(QuestMalus malus, Town town, goodId requestedGood)
    {
        // The roll is negated, so a range of 100 to 200 takes between 100 and 200 money or
        // standing; malus reuse the reward classes.
        var val = UnityEngine.Random.Range(malus.min, malus.max);
        if (malus.malusType == QuestMalus.Malus.Money)
        {
            return new RewardMoney(-val);
        }
        else if (malus.malusType == QuestMalus.Malus.FamilyStanding)
        {
            return new RewardFamilyStanding(-val);
        }
        else if (malus.malusType == QuestMalus.Malus.HanseStanding)
        {
            return new RewardFactionStanding(-val);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Example: multipliers from 0.04 to 0.06 on a population of 2000 give a count between 80 and
    /// 120.
    /// </summary>
    private int GetNumItemsRequested(RequestedAmountGroup amount, Town town)
    {
        if (amount.amountType == RequestedAmountGroup.Type.PopulationMultiplier)
        {
            var mult = UnityEngine.Random.Range(amount.minPopulationMultiplier, amount.maxPopulationMultiplier);
            return Mathf.RoundToInt(mult * town.market.population);
        }
        else if (amount.amountType == RequestedAmountGroup.Type.ValueRange)
        {
            // The integer upper bound is exclusive, so one is added to include maxValue: bounds of
            // 10 and 20 give 10 through 20.
            return UnityEngine.Random.Range(amount.minValue, amount.maxValue + 1);
        }
        else
        {
            return amount.possibleAmounts[UnityEngine.Random.Range(0, amount.possibleAmounts.Length)];
        }
    }

    private bool HasKnownGoodsForTown(PossibleGoods goods, Town town)
    {
        foreach (goodId gId in goods.possibleGoods)
        {
            if (GameController.instance.IsGoodKnownInTown(gId, town))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans every group. A matching SingleTown group with a known good wins and stops the scan,
    /// Everywhere only fills an empty selection, and America or Europe groups for the town's area
    /// replace any earlier choice. A random good known in the town is then taken from the selected
    /// group.
    /// </summary>
    private goodId GetRequestedGoodFor(PossibleGoods[] possibleGoods, Town town)
    {
        PossibleGoods selectedPossibleGoods = null;
        foreach (PossibleGoods posGoods in possibleGoods)
        {
            if (posGoods.location == PossibleGoods.Location.SingleTown)
            {
                if (posGoods.townName == town.name && HasKnownGoodsForTown(posGoods, town))
                {
                    selectedPossibleGoods = posGoods;
                    break;
                }
            }
            else if (posGoods.location == PossibleGoods.Location.Everywhere)
            {
                if (selectedPossibleGoods == null && HasKnownGoodsForTown(posGoods, town))
                {
                    selectedPossibleGoods = posGoods;
                }
            }
            else if (posGoods.location == PossibleGoods.Location.America &&
                town.market.aerea == economicAera.oversea)
            {
                if (HasKnownGoodsForTown(posGoods, town))
                {
                    selectedPossibleGoods = posGoods;
                }
            }
            else if (posGoods.location == PossibleGoods.Location.Europe &&
                town.market.aerea != economicAera.oversea)
            {
                if (HasKnownGoodsForTown(posGoods, town))
                {
                    selectedPossibleGoods = posGoods;
                }
            }
            else if (posGoods.location == PossibleGoods.Location.EuropeWithFertilityToPrecessOrCreate &&
                town.market.aerea != economicAera.oversea)
            {
                // Returns immediately when the town has buildings for a good of this group, even if
                // an earlier group was selected.
                List<goodId> buildingGoods = new List<goodId>();
                foreach (goodId gId in posGoods.possibleGoods)
                {
                    if (town.HasBuildingsToProcessOrCreateGood(gId, true))
                    {
                        buildingGoods.Add(gId);
                    }
                }

                if (buildingGoods.Count > 0)
                {
                    return buildingGoods[UnityEngine.Random.Range(0, buildingGoods.Count)];
                }
            }
        }

        List<goodId> possGoods = new List<goodId>();
        foreach (goodId gId in selectedPossibleGoods.possibleGoods)
        {
            if (GameController.instance.IsGoodKnownInTown(gId, town))
            {
                possGoods.Add(gId);
            }
        }

        int index = UnityEngine.Random.Range(0, possGoods.Count);
        return possGoods[index];
    }

    /// <summary>
    /// The description switches to the fast variant when the quest has no positive duration; the
    /// town, count and good fill slot 0 of their kinds and the duration fills value slot 1.
    /// </summary>
    private void SendMessage(Quest quest)
    {
        MessageData data = new MessageData();
        data.titleKey = "id_quest_created_title";
        data.locationName = LocalizationManager.instance.GetLocalizedValue(quest.town.name);
        data.descriptionKey = quest.durationInMonths > 0 ? "id_quest_created" : "id_quest_created_fast";
        data.location = new MessageLocation(quest.town);
        data.messageType = MessageDataType.quest;

        LocalizationDictionaryHelper locDict = new LocalizationDictionaryHelper();
        locDict.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(quest.town.name), 0);
        locDict.AddKeyForValue(quest.count, 0);

        locDict.AddKeyForGood(GameController.instance.mBaseGoods[quest.requestedGoods].mGoodNameID, 0);
        
        if (quest.durationInMonths > 0)
        {
            locDict.AddKeyForValue(quest.durationInMonths, 1);
        }

        data.replacedValues = locDict.KeyValues;

        MessageSystem.instance.AddMessage(data);
    }
}

/// <summary>
/// A concrete quest whose rewards and malus are fixed when it is built and applied in Complete.
/// </summary>
public class Quest : SerializableNoMonoBehaviour
{
    public delegate void OnCompleted(Quest quest);

    public goodId requestedGoods;
    public int count;
    /// <summary>
    /// Minus one when the amount group had no duration.
    /// </summary>
    public int durationInMonths = -1;
    /// <summary>
    /// Extra money paid in Complete unless it is -1; CreateQuestFromPrototypeWithGood leaves it at
    /// -1.
    /// </summary>
    public int reward = -1;
    public string textKey;
    public string titleKey;
    public OnCompleted completedCallback;
    public Town town;
    public QuestPrototype.QuestType type;
    public List<Reward> rewardsForHanseTowns = new List<Reward>();
    public List<Reward> rewardsForNonHanseTowns = new List<Reward>();
    public List<Reward> malusForHanseTowns = new List<Reward>();
    public List<Reward> malusForNonHanseTowns = new List<Reward>();
    public string overwriteKeyForHanseTowns = string.Empty;
    public string overwriteKeyForNonHanseTowns = string.Empty;

    /// <summary>
    /// Counts the good in the player family's kontor, only in towns whose mayor is Hanse, plus on
    /// every ship in harbor owned by the controlled player.
    /// </summary>
    public bool CanBeCompleted()
    {
        int currentCount = 0;

        if (town.mayor.faction == factions.hanse)
        {
            if (town.kontorStorages[GameController.instance.playerFamily].storageRoom.ContainsKey(requestedGoods))
            {
                currentCount += town.kontorStorages[GameController.instance.playerFamily].storageRoom[requestedGoods].count;
            }
        }

        // Ships of other owners in the same harbor are ignored.
        foreach (Ship ship in town.market.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                if (ship.storage.storageRoom.ContainsKey(requestedGoods))
                {
                    currentCount += ship.storage.storageRoom[requestedGoods].count;
                }
            }
        }

        return currentCount >= count;
    }

    /// <summary>
    /// Takes goods from the kontor first and then from the player's ships in harbor order.
    /// </summary>
    public void Complete()
    {
        if (town.mayor.faction == factions.hanse)
        {
            // Trade information lists are gathered first so the storage dictionary is not being
            // enumerated while Remove may change it.
            List<List<TradeInformation>> goodsToDeliver = new List<List<TradeInformation>>();
            foreach (TradeGood good in town.kontorStorages[GameController.instance.playerFamily].storageRoom.Values)
            {
                if (good.goodID == requestedGoods)
                {
                    goodsToDeliver.Add(good.tradeInformations);
                }
            }

            foreach (List<TradeInformation> infos in goodsToDeliver)
            {
                // count is passed by reference, so Remove can lower it and the loops stop once it
                // reaches zero; afterwards the field may no longer hold the requested amount.
                town.kontorStorages[GameController.instance.playerFamily].Remove(infos, ref count);
                if (count == 0)
                {
                    break;
                }
            }
        }

        foreach (Ship ship in town.market.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                if (count == 0)
                {
                    break;
                }

                List<List<TradeInformation>> goodsToDeliver = new List<List<TradeInformation>>();
                foreach (TradeGood good in ship.storage.storageRoom.Values)
                {
                    if (good.goodID == requestedGoods)
                    {
                        goodsToDeliver.Add(good.tradeInformations);
                    }
                }

                foreach (List<TradeInformation> infos in goodsToDeliver)
                {
                    if (count == 0)
                    {
                        break;
                    }

                    ship.storage.Remove(infos, ref count);
                }
            }
        }

        TownMenuController ui = GameController.UI.townMenuController;
        if (ui.IsOpen)
        {
            ui.UpdateWindow();
        }

        if (reward != -1)
        {
            GameController.instance.ControlledPlayer.Money += reward;
        }

        // The first player ship in harbor supplies the convoy for captain, standing and provision
        // rewards; it stays null when there is none, and the rewards that use it check for null.
        Convoy convoy = null;
        foreach (Ship ship in town.market.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                convoy = ship.realConvoy;
                break;
            }
        }

        // The mayor's faction at completion time picks the Hanse or non-Hanse set; malus are
        // applied after the rewards.
        if (town.mayor.faction == factions.hanse)
        {
            foreach (Reward rew in rewardsForHanseTowns)
            {
                rew.Apply(town, convoy);
            }

            foreach (Reward rew in malusForHanseTowns)
            {
                rew.Apply(town, convoy);
            }
        }
        else
        {
            foreach (Reward rew in rewardsForNonHanseTowns)
            {
                rew.Apply(town, convoy);
            }

            foreach (Reward rew in malusForNonHanseTowns)
            {
                rew.Apply(town, convoy);
            }
        }

        // Called last, after goods are removed and rewards applied.
        if (completedCallback != null)
        {
            completedCallback(this);
        }
    }
}
