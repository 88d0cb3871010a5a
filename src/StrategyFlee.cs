/*
 * Plans a staged retreat for the player's fleet, one stage per value of the round counter that
 * OnSelected advances. Recalculate clears the flee list and runs CalculateMovement, which picks
 * movable ships by speed and row: some get a FleeAction and leave the battle field, while chosen
 * front-row ships move to the field behind them or to a free back-row column with a MoveAction.
 * The moveActions, attackActions and battleField it uses come from the Strategy base class.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrategyFlee : Strategy {
    private const float FAST_SPEED = 6.0f;
    private const float MEDIUM_SPEED = 4.5f;
    private const float SLOW_SPEED = 3.0f;
    /// <summary>
    /// Only OnSelected raises it; rounds 0 to 3 each select ships differently and any higher value
    /// selects none.
    /// </summary>
    private int round = 0;
    private List<FleeAction> fleeActions = new List<FleeAction>();

    public StrategyFlee() {
    }

    public StrategyFlee (Combatant player, Combatant opponent) : base(player, opponent) {
    }

    public override void Recalculate() {
        base.Recalculate();
        // Cleared first so a repeated recalculation does not stack flee actions.
        fleeActions.Clear();
        CalculateMovement();
        CalculateAttacks();
    }

    public override bool IsAvailable() {
        // A fleeing opponent rules this strategy out before the base check runs.
        if (opponent.isFleeing) {
            return false;
        }
        return base.IsAvailable();
    }

    public override bool CanBeSelected() {
        return true;
    }

    public void OnSelected() {
        round++;
    }

    public List<FleeAction> FleeActions {
        get {
            return fleeActions;
        }
    }

    public override List<BattleStrategy> GetPossibleCounterStrategies() {
        return new List<BattleStrategy>() { BattleStrategy.EnterFreighters, BattleStrategy.MaximumDamage };
    }

    protected override BattleStrategy CalculateCounterStrategyFor() {
        if (HasAttackableTransporter(player, opponent, false)) {
            return BattleStrategy.EnterFreighters;
        }
        return BattleStrategy.MaximumDamage;
    }

    private void CalculateMovement() {
        List<BattleShip> frontShipsUnableToFlee = new List<BattleShip>();
        List<BattleShip> shipsUnableToFlee = new List<BattleShip>();
        // Thresholds widen by round. Example: a movable front-row ship with speed 5 moves back in
        // round 1 and leaves in round 2, while a speed 6 ship moves back in round 0 if in front
        // and leaves in round 1.
        if (round == 0) {
            foreach (BattleShip ship in player.battleShips) {
                if (!ship.CanMove) {
                    continue;
                }
                if (ship.Speed >= FAST_SPEED && battleField.GetRowTypeFor(ship) == BattleField.RowType.FrontRow) {
                    frontShipsUnableToFlee.Add(ship);
                }
            }
        }
        else if (round == 1) {
            foreach (BattleShip ship in player.battleShips) {
                if (!ship.CanMove) {
                    continue;
                }
                if (ship.Speed >= FAST_SPEED) {
                    shipsUnableToFlee.Add(ship);
                }
                else if (ship.Speed >= MEDIUM_SPEED && battleField.GetRowTypeFor(ship) == BattleField.RowType.FrontRow) {
                    frontShipsUnableToFlee.Add(ship);
                }
            }
        }
        else if (round == 2) {
            foreach (BattleShip ship in player.battleShips) {
                if (!ship.CanMove) {
                    continue;
                }
                if (ship.Speed >= MEDIUM_SPEED) {
                    shipsUnableToFlee.Add(ship);
                }
                else if (ship.Speed >= SLOW_SPEED && battleField.GetRowTypeFor(ship) == BattleField.RowType.FrontRow) {
                    frontShipsUnableToFlee.Add(ship);
                }
            }
        }
        else if (round == 3) {
            foreach (BattleShip ship in player.battleShips) {
                if (!ship.CanMove) {
                    continue;
                }
                shipsUnableToFlee.Add(ship);
            }
        }
        // Orders the ships to move back ascending by the second value ShipPosToBoardPos yields for
        // each; this order decides which spare back column each gets below.
        frontShipsUnableToFlee.Sort(delegate (BattleShip s1, BattleShip s2) {
            int col1, row1;
            battleField.ShipPosToBoardPos(s1.pos, out col1, out row1);
            int col2;
            battleField.ShipPosToBoardPos(s2.pos, out col1, out col2);
            if (row1 == col2) {
                return 0;
            }
            if (row1 < col2) {
                return -1;
            }
            return 1;
        });
        // Removal happens before GetAllFreeCols runs, so that query sees the field without the
        // leaving ships.
        foreach (BattleShip ship in shipsUnableToFlee) {
            FleeAction fa = new FleeAction();
            fa.owner = ship.player;
            fa.ship = ship;
            fleeActions.Add(fa);
            ship.futurePos = 100;
            battleField.RemoveBattleShip(ship);
        }
        List<int> emptyColsBack = battleField.GetAllFreeCols(player, BattleField.RowType.BackRow);
        emptyColsBack.Sort();
        // Fallback ships take the last free back columns in ascending order. With 4 free columns
        // and 2 ships the offset is 2, so indices 2 and 3 are used. Taken columns are removed from
        // the list, and a ship stays in place when no free column is left.
        int ecOffset = emptyColsBack.Count - frontShipsUnableToFlee.Count;
        for (int i = 0; i < frontShipsUnableToFlee.Count; i++) {
            int front, back, row, col;
            battleField.ShipPosToBoardPos(frontShipsUnableToFlee[i].pos, out row, out col);
            battleField.GetFieldBehindForCombatant(player, row, col, out front, out back);
            // If the field behind is occupied, a spare back column replaces it; otherwise the ship
            // goes where GetFieldBehindForCombatant points.
            BattleShip sh = battleField.GetShipBehind(frontShipsUnableToFlee[i]);
            if (sh != null) {
                if (emptyColsBack.Count == 0) {
                    continue;
                }
                // The clamp covers a negative offset: with 1 free column and 3 ships the offset is
                // -2, so i = 0 reads index 0, after which the list is empty.
                back = emptyColsBack[Mathf.Clamp(i + ecOffset, 0, emptyColsBack.Count - 1)];
            }
            // Removing the used column stops two ships landing on the same back column.
            emptyColsBack.Remove(back);
            frontShipsUnableToFlee[i].futurePos = battleField.BoardPosToShipPos(front, back);
            battleField.MoveBattleShip(frontShipsUnableToFlee[i], front, back);
            MoveAction ma = new MoveAction(frontShipsUnableToFlee[i], frontShipsUnableToFlee[i].futurePos);
            moveActions.Add(ma);
        }
        // True when every movable ship is leaving, including when none can move.
        bool fleeIsMandatory = true;
        foreach (BattleShip ship in player.battleShips) {
            if (!ship.CanMove) {
                continue;
            }
            if (!shipsUnableToFlee.Contains(ship)) {
                fleeIsMandatory = false;
                break;
            }
        }
        if (fleeIsMandatory) {
            // Immobile ships then each get an attack action aimed at themselves, with false and
            // their own Hull as the third and fourth arguments.
            foreach (BattleShip ship in player.battleShips) {
                if (!ship.CanMove) {
                    AttackAction aa = new AttackAction(ship, ship, false, ship.Hull, 0, 0);
                    attackActions.Add(aa);
                }
            }
        }
    }

    private void CalculateAttacks() {
    }
}
