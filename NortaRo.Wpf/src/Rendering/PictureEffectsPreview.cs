using NortaRo.Core.Media.Imaging;
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// The authoring slide's imagery <b>wears</b> its picture effects — a brightness swatch that changes
/// while you drag it is the reason you drag it — down-sampled where it is only ever shown small, and
/// memoised on (source, grading) so a slider does not rematerialise the art on every move.
/// </summary>
public static class PictureEffectsPreview
{
    /// <summary>Graded pixels for the biggest an authoring picture is ever shown.</summary>
    public const int MaxPreviewEdge = 1600;

    private static readonly ConcurrentDictionary<string, BitmapSource> s_cache = new(StringComparer.Ordinal);

    /// <summary>The slide image, graded — or the image itself when nothing grades it.</summary>
    public static BitmapSource Apply(BitmapSource source, PictureAdjust adjust, string sourceKey)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(adjust);
        if (adjust.IsPixelIdentity) return source;

        // The cache key is the caller's source key plus the grading key, so two different bitmaps
        // passed with the same source key share one cached result.
        var key = sourceKey + "|" + adjust.Key;
        if (s_cache.TryGetValue(key, out var hit)) return hit;

        // Scale only ever shrinks: a 3200×2400 source gives 1600/3200 = 0.5, while anything at or
        // under 1600 on its longest edge keeps scale 1 and is graded at full size.
        var scale = Math.Min(1d, (double)MaxPreviewEdge / Math.Max(source.PixelWidth, source.PixelHeight));
        var working = source;
        if (scale < 1)
        {
            working = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            working.Freeze();
        }

        // Converting to Bgra32 fixes four bytes per pixel in blue-green-red-alpha order, which is
        // what the stride of w * 4 and PixelOrder.Bgra passed to Apply assume.
        var converted = new FormatConvertedBitmap(working, PixelFormats.Bgra32, null, 0);
        int w = converted.PixelWidth, h = converted.PixelHeight;
        var pixels = new byte[w * h * 4];
        converted.CopyPixels(pixels, w * 4, 0);
        adjust.Apply(pixels, w, h, PixelOrder.Bgra);

        var graded = BitmapSource.Create(w, h, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, w * 4);
        graded.Freeze();
        // Once more than 128 entries are held, the whole cache is dropped instead of evicting
        // single entries, so the next lookups regrade from scratch.
        if (s_cache.Count > 128) s_cache.Clear(); // a big deck of distinct art does not pile up graded copies
        s_cache[key] = graded;
        return graded;
    }

    /// <summary>The live blur for a box's <c>BlurRadius</c>.</summary>
    public static BlurEffect BlurFor(double radius)
    {
        // The box radius is doubled before clamping, so a radius of 5 blurs at 10, and anything
        // from 20 up blurs at the ceiling of 40; negative radii give no blur.
        var effect = new BlurEffect { Radius = Math.Clamp(radius * 2, 0, 40), KernelType = KernelType.Gaussian, RenderingBias = RenderingBias.Performance };
        effect.Freeze();
        return effect;
    }
}
