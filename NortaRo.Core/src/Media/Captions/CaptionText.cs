using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// The text inside a caption, reduced to what editing and burning can use: the markup tools
/// leave in (bold, colour, cue settings, SSA overrides), the HTML entities they escape, and a
/// speaker name kept as data rather than spoken to the viewer.
/// </summary>
public static partial class CaptionTextCleaner
{
    /// <summary>
    /// Captures the name after &lt;v or &lt;v.class; for example "&lt;v.loud Ann&gt;" gives "Ann".
    /// </summary>
    [GeneratedRegex(@"<v(?:\.[^\s>]*)*\s+([^>]*)>", RegexOptions.IgnoreCase)]
    private static partial Regex VoiceTag();

    [GeneratedRegex(@"<[^>]*>")]
    private static partial Regex AnyTag();

    [GeneratedRegex(@"\{\\[^}]*\}")]
    private static partial Regex AssOverride();

    public static string Clean(IEnumerable<string> payload, out string? speaker)
    {
        speaker = null;
        var lines = new List<string>();
        foreach (var raw in payload)
        {
            var line = raw;
            // Only the first voice tag with a non-empty name sets the speaker; later ones are
            // stripped like any tag.
            if (speaker is null)
            {
                var voice = VoiceTag().Match(line);
                if (voice.Success)
                {
                    var name = WebUtility.HtmlDecode(voice.Groups[1].Value).Trim();
                    if (name.Length > 0) speaker = name;
                }
            }
            // SSA overrides are removed before tags so their braces and backslashes never reach
            // the text.
            line = AssOverride().Replace(line, string.Empty);
            line = AnyTag().Replace(line, string.Empty);
            // Entities are decoded after tags are stripped, so an escaped "&lt;b&gt;" survives as
            // literal text rather than being removed as a tag.
            line = WebUtility.HtmlDecode(line).Replace('\u00A0', ' ').Replace("\u200E", string.Empty).Replace("\u200F", string.Empty).Trim();
            // Lines left empty after cleaning are dropped, so a cue of only markup cleans to an
            // empty string.
            if (line.Length > 0) lines.Add(line);
        }
        return string.Join('\n', lines);
    }
}

/// <summary>Caption time stamps in the forms the caption formats and the editor show.</summary>
public static partial class CaptionTime
{
    private const int MillisPerSecond = 1000;
    private const int SecondsPerMinute = 60;
    private const int SecondsPerHour = 3600;

    private static bool AllDigits(ReadOnlySpan<char> s)
    {
        foreach (var c in s)
            if (c is < '0' or > '9') return false;
        return true;
    }

    /// <summary>Hours, minutes, seconds and milliseconds, with the given separator before the milliseconds.</summary>
    public static string Format(double seconds, char millisecondSeparator)
    {
        // Negative and non-finite times are written as zero. Rounding happens once on total
        // milliseconds, so 1.9995 gives 00:00:02.000, never a 1000 ms field.
        var totalMillis = (long)Math.Round(Math.Max(0, double.IsFinite(seconds) ? seconds : 0) * MillisPerSecond, MidpointRounding.AwayFromZero);
        var millis = totalMillis % MillisPerSecond;
        var whole = totalMillis / MillisPerSecond;
        // Hours are not wrapped at 24; 100 hours prints as 100.
        return string.Create(CultureInfo.InvariantCulture,
            $"{whole / SecondsPerHour:00}:{whole / SecondsPerMinute % SecondsPerMinute:00}:{whole % SecondsPerMinute:00}{millisecondSeparator}{millis:000}");
    }

    /// <summary>Minutes and seconds to a tenth, for display.</summary>
    public static string FormatShort(double seconds)
    {
        // Rounding to a tenth first keeps 59.96 from printing as "0:60.0"; it becomes "1:00.0".
        var clamped = Math.Round(Math.Max(0, seconds), 1, MidpointRounding.AwayFromZero);
        var minutes = (int)(clamped / SecondsPerMinute);
        return string.Create(CultureInfo.InvariantCulture, $"{minutes}:{clamped - minutes * SecondsPerMinute:00.0}");
    }
}

