using System;
using System.Collections.Generic;
using NortaRo.Core.Model;

namespace NortaRo.Core.Animation;

/// <summary>One sample along a path: slide-%, with the gesture angle (degrees, atan2 in stage pixels, 0 = moving right).</summary>
public readonly record struct PathSample(double X, double Y, double AngleDeg);

/// <summary>
/// Converts a <see cref="MotionPathSpec"/>'s %-of-slide node graph into a flat
/// polyline of stage pixels (for the canvas visual), its total length, or a
/// fixed-count list of samples evenly spaced by traveled distance — all
/// sharing the same curve math.
/// </summary>
public static class PathSampler
{
    /// <summary>Flatten steps per cubic segment.</summary>
    public const int FlattenSteps = 24;

    /// <summary>Default sample count for Animate-tab authoring/approximation.</summary>
    public const int DefaultSampleCount = 48;

    /// <summary>Sample-count safety cap.</summary>
    public const int MaxSamples = 200;

    /// <summary>
    /// Per-segment (p0x, p0y, c1x, c1y, c2x, c2y, p3x, p3y) in slide-%, each
    /// segment's outgoing handle at its start node and incoming at its end node.
    /// A closing segment between the last and first node exists only when the
    /// path is closed AND has at least 3 nodes (a 2-node "closed" path would
    /// double back along itself instead of curving, so it's drawn open).
    /// </summary>
    public static IReadOnlyList<(double x0, double y0, double c1x, double c1y, double c2x, double c2y, double x3, double y3)> Segments(IReadOnlyList<PathNode> nodes, bool closed)
    {
        var segs = new List<(double, double, double, double, double, double, double, double)>();
        // A closed path with 2 nodes gets 1 segment, not 2; fewer than 2 open nodes give no
        // segments at all.
        int n = closed && nodes.Count > 2 ? nodes.Count : nodes.Count - 1;
        for (int i = 0; i < n; i++)
        {
            var a = nodes[i];
            var b = nodes[(i + 1) % nodes.Count];
            segs.Add((a.X, a.Y, a.X + a.OutDx, a.Y + a.OutDy, b.X + b.InDx, b.Y + b.InDy, b.X, b.Y));
        }
        return segs;
    }

    /// <summary>One cubic-Bézier coordinate at parameter <paramref name="t"/> (0-1).</summary>
    public static double Cubic(double p0, double p1, double p2, double p3, double t)
    {
        double u = 1 - t;
        // Bernstein form; t = 0 returns p0 exactly and t = 1 returns p3 exactly, so segment ends
        // meet without gaps.
        return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }

    /// <summary>
    /// Polyline (stage px) through every segment at <see cref="FlattenSteps"/>
    /// even parameter steps, shared segment ends added once. A path without
    /// segments yields its first node alone.
    /// </summary>
    public static List<(double x, double y)> Flatten(IReadOnlyList<PathNode> nodes, bool closed, double stageWidth, double stageHeight)
    {
        double pxX = stageWidth / 100.0, pxY = stageHeight / 100.0;
        var pts = new List<(double, double)>();
        if (nodes.Count == 0) return pts;

        foreach (var (x0, y0, c1x, c1y, c2x, c2y, x3, y3) in Segments(nodes, closed))
        {
            // Each later segment skips i = 0 because its start equals the previous segment's end,
            // so points are not duplicated; 24 steps give 25 points for one segment and 49 for
            // two.
            for (int i = pts.Count == 0 ? 0 : 1; i <= FlattenSteps; i++)
            {
                double t = (double)i / FlattenSteps;
                pts.Add((Cubic(x0, c1x, c2x, x3, t) * pxX, Cubic(y0, c1y, c2y, y3, t) * pxY));
            }
        }

        // Keeps the one-node case non-empty so Sample can always read pts[0].
        if (pts.Count == 0) pts.Add((nodes[0].X * pxX, nodes[0].Y * pxY));
        return pts;
    }

    /// <summary>Total length (px) of the spec's flattened polyline. Doesn't depend on sample count.</summary>
    public static double Length(MotionPathSpec spec, double stageWidth, double stageHeight)
    {
        var pts = Flatten(spec.Nodes, spec.Closed, stageWidth, stageHeight);
        double total = 0;
        for (int i = 1; i < pts.Count; i++)
            total += Distance(pts[i - 1], pts[i]);
        return total;
    }

