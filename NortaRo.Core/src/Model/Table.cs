namespace NortaRo.Core.Model;

/// <summary>
/// Pure-data operations on <see cref="TableGrid"/>. Grid indices are
/// spanning-aware: a read/write through any covered position resolves to the
/// owning cell, so insert/delete keep every merge join intact instead of
/// needing the caller to think in covered slots.
/// </summary>
public static class TableOps
{
    private const double MinColumn = 24;
    private const double MinRow = 20;

    public static TableGrid InsertRow(TableGrid g, int index)
    {
        // An index past either end is clamped, so an out-of-range insert appends or prepends
        // instead of failing.
        index = Math.Clamp(index, 0, g.Rows);
        var n = g.Clone();
        int cols = g.Columns;

        var newRow = new List<TableCell>(cols);
        // A vertical merge is seen once per column it covers, so this set lets each anchor's
        // RowSpan grow by exactly one. For example, a 2×2 merge straddling the index would
        // otherwise grow by 2.
        var grown = new HashSet<(int, int)>();
        for (int c = 0; c < cols; c++)
        {
            // Inserting inside a vertical merge extends that merge: the new
            // row is covered by every anchor whose span straddles `index`.
            if (index > 0 && index < g.Rows)
            {
                var above = g.OwnerOf(index - 1, c);
                if (above == g.OwnerOf(index, c))
                {
                    newRow.Add(new TableCell { Covered = true });
                    if (grown.Add(above)) n[above.Item1, above.Item2].RowSpan += 1;
                    continue;
                }
            }
            // New cells copy fill and alignment from the row at the index, or from the last row
            // when appending. Text and borders are not copied.
            var minted = g.Rows > 0
                ? g[Math.Clamp(index == g.Rows ? index - 1 : index, 0, g.Rows - 1), c]
                : new TableCell();
            // A covered source slot gives no fill, because its fill is not the one shown.
            newRow.Add(new TableCell { Fill = minted.Covered ? null : minted.Fill, HAlign = minted.HAlign, VAlign = minted.VAlign });
        }
        n.Cells.InsertRange(index * cols, newRow);
        // The new row copies the height of the same source row, or 40 when the grid has no rows.
        n.RowHeights.Insert(index, g.Rows > 0 ? g.RowHeights[Math.Clamp(index == g.Rows ? index - 1 : index, 0, g.Rows - 1)] : 40);
        return n;
    }

    public static TableGrid DeleteRow(TableGrid g, int index)
    {
        // The last remaining row is never deleted. Out-of-range indices return the input grid
        // unchanged.
        if (g.Rows <= 1 || index < 0 || index >= g.Rows) return g;
        var n = g.Clone();
        int cols = g.Columns;
        // Each spanning anchor above the deleted row must lose exactly one row, even though it
        // covers several columns of that row.
        var shrunk = new HashSet<(int, int)>();
        for (int c = 0; c < cols; c++)
        {
            var cell = g[index, c];
            if (!cell.Covered)
            {
                // An anchor spanning down moves into the next row with one
                // row less; the covered slots below already belong to it.
                if (cell.RowSpan > 1) { var moved = cell.Clone(); moved.RowSpan = cell.RowSpan - 1; n.Cells[(index + 1) * cols + c] = moved; }
            }
            else
            {
                var owner = g.OwnerOf(index, c);
                // Anchors at this row are handled above. Only owners in earlier rows are shrunk
                // here.
                if (owner.Item1 < index && shrunk.Add(owner)) n[owner.Item1, owner.Item2].RowSpan -= 1;
            }
        }
        // This runs after the moved anchors are written into row index+1, so they land in the row
        // that follows once this one is removed.
        n.Cells.RemoveRange(index * cols, cols);
        n.RowHeights.RemoveAt(index);
        return n;
    }

    /// <summary>
    /// Columns reuse the row logic on a transposed grid. This relies on Transpose swapping spans
    /// and border sides so that merges and edges survive the round trip.
    /// </summary>
    public static TableGrid InsertColumn(TableGrid g, int index) => Transpose(InsertRow(Transpose(g), index));
    public static TableGrid DeleteColumn(TableGrid g, int index) => Transpose(DeleteRow(Transpose(g), index));

