namespace NortaRo.Core.Shapes;

/// <summary>One adjust with default and min/max.</summary>
public sealed record AdjustDef(string Name, double Default, double Min, double Max)
{
    /// <summary>
    /// Math.Clamp throws if Min is greater than Max, so each definition needs Min &lt;= Max.
    /// </summary>
    public double Clamp(double v) => Math.Clamp(v, Min, Max);
}

/// <summary>A draggable handle (position + apply adjust) with positions in shape coordinates.</summary>
public sealed record HandleDef(
    string Name,
    Func<double, double, double[], PointD> Position,
    Func<double, double, double[], PointD, double[]> Apply);

/// <summary>2D point.</summary>
public readonly record struct PointD(double X, double Y);

/// <summary>Axis-aligned rectangle.</summary>
public readonly record struct RectD(double X, double Y, double Width, double Height)
{
    /// <summary>
    /// Width and Height are not checked, so a negative Width puts Right left of X.
    /// </summary>
    public double Right => X + Width;
    public double Bottom => Y + Height;
}

/// <summary>A path command: op + parameter points.</summary>
public sealed record PathCmd(char Op, IReadOnlyList<PointD> Points)
{
    /// <summary>
    /// Null when a command carries no points, such as a close command.
    /// </summary>
    public PointD? End => Points.Count > 0 ? Points[^1] : (PointD?)null;
}

/// <summary>An SVG-like path: 2D path commands, bounds, closed/open.</summary>
public sealed record ShapePath(string D, IReadOnlyList<PathCmd> Commands, RectD Bounds, bool IsClosed)
{
    /// <summary>
    /// Commands without points are skipped, so this may yield fewer points than Commands holds.
    /// </summary>
    public IEnumerable<PointD> EndPoints => Commands.Where(c => c.End is not null).Select(c => c.End!.Value);
}
