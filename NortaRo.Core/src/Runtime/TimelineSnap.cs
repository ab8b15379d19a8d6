using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Guide is the snapped candidate, null when the time came from the grid or snapping was off.
/// </summary>
public readonly record struct SnapResult(double Time, double? Guide);

public static class TimelineSnap
{
    public const double Grid = 0.05;
    public const double TolerancePx = 6;

    /// <summary>Candidate times: layer bounds, every other span/cue point and the playhead.</summary>
    public static IReadOnlyList<double> Candidates(Layer layer, double playhead,
        IEnumerable<SlideObject> exclude)
    {
        // Excluded objects are the ones being dragged, so they never snap to their own edges.
        var excluded = exclude.ToHashSet();
        var candidates = new List<double> { 0, layer.Duration, playhead };
        candidates.AddRange(layer.CuePoints.Select(c => c.Time));
        foreach (var obj in layer.AllObjects())
        {
            if (excluded.Contains(obj)) continue;
            foreach (var span in obj.Timeline.Spans)
            {
                candidates.Add(span.Start);
                candidates.Add(span.GetEnd(layer.Duration));
            }
        }
        // Duplicates are removed so equal candidates are only checked once.
        return [.. candidates.Distinct().OrderBy(t => t)];
    }

    /// <summary>Snap to the nearest candidate within the pixel tolerance, else to the 0.05 s grid.
    /// Candidates and the returned time are in timeline seconds; pixelsPerSecond only converts
    /// the tolerance.</summary>
    public static SnapResult Snap(double time, IReadOnlyList<double> candidates,
        double pixelsPerSecond, bool enabled = true)
    {
        if (!double.IsFinite(time)) time = 0;
        if (!enabled) return new SnapResult(Math.Max(0, time), null);
        // Tolerance is fixed on screen, e.g. 6 px at 120 px/s gives 0.05 s; the floor avoids
        // division by zero.
        double tolerance = TolerancePx / Math.Max(1e-6, pixelsPerSecond);
        double? best = null;
        foreach (var c in candidates)
            if (Math.Abs(c - time) <= tolerance && (best is null || Math.Abs(c - time) < Math.Abs(best.Value - time)))
                best = c;
        if (best is double b) return new SnapResult(Math.Max(0, b), b);
        // E.g. 1.234 rounds to 1.25; results are never negative.
        return new SnapResult(Math.Max(0, Math.Round(time / Grid) * Grid), null);
    }

    /// <summary>A group drag shifts everything, but never below timeline zero as a whole.</summary>
    public static double GroupShift(double desiredShift, IEnumerable<double> starts) =>
        Math.Max(desiredShift, -starts.DefaultIfEmpty(0).Min());
}
