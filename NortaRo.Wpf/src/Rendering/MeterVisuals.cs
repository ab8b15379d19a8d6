/*
 * Builds read-only WPF elements that picture progress meters, timers, dropdowns, sliders and text
 * entries at a given size. Timers and progress objects are reduced to a shape, a fraction and a
 * label, then share Create, which stacks a track, a progress layer and centered text in one Grid;
 * rings get their partial arc from RingArc. Every root returned is excluded from hit-testing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>WPF-only presentation for progress meters and timers. Math stays in Core.</summary>
public static class MeterVisuals
{
    public const double SliderThumb = 16.0;   // slider thumb diameter
    public const double SliderTrack = 8.0;    // slider track thickness

    private static readonly Brush s_text = Frozen(new SolidColorBrush(Color.FromRgb(0x34, 0x40, 0x54)));
    private static readonly Brush s_sliderRest = Frozen(new SolidColorBrush(Color.FromRgb(0xEF, 0xEF, 0xEF)));
    private static readonly Brush s_sliderRestEdge = Frozen(new SolidColorBrush(Color.FromRgb(0xB2, 0xB2, 0xB2)));
    private static readonly Brush s_placeholder = Frozen(new SolidColorBrush(Color.FromRgb(0x75, 0x75, 0x75)));

    /// <summary>Freezing shared brushes keeps repeated render calls from
    /// piling up animatable resources.</summary>
    private static T Frozen<T>(T b) where T : Freezable { b.Freeze(); return b; }

    public static FrameworkElement CreateTimer(TimerObject t, double w, double h, Theme? theme)
    {
        // Text gives no shape, so only the label is drawn; ProgressBar gives a bar; any other
        // display value gives a ring.
        var shape = t.Display switch
        {
            TimerDisplay.Text => (ProgressShape?)null,
            TimerDisplay.ProgressBar => ProgressShape.Bar,
            _ => ProgressShape.Ring,
        };
        string text = TimerMath.Format(t.StartSeconds, t.Format);
        double fraction = TimerMath.Progress(t.Mode, t.Duration, 0);
        // The stroke is 8% of the shorter side but at least 4, so a 100x60 timer gets 4.8.
        return Create(shape, fraction, text, Math.Max(4, Math.Min(w, h) * 0.08), t.TrackColor, t.ValueColor, w, h, theme);
    }

    public static FrameworkElement CreateProgress(ProgressObject p, double w, double h, Theme? theme)
        => Create(p.Shape, MeterMath.Fraction(p.Value, p.Minimum, p.Maximum),
                  MeterMath.Label(p.Value, p.Minimum, p.Maximum, p.Label),
                  p.Thickness, p.TrackColor, p.ValueColor, w, h, theme);

    /// <summary>
    /// Children are added in order to a single-cell Grid, so later ones draw on top: track, then
    /// progress, then label. A null shape, or any value other than Ring or Bar, draws the label
    /// alone.
    /// </summary>
    public static FrameworkElement Create(ProgressShape? shape, double fraction, string? text,
                                          double thickness, string? track, string? value, double w, double h, Theme? theme)
    {
        // The root is drawn but excluded from hit-testing, so clicks reach the page beneath.
        var root = new Grid { Width = w, Height = h, Background = Brushes.Transparent, IsHitTestVisible = false };
        // Missing or undecodable colors fall back to neutral defaults.
        var trackBrush = WpfColors.ToBrush(track, theme) ?? Brushes.LightGray;
        var progressBrush = WpfColors.ToBrush(value, theme) ?? Brushes.SteelBlue;
        // Out-of-range fractions are clamped, so 1.4 draws full and -0.2 draws empty.
        double f = Math.Clamp(fraction, 0, 1);
        double fontSize; Brush textBrush = s_text;

        if (shape == ProgressShape.Ring)
        {
            // The ring fits the shorter side, with the stroke capped at 45% of the diameter. For
            // 100x80 and thickness 6: diameter 80, stroke 6, center 40, radius 37; the 74-wide
            // track with a 3 margin centers its stroke on that radius.
            double diameter = Math.Max(1, Math.Min(w, h));
            double sw = Math.Min(diameter * 0.45, Math.Max(1, thickness));
            var canvas = new Canvas { Width = diameter, Height = diameter, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            double c = diameter / 2.0, r = c - sw / 2.0;
            canvas.Children.Add(new System.Windows.Shapes.Ellipse { Width = diameter - sw, Height = diameter - sw, Stroke = trackBrush, StrokeThickness = sw, Margin = new Thickness(sw / 2) });
            if (f > 0) { canvas.Children.Add(RingArc(c, r, f, sw, progressBrush)); }
            root.Children.Add(canvas);
            // The label is 20% of the diameter, at least 9; a diameter of 80 gives 16.
            fontSize = Math.Max(9, Math.Round(diameter * 0.2));
        }
        else if (shape == ProgressShape.Bar)
        {
            double r = h / 2.0;
            root.Children.Add(new Border { Background = trackBrush, CornerRadius = new CornerRadius(r) });
            // The fill is left-aligned and scaled by the fraction, so 200 wide at 0.3 is 60;
            // half-height corners round both ends.
            if (f > 0) { root.Children.Add(new Border { Background = progressBrush, CornerRadius = new CornerRadius(r), Width = w * f, HorizontalAlignment = HorizontalAlignment.Left }); }
            // The bar label is 60% of the height within 9..18 and drawn white, so a 20-high bar
            // gives 12.
            fontSize = Math.Max(9, Math.Min(18, Math.Round(h * 0.6))); textBrush = Brushes.White;
        }
        else { fontSize = Math.Max(9, Math.Round(Math.Min(h * 0.6, w * 0.3))); }
        // Text-only layouts use the smaller of 60% of the height and 30% of the width, so 40x100
        // gives 24. A null or empty label adds no TextBlock.
        if (!string.IsNullOrEmpty(text)) { root.Children.Add(new TextBlock { Text = text, FontSize = fontSize, FontWeight = FontWeights.SemiBold, Foreground = textBrush, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }); }
        return root;
    }

    private static System.Windows.Shapes.Shape RingArc(double c, double r, double f, double sw, Brush brush)
    {
        // Near-full sweeps become a whole ellipse, because an arc whose end equals its start draws
        // nothing; the margin puts its stroke on the radius-r circle.
        if (f >= 0.9999) { return new System.Windows.Shapes.Ellipse { Width = 2 * r, Height = 2 * r, Stroke = brush, StrokeThickness = sw, Margin = new Thickness(c - r, c - r, 0, 0) }; }
        // The arc starts at the top and runs clockwise, with sine giving x and negative cosine
        // giving y, so 0.25 ends at (c + r, c).
        double angle = f * 2 * Math.PI;
        var end = new System.Windows.Point(c + r * Math.Sin(angle), c - r * Math.Cos(angle));
        var fig = new PathFigure { StartPoint = new System.Windows.Point(c, c - r), IsClosed = false };
        // The large-arc flag is set past half a turn; otherwise the short way between the two
        // points would be drawn.
        fig.Segments.Add(new ArcSegment(end, new Size(r, r), 0, f > 0.5, SweepDirection.Clockwise, true));
        return new System.Windows.Shapes.Path { Data = new PathGeometry([fig]), Stroke = brush, StrokeThickness = sw };
    }

    // Read-only rendering of a dropdown's shown text and its chevron.
    public static FrameworkElement CreateDropdown(DropdownObject d, double w, double h)
    {
        var grid = new Grid { Width = w, Height = h, IsHitTestVisible = false };
        bool placeholder = d.StartIndex < 0;
        // A negative start index shows the text gray; the 28 right margin keeps it clear of the
        // 10-wide chevron and its 10 margin.
        grid.Children.Add(new TextBlock
        {
            Text = d.ShownText, FontSize = d.FontSize,
            Foreground = placeholder ? Brushes.Gray : s_text,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 28, 0), TextTrimming = TextTrimming.CharacterEllipsis,
        });
        var chevron = new System.Windows.Shapes.Polyline
        {
            // Downward chevron, 10x5, stroke 1.6 with round caps and joins.
            Points = new PointCollection { new(0, 0), new(5, 5), new(10, 0) },
            Stroke = s_text, StrokeThickness = 1.6,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };
        grid.Children.Add(chevron);
        return grid;
    }

    // Read-only: a gray rail (#EFEFEF with a 1px #B2B2B2 edge), an accent fill
    // up to the thumb's center, and the accent thumb.
    public static FrameworkElement CreateSlider(SliderObject s, double w, double h, Brush accent)
    {
        var grid = new Canvas { Width = w, Height = h, Background = Brushes.Transparent, IsHitTestVisible = false, ClipToBounds = true };
        double fraction = Math.Clamp(MeterMath.Fraction(s.Value, s.Minimum, s.Maximum), 0, 1);
        // The thumb is 16 unless the height is smaller, with a floor of 4, so a 10-high slider
        // gets a 10 thumb.
        double thumb = Math.Min(SliderThumb, Math.Max(4, h));
        double cy = h / 2.0;
        // The thumb center runs from thumb/2 to w - thumb/2, keeping the thumb inside: width 200
        // at 0.5 gives 8 + 0.5 * 184 = 100.
        double cx = thumb / 2 + fraction * Math.Max(0, w - thumb);
        var rail = new Border
        {
            Width = w, Height = SliderTrack, CornerRadius = new CornerRadius(SliderTrack / 2), Background = s_sliderRest,
            BorderBrush = s_sliderRestEdge, BorderThickness = new Thickness(1), Tag = "track",
        };
        Canvas.SetTop(rail, cy - SliderTrack / 2);
        grid.Children.Add(rail);
        // The fill is as wide as cx, so it ends under the thumb's center.
        var fill = new Border { Width = Math.Max(0, cx), Height = SliderTrack, CornerRadius = new CornerRadius(SliderTrack / 2), Background = accent, Tag = "fill" };
        Canvas.SetTop(fill, cy - SliderTrack / 2);
        grid.Children.Add(fill);
        var thumbEllipse = new System.Windows.Shapes.Ellipse { Width = thumb, Height = thumb, Fill = accent, Tag = "thumb" };
        Canvas.SetLeft(thumbEllipse, cx - thumb / 2);
        Canvas.SetTop(thumbEllipse, cy - thumb / 2);
        grid.Children.Add(thumbEllipse);
        return grid;
    }

    // Read-only natural rendering: Multiline wraps and soft-clips without scrollbars.
    public static FrameworkElement CreateTextEntry(TextEntryObject t, string? startText, double fontScale, double w, double h)
    {
        string shown = string.IsNullOrEmpty(startText) ? t.Placeholder : startText;
        var root = new Grid { Width = w, Height = h, Background = Brushes.Transparent, IsHitTestVisible = false, ClipToBounds = true };
        // A 16px default font size, scaled by the font scale when it is positive.
        double fontSize = Math.Max(1, 16.0 * (fontScale > 0 ? fontScale : 1));
        // Multiline text is top-aligned with 8 of vertical padding; single-line text is vertically
        // centered, unwrapped and ends in an ellipsis when too long.
        var text = new TextBlock
        {
            Text = shown, FontSize = fontSize,
            Foreground = string.IsNullOrEmpty(startText) ? s_placeholder : s_text,
            Margin = t.Multiline ? new Thickness(10, 8, 10, 8) : new Thickness(10, 0, 10, 0),
            VerticalAlignment = t.Multiline ? VerticalAlignment.Top : VerticalAlignment.Center,
            TextWrapping = t.Multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        root.Children.Add(text);
        return root;
    }
}
