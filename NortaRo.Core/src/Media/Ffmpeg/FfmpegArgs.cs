#nullable enable
using System.Globalization;
using System.Text;
using NortaRo.Core.Media.Captions;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Builds ffmpeg argument lists for the media suite. Everything is a static builder
/// returning the exact <c>List&lt;string&gt;</c> the owning runner executes. This class
/// never spawns a process itself; it only encodes intent. That keeps it trivially
/// unit-testable: tests assert on the generated list alone.
///
/// All file paths are made absolute via <see cref="Path.GetFullPath(string)"/>. A path
/// containing spaces is safe as-is because every argument is its own list entry instead
/// of part of a joined command string.
/// </summary>
public static class FfmpegArgs
{
    // -- Loudness / filter helpers --------------------------------------------

    /// <summary>Programme loudness target: -16 LUFS, the podcast/e-learning norm.</summary>
    public const int LoudnessTargetLufs = -16;

    /// <summary>True-peak ceiling: -1.5 dBFS leaves headroom for lossy re-encoding.</summary>
    public const double TruePeakDb = -1.5;

    /// <summary>Loudness range target, dB. 11 LU suits spoken-word material.</summary>
    public const int LoudnessRange = 11;

    /// <summary>Sample rate of the decoded waveform preview stream.</summary>
    public const int WaveformSampleRate = 8000;

    /// <summary>
    /// Probe arguments: asks ffmpeg to dump stream/container metadata without an output.
    /// ffmpeg prints its container info on stderr, so the prober parses that text.
    /// </summary>
    public static List<string> Probe(string input) =>
        ["-hide_banner", "-nostdin", "-i", Full(input)];

    // -- Transcoding -----------------------------------------------------------

    /// <summary>
    /// Web transcode. The default video preset is the one most courseware wants: H.264 in
    /// MP4 with <c>+faststart</c>, so the file can start playing from plain static hosting.
    /// </summary>
    public static List<string> WebTranscode(string input, string output, WebTranscodeOptions options, bool hasVideo)
    {
        QualityPreset preset = QualityPreset.For(options.Quality);
        // JobPrefix sends progress to stdout and limits stderr to errors, so the runner reads
        // progress from the pipe.
        List<string> args = [.. JobPrefix, "-i", Full(input)];
        string? loudness = options.NormalizeLoudness ? Loudnorm() : null;

        if (hasVideo)
        {
            // -map 0:v:0 -map 0:a:0? : every track except the first video and first audio
            // stream gets dropped deliberately — web delivery has no player for subtitle or
            // data streams and they only inflate the file. Audio may be absent on some
            // screen captures.
            args.AddRange(["-map", "0:v:0", "-map", "0:a:0?", "-sn", "-dn"]);
            // Framing change: a downscale only, never an upscale — min() against the cap
            // in the scale filter makes a tiny clip come out tiny, not pixelated.
            if (preset.MaxHeight is { } maxHeight)
            {
                // This downscale is skipped entirely when the preset has no height cap.
                args.AddRange(["-vf", ScaleToMaxHeight(maxHeight)]);
            }

            if (options.VideoFormat == WebVideoFormat.WebmVp9)
            {
                // With -b:v 0, libvpx-vp9 runs in constant-quality mode, so the CRF value alone
                // controls quality.
                args.AddRange(["-c:v", "libvpx-vp9", "-crf", Inv(preset.CrfVp9), "-b:v", "0",
                               "-row-mt", "1", "-deadline", "good", "-cpu-used", "2",
                               "-pix_fmt", "yuv420p"]);
                args.AddRange(["-c:a", "libopus", "-b:a", $"{Inv(preset.AudioKbps)}k"]);
            }
            else
            {
                args.AddRange(["-c:v", "libx264", "-preset", "medium", "-crf", Inv(preset.CrfH264),
                               "-pix_fmt", "yuv420p", "-profile:v", "high"]);
                args.AddRange(["-c:a", "aac", "-b:a", $"{Inv(preset.AudioKbps)}k",
                               "-movflags", "+faststart"]);
            }
        }
        else
        {
            // The audio map has no "?" here either. An audio-only transcode of a file with no
            // audio stream is an ffmpeg error, not an empty output.
            args.AddRange(["-map", "0:a:0", "-vn", "-sn", "-dn"]);
            switch (options.AudioFormat)
            {
                case WebAudioFormat.Aac:
                    args.AddRange(["-c:a", "aac", "-b:a", $"{Inv(preset.AudioKbps)}k", "-movflags", "+faststart"]);
                    break;
                case WebAudioFormat.Opus:
                    // Opus output is capped at 128 kbps, whatever the preset's audio bitrate is.
                    args.AddRange(["-c:a", "libopus", "-b:a", $"{Inv(Math.Min(preset.AudioKbps, 128))}k"]);
                    break;
                default:
                    args.AddRange(["-c:a", "libmp3lame", "-b:a", $"{Inv(preset.AudioKbps)}k"]);
                    break;
            }
        }

        if (loudness is not null)
        {
            // Loudness normalisation is added after the codec args for both the video and
            // audio-only branches. It stays ahead of the output path, so it applies to that
            // output.
            args.AddRange(["-af", loudness]);
        }
        args.Add(Full(output));
        return args;
    }

