namespace NortaRo.Core.Media.Recording;

/// <summary>
/// The geometry the screenshot picker works in, pulled out of the form so it can be
/// pinned down by tests.
/// </summary>
public static class ScreenshotMath
{
    /// <summary>
    /// The part of <paramref name="picked"/> that lies on the desktop, relative to the
    /// desktop's own origin, or <c>null</c> if the two do not overlap.
    ///
    /// An unclamped rectangle would index past the captured image, so the
    /// rectangle is clipped to the desktop's bounds.
    /// </summary>
    public static ScreenRegion? CropWithin(ScreenRegion desktop, ScreenRegion picked)
    {
        var left = Math.Max(desktop.X, picked.X);
        var top = Math.Max(desktop.Y, picked.Y);
        var right = Math.Min(desktop.X + desktop.Width, picked.X + picked.Width);
        var bottom = Math.Min(desktop.Y + desktop.Height, picked.Y + picked.Height);
        // With no overlap right < left or bottom < top, so the width or height is zero or negative
        // and IsValid gives null. Example: desktop at (-1920,0) 1920x1080 and a pick at (-100,10)
        // 300x50 gives (1820,10) 100x50.
        var region = new ScreenRegion(left - desktop.X, top - desktop.Y, right - left, bottom - top);
        return region.IsValid ? region : null;
    }

    /// <summary>
    /// The size to draw a capture at so it fits the preview: scaled <em>down only</em>,
    /// keeping the aspect ratio, never below one pixel a side. The preview always
    /// shows the whole image (scaling it up would not make it any larger or truer);
    /// this is the box it fits in.
    /// </summary>
    public static (int Width, int Height) Thumbnail(int width, int height, int maxWidth, int maxHeight)
    {
        if (width <= 0 || height <= 0)
        {
            return (1, 1);
        }

        // The outer Min caps the scale at 1, so a small image keeps its size. Example: 1920x1080
        // into 400x400 scales by 0.2083 to 400x225.
        var scale = Math.Min(1, Math.Min((double)maxWidth / width, (double)maxHeight / height));
        return (Math.Max(1, (int)Math.Round(width * scale, MidpointRounding.AwayFromZero)),
                Math.Max(1, (int)Math.Round(height * scale, MidpointRounding.AwayFromZero)));
    }
}
