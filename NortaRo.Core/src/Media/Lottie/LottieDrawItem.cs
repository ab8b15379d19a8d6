namespace NortaRo.Core.Media.Lottie;

/// <summary>One flattened geometry item ready to be drawn.</summary>
public sealed record LottieDrawItem(
    string PathData,   // SVG path "d"
    string Color,      // "#RRGGBB" (no alpha)
    double Opacity,    // 0..1
    double StrokeWidth, // > 0 → stroke with this width (px); 0 → fill
    bool EvenOdd)      // fill-rule: true → evenodd, false → nonzero
{
    /// <summary>
    /// Only a positive width strokes; zero, and also negative or NaN widths, fall through to a
    /// fill.
    /// </summary>
    public bool IsStroke => StrokeWidth > 0d;
}
