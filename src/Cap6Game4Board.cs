/*
 * Models a match-three grid in which each cell holds Empty, one of four colors (0 to 3) or Honey,
 * and is addressed either by row and column or by a flat index row * Columns + column. Shuffle
 * redraws the colors so that no run of three exists but at least one swap would create one; if
 * random redraws fail, it falls back to a constructed layout. CanSwap tests a move by swapping,
 * checking and swapping back. FindMatches reports every cell that lies in a horizontal or vertical
 * run of three or more of one color.
 */
using System;
using System.Collections.Generic;

public sealed class Cap6Game4Board
{
    /// <summary>
    /// Empty and Honey lie outside the color range 0 to 3, so IsColor rejects both and any run is
    /// broken where they stand.
    /// </summary>
    public const int Empty = -1;
    public const int Honey = 4;

    private readonly Random random;

    public int Rows { get; private set; }
    public int Columns { get; private set; }
    /// <summary>
    /// Cells is indexed [row, column], and a new board starts with every cell Empty.
    /// </summary>
    public int[,] Cells { get; private set; }

    public Cap6Game4Board(int rows, int columns, Random random)
    {
        if (rows < 1) {
            throw new ArgumentOutOfRangeException("rows");
        }
        if (columns < 1) {
            throw new ArgumentOutOfRangeException("columns");
        }
        if (random == null) {
            throw new ArgumentNullException("random");
        }

        Rows = rows;
        Columns = columns;
        this.random = random;
        Cells = new int[rows, columns];
        for (var row = 0; row < rows; row += 1) {
            for (var column = 0; column < columns; column += 1) {
                Cells[row, column] = Empty;
            }
        }
    }

    /// <summary>
    /// Shuffle draws all its colors here, so every redraw depends on the Random passed to the
    /// constructor.
    /// </summary>
    public int NextColor()
    {
        return random.Next(4);
    }

    /// <summary>
    /// Every cell, Empty and Honey included, is first set to color 0, so Shuffle, which only
    /// redraws color cells, then recolors the whole grid.
    /// </summary>
    public void Fill()
    {
        for (var row = 0; row < Rows; row += 1) {
            for (var column = 0; column < Columns; column += 1) {
                Cells[row, column] = 0;
            }
        }
        Shuffle();
    }

    public List<int> FindMatches()
    {
        var matched = new bool[Rows * Columns];

        for (var row = 0; row < Rows; row += 1) {
            // start jumps to end, so each run of equal values is visited once; end stops at the
            // first different value or at the edge.
            for (var start = 0; start < Columns;) {
                var end = start + 1;
                var paint = Cells[row, start];
                while (end < Columns && Cells[row, end] == paint) {
                    end += 1;
                }
                // Runs of Empty or Honey are never reported, however long they are.
                if (IsColor(paint) && end - start >= 3) {
                    for (var column = start; column < end; column += 1) {
                        matched[(row * Columns) + column] = true;
                    }
                }
                start = end;
            }
        }

        for (var column = 0; column < Columns; column += 1) {
            for (var start = 0; start < Rows;) {
                var end = start + 1;
                var paint = Cells[start, column];
                while (end < Rows && Cells[end, column] == paint) {
                    end += 1;
                }
                if (IsColor(paint) && end - start >= 3) {
                    for (var row = start; row < end; row += 1) {
                        matched[(row * Columns) + column] = true;
                    }
                }
                start = end;
            }
        }

        // The indices come out in ascending order, and a cell lying in both a row run and a column
        // run appears only once. For example, a 3x3 board whose row 0 is 1,1,1 and whose other
        // rows break every run yields 0,1,2.
        var result = new List<int>();
        for (var index = 0; index < matched.Length; index += 1) {
            if (matched[index]) {
                result.Add(index);
            }
        }
        return result;
    }

    public bool CanSwap(int a, int b)
    {
        return CanSwap(a, b, null);
    }

