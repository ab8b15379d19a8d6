using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Rendering of a <see cref="ChoiceGlyph"/> into WPF elements.
///
/// Layout: a single Ellipse / Rectangle in the ring stroke carrying the face
/// fill, with an inner filled ellipse (circle) or checkmark polyline (square) for
/// the checked state.
/// </summary>
public static class ChoiceGlyphVisual
{
    /// <summary>A checkbox/radio glyph in a `look.Size` square.</summary>
    public static FrameworkElement Create(ChoiceGlyphLook look, Theme theme)
    {
        double size = System.Math.Max(0, look.Size);
        var ring = WpfColors.ToBrush(look.Ring, theme) ?? Brushes.Gray;
        var face = WpfColors.ToBrush(look.Face, theme) ?? Brushes.White;
        var markBrush = WpfColors.ToBrush(look.Mark, theme) ?? Brushes.DimGray;

        var grid = new Grid { Width = size, Height = size, SnapsToDevicePixels = true };
        // The ring is capped at half the size, so a thick stroke cannot go past the glyph's
        // centre.
        double sw = System.Math.Min(look.RingWidth, size / 2);

        Shape outline = look.Kind == ChoiceGlyphKind.Circle
            ? new Ellipse()
            : new Rectangle { RadiusX = size * 0.15,
                              RadiusY = size * 0.15 };
        outline.Fill = face;
        outline.Stroke = ring;
        outline.StrokeThickness = sw;
        grid.Children.Add(outline);

        // Nothing is marked at zero size, which keeps the tick's stroke floor of 1 from drawing a
        // mark on an empty glyph.
        if (look.Checked && size > 0)
        {
            if (look.Kind == ChoiceGlyphKind.Circle)
            {
                // The radio dot is half the glyph, centred by the grid's alignment.
                double d = size * 0.5;
                grid.Children.Add(new Ellipse
                {
                    Width = d, Height = d, Fill = markBrush,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                });
            }
            else
            {
                var tick = new Polyline
                {
                    Stroke = markBrush,
                    StrokeThickness = System.Math.Max(1.0, size * 0.14),
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                };
                foreach (var (px, py) in ChoiceGlyph.TickPoints)
                    tick.Points.Add(new Point(px * size, py * size));
                grid.Children.Add(tick);
            }
        }

        return grid;
    }
}
