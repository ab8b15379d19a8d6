/*
 * Builds a WPF Canvas for a table object at a given size. A first pass adds one Border per visible
 * grid cell, carrying its fill, optional text and a TableCellKey tag; a second pass draws the
 * gridlines as Line shapes. Because the lines are added after all cell borders, they draw on top
 * of the backgrounds. Cell geometry comes from TableMetrics, and colours and borders from
 * TableStyles resolved against the context theme or, failing that, the project theme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Row and column of a rendered cell, stored in the Tag of that cell's Border.
/// </summary>
public readonly record struct TableCellKey(int Row, int Col);

public static class TableRenderer
{
    public static FrameworkElement Create(TableObject t, ResolvedProps r, double w, double h, RenderContext ctx)
    {
        var theme = ctx.Theme ?? ctx.Project.Theme;
        var ts = TableStyles.Resolve(TableStyles.Get(t.StyleId), theme);
        var g = t.Grid;
        var m = new TableMetrics(g, w, h);
        var root = new Canvas { Width = w, Height = h, ClipToBounds = false, Background = Brushes.Transparent };
        // Resolves an asset id to a file path for image fills; null when the asset is unknown or
        // the context has no path resolver.
        Func<string, string?> path = id =>
        {
            var a = ctx.Project.FindAsset(id);
            return a is null ? null : ctx.AssetPath?.Invoke(a);
        };

        for (int i = 0; i < g.Rows; i++)
            for (int j = 0; j < g.Columns; j++)
            {
                var cell = g[i, j];
                // Covered cells belong to another cell's merged span and get no element of their
                // own.
                if (cell.Covered) continue;
                var (x, y, cw, ch) = m.RectOfCell(i, j);
                var fill = WpfColors.ToFillBrush(TableStyles.CellFill(t, ts, i, j), theme, path);
                var bg = new Border { Width = Math.Max(0, cw), Height = Math.Max(0, ch),
                    Background = fill ?? Brushes.Transparent, ClipToBounds = true,
                    Tag = new TableCellKey(i, j) };
                // Text is built only when the cell has text or is styled bold, and attached only
                // if the displayed plain text is non-empty.
                if (cell.Text is not null || TableStyles.CellBold(t, i, j))
                {
                    var display = TableText.ForDisplay(cell,
                        TableStyles.CellTextColor(t, ts, i), TableStyles.CellBold(t, i, j));
                    if (display.PlainText.Length > 0)
                        bg.Child = SlideRenderer.TextFor(display, r, theme);
                }
                Canvas.SetLeft(bg, x);
                Canvas.SetTop(bg, y);
                root.Children.Add(bg);
            }

        // Gridlines per cell edge; the outer right and bottom edges are skipped.
        for (int i = 0; i < g.Rows; i++)
            for (int j = 0; j < g.Columns; j++)
            {
                if (g[i, j].Covered) continue;
                var (x, y, cw, ch) = m.RectOfCell(i, j);
                foreach (char side in new[] { 'T', 'B', 'L', 'R' })
                {
                    // Right and bottom lines are skipped when the cell's span reaches the last
                    // column or row, so a merged cell touching the outer edge also drops them.
                    var span = g.SpanOf(i, j);
                    if (side == 'R' && span.Col2 >= g.Columns - 1) continue;
                    if (side == 'B' && span.Row2 >= g.Rows - 1) continue;
                    var b = TableStyles.EdgeBorder(t, ts, i, j, side);
                    // Edges whose resolved width is zero or less produce no line.
                    if (b.Width <= 0) continue;
                    var stroke = WpfColors.ToBrush(b.Color ?? ts.Border, theme) ?? Brushes.Gray;
                    var line = new System.Windows.Shapes.Line
                    {
                        Stroke = stroke, StrokeThickness = b.Width,
                        IsHitTestVisible = false, SnapsToDevicePixels = true,
                    };
                    // An edge shared by two cells can get a line from each of them, such as one
                    // cell's bottom and the next row's top at the same y.
                    switch (side)
                    {
                        case 'T': line.X1 = x; line.X2 = x + cw; line.Y1 = line.Y2 = y; break;
                        case 'B': line.X1 = x; line.X2 = x + cw; line.Y1 = line.Y2 = y + ch; break;
                        case 'L': line.Y1 = y; line.Y2 = y + ch; line.X1 = line.X2 = x; break;
                        default: line.Y1 = y; line.Y2 = y + ch; line.X1 = line.X2 = x + cw; break;
                    }
                    root.Children.Add(line);
                }
            }
        return root;
    }
}
