/*
 * Renders items depth-first as an outline: each item is a small ellipse bullet followed by a
 * left-aligned text box indented by level, and rows are stacked directly one under the other.
 * Deeper levels use a smaller font and bullet, and no lines are produced.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

internal sealed class ListBulletedLayout : IDiagramLayout
{
    private const double Indent = 26;
    private const double TextLeft = 24;
    private const double Dot = 9;
    private const double RowPad = 8;

    public DiagramType Type => DiagramType.ListBulleted;
    public bool StacksWhenCompact => false;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var shapes = new List<DiagramShape>();
        var y = 0.0;

        void Walk(DiagramItem item, int level)
        {
            // Text starts at 24 on level 0 and 50 on level 1. The bullet sits at x − TextLeft + 4,
            // that is 4 + 26 per level.
            var x = TextLeft + (level * Indent);
            var wInner = Math.Max(40, input.Width - x);
            // The scale is 1 − 0.1 per level with a floor of 0.7: level 1 gets 0.9, and levels 3
            // and deeper get 0.7.
            var fs = level == 0 ? input.FontSize : input.FontSize * DetailScaleForLevel(level);
            // The row height is wrapped lines times the font size times a 1.3 line height, plus
            // RowPad, rounded up.
            var h = Math.Ceiling((DiagramMetrics.Lines(item.Text, wInner, fs) * fs * 1.3) + RowPad);

            // A bullet on every level — without them the nested lists read as one run-on
            // paragraph instead of an outline.
            var dot = level == 0 ? Dot : 7.0;
            // Centres the bullet on the first text line: with font 16 and dot 9, (20.8 − 9)/2 + 2
            // = 7.9 below the row top.
            var dotY = y + (fs * 1.3 - dot) / 2 + 2;
            shapes.Add(new DiagramShape(ShapeKind.Ellipse, x - TextLeft + 4, dotY, dot, dot,
                string.Empty, string.Empty, DiagramMetrics.Color(level), 1.0, null, false, TextAlign.Center, false, level));
            shapes.Add(new DiagramShape(null, x, y, wInner, h,
                item.Text, string.Empty, DiagramMetrics.Color(level), 1.0, null, false, TextAlign.Left, level == 0, level));
            y += h;

            foreach (var child in item.Children)
            {
                Walk(child, level + 1);
            }
        }

        foreach (var item in items)
        {
            Walk(item, 0);
        }

        return new DiagramLayoutResult(input.Width, Math.Max(1, y), shapes, Array.Empty<DiagramLine>());
    }

    private static double DetailScaleForLevel(int level) => Math.Max(0.7, 1.0 - (0.10 * level));
}
