using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>Resolution helpers for timeline layer, seek and animation behavior.</summary>
public static class TimelineMath
{
    /// <summary>
    /// Resolves where a seek action lands; the result always lies in [0, duration], and a negative
    /// duration clamps it to 0.
    /// </summary>
    public static double ResolveSeek(SeekTimelineAction seek, double currentTime, double duration,
        Func<string, double?>? cuePointTime = null,
        Func<string, double?>? variableValue = null)
    {
        // A variable value overrides the fixed time only when the variable is named and the lookup
        // returns a value.
        var rawTime = seek.VariableName is { } variableName
            && variableValue?.Invoke(variableName) is { } variableTime
                ? variableTime
                : seek.Time;
        double target = seek.Mode switch
        {
            SeekMode.Start => 0,
            SeekMode.End => duration,
            SeekMode.Relative => currentTime + rawTime,
            SeekMode.CuePoint => seek.CuePointId is { } id && cuePointTime?.Invoke(id) is { } t
                ? t : currentTime,
            _ => rawTime,
        };
        // Relative seeks can overshoot either end, e.g. 3 + (-5) gives -2, clamped to 0.
        return Math.Clamp(target, 0, Math.Max(0, duration));
    }

    /// <summary>Layer spans resolved against the timeline length.</summary>
    public static IReadOnlyList<(double Start, double End)> ResolveSpans(
        IReadOnlyList<TimelineSpan> spans, double timelineLength) =>
        [.. spans.OrderBy(s => s.Start).Select(s => (s.Start, End: s.GetEnd(timelineLength)))];

    /// <summary>
    /// An open-ended span before another always counts as overlap, whatever the timeline length.
    /// </summary>
    public static bool HasOverlap(IReadOnlyList<TimelineSpan> spans, double timelineLength)
    {
        var ordered = spans.OrderBy(s => s.Start).ToList();
        for (int i = 0; i < ordered.Count - 1; i++)
            if (ordered[i].UntilEnd || ordered[i].GetEnd(timelineLength) > ordered[i + 1].Start + 1e-9)
                return true;
        return false;
    }

    /// <summary>Move a span along its layer without crossing the neighbours.</summary>
    public static IReadOnlyList<TimelineSpan> MoveSpan(IReadOnlyList<TimelineSpan> spans,
        int index, double newStart, double timelineLength)
    {
        var ordered = spans.OrderBy(s => s.Start).ToList();
        var moved = ordered[index];
        // Index refers to start order, not input order, so callers must use the same ordering.
        double lower = index > 0 ? ordered[index - 1].GetEnd(timelineLength) : 0;
        double start = Math.Max(lower, newStart);
        if (!moved.UntilEnd && index < ordered.Count - 1)
            start = Math.Min(start, ordered[index + 1].Start - moved.Duration);
        // The lower bound wins when the gap is narrower than the span.
        ordered[index] = moved with { Start = Math.Max(lower, start) };
        return ordered;
    }

    /// <summary>Resize a span's visible end without touching others or media bounds.</summary>
    public static IReadOnlyList<TimelineSpan> ResizeSpan(IReadOnlyList<TimelineSpan> spans,
        int index, double newDuration)
    {
        var ordered = spans.OrderBy(s => s.Start).ToList();
        var span = ordered[index];
        // Growth stops at the next span's start; the last span may grow without limit.
        var upper = index < ordered.Count - 1
            ? ordered[index + 1].Start - span.Start : double.PositiveInfinity;
        // Any resize fixes the end, so an open-ended span becomes fixed-length.
        ordered[index] = span with { Duration = Math.Clamp(newDuration, 0, upper), UntilEnd = false };
        return ordered;
    }

    /// <summary>
    /// Occupy the free stretch of the layer where <paramref name="start"/> falls; null when
    /// that point is already covered or no room is left.
    /// </summary>
    public static IReadOnlyList<TimelineSpan>? AddSpan(IReadOnlyList<TimelineSpan> spans,
        double start, double duration, double timelineLength)
    {
        var ordered = spans.OrderBy(s => s.Start).ToList();
        start = Math.Max(0, start);
        if (ordered.Any(s => start >= s.Start && start < s.GetEnd(timelineLength)))
            return null;                                        // already material there
        var next = ordered.FirstOrDefault(s => s.Start > start);
        // Shortened to the gap before the next span, e.g. start 2, next at 3, duration 5 gives
        // length 1.
        double len = next is null ? duration : Math.Min(duration, next.Start - start);
        if (len <= 0) return null;
        ordered.Add(TimelineSpan.Of(start, len));
        return [.. ordered.OrderBy(s => s.Start)];
    }

    /// <summary>The length a timeline must reach to show everything in it.</summary>
    public static double RequiredLength(IEnumerable<TimelineSpan> spans, double currentLength) =>
        spans.Where(s => !s.UntilEnd).Select(s => s.Start + s.Duration)
            .Append(currentLength).Max();

    /// <summary>
    /// Animations and the visible span play within one timeline. When entrance and exit together
    /// exceed the span, both are shortened proportionally to fit.
    /// </summary>
    public static (double Entrance, double Exit) FitAnimations(AnimationSpec entrance,
        AnimationSpec exit, double spanLength)
    {
        double entranceDuration = entrance.Effect == AnimationEffect.None
            ? 0 : Math.Max(0, entrance.Duration);
        double exitDuration = exit.Effect == AnimationEffect.None
            ? 0 : Math.Max(0, exit.Duration);
        double required = entranceDuration + exitDuration;
        // The zero check also guards the division below.
        if (required <= spanLength || required <= 0) return (entranceDuration, exitDuration);
        // E.g. entrance 2 and exit 2 in a 3 s span both become 1.5.
        double ratio = Math.Max(0, spanLength) / required;
        return (entranceDuration * ratio, exitDuration * ratio);
    }
}
