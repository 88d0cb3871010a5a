/*
 * Base council behaviour shared by faction and town councils, with virtual defaults that do
 * nothing or return neutral values. GetFaction tests the runtime type to read the faction from the
 * matching data object. AddCouncilAction stores an action in the faction council's tradeEvents
 * under its good id, posts a message if one is built, and tells the target faction's council who
 * added it. The CreateRandom methods build bans and customs in which this council's faction is the
 * initiator and a random other faction is the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseCouncil : SerializableMonoBehaviourWithLocation {

	public BaseCouncil() {
	}

    /// <summary>
    /// A FactionCouncil reads its faction from CouncilFactionData, a TownCouncil from
    /// CouncilTownData; any other subclass gets factions.none.
    /// </summary>
    public virtual factions GetFaction() {
        factions faction = factions.none;
        if(this is FactionCouncil) faction = (this as FactionCouncil).CouncilFactionData.Faction;
        else
        if(this is TownCouncil) faction = (this as TownCouncil).CouncilTownData.Faction;
        return faction;
    }

	public virtual float GetMoney() {
        return 0;
    }
    
    public virtual void AddMoney(float amount_) {
    }
    
    public virtual int GetLastQuarterWithUpdate() {
        return -1;
    }

	public virtual List<Town> GetTownsWithCouncilMayor() {
		return null;
	}
	
	public virtual void GatherTownsWithFactionMayor() {
	}

    public virtual void InitiateCouncilSession(ECouncilSessionTopic topic_) {
    }

	public override UnityEngine.Transform GetLocationTransform() {
		return this.transform;
	}

    /// <summary>
    /// Adds an action to the faction council's trade events
    /// </summary>
    /// <param name="action"></param>
    public void AddCouncilAction(CCouncilAction action) {
        // While preventEvents is set, the action is neither stored, announced nor passed to the
        // target council.
        if(GameController.instance.preventEvents)  return;


        (this as FactionCouncil).CouncilFactionData.tradeEvents[action.GoodId] = action;

        // tradeEvents is keyed by good id, so a new action on a good replaces any earlier one for
        // that good. CreateMessageData returns null when the controlled player's faction is not
        // involved, and then no message is posted.
        MessageData message = action.CreateMessageData(true);
        if(message != null){
            message.locationName = string.Empty;
            MessageSystem.instance.AddMessage(message);
        }
        // The action is stored on this council, but the council of its target faction is also
        // notified and told which faction initiated it.
        FactionCouncil targetCouncil = CouncilManager.instance.GetCouncil(action.TargetFaction) as FactionCouncil;
        targetCouncil.NotifyCouncilActionAddedBy(action.InitiatingFaction, action);
    }

    /// <summary>
    /// Removes a specified CCouncilAction from the faction council's trade events
    /// </summary>
    /// <param name="action"></param>
    public void RemoveCouncilAction(CCouncilAction action) {
        (this as FactionCouncil).CouncilFactionData.tradeEvents.Remove(action.GoodId);
        // The entry was removed by good id, so whatever action was stored for that good is
        // dropped. The message is then built with addAction false, which selects the "_revoked"
        // text keys.
        MessageData message = action.CreateMessageData(false);
        if(message != null) {
            message.locationName = string.Empty;
            MessageSystem.instance.AddMessage(message);
        }


    }

    /// <summary>
    /// Test methode, damit der Spieler kann sehen wie Aktionen vom Rat auftreten und wie man Aktionen entfernt
    /// </summary>
    public void DoDummyCouncilBan() {
        // Here this council's faction becomes the ban's target and the random other faction its
        // initiator, and the action is added to that other faction's council.
        factions otherFaction = GameController.instance.GetRandomFactionExceptOf(GetFaction());
        TradeBanSell dummy = new TradeBanSell(goodId.PelzeLuxus, this.GetFaction(), otherFaction);
        FactionCouncil council = CouncilManager.instance.GetCouncil(otherFaction) as FactionCouncil;
        council.AddCouncilAction(dummy);
    }

    public void DoDummyCouncilCustom()
    {
        // GetRandomFaction has no exclusion here, so the chosen faction may equal this council's
        // own. A custom value of 0.07 gives the action a multiplier of 1.07.
        factions otherFaction = GameController.instance.GetRandomFaction();
        CustomSell dummy = new CustomSell(goodId.PelzeLuxus, this.GetFaction(), otherFaction, 0.07f);
        FactionCouncil council = CouncilManager.instance.GetCouncil(otherFaction) as FactionCouncil;
        council.AddCouncilAction(dummy);
    }

    /// <summary>
    /// Erzeugt zufällige Ereignisse
    /// </summary>
    protected CCouncilAction CreateRandomBuyBan() {
        // The random other faction is passed as the target and this council's faction as the
        // initiator, matching the constructor's (id, target, initiator) order.
        goodId id = GetRandomGoodId();
        factions otherFaction = GameController.instance.GetRandomFactionExceptOf(GetFaction());
        TradeBanBuy r = new TradeBanBuy(id, otherFaction, this.GetFaction());
        return r;
    }

    protected CCouncilAction CreateRandomSellBan() {
        goodId id = GetRandomGoodId();
        factions otherFaction = GameController.instance.GetRandomFactionExceptOf(GetFaction());
        TradeBanSell r = new TradeBanSell(id, otherFaction, this.GetFaction());
        return r;
    }

    protected CCouncilAction CreateRandomSellCustom(){
        goodId id = GetRandomGoodId();
        // The value is drawn between 0.05 and 0.08 and rounded to two decimals; for example,
        // 0.0637 becomes 0.06, giving CustomSell a multiplier of 1.06.
        factions otherFaction = GameController.instance.GetRandomFactionExceptOf(GetFaction());
        //floats 0.05f bis 0.08f
        float customValue = (float)System.Math.Round(UnityEngine.Random.Range(0.05f, 0.08f),2);
        CustomSell r = new CustomSell(id,otherFaction,this.GetFaction(),customValue);
        return r;
        
    }

    protected CCouncilAction CreateRandomBuyCustom() {
        goodId id = GetRandomGoodId();
        factions otherFaction = GameController.instance.GetRandomFactionExceptOf(GetFaction());
        float customValue = (float)System.Math.Round(UnityEngine.Random.Range(0.05f, 0.08f), 2);
        CustomBuy r = new CustomBuy(id, otherFaction, this.GetFaction(), customValue);
        return r;

    }

    /// <summary>
    /// rand.Next(1, count) yields ids from 1 to count minus 1. The loop redraws until the id is a
    /// key of mBaseGoods and IsKnownInEurope accepts it.
    /// </summary>
    protected goodId GetRandomGoodId() {
        System.Random rand = new System.Random();
        goodId id = (goodId)rand.Next(1, GameController.instance.mBaseGoods.Keys.Count);
        while(!GameController.instance.mBaseGoods.ContainsKey(id) || !GameController.instance.IsKnownInEurope(id)) {
            id = (goodId)rand.Next(1, GameController.instance.mBaseGoods.Keys.Count);
        }
        return id; 
    }

	public virtual void WriteSessionHistory(ECouncilSessionTopic topic_, int gameMonths_) {
	}
}
