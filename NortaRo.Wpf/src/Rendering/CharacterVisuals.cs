using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Characters;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// A rendered Open Peeps character scaled uniformly into a box. The part paths are parsed into
/// native geometry and coloured in code.
/// </summary>
public static class CharacterVisuals
{
    // Parsed geometry is frozen and shared by every caller. Keying by exact path data
    // deduplicates parts that several looks have in common.
    private static readonly ConcurrentDictionary<string, Geometry> s_geometry =
        new(System.StringComparer.Ordinal);

    /// <summary>
    /// Colour strings that differ only in letter case share one brush.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Brush> s_brushes =
        new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The character scaled uniformly into a `width`×`height` box. The standalone character
    /// editor's preview.
    /// </summary>
    public static FrameworkElement Create(CharacterLook look, double width, double height,
        OpenPeeps? library = null)
    {
        // The canvas is drawn at the frame's native size, and the Viewbox scales it uniformly to
        // the requested box.
        var peep = Draw(look, library ?? OpenPeeps.Default);
        return new Viewbox
        {
            Stretch = Stretch.Uniform,
            Width = System.Math.Max(1, width),
            Height = System.Math.Max(1, height),
            Child = peep,
            IsHitTestVisible = false,
        };
    }

    /// <summary>
    /// A thumbnail for a palette cell, `size` high, its width following the character's
    /// aspect ratio.
    /// </summary>
    public static FrameworkElement Thumbnail(CharacterLook look, double size)
        => Create(look, size * OpenPeeps.Default.AspectRatio(look), size);

    private static Canvas Draw(CharacterLook look, OpenPeeps library)
    {
        var (frameW, frameH) = library.FrameSize(look);
        var canvas = new Canvas { Width = frameW, Height = frameH, Background = Brushes.Transparent };
        // Parts that reach past the frame are clipped, so they match the frame size used by the
        // aspect ratio and the thumbnails.
        canvas.ClipToBounds = true;

        foreach (var placed in library.Compose(look))
        {
            // placed.X/Y move each part into the frame.
            var part = new Canvas();
            // Each part gets its own canvas so its paths keep their own coordinates, offset as a
            // group.
            Canvas.SetLeft(part, placed.X);
            Canvas.SetTop(part, placed.Y);
            foreach (var path in placed.Part.Paths)
            {
                var data = GeometryOf(path.Data);
                // Path data that fails to parse is skipped and does not stop the rest of the
                // character.
                if (data == null) continue;
                var shape = new System.Windows.Shapes.Path { Data = data, Fill = BrushOf(OpenPeeps.ColorOf(placed.Part, path, look)) };
                part.Children.Add(shape);
            }
            canvas.Children.Add(part);
        }
        return canvas;
    }

    internal static Geometry? GeometryOf(string data)
        => s_geometry.GetOrAdd(data, static d =>
        {
            try
            {
                // The "F0 " prefix sets the even-odd fill rule for every part path.
                var geometry = Geometry.Parse("F0 " + d);
                // Frozen so one instance can be shared across threads and by every element that
                // uses it.
                geometry.Freeze();
                return geometry;
            }
            catch (System.FormatException) { return null!; }
            catch (System.InvalidOperationException) { return null!; }
        });

    internal static Brush BrushOf(string color)
        => s_brushes.GetOrAdd(color, static c =>
        {
            // A colour string that is not valid throws here, and since GetOrAdd adds nothing when
            // the factory throws, the call fails again next time.
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(c));
            brush.Freeze();
            return brush;
        });
}
