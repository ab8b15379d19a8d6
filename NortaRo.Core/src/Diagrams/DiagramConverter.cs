using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// Converts a placed <see cref="DiagramLayoutResult"/> into a static
/// <see cref="ContainerObject"/> group of plain, editable shapes.
/// </summary>
public static class DiagramConverter
{
    /// <summary>Smallest extent a connector's frame gets on either axis.</summary>
    private const double MinLineExtent = 1;

    /// <summary>Detail-text size relative to the label.</summary>
    private const double DetailScale = 0.8;

    public static ContainerObject ToShapes(DiagramObject d, DiagramLayoutResult layout)
    {
        // Absolute metrics (label sizes) are in layout units; scale them by
        // placed width over layout width.
        var scale = layout.Width <= 0 ? 1 : d.Width / layout.Width;

        var group = new ContainerObject
        {
            Name = d.Name + " (shapes)",
            Mode = ContainerMode.Static,
            Preset = "group",
            X = d.X, Y = d.Y, Width = d.Width, Height = Math.Max(1, layout.Height * scale),
            WidthMode = d.WidthMode, HeightMode = d.HeightMode, AspectRatio = 0,
        };

        // Layout coordinates become percentages of the group's frame,
        // so children stay put when the group is resized.
        void Place(SlideObject s, double x, double y, double w, double h)
        {
            // Every coordinate is divided by the layout size, not by the placed size, so a shape
            // at x 50 in a 200-wide layout lands at 25 percent.
            s.X = Percent(x, layout.Width);
            s.Y = Percent(y, layout.Height);
            s.Width = Percent(w, layout.Width);
            s.Height = Percent(h, layout.Height);
            s.WidthMode = SizeMode.Percent;
            s.HeightMode = SizeMode.Percent;
            group.Children.Add(s);
        }

        // Only unlabelled shapes consume a number, so they are named Shape 1, Shape 2 and so on in
        // order, skipping labelled ones.
        var n = 0;
        foreach (var sh in layout.Shapes)
        {
            var paint = DiagramPaint.Of(sh, d.Style);
            var shape = new ShapeObject
            {
                Name = sh.Text.Length > 0 ? sh.Text : $"Shape {++n}",
                Shape = sh.Kind ?? default,
                Fill = paint.Fill,
                Stroke = paint.Stroke,
                StrokeWidth = paint.StrokeWidth,
                Opacity = sh.Opacity,
                Adjust = sh.Adjust,
            };
            // A rounded rectangle keeps its preset's own corner rounding.
            if (sh.Kind == ShapeKind.RoundedRectangle) shape.Adjust = null;
            // Text is attached only when there is a label or a detail; the font size uses the same
            // width scale as the group, so a 20-point label in a 400-wide layout placed 200 wide
            // becomes 10 points.
            if (sh.Text.Length > 0 || sh.Detail.Length > 0)
                shape.Text = TextOf(sh, paint.TextColor, d.FontSize * scale);
            // Shapes are added before connectors, so the lines sit above them in the child order.
            Place(shape, sh.X, sh.Y, sh.Width, sh.Height);
        }

        // A horizontal or vertical line has a zero-extent box on one axis; the minimum extent
        // keeps that side visible.
        foreach (var line in layout.Lines)
            Place(Connector(line),
                Math.Min(line.X1, line.X2), Math.Min(line.Y1, line.Y2),
                Math.Max(MinLineExtent, Math.Abs(line.X2 - line.X1)), Math.Max(MinLineExtent, Math.Abs(line.Y2 - line.Y1)));

        // The group is static and has no aspect ratio, so its children are sized only through
        // their percentages.
        return group;
    }

    /// <summary>A straight connector shape reproducing a layout line.</summary>
    private static ShapeObject Connector(DiagramLine l) => new()
    {
        Name = "Connector",
        Shape = ShapeKind.StraightConnector,
        Stroke = DiagramPaint.Line(l),
        StrokeWidth = 2,
        ArrowEnd = l.Arrow ? ArrowheadKind.Triangle : ArrowheadKind.None,
        // The shape's frame is the segment's bounding box; flipping it
        // reproduces leftward or upward lines.
        FlipH = l.X2 < l.X1,
        FlipV = l.Y2 < l.Y1,
    };

    /// <summary>
    /// The shape's rich text: a label paragraph plus one paragraph per
    /// detail line, in the style's resolved text colour.
    /// </summary>
    private static RichText TextOf(DiagramShape s, string color, double size)
    {
        // Label and detail paragraphs share one alignment taken from the shape.
        var align = s.Align;
        var paragraphs = new List<TextParagraph>();
        if (s.Text.Length > 0)
            paragraphs.Add(new TextParagraph { Align = align, Runs =
            [
                new TextRun
                {
                    Text = s.Text,
                    FontSize = Math.Round(size, 1),
                    Bold = s.Bold,
                    Color = color,
                },
            ] });
        // Blank detail lines are dropped, so repeated or trailing newlines produce no empty
        // paragraphs.
        foreach (var line in s.Detail.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            paragraphs.Add(new TextParagraph { Align = align, Runs =
            [
                new TextRun
                {
                    Text = line,
                    FontSize = Math.Round(size * DetailScale, 1),
                    Color = color,
                },
            ] });
        return new RichText { VerticalAlign = VerticalTextAlign.Middle, Paragraphs = paragraphs };
    }

    /// <summary>
    /// A zero or negative total yields 0 rather than dividing by zero; results keep three decimals.
    /// </summary>
    private static double Percent(double v, double total)
        => total <= 0 ? 0 : Math.Round(v / total * 100, 3);
}