    public static TableGrid Transpose(TableGrid g)
    {
        // Row heights become column widths and column widths become row heights.
        var n = new TableGrid { ColumnWidths = g.RowHeights.ToList(), RowHeights = g.ColumnWidths.ToList() };
        // The column-outer loop writes cells in row-major order for the transposed shape.
        for (int c = 0; c < g.Columns; c++)
            for (int r = 0; r < g.Rows; r++)
            {
                var t = g[r, c].Clone();
                (t.ColSpan, t.RowSpan) = (t.RowSpan, t.ColSpan);
                (t.Top, t.Left) = (t.Left, t.Top);
                (t.Bottom, t.Right) = (t.Right, t.Bottom);
                n.Cells.Add(t);
            }
        return n;
    }

    // Range-taking operations expand the range to the union of merge spans it
    // touches: a merged cell is atomic, so no border/fill/merge action may
    // affect only part of one.
    public static CellRange Expand(TableGrid g, CellRange range)
    {
        // Ends are clamped to the grid, so an oversized selection is cut to the table bounds.
        var r = range.Normalized();
        r = new CellRange(Math.Clamp(r.Row1, 0, g.Rows - 1), Math.Clamp(r.Col1, 0, g.Columns - 1),
            Math.Clamp(r.Row2, 0, g.Rows - 1), Math.Clamp(r.Col2, 0, g.Columns - 1));
        bool grew;
        // This repeats until nothing grows. A span pulled in by one pass can widen the range onto
        // further spans that only the next pass sees. It always ends because the range never
        // exceeds the grid.
        do
        {
            grew = false;
            for (int row = r.Row1; row <= r.Row2; row++)
                for (int col = r.Col1; col <= r.Col2; col++)
                {
                    var span = g.SpanOf(row, col);
                    if (span.Row1 < r.Row1 || span.Col1 < r.Col1 || span.Row2 > r.Row2 || span.Col2 > r.Col2)
                    {
                        r = new CellRange(Math.Min(r.Row1, span.Row1), Math.Min(r.Col1, span.Col1),
                            Math.Max(r.Row2, span.Row2), Math.Max(r.Col2, span.Col2));
                        grew = true;
                    }
                }
        } while (grew);
        return r;
    }

    /// <summary>
    /// A range is mergeable only when its expansion covers more than one slot.
    /// </summary>
    public static bool CanMerge(TableGrid g, CellRange range) => Expand(g, range).IsMulti;
    public static bool CanSplit(TableGrid g, int row, int col)
    {
        var (r, c) = g.OwnerOf(row, col);
        return g[r, c].RowSpan > 1 || g[r, c].ColSpan > 1;
    }

    /// <summary>Merge the expanded range into the top-left cell: the anchor keeps
    /// its own content, every other cell's paragraphs are appended after it.
    /// The other cells become plain covered slots.</summary>
    public static TableGrid Merge(TableGrid g, CellRange range)
    {
        var span = Expand(g, range);
        if (!span.IsMulti) return g;
        var n = g.Clone();
        // The anchor is cloned, so edits never reach the input grid.
        var anchor = n[span.Row1, span.Col1].Clone();
        var paragraphs = new List<TextParagraph>(anchor.Text?.Paragraphs ?? []);
        // Empty anchor text gets replaced outright rather than keeping one stray
        // empty paragraph in front of the appended content.
        if (paragraphs.Count == 1 && paragraphs[0].Runs.All(x => x.Text.Length == 0)) paragraphs.Clear();
        for (int r = span.Row1; r <= span.Row2; r++)
            for (int c = span.Col1; c <= span.Col2; c++)
            {
                if (r == span.Row1 && c == span.Col1) continue;
                var covered = g[r, c];
                // Covered slots and cells with no plain text add nothing. This avoids blank
                // paragraphs between merged contents.
                if (!covered.Covered && covered.Text is { } text && text.PlainText.Length > 0)
                    paragraphs.AddRange(text.Paragraphs);
                // Covered slots lose their own text, fill and borders.
                n.Cells[r * g.Columns + c] = new TableCell { Covered = true };
            }
        anchor.ColSpan = span.ColCount;
        anchor.RowSpan = span.RowCount;
        anchor.Covered = false;
        // When no content exists at all, the anchor keeps its original Text as is.
        if (paragraphs.Count > 0)
            anchor.Text = new RichText { Paragraphs = paragraphs, VerticalAlign = anchor.Text?.VerticalAlign ?? VerticalTextAlign.Top, Padding = anchor.Text?.Padding ?? DefaultMargins };
        n.Cells[span.Row1 * g.Columns + span.Col1] = anchor;
        return n;
    }

