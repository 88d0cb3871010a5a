/*
 * Keeps a 4-by-5 grid of BattleShip references for one battle and converts between a ship's flat
 * position index and row and column, where pos = row * 5 + col. Init clears the grid and places
 * every unfled ship of both combatants at its pos. Moves and removals change only the grid;
 * ApplyFuturePositionsToShips writes the grid cells back into each ship's futurePos. Rows are seen
 * from the controlled player, whose back and front rows are 0 and 1, and the other side is
 * mirrored with 3 - row. Ship-based helpers pick the side by the player number, combatant-based
 * ones by IsPlayer.
 */
using UnityEngine;
using System.Collections.Generic;

// x y
// 0 0 1 2 3 4
// 1 5 6 7 8 9
// 2 10 11 12 13 14
// 3 15 16 17 18 19

public class BattleField : SerializableNoMonoBehaviour
{
    private const int NUM_ROWS = 4;
    private const int NUM_COLS = 5;
    public enum RowType {BackRow, FrontRow, FirstRowOpponent, SecondRowOpponent, Invalid}

    /// <summary>
    /// An empty cell is null.
    /// </summary>
    private BattleShip[,] ships = new BattleShip[NUM_ROWS, NUM_COLS];

    public BattleField()
    {
        Clear();
    }

    public void Clear()
    {
        for (int i = 0; i < NUM_ROWS; i++)
        {
            for (int j = 0; j < NUM_COLS; j++)
            {
                ships[i, j] = null;
            }
        }
    }

    /// <summary>
    /// Player 2 is placed after player 1, so when both have a ship at the same pos, player 2's ship
    /// ends up in that cell.
    /// </summary>
    public void Init(Combatant player1, Combatant player2)
    {
        Clear();

        AddShipsForCombatant(player1);
        AddShipsForCombatant(player2);
    }

    /// <summary>
    /// Gets the ship in a row and column.
    /// </summary>
    public BattleShip GetShip(int row, int col)
    {
        // Coordinates off the board give null instead of throwing, so callers can probe
        // neighbouring cells, as the reachability check does.
        if (row < 0 || row >= NUM_ROWS || col < 0 || col >= NUM_COLS)
            return null;
        return ships[row, col];
    }

    /// <summary>
    /// There is no bounds check, so row must be in 0..3 and col in 0..4. Any ship already in the
    /// cell is overwritten.
    /// </summary>
    public void AddBattleShip(BattleShip ship, int row, int col)
    {
        ships[row, col] = ship;
    }

    /// <summary>
    /// Each occupied cell's flat index goes into its ship's futurePos: a ship at row 2, col 3 gets
    /// 13. The ship's pos is left unchanged.
    /// </summary>
    public void ApplyFuturePositionsToShips()
    {
        for (int row = 0; row < NUM_ROWS; row++)
        {
            for (int col = 0; col < NUM_COLS; col++)
            {
                if (ships[row, col] != null)
                {
                    ships[row, col].futurePos = BoardPosToShipPos(row, col);
                }
            }
        }
    }

    /// <summary>
    /// Returns a list of all ships within a specific row.
    /// </summary>
    public List<BattleShip> GetAllShipsInRow(Combatant combatant, RowType type)
    {
        // This local list shadows the ships field, which is why the grid is reached through
        // this.ships.
        List<BattleShip> ships = new List<BattleShip>();

        if (type == RowType.Invalid)
            return ships;

        // RowType values 0 to 3 are rows as the controlled player sees them. For the other
        // combatant they are mirrored, so FrontRow (1) becomes row 2.
        int row = (int)type;

        if (!combatant.IsPlayer)
            row = NUM_ROWS - 1 - row;
        
        for (int i = 0; i < NUM_COLS; i++)
        {
            if (this.ships[row, i] != null)
                ships.Add(this.ships[row, i]);
        }

        return ships;
    }

    public List<int> GetAllFreeCols(Combatant combatant, RowType type)
    {
        List<int> cols = new List<int>();

        if (type == RowType.Invalid)
            return cols;

        // Uses the same row mapping as GetAllShipsInRow and returns the indices of empty columns
        // in ascending order.
        int row = (int)type;

        if (!combatant.IsPlayer)
            row = NUM_ROWS - 1 - row;

        for (int i = 0; i < NUM_COLS; i++)
        {
            if (this.ships[row, i] == null)
                cols.Add(i);
        }

        return cols;
    }

