namespace NortaRo.Core.Animation;

//
// A small bank of standard shapes. They are pixel-authored and converted once into the
// stage-percent basis.
//

/// <summary>
/// Creates a stage-percent-native <see cref="MotionPathSpec"/> for a standard shape, scaled
/// to the full-slide displacement the author dragged out.
/// </summary>
public static class MotionPathFactory
{
    /// <summary>The quarter-circle Bezier control ratio, 4(√2 − 1)/3.</summary>
    private const double CircleKappa = 0.5522847498;

    private const int ZigZagSegments = 6;
    private const double ZigZagAmplitude = 0.12;

    /// <summary>A normalized (percentage-based) path of the requested kind.</summary>
    public static MotionPathSpec Create(
        MotionPathKind kind, double dxPx, double dyPx, double stageWidth, double stageHeight)
    {
        var pixels = BuildPx(kind, dxPx, dyPx);
        // X components scale by the stage width, Y components by the stage height.
        double scaleX = 100 / Math.Max(1, stageWidth);
        // Max(1, ...) avoids dividing by zero for an empty stage; on a 1000 by 500 stage, 200 px
        // across is 20 and 200 px down is 40.
        double scaleY = 100 / Math.Max(1, stageHeight);
        var nodes = pixels.Select(n => new PathNode(
            n.X * scaleX,
            n.Y * scaleY,
            n.InDx * scaleX,
            n.InDy * scaleY,
            n.OutDx * scaleX,
            n.OutDy * scaleY)).ToList();
        return new MotionPathSpec
        {
            Kind = kind,
            Name = Label(kind),
            Nodes = nodes,
            Closed = kind == MotionPathKind.Circle,
        };
    }

    /// <summary>Human label for a path kind.</summary>
    public static string Label(MotionPathKind kind) => kind switch
    {
        MotionPathKind.ZigZag => "Zig-zag",
        MotionPathKind.Freeform => "Custom path",
        _ => kind.ToString(),
    };

    private static List<PathNode> BuildPx(MotionPathKind kind, double dx, double dy)
    {
        // Length of the drag in pixels; the shapes that depend on length scale with it, and the
        // drag direction orients Arc, Curve and ZigZag.
        double length = Math.Sqrt((dx * dx) + (dy * dy));
        if (length < 1e-6)
        {
            // A zero-length drag still yields a visible default sweep.
            dx = 200;
            // The fallback is a 200 px move to the right, which is then scaled by the stage width
            // like any other drag.
            dy = 0;
            length = 200;
        }

        // Unit along the drag; (nx, ny) is its left normal.
        double ux = dx / length, uy = dy / length;
        // For a drag to the right (ux = 1, uy = 0) this normal is (0, -1), that is, upward on a
        // y-down stage.
        double nx = uy, ny = -ux;

        switch (kind)
        {
            case MotionPathKind.Arc:
                {
                    double half = length / 2;
                    // Handle length for a quarter circle of radius half; a 200 px drag gives a
                    // radius of 100 and handles of about 55.2.
                    double c = CircleKappa * half;
                    return
                    [
                        new PathNode(0, 0, OutDx: nx * c, OutDy: ny * c),
                        new PathNode(dx / 2 + (nx * half), dy / 2 + (ny * half), InDx: -ux * c, InDy: -uy * c, OutDx: ux * c, OutDy: uy * c),
                        new PathNode(dx, dy, InDx: nx * c, InDy: ny * c),
                    ];
                }
            case MotionPathKind.Curve:
                {
                    // A single broad bow to the left of the direction of travel.
                    double along = length / 3;
                    // Both handles lean the same way along the normal, giving one bow; a 300 px
                    // drag gives handles 100 along and 75 sideways.
                    double bow = length / 4;
                    return
                    [
                        new PathNode(0, 0, OutDx: (ux * along) + (nx * bow), OutDy: (uy * along) + (ny * bow)),
                        new PathNode(dx, dy, InDx: -(ux * along) + (nx * bow), InDy: -(uy * along) + (ny * bow)),
                    ];
                }
            case MotionPathKind.Circle:
                {
                    // The circle ignores the drag direction: its diameter is the drag length, it
                    // starts at the element and runs downward through (r, r), and Create marks it
                    // closed.
                    double r = length / 2;
                    double c = CircleKappa * r;
                    return
                    [
                        new PathNode(0, 0, InDx: -c, OutDx: c),
                        new PathNode(r, r, InDy: -c, OutDy: c),
                        new PathNode(0, 2 * r, InDx: c, OutDx: -c),
                        new PathNode(-r, r, InDy: c, OutDy: -c),
                    ];
                }
            case MotionPathKind.ZigZag:
                {
                    var nodes = new List<PathNode>();
                    for (int i = 0; i <= ZigZagSegments; i++)
                    {
                        double along = (double)i / ZigZagSegments;
                        // The end points stay on the drag line while the inner points alternate
                        // sides by 12% of the length; a 600 px drag swings 72 px.
                        double offset = i == 0 || i == ZigZagSegments
                            ? 0
                            : (i % 2 == 1 ? 1 : -1) * length * ZigZagAmplitude;
                        nodes.Add(new PathNode((dx * along) + (nx * offset), (dy * along) + (ny * offset)));
                    }
                    return nodes;
                }
            default: // Freeform
                return
                [
                    new PathNode(0, 0),
                    new PathNode(dx, dy),
                ];
        }
    }
}
