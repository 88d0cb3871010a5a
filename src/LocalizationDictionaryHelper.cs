/*
 * Builds placeholder substitutions for localized templates and turns game enums and goods into
 * localization keys and text. On an instance, the AddKeyFor methods fill KeyValues with bracketed
 * placeholders, and Replace fetches a template from LocalizationManager and substitutes each
 * placeholder. The static helpers map each value to an "id_..." key; the switch-based ones fall
 * back to the enum name when a value is not listed, and most then return the localized text.
 * NotifyLanguageChange walks every loaded GameObject and asks text-showing components to rebuild
 * their text in the current language.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationDictionaryHelper  
{
    /// <summary>
    /// Maps placeholder to replacement text. Dictionary.Add throws on a duplicate key, so adding
    /// the same kind with the same index twice on one helper throws.
    /// </summary>
    public Dictionary<string, string> KeyValues = new Dictionary<string, string>();

    public void AddKeyForFaction(factions faction, int index = 0)
    {
        // Index 0 (or any negative index) gives "[FACTION]", and index 2 gives "[FACTION2]". Index
        // 1 gives "[FACTION1]", which is a different placeholder from index 0.
        string key = "[FACTION";
        if (index > 0)
        {
            key += index;
        }
        key += "]";
        KeyValues.Add(key, LocalizeFaction(faction));
    }

    public void AddKeyForGood(string goodIdName, int index = 0)
    {
        string key = "[GOOD";
        if (index > 0)
        {
            key += index;
        }
        key += "]";
        KeyValues.Add(key, LocalizeGood(goodIdName));
    }

    public void AddKeyForValue(float value, int index = 0)
    {
        string key = "[VALUE";
        if (index > 0)
        {
            key += index;
        }
        key += "]";
        // float.ToString() formats with the current culture, so 2.5 can appear as "2,5" on some
        // systems.
        KeyValues.Add(key, value.ToString());
    }

    public void AddKeyForString(string value, int index = 0)
    {
        string key = "[STRING";
        if (index > 0)
        {
            key += index;
        }
        key += "]";
        // A null value is accepted here; in Replace, string.Replace with a null new value removes
        // the placeholder.
        KeyValues.Add(key, value);
    }

    public string Replace(string key)
    {
        // A key with no localized text yields the missing-text string, and substitution still runs
        // on it.
        string value = LocalizationManager.instance.GetLocalizedValue(key);
        if (KeyValues != null)
        {
            foreach (KeyValuePair<string, string> kvp in KeyValues)
            {
                // Every placeholder ends in "]", so "[VALUE]" never matches inside "[VALUE1]".
                // Substitution follows dictionary enumeration order, so a replacement that itself
                // contains a placeholder may or may not be substituted later.
                value = value.Replace(kvp.Key, kvp.Value);
            }
        }
        return value;
    }

    public static string LocalizeFaction(factions faction)
    {
        // For example, a faction whose enum name is X is looked up under "id_faction_X".
        string key = "id_faction_" + faction.ToString();
        return LocalizationManager.instance.GetLocalizedValue(key);
    }

    public static string LocalizeStrategy(BattleStrategy strategy)
    {
        // Strategies without a case below are looked up under their bare enum name. Regroup is
        // looked up under the sacrifice-transporters key.
        string key = strategy.ToString();

        switch (strategy)
        {
            case BattleStrategy.EnterFreighters:
                key = "id_battle_strategy_enter_freighters";
                break;
            case BattleStrategy.MaximumDamage:
                key = "id_battle_strategy_maximum_damage";
                break;
            case BattleStrategy.Protection:
                key = "id_battle_strategy_protection";
                break;
            case BattleStrategy.Regroup:
                key = "id_battle_strategy_sacrifice_transporters";
                break;
			case BattleStrategy.Flee:
				key = "id_battle_strategy_flee";
				break;


        }

        return LocalizationManager.instance.GetLocalizedValue(key);
    }

    public static string LocalizeShipType(ShipType type)
    {
        // These literal keys must match the loca file exactly; unlisted types fall back to the
        // enum name.
        string key = type.ToString();

        switch (type)
        {
            case ShipType.cog:
                key = "id_shiptypeCog";
                break;
            case ShipType.carrack:
                key = "id_shiptypeCarrack";
                break;
            case ShipType.flute:
                key = "id_shiptypeFlute";
                break;
            case ShipType.galleon:
                key = "id_shiptypeGaleon";
                break;
            case ShipType.liner:
                key = "id_shiptypeLiner";
                break;
            case ShipType.frigate:
                key = "id_shiptypeFrigate";
                break;
        }

        return LocalizationManager.instance.GetLocalizedValue(key);
    }

    /// <summary>
    /// Returns the key itself rather than localized text; LocalizeShipTypeHelp wraps it to get the
    /// text.
    /// </summary>
    public static string GetShipTypeHelpKey(ShipType type)
    {
        string key = type.ToString();

        switch (type)
        {
            case ShipType.carrack:
                key = "id_tut_shiptypeCarrack";
                break;
            case ShipType.cog:
                key = "id_tut_shiptypeCog";
                break;
            case ShipType.flute:
                key = "id_tut_shiptypeFlute";
                break;
            case ShipType.frigate:
                key = "id_tut_shiptypeFrigate";
                break;
            case ShipType.galleon:
                key = "id_tut_shiptypeGalleon";
                break;
            case ShipType.liner:
                key = "id_tut_shiptypeLiner";
                break;
        }
        return key;
    }
    public static string LocalizeShipTypeHelp(ShipType type)
    {
        return LocalizationManager.instance.GetLocalizedValue(GetShipTypeHelpKey(type));
    }

    public static string LocalizeBattleShipType(BattleShipType type)
    {
        string key = type.ToString();

        switch (type)
        {
            case BattleShipType.transporter:
                key = "id_battleShipTypeTransporter";
                break;
            case BattleShipType.warship:
                key = "id_battleShipTypeWarship";
                break;
            case BattleShipType.protector:
                key = "id_battleShipTypeProtector";
                break;
        }

        return LocalizationManager.instance.GetLocalizedValue(key);
    }

    /// <summary>
    /// Returns the key itself rather than localized text, with the enum name as fallback;
    /// LocalizeBattleShipTypeHelp wraps it.
    /// </summary>
    public static string GetBattleShipTypeHelpKey(BattleShipType type)
    {
        string key = type.ToString();

        switch (type)
        {
            case BattleShipType.transporter:
                key = "id_tut_battleShipTypeTransporter";
                break;
            case BattleShipType.warship:
                key = "id_tut_battleShipTypeWarship";
                break;
            case BattleShipType.protector:
                key = "id_tut_battleShipTypeProtector";
                break;
        }      
        return key;
    }

    public static string LocalizeBattleShipTypeHelp(BattleShipType type)
    {
        return LocalizationManager.instance.GetLocalizedValue(GetBattleShipTypeHelpKey(type));
    }

    public static string LocalizeGood(string goodIdName)
    {
        return LocalizationManager.instance.GetLocalizedValue("id_goodname_" + goodIdName);
    }

    public static string LocalizeGood(goodId goodId)
    {
        // Goes through the good's mGoodNameID, so the result matches the string overload called
        // with that name.
        return LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[goodId].mGoodNameID);
    }

    public static string LocalizeGoodQuality(goodId id)
    {
        // Reads the good's quality from mBaseGoods and delegates to the quality overload.
        return LocalizeGoodQuality(GameController.instance.mBaseGoods[id].mQuality);
    }

    public static string LocalizeGoodQuality(goodQuality quality)
    {
        // The key is "id_ui_" followed by the quality's enum name.
        return LocalizationManager.instance.GetLocalizedValue("id_ui_" + quality.ToString());
    }

    public static string LocalizeGoodCategory(goodId id)
    {
        return LocalizeGoodCategory(GameController.instance.mBaseGoods[id].category);
    }

    public static string LocalizeGoodCategory(goodCategory category)
    {
        // The key is "id_ui_category_" followed by the category's enum name.
        return LocalizationManager.instance.GetLocalizedValue("id_ui_category_" + category.ToString());
    }
    
    // Changes the language of every LocalizedText component
    public static void NotifyLanguageChange()
    {
        // FindObjectsOfTypeAll also returns inactive objects and objects not in any scene, so
        // those components are refreshed too. GetComponent returns only the first component of
        // each type on a GameObject.
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];
        foreach (GameObject go in allObjects)
        {
            LocalizedText localizedText = go.GetComponent<LocalizedText>();
            if (localizedText != null)
            {
                // Re-applies the stored key and placeholder pairs, so the text is fetched again in
                // the new language while keeping its substitutions.
                localizedText.SetNewKey(localizedText.key, localizedText.keyValues);
            }

            WindowController windowController = go.GetComponent<WindowController>();
            if (windowController != null)
            {
                windowController.UpdateWindow();
            }            

            TooltipTrigger tooltipTrigger = go.GetComponent<TooltipTrigger>();
            // Uses Unity's implicit bool conversion of an Object, which here has the same effect
            // as the null checks around it.
            if (tooltipTrigger)
            {
                tooltipTrigger.RefreshKey();
            }

            CharCreatorTraitItem charCreatorTraitItem = go.GetComponent<CharCreatorTraitItem>();
            if (charCreatorTraitItem != null)
            {
                charCreatorTraitItem.UpdateTextAndTooltip();
            }

            LetterWindow letterWindow = go.GetComponent<LetterWindow>();
            if (letterWindow != null)
            {
                letterWindow.SetText();
            }

            MissionWindow missionWindow = go.GetComponent<MissionWindow>();
            if (missionWindow != null)
            {
                missionWindow.Refresh();
            }
        }
    }
}
