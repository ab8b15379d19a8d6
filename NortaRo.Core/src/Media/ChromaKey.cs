namespace NortaRo.Core.Media;

/// <summary>Chroma-key (green-screen) matting math.</summary>
public static class ChromaKey
{
    /// <summary>Default key tolerance, 0..100 (how far the key's chroma may stray and still key).</summary>
    public const double DefaultTolerance = 20;
    /// <summary>Default key softness, 0..100 (the feathering band beyond the tolerance).</summary>
    public const double DefaultSoftness = 8;
    /// <summary>The green-screen default key color.</summary>
    public const string Green = "#00B140";

    /// <summary>Clamps a tolerance/softness to 0..100.</summary>
    public static double Clamp(double value)
        => double.IsFinite(value) ? Math.Clamp(value, 0, 100) : 0;

    /// <summary>Normalizes <c>#rgb</c> or <c>#rrggbb</c>; null for anything else.</summary>
    public static string? NormalizeColor(string? color)
    {
        if (string.IsNullOrWhiteSpace(color)) return null;
        string hex = color.Trim().TrimStart('#');
        // Short form doubles each digit, so "#0B4" becomes "#00BB44".
        if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
        // TryParse rejects non-hex characters; the parsed value is discarded and only the
        // validated text is kept.
        return hex.Length == 6 && int.TryParse(hex, System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture, out _)
            ? "#" + hex.ToUpperInvariant() : null;
    }

    /// <summary>Parses a normalized key color to bytes; null when it cannot.</summary>
    public static (byte R, byte G, byte B)? Parse(string? color)
    {
        string? n = NormalizeColor(color);
        if (n is null) return null;
        int v = int.Parse(n.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture);
        return ((byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    /// <summary>
    /// Chroma distance 0..100 between a pixel and the key color in the Cb/Cr plane.
    /// </summary>
    public static double Distance(byte r, byte g, byte b, byte kr, byte kg, byte kb)
    {
        // BT.601 chroma coefficients, so the distance ignores brightness and a shadowed green
        // still keys.
        static double Cb(double R, double G, double B) => -0.168736 * R - 0.331264 * G + 0.5 * B;
        static double Cr(double R, double G, double B) => 0.5 * R - 0.418688 * G - 0.081312 * B;
        double dCb = Cb(r, g, b) - Cb(kr, kg, kb);
        double dCr = Cr(r, g, b) - Cr(kr, kg, kb);
        // Scaled so a chroma difference of 255 reads as 100, putting it on the same 0..100 scale
        // as tolerance.
        return Math.Sqrt(dCb * dCb + dCr * dCr) / 255.0 * 100.0;
    }

    /// <summary>Alpha 0 (fully keyed) .. 1 (fully kept) for a pixel, given tolerance and softness
    /// (both 0..100; the feathered band is tolerance..tolerance+softness).</summary>
    public static double Alpha(byte r, byte g, byte b, (byte R, byte G, byte B) key,
        double tolerance, double softness)
    {
        double d = Distance(r, g, b, key.R, key.G, key.B);
        double tol = Clamp(tolerance);
        double toTol = tol + Clamp(softness);
        // Checking tolerance first means zero softness gives a hard edge and never divides by
        // zero.
        if (d <= tol) return 0;
        if (d >= toTol) return 1;
        // Linear feather; e.g. tolerance 20, softness 8, distance 24 gives alpha 0.5.
        return (d - tol) / (toTol - tol);
    }
}
