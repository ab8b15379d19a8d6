using System.Linq;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>One edge of a cell border.</summary>
public sealed record CellBorder(string Color, double Width);

/// <summary>Content, fill, borders, alignment and merge state of a single table cell.</summary>
public sealed class TableCell
{
    public RichText? Text { get; set; }
    public string? Fill { get; set; }
    public CellBorder? Top { get; set; }
    public CellBorder? Right { get; set; }
    public CellBorder? Bottom { get; set; }
    public CellBorder? Left { get; set; }

    /// <summary>True when the cell lies inside another cell's merge.</summary>
    public bool Covered { get; set; }
    public TextAlign HAlign { get; set; }
    public int ColSpan { get; set; } = 1;
    public int RowSpan { get; set; } = 1;
    public VerticalTextAlign VAlign { get; set; } = VerticalTextAlign.Middle;

    /// <summary>
    /// Shallow copy: Text and the border records are shared with the clone.
    /// </summary>
    public TableCell Clone() => (TableCell)MemberwiseClone();
}

/// <summary>
/// A rectangular range of cells, given by two corners that need not be ordered.
/// </summary>
public readonly record struct CellRange(int Row1, int Col1, int Row2, int Col2)
{
    public static CellRange Of(int row, int col) => new(row, col, row, col);

    public readonly CellRange Normalized()
        => new(Math.Min(Row1, Row2), Math.Min(Col1, Col2),
               Math.Max(Row1, Row2), Math.Max(Col1, Col2));

    /// <summary>
    /// Abs lets the corners be given in either order; RowCount is 1 for a single cell.
    /// </summary>
    public readonly int RowCount => Math.Abs(Row2 - Row1) + 1;
    public readonly int ColCount => Math.Abs(Col2 - Col1) + 1;
    public readonly bool IsMulti => RowCount * ColCount > 1;

    public readonly bool Contains(int r, int c)
    {
        CellRange n = Normalized();
        return r >= n.Row1 && r <= n.Row2 && c >= n.Col1 && c <= n.Col2;
    }
}

/// <summary>
/// Grid geometry and per-cell content.
/// Rows are laid top to bottom, columns left to right in <see cref="Cells"/>.
/// </summary>
public sealed class TableGrid
{
    /// <summary>Width of each column, left to right.</summary>
    public List<double> ColumnWidths { get; set; } = [];

    /// <summary>Height of each row, top to bottom.</summary>
    public List<double> RowHeights { get; set; } = [];

    /// <summary>Row major; length is <see cref="Rows"/> x <see cref="Columns"/>.</summary>
    public List<TableCell> Cells { get; set; } = [];

    [JsonIgnore]
    public int Rows => RowHeights.Count;
    [JsonIgnore]
    public int Columns => ColumnWidths.Count;

    [JsonIgnore]
    public double TotalWidth => ColumnWidths.Sum();
    [JsonIgnore]
    public double TotalHeight => RowHeights.Sum();

    public TableCell this[int row, int col]
    {
        // Row-major indexing; this only holds while Cells has exactly Rows x Columns entries.
        get => Cells[row * Columns + col];
    }

    /// <summary>
    /// A uniform grid spread evenly over the given size.
    /// </summary>
    public static TableGrid Create(int rows, int columns, double width, double height)
    {
        // Zero or negative counts become 1, so a grid always has at least one cell.
        rows = Math.Max(1, rows);
        columns = Math.Max(1, columns);
        var grid = new TableGrid();
        for (int c = 0; c < columns; c++)
            grid.ColumnWidths.Add(Math.Round(width / columns, 2));
        for (int r = 0; r < rows; r++)
            grid.RowHeights.Add(Math.Round(height / rows, 2));
        for (int i = 0; i < rows * columns; i++)
            grid.Cells.Add(new TableCell());
        return grid;
    }

    public TableGrid Clone()
    {
        return new TableGrid
        {
            ColumnWidths = [.. ColumnWidths],
            RowHeights = [.. RowHeights],
            Cells = [.. Cells.Select(c => c.Clone())],
        };
    }

