namespace NortaRo.Core.Media;

/// <summary>Scales the timeline strip and keeps the playhead in view.</summary>
public static class TimelineScale
{
    /// <summary>
    /// How wide one second of timeline is, in the strip's own pixels: the whole duration across the viewport,
    /// times the zoom, and never less than <paramref name="minimum"/>.
    /// </summary>
    public static double PixelsPerSecond(double viewportWidth, double duration, double zoom, double minimum)
    {
        // Without a width or duration there is nothing to fit, so the minimum is used.
        if (viewportWidth <= 0 || duration <= 0) return minimum;
        // A zoom below 1 counts as 1, so the whole duration always fits at least once: 800px over
        // 20s gives 40px/s.
        return Math.Max(minimum, viewportWidth / duration * Math.Max(1, zoom));
    }

    /// <summary>
    /// The strip's horizontal scroll, adjusted so the playhead is on it — or the same offset, if the playhead
    /// already is.
    /// </summary>
    /// <remarks>
    /// Kept rather than recentred because the strip is also scrolled by hand, and re-centring on every tick of
    /// playback would fight that. Following only once the playhead has <i>left</i> the strip leaves the
    /// viewer's own scroll alone.
    /// </remarks>
    public static double FollowOffset(double offset, double viewportWidth, double playheadX)
    {
        // A strip with no width gives no view to keep the playhead in, so the offset is kept.
        if (viewportWidth <= 0) return offset;
        if (playheadX >= offset && playheadX <= offset + viewportWidth) return offset;
        // The playhead lands a third of the way in, leaving more room ahead of it; never scrolls
        // before 0.
        return Math.Max(0, playheadX - viewportWidth / 3);
    }
}
