namespace NortaRo.Core.Media.Ffmpeg;

using System.IO;
using NortaRo.Core.Model;

/// <summary>One sound: where it comes from, when it starts on the video timeline, and how loud it plays (after duck-under).</summary>
public sealed record VideoAudioClip(string FilePath, double StartSeconds, double TrimStart, double? ClipSeconds, double Volume);

/// <summary>
/// One slide in the video.
///
/// <see cref="Seconds"/> is how long the still picture stays; <see cref="StartSeconds"/> is where the slide
/// begins in the whole video; sound that starts on the slide's own clock is already shifted onto the
/// video's one.
/// </summary>
public sealed record VideoSlidePlan(Slide Slide, double StartSeconds, double Seconds, IReadOnlyList<VideoAudioClip> Audio);

/// <summary>The whole video: the slides in order, the warnings raised while planning, and the background audio.</summary>
public sealed record CourseVideoPlan(
    IReadOnlyList<VideoSlidePlan> Slides,
    IReadOnlyList<string> Warnings,
    IReadOnlyList<VideoAudioClip>? Background = null)
{
    /// <summary>The length of the whole video, seconds.</summary>
    public double TotalSeconds => Slides.Sum(s => s.Seconds);

    /// <summary>Every Sound of the course, with its place on the video's clock.</summary>
    public IEnumerable<VideoAudioClip> AllAudio => Slides.SelectMany(s => s.Audio).Concat(Background ?? Array.Empty<VideoAudioClip>());
}

/// <summary>
/// Number-crunching for the Video Producer: how long each slide stays, and where each sound that plays during it goes.
///
/// A video has no dialogue where a slide can wait for a sound to finish; it does not move on until it is told
/// to. So every export is a fixed length chosen in advance, and a sound that would be cut off makes the slide
/// longer: <c>max(default length, start + file length)</c>. A file whose length is unknown has no line to draw
/// and the slide keeps its own length; the warning says the sound is cut there.
///
/// Plain data and file names: no ffmpeg, so it can be tested anywhere.
/// </summary>
public static class CourseVideoPlanner
{
    /// <summary>Shortest slide the video producer will produce, whatever the course chapters say. A video has no waiting to make up the difference.</summary>
    public const double MinSlideSeconds = 1.0;

    /// <param name="assetPath">Where an Asset's audio file is on disk, or null when it is not there.</param>
    public static CourseVideoPlan Plan(Project project, IReadOnlyList<Slide> slides, Func<Asset, string?> assetPath, double defaultSlideSeconds, bool includeAudio = true)
    {
        var warnings = new List<string>();
        var result = new List<VideoSlidePlan>();
        double clock = 0;

        foreach (var slide in slides)
        {
            // A slide without its own length takes the default, but never less than 1 second, so a
            // zero or negative default still gives a visible slide.
            double seconds = slide.BaseLayer.Duration > 0 ? slide.BaseLayer.Duration : Math.Max(1, defaultSlideSeconds);
            var audio = new List<VideoAudioClip>();

            // 360 video is exported as its start view, no look-around; say so, once per video on the slide
            foreach (var v in slide.BaseLayer.AllObjects().OfType<VideoObject>().Where(Video360.IsSphere))
            {
                warnings.Add($"'{v.Name}' on '{slide.Name}' is a 360° video; the exported video shows its start view as a flat picture (no look-around).");
            }

            if (includeAudio)
            {
                foreach (var media in slide.BaseLayer.AllObjects().OfType<MediaObject>())
                {
                    // Only sounds that start by themselves and can be heard are placed; a
                    // click-to-play sound has no fixed moment in an export.
                    if (!media.AutoPlay || media.Muted || media.Volume <= 0) continue;
                    var asset = media.AssetId is { } id ? project.FindAsset(id) : null;
                    var path = asset is null ? null : assetPath(asset);
                    // A missing asset or a file not on disk is dropped without a warning.
                    if (path is null || !File.Exists(path)) continue;

                    double start = Math.Max(0, media.Timeline.Start);
                    // Length is the trimmed part: TrimEnd - TrimStart when set, else file length -
                    // TrimStart, never below 0. Example: file 12 s, TrimStart 2, Timeline.Start 3
                    // gives length 10 and a slide of at least 13 s.
                    double? length = media.TrimEnd is { } end ? Math.Max(0, end - media.TrimStart)
                                   : asset!.DurationSeconds > 0 ? Math.Max(0, asset.DurationSeconds - media.TrimStart)
                                   : null;
                    if (length is null)
                    {
                        warnings.Add($"'{media.Name}' on '{slide.Name}': the length of the file is unknown, so its sound is cut at the end of the slide.");
                    }
                    else
                    {
                        // the sound decides how long the slide stays
                        seconds = Math.Max(seconds, start + length.Value);
                    }
                    // The start is shifted from the slide's clock to the video's by adding where
                    // the slide begins.
                    audio.Add(new VideoAudioClip(path, clock + start, media.TrimStart, length, media.Volume));
                }
            }

            // The slide is recorded at the clock before it is advanced, so StartSeconds is the sum
            // of every earlier slide's Seconds.
            result.Add(new VideoSlidePlan(slide, clock, seconds, audio));
            clock += seconds;
        }

        IReadOnlyList<VideoAudioClip>? background = includeAudio && project.BackgroundAudio.IsEnabled
            ? BackgroundClips(project, result, assetPath, warnings) : null;
        return new CourseVideoPlan(result, warnings, background);
    }

