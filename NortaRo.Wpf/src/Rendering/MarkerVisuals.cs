using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Documents;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Renders the marker family: a round icon button with an optional pulse halo and the
/// stroked glyph icons used on buttons.
/// </summary>
public static class MarkerVisuals
{
    /// <summary>Cached frozen icon geometries (keys are case-insensitive).</summary>
    private static readonly ConcurrentDictionary<string, Geometry> Icons = new(StringComparer.OrdinalIgnoreCase);
    public const double IconPad = 2;          // viewBox inset of the glyph paths
    public const double IconStroke = 2.2;     // glyph stroke width in viewBox units

    public static Geometry IconGeometry(string key)
    {
        // Null keys fall back to "info"; because keys compare case-insensitively, "Info" and
        // "info" share one cached geometry.
        return Icons.GetOrAdd(key ?? "info", k =>
        {
            Geometry g;
            try { g = Geometry.Parse(MarkerIcons.PathData(k)); }
            catch (FormatException) { g = Geometry.Parse(MarkerIcons.Glyphs["info"]); }
            // Frozen geometries can be shared by every Path and from any thread.
            g.Freeze();
            return g;
        });
    }

    /// <summary>The marker's button colour: its own, or a default blue.</summary>
    public static Brush ButtonBrush(IMarkerContent m, Theme theme) =>
        WpfColors.ToBrush(m.IconColor, theme) ?? WpfColors.ToBrush("#2B7DE9", null)!;

    /// <summary>
    /// Builds the button for a marker: a solid circle with the marker's icon glyph, optionally
    /// with a soft pulse ring behind it, sized to fit the given box. Hit testing is disabled
    /// so the bounding grid owns pointer events. The circle takes the marker's icon colour
    /// (or a default blue); glyphs are stroked in white.
    /// </summary>
    public static FrameworkElement CreateButton(IMarkerContent m, double width, double height, Theme theme) =>
        CreateButton(m.IconKey, ButtonBrush(m, theme), Math.Max(4d, Math.Min(width, height)), m.Pulse, false);

    /// <summary>The marker button for an explicit icon, colour and size; a selected button gets a gold ring.</summary>
    public static FrameworkElement CreateButton(string iconKey, Brush fill, double size, bool pulse, bool selected)
    {
        var root = new Grid { Width = size, Height = size, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };

        if (pulse)
        {
            root.Children.Add(new Ellipse
            {
                Stroke = fill,
                StrokeThickness = Math.Max(1, size / 22),
                StrokeDashArray = new DoubleCollection { 3, 2 },
                Opacity = 0.75,
            });
        }

        // With a pulse the solid circle shrinks by 12% each side to leave room for the ring; a 50
        // px button gets a 6 px inset.
        double inset = pulse ? size * 0.12 : 0;
        root.Children.Add(new Ellipse
        {
            Fill = fill,
            Stroke = selected ? Brushes.Gold : Brushes.White,
            StrokeThickness = Math.Max(1.5, size / 16),
            Margin = new Thickness(inset),
            Effect = new DropShadowEffect
            {
                BlurRadius = 4, ShadowDepth = 1, Opacity = 0.35,
            },
        });

        // The glyph takes 62% of the inner circle, so a 50 px pulsing button gets a 23.56 px icon.
        root.Children.Add(CreateIcon(iconKey, (size - 2 * inset) * 0.62, Brushes.White));
        return root;
    }

    /// <summary>A stroked icon glyph scaled to the given size.</summary>
    public static FrameworkElement CreateIcon(string iconKey, double size, Brush stroke)
    {
        // The 28-unit canvas is the glyph viewBox; IconPad offsets the path inside it, and the
        // Viewbox scales the whole canvas, stroke width included, to the requested size.
        var canvas = new Canvas { Width = 28, Height = 28 };
        var path = new Path
        {
            Data = IconGeometry(iconKey),
            Stroke = stroke,
            StrokeThickness = IconStroke,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            Stretch = Stretch.None,
        };
        Canvas.SetLeft(path, IconPad);
        Canvas.SetTop(path, IconPad);
        canvas.Children.Add(path);

        var scale = new Viewbox { Child = canvas, Width = size, Height = size, Stretch = Stretch.Uniform, IsHitTestVisible = false,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        return scale;
    }

}