    public static TableGrid Split(TableGrid g, int row, int col)
    {
        if (!CanSplit(g, row, col)) return g;
        var span = g.SpanOf(row, col);
        var n = g.Clone();
        // This is the anchor in the clone, so setting its spans to 1 changes only the new grid.
        var anchor = n[span.Row1, span.Col1];
        for (int r = span.Row1; r <= span.Row2; r++)
            for (int c = span.Col1; c <= span.Col2; c++)
                if (r != span.Row1 || c != span.Col1)
                    n.Cells[r * g.Columns + c] = new TableCell { Fill = anchor.Fill, HAlign = anchor.HAlign, VAlign = anchor.VAlign };
        anchor.RowSpan = 1; anchor.ColSpan = 1;
        return n;
    }

    public static TableGrid SetColumnWidth(TableGrid g, int col, double width)
    {
        var n = g.Clone();
        // Sizes are rounded to 2 decimals and floored at the minimum. For example, a width of 10
        // becomes 24. A column index out of range only yields an unchanged copy.
        if (col >= 0 && col < n.Columns) n.ColumnWidths[col] = Math.Max(MinColumn, Math.Round(width, 2));
        return n;
    }

    public static TableGrid SetRowHeight(TableGrid g, int row, double height)
    {
        var n = g.Clone();
        if (row >= 0 && row < n.Rows) n.RowHeights[row] = Math.Max(MinRow, Math.Round(height, 2));
        return n;
    }

    /// <summary>Make the spanned rows/columns share their combined size.</summary>
    public static TableGrid Distribute(TableGrid g, CellRange range, bool columns)
    {
        var r = range.Normalized();
        var n = g.Clone();
        var sizes = columns ? n.ColumnWidths : n.RowHeights;
        (int from, int to) = columns ? (r.Col1, r.Col2) : (r.Row1, r.Row2);
        // A single row or column selection means every row or column shares the size.
        if (from == to) { from = 0; to = sizes.Count - 1; }
        to = Math.Min(to, sizes.Count - 1);
        double total = 0;
        for (int i = from; i <= to; i++) total += sizes[i];
        // Rounding can change the total slightly. For example, 100 over 3 gives 33.33 each, for a
        // total of 99.99.
        double each = Math.Round(total / (to - from + 1), 2);
        for (int i = from; i <= to; i++) sizes[i] = each;
        return n;
    }

    /// <summary>Apply a per-cell change across an expanded range (anchors + reals only).</summary>
    public static TableGrid Map(TableGrid g, CellRange range, Action<TableCell> change)
    {
        var span = Expand(g, range);
        var n = g.Clone();
        for (int r = span.Row1; r <= span.Row2; r++)
            for (int c = span.Col1; c <= span.Col2; c++)
                if (!n[r, c].Covered) change(n[r, c]);
        return n;
    }

    public static TableGrid SetFill(TableGrid g, CellRange range, string? fill) => Map(g, range, c => c.Fill = fill);

    /// <summary>Labeled per-cell text margin presets.</summary>
    public static IReadOnlyList<(string Name, Insets Value)> MarginPresets { get; } =
    [
        ("Normal", new Insets(9.6, 4.8, 9.6, 4.8)),
        ("None", Insets.Zero),
        ("Narrow", Insets.Uniform(4.8)),
        ("Wide", Insets.Uniform(14.4)),
    ];

