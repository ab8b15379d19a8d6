using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NortaRo.Wpf.Editing;

public readonly record struct SnapGuide(bool Vertical, double Position, double Start, double End);
public readonly record struct SnapResult(Rect Rect, IReadOnlyList<SnapGuide> Guides)
{
    public IReadOnlyList<SpacingGuide> Spacings { get; init; } = Array.Empty<SpacingGuide>();
}

// One of a set of equal gaps: it spans `From..To` along the axis and is drawn at
// `At` on the perpendicular.
public readonly record struct SpacingGuide(bool Horizontal, double From, double To, double At);

public sealed class SnapEngine
{
    readonly List<SnapLine> _x = new(), _y = new();          // everything: guides + objects
    readonly List<SnapLine> _gx = new(), _gy = new();        // guides only
    public double Threshold { get; set; } = 6.0;
    public double GridSize { get; set; } = 20.0;
    public bool SnapToGrid { get; set; }                     // grid off by default
    public bool SnapToObjects { get; set; } = true;
    // Lines grouped by axis.
    public IReadOnlyList<SnapLine> XLines => _x;
    public IReadOnlyList<SnapLine> YLines => _y;

    /// <summary>
    /// With object snapping off, only user guides are searched.
    /// </summary>
    List<SnapLine> XL => SnapToObjects ? _x : _gx;
    List<SnapLine> YL => SnapToObjects ? _y : _gy;

    public void Clear() { _x.Clear(); _y.Clear(); _gx.Clear(); _gy.Clear(); _objects.Clear(); }

    public void AddObject(Rect r)                            // a slide object
    {
        // Empty rectangles are ignored, because their edges cannot be used as lines.
        if (r.IsEmpty) return;
        AddRect(r);
        _objects.Add(r);
    }

    public void AddRect(Rect r)
    {
        if (r.IsEmpty) return;
        _x.Add(new(r.Left,               r.Top, r.Bottom));
        _x.Add(new(r.Left + r.Width / 2, r.Top, r.Bottom));
        _x.Add(new(r.Right,              r.Top, r.Bottom));
        _y.Add(new(r.Top,              r.Left, r.Right));
        _y.Add(new(r.Top + r.Height / 2, r.Left, r.Right));
        _y.Add(new(r.Bottom,           r.Left, r.Right));
    }

    // A user guide lives in BOTH the snap set and the guides-only set, so it still
    // snaps when snapping to objects is turned off.
    public void AddGuide(bool vertical, double position, double start, double end)
    {
        var g = new SnapLine(position, start, end);
        (vertical ? _x : _y).Add(g);
        (vertical ? _gx : _gy).Add(g);
    }

    // ---- Move: align any part of the object to any line, on either axis ----------
    public SnapResult SnapMove(Rect moving)
    {
        var guides = new List<SnapGuide>();
        double dx = 0, dy = 0;
        // All three anchor points are tried, and whichever lies closest to some line decides the
        // delta.
        bool hx = Best(XL, new[] { moving.Left, moving.Left + moving.Width / 2, moving.Right }, out dx);
        bool hy = Best(YL, new[] { moving.Top, moving.Top + moving.Height / 2, moving.Bottom }, out dy);

        // Grid fills in whichever axis found nothing to line up with.
        if (!hx && SnapToGrid && GridSize > 0) dx = GridDelta(moving.Left);
        if (!hy && SnapToGrid && GridSize > 0) dy = GridDelta(moving.Top);

        // Equal spacing: when nothing else grabbed the object, look for the position
        // that puts the same gap around it as between two others. It only takes the
        // axis that is still free, so an alignment snap wins.
        var marks = new List<SpacingGuide>();
        // Equal spacing only runs while object snapping is on, since it compares against slide
        // objects.
        if (SnapToObjects && !hx && EqualGap(moving, horizontal: true,  out double ex, marks)) { dx = ex; hx = true; }
        // The vertical test uses the rectangle after any horizontal snap, so the overlap checks
        // see the final X.
        if (SnapToObjects && !hy && EqualGap(new Rect(moving.X + dx, moving.Y, moving.Width, moving.Height),
                                             horizontal: false, out double ey, marks)) { dy = ey; hy = true; }

        var result = new Rect(moving.X + dx, moving.Y + dy, moving.Width, moving.Height);
        if (hx) CollectGuides(XL, new[] { result.Left, result.Left + result.Width / 2, result.Right }, result.Top, result.Bottom, true, guides);
        if (hy) CollectGuides(YL, new[] { result.Top, result.Top + result.Height / 2, result.Bottom }, result.Left, result.Right, false, guides);
        return new(result, guides) { Spacings = marks };
    }

