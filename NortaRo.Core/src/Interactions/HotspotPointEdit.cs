using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Point editing for the contour of a <see cref="HotspotObject"/> on the slide: hit tests on its points and edges, and the commands that move, insert and remove single points.
/// </summary>
public static class HotspotPointEdit
{
    /// <summary>The placement the picture's own polygon and an edited one are carried by.</summary>
    public readonly record struct Frame(double X, double Y, double Width, double Height, double Rotation)
    {
        public static Frame Of(SlideObject o) => new(o.X, o.Y, o.Width, o.Height, o.Rotation);

        /// <summary>Rotated about the centre, the way the renderer turns the picture it is drawn over.</summary>
        public (double X, double Y) ToSlide(double lx, double ly)
        {
            (double sin, double cos) = SinCos();
            double dx = lx - (Width / 2d), dy = ly - (Height / 2d);
            return (X + (Width / 2d) + (dx * cos) - (dy * sin),
                    Y + (Height / 2d) + (dx * sin) + (dy * cos));
        }

        public (double X, double Y) ToLocal(double sx, double sy)
        {
            (double sin, double cos) = SinCos();
            double dx = sx - X - (Width / 2d), dy = sy - Y - (Height / 2d);
            return (Width / 2d + (dx * cos) + (dy * sin),
                    Height / 2d - (dx * sin) + (dy * cos));
        }

        private (double Sin, double Cos) SinCos() => Math.SinCos(Rotation * Math.PI / 180d);
    }

    public const string Description = "Edit Hotspot Points";

    public static List<(double X, double Y)> LocalPoints(Frame f, IReadOnlyList<HotspotPoint> polygon)
        => polygon.Select(p => (p.X * f.Width, p.Y * f.Height)).ToList();

    public static List<(double X, double Y)> SlidePoints(Frame f, IReadOnlyList<HotspotPoint> polygon)
        => polygon.Select(p => f.ToSlide(p.X * f.Width, p.Y * f.Height)).ToList();

    /// <summary>
    /// Re-fits the picture to the points: the points' own box becomes the picture's placement and the points become the share of it each one stands at, so a stored polygon is always <em>inside</em> its own box.
    /// </summary>
    public static (Frame Frame, IReadOnlyList<HotspotPoint> Polygon)? Refit(Frame f, IReadOnlyList<(double X, double Y)> local)
    {
        // A polygon needs at least three points, and one NaN or infinite value would spoil every
        // bound below.
        if (local.Count < 3 || local.Any(p => !double.IsFinite(p.X) || !double.IsFinite(p.Y))) return null;

        double left = local.Min(p => p.X), top = local.Min(p => p.Y);
        double right = local.Max(p => p.X), bottom = local.Max(p => p.Y);
        double width = right - left, height = bottom - top;

        // Under 4 units in either direction the shares would divide by almost nothing.
        if (width < 4 || height < 4) return null;

        (double cx, double cy) = f.ToSlide(left + (width / 2d), top + (height / 2d));
        var picture = new Frame(
            Math.Round(cx - width / 2d, 2), Math.Round(cy - height / 2d, 2),
            Math.Round(width, 2), Math.Round(height, 2), f.Rotation);

        // Each point becomes its share of the new box, so every value falls between 0 and 1.
        var polygon = local.Select(p => new HotspotPoint(
            Math.Round((p.X - left) / width, 4), Math.Round((p.Y - top) / height, 4))).ToList();

        return (picture, polygon);
    }

    /// <summary>The index of the nearest point within <paramref name="radius"/> of the release, a later point winning a tie.</summary>
    public static int? HitPoint(IReadOnlyList<(double X, double Y)> slidePoints, (double X, double Y) p, double radius)
    {
        int? best = null;
        double reach = radius;

        for (int i = 0; i < slidePoints.Count; i++)
        {
            double d = Math.Sqrt(Sq(slidePoints[i].X - p.X) + Sq(slidePoints[i].Y - p.Y));
            // Using <= against the shrinking reach lets a later point at the same distance replace
            // an earlier one.
            if (d <= reach)
            {
                reach = d;
                best = i;
            }
        }

        return best;
    }