/// <summary>
/// Editing a caption track without reading it aloud: the cue under the playhead, and joining,
/// splitting and shifting cues. Input and result are immutable records, so the document can be
/// changed wholesale by one undoable step.
/// </summary>
public static class CaptionTimeline
{
    public const double MinCueLength = 0.2;
    public const double DefaultCueLength = 2;

    /// <summary>The cues a playhead falls inside, earliest first.</summary>
    public static IEnumerable<CaptionCueData> ActiveAt(IEnumerable<CaptionCueData> cues, double time)
        => cues.Where(c => time >= c.Start && time < c.End).OrderBy(c => c.Start);

    /// <summary>Splits a cue in two at a time strictly inside it. The halves keep the speaker.</summary>
    public static (CaptionCueData First, CaptionCueData Second)? Split(CaptionCueData cue, double at)
    {
        // Both halves must be at least MinCueLength long; otherwise null and the cue is unchanged.
        if (at - cue.Start < MinCueLength || cue.End - at < MinCueLength) return null;
        var (firstText, secondText) = SplitText(cue.Text, (at - cue.Start) / cue.Duration);
        return (cue with { End = at, Text = firstText }, cue with { Start = at, Text = secondText });
    }

    /// <summary>Joins two cues into one spanning both. Their texts are joined on a new line.</summary>
    public static CaptionCueData Merge(CaptionCueData first, CaptionCueData second)
    {
        // An empty text on either side is dropped so the merge adds no blank line.
        var text = string.IsNullOrEmpty(first.Text) ? second.Text
            : string.IsNullOrEmpty(second.Text) ? first.Text
            : first.Text + "\n" + second.Text;
        // The first cue's speaker wins; the second's is used only when the first has none.
        return new CaptionCueData(Math.Min(first.Start, second.Start), Math.Max(first.End, second.End), text, first.Speaker ?? second.Speaker);
    }

    /// <summary>
    /// Moves every cue by the same amount without pulling the first one past zero, so the
    /// earliest cue can only be stopped at the start and the gaps between cues never close.
    /// </summary>
    public static double ClampShift(IEnumerable<double> starts, double delta)
    {
        // With no starts the earliest is zero, so only a negative delta is limited, to zero.
        var earliest = starts.DefaultIfEmpty(0).Min();
        // Clamping the whole shift rather than each cue keeps the gaps between cues the same.
        return Math.Max(delta, -earliest);
    }

    /// <summary>Where a cue beginning at a time belongs, keeping the list ordered by start.</summary>
    public static int InsertIndex(IReadOnlyList<double> starts, double start)
    {
        var lo = 0;
        var hi = starts.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            // Using <= places a new cue after any cues with the same start.
            if (starts[mid] <= start) lo = mid + 1; else hi = mid;
        }
        return lo;
    }

    private static (string First, string Second) SplitText(string text, double fraction)
    {
        // An existing line break is the split point, whatever the time fraction; text after a
        // second break stays in the second half.
        var newline = text.IndexOf('\n');
        if (newline >= 0)
            return (text[..newline].Trim(), text[(newline + 1)..].Trim());

        // The break goes at the space nearest the time's share of the text; ties keep the earlier
        // space. With no space, all text stays in the first half.
        var target = (int)Math.Round(text.Length * Math.Clamp(fraction, 0, 1));
        var breakAt = -1;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] != ' ') continue;
            if (breakAt < 0 || Math.Abs(i - target) < Math.Abs(breakAt - target)) breakAt = i;
        }
        return breakAt >= 0 ? (text[..breakAt].Trim(), text[(breakAt + 1)..].Trim()) : (text, string.Empty);
    }
}
