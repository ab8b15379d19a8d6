using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// A text object whose size tracks the slide's width, and the object's
/// smallest text — which the placement gate refuses to let a layout crush.
/// </summary>
public static class FluidType
{
    /// <summary>What a legacy document's scale multiplies.</summary>
    public const double DefaultReferenceSize = 16d;

    public static bool IsFluid(ResolvedProps p)
        => p.FontMin > 0 || p.FontMax > 0;

    /// <summary>
    /// The largest authored size on the object: the figure legacy scale drew
    /// against, and what <see cref="EffectiveScale"/> holds constant elsewhere.
    /// </summary>
    public static double ReferenceSize(SlideObject o)
    {
        double max = 0;
        if (o.Text != null)
            foreach (var para in o.Text.Paragraphs)
                foreach (var run in para.Runs)
                    max = Math.Max(max, run.FontSize);
        // An object with no text or only zero-sized runs falls back to 16, so the scale ratio
        // never divides by zero.
        return max > 0 ? max : DefaultReferenceSize;
    }

    /// <summary>Floor then cap, ordered: a cap below a floor is no cap.</summary>
    public static (double Min, double Max) Range(ResolvedProps p,
        ResponsiveSettings s)
    {
        // With only one bound set, it serves as both: FontMax 24 alone gives a range of 24 to 24.
        var min = p.FontMin > 0 ? p.FontMin : p.FontMax;
        var max = p.FontMax > 0 ? p.FontMax : p.FontMin;
        // The project minimum lifts the floor, and the cap is raised to match: FontMin 10, FontMax
        // 12, MinFontSize 14 gives 14 to 14.
        min = Math.Max(min, s.MinFontSize);
        max = Math.Max(max, min);
        return (min, max);
    }

    /// <summary>
    /// The desired reference size at a given slide width: full size at or above
    /// the band's top, floored at its bottom, a straight line between.
    ///
    /// The band's span is clamped to at least a pixel so the division stays
    /// out of NaN.
    /// </summary>
    public static double Size(double min, double max, double width,
        ResponsiveSettings s)
    {
        var wMin = s.FluidMinWidth;
        // Example: FluidMinWidth 400, FluidMaxWidth 1200, width 800 gives t 0.5, so a 12 to 20
        // range yields 16.
        var wMax = Math.Max(s.FluidMaxWidth, wMin + 1d);
        var t = Math.Clamp((width - wMin) / (wMax - wMin), 0d, 1d);
        return min + (max - min) * t;
    }

    /// <summary>
    /// Where a fluid reference size lands at a width, or null for a fixed object.
    /// </summary>
    public static double? ReferenceSizeAt(ResolvedProps p, double width,
        ResponsiveSettings s)
    {
        if (!IsFluid(p)) return null;
        var (minSize, maxSize) = Range(p, s);
        return Size(minSize, maxSize, width, s);
    }

    /// <summary>
    /// The multiplier that actually draws a run: the authored ratio carried
    /// onto whatever the fluid band resolved the reference to.
    /// </summary>
    public static double EffectiveScale(SlideObject o, ResolvedProps p,
        double width, ResponsiveSettings s)
    {
        var size = ReferenceSizeAt(p, width, s);
        if (size == null) return p.FontScale;
        // Example: FontScale 1, band size 18, largest run 24 gives 0.75, so a 12px run draws at 9.
        return p.FontScale * size.Value / ReferenceSize(o);
    }

    /// <summary>
    /// The smallest non-empty run's drawn size on the object at a width, or null
    /// when the object has no text.
    /// </summary>
    public static double? SmallestRunSizeAt(SlideObject o, ResolvedProps p,
        double width, ResponsiveSettings s)
    {
        if (o.Text is not { } text) return null;
        double? smallest = null;
        var scale = EffectiveScale(o, p, width, s);
        foreach (var para in text.Paragraphs)
            foreach (var run in para.Runs)
            {
                // Empty runs are skipped so a blank run cannot report a smaller size than any
                // visible text.
                if (run.Text.Length == 0) continue;
                smallest = Math.Min(smallest ?? double.MaxValue,
                    run.FontSize * scale);
            }
        // Null also when the object has text but every run is empty.
        return smallest;
    }
}
