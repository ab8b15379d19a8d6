namespace NortaRo.Core.Media;

/// <param name="Svg">The SVG markup.</param>
/// <param name="Width">The width of its box, in pixels.</param>
/// <param name="Height">The height of its box, in pixels.</param>
/// <param name="Removed">What was taken out of it.</param>
public sealed record SvgInfo(string Svg, double Width, double Height, System.Collections.Generic.IReadOnlyList<string> Removed);
