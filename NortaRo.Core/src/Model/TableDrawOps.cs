namespace NortaRo.Core.Model;

/// <summary>
/// Interactive table editing: drawing an inner line splits the cell crossing it (sizes
/// exact), erasing one merges the neighbours and compacts the emptied split. Converters
/// of intent, the same discipline as <see cref="TableOps"/> — pure grid in, grid out.
/// </summary>
public static class TableDrawOps
{
    /// <summary>
    /// Smallest row or column part a drawn line may leave, in grid units.
    /// </summary>
    public const double MinPart = 8.0;

    public static TableGrid SetDirection(TableGrid g, CellRange range, TextDirection direction) =>
        TableOps.Map(g, range, c =>
        {
            // Cloned so the source grid's text is not mutated by the map.
            var t = (c.Text ?? TableOps.EmptyCellText()).Clone();
            t.Direction = direction;
            c.Text = t;
        });

    public static TextDirection DirectionOf(TableCell cell) => cell.Text?.Direction ?? TextDirection.Horizontal;

    /// <summary>Sanitised per-edge inner margins (0–200 pt).</summary>
    public static Insets CleanMargins(double left, double top, double right, double bottom)
    {
        // Non-finite margins become 0; others clamp to 0–200 and round to one decimal.
        static double C(double v) => double.IsFinite(v) ? Math.Round(Math.Clamp(v, 0, 200), 1) : 0;

        return new(C(left), C(top), C(right), C(bottom));
    }

    /// <summary>
    /// Draws an inner line across the span from <paramref name="from"/> to
    /// <paramref name="to"/> along its length. A horizontal line at y splits every column
    /// it crosses (cells spanning the whole straddle become halves — text stays on the
    /// top half); a vertical line transposes the grid. Ends that miss an inner grid line
    /// by ≤ <paramref name="snap"/> snap to it. No-op near the table edge or when nothing
    /// can split.
    /// </summary>
    public static TableGrid DrawLine(TableGrid g, bool horizontal, double at, double from,
        double to, double snap = 4.0)
    {
        if (!horizontal)
        {
            // Vertical lines reuse the horizontal path on the transposed grid; an unchanged result
            // returns the original instance so callers can detect a no-op by reference.
            var tg = TableOps.Transpose(g);
            var t2 = DrawLine(tg, true, at, from, to, snap);
            return ReferenceEquals(t2, tg) ? g : TableOps.Transpose(t2);
        }

        if (g.Rows == 0 || g.Columns == 0)
        {
            return g;
        }

        // Ends may arrive in either drag direction.
        if (from > to)
        {
            (from, to) = (to, from);
        }

        var yEdges = Edges(g.RowHeights);
        var xEdges = Edges(g.ColumnWidths);
        // A line within MinPart of the top or bottom edge would create a sliver, so it is ignored.
        if (at <= MinPart || at >= yEdges[^1] - MinPart)
        {
            return g;
        }

        var columns = new List<int>();
        for (var c = 0; c < g.Columns; c++)
        {
            var overlap = Math.Min(to, xEdges[c + 1]) - Math.Max(from, xEdges[c]);
            // A column counts as crossed when the line covers MinPart of it, or half of it when
            // the column is narrower than 2×MinPart, e.g. a 10-wide column needs 5.
            if (overlap > 0 && overlap >= Math.Min(MinPart, (xEdges[c + 1] - xEdges[c]) / 2.0))
            {
                columns.Add(c);
            }
        }

        if (columns.Count == 0)
        {
            return g;
        }

        var c1 = columns[0];
        var c2 = columns[^1];
        var work = g;
        var edge = -1;
        // An existing inner row edge within snap of the line is reused instead of adding a new
        // row.
        for (var r = 1; r < g.Rows; r++)
        {
            if (Math.Abs(yEdges[r] - at) <= snap)
            {
                edge = r;
                break;
            }
        }

        if (edge < 0)
        {
            var row = 0;
            while (row < g.Rows - 1 && at >= yEdges[row + 1])
            {
                row++;
            }

            var top = at - yEdges[row];
            var bottom = yEdges[row + 1] - at;
            // Splitting is refused when either part would fall below MinPart, e.g. a 20-high row
            // cut 5 from the top.
            if (top < MinPart || bottom < MinPart)
            {
                return g;
            }

            work = SplitRow(g, row, top);
            edge = row + 1;
        }

        var result = SplitAlongRowEdge(work, edge, c1, c2, out var any);
        // When no cell straddled the edge, the fresh split row is discarded and the original
        // returned.
        return any ? result : g;
    }

