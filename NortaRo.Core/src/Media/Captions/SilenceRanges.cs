using System.Globalization;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Captions;

/// <summary>Tuning for “transcribe-ready speech” detection.</summary>
public sealed record SpeechDetectOptions(
    double ThresholdDb = SpeechDetectOptions.DefaultThresholdDb,
    double MinSilenceSeconds = SpeechDetectOptions.DefaultMinSilence,
    double MinCaptionSeconds = SpeechDetectOptions.DefaultMinCaption,
    double MaxCaptionSeconds = SpeechDetectOptions.DefaultMaxCaption)
{
    /// <summary>Default silence level below which a region counts as silent.</summary>
    public const double DefaultThresholdDb = -35;

    /// <summary>Default minimum silence length (seconds) for a region break.</summary>
    public const double DefaultMinSilence = 0.5;

    /// <summary>Default minimum region length (seconds); shorter ones are dropped.</summary>
    public const double DefaultMinCaption = 0.4;

    /// <summary>Default maximum region length (seconds); longer ones are split.</summary>
    public const double DefaultMaxCaption = 6.0;

    /// <summary>Lowest usable threshold – quieter is nothing but digital black.</summary>
    public const double MinThresholdDb = -80;

    /// <summary>Highest usable threshold – smoothed speech will not clear anything louder.</summary>
    public const double MaxThresholdDb = -5;

    /// <summary>Clamps every knob to a range that yields usable caption regions.</summary>
    public SpeechDetectOptions Normalized() => new(
        Math.Clamp(ThresholdDb, MinThresholdDb, MaxThresholdDb),
        Math.Clamp(MinSilenceSeconds, 0.05, 10),
        Math.Clamp(MinCaptionSeconds, 0.2, 30),
        Math.Max(Math.Clamp(MinCaptionSeconds, 0.2, 30), Math.Clamp(MaxCaptionSeconds, 1, 60)));
}

/// <summary>One silence reported by the <c>silencedetect</c> filter.</summary>
public readonly record struct SilenceRange(double Start, double? End);

/// <summary>A stretch of media that contains speech, for seeding captions.</summary>
public readonly record struct SpeechRegion(double Start, double End)
{
    /// <summary>The region’s length in seconds.</summary>
    public double Length => End - Start;
}

/// <summary>
/// Turns <c>silencedetect</c> output into speech regions, and speech regions into
/// caption-sized pieces. Pure and deterministic, so it is unit-testable without FFmpeg.
/// </summary>
public static partial class SpeechRegions
{
    /// <summary>silencedetect start line.</summary>
    [GeneratedRegex(@"silence_start:\s*(?<v>-?\d+(?:\.\d+)?(?:e-?\d+)?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex StartPattern();

    /// <summary>
    /// silencedetect end line; same number shape as the start pattern, including an optional sign
    /// and exponent.
    /// </summary>
    [GeneratedRegex(@"silence_end:\s*(?<v>-?\d+(?:\.\d+)?(?:e-?\d+)?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex EndPattern();

    /// <summary>Pairs <c>silence_start</c>/<c>silence_end</c> lines into ranges in log order.</summary>
    public static IReadOnlyList<SilenceRange> ParseSilences(string? log)
    {
        var ranges = new List<SilenceRange>();
        // Null or empty log means no silences, not an error.
        if (string.IsNullOrEmpty(log)) return ranges;

        double? openStart = null;
        foreach (var line in log.Split('\n'))
        {
            var started = StartPattern().Match(line);
            if (started.Success && TryNumber(started, out var s))
            {
                // A second start before any end closes the earlier silence as open-ended rather
                // than dropping it.
                if (openStart is { } prev) ranges.Add(new SilenceRange(prev, null));
                // Negative starts, which can appear near the beginning of a stream, are clamped to
                // zero.
                openStart = Math.Max(0, s);
                continue;
            }

            var ended = EndPattern().Match(line);
            // An end with no open start is ignored, so stray end lines cannot create ranges.
            if (ended.Success && TryNumber(ended, out var e) && openStart is { } start)
            {
                // The end is never allowed before the start, so a range length is never negative.
                ranges.Add(new SilenceRange(start, Math.Max(start, e)));
                openStart = null;
            }
        }

        // A silence still open when the log ends runs to the end of the media.
        if (openStart is { } tail) ranges.Add(new SilenceRange(tail, null));
        return ranges;
    }

    private static bool TryNumber(Match m, out double value) => double.TryParse(
        m.Groups["v"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// The speech regions implied by the silences within <paramref name="duration"/>:
    /// the gaps between silences, filtered by length and chopped to caption size.
    /// </summary>
    public static IReadOnlyList<SpeechRegion> FromSilences(
        IEnumerable<SilenceRange> silences, double duration, SpeechDetectOptions options)
    {
        var o = options.Normalized();
        var regions = new List<SpeechRegion>();
        // Zero or negative duration yields no regions, even if silences were parsed.
        if (duration <= 0) return regions;

        var cursor = 0.0;
        // Sorting by start keeps the cursor moving forward even for out-of-order input.
        foreach (var silence in silences.OrderBy(static x => x.Start))
        {
            var silenceStart = Math.Min(silence.Start, duration);
            Add(regions, cursor, silenceStart, o);
            // Taking the max keeps the cursor from stepping back when silences overlap or nest; an
            // open-ended silence consumes the rest of the media.
            cursor = Math.Max(cursor, Math.Min(silence.End ?? duration, duration));
        }
        // The speech after the last silence, up to the duration, is added too.
        Add(regions, cursor, duration, o);
        return regions;
    }

    /// <summary>
    /// Adds a speech gap, dropping sub-minimum slivers and splitting anything longer
    /// than the cap so no caption is unreadably long.
    /// </summary>
    private static void Add(List<SpeechRegion> regions, double start, double end, SpeechDetectOptions o)
    {
        var total = end - start;
        // A gap shorter than the minimum caption length, including a negative one, is dropped.
        if (total < o.MinCaptionSeconds) return;

        // The epsilon keeps an exact multiple from gaining a piece: 12.0 s over a 6 s cap gives 2
        // pieces, while 12.1 s gives 3 pieces of about 4.03 s.
        var pieces = (int)Math.Ceiling(total / o.MaxCaptionSeconds - 1e-9);
        var piece = total / Math.Max(1, pieces);
        for (var i = 0; i < pieces; i++)
        {
            var s = start + (i * piece);
            // Land the last piece exactly on the gap end so no float drift opens a hole.
            var e = i == pieces - 1 ? end : start + ((i + 1) * piece);
            // Rounding to milliseconds keeps region bounds stable for tests and timecodes.
            regions.Add(new SpeechRegion(Math.Round(s, 3), Math.Round(e, 3)));
        }
    }
}
