using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>How far a media object reads into its file.</summary>
public static class MediaTrim
{
    /// <summary>The shortest span the trim can leave, so editing one edge cannot close onto the other.</summary>
    public const double MinRangeLength = 0.1;

    /// <summary>
    /// The kept span with an open end resolved against the file's own length, and every
    /// out-of-range value pulled back. When the span ends up shorter than
    /// <see cref="MinRangeLength"/> whichever edge still has room gives way.
    /// </summary>
    public static (double Start, double End) Resolve(double trimStart, double? trimEnd, double? duration)
    {
        // A missing or non-positive duration means the length is unknown, treated as endless.
        double length = duration is > 0 ? duration.Value : double.PositiveInfinity;
        // Infinity cannot be a clamp bound, so the largest finite value stands in for it.
        double start = Math.Clamp(trimStart, 0, double.IsInfinity(length) ? double.MaxValue : length);
        double end = Math.Min(trimEnd ?? length, length);
        if (end < start + MinRangeLength)
        {
            // Near the file's end there is no room to push the end out, so the start is pulled
            // back. For example a start of 9.98 in a 10 second file becomes 9.9 to 10.
            if (double.IsInfinity(length) || start + MinRangeLength <= length)
            {
                end = start + MinRangeLength;
            }
            else
            {
                end = length;
                // In a file shorter than the minimum span, the start stops at 0 and the span is
                // the whole file.
                start = Math.Max(0, length - MinRangeLength);
            }
        }

        return (start, end);
    }

    /// <summary>
    /// How long the media object actually plays: the kept span, or null while the file's length
    /// is not known and the span has no closing edge to measure it by.
    /// </summary>
    public static double? PlayedLength(MediaObject media, double? duration)
    {
        (double start, double end) = Resolve(media.TrimStart, media.TrimEnd, duration);
        // The end is only infinite when both the trim end and the file length are unknown.
        return double.IsInfinity(end) ? null : end - start;
    }

    /// <summary>Whether the media object is trimmed or faded.</summary>
    public static bool IsEdited(MediaObject media)
        => media.TrimStart > 0 || media.TrimEnd != null || media.FadeIn > 0 || media.FadeOut > 0;

    /// <summary>
    /// The level a fade would leave at file position <paramref name="t"/>: 0 at a fade edge,
    /// 1 in the middle of the span. An infinite span end has no closing edge to fade towards.
    /// </summary>
    public static double FadeGain(double t, double start, double end, double fadeIn, double fadeOut)
    {
        double gain = 1;
        if (fadeIn > 0)
        {
            // For example a 2 second fade-in gives 0.5 at one second past the start.
            gain = Math.Min(gain, Math.Clamp((t - start) / fadeIn, 0, 1));
        }

        if (fadeOut > 0 && !double.IsInfinity(end))
        {
            gain = Math.Min(gain, Math.Clamp((end - t) / fadeOut, 0, 1));
        }

        return gain;
    }

    /// <summary>
    /// The fragment that limits a URL to a span. The end is left out while unknown, so the
    /// viewer plays to where the file really ends.
    /// </summary>
    public static string Fragment(double start, double? end)
    {
        // An untrimmed span needs no fragment, so the URL is left as it is.
        if (start <= 0 && end == null)
        {
            return string.Empty;
        }

        // The invariant culture keeps a period as the decimal mark, which the fragment syntax
        // needs; at most three decimals are written.
        string from = start.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        return end == null
            ? "#t=" + from
            : "#t=" + from + "," + end.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
    }
}
