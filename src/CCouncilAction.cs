/*
 * Trade measures a council imposes on a target faction for one good. The base class answers
 * neutrally: price modifiers of 1 and nothing forbidden. Each subclass overrides one check and
 * reacts only when the queried good and the relevant faction match. TradeBanBuy and CustomBuy test
 * the trader's own faction. TradeBanSell and CustomSell test the faction of the origin town's
 * trader. CreateMessageData builds the localized notice that BaseCouncil posts with addAction true
 * when an action is added and false when it is removed.
 */
using System;
using UnityEngine;

public abstract class CCouncilAction : SerializableNoMonoBehaviour {

	/// <summary>
	/// Only the subclasses' parameterised constructors set these; their parameterless constructors
	/// leave the good at its default and both factions at factions.none.
	/// </summary>
	protected goodId good;
	protected factions initiatingFaction = factions.none;
    protected factions targetFaction = factions.none;

    public goodId GoodId {
        get {
            return good;
        }
    }
    public factions InitiatingFaction {
        get {
            return initiatingFaction;
        }
    }
    public factions TargetFaction {
        get {
            return targetFaction;
        }
    }
    
    /// <summary>
    /// A return of 1 is the neutral modifier used when an action does not touch buying prices.
    /// </summary>
    public virtual float CalculatePriceToBuyGoodModifier(PlayerTrader trader, goodId id) {
	    return 1;
    }



        public virtual float CalculatePriceToSellGoodModifier(PlayerTrader trader, goodId id, Town origin)
        {
        return 1;
        
        }
    public virtual bool IsForbiddenToBuy(PlayerTrader trader, goodId id) {
	    return false;
    }
    
    public virtual bool IsForbiddenToSell(PlayerTrader trader, goodId id, Town origin) {
	    return false;
    }

    public abstract MessageData CreateMessageData(bool addAction);
}

/// <summary>
/// Handhabt den Verkauf von Gütern
/// </summary>
public class TradeBanBuy : CCouncilAction
{
    public TradeBanBuy() {
    }

    public TradeBanBuy(goodId id, factions targetFaction, factions initiatingFaction)
    {
        this.good = id;
        this.initiatingFaction = initiatingFaction;
        this.targetFaction = targetFaction;
    }
    
    public override bool IsForbiddenToBuy(PlayerTrader trader, goodId id) {
        // Buying is blocked only for this good and only for a trader whose faction is the ban's
        // target.
        return (id == good && trader.Data.Faction == this.targetFaction);
    }

    public override MessageData CreateMessageData(bool addAction){
        // Returns null unless the controlled player's faction is the initiator or the target.
        // Faction keys fill placeholder slots 0 and 1 and the good name fills good slot 0.
        // Revoking appends "_revoked" to both text keys.
        if(initiatingFaction != GameController.instance.ControlledPlayer.Data.Faction &&
            targetFaction != GameController.instance.ControlledPlayer.Data.Faction){
            return null;
        }
        MessageData m = new MessageData();
        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(initiatingFaction, 0);
        helper.AddKeyForFaction(targetFaction, 1);
        helper.AddKeyForGood(GameController.instance.mBaseGoods[good].mGoodNameID, 0);
        m.replacedValues = helper.KeyValues;
        m.titleKey = "id_message_title_trade_ban_sell";
        m.descriptionKey = "id_message_description_trade_ban_sell";
        m.messageType = MessageDataType.factionCouncil;
        if(!addAction) {
            m.titleKey += "_revoked";
            m.descriptionKey += "_revoked";
        }
        return m;
    }
}

public class TradeBanSell : CCouncilAction
{
    public TradeBanSell(){
    }

    public TradeBanSell(goodId id, factions targetFaction, factions initiatingFaction) {
        this.good = id;
        this.initiatingFaction = initiatingFaction;
        this.targetFaction = targetFaction;
    }


    public override bool IsForbiddenToSell(PlayerTrader trader, goodId id, Town origin) {
       // The check uses the faction of the origin town's trader, not the trader passed in, so the
       // ban applies by where the good is sold.
       return (id == good && origin.Trader.Data.Faction == this.targetFaction);
    }

   

