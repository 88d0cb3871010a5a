/*
 * Delivery goal that counts units of one good sold by the controlled player to a chosen town and
 * finishes when the running total reaches numGoods. Sold amounts accumulate in the base's
 * _numFulfilledConditions and are compared with _numTotalConditions.
 */
using UnityEngine;

public class MissionDeliverGoodsTutorial : Mission
{ 
    goodId id;
    Town targetTown;
    string _descriptionKey;
    string _captionKey;
    
    public MissionDeliverGoodsTutorial () : base()
    {
    }

    public MissionDeliverGoodsTutorial(goodId id, Town targetTown, int numGoods, string caption, string description)
    {
        // numGoods becomes _numTotalConditions, the threshold checked in OnMissionEvent.
        _type = MissionType.Mission;
        _numTotalConditions = numGoods;
         this.id = id;
         this.targetTown = targetTown;
         _captionKey = caption;
         _descriptionKey = description;
    } 

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);
        
        if (missionEvent.type == MissionEvent.EventType.GoodSold)
        {
            MissionEventGoodSold ev = (MissionEventGoodSold)missionEvent;
            if (ev.seller == GameController.instance.ControlledPlayer)
            {
                // All three filters must pass: seller is the controlled player, buyer is
                // targetTown, and the traded good matches id.
                if (ev.buyer == targetTown)
                {
                    if (ev.tradeInfo.id == id)
                    {
                        _numFulfilledConditions += ev.tradeInfo.count;
                        // Counts add up across sales: with a target of 20, sales of 12 then 10
                        // give 22 and complete the step; overshoot is accepted.
                        if (_numFulfilledConditions >= _numTotalConditions)
                        {
                            accomplished = true;
                        }
                    }
                }
            }
        }
    } 

    public override string GetCaption()
    {
        return LocalizationManager.instance.GetLocalizedValue(this._captionKey);
    }

    public override string GetDescription()
    {
        return LocalizationManager.instance.GetLocalizedValue(_descriptionKey);
    }
}
