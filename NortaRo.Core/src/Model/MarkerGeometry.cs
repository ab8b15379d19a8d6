using NortaRo.Core.Shapes;

namespace NortaRo.Core.Model;

/// <summary>
/// Label geometry for a host slide. <see cref="MarkerObject"/>'s <see cref="ShapeObject.Freeform"/>
/// outline is not used here: that path is custom marker vector art, and btn-marker.js only
/// reads LabelX/Y/Width/Height for the dot-to-label leader pointer.
/// </summary>
public static class MarkerGeometry
{
    /// <summary>
    /// Position is used as stored; only the size is clamped, the same as in Place.
    /// </summary>
    public static (double X, double Y, double W, double H) Label(IMarkerContent m)
        => (m.LabelX, m.LabelY, MarkerDefaults.ClampSide(m.LabelWidth), MarkerDefaults.ClampSide(m.LabelHeight));

    public static PointD[]? Pointer(IMarkerContent m, double radius)
    {
        var (x, y, w, h) = Label(m);
        return Pointer(x, y, w, h, radius);
    }

    /// <summary>
    /// Two points on the label edge facing the dot, plus a tip just outside the dot. Null when
    /// the dot is inside the label or too close to it.
    /// </summary>
    public static PointD[]? Pointer(double x, double y, double w, double h, double radius)
    {
        // When the dot at the origin lies inside the label there is no edge to point from.
        if (0 >= x && 0 <= x + w && 0 >= y && 0 <= y + h)
            return null;

        // (cx, cy) is the label point nearest the dot.
        var cx = Math.Clamp(0d, x, x + w);
        var cy = Math.Clamp(0d, y, y + h);
        // Under radius + 4 away, the pointer would overlap the dot itself.
        if (Math.Sqrt(cx * cx + cy * cy) <= radius + 4)
            return null;

        // Half-width of the pointer base: 10, or a quarter of the shorter side on small labels.
        var depth = Math.Min(10, Math.Min(w, h) / 4);
        PointD p0, p1;
        // The top or bottom edge is used when the dot is horizontally within the label, or when it
        // lies more above or below than beside it; otherwise a side edge is used.
        if (0 >= x && 0 <= x + w || (!(0 >= y && 0 <= y + h) && Math.Abs(cy) >= Math.Abs(cx)))
        {
            // The base is kept 4 plus depth inside the corners, so it never wraps round a corner.
            var along = Math.Clamp(cx, x + depth + 4, x + w - depth - 4);
            p0 = new(along - depth, cy);
            p1 = new(along + depth, cy);
        }
        else
        {
            var along = Math.Clamp(cy, y + depth + 4, y + h - depth - 4);
            p0 = new(cx, along - depth);
            p1 = new(cx, along + depth);
        }

        var tipX = (p0.X + p1.X) / 2;
        var tipY = (p0.Y + p1.Y) / 2;
        var len = Math.Sqrt(tipX * tipX + tipY * tipY);
        // The tip is scaled to lie radius + 2 from the centre; a base at the origin gives a tip at
        // 0.
        var tipScale = len < 1e-6 ? 0 : (radius + 2) / len;
        return [p0, p1, new(tipX * tipScale, tipY * tipScale)];
    }
}
