using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Accessibility;

/// <summary>How colour is perceived. The non-<c>Normal</c> kinds model the three dichromacies
/// and complete colour blindness: the same picture is shown to everyone and tested against
/// each.</summary>
public enum ColorVisionKind { Normal, Protanopia, Deuteranopia, Tritanopia, Achromatopsia }

/// <summary>Simulation and contrast of vision kinds. 8-bit colours at every boundary, with the
/// transform performed in linear light the way the hardware would.</summary>
public static class ColorVision
{
    /// <summary>The colour-vision deficiencies a design is tested against (colour blindness
    /// alongside blindness).</summary>
    public static IReadOnlyList<ColorVisionKind> Deficiencies { get; } =
        new[] { ColorVisionKind.Protanopia, ColorVisionKind.Deuteranopia,
                ColorVisionKind.Tritanopia, ColorVisionKind.Achromatopsia };

    /// <summary>A colour-blind safe palette — the Okabe–Ito set, whose members remain distinct
    /// under every kind of colour blindness (plus black for type).</summary>
    public static IReadOnlyList<string> SafePalette { get; } = new[]
    { "#0072B2", "#E69F00", "#56B4E9", "#D55E00", "#CC79A7", "#F0E442", "#000000" };

    /// <summary>Two colours this close together (normalised sRGB distance, 0 to 1) cannot be told
    /// apart by someone with the kind of vision tested.</summary>
    public const double LookAlikeDifference = 0.08;

    /// <summary>And colours further apart than this are distinct with typical vision — where they
    /// are, the encoding is colour alone and that is what the accessibility report flags.</summary>
    public const double DistinctDifference = 0.15;

    /// <summary>Display names.</summary>
    public static string Describe(ColorVisionKind kind) => kind switch
    {
        ColorVisionKind.Protanopia => "Protanopia (no red)",
        ColorVisionKind.Deuteranopia => "Deuteranopia (no green)",
        ColorVisionKind.Tritanopia => "Tritanopia (no blue)",
        ColorVisionKind.Achromatopsia => "Achromatopsia (no colour)",
        _ => "Typical vision",
    };

    /// <summary>
    /// Row-major 3x3 matrices applied to linear RGB: output channel k is m[3k]*R + m[3k+1]*G +
    /// m[3k+2]*B. The default is the identity, so Normal and any unlisted kind leave a colour
    /// unchanged.
    /// </summary>
    public static double[] Matrix(ColorVisionKind kind) => kind switch
    {
        ColorVisionKind.Protanopia => new[] { 0.152286, 1.052583, -0.204868, 0.114503, 0.786281, 0.099216, -0.003882, -0.048116, 1.051998 },
        ColorVisionKind.Deuteranopia => new[] { 0.367322, 0.860646, -0.227968, 0.280085, 0.672501, 0.047413, -0.011820, 0.042940, 0.968881 },
        ColorVisionKind.Tritanopia => new[] { 1.255528, -0.076749, -0.178779, -0.078411, 0.930809, 0.147602, 0.004733, 0.691367, 0.303900 },
        // Complete colour blindness: luminance, colour carries nothing.
        ColorVisionKind.Achromatopsia => new[] { 0.2126, 0.7152, 0.0722, 0.2126, 0.7152, 0.0722, 0.2126, 0.7152, 0.0722 },
        _ => new[] { 1.0, 0, 0, 0, 1.0, 0, 0, 0, 1.0 },
    };

    /// <summary>
    /// Lookup of the sRGB decoding curve for every 8-bit value, built once, so a byte indexes
    /// straight into linear light.
    /// </summary>
    private static readonly double[] s_toLinear = Enumerable.Range(0, 256).Select(i =>
    {
        var x = i / 255.0;
        // Piecewise sRGB curve: a linear segment near black, then the 2.4 power. For example 128
        // gives about 0.216 linear.
        return x <= 0.04045 ? x / 12.92 : System.Math.Pow((x + 0.055) / 1.055, 2.4);
    }).ToArray();

    private static byte ToSrgb(double linear)
    {
        // Matrix rows can sum past 1 or carry negative weights, so results outside 0 to 1 are
        // clamped before encoding.
        linear = System.Math.Clamp(linear, 0, 1);
        var x = linear <= 0.0031308 ? linear * 12.92 : 1.055 * System.Math.Pow(linear, 1 / 2.4) - 0.055;
        return (byte)System.Math.Round(System.Math.Clamp(x, 0, 1) * 255);
    }

