using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Wpf.Rendering;

/// <summary>A picture that places itself with the same rule the layout measures with, so a focal point
/// or a letterbox never disagrees between the measure pass and the paint.</summary>
public sealed class FocalImage : FrameworkElement
{
    public ImageSource? Source { get; init; }
    public MediaFit Fit { get; init; } = MediaFit.Contain;
    public double FocusX { get; init; } = 50;
    public double FocusY { get; init; } = 50;

    /// <summary>Where the picture is drawn inside the element.</summary>
    public Rect DrawRect
    {
        get
        {
            if (Source is null)
            {
                return Rect.Empty;
            }
            // Uses the same placement rule as the layout, so the painted rect matches what was
            // measured.
            var (x, y, w, h) = FocalPoint.Place(
                RenderSize.Width, RenderSize.Height, Source.Width, Source.Height, Fit, FocusX, FocusY);
            return new Rect(x, y, Math.Max(0, w), Math.Max(0, h));
        }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // With unbounded room the element asks for the picture's own size, or 0 when there is
        // none.
        double w = double.IsInfinity(availableSize.Width) ? Source?.Width ?? 0 : availableSize.Width;
        double h = double.IsInfinity(availableSize.Height) ? Source?.Height ?? 0 : availableSize.Height;
        return new Size(w, h);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Nothing is drawn with no source or a zero-sized element.
        if (Source is null || RenderSize.Width <= 0 || RenderSize.Height <= 0)
        {
            return;
        }
        // The clip keeps a UniformToFill-style overflow from painting outside the element.
        dc.PushClip(new System.Windows.Media.RectangleGeometry(new Rect(RenderSize)));
        dc.DrawImage(Source, DrawRect);
        dc.Pop();
    }
}
