using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// The resolved geometry of a connector frame: its new position and which
/// way its drag direction points. The caller turns it into an undoable
/// <c>GeometryEdit</c>.
/// </summary>
public readonly record struct ConnectorBox(
    double X, double Y, double Width, double Height, bool FlipH, bool FlipV);

/// <summary>
/// Auto-routed connectors' re-anchoring: a connector whose
/// <see cref="ShapeObject.StartConnection"/> /
/// <see cref="ShapeObject.EndConnection"/> is set follows their host
/// shape's <see cref="ConnectionSites"/> whenever the host moves — so
/// moving a node in a diagram drags its edges.
/// An end without a connection keeps its stored point; the frame always
/// spans the bounding box of the two endpoints, with a reversed drag
/// recorded as flips.
/// </summary>
public static class ConnectorRouter
{
    /// <summary>A connector frame's two drawn endpoints on the slide —
    /// opposite corners of its frame, swapped by its flips.</summary>
    public static (PointD Start, PointD End) Endpoints(SlideObject c)
    {
        // With no flips, start is the top-left corner and end is the bottom-right corner; FlipH
        // swaps the X values and FlipV swaps the Y values.
        var start = new PointD(c.FlipH ? c.X + c.Width : c.X,
                               c.FlipV ? c.Y + c.Height : c.Y);
        var end = new PointD(c.FlipH ? c.X : c.X + c.Width,
                             c.FlipV ? c.Y : c.Y + c.Height);
        return (start, end);
    }

    /// <summary>The frame spanning two endpoints, with drag-direction flips.</summary>
    public static ConnectorBox BoxFor(PointD start, PointD end) => new(
        Math.Min(start.X, end.X), Math.Min(start.Y, end.Y),
        Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y),
        start.X > end.X, start.Y > end.Y);

    /// <summary>
    /// The re-anchored frame of a connector, or <c>null</c> when it has no
    /// live connection into the slide or the frame is already right. Both
    /// ends read the stored points first (no recursion between bound
    /// connectors); a connector counts as changed when its frame differs by
    /// more than a micro-unit.
    /// </summary>
    public static ConnectorBox? Reroute(ShapeObject connector, Func<string, SlideObject?> find)
    {
        if (!ShapeLibrary.IsConnector(connector.Shape)) return null;
        // Both ends start from the stored frame, so an end that is unbound, or whose host isn't
        // found, keeps its drawn point.
        var (start, end) = Endpoints(connector);
        bool bound = false;
        // A connection whose host find can't resolve is treated as unbound for that end.
        if (connector.StartConnection is { } sc && find(sc.ObjectId) is { } sh)
        { start = ConnectionSites.OnSlide(sh, sc.Site); bound = true; }
        if (connector.EndConnection is { } ec && find(ec.ObjectId) is { } eh)
        { end = ConnectionSites.OnSlide(eh, ec.Site); bound = true; }
        // With no resolved host at either end there is nothing to follow, so the stored frame
        // stands.
        if (!bound) return null;

        var box = BoxFor(start, end);
        // The tolerance keeps floating-point drift from rotation maths from reporting a move on
        // every pass.
        const double eps = 1e-6;
        bool same = Math.Abs(box.X - connector.X) < eps
            && Math.Abs(box.Y - connector.Y) < eps
            && Math.Abs(box.Width - connector.Width) < eps
            && Math.Abs(box.Height - connector.Height) < eps
            && box.FlipH == connector.FlipH && box.FlipV == connector.FlipV;
        return same ? null : box;
    }
}
