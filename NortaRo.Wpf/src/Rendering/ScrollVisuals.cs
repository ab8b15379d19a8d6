using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// PowerPoint-style "Reveal From Scroller": slide play shows the pre-scroll
/// state, so a revealing container draws a dashed outline at its own rect.
/// A scrolling container that overflows gets a passive scrollbar instead.
/// Both overlays are stacked over the body in a grid of the container's size.
/// </summary>
public static class ScrollVisuals
{
    const double BarWidth = 6, BarInset = 3;
    const double RevealThickness = 1.5;
    static readonly Brush s_track = Frozen(new SolidColorBrush(Color.FromArgb(40, 15, 23, 42)));
    static readonly Brush s_thumb = Frozen(new SolidColorBrush(Color.FromArgb(150, 71, 85, 105)));
    static readonly Brush s_reveal = Frozen(new SolidColorBrush(Color.FromRgb(0x7C, 0x3A, 0xED)));
    static Brush Frozen(Brush b) { b.Freeze(); return b; }

    /// <summary>Wraps a container body (img/canvas/host) with its container
    /// overlay — reveal outline or a non-interactive scrollbar — when
    /// <c>Scroll</c> is set; otherwise returns <paramref name="body"/>.</summary>
    public static FrameworkElement Decorate(FrameworkElement body, ContainerObject c, ScrollExtent? extent, double w, double h)
    {
        var so = c.Scroll;
        if (so is null) return body;
        // The grid is sized to the container so the overlay and body share one box; a null body
        // still yields the overlay alone.
        var grid = new Grid { Width = w, Height = h };
        if (body is not null) grid.Children.Add(body);
        if (so.RevealContent)
            // Pre-scroll state of a Reveal-From-Scroller shape is its outline.
            grid.Children.Add(new Rectangle
            {
                Stroke = s_reveal, StrokeThickness = RevealThickness,
                StrokeDashArray = [4, 3], IsHitTestVisible = false,
                Margin = new Thickness(-1)
            });
        else if (extent is { MaxOffset: > 0.5 } && so.ShowScrollbar && h > 24)
        {
            var (top, thumb) = ScrollModel.Thumb(h, extent.ContentHeight, extent.Offset);
            // Right-aligned inside the grid and inset 3 from the edge; hit testing is off so the
            // bar never takes pointer input from the slide.
            var bar = new Canvas { Width = BarWidth, Height = h, HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, BarInset, 0), IsHitTestVisible = false };
            bar.Children.Add(new Rectangle { Width = BarWidth, Height = h, RadiusX = 3, RadiusY = 3, Fill = s_track });
            var th = new Rectangle { Width = BarWidth, Height = thumb, RadiusX = 3, RadiusY = 3, Fill = s_thumb };
            // The thumb's top and length come from the scroll model, measured against the full
            // container height that the track also spans.
            Canvas.SetTop(th, top);
            bar.Children.Add(th);
            grid.Children.Add(bar);
        }
        return grid;
    }
}
