/*
 * Puts up to four items into a 2×2 grid of equal cells, half the width each less the gap. The cell
 * height comes from the tallest of the first four items, with a minimum of 90.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// Exactly four quadrants, filled in reading order. Items past the fourth are not drawn.
/// </summary>
internal sealed class MatrixLayout : IDiagramLayout
{
    private const double Gap = 12;

    public DiagramType Type => DiagramType.Matrix;
    public bool StacksWhenCompact => false;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var n = Math.Min(items.Count, 4);
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        var cellW = (input.Width - Gap) / 2;
        var cellH = Math.Max(90, items.Take(4).Max(i => DiagramMetrics.NodeHeight(i, cellW, input.FontSize)));

        var shapes = new List<DiagramShape>();
        for (var k = 0; k < n; k++)
        {
            // k % 2 picks the column and k / 2 the row, so item 2 lands bottom-left.
            shapes.Add(new DiagramShape(BoxLayout.Rect(input), k % 2 * (cellW + Gap), k / 2 * (cellH + Gap),
                cellW, cellH, items[k].Text, items[k].Detail, DiagramMetrics.Color(k),
                1.0, null, true, TextAlign.Center, false, 0));
        }

        // Only used rows count towards the height: n = 1 or 2 gives one row, and n = 3 or 4 gives
        // two.
        var rows = (n + 1) / 2;
        return new DiagramLayoutResult(input.Width, (rows * cellH) + ((rows - 1) * Gap), shapes, Array.Empty<DiagramLine>());
    }
}
