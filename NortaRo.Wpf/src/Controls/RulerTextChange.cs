/*
 * Immutable records hold text ruler marker positions and tabs, and pair a ruler part with those
 * markers and a final flag.
 */
namespace NortaRo.Wpf.Controls;

public sealed record RulerTextMarkers(double TextLeft, double TextRight,
    double FirstLine, double Body, double TabOffset,
    IReadOnlyList<Core.Model.TabStop> Tabs, bool IndentsTogether = false)
{
    /// <summary>
    /// Clamped at zero, so TextLeft 10 and TextRight 4 give a width of 0 rather than -6.
    /// </summary>
    public double Width => Math.Max(0, TextRight - TextLeft);
}

public sealed record RulerTextChange(RulerTextPart Part,
    RulerTextMarkers Markers, bool Final);