    /// <summary>
    /// "Compress" tool: re-encodes the input at the given quality preset. The output
    /// container is chosen by <paramref name="output"/>'s extension. Returns null for an
    /// extension that doesn't fit the source (video vs. audio-only).
    /// </summary>
    public static List<string>? Compress(string input, string output, MediaQuality quality, bool hasVideo)
    {
        // The extension is lowercased so that ".MP4" matches the same case as ".mp4".
        string ext = Path.GetExtension(output).ToLowerInvariant();
        WebTranscodeOptions options = new() { Quality = quality };
        switch (ext)
        {
            // The `when` guards make a video extension with an audio-only source (and the reverse)
            // fall through to the null default.
            case ".mp4" or ".m4v" when hasVideo:
                options = options with { VideoFormat = WebVideoFormat.Mp4H264 };
                break;
            case ".webm" when hasVideo:
                options = options with { VideoFormat = WebVideoFormat.WebmVp9 };
                break;
            case ".mp3" when !hasVideo:
                options = options with { AudioFormat = WebAudioFormat.Mp3 };
                break;
            case ".m4a" when !hasVideo:
                options = options with { AudioFormat = WebAudioFormat.Aac };
                break;
            case ".ogg" when !hasVideo:
                options = options with { AudioFormat = WebAudioFormat.Opus };
                break;
            default:
                // A container/stream combination this tool doesn't handle (e.g. an
                // audio-only file asked to become .mp4) — tell the caller to refuse
                // rather than silently pick some other format.
                return null;
        }
        // Only a matched extension reaches this line, so the format options always agree with
        // hasVideo.
        return WebTranscode(input, output, options, hasVideo);
    }

