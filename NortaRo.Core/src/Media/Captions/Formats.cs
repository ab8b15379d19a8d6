/*
 * Renders cues as WebVTT and SubRip text in start order, with times from CaptionTime.Format, and
 * holds the shared reading and time formatting for comma-timed captions. CommaTimedCaptions sniffs
 * the first lines for a "start,end" timing line and collects the text under each one. It strips
 * markup through CaptionTextCleaner and repairs or skips bad cues with a warning instead of
 * failing.
 */
using System.Globalization;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>WebVTT writer: the one format HTML5 video can load.</summary>
public sealed class WebVttWriter : ICaptionWriter
{
    public CaptionFormat Format => CaptionFormat.WebVtt;
    public string Extension => ".vtt";

    public string Write(IEnumerable<CaptionCueData> cues)
    {
        var builder = new StringBuilder("WEBVTT\n");
        foreach (var cue in cues.OrderBy(c => c.Start))
        {
            var text = Escape(cue.Text);
            builder.Append('\n')
                .Append(CaptionTime.Format(cue.Start, '.')).Append(" --> ").Append(CaptionTime.Format(cue.End, '.')).Append('\n');
            var speaker = cue.Speaker;
            // The speaker goes out as a "<v Name>" voice tag, the form CaptionTextCleaner reads
            // back as the speaker on import.
            builder.Append(speaker is { Length: > 0 } ? "<v " + Escape(speaker) + ">" + text : text).Append('\n');
        }
        return builder.ToString();
    }

    /// <summary>
    /// Ampersands are escaped first so the entities made for &lt; and &gt; are not escaped again.
    /// Runs of line breaks collapse to one because a blank line would end the cue, so "a\n\n\nb"
    /// becomes "a\nb".
    /// </summary>
    private static string Escape(string text) =>
        System.Text.RegularExpressions.Regex.Replace(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "\n"), "\n{2,}", "\n");
}

/// <summary>SubRip writer. The speaker is kept as a "NAME:" prefix the format can carry.</summary>
public sealed class SubRipWriter : ICaptionWriter
{
    public CaptionFormat Format => CaptionFormat.SubRip;
    public string Extension => ".srt";

    public string Write(IEnumerable<CaptionCueData> cues)
    {
        var builder = new StringBuilder();
        var index = 0;
        foreach (var cue in cues.OrderBy(c => c.Start))
        {
            // Cue numbers start at 1 and follow start order, not input order.
            builder.Append(++index).Append('\n');
            builder.Append(CaptionTime.Format(cue.Start, ',')).Append(" --> ").Append(CaptionTime.Format(cue.End, ',')).Append('\n');
            // Blank lines inside the text are collapsed because a blank line ends a SubRip block.
            var text = System.Text.RegularExpressions.Regex.Replace(cue.Text.Replace("\r\n", "\n"), "\n{2,}", "\n");
            var speaker = cue.Speaker;
            builder.Append(speaker is { Length: > 0 } ? speaker + ": " + text : text).Append("\n\n");
        }
        return builder.ToString();
    }
}

/// <summary>
/// Comma-timed captions: the timing line separates start and end with a comma instead of
/// "-->", and the middle part differs by format. SBV has its own file;
/// everything sharing the shape lives here.
/// </summary>
public static partial class CommaTimedCaptions
{
    private const int SniffLines = 20;

    /// <summary>
    /// Matches a line such as "0:00:01.500,0:00:04.000": two H:M:S times, each with a dot or comma
    /// before the fraction, split by a comma, with whitespace allowed around each.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\s*(\d{1,9}:\d{1,2}:\d{1,2}[.,]\d{1,9})\s*,\s*(\d{1,9}:\d{1,2}:\d{1,2}[.,]\d{1,9})\s*$")]
    private static partial System.Text.RegularExpressions.Regex TimingPattern();

    public static bool IsTiming(string line) => TimingPattern().IsMatch(line);

    /// <summary>Whether a comma-timed timing line appears among the first lines of the text.</summary>
    public static bool LooksLike(string text) => BlockCaptionReader.SplitLines(text).Take(SniffLines).Any(IsTiming);

    /// <summary>
    /// Searches the whole text case-insensitively, not just the sniffed lines.
    /// </summary>
    public static bool LooksLikeSubViewer(string text) =>
        text.Contains("[INFORMATION]", StringComparison.OrdinalIgnoreCase) || text.Contains("[br]", StringComparison.OrdinalIgnoreCase);

    public static CaptionParseResult Parse(string text)
    {
        var cues = new List<CaptionCueData>();
        var warnings = new List<string>();
        var lines = BlockCaptionReader.SplitLines(text);
        for (var i = 0; i < lines.Length; i++)
        {
            var match = TimingPattern().Match(lines[i]);
            if (!match.Success) continue;
            var payload = new List<string>();
            var j = i + 1;
            while (j < lines.Length && lines[j].Trim().Length > 0 && !IsTiming(lines[j])) payload.Add(lines[j++]);
            var index = i + 1;
            // Resuming at j - 1 makes the loop's increment land on the line that ended the
            // payload, so a timing line directly after the text is not skipped.
            i = j - 1;
            if (!CaptionTime.TryParse(match.Groups[1].Value, out var start) || !CaptionTime.TryParse(match.Groups[2].Value, out var end))
            {
                warnings.Add($"Line {index}: the times could not be read; the caption was skipped.");
                continue;
            }
            // [br] markers become line breaks before cleaning, so SubViewer's joined lines split
            // like real ones.
            var body = string.Join("\n", payload).Replace("[br]", "\n", StringComparison.OrdinalIgnoreCase).Split('\n');
            var cleaned = CaptionTextCleaner.Clean(body, out var speaker);
            if (cleaned.Length == 0) { warnings.Add($"Line {index}: an empty caption was skipped."); continue; }
            // A cue ending at or before its start is kept and given one second instead of being
            // dropped.
            if (end <= start) { warnings.Add($"Line {index}: the caption ended before it started; it was given one second."); end = start + 1; }
            cues.Add(new CaptionCueData(start, end, cleaned, speaker));
        }
        return new CaptionParseResult(cues.OrderBy(c => c.Start).ToList(), warnings);
    }

    /// <summary>Seconds as a comma-timed caption time, to the centisecond or the millisecond.</summary>
    public static string Time(double seconds, bool centiseconds)
    {
        var per = centiseconds ? 100 : 1000;
        var ticks = (long)Math.Round(Math.Max(0, double.IsFinite(seconds) ? seconds : 0) * per, MidpointRounding.AwayFromZero);
        var sub = ticks % per;
        var whole = ticks / per;
        // Example: 3723.456 seconds gives "1:02:03.456" in milliseconds, with unpadded hours, and
        // "01:02:03.46" in centiseconds, rounded from 372345.6.
        return centiseconds
            ? string.Create(CultureInfo.InvariantCulture, $"{whole / 3600:00}:{whole / 60 % 60:00}:{whole % 60:00}.{sub:00}")
            : string.Create(CultureInfo.InvariantCulture, $"{whole / 3600}:{whole / 60 % 60:00}:{whole % 60:00}.{sub:000}");
    }

    internal static string Body(CaptionCueData c)
    {
        var speaker = c.Speaker;
        var prefix = speaker is { Length: > 0 } ? speaker + ": " : string.Empty;
        return prefix + System.Text.RegularExpressions.Regex.Replace(c.Text.Replace("\r\n", "\n"), "\n{2,}", "\n");
    }
}
