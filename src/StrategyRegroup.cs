/*
 * Plans a reshuffle of the player's front row and the attacks of ships that hold position.
 * CalculateMovement resets every ship's futurePos, then tries three placement passes in turn and
 * returns after the first ship it moves: shifting a front ship out of a column the opponent can
 * attack into a safe one, filling a front column that faces an unengaged enemy second-row ship, or
 * moving an idle front ship beside an unengaged enemy front ship. Recalculate then rebuilds
 * attackActions, in which only ships whose futurePos still equals pos fire, each at its weakest
 * reachable target.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrategyRegroup : Strategy {

    public StrategyRegroup() {
    }

    public StrategyRegroup (Combatant player, Combatant opponent) : base (player, opponent) {
    }

    /// <summary>
    /// Recalculate does not call CalculateMovement; because CalculateAttacks reads futurePos,
    /// movement must be planned first for moved ships to be left out of the attacks.
    /// </summary>
    public override void Recalculate() {
        if (IsAvailable()) {
            attackActions.Clear();
            battleField.Init(player, opponent);
            CalculateAttacks();
        }
    }

    public override bool IsAvailable() {
        return base.IsAvailable();
    }

    /// <summary>
    /// Selectable only when at least one front-row column is not free. Example: with 5 columns and
    /// all 5 free, 5 &lt; 5 fails and the strategy is not offered.
    /// </summary>
    public override bool CanBeSelected() {
        battleField.Init(player, opponent);
        List<int> cols = battleField.GetAllFreeCols(player, BattleField.RowType.FrontRow);
        return cols.Count < battleField.Cols;
    }

    public override List<BattleStrategy> GetPossibleCounterStrategies() {
        return new List<BattleStrategy>() { BattleStrategy.MaximumDamage };
    }

    public void CalculateMovement() {
        if (IsAvailable()) {
            foreach (BattleShip ship in player.battleShips) {
                // Resetting futurePos to pos first means ships untouched by this pass count as
                // staying, which CalculateAttacks relies on.
                ship.futurePos = ship.pos;
            }
            moveActions.Clear();
            battleField.Init(player, opponent);
            int frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
            List<int> emptyCols = new List<int>();
            List<BattleShip> frontRowShipsToMove = new List<BattleShip>();
            // Splits the front row: a column goes to emptyCols when it is empty or holds a movable
            // ship and the opponent has no potential attackers on it; otherwise a movable, intact,
            // non-entered ship there is queued to move. Immovable ships in safe columns end up in
            // neither list.
            for (int col = 0; col < battleField.Cols; col++) {
                BattleShip ship = battleField.GetShip(frontRow, col);
                bool isEmpty = false;
                if (ship == null) {
                    isEmpty = true;
                }
                else if (ship.CanMove) {
                    isEmpty = true;
                }
                if (isEmpty && GetPotentialAttackers(opponent, frontRow, col).Count == 0) {
                    emptyCols.Add(col);
                }
                else {
                    BattleShip sh = battleField.GetShip(frontRow, col);
                    if (sh != null && !sh.IsDestroyed && sh.CanMove && !sh.IsEntered) {
                        frontRowShipsToMove.Add(sh);
                    }
                }
            }
            if (emptyCols.Count > 0 && frontRowShipsToMove.Count > 0) {
                // Weakest hull first, so the most fragile threatened ship gets first pick of a
                // safe column.
                frontRowShipsToMove.Sort(delegate(BattleShip s1, BattleShip s2) {
                    if (s1.Hull < s2.Hull) {
                        return -1;
                    }
                    else if (s1.Hull > s2.Hull) {
                        return 1;
                    }
                    return 0;
                });
            }
            // Empty columns come first, then columns whose occupant has the lowest hull.
            emptyCols.Sort(delegate(int col1, int col2) {
                BattleShip s1 = battleField.GetShip(frontRow, col1);
                BattleShip s2 = battleField.GetShip(frontRow, col2);
                if (s1 == null && s2 == null) {
                    return 0;
                }
                else if (s1 == null && s2 != null) {
                    return -1;
                }
                else if (s2 == null && s1 != null) {
                    return 1;
                }
                if (s1.Hull < s2.Hull) {
                    return -1;
                }
                if (s2.Hull < s1.Hull) {
                    return 1;
                }
                return 0;
            });
            foreach (BattleShip ship in frontRowShipsToMove) {
                // A front ship with an intact, non-entered ship behind it stays where it is, in
                // this pass and the two below.
                BattleShip behind = battleField.GetShipBehind(ship);
                if (behind != null && !behind.IsEntered && !behind.IsDestroyed) {
                    continue;
                }
                foreach (int col in emptyCols) {
                    BattleShip sh = battleField.GetShip(frontRow, col);
                    // A column's occupant is only displaced when its hull is at least the moving
                    // ship's hull.
                    if (sh != null && sh.Hull < ship.Hull) {
                        continue;
                    }
                    List<BattleShip> shipsOnAxis = new List<BattleShip>();
                    if (sh != null) {
                        shipsOnAxis.Add(sh);
                    }
                    // The occupant is handed to IsColInBackOrFrontRowReachable in shipsOnAxis; the
                    // third pass does the same, while the second hands an empty list because it
                    // only fills empty columns.
                    if (battleField.IsColInBackOrFrontRowReachable(ship, col, shipsOnAxis)) {
                        MoveAction ma = new MoveAction(ship, battleField.BoardPosToShipPos(frontRow, col));
                        moveActions.Add(ma);
                        battleField.MoveBattleShip(ship, frontRow, col);
                        ship.futurePos = ma.pos;
                        // A displaced occupant gets its own MoveAction to ship.pos, so both ships'
                        // moves are recorded.
                        if (sh != null) {
                            MoveAction ma2 = new MoveAction(sh, ship.pos);
                            moveActions.Add(ma2);
                            int col2, row2;
                            battleField.ShipPosToBoardPos(ship.pos, out col2, out row2);
                            battleField.MoveBattleShip(sh, col2, row2);
                            sh.futurePos = ship.pos;
                        }
                        // Returning here limits each call to one repositioned ship, plus a
                        // displaced partner.
                        return;
                    }
                }
            }
            // Second pass: columns where the enemy's second row holds an intact, non-entered ship,
            // the enemy first row in front of it is empty or destroyed, and no player ship can
            // currently attack it.
            int enemyRow = battleField.GetRowForRowType(player, BattleField.RowType.SecondRowOpponent);
            int enemyCloseRow = battleField.GetRowForRowType(player, BattleField.RowType.FirstRowOpponent);
            List<int> colsWithEnemiesUnengaged = new List<int>();
            for (int col = 0; col < battleField.Cols; col++) {
                BattleShip sh = battleField.GetShip(enemyRow, col);
                if (sh != null && !sh.IsDestroyed && !sh.IsEntered) {
                    BattleShip sh2 = battleField.GetShip(enemyCloseRow, col);
                    if (sh2 == null || sh2.IsDestroyed) {
                        if (GetPotentialAttackers(player, enemyRow, col).Count == 0) {
                            colsWithEnemiesUnengaged.Add(col);
                        }
                    }
                }
            }
            foreach (int col in colsWithEnemiesUnengaged) {
                // Only columns whose own front-row cell is empty are filled, by the first
                // front-row ship in player.battleShips order that can move and shoot, has no
                // intact non-entered ship behind it and can reach the column.
                if (battleField.GetShip(frontRow, col) != null) {
                    continue;
                }
                foreach (BattleShip sh in player.battleShips) {
                    if (battleField.GetRowTypeFor(sh) == BattleField.RowType.FrontRow) {
                        BattleShip behind = battleField.GetShipBehind(sh);
                        if (behind != null && !behind.IsEntered && !behind.IsDestroyed) {
                            continue;
                        }
                        if (sh.CanMove && sh.CanShoot) {
                            List<BattleShip> shipsOnAxis = new List<BattleShip>();
                            if (battleField.IsColInBackOrFrontRowReachable(sh, col, shipsOnAxis)) {
                                MoveAction ma = new MoveAction(sh, battleField.BoardPosToShipPos(frontRow, col));
                                moveActions.Add(ma);
                                battleField.MoveBattleShip(sh, frontRow, col);
                                sh.futurePos = ma.pos;
                                return;
                            }
                        }
                    }
                }
            }
            // Third pass collects front-row columns equal to or next to the column of an enemy
            // first-row ship that no player ship can attack, clipped to the board; cells must be
            // empty or hold a movable ship. Adjacent enemies give repeated columns, e.g. enemies
            // in columns 1 and 2 yield 0, 1, 2, 1, 2, 3, which is harmless since the loop stops at
            // the first move.
            List<int> colsNearEnemiesUnengaged = new List<int>();
            int enemyCloseRow2 = battleField.GetRowForRowType(player, BattleField.RowType.FirstRowOpponent);
            for (int col = 0; col < battleField.Cols; col++) {
                BattleShip sh = battleField.GetShip(enemyCloseRow2, col);
                if (sh != null && !sh.IsDestroyed && !sh.IsEntered && GetPotentialAttackers(player, enemyCloseRow2, col).Count == 0) {
                    for (int col2 = col - 1; col2 <= col + 1; col2++) {
                        if (col2 < 0) {
                            continue;
                        }
                        if (col2 >= battleField.Cols) {
                            continue;
                        }
                        BattleShip sh2 = battleField.GetShip(frontRow, col2);
                        if (sh2 == null || sh2.CanMove) {
                            colsNearEnemiesUnengaged.Add(col2);
                        }
                    }
                }
            }
            foreach (int col in colsNearEnemiesUnengaged) {
                foreach (BattleShip sh in player.battleShips) {
                    if (battleField.GetRowTypeFor(sh) != BattleField.RowType.FrontRow) {
                        continue;
                    }
                    BattleShip behind = battleField.GetShipBehind(sh);
                    if (behind != null && !behind.IsEntered && !behind.IsDestroyed) {
                        continue;
                    }
                    // Only front ships with no current targets are moved, so ships that already
                    // have something to shoot stay in place.
                    if (GetPotentialAttackTargets(sh).Count == 0) {
                        BattleShip sh2 = battleField.GetShip(frontRow, col);
                        List<BattleShip> shipsOnAxis = new List<BattleShip>();
                        if (sh2 != null) {
                            shipsOnAxis.Add(sh2);
                        }
                        if (battleField.IsColInBackOrFrontRowReachable(sh, col, shipsOnAxis)) {
                            MoveAction ma = new MoveAction(sh, battleField.BoardPosToShipPos(frontRow, col));
                            moveActions.Add(ma);
                            battleField.MoveBattleShip(sh, frontRow, col);
                            sh.futurePos = ma.pos;
                            if (sh2 != null) {
                                MoveAction ma2 = new MoveAction(sh2, sh.pos);
                                moveActions.Add(ma2);
                                int col2, row2;
                                battleField.ShipPosToBoardPos(sh.pos, out col2, out row2);
                                battleField.MoveBattleShip(sh2, col2, row2);
                                sh2.futurePos = sh.pos;
                            }
                            return;
                        }
                    }
                }
            }
        }
    }

    protected override BattleStrategy CalculateCounterStrategyFor() {
        return BattleStrategy.Regroup;
    }

    private void CalculateAttacks() {
        List<BattleShip> relevantShips = new List<BattleShip>();
        // Ships that cannot shoot, or whose futurePos differs from pos because CalculateMovement
        // moved them, get no attack.
        foreach (BattleShip ship in player.battleShips) {
            if (!ship.CanShoot) {
                continue;
            }
            if (ship.futurePos != ship.pos) {
                continue;
            }
            relevantShips.Add(ship);
        }
        foreach (BattleShip ship in relevantShips) {
            BattleShip target = GetBestTargetFor(ship);
            if (target != null) {
                AttackAction aa = new AttackAction(ship, target, true, 0, 0, 0);
                attackActions.Add(aa);
            }
        }
    }

    /// <summary>
    /// Picks the potential target with the lowest Hull, or null when there is none; List.Sort is
    /// not stable, so among equal hulls the pick is not fixed by list order.
    /// </summary>
    private BattleShip GetBestTargetFor(BattleShip ship) {
        List<BattleShip> targets = GetPotentialAttackTargets(ship);
        if (targets.Count == 0) {
            return null;
        }
        targets.Sort(delegate (BattleShip s1, BattleShip s2) {
            if (s1.Hull < s2.Hull) {
                return -1;
            }
            else if (s1.Hull > s2.Hull) {
                return 1;
            }
            return 0;
        });
        return targets[0];
    }
}
