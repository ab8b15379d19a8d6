#nullable enable
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// What a media file on a slide's timeline should be doing at one instant: whether it plays, where in the
/// file it is, and how loud.
/// </summary>
public readonly record struct MediaCue(bool Playing, double Position, double Volume);

public static class TimelineMedia
{
    /// <summary>
    /// True for media the slide's timeline plays: auto-play, with a file, not a description-only audio, and not
    /// initially hidden.
    /// </summary>
    public static bool PlaysOnTimeline(MediaObject media)
    {
        ArgumentNullException.ThrowIfNull(media);
        return media.AutoPlay && media.AssetId != null
            && media is not AudioObject { DescriptionOnly: true }
            && !string.Equals(media.InitialState, "Hidden", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// How much time the timeline has spent in the object's spans up to <paramref name="time"/>, and whether
    /// the object is on the timeline right now.
    /// </summary>
    /// <remarks>
    /// The position is the <i>total</i> time spent in the spans, not an offset within the current visit, so
    /// that a file pauses when a span ends and resumes where it left off in the next one.
    /// </remarks>
    public static (double Played, bool Visible) VisibleTime(TimelineInfo timeline, double time, double layerDuration)
    {
        ArgumentNullException.ThrowIfNull(timeline);
        var hold = Math.Max(0, layerDuration);
        double played = 0;
        var visible = false;
        foreach (var span in timeline.Spans)
        {
            // Relies on the spans being sorted by start; unsorted spans would stop the sum early.
            if (time < span.Start) break;   // the spans are in order, so nothing later is up yet either
            var end = span.UntilEnd ? hold : span.Start + span.Duration;
            // An until-end span counts as visible at the exact layer end, while a timed span is
            // already gone at its end.
            if (span.UntilEnd ? time <= hold : time < end) visible = true;
            // Adds only the part of each span already passed: a span from 2 to 5 adds 1.5 at time
            // 3.5 and 3 from time 5 on.
            played += Math.Max(0, Math.Min(time, end) - span.Start);
        }
        return (played, visible);
    }

    /// <summary>
    /// What a file's <see cref="MediaCue"/> is at <paramref name="time"/>. <paramref name="fileDuration"/> is the
    /// file's own length in seconds, or <c>null</c> while it is not known yet. The volume includes the file's
    /// fades.
    /// </summary>
    public static MediaCue At(MediaObject media, double time, double layerDuration, double? fileDuration)
    {
        ArgumentNullException.ThrowIfNull(media);
        // The trim is resolved before the play check so even a cue that does not play reports the
        // trimmed start.
        var (start, end) = MediaTrim.Resolve(media.TrimStart, media.TrimEnd, fileDuration);
        if (!PlaysOnTimeline(media)) return new MediaCue(false, start, 0);

        var (played, visible) = VisibleTime(media.Timeline, time, layerDuration);
        var length = end - start;
        var playing = visible;
        double position;
        // An unknown length resolves as infinity here, so the file simply keeps running on.
        if (played < length || double.IsInfinity(length))
            position = start + played;
        else if (media.Loop && length > 0)
            position = start + played % length;   // with Loop on, repeat it for as long as it is on
        else
        {
            position = end;                       // a short file holds its last frame rather than vanishing
            playing = false;
        }
        // Fades are based on the file position, not the timeline time, so a loop fades in again
        // each time round.
        var volume = MediaTrim.FadeGain(position, start, end, media.FadeIn, media.FadeOut);
        return new MediaCue(playing, position, media.Muted ? 0 : Math.Clamp(media.Volume * volume, 0, 1));
    }

    /// <summary>
    /// What the course's background music should be doing at one instant, in the same shape as
    /// <see cref="At"/>.
    /// </summary>
    /// <param name="slideMediaPlaying">True while any media on this slide is on its timeline — for
    /// <see cref="BackgroundAudioSettings.DuckUnderMedia"/>.</param>
    public static MediaCue BackgroundAt(Project project, Slide slide, double time, double? fileDuration, bool slideMediaPlaying)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(slide);
        var bg = project.BackgroundAudio;
        // A slide whose options switch music off silences it; a slide with no options keeps it on.
        if (!bg.IsEnabled || slide.PlayerOptions is { PlaysBackgroundAudio: false })
            return new MediaCue(false, 0, 0);

        var position = Math.Max(0, time);
        var playing = true;
        // While the file length is unknown or zero, the music is assumed to keep playing.
        if (fileDuration is { } length && length > 0 && position >= length)
        {
            // Looped music restarts; otherwise the track ends.
            if (bg.Loop) position %= length;
            else { position = length; playing = false; }
        }
        // Ducking multiplies rather than replaces: volume 0.8 with duck level 0.25 gives 0.2.
        var volume = bg.Volume * (slideMediaPlaying && bg.DuckUnderMedia ? bg.DuckLevel : 1);
        return new MediaCue(playing, position, Math.Clamp(volume, 0, 1));
    }
}
