/*
 * Builds localized battle log lines from placeholder keys, keeps them in a list and sends each one
 * to the BattleUI when one is attached. Every entry goes through AddMessage, so the list and the
 * UI see the same order. AttachToUI replays the stored lines to a new UI. After deserialization
 * the list is rebuilt through AddMessage, so an attached UI receives the lines again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FightLog : SerializableNoMonoBehaviour
{
    private BattleUI ui;
    List<string> messages = new List<string>();

    public FightLog()
    {
        ui = null;
    }

    public FightLog(BattleUI ui)
    {
        this.ui = ui;
    }

    public void AddStrategySelection(Combatant combatant, BattleStrategy strategy)
    {
        var helper = new LocalizationDictionaryHelper();
        // Faction slot 0 gets the flagship captain's faction, and string slot 0 gets the localized
        // strategy name.
        helper.AddKeyForFaction(combatant.convoy.FlagShip.Captain.faction, 0);
        helper.AddKeyForString(LocalizationDictionaryHelper.LocalizeStrategy(strategy), 0);
        var message = helper.Replace("id_fight_log_strategy_selection");

        AddMessage(message);
    }

    public void AddDiceThrow(Combatant combatant, int value)
    {
        var helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(combatant.convoy.FlagShip.Captain.faction, 0);
        helper.AddKeyForValue(value, 0);
        var message = helper.Replace("id_fight_log_dice");

        AddMessage(message);
    }

    public void AddShipImmovable(BattleShip ship)
    {
        AddShipEvent(ship, "id_fight_log_cannot_move");
    }

    public void AddShipCanNotShoot(BattleShip ship)
    {
        AddShipEvent(ship, "id_fight_log_cannot_shoot");
    }

    public void AddShipEntered(BattleShip ship)
    {
        AddShipEvent(ship, "id_fight_log_entered");
    }

    public void AddShipDestroyed(BattleShip ship)
    {
        AddShipEvent(ship, "id_fight_log_destroyed");
    }

    public void AddWinner(Combatant winner)
    {
        AddFactionEndBattleEvent(winner, "id_fight_winner");
    }

    public void AddLoser(Combatant loser)
    {
        AddFactionEndBattleEvent(loser, "id_fight_loser");
    }

    public void AddFled(Combatant loser)
    {
        AddFactionEndBattleEvent(loser, "id_fight_fled");
    }

    public void AddAttackAction(AttackAction attackAction)
    {
        // An attacker equal to its defender is logged as a sinking, with one line instead of
        // damage lines.
        if (attackAction.attacker == attackAction.defender)
        {
            AddShipSinkAction(attackAction);
        }
        else
        {
            // Each stat gets its own lines and is skipped when its damage is not positive.
            AddAttackDamage(attackAction, attackAction.damageHull, "id_fight_log_base_damage_hull", "id_fight_log_cannon_hull", "id_fight_log_shield_hull");
            AddAttackDamage(attackAction, attackAction.damageSails, "id_fight_log_base_damage_sails", "id_fight_log_cannon_sails", "id_fight_log_shield_sails");
            AddAttackDamage(attackAction, attackAction.damageMoral, "id_fight_log_base_damage_moral", "id_fight_log_cannon_moral", "id_fight_log_shield_moral");
        }
    }

    public void AddAdditionalCaptainPointForWinner(Combatant winner)
    {
        var helper = new LocalizationDictionaryHelper();
        helper.AddKeyForString(winner.convoy.FlagShip.Captain.name, 0);
        var message = helper.Replace("id_fight_additional_point");

        AddMessage(message);
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        // When reading, the restored lines are copied aside and re-added one by one. An attached
        // UI then receives them, and the list keeps its order.
        if (!serializer.IsWriting())
        {
            var oldMessages = new List<string>();
            foreach (string message in messages)
            {
                oldMessages.Add(message);
            }
            messages.Clear();

            foreach (var message in oldMessages)
            {
                AddMessage(message);
            }
        }
    }

    public void AttachToUI(BattleUI ui)
    {
        this.ui = ui;
        // Replays every stored line to the new UI; later lines arrive through AddMessage.
        if (this.ui != null)
        {
            foreach (string message in messages)
            {
                ui.AddFightLogEntry(message);
            }
        }
    }

    private void AddShipSinkAction(AttackAction action)
    {
        var helper = new LocalizationDictionaryHelper();
        helper.AddKeyForString(action.defender.ship.mName, 0);

        AddMessage(helper.Replace("id_battle_sink_ship"));
    }

    private void AddAttackDamage(AttackAction action, int damage, string baseStringIdAttackDamage, string baseStringIdCannons, string baseStringIdShields)
    {
        if (damage > 0)
        {
            // The logged base is the cannon count for cannonballs and half of it otherwise, so 9
            // cannons firing chains show 4. It does not include the trait multiplier applied in
            // CalculateDamage.
            int baseDamage = action.attacker.Ammo == AmmoType.Cannonball ? action.attacker.ship.shipData.cannons : (action.attacker.ship.shipData.cannons / 2);
            
            var helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(action.attacker.ship.mName, 0);
            helper.AddKeyForString(action.defender.ship.mName, 1);
            // Value slots are 0 for the base, 1 for attack, 2 for the dice and 3 for this stat's
            // damage, taken before damageMultiplier.
            helper.AddKeyForValue(baseDamage, 0);
            helper.AddKeyForValue(action.attacker.ship.shipData.attack, 1);
            helper.AddKeyForValue(action.diceThrow, 2);
            helper.AddKeyForValue(damage, 3);

            AddMessage(helper.Replace(baseStringIdAttackDamage));

            if (action.isCannonMultiplierUsed)
            {
                var helper2 = new LocalizationDictionaryHelper();
                helper2.AddKeyForString(action.attacker.ship.mName, 0);
                // Shows the damage times cannonMultiplier, truncated: 7 at 2.0 shows 14.
                int difference = (int)(damage * action.cannonMultiplier);
                helper2.AddKeyForValue(difference, 0);
                AddMessage(helper2.Replace(baseStringIdCannons));
            }
            if (action.isShieldMultiplierUsed)
            {
                var helper2 = new LocalizationDictionaryHelper();
                helper2.AddKeyForString(action.defender.ship.mName, 0);
                // Shows the damage times damageMultiplier, truncated: 7 at 0.5 shows 3.
                int difference = (int)(damage * action.damageMultiplier);
                helper2.AddKeyForValue(difference, 0);
                AddMessage(helper2.Replace(baseStringIdShields));
            }
        }
    }

    private void AddMessage(string message)
    {
        // Each line goes to the UI, if any, and is always stored.
        if (ui != null)
        {
            ui.AddFightLogEntry(message);
        }

        messages.Add(message);
    }

    private void AddFactionEndBattleEvent(Combatant combatant, string baseId)
    {
        var helper = new LocalizationDictionaryHelper();
        helper.AddKeyForFaction(combatant.convoy.FlagShip.Captain.faction, 0);
        var message = helper.Replace(baseId);

        AddMessage(message);
    }

    private void AddShipEvent(BattleShip ship, string baseId)
    {
        var helper = new LocalizationDictionaryHelper();
        helper.AddKeyForString(ship.RealShip.mName, 0);
        var message = helper.Replace(baseId);

        AddMessage(message);
    }
}