    /// <summary>
    /// The edge under the release and where on it, the point is the foot of the perpendicular, not the release: the new point lands on the line you are releasing on. The segment runs from a slide point to the next one, and the index returned is where a new point is inserted.
    /// </summary>
    public static (int Index, double X, double Y)? HitEdge(IReadOnlyList<(double X, double Y)> slidePoints, (double X, double Y) p, double radius)
    {
        (int Index, double X, double Y)? best = null;
        double reach = radius;

        for (int i = 0; i < slidePoints.Count; i++)
        {
            (double X, double Y) a = slidePoints[i];
            (double X, double Y) b = slidePoints[(i + 1) % slidePoints.Count];
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            // A zero-length edge (two points on top of each other) measures from its start instead
            // of dividing by zero.
            double t = lengthSquared < 1e-12 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared, 0, 1);
            (double X, double Y) foot = (a.X + t * dx, a.Y + t * dy);
            double d = Math.Sqrt(Sq(foot.X - p.X) + Sq(foot.Y - p.Y));
            if (d <= reach)
            {
                reach = d;
                // i + 1 places the new point between the edge's two ends.
                best = (i + 1, foot.X, foot.Y);
            }
        }

        return best;
    }

    /// <summary>The one command a gesture ships with: the geometry, from the frame it started in, that is what makes every
    /// step one <em>Edit Hotspot Points</em> and not a box move beside a polygon move.</summary>
    public static PropertyBatchCommand? Apply(HotspotObject hotspot, Frame f, IReadOnlyList<(double X, double Y)> local)
    {
        // Refit rejects degenerate results, and then the gesture adds no command.
        if (Refit(f, local) is not var (g, polygon)) return null;

        return new PropertyBatchCommand(Description,
        [
            EditorCommands.Write(hotspot, nameof(HotspotObject.X),      g.X, Breakpoint.Desktop),
            EditorCommands.Write(hotspot, nameof(HotspotObject.Y),      g.Y, Breakpoint.Desktop),
            EditorCommands.Write(hotspot, nameof(HotspotObject.Width),  g.Width, Breakpoint.Desktop),
            EditorCommands.Write(hotspot, nameof(HotspotObject.Height), g.Height, Breakpoint.Desktop),
            ShapeCommands.PlainWrite(hotspot, nameof(HotspotObject.Polygon), polygon!),
        ]);
    }

    /// <summary>Moving one point of the contour; the rest are read from <paramref name="startLocal"/> as the gesture began.</summary>
    public static PropertyBatchCommand? MovePoint(HotspotObject hotspot, Frame start, IReadOnlyList<(double X, double Y)> startLocal, int index, (double X, double Y) to)
    {
        if (index < 0 || index >= startLocal.Count) return null;

        var local = startLocal.ToList();
        // The pointer arrives in slide space; the start frame turns it into local space so that
        // only this point moves.
        local[index] = start.ToLocal(to.X, to.Y);
        return Apply(hotspot, start, local);
    }

    /// <summary>Adding one point at <paramref name="at"/>, in slide space, usually the foot found by <see cref="HitEdge"/>.
    /// <paramref name="insertAt"/> is the index it lands at, the point that was at that index moves up one.</summary>
    public static PropertyBatchCommand? InsertPoint(HotspotObject hotspot, int insertAt, (double X, double Y) at)
    {
        IReadOnlyList<HotspotPoint>? polygon = hotspot.Polygon;
        // Polygons are capped at 200 points; insertAt may equal Count to append after the last
        // point.
        if (polygon is null || insertAt < 0 || insertAt > polygon.Count || polygon.Count >= 200) return null;

        Frame f = Frame.Of(hotspot);
        List<(double X, double Y)> local = LocalPoints(f, polygon);

        local.Insert(insertAt, f.ToLocal(at.X, at.Y));
        return Apply(hotspot, f, local);
    }

    public static PropertyBatchCommand? RemovePoint(HotspotObject hotspot, int index)
    {
        IReadOnlyList<HotspotPoint>? polygon = hotspot.Polygon;
        // Three points is the least a contour may keep, so removing is refused there.
        if (polygon is null || polygon.Count <= 3 || index < 0 || index >= polygon.Count) return null;

        Frame f = Frame.Of(hotspot);
        List<(double X, double Y)> local = LocalPoints(f, polygon);
        local.RemoveAt(index);
        return Apply(hotspot, f, local);
    }

    private static double Sq(double v) => v * v;
}
