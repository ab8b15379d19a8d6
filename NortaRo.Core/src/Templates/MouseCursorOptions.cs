/*
 * Holds settings for a mouse-cursor animation, with the raw values sanitized into usable ranges.
 */
namespace NortaRo.Core.Templates;

public sealed record MouseCursorOptions(
    MouseCursorStyle Style = MouseCursorStyle.Arrow,
    bool Curved = false,
    bool ClickEffect = true,
    double StartSeconds = 0.5,
    double TravelSeconds = 1.2,
    double Height = 30)
{
    /// <summary>
    /// A non-finite value falls back to its default before clamping; for example, a NaN start gives
    /// 0.5 and a travel of 0.1 gives 0.2.
    /// </summary>
    public double Start => Math.Clamp(double.IsFinite(StartSeconds) ? StartSeconds : 0.5, 0, 60);
    public double Travel => Math.Clamp(double.IsFinite(TravelSeconds) ? TravelSeconds : 1.2, 0.2, 10);
    public double Size => Math.Clamp(double.IsFinite(Height) ? Height : 30, 12, 96);
}