    /// <summary>
    /// The trimmer/converter tool's job. Fast path (<c>-c copy</c>) is deliberately
    /// taken whenever <see cref="MediaEditSpec.CanStreamCopy"/> allows it — instant, no
    /// quality loss — and the full re-encode path is used only when framing, audio
    /// changes or the output format force one.
    /// </summary>
    public static List<string> Edit(string input, string output, MediaEditSpec spec, double? sourceSeconds)
    {
        List<string> args = [.. JobPrefix];

        // -ss before -i (input seeking) is fast and frame-accurate enough for trimming;
        // it also gives -t below a clean timebase to measure against.
        double start = Math.Max(0d, spec.TrimStart);
        // A negative TrimStart is clamped to 0, and a zero start adds no -ss at all.
        if (start > 0d)
        {
            args.AddRange(["-ss", Seconds(start)]);
        }

        args.AddRange(["-i", Full(input)]);

        double? clip = spec.ClipSeconds(sourceSeconds);
        // -t comes after -i, so with input seeking it counts from TrimStart. It is only emitted
        // when TrimEnd is set and a clip length could be worked out.
        if (spec.TrimEnd is not null && clip is { } clipSeconds)
        {
            args.AddRange(["-t", Seconds(clipSeconds)]);
        }

        string ext = Path.GetExtension(output).ToLowerInvariant();
        // An audio-only output comes either from an explicit ExtractAudio or from an audio
        // container extension, even when the source has video.
        bool audioOnly = spec.ExtractAudio || IsAudioExtension(ext);

        if (audioOnly)
        {
            // Unlike the video path, this audio map has no "?", so a source with no audio makes
            // ffmpeg fail.
            args.AddRange(["-map", "0:a:0", "-vn"]);
        }
        else
        {
            // "?" on the audio map: a stream request that matched nothing is normally a
            // hard ffmpeg error, and many captures (screen recordings, GIFs) have no
            // audio at all — that should still trim/convert, not fail.
            args.AddRange(["-map", "0:v:0"]);
            if (spec.Mute)
            {
                args.Add("-an");
            }
            else
            {
                args.AddRange(["-map", "0:a:0?"]);
            }
        }

        // Subtitle/data/chapter streams are dropped in both copy and re-encode mode, so
        // the two paths produce the same kind of result.
        args.AddRange(["-sn", "-dn", "-map_chapters", "-1"]);

        if (spec.CanStreamCopy)
        {
            // With input seeking and a stream copy, output timestamps can start below zero.
            // make_zero shifts them so the file starts at 0.
            args.AddRange(["-c", "copy", "-avoid_negative_ts", "make_zero"]);
            args.Add(Full(output));
            return args;
        }

        // Re-encode path: reached whenever a stream copy isn't possible.
        List<string> videoFilters = [];
        if (!audioOnly)
        {
            if (spec.Crop is { IsValid: true } crop)
            {
                // Crop width and height are rounded down to even values (101 becomes 100) so the
                // re-encode keeps even dimensions. X and Y are passed unchanged.
                videoFilters.Add(string.Create(CultureInfo.InvariantCulture, $"crop={Even(crop.Width)}:{Even(crop.Height)}:{crop.X}:{crop.Y}"));
            }
            // Rotate is normalised into 0–359, so -90 becomes 270 and maps to transpose=2. Any
            // value that is not a multiple of 90 adds no rotation filter.
            switch (((spec.Rotate % 360) + 360) % 360)
            {
                case 90:
                    videoFilters.Add("transpose=1");
                    break;
                case 180:
                    videoFilters.Add("hflip,vflip");
                    break;
                case 270:
                    videoFilters.Add("transpose=2");
                    break;
            }
            if (videoFilters.Count > 0)
            {
                args.AddRange(["-vf", string.Join(',', videoFilters)]);
            }

            args.AddRange(VideoCodecFor(ext));
        }

        // An audio-only output always gets an audio codec, even with Mute set, because its audio
        // stream is the only stream mapped.
        if (!spec.Mute || audioOnly)
        {
            List<string> audioFilters = [];
            if (Math.Abs(spec.Volume - 1d) > 1e-6)
            {
                // The volume filter is only added when the gain differs from 1. A negative gain is
                // clamped to 0, and the value is rounded to 3 places, so 1.23456 becomes "1.235".
                audioFilters.Add("volume=" + Inv(Math.Round(Math.Max(0d, spec.Volume), 3)));
            }
            if (spec.FadeIn > 0d)
            {
                audioFilters.Add($"afade=t=in:st=0:d={Seconds(spec.FadeIn)}");
            }
            if (spec.FadeOut > 0d && clip is { } clipLength)
            {
                // The fade-out ends at the clip's end. For a 10 s clip with a 3 s fade, that gives
                // st=7 and d=3. A 15 s fade on a 10 s clip gives st=0 and d=10. The fade-out is
                // skipped when the clip length is unknown.
                string out0 = Seconds(Math.Max(0d, clipLength - spec.FadeOut));
                audioFilters.Add($"afade=t=out:st={out0}:d={Seconds(Math.Min(spec.FadeOut, clipLength))}");
            }
            if (audioFilters.Count > 0)
            {
                args.AddRange(["-af", string.Join(',', audioFilters)]);
            }
            args.AddRange(AudioCodecFor(ext));
        }

        // faststart only applies to an MP4/M4A container — harmless elsewhere, but
        // folded out to keep the generated command string free of a meaningless arg.
        if (ext is ".mp4" or ".m4v" or ".m4a")
        {
            args.AddRange(["-movflags", "+faststart"]);
        }

        args.Add(Full(output));
        return args;
    }

    // -- Analysis / preview builders ------------------------------------------

    /// <summary>
    /// Builds the ffmpeg arguments for silence detection (<c>-af silencedetect</c>).
    /// The caller parses the resulting <c>silence_start:/silence_end:</c> lines; ffmpeg
    /// does the analysis at native resolution. Audio only, no video/subtitle/data
    /// streams, and the decoded output is discarded (<c>-f null -</c>).
    /// </summary>
    public static List<string> SilenceDetect(string input, SpeechDetectOptions options) =>
    [
        "-hide_banner", "-nostdin", "-nostats",
        "-i", Full(input),
        "-map", "0:a:0",
        "-vn", "-sn", "-dn",
        "-af", $"silencedetect=noise={options.ThresholdDb.ToString("0.##", CultureInfo.InvariantCulture)}dB:d={options.MinSilenceSeconds.ToString("0.###", CultureInfo.InvariantCulture)}",
        "-f", "null", "-",
    ];

