using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Wpf.Rendering;

public sealed record MergedOutline(Rect Box, FreeformOutline Outline);

/// <summary>Geometry merge (PowerPoint Shape Merge). Each shape's
/// ABSOLUTE slide outline is placed exactly as the renderer places it (local D
/// → slide-centered translate → flip scale → R(Rotation) → translate), combined
/// with WPF Geometry.Combine, then the result is mapped into a FREEFORM whose
/// D is relative to its own bounding box — reproducing the merged shape
/// as painted (no convex hull; holes preserved by Combine).</summary>
public static class ShapeMerge
{
    public const double FlattenTolerance = 0.1;
    /// <summary>
    /// Areas and box sides under half a point are dropped, both for results and for fragment pieces
    /// between steps.
    /// </summary>
    public const double MinArea = .5;             // slivers from matching edges are noise

    public static bool CanMerge(SlideObject o) => o is ShapeObject s
        && s.Shape != ShapeKind.Icon && !ShapeLibrary.IsConnector(s.Shape)
        && ShapeLibrary.Get(s.Shape).IsClosed;

    /// <summary>The shape's painted outline in slide points (flip + rotate).</summary>
    public static Geometry SlideGeometry(ShapeObject s)
    {
        // The outline is parsed with a nonzero fill rule (F1); Clone gives a geometry whose
        // Transform can be set below.
        Geometry g = Geometry.Parse("F1 " + ShapeOutlines.Of(s, s.Width, s.Height).D).Clone();
        // Order matters: centre on the origin, flip, rotate, then move to the slide centre, so
        // flips and rotation pivot about the shape's own centre.
        var tg = new TransformGroup();   // WPF applies children top-down:
        tg.Children.Add(new TranslateTransform(-s.Width / 2, -s.Height / 2)); // local→center
        if (s.FlipH || s.FlipV) tg.Children.Add(new ScaleTransform(s.FlipH ? -1 : 1, s.FlipV ? -1 : 1));
        if (s.Rotation != 0) tg.Children.Add(new RotateTransform(s.Rotation)); // clockwise, as on the slide
        tg.Children.Add(new TranslateTransform(s.X + s.Width / 2, s.Y + s.Height / 2));
        g.Transform = tg;
        return g;   // Combine happens in slide coordinates
    }

    /// <summary>N≥2 shapes → merged outlines: one for Union, Combine, Intersect
    /// and Subtract; one per connected piece for Fragment. Fewer than two
    /// shapes yield none.</summary>
    /// <remarks>Multi-way semantics (shapes processed in selection order):
    /// Union = left-fold union;  Intersect = left-fold intersection;
    /// Subtract = first minus rest;
    /// Combine = left-fold Xor (even overlap parity holes, NOT PowerPoint's
    /// painter merge — equivalent only for disjoint or 2-shape merges);
    /// Fragment = each further shape splits every piece into its overlap and
    /// remainder, and adds its own area outside all pieces.</remarks>
    public static IReadOnlyList<MergedOutline> Merge(IReadOnlyList<ShapeObject> shapes, ShapeMergeMode mode)
    {
        // Fewer than two shapes give an empty list, not the single shape unchanged.
        if (shapes.Count < 2) return [];
        var geos = shapes.Select(SlideGeometry).ToList();
        List<Geometry> results = [];
        if (mode == ShapeMergeMode.Fragment)
        {
            // Pieces stay pairwise disjoint: each new shape splits every piece into its overlap
            // and its remainder.
            List<Geometry> maximal = [geos[0]];
            foreach (Geometry g in geos.Skip(1))
            {
                var next = new List<Geometry>();
                foreach (Geometry m in maximal)
                { next.Add(Combine(m, g, GeometryCombineMode.Intersect)); next.Add(Combine(m, g, GeometryCombineMode.Exclude)); }
                // The new shape's area left after removing every existing piece becomes one more
                // piece, so the pieces still cover the whole union.
                next.Add(maximal.Aggregate(g, (rest, p) => Combine(rest, p, GeometryCombineMode.Exclude)));
                // Empty and sliver pieces are pruned each round so they don't multiply on later
                // splits.
                maximal = next.Where(HasArea).ToList();
            }
            results.AddRange(maximal.SelectMany(Parts));   // connected components
        }
        else
        {
            // Any mode not listed, Subtract included, maps to Exclude, so the fold is first shape
            // minus each following one.
            var combine = mode switch { ShapeMergeMode.Union => GeometryCombineMode.Union,
                ShapeMergeMode.Combine => GeometryCombineMode.Xor,
                ShapeMergeMode.Intersect => GeometryCombineMode.Intersect,
                _ => GeometryCombineMode.Exclude };
            results.Add(geos.Skip(1).Aggregate(geos[0], (acc, g) => Combine(acc, g, combine)));
        }
        return results.Where(HasArea).Select(ToOutline).OfType<MergedOutline>().ToList();
    }

    /// <summary>Combines two geometries, each in its own transformed
    /// coordinates, with no extra transform.</summary>
    static PathGeometry Combine(Geometry a, Geometry b, GeometryCombineMode mode) =>
        Geometry.Combine(a, b, mode, null);

    static bool HasArea(Geometry g) => !g.IsEmpty() && g.GetArea() >= MinArea;

