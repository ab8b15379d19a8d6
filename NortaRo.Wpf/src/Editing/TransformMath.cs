using System.Windows;

namespace NortaRo.Wpf.Editing;

/// <summary>Which handle of a selection box is being dragged.</summary>
public enum HandleKind
{
    None,
    /// <summary>Rotates the selection.</summary>
    Rotate,
    /// <summary>Moves the whole selection.</summary>
    Move,
    TopLeft, Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left,
}

/// <summary>
/// Pure geometry for direct manipulation: hit-testing, rotated bounds, anchored-edge
/// resizing in rotated space, and rotation angle math. No rendering or UI.
/// </summary>
public static class TransformMath
{
    /// <summary>The eight scaling handles.</summary>
    public static IReadOnlyList<HandleKind> ResizeHandles { get; } =
    [
        HandleKind.TopLeft, HandleKind.Top, HandleKind.TopRight, HandleKind.Right,
        HandleKind.BottomRight, HandleKind.Bottom, HandleKind.BottomLeft,
        HandleKind.Left,
    ];

    /// <summary>Which rectangle edges a resize handle moves.</summary>
    public static RectEdges EdgesOf(HandleKind h) => h switch
    {
        HandleKind.TopLeft => RectEdges.Left | RectEdges.Top,
        HandleKind.Top => RectEdges.Top,
        HandleKind.TopRight => RectEdges.Top | RectEdges.Right,
        HandleKind.Right => RectEdges.Right,
        HandleKind.BottomRight => RectEdges.Right | RectEdges.Bottom,
        HandleKind.Bottom => RectEdges.Bottom,
        HandleKind.BottomLeft => RectEdges.Left | RectEdges.Bottom,
        HandleKind.Left => RectEdges.Left,
        _ => RectEdges.None,
    };

    public static bool IsCorner(HandleKind h) => h is HandleKind.TopLeft or HandleKind.TopRight
        or HandleKind.BottomRight or HandleKind.BottomLeft;

    /// <summary>Where a handle's point sits on a rect.</summary>
    public static Point HandlePoint(Rect r, HandleKind h) => h switch
    {
        HandleKind.TopLeft => r.TopLeft,
        HandleKind.Top => new Point(r.Left + r.Width / 2, r.Top),
        HandleKind.TopRight => r.TopRight,
        HandleKind.Right => new Point(r.Right, r.Top + r.Height / 2),
        HandleKind.BottomRight => r.BottomRight,
        HandleKind.Bottom => new Point(r.Left + r.Width / 2, r.Bottom),
        HandleKind.BottomLeft => r.BottomLeft,
        HandleKind.Left => new Point(r.Left, r.Top + r.Height / 2),
        _ => new Point(r.Left + r.Width / 2, r.Top + r.Height / 2),
    };

