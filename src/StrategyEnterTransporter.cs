/*
 * Plans a turn aimed at enemy transporters. The IsShipAttacked override restricts every target
 * search to transporters, and each non-transporter that stays in place fires on one transporter
 * with useCannonBalls turned off. Ships only move when the opponent is fleeing, and then through
 * the shared attack-position filling.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class StrategyEnterTransporter : Strategy {
    public StrategyEnterTransporter() {

    }
    public StrategyEnterTransporter(Combatant player, Combatant opponent) : base(player, opponent) {

    }
    public override void Recalculate() {
        if (IsAvailable()) {
            base.Recalculate();
            CalculateMovement();
            CalculateAttacks();
        }
    }

    public override List<BattleStrategy> GetPossibleCounterStrategies() {
        // Most aggresive strategies must be at the end of the list
        return new List<BattleStrategy>() { BattleStrategy.EnterFreighters, BattleStrategy.MaximumDamage, BattleStrategy.Protection };
    }
    /// <summary>
    /// The first matching check wins. If the opponent's summed Hull is below 20% of its summed
    /// MaxHull, the result is Flee (Hull 30 of 200 is under 40). Otherwise an opponent front-row
    /// transporter next to the player's front row gives Protection. Then a player transporter
    /// reachable by opponent non-transporters gives EnterFreighters. Anything else gives
    /// MaximumDamage.
    /// </summary>
    protected override BattleStrategy CalculateCounterStrategyFor() {
        int sumHull = 0;
        int sumMaxHull = 0;
        foreach (BattleShip ship in opponent.battleShips) {
            sumHull += ship.Hull;
            sumMaxHull += ship.MaxHull;
        }
        if (sumHull < 0.2f * sumMaxHull) {
            return BattleStrategy.Flee;
        }
        if (HasAttackableTransporter(opponent, player, true)) {
            return BattleStrategy.Protection;
        }
        if (HasAttackableTransporter(player, opponent, false)) {
            return BattleStrategy.EnterFreighters;
        }
        return BattleStrategy.MaximumDamage;
    }

    protected override bool IsShipAttacked(BattleShipType type) {
        return type == BattleShipType.transporter;
    }
    /// <summary>
    /// When the opponent is not fleeing, no move is planned and every ship keeps futurePos equal to
    /// pos.
    /// </summary>
    private void CalculateMovement() {
        if (opponent.isFleeing) {
            MoveAllShipsOnAttackPositions();
        }
    }

    /// <summary>
    /// A ship attacks only if it can shoot, is not a transporter and was given no move. That test
    /// is why CalculateMovement has to run first.
    /// </summary>
    private void CalculateAttacks() {
        List<BattleShip> shipsAbleToAttack = new List<BattleShip>();
        foreach (BattleShip ship in player.battleShips) {
            if (!ship.CanShoot) {
                continue;
            }
            if (ship.futurePos != ship.pos) {
                continue;
            }
            if (ship.Type == BattleShipType.transporter) {
                continue;
            }
            shipsAbleToAttack.Add(ship);
        }
        foreach (BattleShip ship in shipsAbleToAttack) {
            BattleShip target = GetBestTargetFor(ship);
            if (target != null) {
                AttackAction action = new AttackAction(ship, target, true);
                action.useCannonBalls = false;
                attackActions.Add(action);
            }
        }
    }

    private BattleShip GetBestTargetFor(BattleShip ship) {
        List<BattleShip> potentialTargets = GetPotentialAttackTargets(ship);
        if (potentialTargets.Count == 0) {
            return null;
        }
        // Targets with Sails above zero come first, fewest first, and targets at zero or below
        // come last. For example, sails of 2, 5 and 0 sort as 2, 5, 0. Non-protector attackers
        // apply the same rule to Moral.
        potentialTargets.Sort((s1, s2) => {
            // Protectors try to attack transporters without sails
            if (ship.Type == BattleShipType.protector) {
                if (s1.Sails <= 0 && s2.Sails > 0) {
                    return 1;
                }
                if (s1.Sails > 0 && s2.Sails <= 0) {
                    return -1;
                }
                if (s1.Sails <= 0 && s2.Sails <= 0) {
                    return 0;
                }
                if (s1.Sails < s2.Sails) {
                    return -1;
                }
                else if (s1.Sails > s2.Sails) {
                    return 1;
                }
                return 0;
            }
            // Warships try to attack transporters without moral
            else {
                if (s1.Moral <= 0 && s2.Moral > 0) {
                    return 1;
                }
                if (s1.Moral > 0 && s2.Moral <= 0) {
                    return -1;
                }
                if (s1.Moral <= 0 && s2.Moral <= 0) {
                    return 0;
                }
                if (s1.Moral < s2.Moral) {
                    return -1;
                }
                else if (s1.Moral > s2.Moral) {
                    return 1;
                }
                return 0;
            }
        });
        return potentialTargets[0];
    }
}
