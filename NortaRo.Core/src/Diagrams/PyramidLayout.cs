/*
 * Stacks one equal-height layer per item, centred and at most MaxWidth wide. Each layer's top and
 * bottom widths grow in proportion to their distance from the apex, so together the outlines form
 * one triangle. The first layer is drawn as a triangle and the rest as trapezoids whose parameter
 * is the top inset.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// A triangle cut into horizontal layers, the first item at the apex — the classic
/// foundation pyramid. Every layer <i>contains</i> its label.
/// </summary>
internal sealed class PyramidLayout : IDiagramLayout
{
    private const double MaxWidth = 560;
    private const double MinLayerHeight = 58;

    public DiagramType Type => DiagramType.Pyramid;
    public bool StacksWhenCompact => false;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var n = items.Count;
        if (n == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        var width = Math.Min(input.Width, MaxWidth);
        var left = (input.Width - width) / 2;
        // All layers share one height, measured at 90% of width / n for the item that needs the
        // most.
        var layerH = Math.Max(MinLayerHeight, items.Max(i => DiagramMetrics.NodeHeight(i, width / n * 0.9, input.FontSize)));
        var height = layerH * n;

        var shapes = new List<DiagramShape>();
        for (var k = 0; k < n; k++)
        {
            var topCut = k * layerH;          // this layer's top edge
            var bottomCut = (k + 1) * layerH; // ... and its bottom edge
            // For example, n = 3, width 540 and layer height 60 give a height of 180. Layer 1 then
            // has topW 180, bottomW 360, x = left + 90, and an inset of (360 − 180)/2/360 = 0.25
            // of its bottom width on each side.
            var topW = (width * topCut) / height;
            var bottomW = (width * bottomCut) / height;
            var x = left + ((width - bottomW) / 2);

            if (k == 0)
            {
                // The apex layer's top width is zero, so its point sits at 0.5 of the bottom edge.
                shapes.Add(new DiagramShape(ShapeKind.Triangle, x, topCut, bottomW, layerH,
                    items[k].Text, items[k].Detail, DiagramMetrics.Color(k), 1.0, new[] { 0.5 },
                    true, TextAlign.Center, false, 0));
            }
            else
            {
                shapes.Add(new DiagramShape(ShapeKind.Trapezoid, x, topCut, bottomW, layerH,
                    items[k].Text, items[k].Detail, DiagramMetrics.Color(k), 1.0, new[] { (bottomW - topW) / 2 / bottomW },
                    true, TextAlign.Center, false, 0));
            }
        }

        return new DiagramLayoutResult(input.Width, height, shapes, Array.Empty<DiagramLine>());
    }
}
