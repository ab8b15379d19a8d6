/*
 * Converts 8-bit RGB colors to and from HSV and HSL, shades them toward white or black, blends a
 * translucent color over a solid background, and computes WCAG luminance and contrast ratio. ToHsv
 * and ToHsl share the private Hue helper, FromHsl reduces to FromHsv, and To8 rounds and clamps
 * every channel FromHsv produces. Every method is static and keeps no state.
 */
namespace NortaRo.Core.Model;

/// <summary>
/// Pure sRGB arithmetic behind the palette rules: HSV and HSL conversion,
/// shading, and the WCAG contrast figures. Channels are 0..255;
/// hue is in degrees 0..360; saturation and value are 0..1.
/// </summary>
public static class ColorMath
{
    /// <summary>Shade amounts: positive towards white, negative towards black.</summary>
    public static readonly double[] ShadeRamp = { 0.80, 0.60, 0.40, -0.25, -0.50 };

    public static (double H, double S, double V) ToHsv(byte r, byte g, byte b)
    {
        double R = r / 255.0, G = g / 255.0, B = b / 255.0;
        double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
        double d = max - min;
        // Saturation is d/max, forced to 0 for black to avoid dividing by zero; orange (255,128,0)
        // gives hue about 30, S 1, V 1.
        return (Hue(R, G, B, max, d), max <= 0 ? 0 : d / max, max);
    }

    public static (byte R, byte G, byte B) FromHsv(double h, double s, double v)
    {
        // Wraps any hue, including negatives, into 0..360: -30 becomes 330.
        h = (h % 360 + 360) % 360;
        s = Math.Clamp(s, 0, 1);
        v = Math.Clamp(v, 0, 1);
        double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
        // (int)(h/60) picks the 60-degree sector; c is the largest channel, x the middle one and m
        // the lift added back, so h 30, s 1, v 1 gives (1, 0.5, 0) and then (255, 128, 0).
        var (r, g, b) = (int)(h / 60) switch
        {
            0 => (c, x, 0.0),
            1 => (x, c, 0.0),
            2 => (0.0, c, x),
            3 => (0.0, x, c),
            4 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };
        return (To8(r + m), To8(g + m), To8(b + m));
    }

    public static (double H, double S, double L) ToHsl(byte r, byte g, byte b)
    {
        double R = r / 255.0, G = g / 255.0, B = b / 255.0;
        double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
        double d = max - min, l = (max + min) / 2;
        double s = d <= 0 ? 0 : d / (1 - Math.Abs(2 * l - 1));
        return (Hue(R, G, B, max, d), s, l);
    }

    public static (byte R, byte G, byte B) FromHsl(double h, double s, double l)
    {
        s = Math.Clamp(s, 0, 1);
        l = Math.Clamp(l, 0, 1);
        double q = l + s * Math.Min(l, 1 - l);
        // Converts HSL to HSV first: value is l + s·min(l, 1-l) and HSV saturation is 2(1 -
        // l/value), with a value of 0 meaning black and saturation 0. For s 1, l 0.5 this gives
        // value 1 and saturation 1.
        return FromHsv(h, q <= 0 ? 0 : 2 * (1 - l / q), q);
    }

    private static double Hue(double r, double g, double b, double max, double d)
    {
        if (d <= 0)
        {
            return 0;
        }
        // The largest channel fixes the sector offset 0, 2 or 4; the red branch's % 6 can stay
        // negative, and the final step shifts such a hue up by 360.
        double hh = max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
        hh *= 60;
        return hh < 0 ? hh + 360 : hh;
    }

    private static byte To8(double v) => (byte)Math.Clamp((int)Math.Round(v * 255), 0, 255);

    /// <summary>Towards white (positive) or black (negative) by linear sRGB interpolation.</summary>
    public static (byte R, byte G, byte B) Shade(byte r, byte g, byte b, double amount)
    {
        // Positive amounts move each channel that fraction of the way to 255, negative ones scale
        // it toward 0: 100 at 0.8 becomes 224, at -0.5 becomes 50.
        byte Mix(byte v) => amount >= 0 ? (byte)Math.Round(v + (255 - v) * amount) : (byte)Math.Round(v * (1 + amount));
        return (Mix(r), Mix(g), Mix(b));
    }

    /// <summary>WCAG relative luminance.</summary>
    public static double Luminance(byte r, byte g, byte b)
    {
        static double Lin(byte v)
        {
            double c = v / 255.0;
            return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Lin(r) + 0.7152 * Lin(g) + 0.0722 * Lin(b);
    }

    /// <summary>(light + 0.05) / (dark + 0.05): 21 black on white, 1 identical.</summary>
    public static double ContrastRatio((byte R, byte G, byte B) a, (byte R, byte G, byte B) b)
    {
        double la = Luminance(a.R, a.G, a.B), lb = Luminance(b.R, b.G, b.B);
        // Taking max and min makes the ratio independent of argument order.
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    /// <summary>A color carrying alpha a (0..255) painted over a solid background.</summary>
    public static (byte R, byte G, byte B) Over(byte r, byte g, byte b, byte a, (byte R, byte G, byte B) bg)
    {
        byte Mix(byte f, byte k) => (byte)Math.Round((f * a + k * (255 - a)) / 255.0);
        return (Mix(r, bg.R), Mix(g, bg.G), Mix(b, bg.B));
    }
}
