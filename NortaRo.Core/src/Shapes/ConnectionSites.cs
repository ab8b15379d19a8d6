using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// Connection-site geometry — the auto-routed connectors' anchor math.
/// A shape's sites are its four box-edge midpoints:
/// <b>0 = top, 1 = right, 2 = bottom, 3 = left</b> in the shape's own
/// (unrotated, unflipped) geometry; other site numbers wrap around modulo 4.
/// <see cref="Local"/> gives a site's position in that local space;
/// <see cref="ToSlide"/> / <see cref="ToLocal"/> map between local space and
/// the slide (flips, then rotate about the centre, rotation in degrees
/// clockwise in the y-down slide space).
/// </summary>
public static class ConnectionSites
{
    /// <summary>Every shape has the same four sites.</summary>
    public const int Count = 4;

    /// <summary>A site's position in the shape's local box space.</summary>
    public static PointD Local(double width, double height, int site) => ((site % Count + Count) % Count) switch
    {
        0 => new PointD(width / 2, 0),          // top
        1 => new PointD(width, height / 2),     // right
        2 => new PointD(width / 2, height),     // bottom
        _ => new PointD(0, height / 2),         // left
    };

    /// <summary>A site's position on the slide, with the shape's flips and rotation applied.</summary>
    public static PointD OnSlide(SlideObject o, int site) =>
        ToSlide(o, Local(o.Width, o.Height, site));

    /// <summary>A local-space point mapped onto the slide: flip, then
    /// rotate about the box centre, then translate with the box.</summary>
    public static PointD ToSlide(SlideObject o, PointD p)
    {
        // The flips mirror within the box before rotation, matching the order ToLocal undoes in
        // reverse.
        if (o.FlipH) p = new PointD(o.Width - p.X, p.Y);
        if (o.FlipV) p = new PointD(p.X, o.Height - p.Y);
        double cx = o.Width / 2, cy = o.Height / 2;
        // In y-down space, positive degrees rotate clockwise on screen; for example, 90° sends the
        // top site (w/2,0) to the right edge of the unrotated box centre.
        double rad = o.Rotation * Math.PI / 180;
        double dx = p.X - cx, dy = p.Y - cy;
        return new PointD(
            o.X + cx + (dx * Math.Cos(rad) - dy * Math.Sin(rad)),
            o.Y + cy + (dx * Math.Sin(rad) + dy * Math.Cos(rad)));
    }

    /// <summary>A slide point mapped back into <paramref name="o"/>'s local
    /// space — the exact inverse of <see cref="ToSlide"/>.</summary>
    public static PointD ToLocal(SlideObject o, PointD slide)
    {
        double cx = o.Width / 2, cy = o.Height / 2;
        // The inverse rotates by the negated angle first, then un-flips; a flip is its own
        // inverse.
        double rad = -o.Rotation * Math.PI / 180;
        double dx = slide.X - (o.X + cx), dy = slide.Y - (o.Y + cy);
        var p = new PointD(
            cx + (dx * Math.Cos(rad) - dy * Math.Sin(rad)),
            cy + (dx * Math.Sin(rad) + dy * Math.Cos(rad)));
        if (o.FlipH) p = new PointD(o.Width - p.X, p.Y);
        if (o.FlipV) p = new PointD(p.X, o.Height - p.Y);
        return p;
    }

    /// <summary>
    /// The site of <paramref name="o"/> nearest a slide-space point, if any
    /// lies within <paramref name="radius"/> of it — the shape-side drop
    /// target of a landed connector.
    /// </summary>
    public static int? Nearest(SlideObject o, PointD slidePoint, double radius)
    {
        int? best = null;
        // Starting at radius means a site counts only when d ≤ radius; ties keep the later site,
        // because the comparison is ≤.
        double bestDist = radius;
        for (int s = 0; s < Count; s++)
        {
            var site = OnSlide(o, s);
            double d = Math.Sqrt(Math.Pow(site.X - slidePoint.X, 2) + Math.Pow(site.Y - slidePoint.Y, 2));
            if (d <= bestDist) { bestDist = d; best = s; }
        }
        return best;
    }
}
