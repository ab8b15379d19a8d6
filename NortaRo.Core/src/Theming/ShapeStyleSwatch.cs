using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>One preset of the Styles group: palette tokens (`@`-prefixed ones resolve through
/// the active theme) plus literal preview colours for the swatch chip itself.</summary>
public sealed record ShapeStyleSwatch(
    string Id, string Name, string Group,
    string? Fill, string? Stroke, double StrokeWidth, StrokeDash Dash,
    string? TextColor, double ShadowBlur, double ShadowDistance, double ShadowOpacity,
    string PreviewFill, string PreviewStroke, string PreviewText)
{
    /// <summary>
    /// Blur or offset on its own counts as a shadow. Opacity is not checked, so a zero-opacity
    /// shadow with blur still reports true.
    /// </summary>
    public bool HasShadow => ShadowBlur > 0 || ShadowDistance > 0;
    /// <summary>
    /// A null stroke or a width of zero or less means the swatch has no outline, whatever its dash
    /// style.
    /// </summary>
    public bool HasOutline => Stroke != null && StrokeWidth > 0;
}
