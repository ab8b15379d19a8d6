using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Charts;
using NortaRo.Core.Model;
using Path = System.Windows.Shapes.Path;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// <see cref="NortaRo.Core.Charts.ChartScene"/> marks as live WPF shapes. The scene is laid
/// out in points, top-down, so placing a mark is just a Canvas offset - the flip was the layout's.
/// </summary>
public static class ChartVisuals
{
    /// <summary>The chart's plot in `w`×`h`, with point-space parts using `theme` tokens.</summary>
    public static FrameworkElement Create(ChartObject chart, double w, double h, Theme theme)
        => Draw(ChartLayout.Compute(chart.ToSpec(), w, h), theme);

    /// <summary>A laid-out scene as a <see cref="Canvas"/> of real shapes.</summary>
    public static FrameworkElement Draw(ChartScene scene, Theme theme)
    {
        // ClipToBounds is off so labels or strokes laid just past the plot are still shown.
        var canvas = new Canvas
        {
            Width = scene.Width,
            Height = scene.Height,
            IsHitTestVisible = false,
            ClipToBounds = false,
        };
        var font = new FontFamily(theme.ResolveFont(null));
        foreach (var m in scene.Marks)
            if (Mark(m, theme, font) is { } shape)
            {
                // Opacity is only set below 1, leaving the shape's default full opacity otherwise.
                if (m.Opacity < 1) shape.Opacity = m.Opacity;
                canvas.Children.Add(shape);
            }
        // The transparent Grid is what takes hits, because the canvas has hit testing turned off.
        return new Grid
        {
            Width = scene.Width,
            Height = scene.Height,
            Background = Brushes.Transparent,
            Children = { canvas },
        };
    }

    private static UIElement? Mark(ChartMark m, Theme theme, FontFamily font)
    {
        var fill = WpfColors.ToBrush(m.Fill, theme);
        var stroke = WpfColors.ToBrush(m.Stroke, theme);
        switch (m.Kind)
        {
            case ChartMarkKind.Rect:
                // Negative widths and heights from the layout are floored at 0, since WPF does not
                // accept negative sizes.
                var rect = new Rectangle { Width = System.Math.Max(0, m.W), Height = System.Math.Max(0, m.H), Fill = fill, Stroke = stroke, StrokeThickness = m.StrokeWidth };
                Canvas.SetLeft(rect, m.X);
                Canvas.SetTop(rect, m.Y);
                return rect;
            case ChartMarkKind.Line:
                return new Line { X1 = m.X, Y1 = m.Y, X2 = m.X2, Y2 = m.Y2, Stroke = stroke, StrokeThickness = m.StrokeWidth, SnapsToDevicePixels = true };
            case ChartMarkKind.Circle:
                var dot = new Ellipse { Width = m.R * 2, Height = m.R * 2, Fill = fill, Stroke = stroke, StrokeThickness = m.StrokeWidth };
                // Dot marks are positioned by their centre, so the ellipse moves back by one
                // radius.
                Canvas.SetLeft(dot, m.X - m.R);
                Canvas.SetTop(dot, m.Y - m.R);
                return dot;
            case ChartMarkKind.Path:
                if (!string.IsNullOrEmpty(m.D))
                    return new Path
                    {
                        Data = Geometry.Parse("F1 " + m.D),
                        Fill = fill,
                        Stroke = stroke,
                        StrokeThickness = m.StrokeWidth,
                        StrokeLineJoin = PenLineJoin.Round,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                    };
                // A Path mark with no data renders nothing and falls through to return null.
                break;
            case ChartMarkKind.Text:
                if (!string.IsNullOrEmpty(m.Text))
                {
                    var text = new TextBlock { Text = m.Text, FontFamily = font, FontSize = System.Math.Max(1, m.Size), FontWeight = m.Bold ? FontWeights.Bold : FontWeights.Normal, Foreground = fill ?? Brushes.Black };
                    // The text is measured once here so the anchor and the vertical centring can
                    // use its real size.
                    text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double aw = text.DesiredSize.Width, ah = text.DesiredSize.Height;
                    // Anchor "start" keeps the left edge at X and "end" puts the right edge at X;
                    // any other value centres it.
                    double dx = m.Anchor switch { "start" => 0, "end" => aw, _ => aw / 2 };
                    Canvas.SetLeft(text, m.X - dx);
                    // Y is the text's vertical centre, not its top or baseline.
                    Canvas.SetTop(text, m.Y - ah / 2);
                    if (m.Rotate != 0)
                    {
                        // RenderTransformOrigin is relative to the element, so the anchor point.
                        text.RenderTransformOrigin = new Point(aw > 0 ? dx / aw : 0.5, 0.5);
                        text.RenderTransform = new RotateTransform(m.Rotate);
                    }
                    return text;
                }
                break;
        }
        return null;
    }
}
