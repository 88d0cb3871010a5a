/*
 * Plans an all-out attack turn. Unless the opponent is fleeing, back-row shooters advance into
 * free front-row columns; when it is fleeing, movement falls back to the shared attack-position
 * filling. Every ship that can shoot, was not moved and is not in the back row then fires on its
 * highest-ranked target of any type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class StrategyMaximumDamage : Strategy {
    public StrategyMaximumDamage() {

    }
    public StrategyMaximumDamage(Combatant player, Combatant opponent) : base(player, opponent) {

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
    /// Uses the same checks and order as StrategyEnterTransporter. With no opponent ships both sums
    /// are 0, and 0 &lt; 0 is false, so Flee is not chosen.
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

    private void CalculateMovement() {
        if (!opponent.isFleeing) {
            List<BattleShip> shipsInBackRow = battleField.GetAllShipsInRow(player, BattleField.RowType.BackRow);
            List<BattleShip> warBattleShips = new List<BattleShip>();
            foreach (BattleShip ship in shipsInBackRow) {
                if (ship.IsDestroyed) {
                    continue;
                }
                if (!ship.CanMove) {
                    continue;
                }
                if (ship.IsEntered) {
                    continue;
                }
                if (!ship.CanShoot) {
                    continue;
                }
                warBattleShips.Add(ship);
            }
            List<int> frontRowFreeCols = battleField.GetAllFreeCols(player, BattleField.RowType.FrontRow);
            frontRowFreeCols.Sort();
            // Sort ships from left to right
            warBattleShips.Sort((s1, s2) => {
                int row;
                int col;
                int col2;
                battleField.ShipPosToBoardPos(s1.pos, out row, out col);
                battleField.ShipPosToBoardPos(s2.pos, out row, out col2);
                if (col < col2) {
                    return -1;
                }
                if (col == col2) {
                    return 0;
                }
                return 1;
            });
            int frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
            // Pairing is greedy from left to right. Each ship takes the lowest free column it can
            // reach, and that column is removed; a ship that reaches none stays where it is.
            // Example: ships in columns 1 and 4 with free columns 0 and 2 mean the column-1 ship
            // tries column 0 first.
            for (int i = 0; i < warBattleShips.Count; i++) { // There are never more ships than free cols in the front row (thats a front row condition)
                int found = -1;
                for (int j = 0; j < frontRowFreeCols.Count; j++) {
                    if (battleField.IsColInBackOrFrontRowReachable(warBattleShips[i], frontRowFreeCols[j], warBattleShips)) {
                        int futurePos = battleField.BoardPosToShipPos(frontRow, frontRowFreeCols[j]);
                        warBattleShips[i].futurePos = futurePos;
                        battleField.MoveBattleShip(warBattleShips[i], frontRow, frontRowFreeCols[j]);
                        MoveAction moveAction = new MoveAction(warBattleShips[i], futurePos);
                        moveActions.Add(moveAction);
                        found = j;
                        break;
                    }
                }
                if (found != -1) {
                    frontRowFreeCols.RemoveAt(found);
                }
            }
        }
        else {
            MoveAllShipsOnAttackPositions();
        }
    }

    private void CalculateAttacks() {
        List<BattleShip> shipsAbleToAttack = new List<BattleShip>();
        foreach (BattleShip ship in player.battleShips) {
            if (!ship.CanShoot) {
                continue;
            }
            if (ship.futurePos != ship.pos) {
                continue;
            }
            // Moved ships and back-row ships are skipped, so this must run after
            // CalculateMovement. Transporters are not filtered out here.
            int row;
            int col;
            battleField.ShipPosToBoardPos(ship.pos, out row, out col);
            // Ships in the back row don't attack in this strategy
            if (battleField.GetRowTypeFor(player, row) == BattleField.RowType.BackRow) {
                continue;
            }
            shipsAbleToAttack.Add(ship);
        }
        foreach (BattleShip ship in shipsAbleToAttack) {
            BattleShip target = GetBestTargetFor(ship);
            if (target != null) {
                AttackAction action = new AttackAction(ship, target, true);
                attackActions.Add(action);
            }
        }
    }

    private BattleShip GetBestTargetFor(BattleShip ship) {
        List<BattleShip> potentialTargets = GetPotentialAttackTargets(ship);
        if (potentialTargets.Count == 0) {
            return null;
        }
        // Two transporters compare by Sails plus Moral, lower first, so 3+2=5 comes before 4+4=8.
        // Two non-transporters of the same type, or two that both have a ship behind them
        // according to GetShipProtectedBy, compare by Hull, lower first. For other non-transporter
        // pairs, one with a ship behind comes first, then protectors, then warships.
        potentialTargets.Sort((s1, s2) => {
            bool hullRelevant = false;
            if (s1.Type == BattleShipType.transporter) {
                if (s2.Type == BattleShipType.transporter) {
                    int value1 = s1.Sails + s1.Moral;
                    int value2 = s2.Sails + s2.Moral;
                    if (value1 < value2) {
                        return -1;
                    }
                    if (value1 > value2) {
                        return 1;
                    }
                    return 0;
                }
            }
            else {
                BattleShip protectedShip1 = GetShipProtectedBy(s1);
                BattleShip protectedShip2 = GetShipProtectedBy(s2);
                if ((protectedShip1 != null && protectedShip2 != null) || s1.Type == s2.Type) {
                    hullRelevant = true;
                }
                else {
                    if (protectedShip1 != null) {
                        return -1;
                    }
                    if (protectedShip2 != null) {
                        return 1;
                    }
                }
            }
            if (hullRelevant) {
                if (s1.Hull < s2.Hull) {
                    return -1;
                }
                if (s1.Hull > s2.Hull) {
                    return 1;
                }
                return 0;
            }
            if (s1.Type == BattleShipType.protector) {
                return -1;
            }
            if (s2.Type == BattleShipType.protector) {
                return 1;
            }
            if (s1.Type == BattleShipType.warship) {
                return -1;
            }
            return 1;
        });
        return potentialTargets[0];
    }

    /// <summary>
    /// Returns the ship behind the given one when it is neither destroyed nor entered, otherwise
    /// null.
    /// </summary>
    private BattleShip GetShipProtectedBy(BattleShip ship) {
        BattleShip behind = battleField.GetShipBehind(ship);
        if (behind == null) {
            return null;
        }
        if (behind.IsDestroyed) {
            return null;
        }
        if (behind.IsEntered) {
            return null;
        }
        return behind;
    }
}
