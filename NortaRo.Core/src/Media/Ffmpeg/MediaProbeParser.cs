using System.Globalization;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Parses the text <c>ffmpeg -i &lt;file&gt;</c> writes to stderr. FFmpeg has no
/// structured probe output, so every field here comes off a regex over that same
/// text — keep the control flow dumb and the inputs testable.
/// </summary>
public static partial class MediaProbeParser
{
    // The first Input's container format(s), the Duration, the overall bitrate and
    // every Stream line.
    public static MediaInfo Parse(string stderr)
    {
        // Empty or whitespace-only text yields null, the same answer as text that never contains
        // an Input line.
        if (string.IsNullOrWhiteSpace(stderr)) return null;

        var containers = Array.Empty<string>();
        TimeSpan? duration = null;
        var bitrateKbps = 0;
        var streams = new List<MediaStreamInfo>();
        // Stays false until the first "Input #" line; every line before it is skipped, so banner
        // or warning text above the header can never be read as a stream.
        var inFirstInput = false;

        // Splitting on '\n' and trimming '\r' per line handles both Unix and Windows line endings.
        foreach (var raw in stderr.Split('\n'))
        {
            var line = raw.TrimEnd('\r');

            // Only the first Input's container list is taken; lines inside its block are matched
            // against Duration, Stream and side-data patterns instead.
            if (!inFirstInput)
            {
                var input = InputLine().Match(line);
                if (input.Success)
                {
                    inFirstInput = true;
                    containers = input.Groups["fmt"].Value
                        .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                }
                continue;
            }

            var dur = DurationLine().Match(line);
            if (dur.Success)
            {
                // A Duration of "N/A" fails TryParseClock, so duration stays null rather than
                // becoming zero.
                if (FfmpegProgressParser.TryParseClock(dur.Groups["d"].Value, out var s))
                    duration = TimeSpan.FromSeconds(s);
                // The bitrate group is optional; when the Duration line has no "bitrate:" part the
                // overall bitrate stays 0.
                if (dur.Groups["br"].Success)
                    bitrateKbps = int.Parse(dur.Groups["br"].Value, CultureInfo.InvariantCulture);
                continue;
            }

            var stream = StreamLine().Match(line);
            if (stream.Success)
            {
                streams.Add(ParseStream(stream));
                continue;
            }

            // Side data hangs underneath the video Stream line, so it is tested
            // AFTER the StreamLine branch and only attributes onto the last stream
            // if that stream is video.
            // ffmpeg 6+ prints "displaymatrix: rotation of N degrees" (N is the
            // display rotation clockwise); older builds use "rotate : N". MP4
            // spatial video also carries "spherical:" and "stereo3d:" side data.
            if (streams.Count > 0 && streams[^1].Kind == MediaStreamKind.Video)
            {
                var rotation = ParseRotation(line);
                if (rotation is not null)
                {
                    // Records are immutable, so the last stream is replaced by a copy with the new
                    // rotation instead of being changed in place.
                    streams[^1] = streams[^1] with { Rotation = rotation.Value };
                    continue;
                }

                var spherical = SphericalSideData().Match(line);
                if (spherical.Success)
                {
                    streams[^1] = streams[^1] with { Spherical = spherical.Groups[1].Value.Trim().ToLowerInvariant() };
                    continue;
                }

                var stereo3d = Stereo3DSideData().Match(line);
                if (stereo3d.Success)
                {
                    streams[^1] = streams[^1] with { Stereo3D = stereo3d.Groups[1].Value.Trim().ToLowerInvariant() };
                    continue;
                }
            }

            // Whatever follows the first input's streams is an output or stream
            // mapping, neither of which this parser reports.
            if (line.StartsWith("Output #", StringComparison.Ordinal) ||
                line.StartsWith("Stream mapping", StringComparison.Ordinal))
                break;
        }

        // Returns null when no Input line was ever seen, even if the text was not empty.
        return inFirstInput
            ? new MediaInfo { Containers = containers, Duration = duration, BitrateKbps = bitrateKbps, Streams = streams }
            : null;
    }