    /// <summary>
    /// The "Normal" preset must stay first, since it is the default.
    /// </summary>
    public static Insets DefaultMargins => MarginPresets[0].Value;

    /// <summary>Empty cell content with the default margins.</summary>
    public static RichText EmptyCellText()
    {
        var text = RichText.FromPlain(string.Empty, 16, false, null, TextAlign.Left, null, VerticalTextAlign.Top);
        text.Padding = DefaultMargins;
        return text;
    }

    /// <summary>The cell's resolved text margins (null means <see cref="DefaultMargins"/>).</summary>
    public static Insets MarginsOf(TableCell cell) => cell.Text?.Padding ?? DefaultMargins;

    /// <summary>Set independent per-cell text margins on the range (anchors and
    /// real cells only, covered slots follow their anchor).</summary>
    public static TableGrid SetMargins(TableGrid g, CellRange range, Insets margins)
        => Map(g, range, c =>
        {
            // Text is cloned or created, so a cell without text gets empty content carrying the
            // margins.
            var t = (c.Text ?? EmptyCellText()).Clone();
            t.Padding = margins;
            c.Text = t;
        });

    /// <summary>Applies horizontal alignment to the grid cell and every paragraph of
    /// its text; vertical alignment to the cell and its text.</summary>
    public static TableGrid SetAlign(TableGrid g, CellRange range, TextAlign? h, VerticalTextAlign? v)
        => Map(g, range, c =>
        {
            if (h is { } a)
            {
                c.HAlign = a;
                if (c.Text is { } t)
                    c.Text = new RichText
                    {
                        VerticalAlign = t.VerticalAlign,
                        Direction = t.Direction,
                        ReadingDirection = t.ReadingDirection,
                        Padding = t.Padding,
                        Paragraphs = t.Paragraphs.Select(p =>
                        {
                            // Each paragraph is copied with its own run list, so the original text
                            // stays unchanged.
                            var copy = p.WithRuns(p.Runs.ToList());
                            copy.Align = a;
                            return copy;
                        }).ToList(),
                    };
            }
            if (v is { } vv)
            {
                c.VAlign = vv;
                if (c.Text is { } t) { var tt = t.Clone(); tt.VerticalAlign = vv; c.Text = tt; }
            }
        });

    /// <summary>Replace one (spanning-resolved) cell's styled text without disturbing
    /// its span, border, fill, or alignment metadata.</summary>
    public static TableGrid SetText(TableGrid g, int row, int col, RichText text)
    {
        var n = g.Clone();
        var (r, c) = n.OwnerOf(row, col);
        n[r, c].Text = text;
        return n;
    }