    public void MoveBattleShip(BattleShip ship, int row, int col)
    {
        // Clearing the old cell first keeps the ship from appearing twice. A ship already at the
        // target is overwritten, not moved.
        RemoveBattleShip(ship);
        ships[row, col] = ship;
    }

    public void RemoveBattleShip(BattleShip ship)
    {
        for (int row = 0; row < NUM_ROWS; row++)
        {
            for (int col = 0; col < NUM_COLS; col++)
            {
                // The break leaves only the column loop, so the remaining rows are still scanned.
                if (ships[row, col] == ship)
                {
                    ships[row, col] = null;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The copy has its own grid array but holds the same BattleShip objects, so changing a ship
    /// through the copy changes it here too.
    /// </summary>
    public BattleField MakeCopy()
    {
        BattleField copy = new BattleField();
        for (int row = 0; row < NUM_ROWS; row++)
        {
            for (int col = 0; col < NUM_COLS; col++)
            {
                copy.AddBattleShip(ships[row, col], row, col);
            }
        }

        return copy;
    }

    /// <summary>
    /// Calculates the position of the field behind a certain position depending on what combatant
    /// it belongs to.
    /// </summary>
    public bool GetFieldBehindForCombatant(Combatant combatant, int row, int col, out int rowBehind, out int colBehind)
    {
        // For the controlled player, rows grow toward the enemy, so behind is row - 1; for the
        // other side it is row + 1. The out values are set in both cases, and the return value
        // says whether that row is on the board.
        colBehind = col;

        if (combatant.IsPlayer)
        {
            rowBehind = row - 1;
        }
        else
        {
            rowBehind = row + 1;
        }

        return rowBehind >= 0 && rowBehind < NUM_ROWS;
    }

    /// <summary>
    /// Calculates the row and col of the field in front of a certain position,
    /// depending on what combatant it belongs to.
    /// </summary>
    public bool GetFieldInFrontForCombatant(Combatant combatant, int row, int col, out int rowInFront, out int colInFront)
    {
        colInFront = col;

        if (combatant.IsPlayer)
        {
            rowInFront = row + 1;
        }
        else
        {
            rowInFront = row - 1;
        }

        return rowInFront >= 0 && rowInFront < NUM_ROWS;
    }

    public bool GetFieldInFrontForShip(BattleShip ship, out int rowInFront, out int colInFront)
    {
        int row, col;
        // Takes the row from ship.pos and the side from ship.player; player 0 moves in the same
        // direction as the controlled player in GetFieldInFrontForCombatant.
        ShipPosToBoardPos(ship.pos, out row, out col);

        colInFront = col;

        if(ship.player == 0)
        {
            rowInFront = row + 1;
        }
        else
        {
            rowInFront = row - 1;
        }

        return rowInFront >= 0 && rowInFront < NUM_ROWS;
    }

    /// <summary>
    /// Returns the ship behind a specified ship.
    /// </summary>
    public BattleShip GetShipBehind(BattleShip ship)
    {
        int row, col;
        ShipPosToBoardPos(ship.pos, out row, out col);


        if (ship.player == 0)
            row--;
        else
            row++;

        // Only the row needs checking, because col comes from pos % 5 and stays in 0..4 for any
        // non-negative pos.
        if (row >= NUM_ROWS || row < 0)
            return null;

        return ships[row, col];
    }

    /// <summary>
    /// Returns the ship in front of a specified ship.
    /// </summary>
    public BattleShip GetShipInFront(BattleShip ship)
    {
        int row, col;
        ShipPosToBoardPos(ship.pos, out row, out col);

        if (ship.player == 0)
            row++;
        else
            row--;

        if (row >= NUM_ROWS || row < 0)
            return null;

        return ships[row, col];
    }

    public RowType GetRowTypeFor(Combatant combatant, int row)
    {
        // Maps a grid row to the combatant's own view, so row 3 is the BackRow of the non-player
        // side. Rows outside 0..3 give Invalid.
        if (!combatant.IsPlayer)
            row = NUM_ROWS - 1 - row;

        switch (row)
        {
            case 0:
                return RowType.BackRow;
            case 1:
                return RowType.FrontRow;
            case 2:
                return RowType.FirstRowOpponent;
            case 3:
                return RowType.SecondRowOpponent;
            default:
                return RowType.Invalid;
        }
    }

    public RowType GetRowTypeFor(BattleShip ship)
    {
        int x, y;
        // Here y receives the row and x the column. Player 0 keeps its rows as they are, and any
        // other player number is mirrored.
        ShipPosToBoardPos(ship.pos, out y, out x);

        if (ship.player != 0)
            y = NUM_ROWS - 1 - y;

        switch (y)
        {
            case 0:
                return RowType.BackRow;
            case 1:
                return RowType.FrontRow;
            case 2:
                return RowType.FirstRowOpponent;
            case 3:
                return RowType.SecondRowOpponent;
            default:
                return RowType.Invalid;
        }
    }

    public int GetRowForRowType(Combatant combatant, RowType rowType)
    {
        // Reverses GetRowTypeFor. Invalid returns -1 before any mirroring; otherwise the row is
        // mirrored for the non-player side, so BackRow is row 3 there.
        int row = -1;

        switch (rowType)
        {
            case RowType.BackRow:
                row = 0;
                break;
            case RowType.FrontRow:
                row = 1;
                break;
            case RowType.FirstRowOpponent:
                row = 2;
                break;
            case RowType.SecondRowOpponent:
                row = 3;
                break;
        }

        if (row == -1)
            return row;

        if (combatant.IsPlayer)
            return row;
        else
            return NUM_ROWS - 1 - row;
    }

    /// <summary>
    /// Return the row and column of a specific player field index.
    /// </summary>
    public void ShipPosToBoardPos(int pos, out int row, out int col)
    {
        // Integer division and remainder split the index: pos 13 gives row 2, col 3.
        row = pos / NUM_COLS;
        col = pos % NUM_COLS;
    }

    /// <summary>
    /// Return the player field index for a specified row and column.
    /// </summary>
    public int BoardPosToShipPos(int row, int col)
    {
        return row * NUM_COLS + col;
    }

    /// <summary>
    /// Indicates if a specified coloumn is reachable for a specified ship without getting to the
    /// front rows. Ships can pass through the column with specified ships.
    /// </summary>
    public bool IsColInBackOrFrontRowReachable(BattleShip ship, int col, List<BattleShip> nonBlockingShips)
    {
        int back = 0;
        int front = 1;
        // Player 1 uses rows 3 and 2 as back and front; every other player number uses 0 and 1.
        if(ship.player == 1)
        {
            back = 3 - back;
            front = 3 - front;
        }

        int shipRow, shipCol;
        ShipPosToBoardPos(ship.pos, out shipRow, out shipCol);

        int minCol = Mathf.Min(shipCol, col);
        int maxCol = Mathf.Max(shipCol, col);
        // Only columns strictly between the ship and the target are checked, so an adjacent or
        // equal column is always reachable. A ship in col 0 with target col 3 checks cols 1 and 2.
        for (int i = minCol + 1; i < maxCol; i++)
        {
            BattleShip midBack = GetShip(back, i);
            BattleShip midFront = GetShip(front, i);

            // A column blocks only when both its back and front cells hold ships and neither ship
            // is in nonBlockingShips.
            if(midBack == null || midFront == null)
            {
                continue;
            }

            if (nonBlockingShips.Contains(midBack))
            {
                continue;
            }

            if (nonBlockingShips.Contains(midFront))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the number of rows of the battle board.
    /// </summary>
    public int Rows
    {
        get { return NUM_ROWS; }
    }

    /// <summary>
    /// Returns the number of columns of the battle board.
    /// </summary>
    public int Cols
    {
        get { return NUM_COLS; }
    }

    /// <summary>
    /// Adds a combatant's battle ships to the battle board.
    /// </summary>
    void AddShipsForCombatant(Combatant combatant)
    {
        int row, col;
        foreach (BattleShip ship in combatant.allShips)
        {
            // Fled ships are not put on the board.
            if (ship.IsFled)
                continue;

            ShipPosToBoardPos(ship.pos, out row, out col);
            AddBattleShip(ship, row, col);
        }
    }
}
