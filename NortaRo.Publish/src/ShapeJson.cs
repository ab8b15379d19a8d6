using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Shapes.Icons;

namespace NortaRo.Publish;

/// <summary>
/// Serializes a shape's outline for the Html5 player: its SVG-path-space <c>d</c>, the
/// reference box's size, the outline's closure, and — for connectors — the two ends' arrowhead
/// paths in that same space.
/// </summary>
internal static class ShapeJson
{
    /// <summary>
    /// Only w and h are rounded to this many decimals; d is written as the outline produces it.
    /// </summary>
    private const int Decimals = 2;

    /// <summary>The shape's <c>geometry</c> node, or null for an object with no outline.</summary>
    public static JsonObject? Geometry(ShapeObject s)
    {
        // This check runs before the Icon branch, so an Icon reaches IconGeometry only when the
        // library counts it as a path shape.
        if (!ShapeLibrary.IsPathShape(s.Shape)) return null;
        if (s.Shape == ShapeKind.Icon) return IconGeometry(s);

        // The outline is built at the shape's own size, so d, w and h share one space. For
        // example, a 200 by 80 shape gives a d within 0..200, 0..80.
        var path = ShapeOutlines.Of(s, s.Width, s.Height);
        var geometry = new JsonObject
        {
            ["d"] = path.D,
            ["w"] = Math.Round(s.Width, Decimals),
            ["h"] = Math.Round(s.Height, Decimals),
            ["closed"] = path.IsClosed,
        };
        if (ShapeLibrary.IsConnector(s.Shape))
        {
            // Each end's head as {d, filled} in the same 0..w, 0..h space as the line.
            var heads = new JsonArray();
            AddHead(heads, s.ArrowStart, path, atStart: true, s.StrokeWidth);
            AddHead(heads, s.ArrowEnd, path, atStart: false, s.StrokeWidth);
            // When both ends are None, heads is left out entirely rather than written as an empty
            // array.
            if (heads.Count > 0) geometry["heads"] = heads;
        }
        return geometry;
    }

    /// <summary>
    /// An Icon is the glyph its <see cref="ShapeObject.IconId"/> names, in its native 24-unit box
    /// (<see cref="IconOutline.Native"/>) and left un-closed; <c>swScale</c> is the fraction the
    /// swatch is scaled by.
    /// </summary>
    private static JsonObject IconGeometry(ShapeObject s)
    {
        var path = IconOutline.Native(IconOutline.Resolve(s.IconId));
        return new JsonObject
        {
            ["d"] = path.D,
            ["w"] = 24d,
            ["h"] = 24d,
            ["closed"] = false,
            ["icon"] = true,
            ["swScale"] = 0.375,
        };
    }

    private static void AddHead(JsonArray heads, ArrowheadKind kind, ShapePath path, bool atStart, double strokeWidth)
    {
        var head = ArrowheadPath(kind, path, atStart, strokeWidth);
        if (head is null) return;
        heads.Add(new JsonObject { ["d"] = head.D, ["filled"] = head.IsClosed });
    }

    /// <summary>
    /// An end's head — the same generator the canvas draws with, so a Html5 course's connector
    /// shows the head the viewport shows: null when there is no head to draw.
    /// </summary>
    public static ShapePath? ArrowheadPath(ArrowheadKind kind, ShapePath path, bool atStart, double strokeWidth)
    {
        if (kind == ArrowheadKind.None) return null;
        // The start head sits on the first point of the first move-to, and the end head on the
        // outline's last end point. First throws when the path has no 'M' command, and Last throws
        // when EndPoints is empty.
        var head = atStart ? path.Commands.First(c => c.Op == 'M').Points[0] : path.EndPoints.Last();
        // The tangent gives the head its direction at that end, so the arrowhead lines up with the
        // line.
        var (dx, dy) = Arrowheads.Tangent(path, atStart);
        return Arrowheads.Build(kind, head, dx, dy, strokeWidth);
    }
}
