namespace NortaRo.Core.Media.Imaging;

/// <summary>Marquee Cut Background's working state: the marquee's <see
/// cref="X"/>/<see cref="Y"/>/<see cref="Width"/>/<see cref="Height"/> as 0…1
/// fractions of the photo, plus strokes drawn to take back, <see
/// cref="Keep"/>, or give away, <see cref="Remove"/>. Every point (marquee
/// corners included) is a normalized 0…1 fraction — each overlay host maps
/// them onto its own surface, so the same `BackgroundCut` hangs on either
/// canvas and stays resolution-independent.</summary>
public sealed record BackgroundCut(double X, double Y, double Width, double Height,
    IReadOnlyList<(double X, double Y)> Keep, IReadOnlyList<(double X, double Y)> Remove)
{
    /// <summary>The marquee's opening set, inset by 10% on each side.</summary>
    public static BackgroundCut Default { get; } = new(
        0.1, 0.1, 0.8, 0.8, Array.Empty<(double, double)>(), Array.Empty<(double, double)>());

    /// <summary>Returns a copy with the marquee moved/resized, clamped to the
    /// canvas (a 1% minimum, so a drag can't collapse it to nothing).</summary>
    public BackgroundCut WithArea(double x, double y, double width, double height)
    {
        // X and Y stop at 0.99, so at least 1% remains for the width and height clamps below.
        x = Math.Clamp(x, 0, 0.99);
        y = Math.Clamp(y, 0, 0.99);
        // The size is clamped after the origin, so x + Width and y + Height never pass 1.
        return this with
        {
            X = x,
            Y = y,
            Width = Math.Clamp(width, 0.01, 1 - x),
            Height = Math.Clamp(height, 0.01, 1 - y),
        };
    }
}