    /// <summary>
    /// Builds the ffmpeg arguments for the waveform preview — raw signed 16-bit PCM,
    /// mono, at <see cref="WaveformSampleRate"/>, written straight to stdout
    /// (<c>pipe:1</c>).
    /// </summary>
    public static List<string> WaveformPcm(string input) =>
    [
        .. QuietPrefix,
        "-i", Full(input),
        "-map", "0:a:0",
        "-vn", "-sn", "-dn",
        "-ac", "1",
        "-ar", Inv(WaveformSampleRate),
        "-f", "s16le",
        "-acodec", "pcm_s16le",
        "pipe:1",
    ];

    /// <summary>
    /// Single-frame still, optionally seeking first (<paramref name="seconds"/>
    /// &gt; 0) — the media-library thumbnail. The image format follows the output
    /// extension; a .jpg/.jpeg output gets a fixed quality. <paramref name="maxWidth"/>
    /// &gt; 0 caps the width at that many pixels (aspect preserved).
    /// </summary>
    public static List<string> Thumbnail(string input, string output, double seconds, int maxWidth)
    {
        List<string> args = [.. QuietPrefix];
        if (seconds > 0d)
        {
            // Pre-input seek: ffmpeg jumps to the nearest keyframe at or before the
            // target, so the extracted frame can be a frame or two earlier than the
            // literal second asked for. For a thumbnail that tiny imprecision is fine
            // and it needs no full-file decode to get there.
            args.AddRange(["-ss", Seconds(seconds)]);
        }
        // Only one video frame is written. Audio, subtitle and data streams are excluded.
        args.AddRange(["-i", Full(input), "-an", "-sn", "-dn", "-frames:v", "1"]);
        if (maxWidth > 0)
        {
            // Only shrink, never enlarge a source already narrower than the cap;
            // '-2' keeps the aspect ratio with an even height.
            args.AddRange(["-vf", string.Create(CultureInfo.InvariantCulture, $"scale='min({maxWidth},iw)':-2")]);
        }
        // The comparison ignores case, so ".JPG" output also gets the fixed quality.
        if (Path.GetExtension(output).Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || Path.GetExtension(output).Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
        {
            // This fixed quality is only applied to JPEG stills. Other image formats use their
            // encoder's defaults.
            args.AddRange(["-q:v", "3"]);
        }
        args.Add(Full(output));
        return args;
    }

    // -- Export pipeline builders -------------------------------------------

    /// <summary>
    /// Turns an already-rendered image sequence plus optional audio into a web-ready
    /// MP4 — the same web shape as <see cref="WebTranscode"/> but with an image-sequence
    /// video source and a separate audio input rather than a single input file's own
    /// video/audio. Used where frames are rendered first and only then muxed.
    /// </summary>
    public static List<string> VideoFromFrames(string imagePattern, double frameRate, string? audio,
        string output, MediaQuality quality)
    {
        QualityPreset preset = QualityPreset.For(quality);
        List<string> args =
        [
            .. JobPrefix,
            "-framerate", Inv(frameRate),
            "-i", imagePattern,
        ];
        if (audio is not null)
        {
            // Audio is input 1. With no audio, the output has only the video stream.
            args.AddRange(["-i", Full(audio)]);
        }
        args.AddRange(["-c:v", "libx264", "-preset", "medium", "-crf", Inv(preset.CrfH264),
                       "-pix_fmt", "yuv420p",
                       // libx264 wants even dimensions — odd widths/heights (a 1366x767
                       // screen region, say) are the single most common source of an
                       // unexplained "frame size must be a multiple of 2" encode failure.
                       "-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2"]);
        if (audio is not null)
        {
            // -shortest ends the output at whichever of the frames or the audio runs out first.
            args.AddRange(["-c:a", "aac", "-b:a", $"{Inv(preset.AudioKbps)}k", "-shortest"]);
        }
        args.AddRange(["-movflags", "+faststart", Full(output)]);
        return args;
    }

    /// <summary>
    /// The course-video finalise step. Input 0 is a concat-demuxer video stream
    /// (frames rendered in shards); inputs 1..n are the audio clips, each trimmed,
    /// volume-scaled and positioned on the timeline via <c>adelay</c>, then mixed with
    /// <c>amix</c>. The video stream is set to the given frame rate, scaled to fit and
    /// padded to the requested even-sized canvas.
    /// </summary>
    public static List<string> CourseVideo(string concatListPath, IReadOnlyList<VideoAudioClip> audio,
        int width, int height, int fps, MediaQuality quality, double totalSeconds, string output)
    {
        QualityPreset preset = QualityPreset.For(quality);
        // Invariant formatting throughout this builder: every value interpolated into
        // the filter graph below (durations, gains, positions) must serialize with
        // culture-independent dots/commas or a de-DE/fr-FR user machine produces a
        // graph ffmpeg silently mis-parses.
        CultureInfo inv = CultureInfo.InvariantCulture;
        // The canvas must be even-sized for yuv420p/libx264. An odd size is rounded down (1367
        // becomes 1366), and anything below 2 becomes 2, so the scale and pad filters never get
        // zero.
        int w = Math.Max(2, width - (width % 2));
        int h = Math.Max(2, height - (height % 2));
        List<string> args =
        [
            .. JobPrefix,
            "-f", "concat", "-safe", "0", "-i", Full(concatListPath),
        ];
        foreach (VideoAudioClip clip in audio)
        {
            args.AddRange(["-i", Full(clip.FilePath)]);
        }

        StringBuilder graph = new();
        // Each frame is scaled to fit inside w×h with its aspect ratio kept, then padded and
        // centred on that canvas. For a 1366×767 request the canvas is 1366×766, and a 4:3 source
        // gets bars left and right.
        graph.Append(inv, $"[0:v]fps={fps},scale={w}:{h}:force_original_aspect_ratio=decrease,pad={w}:{h}:(ow-iw)/2:(oh-ih)/2,format=yuv420p[v]");
        for (int i = 0; i < audio.Count; i++)
        {
            VideoAudioClip clip = audio[i];
            // The timeline offset is in whole milliseconds, with negative starts clamped to 0. For
            // example, 2.5 s becomes 2500. The value is given twice, separated by "|", so both
            // channels of a stereo clip are delayed.
            int delayMs = (int)Math.Round(Math.Max(0d, clip.StartSeconds) * 1000d);
            // duration is only added when the clip has a known length. Without it, atrim keeps
            // everything from TrimStart to the end of the file.
            string trim = "atrim=start=" + Seconds(Math.Max(0d, clip.TrimStart)) + (clip.ClipSeconds is { } cs0 ? ":duration=" + Seconds(cs0) : string.Empty);
            // The input label is i + 1 because input 0 is the concat video, so clip 0 is read from
            // [1:a:0]. asetpts resets the trimmed clip to start at zero, so adelay measures from
            // the timeline origin and not from the trim point. The gain is clamped to 0–1 and
            // rounded to 3 places.
            graph.Append(inv, $";[{i + 1}:a:0]{trim},asetpts=PTS-STARTPTS,volume={Inv(Math.Round(Math.Clamp(clip.Volume, 0d, 1d), 3))},adelay={delayMs}|{delayMs}[a{i}]");
        }
        if (audio.Count > 0)
        {
            // normalize=0: each clip's volume is already set above, so amix must not
            // apply its own 1/N scaling on top — that would quiet any multi-clip overlap.
            graph.Append(';').Append(string.Concat(audio.Select((_, i) => $"[a{i}]"))).Append(inv, $"amix=inputs={audio.Count}:normalize=0:duration=longest[aout]");
        }
        args.AddRange(["-filter_complex", graph.ToString(), "-map", "[v]"]);
        if (audio.Count > 0)
        {
            args.AddRange(["-map", "[aout]"]);
        }
        // This command has no -shortest. The -t below sets the length.
        args.AddRange(["-c:v", "libx264", "-preset", "medium", "-crf", Inv(preset.CrfH264), "-pix_fmt", "yuv420p"]);
        if (audio.Count > 0)
        {
            args.AddRange(["-c:a", "aac", "-b:a", $"{Inv(preset.AudioKbps)}k"]);
        }
        // -t pins the output to exactly totalSeconds instead of whatever the longest
        // input happens to run to.
        args.AddRange(["-t", Seconds(totalSeconds), "-movflags", "+faststart", Full(output)]);
        return args;
    }

    /// <summary>
    /// One filter chain mixing every given audio input at its timeline offset into a
    /// single <c>[aout]</c> stream. Each input is delayed by its offset and all are
    /// mixed without normalisation, mirroring CourseVideo's own amix step.
    /// </summary>
    public static string MixTimedClips(IReadOnlyList<(int InputIndex, int DelayMs)> clips)
    {
        if (clips.Count == 0)
        {
            // An empty string means there are no audio inputs. The caller must not append it to a
            // graph or map [aout].
            return string.Empty;
        }
        IEnumerable<string> delayParts = clips.Select((c, i) => FormattableString.Invariant($"[{c.InputIndex}:a]adelay={c.DelayMs}|{c.DelayMs}[a{i}]"));
        string mixLabels = string.Concat(clips.Select((_, i) => $"[a{i}]"));
        // For example, clips (1, 0) and (2, 1500) give
        // "[1:a]adelay=0|0[a0];[2:a]adelay=1500|1500[a1];[a0][a1]amix=inputs=2:normalize=0[aout]".
        return string.Join(';', delayParts) + ';' + mixLabels + FormattableString.Invariant($"amix=inputs={clips.Count}:normalize=0[aout]");
    }

    // -- Shared filter fragments -------------------------------------------

    /// <summary>
    /// Single-pass EBU R128 loudness normalization filter (<c>loudnorm</c>) with the
    /// targets above, used by the web transcoder.
    /// </summary>
    public static string Loudnorm() =>
        string.Create(CultureInfo.InvariantCulture, $"loudnorm=I={LoudnessTargetLufs}:TP={TruePeakDb}:LRA={LoudnessRange}");

    /// <summary>
    /// Downscales (never upscales) any source taller than <paramref name="maxHeight"/>,
    /// preserving aspect ratio and keeping both dimensions even (libx264 requires it;
    /// an odd dimension is a hard encode-time error).
    /// </summary>
    public static string ScaleToMaxHeight(int maxHeight) =>
        string.Create(CultureInfo.InvariantCulture, $"scale=-2:'trunc(min({maxHeight},ih)/2)*2'");

    /// <summary>Container extensions that mean "audio only" to <see cref="Edit"/>.</summary>
    public static bool IsAudioExtension(string ext) => ext switch
    {
        ".mp3" or ".m4a" or ".ogg" or ".wav" or ".aac" or ".opus" or ".flac" => true,
        _ => false,
    };

    // -- Codec defaults for Edit ------------------------------------------

    private static string[] VideoCodecFor(string ext) => ext == ".webm"
        ? ["-c:v", "libvpx-vp9", "-crf", "30", "-b:v", "0", "-row-mt", "1", "-pix_fmt", "yuv420p"]
        : ["-c:v", "libx264", "-preset", "medium", "-crf", "20", "-pix_fmt", "yuv420p"];

    /// <summary>
    /// Audio codec args for an output extension — shared by <see cref="Edit"/> and
    /// other callers in this assembly, so "what codec does a .mp3 get" has exactly one
    /// answer.
    /// </summary>
    internal static string[] AudioCodecArgs(string ext) => AudioCodecFor(ext);

    /// <summary>
    /// Any extension not listed, including .mp4, .m4v and .m4a, gets AAC at 160k.
    /// </summary>
    private static string[] AudioCodecFor(string ext) => ext switch
    {
        ".webm" or ".ogg" or ".opus" => ["-c:a", "libopus", "-b:a", "128k"],
        ".mp3" => ["-c:a", "libmp3lame", "-b:a", "160k"],
        ".wav" => ["-c:a", "pcm_s16le"],
        ".flac" => ["-c:a", "flac"],
        _ => ["-c:a", "aac", "-b:a", "160k"],
    };

    // -- Small invariant-culture formatters --------------------------------

    private static string Full(string path) => Path.GetFullPath(path);

    /// <summary>
    /// Invariant culture keeps numbers free of group separators and locale-specific digits, so
    /// ffmpeg parses them the same on every machine.
    /// </summary>
    private static string Inv(int v) => v.ToString(CultureInfo.InvariantCulture);

    /// <summary>Three decimal places max.</summary>
    private static string Inv(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Seconds are written with at most three decimals and a dot separator, so 1.23456 becomes
    /// "1.235" and 2 becomes "2".
    /// </summary>
    private static string Seconds(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// This rounds down to even (7 becomes 6). A negative odd value moves towards zero, so -7
    /// becomes -6.
    /// </summary>
    private static int Even(int v) => v - (v % 2);

    // -- Shared argument prefixes -------------------------------------------

    /// <summary>Prefix for jobs whose progress is read from stdout.</summary>
    private static readonly string[] JobPrefix = ["-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-progress", "pipe:1", "-nostats"];

    /// <summary>Prefix for short jobs that report no progress.</summary>
    private static readonly string[] QuietPrefix = ["-hide_banner", "-nostdin", "-y", "-loglevel", "error"];
}
