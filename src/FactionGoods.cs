/// <summary>
/// Tracks a faction's stock of goods twice: as counts per good id, and as running totals per
/// category and quality that are looked up in GameController's base goods table. AddGoods and
/// RemoveGoods by id update both dictionaries together, so the totals follow the per-id counts.
/// RemoveGoods by category and quality spreads one request over every matching id by calling
/// RemoveGoods by id. The GetNumGoods overloads read either dictionary and return zero for entries
/// never added.
/// </summary>
public class FactionGoods : SerializableNoMonoBehaviour
{
    /// <summary>
    /// Outer key is the category and inner key is the quality; AddGoods creates the inner
    /// dictionary the first time a category appears.
    /// </summary>
    private System.Collections.Generic.Dictionary<goodCategory, System.Collections.Generic.Dictionary<goodQuality, int>> numItemsPerCategoryAndQuality = new System.Collections.Generic.Dictionary<goodCategory, System.Collections.Generic.Dictionary<goodQuality, int>>();
    /// <summary>
    /// Keys are goodId values cast to uint; removal leaves an entry at zero instead of deleting it.
    /// </summary>
    private System.Collections.Generic.Dictionary<uint, int> storedGoods = new System.Collections.Generic.Dictionary<uint, int>();

    public void AddGoods(goodId id, int amount)
    {
        if (storedGoods.ContainsKey((uint)id))
        {
            storedGoods[(uint)id] += amount;
        }
        else
        {
            storedGoods[(uint)id] = amount;
        }

        goodCategory category = GameController.instance.mBaseGoods[id].category;
        goodQuality quality = GameController.instance.mBaseGoods[id].mQuality;

        if (!numItemsPerCategoryAndQuality.ContainsKey(category))
        {
            numItemsPerCategoryAndQuality[category] = new System.Collections.Generic.Dictionary<goodQuality, int>();
            numItemsPerCategoryAndQuality[category][quality] = amount;
        }
        else if (!numItemsPerCategoryAndQuality[category].ContainsKey(quality))
        {
            numItemsPerCategoryAndQuality[category][quality] = amount;
        }
        else
        {
            numItemsPerCategoryAndQuality[category][quality] += amount;
        }
    }

    public int RemoveGoods(goodId id, int amount)
    {
        if (amount == 0)
        {
            return 0;
        }
        if (storedGoods.ContainsKey((uint)id))
        {
            // Removal is capped at what is held: holding 3 and asking for 5 removes 3 and returns
            // 3.
            if (storedGoods[(uint)id] < amount)
            {
                amount = storedGoods[(uint)id];
            }

            storedGoods[(uint)id] -= amount;

            goodCategory category = GameController.instance.mBaseGoods[id].category;
            goodQuality goodQuality = GameController.instance.mBaseGoods[id].mQuality;

            // Indexes directly, relying on AddGoods having created this category and quality entry
            // when the id was first stored.
            numItemsPerCategoryAndQuality[category][goodQuality] -= amount;

            return amount;

        }
        return 0;
    }

    public int GetNumGoods(goodId id)
    {
        if (storedGoods.ContainsKey((uint)id))
        {
            return storedGoods[(uint)id];
        }
        return 0;
    }

    /// <summary>
    /// Adds up only the basic, luxury, noble and plain totals.
    /// </summary>
    public int GetNumGoods(goodCategory category)
    {
        int value = GetNumGoods(category, goodQuality.basic);
        value += GetNumGoods(category, goodQuality.luxury);
        value += GetNumGoods(category, goodQuality.noble);
        value += GetNumGoods(category, goodQuality.plain);

        return value;
    }

    public int GetNumGoods(goodCategory category, goodQuality quality)
    {
        if (!numItemsPerCategoryAndQuality.ContainsKey(category))
        {
            return 0;
        }
        if (!numItemsPerCategoryAndQuality[category].ContainsKey(quality))
        {
            return 0;
        }
        return numItemsPerCategoryAndQuality[category][quality];
    }

    public int RemoveGoods(goodCategory category, goodQuality quality, int amount)
    {
        int finalAmount = amount;

        // IMPORTANT because we are actually removing items in the function call from the dictionary
        System.Collections.Generic.Dictionary<uint, int> storedGoodsBackup = new System.Collections.Generic.Dictionary<uint, int>(storedGoods);

        // Loops over the copy because RemoveGoods by id writes to storedGoods, and changing a
        // dictionary while enumerating it throws.
        foreach (System.Collections.Generic.KeyValuePair<uint, int> storedGood in storedGoodsBackup)
        {
            if (storedGood.Value > 0)
            {
                goodCategory goodCategory = GameController.instance.mBaseGoods[(goodId)storedGood.Key].category;
                goodQuality goodQuality = GameController.instance.mBaseGoods[(goodId)storedGood.Key].mQuality;

                if (category == goodCategory &&
                    quality == goodQuality)
                {
                    // For a request of 5 across ids holding 2 and 4: the first gives 2, leaving 3;
                    // the second gives 3, and the loop stops. If matching stock runs out first,
                    // the return is less than amount.
                    int removed = RemoveGoods((goodId)storedGood.Key, finalAmount);
                    finalAmount -= removed;
                    if (finalAmount == 0)
                    {
                        break;
                    }
                }
            }
        }

        return amount - finalAmount;
    }

    public float GetFeePercentageForGood(
        goodId id
    )
    {
        // Returns the same configured share whatever id is passed.
        return GameController.instance.generalConfig.factionFeeShare;
    }

    public System.Collections.Generic.Dictionary<uint, int> StoredGoods
    {
        get
        {
            // Hands out the live dictionary, so edits made through it do not update the category
            // totals.
            return storedGoods;
        }
    }
}
