namespace NortaRo.Core.Media.Captions;

/// <summary>
/// Snapping for caption edits. Pure, so it is tested, and shared, so a caption snaps to markers,
/// the playhead and the neighbouring cues wherever it is dragged.
/// </summary>
public static class CaptionSnap
{
    public const double TolerancePixels = 8;

    /// <summary>
    /// The time snapped to the nearest anchor within the tolerance. Time with no anchor in range
    /// stays where it is; anchors beyond the tolerance are never chosen.
    /// </summary>
    public static double Snap(double time, IEnumerable<double> anchors, double tolerance)
    {
        // Starting at the tolerance means an anchor exactly at the tolerance is still taken, and a
        // later anchor at equal distance replaces an earlier one.
        var best = time;
        var bestDistance = tolerance;
        foreach (var anchor in anchors)
        {
            var d = Math.Abs(anchor - time);
            if (d <= bestDistance) { best = anchor; bestDistance = d; }
        }
        return best;
    }

    private const double Epsilon = 1e-9;

    /// <summary>
    /// A cue's start snapping whole, or its end snapping whole, whichever anchor is nearer and
    /// in range. Snapping the two ends independently bends the cue when one end is near an
    /// anchor and the other is not, and when both are near it picks an anchor on each side of
    /// the length and lengthens it to reach it. Moving a cue keeps its length; if neither end
    /// has an anchor in range the cue does not move at all.
    /// </summary>
    public static double SnapMove(double start, double length, IReadOnlyList<double> anchors, double tolerance)
    {
        var end = start + length;
        var snappedStart = Snap(start, anchors, tolerance);
        var snappedEnd = Snap(end, anchors, tolerance);
        var startMoved = snappedStart != start;
        var endMoved = snappedEnd != end;
        // The start's snap wins ties. With start 10, length 2 and anchors 9.9 and 12.05, the start
        // moves 0.1 and the end 0.05, so the result is 12.05 - 2 = 10.05.
        var moved = startMoved && (!endMoved || Math.Abs(snappedStart - start) <= Math.Abs(snappedEnd - end))
            ? snappedStart
            : endMoved ? snappedEnd - length : start;
        // Snapping the end can push the start below zero; this keeps the cue on the timeline.
        return Math.Max(0, moved);
    }

    /// <summary>The times a cue edit can snap to: markers, playhead and the other cues' edges.</summary>
    public static IReadOnlyList<double> Anchors(IEnumerable<(double Start, double End)> others, double playhead, double duration)
    {
        // Zero and the playhead are always anchors; the media end is added only when its duration
        // is known.
        var anchors = new List<double> { 0, playhead };
        if (duration > 0) anchors.Add(duration);
        foreach (var (start, end) in others)
        {
            anchors.Add(start);
            anchors.Add(end);
        }
        return anchors;
    }

    /// <summary>The start of a moved cue: snapped, then clamped onto the timeline.</summary>
    public static double Move(double start, double length, IReadOnlyList<double> anchors, double tolerance, double lower, double upper)
        => Math.Clamp(SnapMove(start, length, anchors, tolerance), lower, Math.Max(lower, upper - length));

    /// <summary>A moved edge, snapped and clamped past the cue's other edge.</summary>
    public static double Edge(double time, bool isStart, double opposite, IReadOnlyList<double> anchors, double tolerance, double lower, double upper)
    {
        var snapped = Snap(time, anchors, tolerance);
        // The 0.2 matches CaptionTimeline.MinCueLength, keeping an edge at least that far from the
        // other one; when the room is smaller, the lower or upper bound wins.
        return isStart
            ? Math.Clamp(snapped, lower, Math.Max(lower, opposite - 0.2))
            : Math.Clamp(snapped, Math.Min(upper, opposite + 0.2), upper);
    }

    /// <summary>
    /// The window a new cue at this time may occupy: the gap between the cues before and after it,
    /// clamped to the media. A gap with no room still returns its edges; the caller decides.
    /// </summary>
    public static (double Start, double End) Gap(IEnumerable<(double Start, double End)> others, double start, double end, double duration)
    {
        var list = others.ToList();
        // Epsilon lets a cue ending exactly at the start count as before it despite rounding. With
        // no cue before, the gap opens at zero.
        var lower = list.Where(c => c.End <= start + Epsilon).Select(c => c.End).DefaultIfEmpty(0).Max();
        // With no cue after and no known duration, the gap is open to double.MaxValue.
        var upper = list.Where(c => c.Start >= end - Epsilon).Select(c => c.Start).DefaultIfEmpty(duration > 0 ? duration : double.MaxValue).Min();
        return (lower, upper);
    }
}
