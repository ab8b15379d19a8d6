using System.Globalization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Where media sits within the part of itself that is SHOWN.
///
/// Stored as a pair of percentages because that is what the web takes:
/// `object-position: 50% 0%` is Top and means it without a number behind it.
/// Percentages survive any resize, which a label answer never will.
/// </summary>
/// <remarks>
/// <see cref="MediaFit.Fill"/> cannot use it at all — nothing is cropped
/// and nothing is letterboxed, so every part of the picture is already on stage.
/// </remarks>
public static class FocalPoint
{
    public const double Centre = 50d;

    /// <summary>
    /// NaN becomes the centre rather than propagating into CSS or placement.
    /// </summary>
    public static double Clamp(double v)
        => double.IsNaN(v) ? Centre : Math.Clamp(v, 0d, 100d);

    public static bool IsCentre(double x, double y)
        => Math.Abs(x - Centre) < 1e-9 && Math.Abs(y - Centre) < 1e-9;

    /// <summary>
    /// For the `object-position` value: a percent pair, clamped, rounded and
    /// formatted invariantly.
    /// </summary>
    public static string Css(double x, double y)
        => string.Create(CultureInfo.InvariantCulture,
            $"{Math.Round(Clamp(x), 2)}% {Math.Round(Clamp(y), 2)}%");

    /// <summary>
    /// Parses back a preset label, or a percent pair written by hand.
    /// Null for any other free text.
    /// </summary>
    public static (double X, double Y)? Parse(string? text)
    {
        foreach (var (label, px, py) in Presets)
            if (string.Equals(label, text?.Trim(), StringComparison.OrdinalIgnoreCase))
                return (px, py);

        // A hand-written pair is comma separated without percent signs, e.g. "25, 75"; values are
        // clamped to 0 to 100.
        var parts = text?.Split(',');
        if (parts is null || parts.Length != 2) return null;
        if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
            || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            return null;
        return (Clamp(x), Clamp(y));
    }

    /// <summary>The label a stored focal point displays as, or null if none.</summary>
    public static string? NameOf(double x, double y)
        => Presets.FirstOrDefault(p =>
            Math.Abs(p.X - x) < 0.5 && Math.Abs(p.Y - y) < 0.5).Label;

    /// <summary>
    /// Where a picture sits inside its frame: the offset that PUTS <paramref name="focusX"/>,
    /// <paramref name="focusY"/> on stage, and the size it is drawn at.
    /// </summary>
    public static (double X, double Y, double W, double H) Place(
        double boxW, double boxH, double mediaW, double mediaH,
        MediaFit fit, double focusX, double focusY)
    {
        // Fill, or media of unknown or zero size, stretches over the whole box.
        if (fit == MediaFit.Fill || mediaW <= 0 || mediaH <= 0)
            return (0, 0, boxW, boxH);

        // Any other fit draws the media at its own size.
        var scale = fit switch
        {
            MediaFit.Contain => Math.Min(boxW / mediaW, boxH / mediaH),
            MediaFit.Cover => Math.Max(boxW / mediaW, boxH / mediaH),
            _ => 1d,
        };
        var w = mediaW * scale;
        var h = mediaH * scale;

        // Cover overhangs on exactly ONE axis, so the overhang is where the focal
        // point decides — by sliding what is drawn, never by letting it leave the frame.
        return ((boxW - w) * Clamp(focusX) / 100d,
                (boxH - h) * Clamp(focusY) / 100d, w, h);
    }

    public static IReadOnlyList<(string Label, double X, double Y)> Presets { get; } =
    [
        ("Top left", 0, 0),   ("Top", 50, 0),     ("Top right", 100, 0),
        ("Left", 0, 50),      ("Centre", 50, 50), ("Right", 100, 50),
        ("Bottom left", 0, 100), ("Bottom", 50, 100), ("Bottom right", 100, 100),
    ];
}
