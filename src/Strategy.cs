/*
 * Plans one combatant's moves and attacks for a battle turn. A subclass's Recalculate first calls
 * the base reset, which clears the planned lists, sets each ship's futurePos back to pos and
 * re-initialises the working battleField. The subclass then fills moveActions and attackActions.
 * Each chosen move is written to the ship's futurePos, to moveActions and to
 * battleField.MoveBattleShip, so later lookups in the same pass can see it. Target and attacker
 * searches scan the three columns around a field and filter by side, ship state and the
 * overridable IsShipAttacked type rule.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Base class for all battle strategies. Each strategy calculates the moves the battleships should do for one combatant.
/// </summary>
public abstract class Strategy : SerializableNoMonoBehaviour {
    /// <summary>
    /// Both stay null after the parameterless constructor unless they are set elsewhere, and the
    /// planning methods dereference them.
    /// </summary>
    protected Combatant player;
    protected Combatant opponent;

    /// <summary>
    /// Returns all counter strategies usable against this strategy.
    /// </summary>
    /// <returns></returns>
    public abstract List<BattleStrategy> GetPossibleCounterStrategies();
    /// <summary>
    /// Calculates the best counter strategy against this strategy. Meant to be used only by combatants.
    /// </summary>
    protected abstract BattleStrategy CalculateCounterStrategyFor();

    /// <summary>
    /// These are the results of the last recalculation, exposed through MoveActions and
    /// AttackActions; the shown code clears and refills the same list instances rather than
    /// replacing them.
    /// </summary>
    protected List<MoveAction> moveActions = new List<MoveAction>();
    protected List<AttackAction> attackActions = new List<AttackAction>();
    /// <summary>
    /// This is the working board that the planning passes read and update as they choose moves.
    /// </summary>
    protected BattleField battleField = new BattleField();

    public Strategy() {

    }

    public Strategy(Combatant player, Combatant opponent) {
        this.player = player;
        this.opponent = opponent;
    }

    /// <summary>
    /// Calls all methods to update moveActions and attackActions.
    /// </summary>
    public virtual void Recalculate() {
        moveActions.Clear();
        attackActions.Clear();
        // futurePos must equal pos again before a subclass plans, because every subclass attack
        // pass treats a ship whose futurePos differs from pos as moving.
        foreach (BattleShip ship in player.allShips) {
            ship.futurePos = ship.pos;
        }
        // Init runs after the reset and is given both combatants.
        battleField.Init(player, opponent);
    }
    /// <summary>
    /// Runs the same reset as the base Recalculate but skips any movement or attack planning, so
    /// the counter decision starts from freshly reset futurePos values and a re-initialised board.
    /// </summary>
    public BattleStrategy GetCounterForStrategy() {
        moveActions.Clear();
        attackActions.Clear();
        foreach (BattleShip ship in player.allShips) {
            ship.futurePos = ship.pos;
        }
        battleField.Init(player, opponent);
        return CalculateCounterStrategyFor();
    }
    /// <summary>
    /// Returns whether this strategy is available for the player, especially whether the player is fleeing
    /// </summary>
    public virtual bool IsAvailable() {
        return !player.isFleeing;
    }
    /// <summary>
    /// Returns whether this strategy is available for the player and of it creates moves
    /// </summary>
    public virtual bool CanBeSelected() {
        // Returns true only if the recalculation produced at least one move or one attack.
        Recalculate();
        if (moveActions.Count == 0 && attackActions.Count == 0) {
            return false;
        }
        return true;
    }

    public List<MoveAction> MoveActions { get { return moveActions; } }
    public List<AttackAction> AttackActions { get { return attackActions; } }

    /// <summary>
    /// Picks the ship in 'ships' whose board column is nearest to col and places it on (row, col).
    /// The strict comparison keeps the earliest ship on ties, which is the leftmost one when the
    /// list is sorted. The chosen ship is then removed so it is placed at most once. Example: ships
    /// in columns 1 and 4 with col 3 give differences 2 and 1, so the column-4 ship moves.
    /// </summary>
    private void MoveClosestShipToCol(List<BattleShip> ships, int row, int col) {
        if (ships.Count == 0) {
            return;
        }
        int min = 1000;
        BattleShip closestShip = null;
        foreach (BattleShip ship in ships) {
            int rowS;
            int colS;
            battleField.ShipPosToBoardPos(ship.pos, out rowS, out colS);
            int diff = Mathf.Abs(colS - col);
            if (diff < min) {
                closestShip = ship;
                min = diff;
            }
        }
        closestShip.futurePos = battleField.BoardPosToShipPos(row, col);
        MoveAction moveAction = new MoveAction(closestShip, closestShip.futurePos);
        moveActions.Add(moveAction);
        battleField.MoveBattleShip(closestShip, row, col);
        ships.Remove(closestShip);
    }

    /// <summary>
    /// This method assumes the player is forced to attack. The battlefield should be updated before calling this method.
    /// </summary>
    protected void MoveAllShipsOnAttackPositions() {
        // Free columns are ranked in three tiers by placing a temporary ship on each one and
        // asking what it could hit. Tier one is a front-row column whose targets include a ship in
        // the SecondRowOpponent row at that same column. Tier two is any other front-row column
        // with targets. Tier three is a free FirstRowOpponent column with targets. Idle front-row
        // shooters fill these tiers in order, and back-row ships then fill the front columns still
        // listed as free.
        List<int> frontRowFreeCols = battleField.GetAllFreeCols(player, BattleField.RowType.FrontRow);
        List<int> firstOpRowFreeCols = battleField.GetAllFreeCols(player, BattleField.RowType.FirstRowOpponent);
        int opRow = battleField.GetRowForRowType(player, BattleField.RowType.FirstRowOpponent);
        List<int> attackableFreeColsInOppSecondRow = new List<int>();
        List<int> attackableFreeColsInOppFirstRow = new List<int>();
        List<int> attackableFreeColsOnlyInOppFirstRow = new List<int>();
        BattleShip testShip = new BattleShip();
        // A player value of 0 goes with IsPlayer being true, so the test ship counts as one of the
        // player's own ships.
        testShip.player = player.IsPlayer ? 0 : 1;
        foreach (int col in frontRowFreeCols) {
            testShip.pos = battleField.BoardPosToShipPos(battleField.GetRowForRowType(player, BattleField.RowType.FrontRow), col);
            List<BattleShip> attackers = GetPotentialAttackTargets(testShip);
            if (attackers.Count > 0) {
                bool foundSameTarget = false;
                foreach (BattleShip attacker in attackers) {
                    int rowS;
                    int colS;
                    battleField.ShipPosToBoardPos(attacker.pos, out rowS, out colS);
                    if (colS == col && battleField.GetRowForRowType(player, BattleField.RowType.SecondRowOpponent) == rowS) {
                        foundSameTarget = true;
                        break;
                    }
                }
                if (foundSameTarget) {
                    attackableFreeColsInOppSecondRow.Add(col);
                } else {
                    attackableFreeColsInOppFirstRow.Add(col);
                }
            }
        }
        foreach (int col in firstOpRowFreeCols) {
            testShip.pos = battleField.BoardPosToShipPos(battleField.GetRowForRowType(player, BattleField.RowType.FirstRowOpponent), col);
            List<BattleShip> attackers = GetPotentialAttackTargets(testShip);
            if (attackers.Count > 0) {
                attackableFreeColsOnlyInOppFirstRow.Add(col);
            }
        }
        // Now we have found all free cols which are attackable in the battle field
        int frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
        // Only front-row ships that can move and shoot but currently have no target are
        // candidates; a ship that already has a target keeps its place.
        List<BattleShip> movableShipsInFrontRow = new List<BattleShip>();
        for (int i = 0; i < battleField.Cols; i++) {
            BattleShip ship = battleField.GetShip(frontRow, i);
            if (ship != null && ship.CanMove && ship.CanShoot && GetPotentialAttackTargets(ship).Count == 0) {
                movableShipsInFrontRow.Add(ship);
            }
        }
        SortShipsByCol(ref movableShipsInFrontRow);

        frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
        foreach (int col in attackableFreeColsInOppSecondRow) {
            if (movableShipsInFrontRow.Count == 0) {
                break;
            }
            MoveClosestShipToCol(movableShipsInFrontRow, frontRow, col);
            frontRowFreeCols.Remove(col);
        }
        foreach (int col in attackableFreeColsInOppFirstRow) {
            if (movableShipsInFrontRow.Count == 0) {
                break;
            }
            MoveClosestShipToCol(movableShipsInFrontRow, frontRow, col);
            frontRowFreeCols.Remove(col);
        }
        frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FirstRowOpponent);
        // The third tier moves idle front-row ships forward into the FirstRowOpponent row.
        foreach (int col in attackableFreeColsOnlyInOppFirstRow) {
            if (movableShipsInFrontRow.Count == 0) {
                break;
            }
            MoveClosestShipToCol(movableShipsInFrontRow, frontRow, col);
            frontRowFreeCols.Remove(col);
        }

        // Fill up the rest
        frontRow = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
        int backRow = battleField.GetRowForRowType(player, BattleField.RowType.BackRow);
        // These ships are not checked for targets. After sorting, the leftmost back-row ship takes
        // the first column still in frontRowFreeCols. Example: ships in columns 2 and 5 with free
        // columns listed as 0 then 3 end up at 0 and 3 respectively.
        List<BattleShip> movableShips = new List<BattleShip>();
        for (int i = 0; i < battleField.Cols; i++) {
            BattleShip ship = battleField.GetShip(backRow, i);
            if (ship != null && ship.CanMove) {
                movableShips.Add(ship);
            }
        }
        SortShipsByCol(ref movableShips);
        while (frontRowFreeCols.Count > 0) {
            if (movableShips.Count == 0) {
                break;
            }
            movableShips[0].futurePos = battleField.BoardPosToShipPos(frontRow, frontRowFreeCols[0]);
            MoveAction moveAction = new MoveAction(movableShips[0], movableShips[0].futurePos);
            moveActions.Add(moveAction);
            battleField.MoveBattleShip(movableShips[0], frontRow, frontRowFreeCols[0]);
            frontRowFreeCols.RemoveAt(0);
            movableShips.RemoveAt(0);
        }
    }
    protected bool IsAttackableTarget(BattleShip ship) {
        if (ship == null) {
            return false;
        }
        // This evaluates as (ship.player == 0) == player.IsPlayer, which is true for the player's
        // own ships.
        if (ship.player == 0 == player.IsPlayer) {
            return false;
        }
        if (ship.IsFled) {
            return false;
        }
        if (ship.IsDestroyed) {
            return false;
        }
        if (ship.IsEntered) {
            return false;
        }
        if (!IsShipAttacked(ship.Type)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Collects the attacker's live, unentered shooters in the three columns centred on the field
    /// that GetFieldBehindForCombatant reports for the target square.
    /// </summary>
    protected List<BattleShip> GetPotentialAttackers(Combatant attacker, int rowToAttack, int colToAttack) {
        int row;
        int col;
        battleField.GetFieldBehindForCombatant(attacker, rowToAttack, colToAttack, out row, out col);
        List<BattleShip> ships = new List<BattleShip>();
        for (int i = col - 1; i <= col + 1; i++) {
            BattleShip currentShip = battleField.GetShip(row, i);
            if (currentShip == null) {
                continue;
            }
            if (!currentShip.CanShoot) {
                continue;
            }
            if (currentShip.IsDestroyed) {
                continue;
            }
            if (currentShip.IsEntered) {
                continue;
            }
            if ((currentShip.player == 0) != attacker.IsPlayer) {
                continue;
            }
            ships.Add(currentShip);
        }
        // If the target is in the attacker's SecondRowOpponent row and the FirstRowOpponent square
        // in that column is empty or destroyed, the attacker's front-row ship in that column also
        // qualifies.
        if (battleField.GetRowTypeFor(attacker, rowToAttack) == BattleField.RowType.SecondRowOpponent) {
            int nRow = battleField.GetRowForRowType(attacker, BattleField.RowType.FrontRow);
            int fRow = battleField.GetRowForRowType(attacker, BattleField.RowType.FirstRowOpponent);
            BattleShip fShip = battleField.GetShip(fRow, colToAttack);
            if (fShip == null || fShip.IsDestroyed) {
                BattleShip nShip = battleField.GetShip(nRow, colToAttack);
                if (nShip != null) {
                    if (nShip.CanShoot && !nShip.IsDestroyed && !nShip.IsEntered && nShip.player == 0 == attacker.IsPlayer) {
                        ships.Add(nShip);
                    }
                }
            }
        }
        return ships;
    }

    /// <summary>
    /// The primary targets are attackable ships in the three columns centred on the field in front
    /// of 'ship'.
    /// </summary>
    protected List<BattleShip> GetPotentialAttackTargets(BattleShip ship) {
        List<BattleShip> ships = new List<BattleShip>();
        int rowInFront;
        int colInFront;
        battleField.GetFieldInFrontForShip(ship, out rowInFront, out colInFront);
        for (int i = colInFront - 1; i < colInFront + 2; i++) {
            BattleShip currentShip = battleField.GetShip(rowInFront, i);
            if (!IsAttackableTarget(currentShip)) {
                continue;
            }
            ships.Add(currentShip);
        }
        // This fallback runs only when there are no primary targets and the ship directly ahead is
        // missing, destroyed or on the player's side. It looks one field further ahead and accepts
        // only an attackable transporter there.
        if (ships.Count == 0) {
            BattleShip frontShip = battleField.GetShipInFront(ship);
            if (frontShip == null || frontShip.IsDestroyed || (frontShip.player == 0) == player.IsPlayer) {
                int fieldRow, fieldCol;
                battleField.GetFieldInFrontForCombatant(player, rowInFront, colInFront, out fieldRow, out fieldCol);
                BattleShip fieldShip = battleField.GetShip(fieldRow, fieldCol);
                if (IsAttackableTarget(fieldShip)) {
                    if (fieldShip.Type == BattleShipType.transporter) {
                        ships.Add(fieldShip);
                    }
                }
            }
        }
        return ships;
    }
    /// <summary>
    /// This is the type filter used by IsAttackableTarget; the base version accepts every type.
    /// </summary>
    protected virtual bool IsShipAttacked(BattleShipType type) {
        return true;
    }

    /// <summary>
    /// Orders ships by ascending board column and ignores rows. Because List.Sort is not stable,
    /// ships in the same column may come out in either order.
    /// </summary>
    protected void SortShipsByCol(ref List<BattleShip> ships) {
        ships.Sort((s1, s2) => {
            int row;
            int col;
            int col2;
            battleField.ShipPosToBoardPos(s1.pos, out row, out col);
            battleField.ShipPosToBoardPos(s2.pos, out row, out col2);
            if (col == col2) {
                return 0;
            }
            if (col < col2) {
                return -1;
            }
            // if col > col2
            return 1;
        });
    }

    /// <summary>
    /// The 'player' parameter hides the field of the same name. Returns true if any transporter in
    /// that combatant's front row is neither entered nor destroyed and has a movable, undestroyed
    /// ship in the attacker's front row within one column. Example: a transporter in column 3
    /// counts for attacker ships in columns 2, 3 or 4. Attacker transporters only count when
    /// transportersMayAttack is true.
    /// </summary>
    protected bool HasAttackableTransporter(Combatant player, Combatant attacker, bool transportersMayAttack) {
        int rowToAttack = battleField.GetRowForRowType(player, BattleField.RowType.FrontRow);
        int row = battleField.GetRowForRowType(attacker, BattleField.RowType.FrontRow);
        for (int i = 0; i < battleField.Cols; i++) {
            BattleShip ship = battleField.GetShip(rowToAttack, i);
            if (ship == null) {
                continue;
            }
            if (ship.Type != BattleShipType.transporter) {
                continue;
            }
            if (ship.IsEntered) {
                continue;
            }
            if (ship.IsDestroyed) {
                continue;
            }
            for (int j = i - 1; j <= i + 1; j++) {
                BattleShip currentShip = battleField.GetShip(row, j);
                if (currentShip == null) {
                    continue;
                }
                if (currentShip.IsDestroyed) {
                    continue;
                }
                if (currentShip.Type == BattleShipType.transporter && !transportersMayAttack) {
                    continue;
                }
                if (!currentShip.CanMove) {
                    continue;
                }
                return true;
            }
        }
        return false;
    }
}
