using NortaRo.Core.Animation;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.Core.Export;

/// <summary>
/// A slide's authored mouse-cursor animation (<see cref="MouseCursor"/>) as the course video draws
/// it over the still slide: where the pointer is at any moment, when its click ring shows, and how
/// the slide's time splits into still stretches and moving frames.
/// </summary>
public sealed class VideoCursorTrack
{
    private readonly double _stageWidth;
    private readonly double _stageHeight;
    private readonly IReadOnlyList<PathSample> _samples;

    private VideoCursorTrack(Slide slide, SlideObject pointer, SlideObject? ring, double stageWidth, double stageHeight)
    {
        Slide = slide;
        Pointer = pointer;
        Ring = ring;
        _stageWidth = stageWidth;
        _stageHeight = stageHeight;
        Path = pointer.Timeline.Paths.FirstOrDefault();
        _samples = Path is null ? [] : PathSampler.Sample(Path, PathSampler.SuggestedSampleCount(Path), stageWidth, stageHeight);
        Arrival = Path is null ? 0 : Path.Start + Path.Duration;
    }

    /// <summary>The slide the cursor plays on.</summary>
    public Slide Slide { get; }

    /// <summary>The pointer shape.</summary>
    public SlideObject Pointer { get; }

    /// <summary>The click ring; null when the click draws none.</summary>
    public SlideObject? Ring { get; }

    /// <summary>The pointer's travel; null when it does not move.</summary>
    public MotionPathSpec? Path { get; }

    /// <summary>When the pointer lands, in seconds from the slide's start.</summary>
    public double Arrival { get; }

    /// <summary>The slide's cursor track; null when the slide has no pointer.</summary>
    public static VideoCursorTrack? For(Slide slide, Project project)
    {
        var objects = slide.BaseLayer.AllObjects().ToList();
        if (objects.FirstOrDefault(MouseCursor.IsPointer) is not { } pointer) return null;
        var ring = objects.FirstOrDefault(o => o is ShapeObject { Shape: ShapeKind.Ellipse } && o.Name == MouseCursor.ClickName);
        return new VideoCursorTrack(slide, pointer, ring, project.SlideWidth, project.SlideHeight);
    }

    /// <summary>The pointer box's top-left corner at <paramref name="seconds"/>, in slide units.</summary>
    public (double X, double Y) TopLeftAt(double seconds)
    {
        if (Path is null || _samples.Count == 0) return (Pointer.X, Pointer.Y);
        var phase = Path.Duration <= 0 ? 1 : Math.Clamp((seconds - Path.Start) / Path.Duration, 0, 1);
        var at = PathSampler.At(_samples, Easings.Get(Path.Easing).Evaluate(phase));
        // The samples are offsets from the rest position, in percentages of the slide.
        return (Pointer.X + at.X / 100 * _stageWidth, Pointer.Y + at.Y / 100 * _stageHeight);
    }

    /// <summary>The pointer's tip at <paramref name="seconds"/>, in slide units.</summary>
    public (double X, double Y) TipAt(double seconds)
    {
        var (x, y) = TopLeftAt(seconds);
        var (hx, hy) = MouseCursor.HotSpot(Pointer);
        return (x + hx * Pointer.Width, y + hy * Pointer.Height);
    }

    /// <summary>How far through its showing the click ring is at <paramref name="seconds"/>, 0–1;
    /// null while it is not showing.</summary>
    public double? ClickProgress(double seconds)
    {
        if (Ring is null) return null;
        var (start, length) = RingSpan();
        if (length <= 0 || seconds < start || seconds > start + length) return null;
        return (seconds - start) / length;
    }

    /// <summary>The ring's size (share of its full size) and opacity at <paramref name="progress"/>:
    /// it grows over its entrance, then fades over its exit.</summary>
    public static (double Scale, double Alpha) RingLook(double progress)
    {
        var p = Math.Clamp(progress, 0, 1);
        const double grow = 0.25 / MouseCursor.ClickSeconds;
        const double fadeFrom = 1 - 0.3 / MouseCursor.ClickSeconds;
        var scale = p < grow ? p / grow : 1;
        var alpha = p <= fadeFrom ? 1 : Math.Max(0, 1 - (p - fadeFrom) / (1 - fadeFrom));
        return (scale, alpha);
    }

    /// <summary>
    /// The slide's <paramref name="slideSeconds"/> as pieces in time order: a still for each
    /// stretch where nothing moves, and frames at <paramref name="fps"/> while the pointer travels
    /// or the ring shows. The frame rate is lowered when the moving frames would pass
    /// <paramref name="maxFrames"/>.
    /// </summary>
    public IEnumerable<(double Start, double Duration, bool IsStill)> Pieces(double slideSeconds, double fps, int maxFrames)
    {
        var moving = new List<(double From, double To)>();
        if (Path is not null && Path.Duration > 0) moving.Add((Path.Start, Arrival));
        if (Ring is not null && RingSpan() is var (ringStart, ringLength) && ringLength > 0)
            moving.Add((ringStart, ringStart + ringLength));
        // Clipped to the slide, ordered and merged where they touch.
        var merged = new List<(double From, double To)>();
        foreach (var (from, to) in moving.Select(m => (Math.Max(0, m.From), Math.Min(slideSeconds, m.To)))
                     .Where(m => m.Item2 > m.Item1).OrderBy(m => m.Item1))
        {
            if (merged.Count > 0 && from <= merged[^1].To) merged[^1] = (merged[^1].From, Math.Max(merged[^1].To, to));
            else merged.Add((from, to));
        }
        var movingSeconds = merged.Sum(m => m.To - m.From);
        var rate = Math.Max(1, fps);
        if (movingSeconds * rate > maxFrames && movingSeconds > 0)
            rate = Math.Max(1e-3, maxFrames / movingSeconds);

        double t = 0;
        foreach (var (from, to) in merged)
        {
            if (from - t > 1e-6) yield return (t, from - t, true);
            var count = Math.Max(1, (int)Math.Ceiling((to - from) * rate - 1e-9));
            var step = (to - from) / count;
            for (int i = 0; i < count; i++)
                yield return (from + i * step, step, false);
            t = to;
        }
        if (slideSeconds - t > 1e-6) yield return (t, slideSeconds - t, true);
    }

    private (double Start, double Length) RingSpan()
    {
        var span = Ring!.Timeline.Spans.FirstOrDefault();
        if (span is null) return (Arrival, MouseCursor.ClickSeconds);
        return (span.Start, span.UntilEnd ? MouseCursor.ClickSeconds : span.Duration);
    }
}