    // ---- Equal spacing -----------------------------------------------------------
    // `horizontal` measures the gaps along X, otherwise along Y. Only objects that
    // overlap the moving one on the other axis are compared.
    bool EqualGap(Rect m, bool horizontal, out double delta, List<SpacingGuide> marks)
    {
        Func<Rect, double> P0 = r => horizontal ? r.Left : r.Top;
        Func<Rect, double> P1 = r => horizontal ? r.Right : r.Bottom;
        Func<Rect, double> Q0 = r => horizontal ? r.Top : r.Left;
        Func<Rect, double> Q1 = r => horizontal ? r.Bottom : r.Right;
        bool Across(Rect a, Rect b) => Q0(a) < Q1(b) && Q0(b) < Q1(a);

        delta = 0;
        // The threshold lets a neighbour that slightly overlaps the moving object still count as
        // before or after it.
        var others = _objects.Where(o => Across(o, m) &&
                                         (P1(o) <= P0(m) + Threshold || P0(o) >= P1(m) - Threshold)).ToList();
        if (others.Count == 0) return false;

        var before = others.Where(o => P1(o) <= P0(m) + Threshold).OrderByDescending(P1).FirstOrDefault();
        var after  = others.Where(o => P0(o) >= P1(m) - Threshold).OrderBy(P0).FirstOrDefault();
        bool hasBefore = others.Any(o => P1(o) <= P0(m) + Threshold);
        bool hasAfter  = others.Any(o => P0(o) >= P1(m) - Threshold);

        // Gaps between neighbouring objects that do not straddle the moving one.
        var sorted = others.OrderBy(P0).ToList();
        var gaps = new List<(double gap, Rect a, Rect b)>();
        for (int i = 0; i < sorted.Count; i++)
        {
            // This finds the nearest object starting past this one's end that also overlaps it on
            // the perpendicular.
            Rect? found = sorted.Skip(i + 1).Where(o => P0(o) >= P1(sorted[i]) && Across(o, sorted[i])).OrderBy(P0).Cast<Rect?>().FirstOrDefault();
            // They must overlap on the perpendicular: positioning is only comparable there.
            if (found is not { } next || P0(next) - P1(sorted[i]) <= 0.5) continue;
            // Skip a pair that was already matched by snapping the nearest object.
            if (P1(sorted[i]) <= P0(m) + Threshold && P0(next) >= P1(m) - Threshold) continue;
            gaps.Add((P0(next) - P1(sorted[i]), sorted[i], next));
        }

        // Despite the name, this is the moving object's extent along the axis, not a gap.
        double origGap = P1(m) - P0(m);
        double best = double.MaxValue;
        List<SpacingGuide> pick = new();

        void Try(double lo, IEnumerable<SpacingGuide> why)
        {
            double d = lo - P0(m);
            // A candidate only counts within the threshold. The smallest move wins, and on a tie
            // the earlier candidate is kept.
            if (Math.Abs(d) > Threshold || Math.Abs(d) >= Math.Abs(best)) return;
            best = d;
            pick = why.ToList();
        }
        // A marker drawn halfway along the overlap of the two rectangles.
        SpacingGuide G(double from, double to, Rect a, Rect b)
        {
            double at = (Math.Max(Q0(a), Q0(b)) + Math.Min(Q1(a), Q1(b))) / 2;
            return new SpacingGuide(horizontal, from, to, at);
        }

        Rect Moved(double lo) => horizontal ? m with { X = lo } : m with { Y = lo };

        // Centred between the two nearest objects.
        if (hasBefore && hasAfter)
        {
            // The object is centred in the space between its two nearest neighbours. For example,
            // with before ending at 100, after starting at 300 and a width of 80, lo = (100 + 300
            // - 80) / 2 = 160, which leaves gaps of 60 on both sides.
            double lo = (P1(before) + P0(after) - origGap) / 2;
            var r = Moved(lo);
            Try(lo, new[] { G(P1(before), lo, before, r), G(lo + origGap, P0(after), r, after) });
        }
        // Repeating the gap of another pair of objects next to a neighbour.
        foreach (var (gap, a, b) in gaps)
        {
            if (hasBefore)  // the same gap after the nearest object before
            {
                // The moving object is placed one `gap` past the nearest object before it.
                double lo = P1(before) + gap;
                var r = Moved(lo);
                Try(lo, new[] { G(P1(a), P0(b), a, b), G(P1(before), lo, before, r) });
            }
            if (hasAfter)   // the same gap before the nearest object after
            {
                // The moving object is placed so its far side ends one `gap` before the nearest
                // object after it.
                double lo = P0(after) - gap - origGap;
                var r = Moved(lo);
                Try(lo, new[] { G(P1(a), P0(b), a, b), G(lo + origGap, P0(after), r, after) });
            }
        }
        if (best == double.MaxValue) return false;
        delta = best;
        // Markers are record structs, so Distinct drops the same gap added by both candidates.
        marks.AddRange(pick.Distinct());
        return true;
    }

