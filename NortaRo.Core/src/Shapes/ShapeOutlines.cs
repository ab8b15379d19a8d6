using NortaRo.Core.Model;
using NortaRo.Core.Shapes.Icons;

namespace NortaRo.Core.Shapes;

/// <summary>
/// Resolves the closed outline of a shape, scaled to its box: a
/// <see cref="ShapeKind.Freeform"/> uses its own outline, an icon the outline
/// of its vector, and every other shape its library geometry.
/// </summary>
public static class ShapeOutlines
{
    /// <summary>The box-space outline of <paramref name="s"/> at the given bounds.</summary>
    public static ShapePath Of(ShapeObject s, double width, double height) =>
        s.Shape == ShapeKind.Freeform && s.Freeform is {} f
            ? FreeformShapeGeometry.Build(f, width, height)
            : s.Shape == ShapeKind.Icon
                ? IconOutline.Build(IconOutline.Resolve(s.IconId), width, height)
                : ShapeLibrary.Get(s.Shape).Build(width, height, s.Adjust);
}
