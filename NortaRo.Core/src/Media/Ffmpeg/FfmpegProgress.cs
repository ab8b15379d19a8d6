namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>A point-in-time FFmpeg progress snapshot, parsed from one <c>-progress pipe:1</c> record — already normalized (display seconds = parsed
/// µs ÷ 1,000,000; speed = the numeric part of <c>27.1x</c>). One snapshot is emitted per <c>progress=</c> line, so its fields mirror that block.</summary>
/// <param name="Seconds">Output position in seconds.</param>
/// <param name="Speed">Encode speed multiplier, or <c>null</c> when FFmpeg printed none (still priming/copying).</param>
/// <param name="IsEnd">True for the final <c>progress=end</c> block — the position lawfully stops short of the planned duration.</param>
public readonly record struct FfmpegProgress(double Seconds, double? Speed, bool IsEnd);

/// <summary>Incremental parser for FFmpeg's <c>-progress pipe:1</c> stream — <c>key=value</c> lines grouped into a block that ends at
/// <c>progress=continue</c> / <c>progress=end</c>. Malformed, partial or unrecognized lines are skipped and never raise (an older
/// FFmpeg simply shows no percentage), so one instance is meant to be fed every line of a run.</summary>
public sealed class FfmpegProgressParser
{
    /// <summary>
    /// Both fields hold values for the current block only and are reset at each progress marker.
    /// </summary>
    private double? _seconds;
    private double? _speed;

    /// <summary>Parses one stdout line. Returns a snapshot at the block's <c>progress=</c> marker (values held from the latest parseable
    /// fields), otherwise <c>null</c>.</summary>
    public FfmpegProgress? Feed(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        var delimiter = line.IndexOf('=');
        // A zero index means an empty key and a negative one means no delimiter; both lines are
        // skipped.
        if (delimiter <= 0)
        {
            return null;
        }

        var key = line.AsSpan(0, delimiter).Trim();
        var value = line.AsSpan(delimiter + 1).Trim();

        if (key.SequenceEqual("out_time_us") || key.SequenceEqual("out_time_ms"))
        {
            // Both keys are read as microseconds. Example: 12500000 becomes 12.5 seconds. Negative
            // values are ignored.
            if (long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var microseconds) &&
                microseconds >= 0)
            {
                _seconds = microseconds / 1_000_000d;
            }
        }
        else if (key.SequenceEqual("out_time"))
        {
            // The clock form is used only when no microsecond value came earlier in the block.
            if (!_seconds.HasValue && TryParseClock(value, out var parsedSeconds))
            {
                _seconds = parsedSeconds;
            }
        }
        else if (key.SequenceEqual("speed"))
        {
            // An unparseable value such as N/A clears the speed to null rather than keeping an
            // older one.
            _speed = double.TryParse(
                value.TrimEnd('x').Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var speed)
                ? speed
                : null;
        }
        else if (key.SequenceEqual("progress"))
        {
            var isEnd = value.SequenceEqual("end");
            // A block with no parseable time reports 0 seconds.
            var snapshot = new FfmpegProgress(_seconds ?? 0, _speed, isEnd);
            _seconds = null;
            _speed = null;
            return snapshot;
        }

        return null;
    }

    /// <summary>Parses a <c>HH:MM:SS.ffffff</c> elapsed clock (the <c>out_time=</c> format when <c>out_time_us</c> is unavailable).</summary>
    public static bool TryParseClock(ReadOnlySpan<char> text, out double seconds)
    {
        seconds = 0;
        text = text.Trim();
        // A leading minus is stripped here and applied after the parts are summed.
        var negative = text.StartsWith("-");
        if (negative)
        {
            text = text[1..];
        }

        var parts = text.ToString().Split(':');
        if (parts.Length != 3 ||
            !int.TryParse(parts[0], out var hours) ||
            !int.TryParse(parts[1], out var minutes) ||
            !double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var segment))
        {
            return false;
        }

        // Example: 01:02:03.5 gives 3600 + 120 + 3.5 = 3723.5 seconds.
        seconds = (hours * 3600 + minutes * 60 + segment) * (negative ? -1 : 1);
        return true;
    }
}