    // ---- Resize: only the dragged edges move --------------------------------------
    public SnapResult SnapResize(Rect rect, RectEdges moving)
    {
        var guides = new List<SnapGuide>();
        double l = rect.Left, t = rect.Top, r = rect.Right, b = rect.Bottom;

        if (moving.HasFlag(RectEdges.Left))   l = SnapEdge(XL, l, t, b, true, guides);
        if (moving.HasFlag(RectEdges.Right))  r = SnapEdge(XL, r, t, b, true, guides);
        if (moving.HasFlag(RectEdges.Top))    t = SnapEdge(YL, t, l, r, false, guides);
        if (moving.HasFlag(RectEdges.Bottom)) b = SnapEdge(YL, b, l, r, false, guides);

        // If snapping pulls a dragged edge past the opposite one, the size collapses to zero
        // instead of going negative.
        if (r < l) r = l;
        if (b < t) b = t;
        return new(new Rect(l, t, r - l, b - t), guides);
    }

    // Like SnapResize, but the object keeps its ratio. The dragged edges are still
    // pulled to the visible lines — if only one axis finds one, the other follows —
    // and otherwise the dragged edge is put on the grid.
    public SnapResult SnapResizeKeepingAspect(Rect original, Rect rect, RectEdges moving)
    {
        // A zero or negative size is returned unchanged, because the scale is derived from
        // edge-to-anchor distances.
        if (rect.Width <= 0 || rect.Height <= 0) return new(rect, Array.Empty<SnapGuide>());

        // The corner or edge being held still decides where the whole box grows from.
        double Anchor(double lo0, double hi0, double lo, double hi) =>
            Math.Abs(lo - lo0) < 0.01 ? lo
            : Math.Abs(hi - hi0) < 0.01 ? hi
            : (lo + hi) / 2;
        // This returns the edges that move. It gives the far edge when one side is anchored, or
        // both edges when scaling from the centre.
        double[] Moving(double lo, double hi, double anchor) =>
            Math.Abs(anchor - lo) < 0.01 ? new[] { hi } :
            Math.Abs(anchor - hi) < 0.01 ? new[] { lo } : new[] { lo, hi };

        double ax = Anchor(original.Left, original.Right, rect.Left, rect.Right);
        double ay = Anchor(original.Top, original.Bottom, rect.Top, rect.Bottom);
        var mx = Moving(rect.Left, rect.Right, ax);
        var my = Moving(rect.Top, rect.Bottom, ay);

        double? scale = null;
        double bestDelta = double.MaxValue;
        void Try(List<SnapLine> lines, double[] edges, double anchor)
        {
            foreach (double e in edges)
            {
                // An edge sitting on the anchor is skipped, because the scale formula would divide
                // by zero.
                if (Math.Abs(e - anchor) <= 1e-6 || !Best(lines, new[] { e }, out double d)) continue;
                // Both axes compete, and the single closest snap of either one sets the scale, so
                // the other axis follows it.
                if (Math.Abs(d) >= bestDelta) continue;
                bestDelta = Math.Abs(d);
                // Growing by `target/current` keeps the anchored edge still.
                scale = (e + d - anchor) / (e - anchor);
            }
        }
        Try(XL, mx, ax);
        Try(YL, my, ay);

        if (scale is null && SnapToGrid && GridSize > 0)
        {
            // No line to aim for: at least land the edge on the grid.
            bool sideways = moving.HasFlag(RectEdges.Left) || moving.HasFlag(RectEdges.Right);
            double[] edges = sideways ? mx : my;
            double anchor = sideways ? ax : ay;
            // When both edges move, this is the high one.
            double at = edges[^1];                       // the edge that moved
            if (Math.Abs(at - anchor) > 1e-6)
            {
                double target = at + GridDelta(at);
                scale = (target - anchor) / (at - anchor);
            }
        }
        // A missing, non-positive or infinite scale falls back to 1, so the box is left as dragged
        // rather than flipped or blown up.
        double s = scale is { } v && v > 0 && !double.IsInfinity(v) ? v : 1;

        var result = new Rect(ax + (rect.Left - ax) * s, ay + (rect.Top - ay) * s,
                              rect.Width * s, rect.Height * s);
        var guides = new List<SnapGuide>();
        CollectGuides(XL, new[] { result.Left, result.Right }, result.Top, result.Bottom, true, guides);
        CollectGuides(YL, new[] { result.Top, result.Bottom }, result.Left, result.Right, false, guides);
        return new(result, guides);
    }

