using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// The freehand shape tool's reducer: a captured trail of slide points
/// becomes an outline with near-colinear samples dropped
/// (Ramer-Douglas-Peucker, so a hand-drawn stroke stays light as a shape)
/// and optional Catmull-Rom smoothing. The caller creates the geometry edit.
/// </summary>
public static class FreeformDraw
{
    /// <summary>Simplification tolerance in slide units — a pencil wobble
    /// vanishes, a deliberate kink or corner stays.</summary>
    public const double Tolerance = 0.75;

    /// <summary>
    /// A freeform outline from captured points: its slide-space bounding
    /// rect and its geometry re-based to the origin <c>(0,0)</c>, or
    /// <c>null</c> for a click without movement (or a collapsed trail).
    /// <paramref name="corners"/> are capture indices (clicks, snap-volume
    /// corners) that survive simplification — the polygon keeps its
    /// vertices exact wherever they were clicked.
    /// </summary>
    public static (RectD Bounds, FreeformOutline Outline)? Build(
        IReadOnlyList<PointD> points, bool closed, bool smooth,
        IReadOnlyCollection<int>? corners = null)
    {
        // Dedupe runs first, so the pinned indices refer to the deduped list that Thin indexes.
        var pts = Thin(Dedupe(points, corners, out var pinned), pinned);
        // A closed trail that ends on its start point drops the duplicate, since Z already closes
        // the shape.
        if (closed && pts.Count > 2 && Dist(pts[0], pts[^1]) < 1e-6)
            pts.RemoveAt(pts.Count - 1);          // the implicit Z-close
        if (pts.Count < (closed ? 3 : 2)) return null;

        var b = new PathBuilder().M(pts[0].X, pts[0].Y);
        // A closed outline has one more segment, from the last point back to the first.
        int n = closed ? pts.Count : pts.Count - 1;
        for (int i = 0; i < n; i++)
        {
            var p0 = pts[i];
            var p1 = pts[(i + 1) % pts.Count];
            if (!smooth || pts.Count < 3)
            {
                // For a closed straight polygon the last edge is left to Z; the smooth branch
                // never reaches here unless there are fewer than 3 points.
                if (!closed || i != n - 1 || smooth)
                    b.L(p1.X, p1.Y);              // closed sets rely on Z
            }
            else
            {
                // Catmull-Rom through the captured points.
                var prev = (i > 0 || closed) ? pts[(i - 1 + pts.Count) % pts.Count] : p0;
                var next = (i + 2 < pts.Count || closed) ? pts[(i + 2) % pts.Count] : p1;
                b.C(
                    p0.X + (p1.X - prev.X) / 6, p0.Y + (p1.Y - prev.Y) / 6,
                    p1.X - (next.X - p0.X) / 6, p1.Y - (next.Y - p0.Y) / 6,
                    p1.X, p1.Y);
            }
        }
        if (closed) b.Z();

        var path = b.Build(closed);
        var raw = path.Bounds;
        // Only a trail collapsed on both axes is rejected; a straight horizontal line still
        // passes.
        if (raw.Width < 0.5 && raw.Height < 0.5) return null;   // a dot, not a shape
        // The stored size is floored at 1 so a flat line still has a usable box; for example, a
        // height of 0.2 is stored as 1.
        double w = Math.Max(1, Math.Round(raw.Width, 3));
        double h = Math.Max(1, Math.Round(raw.Height, 3));
        // Re-base the geometry onto the stored box's origin.
        var outline = PathBuilder.Parse(path.D, 1, 1)
            .Transform(p => new PointD(p.X - raw.X, p.Y - raw.Y))
            .Build(closed).D;
        return (new RectD(Math.Round(raw.X, 3), Math.Round(raw.Y, 3), w, h),
            new FreeformOutline(outline, w, h));
    }

    /// <summary>
    /// Drops consecutive near-duplicates (a click held still yields several
    /// samples). Capture indices naming corners are re-based onto the output
    /// and kept pinned in the set.
    /// </summary>
    private static List<PointD> Dedupe(IReadOnlyList<PointD> points,
        IReadOnlyCollection<int>? corners, out HashSet<int> pinned)
    {
        var outPts = new List<PointD>();
        pinned = new HashSet<int>();
        for (int i = 0; i < points.Count; i++)
        {
            bool corner = corners?.Contains(i) == true;
            // Motion below a quarter unit is noise, never a drawn segment.
            if (outPts.Count > 0 && Dist(outPts[^1], points[i]) < 0.25)
            {
                if (corner) pinned.Add(outPts.Count - 1);
                continue;
            }
            if (corner) pinned.Add(outPts.Count);
            outPts.Add(points[i]);
        }
        return outPts;
    }

    /// <summary>Ramer-Douglas-Peucker; pinned corners are
    /// endpoints the simplification may never cross.</summary>
    private static List<PointD> Thin(List<PointD> pts, HashSet<int> pinned)
    {
        if (pts.Count < 3) return pts;
        var keep = new bool[pts.Count];
        keep[0] = keep[^1] = true;
        // Pinned and end points split the trail into runs, and each run is simplified
        // independently.
        foreach (int i in pinned) keep[i] = true;
        // Anchor runs between consecutive keep-marked indices.
        int anchor = 0;
        for (int i = 1; i < pts.Count; i++)
        {
            if (!keep[i]) continue;
            Simplify(pts, anchor, i, keep);
            anchor = i;
        }
        return pts.Where((_, i) => keep[i]).ToList();
    }

    private static void Simplify(List<PointD> pts, int a, int b, bool[] keep)
    {
        if (b - a < 2) return;
        int worst = -1;
        // A point survives only when its distance is strictly greater than Tolerance.
        double worstDist = Tolerance;
        for (int i = a + 1; i < b; i++)
        {
            double d = SegmentDistance(pts[i], pts[a], pts[b]);
            if (d > worstDist) { worstDist = d; worst = i; }
        }
        if (worst < 0) return;
        keep[worst] = true;
        Simplify(pts, a, worst, keep);
        Simplify(pts, worst, b, keep);
    }

    /// <summary>Distance from <paramref name="p"/> to the segment a-b.</summary>
    private static double SegmentDistance(PointD p, PointD a, PointD b)
    {
        double vx = b.X - a.X, vy = b.Y - a.Y;
        double len2 = vx * vx + vy * vy;
        // A degenerate segment (a == b) falls back to plain point distance.
        double t = len2 < 1e-12 ? 0 : Math.Clamp(((p.X - a.X) * vx + (p.Y - a.Y) * vy) / len2, 0, 1);
        return Dist(p, new PointD(a.X + t * vx, a.Y + t * vy));
    }

    private static double Dist(PointD a, PointD b)
    {
        double dx = a.X - b.X, dy = a.Y - b.Y; return Math.Sqrt(dx * dx + dy * dy);
    }
}