    /// <summary>Write borders per <see cref="TableBorderTarget"/> across the
    /// expanded range.</summary>
    public static TableGrid SetBorders(TableGrid g, CellRange range, TableBorderTarget target, string? color, double width)
    {
        var span = Expand(g, range);
        var n = g.Clone();
        var b = new CellBorder(color, width);

        void Edge(int row, int col, char side)
        {
            // Positions resolve to the owning cell, so edges within a merge are written onto the
            // anchor.
            var (r, c) = n.OwnerOf(row, col);
            var cell = n[r, c];
            switch (side)
            {
                case 'B': cell.Bottom = b; break;
                case 'L': cell.Left = b; break;
                case 'T': cell.Top = b; break;
                default: cell.Right = b; break;
            }
        }

        for (var row = span.Row1; row <= span.Row2; row++)
        {
            for (var col = span.Col1; col <= span.Col2; col++)
            {
                // Sides are judged against the expanded range. Inside targets only touch edges
                // shared between slots in the range.
                bool top = row == span.Row1, bottom = row == span.Row2, left = col == span.Col1, right = col == span.Col2;
                switch (target)
                {
                    case TableBorderTarget.All:
                        Edge(row, col, 'T'); Edge(row, col, 'B'); Edge(row, col, 'L'); Edge(row, col, 'R');
                        break;
                    case TableBorderTarget.None:
                        Edge(row, col, 'T'); Edge(row, col, 'B'); Edge(row, col, 'L'); Edge(row, col, 'R');
                        break;
                    case TableBorderTarget.Outside:
                        if (top) Edge(row, col, 'T');
                        if (bottom) Edge(row, col, 'B');
                        if (left) Edge(row, col, 'L');
                        if (right) Edge(row, col, 'R');
                        break;
                    case TableBorderTarget.Inside:
                        if (!top) Edge(row, col, 'T');
                        if (!bottom) Edge(row, col, 'B');
                        if (!left) Edge(row, col, 'L');
                        if (!right) Edge(row, col, 'R');
                        break;
                    case TableBorderTarget.InsideHorizontal:
                        if (!top) Edge(row, col, 'T');
                        if (!bottom) Edge(row, col, 'B');
                        break;
                    case TableBorderTarget.InsideVertical:
                        if (!left) Edge(row, col, 'L');
                        if (!right) Edge(row, col, 'R');
                        break;
                    case TableBorderTarget.Top:
                        if (top) Edge(row, col, 'T');
                        break;
                    case TableBorderTarget.Bottom:
                        if (bottom) Edge(row, col, 'B');
                        break;
                    case TableBorderTarget.Left:
                        if (left) Edge(row, col, 'L');
                        break;
                    case TableBorderTarget.Right:
                        if (right) Edge(row, col, 'R');
                        break;
                }
            }
        }
        return n;
    }
}

/// <summary>A reusable table look: an id, a display name for the picker, and the
/// base color the header/band fills derive from.</summary>
public sealed record TableStyle(string Id, string Name, string BaseColor);

/// <summary>The concrete colors a <see cref="TableStyle"/> resolves to for one
/// theme.</summary>
public sealed record ResolvedTableStyle(string HeaderFill, string HeaderText, string BandFill, string Border, string Text);

/// <summary>Named table styles. A style is data → resolved colors, so the same
/// table re-themes.</summary>
public static class TableStyles
{
    public static IReadOnlyList<TableStyle> All { get; } =
    [
        new("black", "Dark", "@text"),
        new("grey", "Grey", "@accent6"),
        new("blue", "Blue", "@accent1"),
        new("red", "Red", "@accent4"),
        new("green", "Green", "@accent3"),
        new("purple", "Purple", "@accent5"),
        new("teal", "Teal", "#0D9488"),
        new("orange", "Orange", "@accent2"),
        new("sky", "Bright Blue", "#0284C7"),
    ];

    /// <summary>
    /// An unknown id falls back to the third style, "blue".
    /// </summary>
    public static TableStyle Get(string id) => All.FirstOrDefault(s => s.Id == id) ?? All[2];

    public static ResolvedTableStyle Resolve(TableStyle style, Theme theme)
    {
        // When the theme cannot resolve the base color, a fixed blue is used instead.
        ColorValue.TryParse(theme.ResolveColor(style.BaseColor) ?? "#2563EB", out var r, out var g, out var b, out _);
        double onWhite = ColorMath.ContrastRatio((r, g, b), (255, 255, 255));
        double onBlack = ColorMath.ContrastRatio((r, g, b), (0, 0, 0));
        // The band fill is a lighter shade (0.85) of the base and the border a darker one (0.6).
        // Both use the same ColorMath.Shade factor scale.
        var (br, bg2, bb) = ColorMath.Shade(r, g, b, 0.85);
        var (lr, lg, lb) = ColorMath.Shade(r, g, b, 0.6);
        return new ResolvedTableStyle(
            ColorValue.Format(r, g, b, 255),
            onWhite >= onBlack ? "#FFFFFF" : "#000000",
            ColorValue.Format(br, bg2, bb, 255),
            ColorValue.Format(lr, lg, lb, 255),
            theme.ResolveColor("@text") ?? "#1F2937");
    }

