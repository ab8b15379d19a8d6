using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Animation;

/// <summary>
/// Converts a freehand canvas drag (screen-pixel samples) into the node graph
/// a <see cref="MotionPathSpec"/> stores (%-of-slide anchors+handles):
/// Douglas-Peucker simplification, then Catmull-Rom control points converted
/// into Bézier handles (cp1 = p1 + (p2-p0)/6, cp2 = p2 - (p3-p1)/6).
/// </summary>
public static class PathFitting
{
    public const double DefaultTolerancePx = 3.0;

    private const double HandleFactor = 1.0 / 6.0;

    public static List<PathNode> Fit(IReadOnlyList<(double x, double y)> pointsPx, double stageWidth, double stageHeight, double tolerancePx = DefaultTolerancePx)
    {
        // Zero or one point can't be simplified or given tangents, so they are converted as bare
        // anchors.
        if (pointsPx.Count < 2)
            return pointsPx.Select(p => new PathNode(p.x * 100 / stageWidth, p.y * 100 / stageHeight, 0, 0, 0, 0)).ToList();

        var simplified = Simplify(pointsPx, tolerancePx);
        var result = new List<PathNode>(simplified.Count);
        for (int i = 0; i < simplified.Count; i++)
        {
            var p = simplified[i];
            // Clamped neighbours keep the indexing safe at the ends; those tangents are then
            // zeroed anyway.
            var prev = simplified[Math.Max(0, i - 1)];
            var next = simplified[Math.Min(simplified.Count - 1, i + 1)];
            // Catmull-Rom → Bézier tangent: a sixth of the span between the neighbours.
            double tx = (next.x - prev.x) * HandleFactor;
            double ty = (next.y - prev.y) * HandleFactor;
            if (i == 0 || i == simplified.Count - 1) { tx = 0; ty = 0; } // endpoints get no tangent
            if (simplified.Count == 2) { tx = 0; ty = 0; } // a 2-point drag is just a straight segment

            // Convert px into %-units per axis.
            double pctPerPxX = 100.0 / stageWidth, pctPerPxY = 100.0 / stageHeight;
            // The in handle is the negated out handle, so every interior node is smooth, with
            // equal lengths on both sides.
            result.Add(new PathNode(p.x * pctPerPxX, p.y * pctPerPxY, -tx * pctPerPxX, -ty * pctPerPxY, tx * pctPerPxX, ty * pctPerPxY));
        }
        return result;
    }

    /// <summary>
    /// Douglas-Peucker polyline simplification: drops points closer than
    /// <paramref name="tolerance"/> (px) to the line between their kept
    /// neighbours — the drag captured at pointer-move rate is otherwise
    /// thousands of near-duplicate points.
    /// </summary>
    public static List<(double x, double y)> Simplify(IReadOnlyList<(double x, double y)> pts, double tolerance)
    {
        if (pts.Count < 3) return pts.ToList();
        var keep = new bool[pts.Count];
        // The endpoints are always kept, so the result has at least 2 points for any input of 3 or
        // more.
        keep[0] = keep[^1] = true;
        // An explicit stack instead of recursion keeps thousands of drag points from deepening the
        // call stack.
        var stack = new Stack<(int, int)>();
        stack.Push((0, pts.Count - 1));
        while (stack.Count > 0)
        {
            var (a, b) = stack.Pop();
            double maxDist = 0;
            int index = -1;
            for (int i = a + 1; i < b; i++)
            {
                double d = PerpendicularDistance(pts[i], pts[a], pts[b]);
                if (d > maxDist) { maxDist = d; index = i; }
            }
            // index stays -1 when all inner points lie exactly on the chord, so that span is
            // dropped without splitting.
            if (index >= 0 && maxDist > tolerance)
            {
                keep[index] = true;
                stack.Push((a, index));
                stack.Push((index, b));
            }
        }
        return pts.Where((_, i) => keep[i]).ToList();
    }

    private static double PerpendicularDistance((double x, double y) p, (double x, double y) a, (double x, double y) b)
    {
        double dx = b.x - a.x, dy = b.y - a.y;
        double len = Math.Sqrt(dx * dx + dy * dy);
        // Coincident chord ends, as in a drag that returns to its start, fall back to plain
        // distance from that point.
        if (len < 1e-9) return Math.Sqrt((p.x - a.x) * (p.x - a.x) + (p.y - a.y) * (p.y - a.y));
        double cross = dy * p.x - dx * p.y + b.x * a.y - b.y * a.x;
        return Math.Abs(cross) / len;
    }
}
