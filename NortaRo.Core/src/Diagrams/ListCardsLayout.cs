/*
 * Lays items out as a grid of up to three equal-width cards per row, filled row by row. Each row
 * is as tall as its tallest card (at least MinCardHeight), and rows are separated by Gap.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

internal sealed class ListCardsLayout : IDiagramLayout
{
    private const double Gap = 14;
    private const double MinCardWidth = 200;
    private const double MinCardHeight = 70;

    public DiagramType Type => DiagramType.ListCards;
    public bool StacksWhenCompact => true;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var n = items.Count;
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        // Counts how many minimum-width cards fit: width 640 gives 654/214 → 3, and width 400
        // gives 414/214 → 1. Compact always gives 1.
        var desiredPerRow = input.Compact ? 1 : Math.Clamp((int)Math.Floor((input.Width + Gap) / (MinCardWidth + Gap)), 1, 3);
        // With fewer items than columns, the cards widen to fill the width.
        var perRow = Math.Min(desiredPerRow, n);
        var cardW = (input.Width - (Gap * (perRow - 1))) / perRow;

        var shapes = new List<DiagramShape>();
        var y = 0.0;
        // start counts rows, not items, so the slice begins at start·perRow.
        for (var start = 0; start * perRow < n; start++)
        {
            var row = items.Skip(start * perRow).Take(perRow).ToList();
            var cardH = Math.Max(MinCardHeight, row.Max(i => DiagramMetrics.NodeHeight(i, cardW, input.FontSize)));
            for (var k = 0; k < row.Count; k++)
            {
                shapes.Add(new DiagramShape(BoxLayout.Rect(input), k * (cardW + Gap), y, cardW, cardH,
                    row[k].Text, row[k].Detail, DiagramMetrics.Color((start * perRow) + k),
                    1.0, null, true, TextAlign.Center, true, 0));
            }

            y += cardH + Gap;
        }

        return new DiagramLayoutResult(input.Width, Math.Max(1, y - Gap), shapes, Array.Empty<DiagramLine>());
    }
}