    private static MediaStreamInfo ParseStream(Match m)
    {
        var kindText = m.Groups["kind"].Value;
        var rest = m.Groups["rest"].Value;
        // The index is the number after the colon in "#0:1", so it counts streams within one input
        // only.
        var index = int.Parse(m.Groups["idx"].Value, CultureInfo.InvariantCulture);

        // "h264 (High) (avc1 / 0x31637661)" — the leading word is the codec, the
        // first parenthesised group (if any) is the profile, unless it holds a
        // hex codec tag.
        var codecMatch = CodecAndProfile().Match(rest);
        var codec = codecMatch.Groups["codec"].Value;
        // A first parenthesised group holding "0x" is the codec tag, e.g. "(avc1 / 0x31637661)",
        // so the profile stays null.
        var profile = codecMatch.Groups["profile"].Success && !codecMatch.Groups["profile"].Value.Contains("0x", StringComparison.Ordinal)
            ? codecMatch.Groups["profile"].Value
            : null;

        // Takes the first "N kb/s" on the line; 0 when the stream line has none.
        var bitrate = BitrateKbpsText().Match(rest) is { Success: true } br
            ? int.Parse(br.Groups[1].Value, CultureInfo.InvariantCulture)
            : 0;

        switch (kindText)
        {
            case "Video":
            {
                // "yuv420p(tv, bt709)" — the pixel format is the second top-level
                // segment, cut at its first space or parenthesis.
                var segments = SplitTopLevel(rest);
                // For "h264 (High), yuv420p(tv, bt709), 1280x720" the segments are "h264 (High)",
                // "yuv420p(tv, bt709)" and "1280x720", so the pixel format is "yuv420p".
                var pixelFormat = segments.Count > 1 ? segments[1].Split(' ', '(')[0] : null;
                // Without a resolution match, Width and Height are both 0.
                var res = Resolution().Match(rest);
                // Prefer fps; fall back to tbr ("30 tbr") since some builds omit it.
                var fps = Fps().Match(rest) is { Success: true } f
                    ? Number(f.Groups[1].Value)
                    : Tbr().Match(rest) is { Success: true } t ? Number(t.Groups[1].Value) : 0;
                return new MediaStreamInfo
                {
                    Index = index,
                    Kind = MediaStreamKind.Video,
                    Codec = codec,
                    Profile = profile,
                    PixelFormat = pixelFormat,
                    Width = res.Success ? int.Parse(res.Groups[1].Value, CultureInfo.InvariantCulture) : 0,
                    Height = res.Success ? int.Parse(res.Groups[2].Value, CultureInfo.InvariantCulture) : 0,
                    FramesPerSecond = fps,
                    BitrateKbps = bitrate,
                    IsAttachedPicture = rest.Contains("(attached pic)", StringComparison.Ordinal),
                };
            }
            case "Audio":
            {
                var rate = SampleRateText().Match(rest) is { Success: true } ar
                    ? int.Parse(ar.Groups[1].Value, CultureInfo.InvariantCulture)
                    : 0;
                return new MediaStreamInfo
                {
                    Index = index,
                    Kind = MediaStreamKind.Audio,
                    Codec = codec,
                    Profile = profile,
                    SampleRate = rate,
                    Channels = ParseChannels(rest),
                    BitrateKbps = bitrate,
                };
            }
            // Subtitle and other kinds keep only index, kind and codec; any other detail on the
            // line is ignored.
            case "Subtitle":
                return new MediaStreamInfo { Index = index, Kind = MediaStreamKind.Subtitle, Codec = codec };
            // Attachment streams also land here and are reported as Data.
            default:
                return new MediaStreamInfo { Index = index, Kind = MediaStreamKind.Data, Codec = codec };
        }
    }

    /// <summary>
    /// Unparseable text reads as 0 rather than throwing, so a malformed fps or rotation never
    /// aborts the whole parse.
    /// </summary>
    private static double Number(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;

    // Stream metadata contains a few parenthesised or bracketed, comma-bearing runs
    // ("1280x720 [SAR 1:1 DAR 16:9]", "yuv420p(tv, bt709)"). Only the commas that
    // aren't inside one separate the fields of the line.
    private static List<string> SplitTopLevel(string text)
    {
        var parts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            switch (text[i])
            {
                case '(' or '[': depth++; break;
                // Clamped at zero so a stray closing bracket cannot push depth negative and stop
                // every later comma from splitting.
                case ')' or ']': depth = Math.Max(0, depth - 1); break;
                case ',' when depth == 0:
                    parts.Add(text[start..i].Trim());
                    start = i + 1;
                    break;
            }
        }
        // The last field has no comma after it, so it is added here; an empty input gives one
        // empty part.
        parts.Add(text[start..].Trim());
        return parts;
    }

    // "stereo", "mono", any "N channels[ (layout)]" from PCM-style codecs, or a
    // dotted "N.M" layout with or without a "(side)" suffix. Nothing at all when
    // the layout never appears — reported as 0.
    private static int ParseChannels(string rest)
    {
        foreach (var seg in SplitTopLevel(rest))
        {
            var s = seg.Trim();
            // Checked before the numeric patterns, in segment order, so the first segment naming a
            // layout wins.
            if (s.StartsWith("mono", StringComparison.OrdinalIgnoreCase)) return 1;
            if (s.StartsWith("stereo", StringComparison.OrdinalIgnoreCase)) return 2;
            var pcm = ChannelCount().Match(s);
            if (pcm.Success) return int.Parse(pcm.Groups[1].Value, CultureInfo.InvariantCulture);
            var layout = Layout().Match(s);
            // Channels are the two halves of the layout added together: "5.1(side)" gives 5 + 1 =
            // 6, "7.1" gives 8.
            if (layout.Success)
                return int.Parse(layout.Groups[1].Value, CultureInfo.InvariantCulture)
                     + int.Parse(layout.Groups[2].Value, CultureInfo.InvariantCulture);
        }
        return 0;
    }

