using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// Connector arrowhead geometry. Heads are 2-D shapes drawn on top of a
/// connector's line path, sized off the line width so every pen gets the
/// same proportional head.
/// </summary>
public static class Arrowheads
{
    /// <summary>The head length along the line for a connector stroked at
    /// <paramref name="strokeWidth"/> — floored so a hairline connector's
    /// head stays a visible mark.</summary>
    public static double Size(double strokeWidth) => Math.Max(9, strokeWidth * 4);

    /// <summary>
    /// The head of one kind at a line end: <paramref name="tip"/> is the end
    /// point, <paramref name="dirX"/>/<paramref name="dirY"/> a unit vector
    /// pointing <b>along</b> the line <b>into</b> the tip — so the head grows
    /// back from the tip. Returns <c>null</c> for
    /// <see cref="ArrowheadKind.None"/>.
    /// </summary>
    public static ShapePath? Build(ArrowheadKind kind, PointD tip,
        double dirX, double dirY, double strokeWidth)
    {
        if (kind == ArrowheadKind.None) return null;
        // For example, a stroke width of 1 gives a length of max(9, 4) = 9, and a stroke width of
        // 3 gives 12.
        double len = Size(strokeWidth);
        double width = len * 0.45;            // half the head's base width
        // This is the left-hand normal of the direction; ±width spreads the base symmetrically, so
        // its sign doesn't matter.
        double nx = -dirY, ny = dirX;          // the head's lateral axis

        PointD Back(double backLen, double side) => new(
            tip.X - dirX * backLen + nx * side,
            tip.Y - dirY * backLen + ny * side);

        var b = new PathBuilder();
        switch (kind)
        {
            case ArrowheadKind.Triangle:
                b.Polygon((tip.X, tip.Y), (Back(len, width).X, Back(len, width).Y),
                          (Back(len, -width).X, Back(len, -width).Y));
                return b.Build();
            case ArrowheadKind.Open:            // V chevron — an unclosed stroke
                b.M(Back(len, width).X, Back(len, width).Y)
                 .L(tip.X, tip.Y)
                 .L(Back(len, -width).X, Back(len, -width).Y);
                // Build(false) leaves the chevron open, so it is stroked only and not closed into
                // a triangle.
                return b.Build(false);
            case ArrowheadKind.Diamond:
                // A closed rhombus from the tip back one head length.
                b.Polygon((tip.X, tip.Y),
                          (Back(len / 2, width).X, Back(len / 2, width).Y),
                          (Back(len, 0).X, Back(len, 0).Y),
                          (Back(len / 2, -width).X, Back(len / 2, -width).Y));
                return b.Build();
            case ArrowheadKind.Oval:
            // Any kind not listed falls back to the circle.
            default:
                var c = Back(len / 2, 0);
                // Radius is 0.4·len, centred half a head back, so the circle stays inside the head
                // length.
                b.Ellipse(c.X, c.Y, len / 2 * 0.8, len / 2 * 0.8);
                return b.Build();
        }
    }

    /// <summary>
    /// The heading a connector arrives/leaves — the unit tangent of its
    /// routed path at one end. Reads the outermost two distinct points of
    /// the first subpath; a degenerate path falls back to pointing straight
    /// along +X.
    /// </summary>
    public static (double X, double Y) Tangent(ShapePath path, bool atStart)
    {
        PointD a, b;
        var pts = new List<PointD>();
        PointD cursor = default;
        foreach (var cmd in path.Commands)
        {
            // Only the first subpath is read: a second M ends the walk.
            if (cmd.Op == 'Z') continue;
            if (cmd.Op == 'M') { if (pts.Count > 0) break; cursor = cmd.Points[0]; pts.Add(cursor); continue; }
            // Every control point of a curve is counted as well, so the tangent follows the
            // control polygon, not the curve's true derivative.
            pts.AddRange(cmd.Points);
        }
        // With fewer than two points there is no direction, so +X is returned.
        if (pts.Count < 2) return (1, 0);
        // The outermost two points, walking inward past any zero-length gap
        // (collapsed duplicate points).
        if (atStart)
        {
            a = pts[0];
            b = pts.Skip(1).FirstOrDefault(p => Dist(p, a) > 1e-6, pts[^1]);
        }
        else
        {
            b = pts[^1];
            a = pts.AsEnumerable().Reverse().Skip(1).FirstOrDefault(p => Dist(p, b) > 1e-6, pts[0]);
        }
        double len = Dist(a, b);
        if (len < 1e-9) return (1, 0);
        double ux = (b.X - a.X) / len, uy = (b.Y - a.Y) / len;
        // At the start the vector is reversed so it points into the start tip, as Build expects.
        return atStart ? (-ux, -uy) : (ux, uy);
    }

    private static double Dist(PointD a, PointD b)
    {
        double dx = a.X - b.X, dy = a.Y - b.Y; return Math.Sqrt(dx * dx + dy * dy);
    }
}