    /// <summary>Rotates <paramref name="p"/> about <paramref name="center"/> by <paramref name="degrees"/> (clockwise on screen).</summary>
    public static Point Rotate(Point p, Point center, double degrees)
    {
        // Short-circuits so a zero angle returns the input point exactly.
        if (degrees == 0) return p;
        double rad = degrees * Math.PI / 180.0;
        double cos = Math.Cos(rad), sin = Math.Sin(rad);
        double dx = p.X - center.X, dy = p.Y - center.Y;
        return new Point(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
    }

    public static Point Center(Rect r) => new(r.X + r.Width / 2, r.Y + r.Height / 2);

    /// <summary>A rect contains a point when the point is un-rotated into the rect's space.</summary>
    public static bool Contains(Rect r, double rotation, Point p, double tolerance = 0)
    {
        Point local = Rotate(p, Center(r), -rotation);
        Rect rr = r;
        if (tolerance > 0) rr.Inflate(tolerance, tolerance);
        return rr.Contains(local);
    }

    /// <summary>Axis-aligned bounds of a rotated rect (equal to the rect at rotation 0).</summary>
    public static Rect RotatedBounds(Rect r, double rotation)
    {
        // Short-circuits at 0 and at any multiple of 360, so unrotated rects come back exactly
        // rather than through trigonometric rounding.
        if (NormalizeAngle(rotation) == 0) return r;
        Point c = Center(r);
        Point[] corners =
        [
            Rotate(r.TopLeft, c, rotation),
            Rotate(r.TopRight, c, rotation),
            Rotate(r.BottomRight, c, rotation),
            Rotate(r.BottomLeft, c, rotation),
        ];
        double minX = corners.Min(p => p.X), minY = corners.Min(p => p.Y);
        return new Rect(minX, minY, corners.Max(p => p.X) - minX, corners.Max(p => p.Y) - minY);
    }

    /// <summary>Normalizes to [0, 360).</summary>
    public static double NormalizeAngle(double deg)
    {
        double d = deg % 360;
        if (d < 0) d += 360;
        // Guards against values a hair under 360 that would otherwise be returned in place of 0,
        // keeping the result inside [0, 360).
        return Math.Abs(d - 360) < 1e-9 ? 0 : d;
    }

    /// <summary>
    /// Resizes a rotated rect by dragging <paramref name="handle"/> to <paramref name="pointer"/>
    /// (slide space). The pointer is un-rotated into the rect's local space, the dragged edges
    /// follow it, and the opposite edges stay anchored; the result keeps the same
    /// rotation. Honors minimum size, corner-handle aspect lock, and resize-from-center.
    /// </summary>
    public static Rect Resize(
        Rect original, double rotation, HandleKind handle, Point pointer,
        bool keepAspect = false, bool fromCenter = false, double minSize = 1)
    {
        Point center = Center(original);
        // The pointer is un-rotated about the original center so the edge comparisons below work
        // in the rect's own axes; at 30° a drag along the rotated right edge becomes a plain
        // change in X.
        Point p = Rotate(pointer, center, -rotation);
        double left = original.Left, top = original.Top, right = original.Right, bottom = original.Bottom;
        RectEdges edges = EdgesOf(handle);
        // Each dragged edge is clamped against the opposite one so the size never falls below
        // minSize, even when the pointer crosses over the anchored side.
        if (edges.HasFlag(RectEdges.Left)) left = Math.Min(p.X, right - minSize);
        if (edges.HasFlag(RectEdges.Right)) right = Math.Max(p.X, left + minSize);
        if (edges.HasFlag(RectEdges.Top)) top = Math.Min(p.Y, bottom - minSize);
        if (edges.HasFlag(RectEdges.Bottom)) bottom = Math.Max(p.Y, top + minSize);
        // Mirroring about the original center moves the opposite edge by the same amount, so a
        // left edge pulled 10 units out pushes the right edge 10 units out too.
        if (fromCenter)
        {
            if (edges.HasFlag(RectEdges.Left)) right = center.X + (center.X - left);
            if (edges.HasFlag(RectEdges.Right)) left = center.X - (right - center.X);
            if (edges.HasFlag(RectEdges.Top)) bottom = center.Y + (center.Y - top);
            if (edges.HasFlag(RectEdges.Bottom)) top = center.Y - (bottom - center.Y);
        }
        // Only corner handles lock aspect; edge handles always stretch freely. A zero-sized
        // original is skipped because the factor would divide by zero.
        if (keepAspect && IsCorner(handle) && original.Width > 0 && original.Height > 0)
        {
            // The larger of the two scale factors wins, so the box grows to cover the pointer on
            // both axes. For example, 100×50 dragged to 150×60 gives max(1.5, 1.2) = 1.5, which
            // yields 150×75.
            double factor = Math.Max((right - left) / original.Width, (bottom - top) / original.Height);
            double w = original.Width * factor, h = original.Height * factor;
            if (fromCenter)
            {
                left = center.X - w / 2; right = center.X + w / 2;
                top = center.Y - h / 2; bottom = center.Y + h / 2;
            }
            else
            {
                // Without center mode, the edge opposite the handle stays fixed and the dragged
                // side absorbs the new length.
                if (edges.HasFlag(RectEdges.Left)) left = right - w; else right = left + w;
                if (edges.HasFlag(RectEdges.Top)) top = bottom - h; else bottom = top + h;
            }
        }
        var local = new Rect(left, top, Math.Max(minSize, right - left), Math.Max(minSize, bottom - top));
        if (NormalizeAngle(rotation) == 0) return local;
        // Local edits shift the center, and that shift lies in rotated space. Rotating the new
        // center back about the old one keeps the anchored edges fixed on screen; the size carries
        // over unchanged.
        Point c2 = Rotate(Center(local), center, rotation);
        return new Rect(c2.X - local.Width / 2, c2.Y - local.Height / 2, local.Width, local.Height);
    }

    /// <summary>
    /// Moves/resizes <paramref name="r"/> so it maps from <paramref name="from"/> onto
    /// <paramref name="to"/> (multi-select group transforms).
    /// </summary>
    public static Rect MapRect(Rect r, Rect from, Rect to)
    {
        // A zero-width or zero-height source falls back to scale 1 on that axis, which avoids
        // division by zero for a group lined up on one axis.
        double sx = from.Width > 0 ? to.Width / from.Width : 1;
        double sy = from.Height > 0 ? to.Height / from.Height : 1;
        return new Rect(
            to.X + (r.X - from.X) * sx,
            to.Y + (r.Y - from.Y) * sy,
            Math.Max(1, r.Width * sx),
            Math.Max(1, r.Height * sy));
    }

    /// <summary>Union of a set of rectangles (group bounds).</summary>
    public static Rect Union(IEnumerable<Rect> rects)
    {
        // Rect.Empty is the identity for Union, so an empty sequence returns Rect.Empty, not a
        // zero-sized rect at the origin.
        Rect b = Rect.Empty;
        foreach (Rect r in rects) b.Union(r);
        return b;
    }

    /// <summary>
    /// The rotation from the drag center to the pointer, in [0, 360). With 0 at "above"
    /// (12 o'clock), increasing clockwise. Optionally snapped to a step.
    /// </summary>
    public static double AngleTo(Point center, Point pointer, double step = 0)
    {
        // Arguments are given as (dx, -dy) rather than (dy, dx), so 0° points up and angles grow
        // clockwise on screen, where Y points down. A pointer straight right of center gives 90.
        double a = Math.Atan2(pointer.X - center.X, -(pointer.Y - center.Y)) * 180.0 / Math.PI;
        // Snapping happens before normalizing, so -4° with a 15° step rounds to 0 and does not
        // turn into 345°.
        if (step > 0) a = Math.Round(a / step) * step;
        return NormalizeAngle(a);
    }
}