    // ffmpeg's display-matrix side data (ffmpeg 6+): "displaymatrix: rotation of
    // -90.00 degrees". ffmpeg reports the matrix's *clockwise* rotation, while the
    // rotate tag uses "a video shown upright must be turned N degrees backwards
    // (counter-clockwise)" — so negate to normalize: -90 clockwise == +90
    // counter-clockwise == rotate:90.
    private static int? ParseRotation(string line)
    {
        var matrix = DisplayMatrix().Match(line);
        if (matrix.Success)
        {
            // For "rotation of -90.00 degrees" this gives -(-90) = 90 counter-clockwise, the same
            // as "rotate: 90".
            var ccw = -(int)Math.Round(Number(matrix.Groups[1].Value));
            return Normalize(ccw);
        }

        // The rotate tag already uses the counter-clockwise convention.
        var tag = RotateTag().Match(line);
        return tag.Success ? Normalize((int)Math.Round(Number(tag.Groups[1].Value))) : null;
    }

    // Snap to a right angle in [0, 360); the modulo handles a value that lands
    // exactly on 360.
    private static int Normalize(int degrees) =>
        ((int)Math.Round(((degrees % 360) + 360) % 360 / 90.0) * 90) % 360;

    // ----- precompiled regexes -----

    [GeneratedRegex(@"^Input #\d+, (?<fmt>.+), from '")]
    private static partial Regex InputLine();

    /// <summary>
    /// The duration group also accepts "N/A", so the line still matches and the bitrate can be read
    /// when the length is unknown.
    /// </summary>
    [GeneratedRegex(@"^\s*Duration: (?<d>\d+:\d+:\d+(?:\.\d+)?|N/A)(?:, start: [^,]+)?(?:, bitrate: (?<br>\d+) kb/s)?")]
    private static partial Regex DurationLine();

    // "Stream #0:0[0x1](und): Video: ..."  |  "Stream #0:1: Audio: ..."
    [GeneratedRegex(@"^\s*Stream #\d+:(?<idx>\d+)(?:\[0x[0-9a-fA-F]+\])?(?:\([^)]*\))?: (?<kind>Video|Audio|Subtitle|Data|Attachment): (?<rest>.*)$")]
    private static partial Regex StreamLine();

    /// <summary>
    /// The codec is the leading run of word characters and hyphens; the profile is only a
    /// parenthesised group straight after it and a space.
    /// </summary>
    [GeneratedRegex(@"^(?<codec>[\w\-]+)(?: \((?<profile>[^)]*)\))?")]
    private static partial Regex CodecAndProfile();

    // The first "WxH" on the line.
    [GeneratedRegex(@"\b(\d{2,5})x(\d{2,5})\b")]
    private static partial Regex Resolution();

    /// <summary>
    /// A bare "[\d.]+" number, so "29.97 fps" gives 29.97 and "30k fps" does not match.
    /// </summary>
    [GeneratedRegex(@"([\d.]+) fps")]
    private static partial Regex Fps();

    [GeneratedRegex(@"([\d.]+) tbr")]
    private static partial Regex Tbr();

    [GeneratedRegex(@"(\d+) kb/s")]
    private static partial Regex BitrateKbpsText();

    [GeneratedRegex(@"(\d+) Hz")]
    private static partial Regex SampleRateText();

    /// <summary>
    /// Anchored to the start of a segment so a number elsewhere, e.g. a sample rate, cannot be
    /// taken as a channel count.
    /// </summary>
    [GeneratedRegex(@"^(\d+) channels?")]
    private static partial Regex ChannelCount();

    // "5.1(side)" / "7.1(side)", or a bare "5.1".
    [GeneratedRegex(@"^(\d+)\.(\d+)(?:\(|$)")]
    private static partial Regex Layout();

    // ffmpeg display-matrix rotation: "displaymatrix: rotation of -90.00
    // degrees" (ffmpeg 6+). Negated in ParseRotation to match the rotate tag's
    // convention.
    [GeneratedRegex(@"displaymatrix: rotation of (-?[\d.]+) degrees")]
    private static partial Regex DisplayMatrix();

    // Legacy rotate tag: "  rotate        : 90".
    [GeneratedRegex(@"^\s*rotate\s*:\s*(-?\d+)\s*$")]
    private static partial Regex RotateTag();

    // Side data on a Video stream:
    //   "spherical: equirectangular (0.000000, 0.000000, 0.000000)"
    // The identifier run before the first '(' is the projection type
    // (equirectangular, cubemap, ...).
    [GeneratedRegex(@"^\s*(?:Side data:\s*)?spherical:\s*([a-z ]+?)\s*(?:\(|$)", RegexOptions.IgnoreCase)]
    private static partial Regex SphericalSideData();

    // "stereo3d: mono (0)" / "stereo3d: left-right (0)" etc — the text after the
    // colon up to a '(' or ',' or the end of the line.
    [GeneratedRegex(@"^\s*(?:Side data:\s*)?stereo3d:\s*([a-z ]+?)\s*(?:\(|,|$)", RegexOptions.IgnoreCase)]
    private static partial Regex Stereo3DSideData();
}
