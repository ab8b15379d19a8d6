/*
 * Turns a list of items and an available width into dot, label and connector shapes for a
 * timeline. It uses a horizontal layout unless the input is compact or the labels would fall below
 * the minimum width; otherwise Vertical stacks one dot and a left-aligned label per row. An empty
 * list gives a one-unit-tall result with nothing drawn.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// Milestones on a left-to-right timeline: a dot on a horizontal line for each, with labels alternating above and
/// below the line. Each side is as tall as its tallest label.
/// A narrow panel needs at least 110 of width per label; otherwise the timeline is stacked vertically.
/// </summary>
internal sealed class TimelineLayout : IDiagramLayout
{
    private const double Marker = 16, LabelGap = 18, MinLabelWidth = 110, VerticalLabelLeft = 36, RowGap = 14;

    public DiagramType Type => DiagramType.Timeline;
    public bool StacksWhenCompact => true;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var itemCount = items.Count;
        if (itemCount == 0)
            return new DiagramLayoutResult(input.Width, 1, [], []);

        // Labels alternate sides, so each one may span about two item slots. For example, width
        // 800 with 5 items gives min(310, 240) = 240; with 20 items it gives 70, which forces the
        // vertical layout.
        double labelW = itemCount == 1 ? Math.Min(input.Width, 260) : Math.Min(2 * input.Width / itemCount - 10, 240);
        if (input.Compact || labelW < MinLabelWidth)
            return Vertical(items, input);

        // VerticalLabelLeft (36) doubles as the minimum label height here.
        double textH(DiagramItem i) => Math.Max(VerticalLabelLeft, DiagramMetrics.NodeHeight(i, labelW, input.FontSize));

        // Even indices sit above the line and odd ones below. DefaultIfEmpty keeps Max from
        // throwing when a single item leaves the below side empty.
        double aboveHeight = (from pair in items.Select((item, i) => (item, i)) where pair.i % 2 == 0 select textH(pair.item)).DefaultIfEmpty(0).Max();
        double belowHeight = (from pair in items.Select((item, i) => (item, i)) where pair.i % 2 == 1 select textH(pair.item)).DefaultIfEmpty(0).Max();
        double markerY = aboveHeight + LabelGap + Marker / 2;

        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine> { new(0, markerY, input.Width, markerY) };

        for (var i = 0; i < itemCount; i++)
        {
            var cx = (i + .5) * input.Width / itemCount;
            var above = i % 2 == 0;
            var th = textH(items[i]);
            // Labels above are bottom-aligned to aboveHeight, while labels below start one gap
            // under the dot.
            var top = above ? aboveHeight - th : markerY + Marker / 2 + LabelGap;

            shapes.Add(new DiagramShape(ShapeKind.Ellipse, cx - Marker / 2, markerY - Marker / 2, Marker, Marker, "", "", DiagramMetrics.Color(i)));
            // The clamp keeps edge labels inside the panel. For example, width 800 with 5 items
            // puts the first centre at 80, so with labelW 240 the left edge of -40 becomes 0.
            shapes.Add(new DiagramShape(null, Math.Clamp(cx - labelW / 2, 0, Math.Max(0, input.Width - labelW)), top, labelW, th, items[i].Text, items[i].Detail, DiagramMetrics.Color(i)));
            lines.Add(above ? new DiagramLine(cx, aboveHeight + 2, cx, markerY - Marker / 2, DiagramMetrics.Color(i)) : new DiagramLine(cx, markerY + Marker / 2, cx, top - 2, DiagramMetrics.Color(i)));
        }

        // With a single item belowHeight is 0, so no gap is added below the line.
        return new DiagramLayoutResult(input.Width, aboveHeight + LabelGap + Marker + (belowHeight > 0 ? LabelGap + belowHeight : 0), shapes, lines);
    }

    private static DiagramLayoutResult Vertical(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();
        double labelW = Math.Max(60, input.Width - VerticalLabelLeft), y = 0, firstMarker = 0, markerY = 0;
        for (var i = 0; i < items.Count; i++)
        {
            var height = Math.Max(30, DiagramMetrics.NodeHeight(items[i], labelW, input.FontSize));
            // The dot centre sits 12 below the row top, which matches the dot's x of 4 plus half
            // its size of 16.
            markerY = y + 8 + 4;
            if (i == 0) firstMarker = markerY;
            shapes.Add(new DiagramShape(ShapeKind.Ellipse, 4, markerY - Marker / 2, Marker, Marker, "", "", DiagramMetrics.Color(i)));
            shapes.Add(new DiagramShape(null, VerticalLabelLeft, y, labelW, height, items[i].Text, items[i].Detail, DiagramMetrics.Color(i), Align: TextAlign.Left));
            y += height + RowGap;
        }
        // A single line at x 12 joins the first and last dot centres and is inserted first.
        lines.Insert(0, new DiagramLine(12, firstMarker, 12, markerY));
        // The trailing row gap is removed, and the height never drops below 1.
        return new DiagramLayoutResult(input.Width, Math.Max(1, y - RowGap), shapes, lines);
    }
}
