namespace NortaRo.Core.Model;

/// <summary>
/// Maps a <see cref="TableGrid"/>'s logical proportions onto a laid-out rectangle so cell
/// geometry is computed in one place.
/// </summary>
public sealed class TableMetrics
{
    private readonly double[] _xs;
    private readonly double[] _ys;

    public TableMetrics(TableGrid grid, double width, double height)
    {
        Grid = grid;
        // A floor of 1 avoids dividing by zero on an empty or zero-sized grid.
        var tw = Math.Max(1, grid.TotalWidth);
        var th = Math.Max(1, grid.TotalHeight);
        _xs = new double[grid.Columns + 1];
        _ys = new double[grid.Rows + 1];
        for (var i = 0; i < grid.Columns; i++)
        {
            // Scales logical widths to the laid-out width, e.g. widths 1 and 3 over 200 give edges
            // 0, 50, 200.
            _xs[i + 1] = _xs[i] + (grid.ColumnWidths[i] * width / tw);
        }

        for (var i = 0; i < grid.Rows; i++)
        {
            _ys[i + 1] = _ys[i] + (grid.RowHeights[i] * height / th);
        }
    }

    public TableGrid Grid { get; }

    /// <summary>
    /// Out-of-range indices clamp to the first or last edge instead of throwing.
    /// </summary>
    public double X(int i) => _xs[Math.Clamp(i, 0, _xs.Length - 1)];

    public double Y(int i) => _ys[Math.Clamp(i, 0, _ys.Length - 1)];

    public (double x, double y, double w, double h) RectOf(CellRange range)
    {
        // Normalized so a range given in reverse still yields a positive width and height.
        var r = range.Normalized();
        return (X(r.Col1), Y(r.Row1), X(r.Col2 + 1) - X(r.Col1), Y(r.Row2 + 1) - Y(r.Row1));
    }

    public (double x, double y, double w, double h) RectOfCell(int row, int col) => RectOf(Grid.SpanOf(row, col));

    /// <summary>Owner cell (row, col) of the point, or null outside the grid rect.</summary>
    public (int row, int col)? CellAt(double x, double y)
    {
        if (x < 0 || y < 0 || x > _xs[^1] || y > _ys[^1])
        {
            return null;
        }

        var col = Index(_xs, x);
        var row = Index(_ys, y);
        // Returns the owner, so a point in a covered cell reports the merged cell's origin.
        return Grid.OwnerOf(row, col);
    }

    /// <summary>The index of the column whose right border lies within the tolerance of x, else -1.</summary>
    public int ColumnBorderAt(double x, double tolerance)
    {
        for (var i = 1; i < _xs.Length; i++)
        {
            // The first border within tolerance wins, scanning from the left.
            if (Math.Abs(_xs[i] - x) <= tolerance)
            {
                return i - 1;
            }
        }

        return -1;
    }

    public int RowBorderAt(double y, double tolerance)
    {
        for (var i = 1; i < _ys.Length; i++)
        {
            if (Math.Abs(_ys[i] - y) <= tolerance)
            {
                return i - 1;
            }
        }

        return -1;
    }

    private static int Index(double[] edges, double v)
    {
        for (var i = 1; i < edges.Length; i++)
        {
            if (v < edges[i])
            {
                return i - 1;
            }
        }

        return edges.Length - 2;
    }
}