    /// <summary>
    /// Rescales widths and heights so the grid spans exactly
    /// <paramref name="width"/> by <paramref name="height"/>.
    /// </summary>
    public TableGrid Scaled(double width, double height)
    {
        // Works on a clone, so the original grid is left unchanged.
        TableGrid grid = Clone();
        double sumW = TotalWidth, sumH = TotalHeight;
        // An empty or zero-sized grid, or a non-positive target, leaves that axis as it is,
        // avoiding division by zero.
        if (sumW > 0 && width > 0)
            for (int c = 0; c < grid.ColumnWidths.Count; c++)
                grid.ColumnWidths[c] = Math.Round(grid.ColumnWidths[c] * width / sumW, 2);
        if (sumH > 0 && height > 0)
            for (int r = 0; r < grid.RowHeights.Count; r++)
                grid.RowHeights[r] = Math.Round(grid.RowHeights[r] * height / sumH, 2);
        return grid;
    }

    /// <summary>The top-left cell of the merge containing (<paramref name="row"/>, <paramref name="col"/>).</summary>
    public (int Row, int Col) OwnerOf(int row, int col)
    {
        if (!this[row, col].Covered)
            return (row, col);
        // Owners lie above or to the left, so the scan walks backwards from the covered cell
        // toward (0,0).
        for (int r = row; r >= 0; r--)
        {
            for (int c = col; c >= 0; c--)
            {
                TableCell cell = this[r, c];
                // A non-covered cell owns (row, col) when its span reaches past both; e.g. owner
                // (1,1) with RowSpan 2, ColSpan 3 covers rows 1-2 and columns 1-3.
                if (!cell.Covered && r + cell.RowSpan > row && c + cell.ColSpan > col)
                    return (r, c);
            }
        }
        // When no owner is found the cell answers for itself, so callers always get a valid
        // position.
        return (row, col);
    }

    /// <summary>The bounds of the merge containing (<paramref name="row"/>, <paramref name="col"/>).</summary>
    public CellRange SpanOf(int row, int col)
    {
        (int r, int c) = OwnerOf(row, col);
        TableCell cell = this[r, c];
        // Spans count the owner, so a ColSpan of 1 yields a range one column wide.
        return new CellRange(r, c, r + cell.RowSpan - 1, c + cell.ColSpan - 1);
    }
}

/// <summary>
/// A table placed on a slide. <see cref="Grid"/> carries the per-cell content and sizing.
/// </summary>
public sealed class TableObject : SlideObject
{
    private TableGrid _grid = TableGrid.Create(3, 3, 480, 150);
    private string _styleId = "blue";
    private bool _headerRow = true;
    private bool _bandedRows = true;
    private bool _firstColumn;
    private bool _totalRow;
    private bool _lastColumn;
    private bool _bandedColumns;

    protected override string KindCore => "table";

    /// <summary>
    /// Null is replaced by a 1x1 grid spread over the object's current size, so Grid never holds
    /// null.
    /// </summary>
    public TableGrid Grid { get => _grid; set => SetProperty(ref _grid, value ?? TableGrid.Create(1, 1, Width, Height)); }
    public string StyleId { get => _styleId; set => SetProperty(ref _styleId, value); }
    public bool HeaderRow { get => _headerRow; set => SetProperty(ref _headerRow, value); }
    public bool BandedRows { get => _bandedRows; set => SetProperty(ref _bandedRows, value); }
    public bool FirstColumn { get => _firstColumn; set => SetProperty(ref _firstColumn, value); }
    public bool TotalRow { get => _totalRow; set => SetProperty(ref _totalRow, value); }
    public bool LastColumn { get => _lastColumn; set => SetProperty(ref _lastColumn, value); }
    public bool BandedColumns { get => _bandedColumns; set => SetProperty(ref _bandedColumns, value); }

    public TableObject() { }
}