    /// <summary>Each top-level figure as its own closed outline (outer ring +
    /// its holes); holes belong to the outer figure they live inside.</summary>
    static IEnumerable<Geometry> Parts(Geometry g)
    {
        var all = PathGeometry.CreateFromGeometry(g);
        var figures = all.Figures.Select(f => new PathGeometry(new[] { f.Clone() }) { FillRule = FillRule.EvenOdd }).ToList();
        // A figure counts as outer when no other figure fully contains it; a ring nested inside a
        // hole would also be treated as outer.
        var outers = figures.Where(f => !figures.Any(o => o != f && o.FillContainsWithDetail(f) == IntersectionDetail.FullyContains)).ToList();
        foreach (var outer in outers)
        {
            // EvenOdd makes the added hole figures cut out of the outer ring however they are
            // wound.
            var p = new PathGeometry { FillRule = FillRule.EvenOdd };
            p.Figures.Add(outer.Figures[0]);
            foreach (var hole in figures.Where(h => h != outer && !outers.Contains(h)
                && outer.FillContainsWithDetail(h) == IntersectionDetail.FullyContains))
                p.Figures.Add(hole.Figures[0]);
            yield return p;
        }
    }

    /// <remarks>Coordinates are relative to the outline's bounding box and
    /// written with culture-invariant tokens (see <see cref="N"/>).</remarks>
    public static MergedOutline? ToOutline(Geometry g)
    {
        PathGeometry pg = PathGeometry.CreateFromGeometry(g);
        Rect box = pg.Bounds;
        // A result whose box is thinner than MinArea in either direction returns null and is
        // filtered out by the caller.
        if (box.IsEmpty || box.Width < MinArea || box.Height < MinArea) return null;
        var sb = new System.Text.StringBuilder();
        // All points are shifted so the box's top-left becomes 0,0, matching the freeform's
        // box-relative D.
        Point P(Point p) => new(p.X - box.X, p.Y - box.Y);
        void Cmd(char op, params Point[] pts)
        { if (sb.Length > 0) sb.Append(' '); sb.Append(op); foreach (Point q in pts.Select(P)) sb.Append(' ').Append(N(q.X)).Append(' ').Append(N(q.Y)); }
        foreach (PathFigure f in pg.Figures)
        {
            Cmd('M', f.StartPoint);
            Point cur = f.StartPoint;
            foreach (PathSegment seg in f.Segments)
            {
                switch (seg)
                {
                    case LineSegment l: Cmd('L', l.Point); cur = l.Point; break;
                    case PolyLineSegment pl: foreach (Point q in pl.Points) Cmd('L', q); if (pl.Points.Count > 0) cur = pl.Points[^1]; break;
                    case BezierSegment b: Cmd('C', b.Point1, b.Point2, b.Point3); cur = b.Point3; break;
                    case PolyBezierSegment pb:
                        // Only whole triples are written; leftover points are ignored, though cur
                        // still moves to the last point.
                        for (int i = 0; i + 2 < pb.Points.Count; i += 3) Cmd('C', pb.Points[i], pb.Points[i + 1], pb.Points[i + 2]);
                        if (pb.Points.Count > 0) cur = pb.Points[^1]; break;
                    case ArcSegment a:
                        // Arcs become cubics starting from the running current point, which is why
                        // every case keeps cur up to date.
                        foreach ((PointD c1, PointD c2, PointD ep) in PathArcs.ToCubics(new PointD(cur.X, cur.Y), new PointD(a.Point.X, a.Point.Y),
                            a.Size.Width, a.Size.Height, a.RotationAngle, a.IsLargeArc, a.SweepDirection == SweepDirection.Clockwise))
                            Cmd('C', new Point(c1.X, c1.Y), new Point(c2.X, c2.Y), new Point(ep.X, ep.Y));
                        cur = a.Point; break;
                    case QuadraticBezierSegment q:   // exact degree elevation
                        // Each cubic control lies two thirds of the way from an end point toward
                        // the quadratic control, e.g. end 0,0 and control 3,0 give 2,0.
                        Cmd('C', Lerp(cur, q.Point1), Lerp(q.Point2, q.Point1), q.Point2); cur = q.Point2; break;
                    case PolyQuadraticBezierSegment pq:
                        for (int i = 0; i + 1 < pq.Points.Count; i += 2) { Cmd('C', Lerp(cur, pq.Points[i]), Lerp(pq.Points[i + 1], pq.Points[i]), pq.Points[i + 1]); cur = pq.Points[i + 1]; }
                        break;
                }
            }
            if (f.IsClosed) sb.Append(" Z");
        }
        // The width and height are rounded to three decimals, like the coordinates written by N.
        return new MergedOutline(box, new FreeformOutline(sb.ToString(), Math.Round(box.Width, 3), Math.Round(box.Height, 3)));
    }

    /// <summary>Quadratic → cubic control points (exact).</summary>
    static Point Lerp(Point end, Point control) =>
        new(end.X + (2.0 / 3.0) * (control.X - end.X), end.Y + (2.0 / 3.0) * (control.Y - end.Y));

    // Culture-invariant: "0.NNN" always. Signed zero (Round returns -0.0 for
    // tiny negatives) normalized so ToString doesn't print "-0".
    static string N(double v) => (Math.Abs(v) < 5e-4 ? 0.0 : Math.Round(v, 3)).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
}