    /// <summary>
    /// When isSettled is given, it must accept both swapped cells and every neighbour counted
    /// toward a run; null makes every cell count.
    /// </summary>
    public bool CanSwap(int a, int b, Func<int, bool> isSettled)
    {
        if (!Exists(a) || !Exists(b)) {
            return false;
        }
        if (isSettled != null && (!isSettled(a) || !isSettled(b))) {
            return false;
        }

        var aRow = a / Columns;
        var aColumn = a % Columns;
        var bRow = b / Columns;
        var bColumn = b % Columns;
        // A Manhattan distance of exactly 1 admits only orthogonal neighbours. On a 4-column
        // board, indices 7 and 8 are row 1 column 3 and row 2 column 0, a distance of 4, so they
        // are rejected.
        if (Math.Abs(aRow - bRow) + Math.Abs(aColumn - bColumn) != 1) {
            return false;
        }

        var aValue = Cells[aRow, aColumn];
        var bValue = Cells[bRow, bColumn];
        // Swapping equal values cannot produce a new run, and an Empty cell cannot take part in a
        // swap.
        if (aValue == bValue || aValue == Empty || bValue == Empty) {
            return false;
        }
        // Honey may be swapped even though MatchesAt never counts it, so such a move succeeds only
        // if the color moved into the other cell completes a run.
        if ((!IsColor(aValue) && aValue != Honey) || (!IsColor(bValue) && bValue != Honey)) {
            return false;
        }

        // The trial changes Cells, and the finally block swaps back even if isSettled throws, so
        // the board is left as it was.
        Swap(a, b);
        try {
            return MatchesAt(aRow, aColumn, isSettled) || MatchesAt(bRow, bColumn, isSettled);
        } finally {
            Swap(a, b);
        }
    }

    /// <summary>
    /// Unlike CanSwap, this throws on out-of-range indices and does not check adjacency.
    /// </summary>
    public void Swap(int a, int b)
    {
        if (!Exists(a)) {
            throw new ArgumentOutOfRangeException("a");
        }
        if (!Exists(b)) {
            throw new ArgumentOutOfRangeException("b");
        }
        var value = Cells[a / Columns, a % Columns];
        Cells[a / Columns, a % Columns] = Cells[b / Columns, b % Columns];
        Cells[b / Columns, b % Columns] = value;
    }