    /// <summary>
    /// Erases the inner line nearest (<paramref name="x"/> , <paramref name="y"/>) within
    /// the tolerance by merging the cells on both sides, then compacts.
    /// Returns the same instance when there is no line there.
    /// </summary>
    public static TableGrid EraseAt(TableGrid g, double x, double y, double tolerance = 5.0)
    {
        if (g.Rows == 0 || g.Columns == 0)
        {
            return g;
        }

        var yEdges = Edges(g.RowHeights);
        var xEdges = Edges(g.ColumnWidths);
        if (x < 0 || y < 0 || x > xEdges[^1] || y > yEdges[^1])
        {
            return g;
        }

        var column = Index(xEdges, x);
        var row = Index(yEdges, y);

        var bestDist = double.MaxValue;
        CellRange? best = null;
        // Both axes are offered; the genuinely nearer line wins (rows on a tie).
        for (var edge = 1; edge < g.Rows; edge++)
        {
            var d = Math.Abs(yEdges[edge] - y);
            if (d > tolerance || d >= bestDist)
            {
                continue;
            }

            var upper = g.SpanOf(edge - 1, column);
            var lower = g.SpanOf(edge, column);
            // Both sides in one merged span means no visible line there.
            if (upper == lower)
            {
                continue;
            }

            bestDist = d;
            best = Union(upper, lower);
        }

        for (var edge = 1; edge < g.Columns; edge++)
        {
            var d = Math.Abs(xEdges[edge] - x);
            if (d > tolerance || d >= bestDist)
            {
                continue;
            }

            var left = g.SpanOf(row, edge - 1);
            var right = g.SpanOf(row, edge);
            if (left == right)
            {
                continue;
            }

            bestDist = d;
            best = Union(left, right);
        }

        if (best is not { } merge)
        {
            return g;
        }

        // Merging can leave rows or columns with no owner cell, which Compact folds away.
        return Compact(TableOps.Merge(g, merge));
    }

    /// <summary>WYSIWYG eraser gate: only offer the erase cursor where EraseAt would change something.</summary>
    public static bool CanEraseAt(TableGrid g, double x, double y, double tolerance = 5.0) =>
        !ReferenceEquals(EraseAt(g, x, y, tolerance), g);

    /// <summary>
    /// Removes rows, then columns, that hold no cell of their own (every cell covered from
    /// above or the left), folding their size into the previous line. The first line always
    /// holds the origin cell and is never removed.
    /// </summary>
    public static TableGrid Compact(TableGrid g) =>
        TableOps.Transpose(CompactRows(TableOps.Transpose(CompactRows(g))));

    private static TableGrid CompactRows(TableGrid g)
    {
        var work = g;
        // Walks bottom-up so removing a row does not shift rows still to be checked.
        for (var r = work.Rows - 1; r >= 1; r--)
        {
            var empty = true;
            for (var c = 0; c < work.Columns && empty; c++)
            {
                // A row is empty only when every cell is covered by an owner in an earlier row.
                if (work[r, c].Covered && work.OwnerOf(r, c).Row < r)
                {
                    continue;
                }

                empty = false;
            }

            if (!empty)
            {
                continue;
            }

            var next = work.Clone();
            var owners = new HashSet<(int, int)>();
            for (var c = 0; c < work.Columns; c++)
            {
                var o = work.OwnerOf(r, c);
                // Each spanning owner loses one row once, however many columns it covers.
                if (owners.Add(o))
                {
                    next[o.Row, o.Col].RowSpan--;
                }
            }

            // The removed row's height moves into the row above so total height is kept.
            next.RowHeights[r - 1] = Math.Round(next.RowHeights[r - 1] + next.RowHeights[r], 2);
            next.Cells.RemoveRange(r * work.Columns, work.Columns);
            next.RowHeights.RemoveAt(r);
            work = next;
        }

        return work;
    }

