using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Cropping a picture to a shape: which shapes can frame a picture, and the outline a picture's
/// <see cref="ImageObject.MaskShape"/> cuts at a given size.
/// </summary>
public static class PictureMask
{
    /// <summary>The shapes the Crop to Shape gallery offers, in gallery order.</summary>
    public static IReadOnlyList<ShapeKind> Menu { get; } = new[]
    {
        ShapeKind.Rectangle, ShapeKind.RoundedRectangle, ShapeKind.Ellipse, ShapeKind.Triangle,
        ShapeKind.RightTriangle, ShapeKind.Diamond, ShapeKind.Parallelogram, ShapeKind.Trapezoid,
        ShapeKind.Pentagon, ShapeKind.Hexagon, ShapeKind.Octagon, ShapeKind.Heart, ShapeKind.Cloud,
        ShapeKind.Star4, ShapeKind.Star5, ShapeKind.Star6, ShapeKind.Star8, ShapeKind.Teardrop,
        ShapeKind.Chevron, ShapeKind.HomePlate,
    }.Where(Supports).ToList();

    /// <summary>
    /// True for a closed gallery shape: one whose outline is a single filled area. Lines,
    /// connectors, icons and freeform outlines do not frame a picture.
    /// </summary>
    public static bool Supports(ShapeKind kind)
    {
        if (kind is ShapeKind.Icon or ShapeKind.Freeform or ShapeKind.Line
            or ShapeKind.StraightConnector or ShapeKind.ElbowConnector or ShapeKind.CurvedConnector)
            return false;
        return ShapeLibrary.All.FirstOrDefault(g => g.Kind == kind) is { IsClosed: true };
    }

    /// <summary>The shape's name as the gallery shows it.</summary>
    public static string Name(ShapeKind kind) =>
        ShapeLibrary.All.FirstOrDefault(g => g.Kind == kind)?.DisplayName ?? kind.ToString();

    /// <summary>The outline <paramref name="image"/>'s mask cuts at the given size, or null when it has none.</summary>
    public static ShapePath? Outline(ImageObject image, double width, double height)
    {
        ArgumentNullException.ThrowIfNull(image);
        if (image.MaskShape is not { } kind || !Supports(kind)) return null;
        return ShapeLibrary.Get(kind).Build(width, height, image.MaskAdjust ?? Array.Empty<double>());
    }
}
