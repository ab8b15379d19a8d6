using System.Globalization;
namespace NortaRo.Core.Model;

/// <summary>
/// Shared effect math — the same numbers drive every renderer, so the preview and the export match.
/// </summary>
public static class EffectMetrics
{
    /// <summary>sigma = radius / 3 — the Gaussian-blur deviation both renderers apply.</summary>
    public const double SigmaPerRadius = 1.0 / 3.0;
    public const double GlowOpacity = 0.9;
    public const double ReflectionGap = 2;
    public const double ReflectionOpacity = 0.35;
    public const double ReflectionFadeEnd = 0.45;

    /// <summary>How far the shadow source is blurred.</summary>
    public static double ShadowBlurRadius(double blur) => Math.Max(0, blur);

    /// <summary>
    /// Blur 9 gives sigma 3; a negative blur gives 0.
    /// </summary>
    public static double ShadowSigma(double blur) => ShadowBlurRadius(blur) * SigmaPerRadius;

    /// <summary>Offset from angle°+distance in y-down space.</summary>
    public static (double Dx, double Dy) ShadowOffset(double distance, double angleDegrees)
    {
        // Angles are measured clockwise from +x because y points down: 90° and distance 6 give (0,
        // 6), straight below.
        var rad = angleDegrees * Math.PI / 180.0;
        return (Math.Cos(rad) * distance, Math.Sin(rad) * distance);
    }

    /// <summary>
    /// Glow size is doubled into a blur radius: size 8 gives radius 16 and sigma 16/3 ≈ 5.33.
    /// </summary>
    public static double GlowBlurRadius(double size) => Math.Max(0, size) * 2.0;

    public static double GlowSigma(double size) => GlowBlurRadius(size) * SigmaPerRadius;

    /// <summary>Clamps the soft-edge width to half the shape's smallest dimension.</summary>
    public static double SoftEdgeSize(double size, double width, double height)
        => size <= 0 ? 0 : (width > 0 && height > 0 ? Math.Min(size, Math.Min(width, height) / 2.0) : size);

    /// <summary>
    /// Edge alpha at a depth <paramref name="distance"/> inside a shape with soft-edge width
    /// <paramref name="edge"/>: a Gaussian falloff (σ = edge/3) centred halfway into the edge.
    /// </summary>
    public static double SoftEdgeAlpha(double distance, double edge)
    {
        // A zero or negative edge means fully opaque everywhere, which also avoids dividing by a
        // zero sigma below.
        if (edge <= 0) return 1;
        var sigma = edge * SigmaPerRadius;
        // At depth edge/2 the result is exactly 0.5; with edge 6 (sigma 2), depth 0 gives about
        // 0.07 and depth 6 about 0.93.
        return Math.Clamp(0.5 * (1 + Erf((distance - edge / 2) / (sigma * Math.Sqrt(2)))), 0, 1);
    }

    /// <summary>
    /// The SVG filter that renders the soft-edge ring: its id, the inset (half the edge width)
    /// and the blur deviation.
    /// </summary>
    public static (string Id, double Inset, double Sigma) SoftEdgeFilter(double edge)
    {
        // Rounded to three decimals first so edges that print the same share one filter id.
        var e = R3(edge);
        // Dots become underscores for the id: edge 2.5 gives "cf-soft-2_5", inset 1.25 and sigma
        // 0.833.
        return ("cf-soft-" + Num(e).Replace('.', '_'), R3(e / 2.0), R3(e * SigmaPerRadius));
    }

    /// <summary>
    /// Error-function approximation (Abramowitz–Stegun 7.1.26, |error| ≤ 1.5e-7) for the soft-edge
    /// coverage model.
    /// </summary>
    public static double Erf(double x)
    {
        // Erf is odd, so the approximation runs on |x| and the sign is restored at the end;
        // Sign(0) makes Erf(0) return 0.
        var sign = Math.Sign(x);
        x = Math.Abs(x);
        var t = 1.0 / (1.0 + 0.3275911 * x);
        var y = 1.0 - ((((1.061405429 * t - 1.453152027) * t + 1.421413741) * t - 0.284496736) * t + 0.254829592)
            * t * Math.Exp(-x * x);
        return sign * y;
    }

    /// <summary>
    /// Rounds halves upward: 1.2345 becomes 1.235 and -1.2345 becomes -1.234.
    /// </summary>
    private static double R3(double v) => Math.Floor(v * 1000 + 0.5) / 1000;
    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator whatever the machine locale.
    /// </summary>
    private static string Num(double v) => R3(v).ToString(CultureInfo.InvariantCulture);
}
