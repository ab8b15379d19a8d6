using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Animation;

namespace NortaRo.Core.Model;

/// <summary>One display interval on the course timeline.</summary>
public sealed record TimelineSpan
{
    public double Start { get; init; }

    /// <summary>Ignored while <see cref="UntilEnd"/> is set — "to end" tracks the course length live.</summary>
    public double Duration { get; init; }

    public bool UntilEnd { get; init; }

    /// <summary>"To end": present from <paramref name="start"/> until the course finishes.</summary>
    public static TimelineSpan ToEnd(double start = 0) => new() { Start = start, UntilEnd = true };
    public static TimelineSpan Of(double start, double duration) => new() { Start = start, Duration = duration };

    /// <summary>Concrete end for a course <paramref name="timelineLength"/> seconds long.</summary>
    public double GetEnd(double timelineLength) => UntilEnd
        ? System.Math.Max(Start, timelineLength)
        : Start + Duration;
}

/// <summary>
/// A course object's timeline info. The first span is the object's own
/// display interval — <see cref="Start"/>/<see cref="Duration"/>
/// are a two-way view of it.
/// </summary>
public sealed partial class TimelineInfo : ObservableObject
{
    /// <summary>
    /// There is always at least one span, so Spans[0] is safe to read throughout this class.
    /// </summary>
    private IReadOnlyList<TimelineSpan> _spans = [TimelineSpan.ToEnd()];

    public IReadOnlyList<TimelineSpan> Spans
    {
        get => _spans;
        set
        {
            // Spans are kept sorted by start; an empty list falls back
            // to a single span to the end.
            IReadOnlyList<TimelineSpan> next = value is { Count: > 0 }
                ? value.OrderBy(span => span.Start).ToList()
                : [TimelineSpan.ToEnd()];
            // Start and Duration are views of the first span, so they must be notified whenever
            // Spans actually changes.
            if (SetProperty(ref _spans, next))
            {
                OnPropertyChanged(nameof(Start));
                OnPropertyChanged(nameof(Duration));
            }
        }
    }

    [ObservableProperty] public partial AnimationSpec Entrance { get; set; } = AnimationSpec.None;
    [ObservableProperty] public partial AnimationSpec Exit { get; set; } = AnimationSpec.None;
    [ObservableProperty] public partial IReadOnlyList<EmphasisSpec> Emphasis { get; set; } = [];
    [ObservableProperty] public partial IReadOnlyList<MotionPathSpec> Paths { get; set; } = [];

    [JsonIgnore] // view of the first span's start
    public double Start
    {
        get => Spans[0].Start;
        // Negative starts clamp to zero. Setting goes through Spans so the list is re-sorted, and
        // the edited span may no longer be first.
        set => ReplaceFirst(Spans[0] with { Start = System.Math.Max(0, value) });
    }

    [JsonIgnore] // null = ends with the course
    public double? Duration
    {
        get => Spans[0].UntilEnd ? null : Spans[0].Duration;
        // Null switches to to-end and keeps the old Duration value, which is ignored. Negative
        // durations clamp to zero.
        set => ReplaceFirst(value is { } duration
            ? Spans[0] with { Duration = System.Math.Max(0, duration), UntilEnd = false }
            : Spans[0] with { UntilEnd = true });
    }

    /// <summary>
    /// Unlike TimelineSpan.GetEnd, this caps the end at the course length and considers only the
    /// first span.
    /// </summary>
    public double GetEnd(double timelineLength) => Duration is { } duration
        ? System.Math.Min(timelineLength, Start + duration)
        : timelineLength;

    /// <summary>
    /// To-end spans include the final instant. Fixed spans are half-open, so at Start + Duration
    /// the object is already hidden.
    /// </summary>
    public bool IsVisibleAt(double time, double timelineLength) => Spans.Any(span => time >= span.Start && (span.UntilEnd ? time <= timelineLength : time < span.Start + span.Duration));

    /// <summary>
    /// Null assignments, for example from deserialisation, are replaced with None or empty so
    /// readers never see null.
    /// </summary>
    partial void OnEntranceChanged(AnimationSpec value) => Entrance = value ?? AnimationSpec.None;
    partial void OnExitChanged(AnimationSpec value) => Exit = value ?? AnimationSpec.None;
    partial void OnEmphasisChanged(IReadOnlyList<EmphasisSpec> value) => Emphasis = value ?? [];
    partial void OnPathsChanged(IReadOnlyList<MotionPathSpec> value) => Paths = value ?? [];

    private void ReplaceFirst(TimelineSpan first)
    {
        var spans = Spans.ToList();
        spans[0] = first;
        Spans = spans;
    }
}
