/*
 * Lays out items as rounded boxes spaced evenly around an ellipse, with an arrow from each box to
 * the next and from the last back to the first. The ellipse is sized from the input width and one
 * shared node size. Each arrow is trimmed at both ends so it starts and stops ArrowGap outside the
 * box borders. Arrows are skipped when there is a single item, when two centres coincide, or when
 * the boxes are too close for a visible segment.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// Items laid around an ellipse with an arrow between each: a closed loop.
/// </summary>
internal sealed class CycleLayout : IDiagramLayout
{
    /// <summary>
    /// Added to each half-size before ExitFraction, so arrow ends stay this far outside the box
    /// border.
    /// </summary>
    private const double ArrowGap = 6;

    public DiagramType Type => DiagramType.Cycle;
    public bool StacksWhenCompact => false;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var n = items.Count;
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        // The node width is 150 or 34% of the width, whichever is smaller: width 600 gives 150
        // (not 204), and width 300 gives 102.
        var nodeW = Math.Min(150, input.Width * 0.34);
        var nodeH = Math.Max(52, items.Max(i => DiagramMetrics.NodeHeight(i, nodeW, input.FontSize)));
        // The horizontal radius lets the leftmost and rightmost boxes just touch the edges: width
        // 600 and node 150 give 225, so the vertical radius is 191.25 and the height is 382.5 plus
        // the node height.
        var radiusX = Math.Max(0, (input.Width - nodeW) / 2);
        // With one item there is no vertical spread, so the height is just the node height.
        var radiusY = n == 1 ? 0 : radiusX * 0.85;
        var height = 2 * radiusY + nodeH;
        var cx = input.Width / 2;
        var cy = height / 2;

        // Angles start at -π/2, so item 0 sits at the smallest y (cy − radiusY), and each later
        // item is 2π/n further round.
        var centers = Enumerable.Range(0, n)
            .Select(k => (
                x: cx + (radiusX * Math.Cos(-Math.PI / 2 + 2 * Math.PI * k / n)),
                y: cy + (radiusY * Math.Sin(-Math.PI / 2 + 2 * Math.PI * k / n))))
            .ToList();

        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();
        for (var k = 0; k < n; k++)
        {
            var (x, y) = centers[k];
            shapes.Add(new DiagramShape(ShapeKind.RoundedRectangle, x - (nodeW / 2), y - (nodeH / 2), nodeW, nodeH,
                items[k].Text, items[k].Detail, DiagramMetrics.Color(k), 1.0, null, true, TextAlign.Center, false, 0));

            if (n < 2)
            {
                continue;
            }

            // The modulo wraps the last item's target back to item 0, which closes the loop.
            var (nx, ny) = centers[(k + 1) % n];
            var dx = nx - x;
            var dy = ny - y;
            // Centres under one unit apart give no usable direction for an arrow, so it is
            // skipped.
            if (Math.Sqrt((dx * dx) + (dy * dy)) < 1)
            {
                continue;
            }

            // This is the fraction of the centre-to-centre vector at which the enlarged box border
            // is crossed. All boxes are the same size, so the same fraction trims the far end too.
            var from = ExitFraction(dx, dy, (nodeW / 2) + ArrowGap, (nodeH / 2) + ArrowGap);
            if (from * 2 >= 1)
            {
                // Nodes overlap — the loop is too small to draw a clean edge.
                continue;
            }

            lines.Add(new DiagramLine(x + (dx * from), y + (dy * from), nx - (dx * from), ny - (dy * from), DiagramMetrics.Color(k), true));
        }

        return new DiagramLayoutResult(input.Width, height, shapes, lines);
    }

    /// <summary>How far along direction (dx, dy) from the node's center its border is.</summary>
    private static double ExitFraction(double dx, double dy, double halfW, double halfH)
    {
        // Each ratio is the step along the vector at which that axis reaches the border, and the
        // smaller one is hit first. For example, dx 200, dy 0 and halfW 81 give 0.405. A near-zero
        // component never reaches its side, so it gets MaxValue.
        var tx = Math.Abs(dx) < 1e-9 ? double.MaxValue : halfW / Math.Abs(dx);
        var ty = Math.Abs(dy) < 1e-9 ? double.MaxValue : halfH / Math.Abs(dy);
        return Math.Min(tx, ty);
    }
}
