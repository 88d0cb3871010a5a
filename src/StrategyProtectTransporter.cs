/*
 * Plans a turn that shields the player's transporters. Each unprotected transporter is paired with
 * a non-transporter that has an empty field behind it and moved onto that field. In the pairing,
 * protector-type ships are preferred and transporters are handled from the highest
 * TotalValueOfGoods down. Afterwards, non-transporters with no live, unentered ship behind them on
 * battleField fire at non-transporter targets. The strategy is unavailable while either side is
 * fleeing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class StrategyProtectTransporter : Strategy {
    public StrategyProtectTransporter() {

    }
    public StrategyProtectTransporter(Combatant player, Combatant opponent) : base(player, opponent) {

    }
    public override void Recalculate() {
        if (IsAvailable()) {
            base.Recalculate();
            CalculateMovement();
            CalculateAttacks();
        }
    }
    /// <summary>
    /// Returns whether this strategy is available for the player, especially whether the opponent is fleeing
    /// </summary>
    public override bool IsAvailable() {
        if (opponent.isFleeing) {
            return false;
        }
        return base.IsAvailable();
    }
    protected override bool IsShipAttacked(BattleShipType type) {
        return type != BattleShipType.transporter;
    }

    public override List<BattleStrategy> GetPossibleCounterStrategies() {
        // Most aggresive strategies must be at the end of the list
        return new List<BattleStrategy>() { BattleStrategy.EnterFreighters, BattleStrategy.MaximumDamage };
    }
    /// <summary>
    /// There is no Flee check here. A player transporter reachable by opponent non-transporters
    /// gives EnterFreighters, and anything else gives MaximumDamage.
    /// </summary>
    protected override BattleStrategy CalculateCounterStrategyFor() {
        if (HasAttackableTransporter(player, opponent, false)) {
            return BattleStrategy.EnterFreighters;
        }
        else {
            return BattleStrategy.MaximumDamage;
        }
    }

    private void CalculateAttacks() {
        List<BattleShip> shipsAbleToAttack = new List<BattleShip>();
        foreach (BattleShip ship in player.battleShips) {
            if (ship.Type == BattleShipType.transporter) {
                continue;
            }
            if (!ship.CanShoot) {
                continue;
            }
            // The check runs after CalculateMovement has moved transporters on battleField. A ship
            // that now has a transporter behind it therefore holds fire, while ships that were
            // given a move are not excluded.
            BattleShip behind = battleField.GetShipBehind(ship);
            if (behind != null && !behind.IsDestroyed && !behind.IsEntered) {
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
        // Same-type targets compare by Hull, lower first. For mixed types, a protector in s1 sorts
        // first and every other mixed pair returns 1.
        potentialTargets.Sort((s1, s2) => {
            if (s1.Type == s2.Type) {
                if (s1.Hull < s2.Hull) {
                    return -1;
                }
                if (s1.Hull > s2.Hull) {
                    return 1;
                }
                return 0;
            }
            else {
                if (s1.Type == BattleShipType.protector) {
                    return -1;
                }
                else {
                    return 1;
                }
            }
        });
        return potentialTargets[0];
    }

    private void CalculateMovement() {
        List<BattleShip> protectors = new List<BattleShip>(); // Protectors with a free field behind
        List<BattleShip> freeProtectors = new List<BattleShip>(); // Other ships with a free field behind
        List<BattleShip> transporters = new List<BattleShip>(); // Transporters that need protection
        int row, col;
        int fieldRow, fieldCol;
        // A movable transporter is left alone only if it is already in the back row behind a live
        // non-transporter; every other movable transporter needs protection. A non-transporter
        // becomes a candidate only when a field behind it exists and is empty.
        foreach (BattleShip ship in player.battleShips) {
            if (ship.Type == BattleShipType.transporter) {
                if (!ship.CanMove) {
                    continue;
                }
                battleField.ShipPosToBoardPos(ship.pos, out row, out col);
                if (battleField.GetRowTypeFor(player, row) == BattleField.RowType.BackRow) {
                    // transporters want to stay behind a protecting ship
                    if (battleField.GetFieldInFrontForCombatant(player, row, col, out fieldRow, out fieldCol)) {
                        BattleShip ahead = battleField.GetShip(fieldRow, fieldCol);
                        if (ahead != null && ahead.Type != BattleShipType.transporter && !ahead.IsDestroyed) {
                            continue;
                        }
                    }
                }
                // transporter is not protected yet, so it needs to move behind a protector
                transporters.Add(ship);
            }
            else {
                battleField.ShipPosToBoardPos(ship.pos, out row, out col);
                if (battleField.GetFieldBehindForCombatant(player, row, col, out fieldRow, out fieldCol)) {
                    BattleShip behind = battleField.GetShip(fieldRow, fieldCol);
                    if (behind != null) {
                        continue;
                    }
                }
                else {
                    continue;
                }
                if (ship.Type == BattleShipType.protector) {
                    protectors.Add(ship);
                }
                else {
                    freeProtectors.Add(ship);
                }
            }
        }
        // Sort transporters by their resource value
        transporters.Sort((s1, s2) => {
            float stv1 = s1.RealShip.storage.TotalValueOfGoods;
            float stv2 = s2.RealShip.storage.TotalValueOfGoods;
            // A higher value returns -1, so the list runs from the highest to the lowest
            // TotalValueOfGoods.
            if (stv1 > stv2) {
                return -1;
            }
            if (stv1 < stv2) {
                return 1;
            }
            return 0;
        });
        // Protectors eagerly want to protect the transporter with the highest resource value
        List<BattleShip> movedTransporters = new List<BattleShip>();
        List<BattleShip> protectingTransporters = new List<BattleShip>();
        // Protector-type candidates are tried before other non-transporters. A transporter with no
        // reachable candidate is not moved, and each chosen candidate is removed from its list, so
        // it is claimed at most once.
        foreach (BattleShip transporter in transporters) {
            BattleShip protector = FindBestProtectorFor(transporter, protectors, movedTransporters);
            if (protector == null) {
                protector = FindBestProtectorFor(transporter, freeProtectors, movedTransporters);
            }
            if (protector != null) {
                movedTransporters.Add(transporter);
                protectingTransporters.Add(protector);
            }
        }
        // Both lists are re-sorted by column and paired again from left to right, so the final
        // protector can differ from the claimed one. Example: if a transporter in column 2 claims
        // the protector in column 3 and one in column 4 claims column 1, the column-2 transporter
        // is first tried behind column 1.
        movedTransporters.Sort((s1, s2) => {
            int row1;
            int col1;
            int col2;
            battleField.ShipPosToBoardPos(s1.pos, out row1, out col1);
            battleField.ShipPosToBoardPos(s2.pos, out row1, out col2);
            if (col1 == col2) {
                return 0;
            }
            if (col1 < col2) {
                return -1;
            }
            return 1;
        });
        protectingTransporters.Sort((s1, s2) => {
            int row1;
            int col1;
            int col2;
            battleField.ShipPosToBoardPos(s1.pos, out row1, out col1);
            battleField.ShipPosToBoardPos(s2.pos, out row1, out col2);
            if (col1 == col2) {
                return 0;
            }
            if (col1 < col2) {
                return -1;
            }
            return 1;
        });
        // Move transporters to protectors
        for (int i = 0; i < movedTransporters.Count; i++) {
            int protectorRow, protectorCol;
            int found = -1;
            for (int j = 0; j < protectingTransporters.Count; j++) {
                battleField.ShipPosToBoardPos(protectingTransporters[j].pos, out protectorRow, out protectorCol);
                if (battleField.IsColInBackOrFrontRowReachable(movedTransporters[i], protectorCol, movedTransporters)) {
                    int targetRow, targetCol;
                    battleField.GetFieldBehindForCombatant(player, protectorRow, protectorCol, out targetRow, out targetCol);
                    battleField.MoveBattleShip(movedTransporters[i], targetRow, targetCol);
                    movedTransporters[i].futurePos = battleField.BoardPosToShipPos(targetRow, targetCol);
                    MoveAction moveAction = new MoveAction(movedTransporters[i], movedTransporters[i].futurePos);
                    moveActions.Add(moveAction);
                    found = j;
                    break;
                }
            }
            if (found != -1) {
                protectingTransporters.RemoveAt(found);
            }
        }
    }

    /// <summary>
    /// Among candidates whose column the transporter can reach, keeps those at the smallest column
    /// distance and picks one at random; the int Random.Range excludes its upper bound. The chosen
    /// ship is removed from candidates. Example: a transporter in column 3 with reachable
    /// candidates at 1, 2 and 4 has distances 2, 1 and 1, so column 2 or 4 is chosen. Returns null
    /// and leaves candidates unchanged when none is reachable.
    /// </summary>
    private BattleShip FindBestProtectorFor(BattleShip transporter, List<BattleShip> candidates, List<BattleShip> movingTransporters) {
        if (candidates.Count == 0) {
            return null;
        }
        int minDiff = 100;
        List<BattleShip> potentialProtectors = new List<BattleShip>();
        int row, col;
        battleField.ShipPosToBoardPos(transporter.pos, out row, out col);
        int row2, col2;
        foreach (BattleShip candidate in candidates) {
            battleField.ShipPosToBoardPos(candidate.pos, out row2, out col2);
            if (!battleField.IsColInBackOrFrontRowReachable(transporter, col2, movingTransporters)) {
                continue;
            }
            int rowDiff = Mathf.Abs(col2 - col);
            if (rowDiff == minDiff) {
                potentialProtectors.Add(candidate);
            }
            else if (rowDiff < minDiff) {
                potentialProtectors.Clear();
                potentialProtectors.Add(candidate);
                minDiff = rowDiff;
            }
        }
        if (potentialProtectors.Count == 0) {
            return null;
        }
        int index = UnityEngine.Random.Range(0, potentialProtectors.Count);
        BattleShip protector = potentialProtectors[index];
        candidates.Remove(protector);
        return protector;
    }
}
