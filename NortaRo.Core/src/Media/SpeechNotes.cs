using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// Whether a slide's speech objects still say what the slide's notes say. The check only
/// reads the notes; taking the new notes as an object's words is left to the user.
/// </summary>
public static class SpeechNotes
{
    /// <summary>The notes with every run of whitespace shortened to one space.</summary>
    public static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var sb = new StringBuilder(text.Length);
        bool pendingSpace = false;
        // Trimming first keeps a leading or trailing run from adding a space.
        foreach (char c in text.Trim())
        {
            if (char.IsWhiteSpace(c))
            {
                pendingSpace = true;
            }
            else
            {
                // The pending space is written only before the next visible character, so a run
                // collapses to one space.
                if (pendingSpace)
                {
                    sb.Append(' ');
                }

                pendingSpace = false;
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Whether the object says something its slide's notes no longer say. An object that does
    /// not follow the notes, or that never recorded its words, is never stale, and neither is
    /// one on a slide without notes.
    /// </summary>
    public static bool IsStale(AudioObject audio, Slide slide)
    {
        ArgumentNullException.ThrowIfNull(audio);
        ArgumentNullException.ThrowIfNull(slide);
        // An object that does not follow the notes, or has no recorded words, never counts as
        // stale.
        if (!audio.SpeechFollowsNotes || audio.SpeechText == null)
        {
            return false;
        }

        string notes = Normalize(slide.Notes);
        // Empty or blank notes never mark an object stale; otherwise the comparison is exact and
        // case-sensitive after whitespace is normalized.
        return notes.Length > 0 && !string.Equals(notes, Normalize(audio.SpeechText), StringComparison.Ordinal);
    }

    /// <summary>The objects on the slide whose words the notes would change.</summary>
    public static IReadOnlyList<AudioObject> StaleOn(Slide slide)
    {
        ArgumentNullException.ThrowIfNull(slide);
        return slide.AllObjects().OfType<AudioObject>().Where(a => IsStale(a, slide)).ToList();
    }
}
