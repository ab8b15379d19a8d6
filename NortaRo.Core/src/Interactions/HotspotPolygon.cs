using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Builds a hotspot's polygon from the outline it was drawn with: a closed
/// loop of slide-space points collapses into <see cref="HotspotObject.Polygon"/>
/// coordinates normalised to the object's own bounds (0..1, top-left
/// origin), so resizing the hotspot never disturbs the outline.
/// </summary>
public static class HotspotPolygon
{
    /// <summary>Smallest bounding box, in slide pixels, a usable outline may have.</summary>
    public const double MinSize = 4;

    /// <summary>Vertices beyond this are simplified away; keeps stored courses small.</summary>
    public const int MaxPoints = 200;

    /// <summary>
    /// The slide-space bounding box of <paramref name="points"/> and the outline
    /// normalised into it; null when the points are too few or too flat to
    /// form a region.
    /// </summary>
    public static (double X, double Y, double Width, double Height, IReadOnlyList<HotspotPoint> Polygon)? FromSlidePoints(
        IReadOnlyList<(double X, double Y)> points,
        double tolerance = 1.5)
    {
        var pts = new List<(double X, double Y)>();
        foreach (var p in points)
        {
            if (!double.IsFinite(p.X) || !double.IsFinite(p.Y)) continue;
            // Consecutive points closer than 1e-6 in summed x and y distance are duplicates;
            // dropping them keeps a zero-length segment out of the simplification.
            if (pts.Count == 0 || Math.Abs(pts[^1].X - p.X) + Math.Abs(pts[^1].Y - p.Y) > 1e-6) pts.Add(p);
        }
        // The stroke usually comes back closed (first point == last).
        if (pts.Count > 1 && Math.Abs(pts[0].X - pts[^1].X) + Math.Abs(pts[0].Y - pts[^1].Y) < 1e-6)
            pts.RemoveAt(pts.Count - 1);
        // Only outlines with more than three points are simplified, so a triangle is never thinned
        // below the three points a region needs.
        if (pts.Count > 3) pts = Simplify(pts, tolerance);
        while (pts.Count > MaxPoints) pts = Simplify(pts, tolerance *= 2);
        if (pts.Count < 3) return null;

        double minX = pts.Min(p => p.X), minY = pts.Min(p => p.Y);
        double maxX = pts.Max(p => p.X), maxY = pts.Max(p => p.Y);
        double w = maxX - minX, h = maxY - minY;
        // A stroke can span the minimum box and still enclose almost nothing, as a zigzag along a
        // line does; an absolute shoelace area under one square pixel rejects it.
        if (w < MinSize || h < MinSize || Math.Abs(Area(pts)) < 1)
            return null;

        // Four decimals hold the normalised outline to a ten-thousandth of the box, for example x
        // 130 in a box from 100 of width 200 becomes 0.15.
        var polygon = pts.Select(p => new HotspotPoint(
            Math.Round((p.X - minX) / w, 4), Math.Round((p.Y - minY) / h, 4))).ToList();
        return (Math.Round(minX, 1), Math.Round(minY, 1), Math.Round(w, 1), Math.Round(h, 1), polygon);
    }

    /// <summary>
    /// A new, sized hotspot for the outline, or null for a degenerate one. The
    /// object is not attached to any slide: the caller inserts it.
    /// </summary>
    public static HotspotObject? Create(IReadOnlyList<(double X, double Y)> slidePoints, string? name)
    {
        // A null from FromSlidePoints becomes null here, so no object is created for a degenerate
        // stroke.
        if (FromSlidePoints(slidePoints) is not var (x, y, w, h, polygon)) return null;
        var hotspot = ObjectKinds.Create<HotspotObject>(name!);
        hotspot.X = x;
        hotspot.Y = y;
        hotspot.Width = w;
        hotspot.Height = h;
        hotspot.Polygon = polygon;
        return hotspot;
    }

    /// <summary>
    /// Even-odd point-in-polygon on a 0..1 normalised polygon: is the
    /// fractional position (x, y) inside it?
    /// </summary>
    public static bool Contains(IReadOnlyList<HotspotPoint> polygon, double x, double y)
    {
        bool inside = false;
        // j trails i by one vertex and starts at the last one, so the closing edge from the last
        // point back to the first is tested too.
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[i];
            var b = polygon[j];
            // The half-open test counts an edge only when y lies between its ends; that also keeps
            // horizontal edges out of the division below.
            if ((a.Y > y) != (b.Y > y)
                && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// The polygon as a CSS <c>clip-path</c> <c>polygon(...)</c> value in
    /// percent syntax.
    /// </summary>
    public static string ToCss(IReadOnlyList<HotspotPoint> polygon)
    {
        var text = new StringBuilder("polygon(");
        for (int i = 0; i < polygon.Count; i++)
        {
            if (i > 0) text.Append(", ");
            // The invariant culture keeps the decimal point a dot whatever the user's locale, so
            // the CSS stays valid; 0.1234 prints as 12.34%.
            text.Append((polygon[i].X * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))
                .Append("% ")
                .Append((polygon[i].Y * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))
                .Append('%');
        }
        return text.Append(')').ToString();
    }

    /// <summary>Signed shoelace area.</summary>
    private static double Area(List<(double X, double Y)> p)
    {
        double sum = 0;
        for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
            sum += (p[j].X + p[i].X) * (p[j].Y - p[i].Y);
        return sum / 2;
    }

    /// <summary>Ramer-Douglas-Peucker polyline simplification.</summary>
    private static List<(double X, double Y)> Simplify(List<(double X, double Y)> pts, double tolerance)
    {
        var keep = new bool[pts.Count];
        // Both ends of the run are always kept; only the points between them can be dropped.
        keep[0] = keep[^1] = true;
        // An explicit stack instead of recursion keeps a long stroke from running deep on the call
        // stack.
        var stack = new Stack<(int A, int B)>();
        stack.Push((0, pts.Count - 1));
        while (stack.Count > 0)
        {
            var (a, b) = stack.Pop();
            double worst = 0;
            int at = -1;
            for (int i = a + 1; i < b; i++)
            {
                double d = Distance(pts[i], pts[a], pts[b]);
                if (d > worst) { worst = d; at = i; }
            }
            // A segment with no inner point, or whose farthest inner point lies within tolerance,
            // is settled and pushes no further work.
            if (at >= 0 && worst > tolerance)
            {
                keep[at] = true;
                stack.Push((a, at));
                stack.Push((at, b));
            }
        }
        return pts.Where((_, i) => keep[i]).ToList();
    }

    private static double Distance((double X, double Y) p, (double X, double Y) a, (double X, double Y) b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len = dx * dx + dy * dy;
        // When the segment's ends coincide, as for a closed loop's endpoints, the distance to the
        // point itself is used.
        if (len < 1e-12) return Math.Sqrt((p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y));
        // Clamping t to 0..1 measures to the nearest point on the segment rather than on the
        // infinite line.
        double t = Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len, 0, 1);
        double fx = a.X + t * dx - p.X, fy = a.Y + t * dy - p.Y;
        return Math.Sqrt(fx * fx + fy * fy);
    }
}
