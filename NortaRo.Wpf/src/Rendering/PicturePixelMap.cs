using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Where a picture's source pixels land in its frame, as the renderer draws it: the crop taken
/// off each side, then the rest fitted into the frame by the picture's fit and focal point.
/// Frame sizes and points are in frame-local slide units.
/// </summary>
public static class PicturePixelMap
{
    /// <summary>The whole (uncropped) source picture's rectangle in the frame; the parts the crop
    /// hides fall outside the frame.</summary>
    public static (double X, double Y, double W, double H) SourceRect(ImageObject image, double frameWidth, double frameHeight,
        int pixelWidth, int pixelHeight)
    {
        var crop = PictureCrop.Of(image);
        double pw = Math.Max(1, pixelWidth), ph = Math.Max(1, pixelHeight);
        double cx = pw * crop.Left / 100, cy = ph * crop.Top / 100;
        double cw = Math.Max(1, pw - cx - pw * crop.Right / 100), ch = Math.Max(1, ph - cy - ph * crop.Bottom / 100);
        double sx = frameWidth / cw, sy = frameHeight / ch;
        switch (image.Fit)
        {
            case MediaFit.Contain: sx = sy = Math.Min(sx, sy); break;
            case MediaFit.Cover: sx = sy = Math.Max(sx, sy); break;
            case MediaFit.None: sx = sy = 1; break;
        }
        // The shown part is placed by the focal point: 50 % centres it.
        double left = (frameWidth - cw * sx) * image.FocusX / 100;
        double top = (frameHeight - ch * sy) * image.FocusY / 100;
        return (left - cx * sx, top - cy * sy, pw * sx, ph * sy);
    }

    /// <summary>A frame point as a fraction (0–1 inside the picture) of the whole source picture.</summary>
    public static (double X, double Y) SourceFraction(ImageObject image, double frameWidth, double frameHeight,
        int pixelWidth, int pixelHeight, double x, double y)
    {
        var r = SourceRect(image, frameWidth, frameHeight, pixelWidth, pixelHeight);
        return ((x - r.X) / Math.Max(1e-9, r.W), (y - r.Y) / Math.Max(1e-9, r.H));
    }

    /// <summary>The source pixel under a frame point; null when the point lies off the picture.</summary>
    public static (int X, int Y)? SourcePixel(ImageObject image, double frameWidth, double frameHeight,
        int pixelWidth, int pixelHeight, double x, double y)
    {
        var (fx, fy) = SourceFraction(image, frameWidth, frameHeight, pixelWidth, pixelHeight, x, y);
        if (fx < 0 || fy < 0 || fx >= 1 || fy >= 1) return null;
        return ((int)(fx * pixelWidth), (int)(fy * pixelHeight));
    }
}
