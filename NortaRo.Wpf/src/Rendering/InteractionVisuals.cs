using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Renders a <see cref="DialObject"/>: a circular dial face, a track arc over the full sweep,
/// an arc showing the current value, a needle, and optionally the value as text.
/// </summary>
public static class InteractionVisuals
{
    /// <summary>
    /// Dial geometry is laid out in a 100-unit box centred at (50,50) and multiplied by k, so a
    /// 200x120 box gives side 120 and k 1.2.
    /// </summary>
    public static FrameworkElement CreateDial(
        DialObject d, double w, double h, Brush? face, Brush outline, double outlineWidth, Theme theme)
    {
        // The face is a fixed 100x100 canvas scaled to fit the smaller side of the box.
        const double Box = 100.0;
        const double ArcStroke = 7;
        const double NeedleFrom = 14, NeedleTo = 32, NeedleStroke = 4;

        // The floor of 1 keeps k above zero when the box collapses, so arcs and the needle never
        // get zero or negative sizes.
        double side = Math.Max(1, Math.Min(w, h));
        double k = side / Box;

        var root = new Grid
        {
            Width = w,
            Height = h,
            Background = Brushes.Transparent,   // full-bounds hit area so dragging works across the whole box
        };

        var canvas = new Canvas { Width = side, Height = side, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        canvas.IsHitTestVisible = false;       // hit testing is the bounding grid's job

        canvas.Children.Add(new Ellipse { Width = side, Height = side, Fill = face, Stroke = outline, StrokeThickness = outlineWidth });

        Brush track = WpfColors.ToBrush(d.TrackColor, theme) ?? Brushes.LightGray;
        Brush valueBrush = WpfColors.ToBrush(d.ValueColor, theme) ?? Brushes.SteelBlue;

        double start = d.StartAngle;
        double sweep = d.SweepAngle;
        double angle = DialMath.AngleOf(d.Value, d.Minimum, d.Maximum, start, sweep);

        // Track and value arcs, then the needle.
        canvas.Children.Add(Arc(start, start + sweep, k, track));
        // The value arc is drawn after the track so it paints on top; when the value sits at the
        // start, its sweep is zero and Arc yields an empty path.
        canvas.Children.Add(Arc(start, angle, k, valueBrush));
        // The needle runs from radius 14 to 32 along the value angle, staying inside the arc ring
        // at radius 43.
        Point tip0 = Point(angle, NeedleFrom, k);
        Point tip1 = Point(angle, NeedleTo, k);
        canvas.Children.Add(new Line
        {
            X1 = tip0.X, Y1 = tip0.Y, X2 = tip1.X, Y2 = tip1.Y,
            Stroke = valueBrush,
            StrokeThickness = NeedleStroke * k,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
        });

        root.Children.Add(canvas);

        if (d.ShowValue)
        {
            root.Children.Add(new TextBlock
            {
                Text = d.Value.ToString("0.##", CultureInfo.CurrentCulture),
                FontSize = Math.Max(8, ArcStroke * 2 * k),
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DimGray,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, side * 0.38, 0, 0),
            });
            ((TextBlock)root.Children[^1]).IsHitTestVisible = false;
        }
        return root;
    }

    /// <summary>Point at dial angle degrees distance radius (50-based units) from the dial centre, in k-scaled px.</summary>
    private static Point Point(double angle, double radius, double k)
    {
        // Angle 0 points straight up and grows clockwise, because sine gives x and cosine is
        // subtracted from y; 90 degrees at radius 43 maps to (93,50) before scaling.
        double rad = angle * Math.PI / 180;
        return new Point((50 + radius * Math.Sin(rad)) * k, (50 - radius * Math.Cos(rad)) * k);
    }

    /// <summary>An arc path from angle a0 to a1 (dial degrees, clockwise). Handles the full
    /// ring (sweep ~360) with two half-arc segments, which a single arc segment cannot.</summary>
    private static Path Arc(double a0, double a1, double k, Brush brush)
    {
        double sweep = a1 - a0;
        double R = 43;

        var figure = new PathFigure { StartPoint = Point(a0, R, k), IsClosed = false };
        // An ArcSegment whose end equals its start draws nothing, so a near-full sweep is drawn as
        // two half-circles instead.
        if (sweep >= 359.99)
        {
            // A full circle split into two half arcs.
            figure.Segments.Add(new ArcSegment(Point(a0 + 180, R, k), new Size(R * k, R * k), 0, true, SweepDirection.Clockwise, true));
            figure.Segments.Add(new ArcSegment(Point(a0, R, k), new Size(R * k, R * k), 0, true, SweepDirection.Clockwise, true));
        }
        else if (sweep > 0.01)
        {
            // The large-arc flag must be set past 180 degrees, or WPF takes the shorter way round
            // to the same end point.
            figure.Segments.Add(new ArcSegment(Point(a1, R, k), new Size(R * k, R * k), 0, sweep > 180, SweepDirection.Clockwise, true));
        }

        var geo = new PathGeometry();
        // Sweeps of 0.01 degrees or less, including negative ones, leave the geometry empty
        // instead of drawing a stray dot from the round caps.
        if (sweep > 0.01) geo.Figures.Add(figure);

        return new Path
        {
            Data = geo,
            Stroke = brush,
            StrokeThickness = 7 * k,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
        };
    }
}
