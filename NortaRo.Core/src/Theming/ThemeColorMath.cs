using System;
using System.Collections.Generic;
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>A concrete color — what contrast, derivation and transforms
/// compute over.</summary>
public readonly record struct Rgba(byte R, byte G, byte B, byte A = 255)
{
    public static bool TryParse(string value, out Rgba color)
    {
        color = default;
        if (!ColorValue.TryParse(value, out var r, out var g, out var b, out var a))
            return false;
        color = new(r, g, b, a);
        return true;
    }

    public static Rgba Parse(string value) =>
        TryParse(value, out var c) ? c : throw new FormatException($"'{value}' is not a concrete color.");

    /// <summary>Hex form, as formatted by the color value model.</summary>
    public string ToHex() => ColorValue.Format(R, G, B, A);

    /// <summary>CSS form: hex when opaque, "rgba(r, g, b, 0.5)" with alpha.</summary>
    public string ToCss() => A == 255
        ? ToHex()
        : FormattableString.Invariant($"rgba({R}, {G}, {B}, {Math.Round(A / 255d, 3)})");

    /// <summary>The color channels with alpha dropped.</summary>
    public (byte R, byte G, byte B) Opaque => (R, G, B);

    public override string ToString() => ToHex();
}

/// <summary>A stored color transform: its kind and its value in percent.</summary>
public readonly record struct ColorTransform(TransformKind Kind, double Value)
{
    public override string ToString() => Kind switch
    {
        TransformKind.LumMod => $"lumMod({Num(Value)})",
        TransformKind.LumOff => $"lumOff({Num(Value)})",
        TransformKind.SatMod => $"satMod({Num(Value)})",
        TransformKind.Tint => $"tint({Num(Value)})",
        TransformKind.Shade => $"shade({Num(Value)})",
        TransformKind.Alpha when Value is >= 10 and <= 90 && Value % 10 == 0 => "a" + Num(Value),
        TransformKind.Alpha => $"alpha({Num(Value)})",
        TransformKind.Lighter => "lighter" + Num(Value),
        _ => "darker" + Num(Value),
    };

    // up to four decimals, culture-invariant
    internal static string Num(double v) => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>Theme color math: transform application, mixing, WCAG contrast
/// and contrast-driven color choices.</summary>
public static class ThemeColorMath
{
    /// <summary>Apply one stored transform: lum*/sat* in HSL space, tint and
    /// shade as mixes with white and black, alpha as a percentage of the
    /// current alpha.</summary>
    public static Rgba Apply(Rgba c, ColorTransform t) => t.Kind switch
    {
        TransformKind.LumMod => LumMod(c, t.Value),
        TransformKind.LumOff => LumOff(c, t.Value),
        TransformKind.SatMod => SatMod(c, t.Value),
        TransformKind.Tint => Tint(c, t.Value),
        TransformKind.Shade => Shade(c, t.Value),
        TransformKind.Alpha => WithAlphaPercent(c, t.Value),
        TransformKind.Lighter => LumOff(LumMod(c, 1 - t.Value / 100d), t.Value / 100d),
        _ => LumMod(c, 1 - t.Value / 100d),
    };

    public static Rgba Apply(Rgba c, IEnumerable<ColorTransform> transforms)
    {
        foreach (var t in transforms) c = Apply(c, t);
        return c;
    }

    /// <summary>
    /// Rounds half away from zero and clamps to 0..255, so 127.5 becomes 128 and -3 becomes 0.
    /// </summary>
    private static byte B(double v) => (byte)Math.Clamp((int)Math.Round(v, MidpointRounding.AwayFromZero), 0, 255);

    public static Rgba LumMod(Rgba c, double factor)
    {
        // A factor of 1 skips the HSL round trip so the color comes back exactly as given.
        if (factor == 1) return c;
        var (h, s, l) = ColorMath.ToHsl(c.R, c.G, c.B);
        var (r, g, b) = ColorMath.FromHsl(h, s, Math.Clamp(l * factor, 0, 1));
        return new(r, g, b, c.A);
    }

    public static Rgba LumOff(Rgba c, double offset)
    {
        // A zero offset returns the input untouched, avoiding HSL rounding drift.
        if (offset == 0) return c;
        var (h, s, l) = ColorMath.ToHsl(c.R, c.G, c.B);
        var (r, g, b) = ColorMath.FromHsl(h, s, Math.Clamp(l + offset, 0, 1));
        return new(r, g, b, c.A);
    }

    public static Rgba SatMod(Rgba c, double factor)
    {
        if (factor == 1) return c;
        var (h, s, l) = ColorMath.ToHsl(c.R, c.G, c.B);
        var (r, g, b) = ColorMath.FromHsl(h, Math.Clamp(s * factor, 0, 1), l);
        return new(r, g, b, c.A);
    }

    /// <summary>Mix with white, keepPercent of the color kept.</summary>
    public static Rgba Tint(Rgba c, double keepPercent) =>
        Mix(c, new(255, 255, 255, c.A), 1 - Math.Clamp(keepPercent, 0, 100) / 100);

    /// <summary>Mix with black, keepPercent of the color kept.</summary>
    public static Rgba Shade(Rgba c, double keepPercent) =>
        Mix(c, new(0, 0, 0, c.A), 1 - Math.Clamp(keepPercent, 0, 100) / 100);

    /// <summary>
    /// Scales the existing alpha: A 200 at 50 percent gives 100, not 127.
    /// </summary>
    public static Rgba WithAlphaPercent(Rgba c, double percent) =>
        c with { A = B(c.A * Math.Clamp(percent, 0, 100) / 100) };

    public static Rgba Mix(Rgba a, Rgba b, double t)
    {
        // t outside 0..1 is clamped, so mixing never overshoots either color. Alpha is always
        // taken from a.
        t = Math.Clamp(t, 0, 1);
        return new(B(a.R + (b.R - a.R) * t), B(a.G + (b.G - a.G) * t),
            B(a.B + (b.B - a.B) * t), a.A);
    }

    /// <summary>WCAG contrast ratio of a possibly translucent fg over a bg — a
    /// translucent fg is first composited over the bg.</summary>
    public static double Contrast(Rgba fg, Rgba bg) =>
        ColorMath.ContrastRatio(fg.A == 255 ? fg.Opaque : ColorMath.Over(fg.R, fg.G, fg.B, fg.A, bg.Opaque), bg.Opaque);

    /// <summary>On-color: the first candidate that clears minRatio against the
    /// fill, else whichever of white or black contrasts more.</summary>
    public static Rgba On(Rgba fill, IEnumerable<Rgba>? candidates = null, double minRatio = 4.5)
    {
        // Both fallbacks are opaque whatever the fill's alpha.
        Rgba white = new(255, 255, 255), black = new(0, 0, 0);
        // Candidates are tried in order; the first that clears wins even if a later one contrasts
        // more.
        if (candidates != null)
            foreach (var c in candidates)
                if (Contrast(c, fill) >= minRatio) return c;
        // Ties go to white.
        return Contrast(white, fill) >= Contrast(black, fill) ? white : black;
    }

    /// <summary>Adjust fg until it clears minRatio with hue and saturation held:
    /// a stepwise sweep over HSL lightness, lighter on a dark bg and darker on a
    /// light one, settling on the first L that clears; white or black if none
    /// does.</summary>
    public static Rgba EnsureContrast(Rgba fg, Rgba bg, double minRatio)
    {
        // A color that already clears is returned unchanged, keeping its exact channels.
        if (Contrast(fg, bg) >= minRatio) return fg;
        var (h, s, l) = ColorMath.ToHsl(fg.R, fg.G, fg.B);
        // Whichever of white or black contrasts more with bg decides the sweep direction; bg
        // alpha is not considered.
        var towardDark = Contrast(new Rgba(255, 255, 255), bg) >= Contrast(new Rgba(0, 0, 0), bg);
        // single-percent steps, so the first clearing L is the nearest one
        for (var step = 1; step <= 100; step++)
        {
            // Once L clamps at 0 or 1 the later steps repeat the same candidate, so the loop ends
            // at the fallback.
            var candidateL = Math.Clamp(l + (towardDark ? step : -step) / 100d, 0, 1);
            var (r, g, b) = ColorMath.FromHsl(h, s, candidateL);
            // The candidate keeps fg's alpha, so Contrast composites it over bg just as it would
            // the original.
            var candidate = new Rgba(r, g, b, fg.A);
            if (Contrast(candidate, bg) >= minRatio) return candidate;
        }
        // no lightness cleared: white on a dark bg, black on a light one
        return towardDark ? new Rgba(255, 255, 255, fg.A) : new Rgba(0, 0, 0, fg.A);
    }
}