    /// <summary>
    /// <paramref name="count"/>+1 evenly-spaced-by-traveled-distance samples
    /// along the spec's flattened path (endpoints included), converted back to
    /// slide-%, each carrying the direction of the polyline step it lies on.
    /// Reverse flips the sample order and turns each angle by 180°.
    /// </summary>
    public static IReadOnlyList<PathSample> Sample(MotionPathSpec spec, int count, double stageWidth, double stageHeight)
    {
        // count 0 would divide by zero in the target computation, so at least 1 interval, giving
        // at least 2 samples.
        count = Math.Clamp(count, 1, MaxSamples);
        var pts = Flatten(spec.Nodes, spec.Closed, stageWidth, stageHeight);

        var cumDist = new double[pts.Count];
        for (int i = 1; i < pts.Count; i++)
            cumDist[i] = cumDist[i - 1] + Distance(pts[i - 1], pts[i]);
        // Flatten never returns an empty list for a non-empty node list, so this index is valid
        // then; a spec with no nodes would fail here.
        double totalDist = cumDist[cumDist.Length - 1];

        var list = new List<PathSample>(count + 1);
        int seg = 1;
        for (int i = 0; i <= count; i++)
        {
            // Even spacing by distance, not by curve parameter: with totalDist 100 and count 4,
            // targets are 0, 25, 50, 75 and 100 px.
            double target = totalDist * i / count;
            while (seg < pts.Count - 1 && cumDist[seg] < target) seg++;

            // A single point or zero-length path has no direction, so every sample sits on the
            // first point with angle 0.
            if (pts.Count == 1 || totalDist < 1e-9)
            {
                list.Add(new PathSample(pts[0].x * 100 / stageWidth, pts[0].y * 100 / stageHeight, 0));
                continue;
            }

            var a = pts[seg - 1];
            var b = pts[seg];
            double total = cumDist[seg] - cumDist[seg - 1];
            // Zero-length steps, from coincident handles, would otherwise divide by zero.
            double frac = total < 1e-12 ? 0 : (target - cumDist[seg - 1]) / total;
            double xp = a.x + (b.x - a.x) * frac;
            double yp = a.y + (b.y - a.y) * frac;
            // Angles are taken in stage pixels, not slide-%, so a diagonal on a non-square stage
            // gets its on-screen angle.
            double theta = Math.Atan2(b.y - a.y, b.x - a.x) * 180 / Math.PI;
            list.Add(new PathSample(xp * 100 / stageWidth, yp * 100 / stageHeight, theta));
        }

        if (spec.Reverse)
        {
            list.Reverse();
            for (int i = 0; i < list.Count; i++)
                list[i] = list[i] with { AngleDeg = NormalizeAngle(list[i].AngleDeg + 180) };
        }
        return list;
    }

    /// <summary>Suggested authoring/XML sample count: more nodes get more samples, within the default and the cap.</summary>
    public static int SuggestedSampleCount(MotionPathSpec spec)
        => Math.Clamp(Math.Max(DefaultSampleCount, spec.Nodes.Count * 8), DefaultSampleCount, MaxSamples);

    /// <summary>Linearly interpolates a sample list at <paramref name="progress"/> (0-1), shortest-angle for the angle between samples.</summary>
    public static PathSample At(IReadOnlyList<PathSample> samples, double progress)
    {
        if (samples.Count == 0) return default;
        double scaled = Math.Clamp(progress, 0, 1) * (samples.Count - 1);
        int i = (int)Math.Floor(scaled);
        if (i >= samples.Count - 1) return samples[^1];
        double f = scaled - i;
        var a = samples[i]; var b = samples[i + 1];
        // Interpolating through ShortestDelta turns from 170° to -170° by 20°, not by -340°; the
        // result may leave (-180, 180].
        return new PathSample(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, a.AngleDeg + ShortestDelta(a.AngleDeg, b.AngleDeg) * f);
    }

    private static double Distance((double x, double y) a, (double x, double y) b)
        => Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));

    /// <summary>Wraps an angle into (-180, 180].</summary>
    private static double NormalizeAngle(double deg)
    {
        // The C# remainder keeps the sign of deg, so negative input stays negative before the
        // range checks.
        deg %= 360;
        if (deg > 180) return deg - 360;
        if (deg <= -180) return deg + 360;
        return deg;
    }

    private static double ShortestDelta(double from, double to) => NormalizeAngle(to - from);
}

/// <summary>Clip insets (%) from each slide edge plus a circle value. Fully-open all sides is <see cref="None"/>.</summary>
public readonly record struct RevealClip(double Left = 0, double Top = 0, double Right = 0, double Bottom = 0, double Circle = double.NaN)
{
    public static RevealClip None { get; } = new(0, 0, 0, 0, double.NaN);
    /// <summary>
    /// NaN Circle means no circle clip; insets up to 1e-9 count as open to absorb rounding.
    /// </summary>
    public bool IsNone => Left <= 1e-9 && Top <= 1e-9 && Right <= 1e-9 && Bottom <= 1e-9 && double.IsNaN(Circle);
}
