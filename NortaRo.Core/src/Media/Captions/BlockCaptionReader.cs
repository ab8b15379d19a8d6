using System.Globalization;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// Machinery shared by every block-structured caption format (index line + timing
/// line + payload lines). Each format's reader handles its own preamble and
/// metadata blocks and delegates the rest here.
/// </summary>
internal static class BlockCaptionReader
{
    private const string Arrow = "-->";
    private const int MaxIndexDigits = 9;

    public static string[] SplitLines(string text)
    {
        // A leading byte-order mark would otherwise stick to the first line and hide an index or
        // timing there.
        if (text.Length > 0 && text[0] == '\uFEFF') text = text[1..];
        // CRLF is replaced first so it becomes one break, not two.
        return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
    }

    /// <summary>
    /// Does the line hold "time --> time"? Requires the arrow to be bracketed
    /// by something on both sides, so that a payload like "A --> B" is not
    /// mistaken for a timing line.
    /// </summary>
    public static bool LooksLikeTiming(string line)
    {
        var i = line.IndexOf(Arrow, StringComparison.Ordinal);

        // The arrow must have text after it and the line must open with a digit; i > 0 keeps the
        // TrimStart result non-empty.
        return i > 0
            && i + Arrow.Length < line.Length
            && char.IsDigit(line.TrimStart()[0]);
    }

    /// <summary>
    /// Parses the two times around an arrow. The right one ends at the first
    /// space or tab, where cue settings may follow.
    /// </summary>
    public static bool TryParseTiming(string line, out double start, out double end)
    {
        start = end = 0;
        var i = line.IndexOf(Arrow, StringComparison.Ordinal);
        if (i < 0) return false;

        var rest = line.AsSpan(i + Arrow.Length).TrimStart();
        // Anything after the end time, such as cue settings, is cut off before parsing.
        var cut = rest.IndexOfAny(' ', '\t');
        if (cut >= 0) rest = rest[..cut];

        return CaptionTime.TryParse(line.AsSpan(0, i), out start)
            && CaptionTime.TryParse(rest, out end);
    }

    /// <summary>
    /// More than nine digits is treated as text rather than an index.
    /// </summary>
    private static bool IsIndexLine(string line)
        => line.Length > 0 && line.Length <= MaxIndexDigits && line.All(char.IsDigit);

    /// <summary>
    /// Reads index/timing/payload cues from <paramref name="first"/> on (lines
    /// already split). Text outside a cue that the format did not claim is
    /// skipped with a warning.
    /// </summary>
    public static CaptionParseResult Read(string[] lines, int first, Func<string, bool> isMetaBlock)
    {
        var cues = new List<CaptionCueData>();
        var warnings = new List<string>();

        List<string>? payload = null;
        double start = 0, end = 0;

        void Flush()
        {
            if (payload == null) return;
            var text = CaptionTextCleaner.Clean(payload, out var markup);
            // payload is cleared before the checks so a skipped cue is not flushed twice.
            payload = null;

            var when = CaptionTime.Format(start, '.');
            // Zero-length and reversed cues are both dropped with a warning.
            if (end <= start)
            {
                warnings.Add(string.Create(CultureInfo.InvariantCulture, $"Skipped the cue at {when} because it ends before it starts."));
                return;
            }
            if (text.Length == 0)
            {
                warnings.Add(string.Create(CultureInfo.InvariantCulture, $"Skipped the empty cue at {when}."));
                return;
            }

            cues.Add(new CaptionCueData(start, end, text, markup));
        }

        var skipping = false;
        for (var line0 = first; line0 < lines.Length; line0++)
        {
            var line = lines[line0].TrimEnd();

            if (string.IsNullOrWhiteSpace(line))
            {
                Flush();
                // A blank line ends any skipped block, so one bad block never swallows the next.
                skipping = false;
                continue;
            }

            if (skipping) continue;

            var isTiming = LooksLikeTiming(line);
            // Looking one line ahead lets an index line be told apart from a digits-only payload
            // line.
            var nextIsTiming = line0 + 1 < lines.Length && LooksLikeTiming(lines[line0 + 1]);

            if (payload != null)
            {
                // A payload ends at the next timing line, or at an index line
                // right before one; other lines, digits-only ones too, stay in it.
                if (isTiming || (IsIndexLine(line.Trim()) && nextIsTiming)) Flush();
            }

            if (payload != null)
            {
                payload.Add(line);
                continue;
            }

            if (isTiming)
            {
                if (TryParseTiming(line, out start, out end))
                    payload = new List<string>();
                else
                {
                    warnings.Add(string.Create(CultureInfo.InvariantCulture, $"Line {line0 + 1}: unreadable timing '{line.Trim()}'; the cue was skipped."));
                    // The payload after an unreadable timing is skipped until the next blank line,
                    // not read as stray text.
                    skipping = true;
                }

                continue;
            }

            if (isMetaBlock(line))
            {
                skipping = true;
                continue;
            }

            // Text outside a cue that is neither an index line nor a metadata block.
            if (!IsIndexLine(line.Trim()) && !nextIsTiming)
            {
                warnings.Add(string.Create(CultureInfo.InvariantCulture, $"Line {line0 + 1}: unexpected text outside a cue was ignored."));
                skipping = true;
            }
        }

        Flush();

        // Cues are sorted by start, since files may list them out of order.
        return new CaptionParseResult(cues.OrderBy(c => c.Start).ToList(), warnings);
    }
}
