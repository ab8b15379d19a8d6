using System.Reflection;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Core.Commands;

/// <summary>Undoable shape edits: adjustments, arrowheads, and moving a connector end.</summary>
public static class ShapeCommands
{
    public const string AdjustDescription = "Adjust Shape";
    public const string ConnectorEndDescription = "Move Connector End";

    /// <summary>
    /// A write to a public instance property found by name, read and set through
    /// closures so the prior value can be put back on undo.
    /// </summary>
    public static PropertyWrite PlainWrite(object target, string propertyName, object? value)
    {
        // Only public instance properties are found; a bad name throws here when the command is
        // built rather than later when it runs.
        var prop = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public)
            ?? throw new ArgumentException(target.GetType().Name + " has no property '" + propertyName + "'.", nameof(propertyName));
        // The prior value is read through the getter when the write runs, which is what lets undo
        // restore it.
        return new PropertyWrite(target, propertyName, () => prop.GetValue(target), v => prop.SetValue(target, v), value);
    }

    public static IModelCommand SetAdjust(ShapeObject shape, IReadOnlyList<double> adjust) =>
        new PropertyBatchCommand(AdjustDescription, PlainWrite(shape, nameof(ShapeObject.Adjust), adjust.ToArray()));

    /// <summary>One end's arrowhead — they are independent, and read by their own flag.</summary>
    public static IModelCommand SetArrowhead(ShapeObject shape, bool start, ArrowheadKind kind) =>
        new PropertyBatchCommand(start ? "Start Arrowhead" : "End Arrowhead",
            PlainWrite(shape, start ? nameof(ShapeObject.ArrowStart) : nameof(ShapeObject.ArrowEnd), kind));

    /// <summary>The writes a connector's span takes: its box, flips withal.</summary>
    public static IEnumerable<PropertyWrite> BoxWrites(ShapeObject c, ConnectorBox b)
    {
        // The box values are rounded to two decimal places; for example, 10.456 is stored as
        // 10.46.
        yield return PlainWrite(c, nameof(ShapeObject.X), Math.Round(b.X, 2));
        yield return PlainWrite(c, nameof(ShapeObject.Y), Math.Round(b.Y, 2));
        yield return PlainWrite(c, nameof(ShapeObject.Width), Math.Round(b.Width, 2));
        yield return PlainWrite(c, nameof(ShapeObject.Height), Math.Round(b.Height, 2));
        yield return PlainWrite(c, nameof(ShapeObject.FlipH), b.FlipH);
        yield return PlainWrite(c, nameof(ShapeObject.FlipV), b.FlipV);
    }

    public static IModelCommand MoveConnectorEnd(ShapeObject c, bool start, PointD point, ConnectorEnd? glue)
    {
        // The end that is not being moved keeps its current point, and the box is rebuilt from
        // that point and the new one.
        var (start0, end) = ConnectorRouter.Endpoints(c);
        var box = start ? ConnectorRouter.BoxFor(point, end) : ConnectorRouter.BoxFor(start0, point);
        var writes = BoxWrites(c, box).ToList();
        // The glue is written with the box as one batch, so undo restores the position and the
        // connection together; a null glue leaves that end free.
        writes.Add(PlainWrite(c, start ? nameof(ShapeObject.StartConnection) : nameof(ShapeObject.EndConnection), glue));
        return new PropertyBatchCommand(ConnectorEndDescription, writes);
    }

    /// <summary>
    /// The connector boxes that follow a shape set that moved: a connector glued to any
    /// of them at either end is rerouted from where those shapes now stand; one that cannot be
    /// rerouted keeps the box it has. Reads the model rather than the live drag.
    /// </summary>
    public static List<PropertyWrite> RerouteWrites(IEnumerable<SlideObject> allObjects,
        ISet<string> movedIds, Func<string, SlideObject?> find)
    {
        var writes = new List<PropertyWrite>();
        foreach (var c in allObjects.OfType<ShapeObject>())
        {
            if (!ShapeLibrary.IsConnector(c.Shape)) continue;
            // A connector counts when either end is glued to a shape that moved, and it is
            // rerouted once even if both ends are.
            var glued = c.StartConnection is { } start && movedIds.Contains(start.ObjectId)
                || c.EndConnection is { } end && movedIds.Contains(end.ObjectId);
            if (!glued) continue;
            var box = ConnectorRouter.Reroute(c, find)
                ?? new ConnectorBox(c.X, c.Y, c.Width, c.Height, c.FlipH, c.FlipV);
            writes.AddRange(BoxWrites(c, box));
        }
        return writes;
    }
}
