using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Animation;

/// <summary>
/// Whole-list path-edit operations for the canvas editor: insert a node,
/// delete a node, move an anchor and drag a handle. Pure functions returning
/// a NEW node list, using the same curve math as PathSampler.
/// </summary>
public static class PathEditing
{
    public const int MinNodes = 2;

    /// <summary>
    /// Split segment <paramref name="segment"/> (node i → i+1, wrapping when closed)
    /// at parameter <paramref name="t"/> by de Casteljau, inserting the new node
    /// between and rewriting the two neighbour handles.
    /// </summary>
    public static List<PathNode> InsertNode(IReadOnlyList<PathNode> nodes, bool closed, int segment, double t)
    {
        // The input list is never modified; every path, including the early returns, hands back a
        // fresh copy.
        var n = nodes.ToList();
        // Must match PathSampler.Segments: a closing segment exists only for closed paths with at
        // least 3 nodes, so segment indices agree with Nearest.
        int segCount = closed && nodes.Count > 2 ? nodes.Count : nodes.Count - 1;
        if (segment < 0 || segment >= segCount) return n;
        // Keeps the split off the endpoints so the new node never lands on top of an existing
        // anchor with zero-length handles.
        t = Math.Clamp(t, 0.001, 0.999);
        int i = segment, j = (segment + 1) % nodes.Count;

        var (p0x, p0y) = (nodes[i].X, nodes[i].Y);
        var (c1x, c1y) = (nodes[i].X + nodes[i].OutDx, nodes[i].Y + nodes[i].OutDy);
        var (c2x, c2y) = (nodes[j].X + nodes[j].InDx, nodes[j].Y + nodes[j].InDy);
        var (p3x, p3y) = (nodes[j].X, nodes[j].Y);

        (double x, double y) Lerp((double x, double y) u, (double x, double y) v, double k)
            => (u.x + (v.x - u.x) * k, u.y + (v.y - u.y) * k);

        var a = Lerp((p0x, p0y), (c1x, c1y), t);
        var b = Lerp((c1x, c1y), (c2x, c2y), t);
        var c = Lerp((c2x, c2y), (p3x, p3y), t);
        var ab = Lerp(a, b, t);
        var bc = Lerp(b, c, t);
        var m = Lerp(ab, bc, t);

        // The neighbours' handles shrink to the outer de Casteljau points, so the two new segments
        // trace exactly the old curve.
        n[i] = nodes[i] with { OutDx = a.x - p0x, OutDy = a.y - p0y };
        n[j] = nodes[j] with { InDx = c.x - p3x, InDy = c.y - p3y };
        // Handles are stored relative to the anchor; with t = 0.5 on a straight segment from 0 to
        // 10, m is 5 and the handles point back toward ab and forward toward bc.
        var inserted = new PathNode(m.x, m.y, ab.x - m.x, ab.y - m.y, bc.x - m.x, bc.y - m.y);
        // Inserting at i + 1 also works for the closing segment, where j is 0, because the new
        // node goes after the last node.
        n.Insert(i + 1, inserted);
        return n;
    }

    /// <summary>Remove node <paramref name="index"/>, keeping at least <see cref="MinNodes"/>.</summary>
    public static List<PathNode> RemoveNode(IReadOnlyList<PathNode> nodes, int index)
    {
        var n = nodes.ToList();
        // Out-of-range indices and paths already at MinNodes come back unchanged rather than
        // throwing.
        if (n.Count <= MinNodes || index < 0 || index >= n.Count) return n;
        n.RemoveAt(index);
        return n;
    }

    /// <summary>Move node <paramref name="index"/>'s anchor to an absolute %-of-slide point (both axes; any shift modifier applied by the caller).</summary>
    public static List<PathNode> MoveAnchor(IReadOnlyList<PathNode> nodes, int index, double x, double y)
    {
        var n = nodes.ToList();
        if (index >= 0 && index < n.Count) n[index] = n[index].MovedTo(x, y);
        return n;
    }

    /// <summary>
    /// Move handle <paramref name="index"/> (<paramref name="outgoing"/> = out/OutD*, else in/InD*).
    /// When <paramref name="smooth"/>, the other handle is turned to stay collinear
    /// and opposite, keeping its own length.
    /// </summary>
    public static List<PathNode> MoveHandle(IReadOnlyList<PathNode> nodes, int index, bool outgoing, double x, double y, bool smooth)
    {
        var n = nodes.ToList();
        if (index < 0 || index >= n.Count) return n;
        var nd = n[index];
        // The pointer position is absolute, so it is turned into an offset from the anchor, the
        // form the handles are stored in.
        double odx = x - nd.X, ody = y - nd.Y;
        if (outgoing)
        {
            nd = nd with { OutDx = odx, OutDy = ody };
            if (smooth)
            {
                double opp = Math.Sqrt(nd.InDx * nd.InDx + nd.InDy * nd.InDy);
                double cur = Math.Sqrt(odx * odx + ody * ody);
                // A zero-length handle on either side has no direction to keep, so the opposite
                // handle is left as it was.
                if (opp > 1e-9 && cur > 1e-9) nd = nd with { InDx = -odx / cur * opp, InDy = -ody / cur * opp };
            }
        }
        else
        {
            nd = nd with { InDx = odx, InDy = ody };
            if (smooth)
            {
                double opp = Math.Sqrt(nd.OutDx * nd.OutDx + nd.OutDy * nd.OutDy);
                double cur = Math.Sqrt(odx * odx + ody * ody);
                if (opp > 1e-9 && cur > 1e-9) nd = nd with { OutDx = -odx / cur * opp, OutDy = -ody / cur * opp };
            }
        }
        n[index] = nd;
        return n;
    }

    /// <summary>Index of the segment nearest a %-of-slide point (for insert-on-click), found by sampling each segment at fixed parameter steps.</summary>
    public static (int Segment, double T, double Dist) Nearest(IReadOnlyList<PathNode> nodes, bool closed, double x, double y, int stepsPerSegment = 32)
    {
        var segs = PathSampler.Segments(nodes, closed);
        // Dist stays at double.MaxValue and Segment at -1 when the path has no segments, for
        // example a single node.
        var best = (Segment: -1, T: 0.0, Dist: double.MaxValue);
        for (int s = 0; s < segs.Count; s++)
        {
            var seg = segs[s];
            for (int k = 0; k <= stepsPerSegment; k++)
            {
                // With the default 32 steps the result is accurate to 1/32 in t, not an exact
                // projection onto the curve.
                double t = (double)k / stepsPerSegment;
                double px = PathSampler.Cubic(seg.x0, seg.c1x, seg.c2x, seg.x3, t);
                double py = PathSampler.Cubic(seg.y0, seg.c1y, seg.c2y, seg.y3, t);
                double d = Math.Sqrt((px - x) * (px - x) + (py - y) * (py - y));
                if (d < best.Dist) best = (s, t, d);
            }
        }
        return best;
    }
}