    /// <summary>Splits the row at row-local height <paramref name="top"/> into two rows: every cell touching it spans one more row.</summary>
    public static TableGrid SplitRow(TableGrid g, int row, double top)
    {
        var next = g.Clone();
        var cols = g.Columns;
        var h = g.RowHeights[row];
        // Clamped into the row, so both new heights are non-negative and sum to the old height.
        top = Math.Round(Math.Clamp(top, 0, h), 2);
        var owners = new HashSet<(int, int)>();
        var inserted = new List<TableCell>();
        for (var c = 0; c < cols; c++)
        {
            var owner = g.OwnerOf(row, c);
            // An owner spanning several columns grows by one row only once.
            if (owners.Add(owner))
            {
                next[owner.Row, owner.Col].RowSpan++;
            }

            // New cells are all covered; the owners above now reach into them.
            inserted.Add(new TableCell { Covered = true });
        }

        next.Cells.InsertRange((row + 1) * cols, inserted);
        next.RowHeights[row] = top;
        next.RowHeights.Insert(row + 1, Math.Round(h - top, 2));
        return next;
    }

    /// <summary>
    /// Cuts each cell in columns <paramref name="c1"/>..<paramref name="c2"/> that spans across
    /// row edge <paramref name="edge"/> into two halves; the upper half keeps the content, the
    /// lower half gets empty text with the same margins and layout. <paramref name="any"/>
    /// is false when no cell could be cut.
    /// </summary>
    private static TableGrid SplitAlongRowEdge(TableGrid g, int edge, int c1, int c2, out bool any)
    {
        any = false;
        var next = g.Clone();
        var seen = new HashSet<(int, int)>();
        for (var c = c1; c <= c2; c++)
        {
            var range = g.SpanOf(edge, c);
            // Skips cells that start at or below the edge and owners already cut.
            if (range.Row1 >= edge || !seen.Add((range.Row1, range.Col1)))
            {
                continue;
            }

            var original = next[range.Row1, range.Col1];
            var bottom = new TableCell
            {
                Fill = original.Fill,
                HAlign = original.HAlign,
                VAlign = original.VAlign,
                Left = original.Left,
                Right = original.Right,
                Bottom = original.Bottom,
                RowSpan = range.Row2 - edge + 1,
                ColSpan = original.ColSpan,
            };
            if (original.Text is { } t)
            {
                var text = TableOps.EmptyCellText();
                text.Padding = t.Padding;
                text.Direction = t.Direction;
                text.VerticalAlign = t.VerticalAlign;
                bottom.Text = text;
            }

            original.RowSpan = edge - range.Row1;
            // The lower half becomes owner at the edge row, replacing the covered placeholder
            // there.
            next.Cells[edge * g.Columns + range.Col1] = bottom;
            any = true;
        }

        return next;
    }

    private static CellRange Union(CellRange a, CellRange b) =>
        new(Math.Min(a.Row1, b.Row1), Math.Min(a.Col1, b.Col1), Math.Max(a.Row2, b.Row2), Math.Max(a.Col2, b.Col2));

    /// <summary>
    /// Prefix sums: sizes 10, 20, 30 give edges 0, 10, 30, 60.
    /// </summary>
    private static double[] Edges(List<double> sizes)
    {
        var e = new double[sizes.Count + 1];
        for (var i = 0; i < sizes.Count; i++)
        {
            e[i + 1] = e[i] + sizes[i];
        }

        return e;
    }

    /// <summary>
    /// A value on an inner edge belongs to the cell after it; values at or beyond the far edge map
    /// to the last cell.
    /// </summary>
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