    /// <summary>
    /// Pairing each cell with its right and its lower neighbour covers every adjacent pair exactly
    /// once; no isSettled filter is applied.
    /// </summary>
    public bool HasMove()
    {
        for (var row = 0; row < Rows; row += 1) {
            for (var column = 0; column < Columns; column += 1) {
                var a = (row * Columns) + column;
                if (column + 1 < Columns && CanSwap(a, a + 1)) {
                    return true;
                }
                if (row + 1 < Rows && CanSwap(a, a + Columns)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Colors are redrawn rather than pieces being moved, and Empty and Honey cells keep their
    /// places.
    /// </summary>
    public void Shuffle()
    {
        for (var attempt = 0; attempt < 64; attempt += 1) {
            for (var row = 0; row < Rows; row += 1) {
                for (var column = 0; column < Columns; column += 1) {
                    if (!IsColor(Cells[row, column])) {
                        continue;
                    }

                    var chosen = NextColor();
                    // The four colors are tried cyclically from a random start, skipping any that
                    // would complete a run with the two cells above or the two cells to the left.
                    // Those cells are already final in row-major order, so at most two colors are
                    // ruled out and one always fits, which leaves no ready-made match.
                    for (var offset = 0; offset < 4; offset += 1) {
                        var candidate = (chosen + offset) % 4;
                        if (row >= 2 && Cells[row - 1, column] == candidate && Cells[row - 2, column] == candidate) {
                            continue;
                        }
                        if (column >= 2 && Cells[row, column - 1] == candidate && Cells[row, column - 2] == candidate) {
                            continue;
                        }
                        Cells[row, column] = candidate;
                        break;
                    }
                }
            }
            // After 64 attempts with no possible move, the constructed layout is used, and if even
            // that finds no place the method throws.
            if (HasMove()) {
                return;
            }
        }

        if (MakeGuaranteedMove()) {
            return;
        }

        throw new InvalidOperationException("Cap6Game4: the honey/empty layout leaves no possible match-3 move.");
    }

    /// <summary>
    /// Searches every straight line of three consecutive cells, horizontal before vertical, for a
    /// cell that could be swapped into the line from outside.
    /// </summary>
    private bool MakeGuaranteedMove()
    {
        for (var row = 0; row < Rows; row += 1) {
            for (var column = 0; column < Columns; column += 1) {
                for (var direction = 0; direction < 2; direction += 1) {
                    int rowStep = direction == 0 ? 0 : 1;
                    int columnStep = direction == 0 ? 1 : 0;
                    if (row + (rowStep * 2) >= Rows || column + (columnStep * 2) >= Columns) {
                        continue;
                    }

                    var indices = new[] {
                        (row * Columns) + column,
                        ((row + rowStep) * Columns) + column + columnStep,
                        ((row + (rowStep * 2)) * Columns) + column + (columnStep * 2)
                    };
                    // The moving cell must not be Empty, and the other two cells of the line must
                    // hold colors.
                    for (var moving = 0; moving < 3; moving += 1) {
                        if (Value(indices[moving]) == Empty || !IsColor(Value(indices[(moving + 1) % 3])) ||
                            !IsColor(Value(indices[(moving + 2) % 3]))) {
                            continue;
                        }

                        var fromRow = indices[moving] / Columns;
                        var fromColumn = indices[moving] % Columns;
                        // Offsets 0 to 3 step up, down, left and right. The target must lie
                        // outside the line and hold a color.
                        for (var offset = 0; offset < 4; offset += 1) {
                            var targetRow = fromRow + (offset == 0 ? -1 : offset == 1 ? 1 : 0);
                            var targetColumn = fromColumn + (offset == 2 ? -1 : offset == 3 ? 1 : 0);
                            if (targetRow < 0 || targetRow >= Rows || targetColumn < 0 || targetColumn >= Columns) {
                                continue;
                            }
                            var target = (targetRow * Columns) + targetColumn;
                            if (Array.IndexOf(indices, target) >= 0 || !IsColor(Cells[targetRow, targetColumn])) {
                                continue;
                            }

                            // Every color cell is repainted as a checkerboard of 2 and 3, so
                            // orthogonal neighbours always differ and no run exists beforehand.
                            for (var fillRow = 0; fillRow < Rows; fillRow += 1) {
                                for (var fillColumn = 0; fillColumn < Columns; fillColumn += 1) {
                                    if (IsColor(Cells[fillRow, fillColumn])) {
                                        Cells[fillRow, fillColumn] = 2 + ((fillRow + fillColumn) % 2);
                                    }
                                }
                            }
                            // The two other line cells and the target become 0, and the moving
                            // cell becomes 1 unless it is Honey, so swapping the moving cell with
                            // the target brings a 0 into the line. For example, with a line at
                            // columns 0 to 2, the moving cell at column 2 and the target at column
                            // 3, the row reads 0,0,1,0, and the swap gives 0,0,0,1.
                            Set(indices[(moving + 1) % 3], 0);
                            Set(indices[(moving + 2) % 3], 0);
                            Set(target, 0);
                            if (Value(indices[moving]) != Honey) {
                                Set(indices[moving], 1);
                            }
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts equal cells outward from the given cell in each direction, stopping at an edge, a
    /// different value or an unsettled cell. For example, the middle cell of a row reading 3,3,3
    /// gets a horizontal count of 3.
    /// </summary>
    private bool MatchesAt(int row, int column, Func<int, bool> isSettled)
    {
        var value = Cells[row, column];
        if (!IsColor(value)) {
            return false;
        }

        var horizontal = 1;
        for (var current = column - 1; current >= 0 && Cells[row, current] == value && Settled(row, current, isSettled);
                current -= 1) {
            horizontal += 1;
        }
        for (var current = column + 1; current < Columns && Cells[row, current] == value && Settled(row, current, isSettled);
                current += 1) {
            horizontal += 1;
        }

        var vertical = 1;
        for (var current = row - 1; current >= 0 && Cells[current, column] == value && Settled(current, column, isSettled);
                current -= 1) {
            vertical += 1;
        }
        for (var current = row + 1; current < Rows && Cells[current, column] == value && Settled(current, column, isSettled);
                current += 1) {
            vertical += 1;
        }

        return horizontal >= 3 || vertical >= 3;
    }

    private bool Settled(int row, int column, Func<int, bool> isSettled)
    {
        return isSettled == null || isSettled((row * Columns) + column);
    }

    /// <summary>
    /// Decodes a flat index, so with Columns 8, index 19 is row 2, column 3.
    /// </summary>
    private int Value(int index)
    {
        return Cells[index / Columns, index % Columns];
    }

    private void Set(int index, int value)
    {
        Cells[index / Columns, index % Columns] = value;
    }

    private bool Exists(int index)
    {
        // Checks only the flat range 0 to Rows * Columns - 1, not any row or column separately.
        return index >= 0 && index < Rows * Columns;
    }

    private static bool IsColor(int value)
    {
        return value >= 0 && value < 4;
    }
}
