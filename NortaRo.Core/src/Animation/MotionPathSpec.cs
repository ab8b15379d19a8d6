namespace NortaRo.Core.Animation;

//
// A designer-authored route. The spatial frame is element-relative and stage-percent based.
//
// `MotionPathSpec` is a `record` so that effects compare by value.
//

/// <summary>One anchor on an authored motion path. Distances are stage percentages.</summary>
public readonly record struct PathNode(
    double X,
    double Y,
    double InDx = 0,
    double InDy = 0,
    double OutDx = 0,
    double OutDy = 0)
{
    /// <summary>Returns this node at a new anchor / absolute position.</summary>
    public PathNode MovedTo(double x, double y) => this with { X = x, Y = y };
}

/// <summary>One authored motion route.</summary>
public sealed record MotionPathSpec
{
    /// <summary>The default duration for a custom route, in seconds.</summary>
    public const double DefaultDuration = 1.5;

    /// <summary>
    /// Eight hex characters taken from a fresh Guid, so each new route gets its own short id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N")[..8];
    public string Name { get; set; } = "Path";
    public MotionPathKind Kind { get; set; } = MotionPathKind.Freeform;
    /// <summary>
    /// The default route is a short straight move of 20 stage percent to the right of the element.
    /// </summary>
    public IReadOnlyList<PathNode> Nodes { get; set; } =
    [
        new(0, 0), new(20, 0),
    ];
    public bool Closed { get; set; }
    public double Start { get; set; }
    public double Duration { get; set; } = DefaultDuration;
    public EasingKind Easing { get; set; } = EasingKind.EaseInOut;
    public bool OrientToPath { get; set; }
    /// <summary>
    /// With Relative set, node positions are offsets from the element, which is why the first node
    /// is at the origin.
    /// </summary>
    public bool Relative { get; set; } = true;
    public bool Reverse { get; set; }
    public bool Loop { get; set; }
    /// <summary>
    /// Defaults to one play.
    /// </summary>
    public int Repeat { get; set; } = 1;
    public bool AutoPlay { get; set; } = true;
}
