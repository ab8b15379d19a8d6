/*
 * Draws up to three overlapping circles at 0.55 opacity, with a separate text box for each item
 * placed in the part of its circle the others do not cover. One item gets a centred circle, two
 * sit side by side, and three form a triangle. The diameter is at most MaxDiameter and fits the
 * width. Circles come before labels in the result, and each label is clamped to stay within the
 * width and at y ≥ 0.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// Overlapping circles, the way a Venn diagram is drawn. Only the first three items
/// are drawn.
/// </summary>
internal sealed class VennLayout : IDiagramLayout
{
    private const double MaxDiameter = 300;
    /// <summary>
    /// Neighbouring circles share this fraction of a diameter, so their left edges are d·(1 −
    /// Overlap) apart.
    /// </summary>
    private const double Overlap = 0.38;

    public DiagramType Type => DiagramType.Venn;
    public bool StacksWhenCompact => false;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var n = Math.Min(items.Count, 3);
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        var circles = new List<DiagramShape>();
        var labels = new List<DiagramShape>();
        double height;

        if (n == 1)
        {
            var d = Math.Min(input.Width, MaxDiameter);
            circles.Add(Circle((input.Width - d) / 2, 0, d, 0));
            labels.Add(Label(input.Width / 2, d / 2, d * 0.7, items[0], 0));
            height = d;
        }
        else if (n == 2)
        {
            // Two items get two circles side-by-side, each labelled in the part it does not share.
            var d = Math.Min(MaxDiameter, input.Width / (2 - Overlap));
            // Two circles span d·1.62, so the diameter is chosen to make that span fit: width 400
            // gives d ≈ 246.9.
            var row = (d * (2 - Overlap));
            var ox = (input.Width - row) / 2;
            circles.Add(Circle(ox, 0, d, 0));
            circles.Add(Circle(ox + (d * (1 - Overlap)), 0, d, 1));

            // captionW is the width of each unshared part along the centre row. The right part
            // starts at ox + d, where the first circle ends.
            var captionW = d * (1 - Overlap);
            labels.Add(Label(ox + (captionW / 2), d / 2, captionW * 0.9, items[0], 0));
            labels.Add(Label(ox + d + (captionW / 2), d / 2, captionW * 0.9, items[1], 1));
            height = d;
        }
        else
        {
            // Three items: a triangle of circles, each label in the outer part of its own circle.
            var d3 = Math.Min(MaxDiameter, input.Width / (2 - Overlap));
            // The third circle is centred under the first two, step·0.87 lower (about √3/2), so
            // the three centres form a near-equilateral triangle with side step.
            var step = d3 * (1 - Overlap);
            var span = step + d3;
            var left = (input.Width - span) / 2;

            circles.Add(Circle(left, 0, d3, 0));
            circles.Add(Circle(left + step, 0, d3, 1));
            circles.Add(Circle(left + (step / 2), step * 0.87, d3, 2));

            // The labels sit in the upper-left, upper-right and lower parts of the circles, away
            // from the overlaps.
            labels.Add(Label(left + (d3 * 0.3), d3 * 0.3, d3 * 0.45, items[0], 0));
            labels.Add(Label(left + step + (d3 * 0.7), d3 * 0.3, d3 * 0.45, items[1], 1));
            labels.Add(Label(left + (step / 2) + (d3 / 2), (step * 0.87) + (d3 * 0.74), d3 * 0.45, items[2], 2));

            height = (step * 0.87) + d3;
        }

        // Label boxes may stick past the sheet; keep them on it.
        return new DiagramLayoutResult(input.Width, height,
            [.. circles, .. labels.Select(l => l with { X = Math.Clamp(l.X, 0, Math.Max(0, input.Width - l.Width)), Y = Math.Max(0, l.Y) })],
            Array.Empty<DiagramLine>());
    }

    private static DiagramShape Circle(double x, double y, double d, int color) =>
        new(ShapeKind.Ellipse, x, y, d, d, string.Empty, string.Empty, color, 0.55, null, false, TextAlign.Center, false, 0);

    private static DiagramShape Label(double cx, double cy, double w, DiagramItem item, int color) =>
        new(null, cx - (w / 2), cy - (Math.Max(32, DiagramMetrics.NodeHeight(item, w, 16)) / 2), w, Math.Max(32, DiagramMetrics.NodeHeight(item, w, 16)),
            item.Text, item.Detail, color, 1.0, null, false, TextAlign.Center, true, 0);
}