    /// <summary>
    /// The course's background tracks laid over the whole video: one stream of music with the tracks in
    /// order (<c>Loop</c> starts the list again at the end), turned down on a slide that plays its own
    /// sounds when <c>DuckUnderMedia</c> is on.
    ///
    /// Pieces that play at the same level over one file and join where the last ends are one clip, so a
    /// track does not turn into one clip per slide.
    /// </summary>
    public static IReadOnlyList<VideoAudioClip> BackgroundClips(Project project, IReadOnlyList<VideoSlidePlan> slides, Func<Asset, string?> assetPath, List<string>? warnings = null)
    {
        var settings = project.BackgroundAudio;
        var tracks = new List<(string Path, double? Length)>();
        foreach (var id in settings.Tracks)
        {
            var a = project.FindAsset(id);
            if (a is null || a.Kind != AssetKind.Audio) continue;
            var path = assetPath(a);
            if (path is null || !File.Exists(path)) continue;
            // a track whose length is unknown is treated as long enough for the rest of the video
            tracks.Add((path, a.DurationSeconds > 0 ? a.DurationSeconds : null));
        }

        var clips = new List<VideoAudioClip>();
        if (tracks.Count == 0) return clips;
        if (tracks.Any(t => t.Length is null)) warnings?.Add("The length of a background audio file is unknown; it is treated as long enough for the whole video.");

        int track = 0;
        double into = 0; // seconds already played of the track going now
        bool done = false;

        foreach (var s in slides)
        {
            if (done) break;
            // a slide that turns the background audio off gets none
            if ((s.Slide.PlayerOptions ?? SlidePlayerOptions.Default).PlaysBackgroundAudio == false)
            {
                // The track position is not advanced, so the music resumes where it left off on
                // the next slide that plays it.
                continue;
            }
            // while this slide plays its own sounds, the music is turned down to the duck level
            double tone = settings.Volume * (settings.DuckUnderMedia && s.Audio.Count > 0 ? settings.DuckLevel : 1);
            double at = s.StartSeconds;
            double left = s.Seconds;
            // The 1e-6 margins stop rounding leftovers from making clips of near-zero length.
            while (left > 1e-6 && !done)
            {
                // A track of unknown length never runs out, so later tracks in the list are never
                // reached.
                double len = tracks[track].Length is { } f ? Math.Max(0, f - into) : double.PositiveInfinity;
                // A finished track moves on to the next one; past the last, Loop starts again at
                // the first, otherwise music stops for the rest of the video.
                if (len <= 1e-6) { track++; into = 0; if (track >= tracks.Count) { if (settings.Loop) track = 0; else done = true; } continue; }

                double l = Math.Min(left, len);
                var last = clips.Count > 0 ? clips[^1] : null;
                // Merge only when the new piece is the same file at the same level and continues
                // the last clip both on the video clock and inside the file; a skipped slide
                // breaks the video-clock match and starts a new clip.
                if (last is not null && last.FilePath == tracks[track].Path && Math.Abs(last.Volume - tone) < 1e-9
                    && Math.Abs(last.StartSeconds + last.ClipSeconds!.Value - at) < 1e-6
                    && Math.Abs(last.TrimStart + last.ClipSeconds.Value - into) < 1e-6)
                {
                    clips[^1] = last with { ClipSeconds = last.ClipSeconds!.Value + l };
                }
                else
                {
                    clips.Add(new VideoAudioClip(tracks[track].Path, at, into, l, tone));
                }
                at += l; into += l; left -= l;
            }
        }

        return clips;
    }
}
