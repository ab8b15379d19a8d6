using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Equations;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Rendered preview of the object kinds whose NortaRo looks are richer than a
/// placeholder rectangle:
/// <para>
/// • <b>Equation</b> - TeX rendered through an <see cref="IEquationRenderer"/>,
///   scaled down into the object's rectangle.
/// </para>
/// <para>
/// • <b>Diagram</b> - shapes and lines from <see cref="DiagramLayouts"/>, fitted into the
///   diagram's rectangle.
/// </para>
/// </summary>
public static class ContentVisuals
{
    /// <summary>
    /// A TeX equation drawn as themed geometry, or - when the renderer can't parse - a warning-
    /// coloured source listing so the problem is visible rather than silent.
    /// </summary>
    public static FrameworkElement CreateEquation(EquationObject e, double w, double h, Theme theme,
        IEquationRenderer? renderer = null)
    {
        var drawing = (renderer ?? WpfMathRenderer.Default).Render(e.Latex, e.FontSize, e.Display);

        // Without an explicit colour the theme's text colour is used.
        var fill = WpfColors.ToBrush(e.Color ?? "@text", theme) ?? Brushes.Black;

        // A missing geometry means the TeX did not parse, and this is the only branch that shows
        // the raw source.
        if (drawing.Geometry is not { } geometry)
        {
            // Unparseable TeX: show the source rather than an empty box.
            return new Border
            {
                Width = w,
                Height = h,
                Background = Brushes.Transparent,
                Child = new TextBlock
                {
                    Text = e.Latex,
                    Foreground = Brushes.Firebrick,
                    TextWrapping = TextWrapping.Wrap,
                    FontFamily = new FontFamily("Consolas"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            };
        }

        // Keep proportions and only scale down when the rectangle is smaller than the
        // equation. The transparent Grid keeps the element hit-testable.
        var equationPath = new Path
        {
            Data = geometry,
            Fill = fill,
            Width = drawing.Size.Width,
            Height = drawing.Size.Height,
            Stretch = Stretch.None,
        };

        var scaled = new Viewbox
        {
            Child = equationPath,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            Width = w,
            Height = h,
        };
        return new Grid
        {
            Width = w,
            Height = h,
            Background = Brushes.Transparent,
            Children = { scaled },
        };
    }

    /// <summary>
    /// A diagram's shapes and lines in a w×h rectangle, laid out at width `w` and scaled
    /// down into a Viewbox, top-centred.
    /// </summary>
    public static FrameworkElement CreateDiagram(DiagramObject d, double w, double h, Theme theme, bool compact)
    {
        // The layout is computed at the target width, so the Viewbox usually only shrinks it when
        // the height overflows.
        var laid = DiagramLayouts.Compute(
            d.Type, d.Outline, w, d.FontSize, compact, rounded: d.Rounded);

        var canvas = new Canvas
        {
            Width = laid.Width,
            Height = laid.Height,
            IsHitTestVisible = false,
        };
        var font = new FontFamily(theme.ResolveFont(null));

        // Shapes + outline lines all sit in the laid-out space and move as one unit.
        foreach (var s in laid.Shapes) canvas.Children.Add(DiagramNode(s, d, theme, font));
        foreach (var l in laid.Lines) AddLine(canvas, l, theme);

        // Fit uniformly, only shrinking.
        var viewbox = new Viewbox
        {
            Child = canvas,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        return new Grid
        {
            Width = w,
            Height = h,
            Background = Brushes.Transparent,
            Children = { viewbox },
        };
    }

    /// <summary>One outline piece: box shape + padded labels.</summary>
    private static FrameworkElement DiagramNode(DiagramShape s, DiagramObject d, Theme theme, FontFamily font)
    {
        var paint = DiagramPaint.Of(s, d.Style);
        var container = new Grid
        {
            Width = s.Width,
            Height = s.Height,
        };
        Canvas.SetLeft(container, s.X);
        Canvas.SetTop(container, s.Y);

        // A node with no shape kind still gets its labels, just without a box drawn behind them.
        if (s.Kind is { } shape)
        {
            var path = new Path
            {
                Data = ShapeVisuals.ToGeometry(ShapeLibrary.Get(shape).Build(s.Width, s.Height, s.Adjust)),
                Fill = WpfColors.ToBrush(paint.Fill, theme),
                Stroke = WpfColors.ToBrush(paint.Stroke, theme),
                StrokeThickness = paint.StrokeWidth,
                StrokeLineJoin = PenLineJoin.Round,
                Opacity = s.Opacity,
                Stretch = Stretch.None,
            };
            container.Children.Add(path);
        }

        // A node with neither text nor detail gets no text panel at all.
        if (s.Text.Length == 0 && s.Detail.Length == 0) return container;
        var textBrush = WpfColors.ToBrush(paint.TextColor, theme) ?? Brushes.Black;
        var halign = s.Align == TextAlign.Left ? TextAlignment.Left : TextAlignment.Center;
        var stack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5, 0, 5, 0),
        };
        if (s.Text.Length > 0)
        {
            stack.Children.Add(new TextBlock
            {
                Text = s.Text,
                FontFamily = font,
                FontSize = d.FontSize,
                FontWeight = s.Bold ? FontWeights.Bold : FontWeights.Normal,
                Foreground = textBrush,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = halign,
            });
        }
        // Empty lines are dropped, so blank lines and a trailing newline in the detail add no
        // empty rows.
        foreach (string line in s.Detail.Split('\n', System.StringSplitOptions.RemoveEmptyEntries))
            stack.Children.Add(new TextBlock
            {
                Text = line,
                FontFamily = font,
                FontSize = d.FontSize * 0.8,
                Foreground = textBrush,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = halign,
            });
        container.Children.Add(stack);
        return container;
    }

    /// <summary>An outline stroke, with its arrow head if any, in its laid-out space.</summary>
    private static void AddLine(Canvas canvas, DiagramLine l, Theme theme)
    {
        var brush = WpfColors.ToBrush(DiagramPaint.Line(l), theme);
        canvas.Children.Add(new Path
        {
            Data = Geometry.Parse(DiagramGeometry.LinePath(l)),
            Stroke = brush,
            StrokeThickness = 2,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
        });

        // The head is filled with the line's brush, so it always matches the colour of the stroke.
        if (DiagramGeometry.ArrowHeadPath(l) is { } head)
            canvas.Children.Add(new Path
            {
                Data = Geometry.Parse(head),
                Fill = brush,
            });
    }
}