    public override MessageData CreateMessageData(bool addAction) {
        if(initiatingFaction != GameController.instance.ControlledPlayer.Data.Faction &&
            targetFaction != GameController.instance.ControlledPlayer.Data.Faction){
            return null;
        }
        MessageData m = new MessageData();
        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(initiatingFaction, 0);
        helper.AddKeyForFaction(targetFaction, 1);
        helper.AddKeyForGood(GameController.instance.mBaseGoods[good].mGoodNameID, 0);
        m.replacedValues = helper.KeyValues;
        m.titleKey = "id_message_title_trade_ban_buy";
        m.descriptionKey = "id_message_description_trade_ban_buy";
        m.messageType = MessageDataType.factionCouncil;
        if(!addAction) {
            m.titleKey += "_revoked";
            m.descriptionKey += "_revoked";
        }
        return m;
    }
}

public class CustomBuy : CCouncilAction {

    /// <summary>
    /// Mult starts at 1 and the constructor adds customValue, so 0.07 gives 1.07. The parameterless
    /// constructor leaves Mult at 1 and customValue at 0.
    /// </summary>
    float Mult = 1;
    float customValue;
    public CustomBuy() {
    }
    public CustomBuy(goodId id, factions targetFaction, factions initiatingFaction, float customValue) {
        this.good = id;
        this.initiatingFaction = initiatingFaction;
        this.targetFaction = targetFaction;
        this.customValue = customValue;
        Mult += customValue;

    }

    public float CustomValue {
        get {
            return customValue;
        }
    }
    public override float CalculatePriceToBuyGoodModifier(PlayerTrader trader, goodId id) {
        // The surcharge multiplier applies only when both the good and the trader's faction match;
        // every other query gets the neutral 1.
        if(good == id && trader.Data.Faction == targetFaction) {
            return Mult;
        }
        return 1;
    }


    public override MessageData CreateMessageData(bool addAction) {
        if(initiatingFaction != GameController.instance.ControlledPlayer.Data.Faction &&
            targetFaction != GameController.instance.ControlledPlayer.Data.Faction) {
            return null;
        }
        MessageData m = new MessageData();
        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(initiatingFaction, 0);
        helper.AddKeyForFaction(targetFaction, 1);
        helper.AddKeyForGood(GameController.instance.mBaseGoods[good].mGoodNameID, 0);
        // The multiplier is turned back into a whole percentage: (1.07 - 1) * 100 is about
        // 7.0000005 and rounds to 7.
        float value = (float)System.Math.Round((Mult - 1) * 100, 0);
        helper.AddKeyForValue(value, 0);
        m.replacedValues = helper.KeyValues;
        m.titleKey = "id_message_title_custom_buy";
        m.descriptionKey = "id_message_description_custom_buy";
        m.messageType = MessageDataType.factionCouncil;
        if(!addAction) {
            m.titleKey += "_revoked";
            m.descriptionKey += "_revoked";
        }
        return m;
    }
}

public class CustomSell : CCouncilAction {

    float Mult = 1;
    float customValue;
    public CustomSell() {
    }
    public CustomSell(goodId id, factions targetFaction, factions initiatingFaction, float customValue) {
        this.good = id;
        this.initiatingFaction = initiatingFaction;
        this.targetFaction = targetFaction;
        this.customValue = customValue;
        Mult += customValue;
    }

    public float CustomValue {
        get {
            return customValue;
        }
    }
    public override float CalculatePriceToSellGoodModifier(PlayerTrader trader, goodId id, Town origin) {
        // As with TradeBanSell, the faction tested is that of the origin town's trader.
        if(good == id && origin.Trader.Data.Faction == targetFaction) {
            return Mult;
        }
        return 1;
    }


    public override MessageData CreateMessageData(bool addAction) {
        if(initiatingFaction != GameController.instance.ControlledPlayer.Data.Faction &&
            targetFaction != GameController.instance.ControlledPlayer.Data.Faction) {
            return null;
        }
        MessageData m = new MessageData();
        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(initiatingFaction, 0);
        helper.AddKeyForFaction(targetFaction, 1);
        helper.AddKeyForGood(GameController.instance.mBaseGoods[good].mGoodNameID, 0);
        // The display percent works as in CustomBuy; a multiplier of 1.06 shows as 6.
        float value = (float)System.Math.Round((Mult-1)*100, 0 );
        helper.AddKeyForValue(value,0);
        m.replacedValues = helper.KeyValues;
        m.titleKey = "id_message_title_custom_sell";
        m.descriptionKey = "id_message_description_custom_sell";
        m.messageType = MessageDataType.factionCouncil;
        if(!addAction) {
            m.titleKey += "_revoked";
            m.descriptionKey += "_revoked";
        }
        return m;
    }
}
