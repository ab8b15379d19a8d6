using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>Renders caption cues as plain text for the transcript tabs.</summary>
public static class TranscriptBuilder
{
    /// <summary>
    /// Joins the cues into a transcript: one cue per line, speaker runs collapsed,
    /// optionally prefixed with the cue’s start time. Empty cues carry no information
    /// here, so they are skipped.
    /// </summary>
    public static string FromTrack(CaptionTrack track, bool timestamps = false)
    {
        var sb = new StringBuilder();
        string? lastSpeaker = null;
        foreach (var c in track.Cues
            .OrderBy(static c => c.Start)
            .Where(static c => !string.IsNullOrWhiteSpace(c.Text)))
        {
            // A newline goes only between cues, so there is no leading or trailing break.
            if (sb.Length > 0) sb.Append('\n');
            if (timestamps) sb.Append('[').Append(CaptionTime.FormatShort(c.Start)).Append("] ");
            // The speaker label is written only when it changes; a cue without a speaker does not
            // reset the run, so the same speaker after it stays collapsed.
            if (c.Speaker is { Length: > 0 } who && who != lastSpeaker) sb.Append(who).Append(": ");
            lastSpeaker = c.Speaker ?? lastSpeaker;
            // Multi-line cue text is flattened to keep one cue per transcript line.
            sb.Append(c.Text.Replace('\n', ' '));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The track to build a transcript from: the first one that actually holds cues,
    /// so an imported but empty track does not shadow a generated one.
    /// </summary>
    public static CaptionTrack? PreferredTrack(MediaObject media) =>
        media.CaptionTracks.FirstOrDefault(static t => t.Cues.Count > 0);

    /// <summary>
    /// The transcript to show for a media object: the explicit one, or one built
    /// from the preferred caption track. Null when neither exists.
    /// </summary>
    public static string? Effective(MediaObject media)
        => media.Transcript ?? (PreferredTrack(media) is { } track ? FromTrack(track) : null);
}