    /// <summary>Header row: row 0 when the table has a header row.</summary>
    public static bool IsHeaderRow(TableObject t, int row) => t.HeaderRow && row == 0;
    /// <summary>
    /// In a one-row table with both flags set, the row counts as header and not as total.
    /// </summary>
    public static bool IsTotalRow(TableObject t, int row) => t.TotalRow && row == t.Grid.Rows - 1 && !IsHeaderRow(t, row);
    public static bool IsEmphasizedColumn(TableObject t, int col) =>
        (t.FirstColumn && col == 0) || (t.LastColumn && col == t.Grid.Columns - 1);

    /// <summary>The fill a cell shows: its own, else the style-derived one —
    /// header row, emphasized columns, banded rows/columns.</summary>
    public static string? CellFill(TableObject t, ResolvedTableStyle s, int row, int col)
    {
        var cell = t.Grid[row, col];
        // A cell's own fill always wins over any style-derived fill.
        if (cell.Fill != null) return cell.Fill;
        if (IsHeaderRow(t, row)) return s.HeaderFill;
        // Emphasized columns are checked before the total row, so they stay filled on it.
        if (IsEmphasizedColumn(t, col)) return s.BandFill;
        if (IsTotalRow(t, row)) return null;
        // Banding starts at the first body row. For example, with a header, row 1 gives bandRow 0
        // and is banded.
        int bandRow = row - (t.HeaderRow ? 1 : 0);
        if (t.BandedRows && bandRow >= 0 && bandRow % 2 == 0) return s.BandFill;
        // Banded columns are offset past an emphasized first column in the same way.
        int bandCol = col - (t.FirstColumn ? 1 : 0);
        if (t.BandedColumns && bandCol >= 0 && bandCol % 2 == 0) return s.BandFill;
        return null;
    }

    /// <summary>The body text color a styled cell defaults to.</summary>
    public static string CellTextColor(TableObject t, ResolvedTableStyle s, int row) =>
        IsHeaderRow(t, row) ? s.HeaderText : s.Text;

    /// <summary>Whether a cell is bold by style: header, total row or
    /// emphasized column.</summary>
    public static bool CellBold(TableObject t, int row, int col) =>
        IsHeaderRow(t, row) || IsTotalRow(t, row) || IsEmphasizedColumn(t, col);

    /// <summary>The effective border on one side of a cell: this cell's own,
    /// else the neighbor's bordering it, else the style's (a heavier line
    /// along the total row).</summary>
    public static CellBorder EdgeBorder(TableObject t, ResolvedTableStyle s, int row, int col, char side)
    {
        var g = t.Grid;
        var (r, c) = g.OwnerOf(row, col);
        var cell = g[r, c];
        var span = g.SpanOf(r, c);
        var mine = side switch { 'B' => cell.Bottom, 'L' => cell.Left, 'T' => cell.Top, _ => cell.Right };
        if (mine != null) return mine;
        // The neighbor is looked up beyond the full span, so a merged cell checks the cell past
        // its far edge.
        int nr = side == 'B' ? span.Row2 + 1 : side == 'T' ? span.Row1 - 1 : row;
        int nc = side == 'L' ? span.Col1 - 1 : side == 'R' ? span.Col2 + 1 : col;
        if (nr >= 0 && nr < g.Rows && nc >= 0 && nc < g.Columns)
        {
            var (or2, oc2) = g.OwnerOf(nr, nc);
            var neighbor = g[or2, oc2];
            // The neighbor's facing side is used, such as its Top for this cell's Bottom.
            var theirs = side switch { 'B' => neighbor.Top, 'L' => neighbor.Right, 'T' => neighbor.Bottom, _ => neighbor.Left };
            if (theirs != null) return theirs;
        }
        // The edge between the total row and the row above is drawn at width 2. This holds whether
        // it is asked for from the total row's Top or from the Bottom of the row above.
        if (t.TotalRow && ((side == 'T' && IsTotalRow(t, span.Row1)) || (side == 'B' && IsTotalRow(t, span.Row2 + 1))))
            return new(s.Border, 2);
        return new(s.Border, 1);
    }
}