    // A point inside a shape (image crop). No size is being changed, so it just
    // snaps to the nearest visible line on each axis, falling back to the grid.
    public (Point pos, IReadOnlyList<SnapGuide> guides) SnapPoint(Point p, Point anchor)
    {
        var guides = new List<SnapGuide>();
        // The `y` and `x` locals hold the snapped X and Y respectively, as the Point construction
        // below shows.
        double y = SnapEdge(XL, p.X, Math.Min(p.Y, anchor.Y), Math.Max(p.Y, anchor.Y), true, guides);
        double x = SnapEdge(YL, p.Y, Math.Min(p.X, anchor.X), Math.Max(p.X, anchor.X), false, guides);
        return (new Point(y, x), guides);
    }

    double SnapEdge(List<SnapLine> lines, double pos, double from, double to, bool vertical, List<SnapGuide> guides)
    {
        if (Best(lines, new[] { pos }, out var delta))
        {
            double result = pos + delta;
            CollectGuides(lines, new[] { result }, from, to, vertical, guides);
            return result;
        }
        // The grid is only a fallback, used when no line is within the threshold.
        return SnapToGrid && GridSize > 0 ? pos + GridDelta(pos) : pos;
    }

    // Distance from `v` to the nearest multiple of the grid size.
    double GridDelta(double v) => Math.Round(v / GridSize) * GridSize - v;

    // Closest line to any of `positions`, within threshold. Zero means "already lined up".
    bool Best(List<SnapLine> lines, double[] positions, out double delta)
    {
        delta = 0;
        double best = double.MaxValue;
        foreach (var line in lines)
            foreach (var v in positions)
            {
                double d = line.Position - v;
                // The delta is line minus position, so adding it moves the point onto the line.
                // Ties keep the first line found.
                if (Math.Abs(d) <= Threshold && Math.Abs(d) < Math.Abs(best))
                    best = d;
            }
        if (best == double.MaxValue) return false;  // nothing within threshold
        delta = best;
        return true;
    }

    // Guides to draw for the positions that actually lined up, spanning both objects.
    static void CollectGuides(List<SnapLine> lines, double[] positions, double from, double to,
                              bool vertical, List<SnapGuide> guides)
    {
        foreach (var line in lines)
            foreach (var v in positions)
            {
                // Only lines within 0.01 of a final position are drawn, so near misses get no
                // guide.
                if (Math.Abs(line.Position - v) > 0.01) continue;  // a snap result, i.e. a real match
                // The guide is stretched to cover both the line's own span and the snapped
                // object's span.
                var g = new SnapGuide(vertical, line.Position, Math.Min(from, line.Start), Math.Max(to, line.End));
                // SnapGuide has value equality, so a line matched by several points is drawn once.
                if (!guides.Contains(g)) guides.Add(g);
            }
    }
    // The slide objects' rectangles, for equal-spacing snaps.
    readonly List<System.Windows.Rect> _objects = new();
}
