using System;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Pure geometry for the image engine, kept in one place so that the maths that decides whether a
/// picture is too big is easy to test without a canvas.
/// </summary>
public static class ImageSizing
{
    /// <summary>
    /// Fits <paramref name="width"/> × <paramref name="height"/> inside a long-edge bound, returning
    /// the aspect-preserving size that is no larger than the input. Used by the import downscale.
    /// A non-positive bound returns the input unchanged.
    /// </summary>
    public static (int Width, int Height) FitLongEdge(int width, int height, int maxLongEdge)
    {
        // A bound of 0 or less means unlimited, which matches MaxLongEdge = 0 in the settings.
        if (maxLongEdge <= 0) return (width, height);
        return FitWithin(width, height, maxLongEdge, maxLongEdge);
    }

    /// <summary>
    /// Fits <paramref name="width"/> × <paramref name="height"/> inside a <c>maxWidth</c> ×
    /// <c>maxHeight</c> box, preserving aspect, and never enlarging. A non-positive box dimension is
    /// unbounded on that axis; a non-positive source size is clamped to 0.
    /// </summary>
    public static (int Width, int Height) FitWithin(int width, int height, int maxWidth, int maxHeight)
    {
        // A degenerate size is returned clamped rather than scaled, which avoids dividing by zero.
        if (width <= 0 || height <= 0) return (Math.Max(0, width), Math.Max(0, height));

        double scale = 1.0;
        // The smallest ratio across the bounded axes wins, so both limits hold at once.
        if (maxWidth > 0 && width > maxWidth) scale = Math.Min(scale, (double)maxWidth / width);
        if (maxHeight > 0 && height > maxHeight) scale = Math.Min(scale, (double)maxHeight / height);
        // Scale starts at 1 and only ever shrinks, so a picture is never enlarged.
        if (scale >= 1.0) return (width, height);

        // Each edge is rounded and then kept at least 1. For example, 10000×10 in a 100 box gives
        // 100×1, not 100×0.
        return (Math.Max(1, (int)Math.Round(width * scale)), Math.Max(1, (int)Math.Round(height * scale)));
    }

    /// <summary>
    /// The scale factor an image needs if it is never to be upscaled for display – the answer to
    /// "is this picture too big". <see cref="MediaFit.Contain"/> takes the smaller of the width- and
    /// height-derived ratios, <see cref="MediaFit.None"/> takes 1, and every other fit the larger.
    ///
    /// <paramref name="density"/> is the factor the slide authors in; the result is clamped to
    /// [0, 1].
    /// </summary>
    public static double RequiredScale(
        int imageWidth, int imageHeight,
        double boxWidth, double boxHeight,
        MediaFit fit,
        double density,
        double cropLeft = 0, double cropTop = 0, double cropRight = 0, double cropBottom = 0)
    {
        // Sizes that cannot be measured return 1, meaning no reduction.
        if (imageWidth <= 0 || imageHeight <= 0 || boxWidth <= 0 || boxHeight <= 0 || density <= 0)
            return 1.0;

        // Crops are percentages. The visible fraction is floored at 5% so that heavy or
        // overlapping crops cannot shrink the view to zero. For example, 2000 wide with 10%
        // cropped on each side gives 1600.
        double viewW = imageWidth * Math.Max(0.05, 1.0 - (cropLeft + cropRight) / 100.0);
        double viewH = imageHeight * Math.Max(0.05, 1.0 - (cropTop + cropBottom) / 100.0);

        double ratioW = boxWidth / viewW;
        double ratioH = boxHeight / viewH;

        // For example, a 2000×1000 image in a 500×500 box gives Contain min(0.25, 0.5) = 0.25. Any
        // other fit takes the larger ratio, 0.5, because the box must be covered.
        double fitRatio = fit switch
        {
            MediaFit.Contain => Math.Min(ratioW, ratioH),
            MediaFit.None => 1.0,
            _ => Math.Max(ratioW, ratioH),
        };

        // For example, 0.25 at density 2 gives 0.5. Anything that would need upscaling clamps to
        // 1.
        return Math.Clamp(fitRatio * density, 0.0, 1.0);
    }

    /// <summary>
    /// The size after applying a scale factor. Never enlarges; <c>scale</c> ≥ 1 is a no-op.
    /// </summary>
    public static (int Width, int Height) Scale(int width, int height, double scale)
    {
        // A scale of 1 or more, or an empty size, passes through unchanged.
        if (scale >= 1.0 || width <= 0 || height <= 0) return (width, height);
        // Ceiling rounding never drops below the requested detail. For example, 999×0.5 gives 500.
        // The clamp keeps each edge between 1 and the original.
        int w = Math.Clamp((int)Math.Ceiling(width * scale), 1, width);
        int h = Math.Clamp((int)Math.Ceiling(height * scale), 1, height);
        return (w, h);
    }

    /// <summary>
    /// The on-slide rectangle an image of <paramref name="pixelWidth"/> × <paramref name="pixelHeight"/>
    /// occupies, centred on (<paramref name="centerX"/>, <paramref name="centerY"/>).
    ///
    /// The picture is shown at its natural size unless that size would overflow the slide, in which
    /// case it is scaled down to fit rather than clipped.
    ///
    /// Returns null when the picture's or the slide's size is not positive.
    /// </summary>
    public static (double Left, double Top, double Width, double Height)? OriginalFrame(
        int pixelWidth, int pixelHeight,
        double slideWidth, double slideHeight,
        double centerX, double centerY)
    {
        if (pixelWidth <= 0 || pixelHeight <= 0 || slideWidth <= 0 || slideHeight <= 0) return null;

        // Fits both slide axes without enlarging. For example, 3000×1500 on a 1280×720 slide gives
        // min(0.427, 0.48) = 0.427, so the picture becomes 1280×640.
        double scale = Math.Min(1.0, Math.Min(slideWidth / pixelWidth, slideHeight / pixelHeight));
        double w = pixelWidth * scale, h = pixelHeight * scale;

        // Clamp the final rectangle (not the centre) so the picture can never poke off either
        // edge at native size while still reading as centred.
        double left = Math.Clamp(centerX - w / 2, 0, Math.Max(0, slideWidth - w));
        double top = Math.Clamp(centerY - h / 2, 0, Math.Max(0, slideHeight - h));

        // The results are rounded to two decimals, so they can differ from the exact geometry by
        // up to 0.005.
        return (Math.Round(left, 2), Math.Round(top, 2), Math.Round(w, 2), Math.Round(h, 2));
    }

    /// <summary>
    /// Whether a picture has the 2:1 proportions of an equirectangular projection of a full sphere,
    /// with a small tolerance for encoders that round a width rather than choosing it.
    /// </summary>
    public static bool IsEquirectangular(int width, int height)
        => width > 0 && height > 0 && Math.Abs((double)width / height - 2.0) <= 0.02;
}
