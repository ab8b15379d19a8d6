using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Shapes.Icons;

    namespace NortaRo.Wpf.Rendering;

/// <summary>Transparent visual for a shape: the outline at its plotted size on a
/// transparent canvas, so the shared canvas/host centers it naturally.</summary>
public static class ShapeVisuals
{
    public static Geometry ToGeometry(this ShapePath path)
    {
        Geometry g = Geometry.Parse("F1 " + path.D);
        if (g.CanFreeze) g.Freeze();
        return g;
    }

    /// <summary>Outline for a shape at the given size.</summary>
    public static ShapePath OutlineOf(ShapeObject s, double width, double height)
        => ShapeOutlines.Of(s, width, height);

    public static Canvas Create(ShapeObject s, double width, double height, Brush fill, Brush? stroke, double strokeWidth)
    {
        ShapePath outline = OutlineOf(s, width, height);
        // Open outlines get no fill; closed ones are filled with the given brush.
        bool open = !outline.IsClosed;
        var canvas = new Canvas
        {
            Background = Brushes.Transparent,
            Width = width,
            Height = height,
        };
        // Open curves are outlines by nature, so they draw unfilled and
        // stroked, with the fill brush as a fallback when no stroke is given.
        Brush? effStroke = stroke ?? (open ? fill : null);
        canvas.Children.Add(new Path
        {
            Data = ToGeometry(outline),
            Fill = open ? null : fill,
            Stroke = effStroke,
            // Icons derive their drawn stroke from the authored width and the
            // plotted size; other shapes use the authored width.
            StrokeThickness = s.Shape == ShapeKind.Icon ? IconOutline.DrawnStroke(strokeWidth, width, height) : open ? System.Math.Max(1, strokeWidth) : strokeWidth,   // curves floor at 1pt
            StrokeLineJoin = PenLineJoin.Round,
            // Icons get round line caps; other shapes keep flat ends.
            StrokeStartLineCap = s.Shape == ShapeKind.Icon ? PenLineCap.Round : PenLineCap.Flat,
            StrokeEndLineCap = s.Shape == ShapeKind.Icon ? PenLineCap.Round : PenLineCap.Flat,
            Stretch = Stretch.None,
        });
        // Line-end arrowheads for connectors, built on the same plotted
        // geometry as the base line and drawn with its stroke brush.
        if (ShapeLibrary.IsConnector(s.Shape) && effStroke is not null)
        {
            // Heads use the same 1pt minimum as open curves so a zero-width line still gets a
            // visible head.
            double ah = System.Math.Max(1, strokeWidth);
            foreach ((ArrowheadKind kind, bool atStart) in new[] {
                (s.ArrowStart, true), (s.ArrowEnd, false) })
            {
                if (kind == ArrowheadKind.None) continue;
                // The start tip is the first move-to point; the end tip is the outline's last end
                // point.
                PointD tip = atStart ? outline.Commands.First(c => c.Op == 'M').Points[0]
                    : outline.EndPoints.Last();
                var (tx, ty) = Arrowheads.Tangent(outline, atStart);
                ShapePath? head = Arrowheads.Build(kind, tip, tx, ty, ah);
                // Build can return null for a kind it doesn't draw; that end is skipped.
                if (head is null) continue;
                canvas.Children.Add(new Path
                {
                    Data = ToGeometry(head),
                    Fill = head.IsClosed ? effStroke : null,
                    Stroke = effStroke,
                    StrokeThickness = ah,
                    StrokeLineJoin = PenLineJoin.Round,
                    Stretch = Stretch.None,
                });
            }
        }
        return canvas;
    }
}