    /// <summary>The transform in linear light, where colour confusion is defined.</summary>
    public static (byte R, byte G, byte B) Simulate(ColorVisionKind kind, byte r, byte g, byte b)
    {
        // Normal returns the input untouched, avoiding a round trip through linear light and back.
        if (kind == ColorVisionKind.Normal) return (r, g, b);
        var m = Matrix(kind);
        var lr = s_toLinear[r]; var lg = s_toLinear[g]; var lb = s_toLinear[b];
        return (ToSrgb(m[0] * lr + m[1] * lg + m[2] * lb),
                ToSrgb(m[3] * lr + m[4] * lg + m[5] * lb),
                ToSrgb(m[6] * lr + m[7] * lg + m[8] * lb));
    }

    /// <summary>A BGRA buffer under a kind of vision (same format as the renderer's output),
    /// for the player and for showing the same page to everyone.</summary>
    public static void SimulateBgra(ColorVisionKind kind, byte[] pixels, bool premultiplied)
    {
        if (kind == ColorVisionKind.Normal) return;
        // A page has far fewer colours than pixels: simulate each once.
        var cache = new Dictionary<int, int>();
        // Steps one BGRA pixel at a time; a trailing partial pixel (length not a multiple of 4) is
        // left as it is.
        for (var i = 0; i + 3 < pixels.Length; i += 4)
        {
            var a = pixels[i + 3];
            // Fully transparent pixels carry no visible colour and are skipped.
            if (a == 0) continue;
            var b = pixels[i]; var g = pixels[i + 1]; var r = pixels[i + 2];
            if (premultiplied && a < 255)
            {
                // Premultiplied channels are divided back out before simulating, since the matrix
                // applies to straight colour. The Min guards against channels larger than alpha.
                r = (byte)System.Math.Min(255, r * 255 / a); g = (byte)System.Math.Min(255, g * 255 / a); b = (byte)System.Math.Min(255, b * 255 / a);
            }
            // Packs straight RGB into 24 bits as the cache key; alpha is excluded, so the same
            // colour at different alphas shares one entry.
            var key = (r << 16) | (g << 8) | b;
            if (!cache.TryGetValue(key, out var simulated))
            {
                var s = Simulate(kind, r, g, b);
                simulated = (s.R << 16) | (s.G << 8) | s.B;
                cache[key] = simulated;
            }
            var rr = (simulated >> 16) & 0xFF; var sg = (simulated >> 8) & 0xFF; var sb = simulated & 0xFF;
            if (premultiplied && a < 255)
            {
                // Reapplies alpha so the buffer stays premultiplied, e.g. 200 at alpha 128 becomes
                // 100.
                rr = rr * a / 255; sg = sg * a / 255; sb = sb * a / 255;
            }
            pixels[i] = (byte)sb; pixels[i + 1] = (byte)sg; pixels[i + 2] = (byte)rr;
        }
    }

    /// <summary>The smallest normalised sRGB distance between any two of these colours, with each
    /// of them as the given kind of vision sees it.</summary>
    public static double MinimumDifference(ColorVisionKind kind, IReadOnlyList<(byte R, byte G, byte B)> colors)
    {
        var simulated = colors.Select(c => Simulate(kind, c.R, c.G, c.B)).ToList();
        var min = double.MaxValue;
        for (var i = 0; i < simulated.Count; i++)
            for (var j = i + 1; j < simulated.Count; j++)
            {
                // A rough Euclidean distance in sRGB — the sizing the report uses, not a perceptual
                // claim beyond that.
                var dr = simulated[i].R - simulated[j].R;
                var dg = simulated[i].G - simulated[j].G;
                var db = simulated[i].B - simulated[j].B;
                // Divides by the black-to-white distance, 255·√3, so the result runs from 0 for
                // identical colours to 1 for black against white.
                min = System.Math.Min(min, System.Math.Sqrt(dr * dr + dg * dg + db * db) / (255 * System.Math.Sqrt(3)));
            }
        // With fewer than two colours nothing can be confused, so the result is 1, the largest
        // distance.
        return simulated.Count < 2 ? 1 : min;
    }

    /// <summary>Whether these two colours collapse into one under a kind of colour blindness, and
    /// which one.</summary>
    public static ColorVisionKind? ConfusedBy((byte R, byte G, byte B) a, (byte R, byte G, byte B) b)
    {
        // Pairs that already look alike with typical vision are not reported as colour-only
        // confusions.
        if (MinimumDifference(ColorVisionKind.Normal, new[] { a, b }) < DistinctDifference) return null;
        // Achromatopsia is skipped and deficiencies are tried in list order, so the first kind
        // that merges the pair is the one returned.
        foreach (var kind in Deficiencies)
            if (kind != ColorVisionKind.Achromatopsia &&
                MinimumDifference(kind, new[] { a, b }) < LookAlikeDifference)
                return kind;
        return null;
    }
}
