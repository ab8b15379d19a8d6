/*
 * Lays out three process diagram types: a row of boxes joined by arrows, a single column, and a
 * row of overlapping chevrons. The row and chevron layouts share the canvas width evenly across
 * the items and fall back to BoxLayout.Column when the input is compact or each item would be too
 * narrow, while the vertical layout always delegates to it. In a row, every item gets the height
 * of the tallest item's text.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

internal sealed class ProcessHorizontalLayout : IDiagramLayout
{
    public DiagramType Type => DiagramType.ProcessHorizontal;

    public bool StacksWhenCompact => true;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        int n = items.Count;

        // Empty input yields height 1 with no shapes, the same floor Column applies through
        // Math.Max(y, 1).
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        // The width left after n - 1 gaps, shared evenly; for example, 760 wide with 4 items gives
        // (760 - 120) / 4 = 160 per box.
        double nodeW = (input.Width - BoxLayout.Gap * (n - 1)) / n;

        if (input.Compact || nodeW < BoxLayout.MinNodeWidth)
        {
            return BoxLayout.Column(items, input);
        }

        // One shared height, at least 48, keeps the row level and the arrows at a common
        // mid-height.
        double nodeH = Math.Max(48, items.Max(i => DiagramMetrics.NodeHeight(i, nodeW, input.FontSize)));
        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();

        for (int i = 0; i < n; i++)
        {
            double x = i * (nodeW + BoxLayout.Gap);
            shapes.Add(new DiagramShape(BoxLayout.Rect(input), x, 0, nodeW, nodeH,
                items[i].Text, items[i].Detail, ColorIndex: DiagramMetrics.Color(i), TextOnBody: true));

            if (i < n - 1)
            {
                // The arrow crosses the gap at mid-height and stops ArrowMargin short of each box
                // edge.
                lines.Add(new DiagramLine(x + nodeW + BoxLayout.ArrowMargin, nodeH / 2,
                    x + nodeW + BoxLayout.Gap - BoxLayout.ArrowMargin, nodeH / 2,
                    ColorIndex: DiagramMetrics.Color(i), Arrow: true));
            }
        }

        return new DiagramLayoutResult(input.Width, nodeH, shapes, lines);
    }
}

internal sealed class ProcessVerticalLayout : IDiagramLayout
{
    public DiagramType Type => DiagramType.ProcessVertical;

    public bool StacksWhenCompact => false; // already a column; stacking it as one would be the same thing.

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
        => BoxLayout.Column(items, input);
}

internal sealed class ProcessChevronLayout : IDiagramLayout
{
    /// <summary>How far each chevron overlaps the one before it.</summary>
    private const double Overlap = 14;

    /// <summary>Below this width the overlap dominates every label and stacking gives each step the
    /// room it needs back.</summary>
    private const double MinChevronWidth = 120;

    public DiagramType Type => DiagramType.ProcessChevron;

    public bool StacksWhenCompact => true;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        int n = items.Count;

        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        // Overlap is added back so that n chevrons stepped by w - Overlap end exactly at Width;
        // for 760 and 4 items, w = 802 / 4 = 200.5, and the last one starts at 559.5 and ends at
        // 760.
        double w = (input.Width + Overlap * (n - 1)) / n;

        if (input.Compact || w < MinChevronWidth)
        {
            return BoxLayout.Column(items, input);
        }

        // Sized against the part of the chevron that keeps its body's own width (everything left of the arrow point).
        double nodeH = Math.Max(64, items.Max(i => DiagramMetrics.NodeHeight(i, w - 40, input.FontSize)));
        var shapes = new List<DiagramShape>();

        for (int i = 0; i < n; i++)
        {
            // The first step uses HomePlate and every later step uses Chevron.
            shapes.Add(new DiagramShape(i == 0 ? ShapeKind.HomePlate : ShapeKind.Chevron,
                i * (w - Overlap), 0, w, nodeH, items[i].Text, items[i].Detail, ColorIndex: DiagramMetrics.Color(i), TextOnBody: true));
        }

        // No connector lines are returned, because the chevrons already touch through their
        // overlap.
        return new DiagramLayoutResult(input.Width, nodeH, shapes, Array.Empty<DiagramLine>());
    }
}
