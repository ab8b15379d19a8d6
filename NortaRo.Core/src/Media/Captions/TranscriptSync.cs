using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// Shapes a media object’s cues into text for the transcript tab and pulls that
/// text back out, so the same shaping is used everywhere it is needed.
/// </summary>
public static class TranscriptSync
{
    /// <summary>The separator between cue lines in a transcript.</summary>
    private const char LineBreak = '\n';

    /// <summary>How a cue’s speaker is set off from its text.</summary>
    private const string SpeakerSeparator = ": ";

    /// <summary>
    /// Lays the cue text out line by line in time order. A run of consecutive cues
    /// from the same speaker is written once, so a long turn is not repeated on
    /// every line.
    /// </summary>
    public static string Build(IEnumerable<CaptionCue> cues)
    {
        var sb = new StringBuilder();
        string? speaker = null;
        var first = true;
        foreach (var cue in cues.OrderBy(static c => c.Start))
        {
            // One line per cue, empty cues included, so line i matches cue i when the text is read
            // back by Lines.
            if (!first) sb.Append(LineBreak);
            first = false;

            var who = cue.Speaker;
            if (who is { Length: > 0 } && who != speaker)
                sb.Append(who).Append(SpeakerSeparator);
            speaker = cue.Speaker ?? speaker;

            // Carriage returns are removed and newlines flattened so a cue never spans two
            // transcript lines.
            sb.Append(cue.Text.Replace("\r", string.Empty).Replace(LineBreak, ' '));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reads an edited transcript back into one string per line, in order. Trailing
    /// blank lines are left out, so a stray <c>Enter</c> at the end of the tab
    /// cannot mint an extra line.
    /// </summary>
    /// <remarks>
    /// With <paramref name="orderedCues"/>, a line that starts with its own
    /// cue’s <c>"Speaker: "</c> has that prefix stripped. Without it the lines
    /// come back verbatim.
    /// </remarks>
    public static IReadOnlyList<string> Lines(
        string? transcript, IReadOnlyList<CaptionCue>? orderedCues = null)
    {
        // CRLF and lone CR are both normalized to LF before splitting, and each line is trimmed.
        var lines = (transcript ?? string.Empty)
            .Replace("\r\n", "\n").Replace('\r', '\n').Split(LineBreak)
            .Select(static l => l.Trim())
            .ToList();

        while (lines.Count > 0 && lines[^1].Length == 0)
            lines.RemoveAt(lines.Count - 1);

        if (orderedCues is null) return lines;

        // Only lines that have a matching cue are examined; extra lines come back unchanged.
        for (var i = 0; i < lines.Count && i < orderedCues.Count; i++)
        {
            var prefix = orderedCues[i].Speaker + SpeakerSeparator;
            // A null or empty speaker would make the prefix just ": ", so such cues are never
            // stripped.
            if (!string.IsNullOrEmpty(orderedCues[i].Speaker)
                && lines[i].StartsWith(prefix, StringComparison.Ordinal))
                lines[i] = lines[i][prefix.Length..].TrimStart();
        }
        return lines;
    }

    /// <summary>
    /// The index of the cue on the air at <paramref name="time"/>, as a playhead
    /// moves down the page. The one before it when the head sits in a gap, and
    /// <c>-1</c> before the first.
    /// </summary>
    /// <remarks>Linear on purpose: a lecture holds a few hundred cues.</remarks>
    public static int LineAt(IReadOnlyList<CaptionCue> orderedCues, double time)
    {
        var found = -1;
        for (var i = 0; i < orderedCues.Count; i++)
        {
            // The negated comparison also stops on NaN, giving -1 for a NaN time. Cues must be
            // sorted by start, since the scan stops at the first later cue.
            if (!(orderedCues[i].Start <= time)) break;
            found = i;
        }
        return found;
    }
}
