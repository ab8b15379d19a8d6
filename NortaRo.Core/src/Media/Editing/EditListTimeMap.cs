namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Timeline points from a <see cref="MediaEditList"/> — cuts and speed, which
/// must MOVE them rather than invalidate them or drag them along.
/// </summary>
public sealed class EditListTimeMap : IMediaTimeMap
{
    private readonly MediaEditList _list;
    private readonly double _speed;

    public EditListTimeMap(MediaEditList list, double speed = 1.0)
    {
        _list = list;
        // A zero or negative speed falls back to 1.0, which prevents division by zero and negative
        // times.
        _speed = speed > 0 ? speed : 1.0;
    }

    /// <summary>Speed compresses the clock: an N-second span lasts N/speed.</summary>
    public double? NewLength => _list.Length / _speed;

    public double? Point(double sourceTime)
    {
        var compacted = _list.PointFromSource(sourceTime);
        // A source time that falls in a deleted span maps to null.
        return compacted is { } p ? p / _speed : null;
    }

    /// <summary>
    /// A whole range through the cut at once: start rounded forward, end rounded
    /// backward, so a span straddling a deletion SHRINKS and one sitting entirely
    /// inside it leaves the timeline (null).
    /// </summary>
    public (double NewStart, double NewEnd)? Range(double sourceStart, double sourceEnd)
    {
        var s = _list.FromSource(sourceStart, SnapDirection.Forward);
        var e = _list.FromSource(sourceEnd, SnapDirection.Backward);
        // Spans under one millisecond after snapping count as gone, e.g. a range that shrinks from
        // 2.0 to 2.0005 returns null.
        if (s is null || e is null || e.Value - s.Value < 0.001) return null;
        return (s.Value / _speed, e.Value / _speed);
    }
}
