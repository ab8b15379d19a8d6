using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>The stacked-column layout the process types share, so the width/height-per-node policy
/// lives here once rather than in every layout.</summary>
internal static class BoxLayout
{
    /// <summary>The spacing between boxes.</summary>
    public const double Gap = 40;

    /// <summary>The column's spacing between boxes — <see cref="Gap"/> is wider than a column needs
    /// because a horizontal flow reads better with the air a column lacks.</summary>
    public const double VerticalGap = 34;

    public const double MinNodeWidth = 96;
    public const double MaxColumnWidth = 480;
    public const double MinNodeHeight = 48;

    /// <summary>An arrow bracketed by both boxes whose centre it joins, with margins, so it never
    /// crosses either one.</summary>
    public const double ArrowMargin = 5;

    public static ShapeKind Rect(DiagramLayoutInput i) => i.Rounded ? ShapeKind.RoundedRectangle : ShapeKind.Rectangle;

    /// <summary>A single centred column of boxes down the vertical axis with uniform gap, joined by
    /// arrows. Each box has <c>TextOnBody = true</c>, so its text sits in its own body.</summary>
    public static DiagramLayoutResult Column(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input, ShapeKind? kind = null)
    {
        // Capped at MaxColumnWidth so wide canvases get a centred column rather than full-width
        // boxes.
        double nodeW = Math.Min(input.Width, MaxColumnWidth);
        double x = (input.Width - nodeW) / 2;
        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();
        double y = 0;

        for (int i = 0; i < items.Count; i++)
        {
            // Each box is as tall as its own text needs, with MinNodeHeight as the floor.
            double nodeH = Math.Max(MinNodeHeight, DiagramMetrics.NodeHeight(items[i], nodeW, input.FontSize));
            shapes.Add(new DiagramShape(kind ?? Rect(input), x, y, nodeW, nodeH,
                items[i].Text, items[i].Detail, ColorIndex: DiagramMetrics.Color(i), TextOnBody: true));
            y += nodeH;

            if (i < items.Count - 1)
            {
                // The arrow runs down the gap below box i, inset by ArrowMargin at both ends so it
                // touches neither box.
                lines.Add(new DiagramLine(x + nodeW / 2, y + ArrowMargin, x + nodeW / 2, y + VerticalGap - ArrowMargin,
                    ColorIndex: DiagramMetrics.Color(i), Arrow: true));
                y += VerticalGap;
            }
        }

        // Height is at least 1 so an empty item list still gives a non-zero canvas.
        return new DiagramLayoutResult(input.Width, Math.Max(y, 1), shapes, lines);
    }
}
