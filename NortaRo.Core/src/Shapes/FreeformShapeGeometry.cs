using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>Freeform shape, builds from FreeformOutline; treated as closed.</summary>
internal sealed class FreeformShapeGeometry : IShapeGeometry
{
    public ShapeKind Kind => ShapeKind.Freeform;
    public string DisplayName => "Freeform";
    public ShapeCategory Category => ShapeCategory.Basic;
    public bool IsClosed => true;
    /// <summary>
    /// Freeform shapes expose no adjusts or handles, so Resolve always returns an empty array.
    /// </summary>
    public IReadOnlyList<AdjustDef> Adjusts => Array.Empty<AdjustDef>();
    public IReadOnlyList<HandleDef> Handles => Array.Empty<HandleDef>();
    public double[] Resolve(IReadOnlyList<double> adjust) => Array.Empty<double>();

    public ShapePath Build(double width, double height, IReadOnlyList<double> adjust)
    {
        var w = Math.Max(0.0, width);
        var h = Math.Max(0.0, height);
        // Without an outline the shape falls back to a plain rectangle of the clamped size, still
        // marked closed.
        return new PathBuilder().Rect(0, 0, w, h, false).Build(closed: true);
    }

    /// <summary>Build from a FreeformOutline data: the outline path in its virtual box (FreeformOutline.Width×Height),
    /// scaled to (width,height); always closed.</summary>
    public static ShapePath Build(FreeformOutline outline, double width, double height)
    {
        // An outline width at or below 1e-9 keeps scale 1 instead of dividing by near zero; a
        // negative target width scales to 0. Example: outline width 200, width 50 gives sx 0.25.
        var sx = outline.Width > 1e-9 ? Math.Max(0.0, width) / outline.Width : 1.0;
        var sy = outline.Height > 1e-9 ? Math.Max(0.0, height) / outline.Height : 1.0;
        return PathBuilder.Parse(outline.D, sx, sy).Build(closed: true);
    }
}
