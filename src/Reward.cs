/*
 * Defines the effects a completed quest can have. Each effect is a Reward subclass that applies
 * itself to the town, the player and an optional convoy, and fills a UI element describing it.
 * Quests hold lists of these and call Apply at completion. Negative values, as built for malus,
 * use the same classes.
 */
using System;
using UnityEngine;

/// <summary>
/// Apply may receive a null convoy when no player ship is in harbor; each subclass here clears the
/// element with DisableAll before showing its own parts.
/// </summary>
public abstract class Reward : SerializableNoMonoBehaviour
{
    public abstract void Apply(Town town, Convoy convoy);
    public abstract void FillUIElement(QuestBonusAndMalus element);
}

[System.Serializable]
public class RewardMoney : Reward
{
    public RewardMoney()
    {
    }

    public RewardMoney(float money)
    {
        this.money = money;
    }

    float money;

    public override void Apply(Town town, Convoy convoy)
    {
        // Goes through the Money setter, so the amount is rounded to two decimals and the mission
        // event and achievements fire; negative values come from money malus.
        GameController.instance.ControlledPlayer.Money += money;
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.typeMoney.SetActive(true);
        element.value.text = Math.Round(money, 2).ToString() + "x";
    }
}

[System.Serializable]
public class RewardFamilyStanding : Reward
{
    public RewardFamilyStanding()
    {
    }

    public RewardFamilyStanding(float standingIncrease)
    {
        this.standingIncrease = standingIncrease;
    }

    float standingIncrease;

    public override void Apply(Town town, Convoy convoy)
    {
        // Only the flagship captain is passed along, and only when a convoy exists; otherwise the
        // list stays empty.
        System.Collections.Generic.List<Individual> captains = new System.Collections.Generic.List<Individual>();
        if (convoy != null)
        {
            captains.Add(convoy.FlagShip.Captain);
        }
        

        GameController.instance.playerFamily.council.CouncilFactionData.familyDiplomacy.ChangeStanding(GameController.instance.playerFamily, standingIncrease,captains);
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.tooltipValue.enabled = true;
        element.typeFamilyStanding.SetActive(true);
        element.standingValueChange.SetChange(standingIncrease);
    }
}

[System.Serializable]
public class RewardFactionStanding : Reward
{

    public RewardFactionStanding()
    {
    }

    public RewardFactionStanding(float standingIncrease)
    {
        this.standingIncrease = standingIncrease;
    }

    float standingIncrease;

    public override void Apply(Town town, Convoy convoy)
    {
        // Standing toward the Hanse in this town's council changes by the rounded value, so 2.6
        // becomes 3.
        town.Council.CouncilTownData.CouncilDiplomacy.ChangeStanding(factions.hanse,
            Mathf.RoundToInt(standingIncrease));
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.tooltipValue.enabled = true;
        element.typeHanseReputation.SetActive(true);
        element.standingValueChange.SetChange(standingIncrease);
    }
}

[System.Serializable]
public class RewardGoods : Reward
{
    public RewardGoods()
    {
    }

    public RewardGoods(goodId good, int amount)
    {
        this.good = good;
        this.amount = amount;
    }

    goodId good;
    int amount;

    /// <summary>
    /// Fills the player's ships in harbor in list order with what each has room for, then stores
    /// any remainder in the player family's kontor in a Hanse town; whatever still does not fit is
    /// not given.
    /// </summary>
    public override void Apply(Town town, Convoy convoy)
    {
        foreach (Ship ship in town.market.shipsInHarborList)
        {
            if (ship.realConvoy.owner == GameController.instance.ControlledPlayer)
            {
                int amountStored = ship.storage.CheckStorageSpace(good, amount);
                var tradeInformation = new TradeInformation(good, amountStored, 0, GameController.instance.currentDate, town);
                ship.storage.Store(tradeInformation);
                // The amount field itself is lowered, so after Apply it holds only what did not
                // fit on the ships.
                amount -= amountStored;

                if (amount == 0)
                {
                    break;
                }
            }
        }
     
        if (amount > 0 && town.mayor.faction == factions.hanse)
        {
            int amountStored = town.kontorStorages[GameController.instance.playerFamily].CheckStorageSpace(good, amount);
            var tradeInformation = new TradeInformation(good, amountStored, 0, GameController.instance.currentDate, town);
            town.kontorStorages[GameController.instance.playerFamily].Store(tradeInformation);
        }
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.typeGoods.gameObject.SetActive(true);
        element.typeGoods.sprite = GameController.instance.GetIconFromGoodId(good);
        // Shows the amount field, which is lower after Apply when the ships ran out of room.
        element.value.text = amount.ToString() + "x";
        element.tooltipGoods.SetAndDisplayNewKey("id_goodname_" + GameController.instance.mBaseGoods[good].mGoodNameID);
    }
}

[System.Serializable]
public class RewardCaptainPoints : Reward
{
    public RewardCaptainPoints()
    {
    }

    public RewardCaptainPoints(int additionalCaptainPoints)
    {
        this.additionalCaptainPoints = additionalCaptainPoints;
    }

    int additionalCaptainPoints;

    public override void Apply(Town town, Convoy convoy)
    {       
        // Without a convoy in harbor no captain gains points.
        if (convoy != null)
        {
            // Points are kept between 0 and 6.
            convoy.FlagShip.Captain.captainsPoints = (byte)Mathf.Clamp(convoy.FlagShip.Captain.captainsPoints + additionalCaptainPoints, 0, 6);
        }
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.typeCaptainPoints.SetActive(true);
        // Positive values get a plus sign; negative ones already carry a minus from ToString, and
        // zero shows as 0.
        element.value.text = additionalCaptainPoints > 0 ? "+" : string.Empty;
        element.value.text += additionalCaptainPoints.ToString();
    }
}

[System.Serializable]
public class RewardDiplomaticPoints : Reward
{
    public RewardDiplomaticPoints() { }

    public RewardDiplomaticPoints(int additionalDiplomaticPoints)
    {
        this.additionalDiplomaticPoints = additionalDiplomaticPoints;
    }

    private int additionalDiplomaticPoints;

    public override void Apply(Town town, Convoy convoy)
    {
        if (convoy != null)
        {
            // Same 0 to 6 clamp as captain points: 5 plus 3 gives 6, and 1 minus 2 gives 0.
            convoy.FlagShip.Captain.diplomaticPoints = (byte)Mathf.Clamp(convoy.FlagShip.Captain.diplomaticPoints + additionalDiplomaticPoints, 0, 6);
        }
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.typeDiplomaticPoints.SetActive(true);
        element.value.text = additionalDiplomaticPoints > 0 ? "+" : string.Empty;
        element.value.text += additionalDiplomaticPoints.ToString();
    }
}

[System.Serializable]
public class RewardProvisionsFilledUp : Reward
{
    public override void Apply(Town town, Convoy convoy)
    {
        if (convoy != null)
        {
            // Adds as many supplies as the convoy's total supply space.
            convoy.AddSupplies(convoy.TotalSupplySpace);
        }
    }

    public override void FillUIElement(QuestBonusAndMalus element)
    {
        element.DisableAll();
        element.typeProvisions.SetActive(true);
        // Shows a localized maximum label instead of a number.
        element.value.text = LocalizationManager.instance.GetLocalizedValue("id_ui_max_amount");
    }
}
