using System.Globalization;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// Slide transcripts, media transcripts and caption cues as text slots. A
/// caption track whose language is one of the project's languages is not
/// offered.
/// </summary>
internal sealed class CaptionSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // Slides are numbered from 1 across regular and bank slides alike, in the order
        // AllSlidesAndBankSlides gives them.
        int number = 0;
        foreach (Slide s in p.AllSlidesAndBankSlides())
        {
            number++;
            string where = $"Slide {number} \"{s.Name}\"";
            yield return TextSlot.Plain(
                "slide:" + s.Id + ":transcript", TextSlotKind.Transcript,
                where + " transcript", () => s.Transcript, v => s.Transcript = v);
            foreach (SlideObject o in s.AllObjects())
            {
                if (o is not MediaObject media)
                    continue;
                string mediaWhere = where + " > " + media.Name;
                yield return TextSlot.Plain(
                    "obj:" + media.Id + ":transcript", TextSlotKind.Transcript,
                    mediaWhere + " (transcript)", () => media.Transcript, v => media.Transcript = v);
                foreach (CaptionTrack t in media.CaptionTracks)
                {
                    if (IsNativeTrack(p, t))
                        continue;
                    // Copies into locals so each setter lambda captures this track and cue rather
                    // than the loop variable.
                    var track = t;
                    int cueNumber = 0;
                    foreach (CaptionCue c in track.Cues)
                    {
                        var cue = c;
                        cueNumber++;
                        yield return TextSlot.Plain(
                            "cap:" + track.Id + ":" + cue.Id, TextSlotKind.Caption,
                            $"{mediaWhere} (caption {cueNumber}, {CaptionTime.FormatShort(cue.Start)})",
                            () => cue.Text, v => cue.Text = v);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the track's language is one of the project's languages.
    /// </summary>
    public static bool IsNativeTrack(Project project, CaptionTrack track)
        => project.Localization.Languages.Any(l => SameLanguage(l.Code, track.Language));

    /// <summary>
    /// Treats "pt_BR" and "PT-br" as the same language; two nulls compare equal.
    /// </summary>
    public static bool SameLanguage(string? a, string? b)
        => string.Equals(a?.Replace('_', '-'), b?.Replace('_', '-'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A caption track's label for a language code: the culture's native
    /// name with its first letter in upper case, or the code itself when the
    /// culture is unknown.
    /// </summary>
    public static string DisplayName(string code)
    {
        try
        {
            string name = CultureInfo.GetCultureInfo(code).NativeName;
            // Upper-cases only the first character with the invariant culture, e.g. "français"
            // becomes "Français".
            return name.Length > 0
                ? char.ToUpper(name[0], CultureInfo.InvariantCulture) + name[1..]
                : code;
        }
        catch (CultureNotFoundException)
        {
            // An unknown or malformed code falls back to the code itself instead of failing.
            return code;
        }
    }

    /// <summary>
    /// Moves each media's caption tracks onto <paramref name="language"/>.
    /// Tracks in one of the project's other languages are removed. Where a
    /// track already has the target language, every other track is removed
    /// as well. Any remaining track takes the language and its display name.
    /// </summary>
    public static void RetargetTracks(Project project, string language)
    {
        List<LanguageInfo> otherLanguages = project.Localization.Languages
            .Where(l => !SameLanguage(l.Code, language)).ToList();
        foreach (MediaObject media in project.AllSlidesAndBankSlides()
            .SelectMany(s => s.AllObjects()).OfType<MediaObject>())
        {
            if (media.CaptionTracks.Count == 0)
                continue;
            List<CaptionTrack> targeted =
                media.CaptionTracks.Where(t => SameLanguage(t.Language, language)).ToList();
            // ToList first: tracks are removed while iterating.
            foreach (CaptionTrack track in media.CaptionTracks.ToList())
            {
                // A track already in the target language is kept as it is.
                bool mine = targeted.Contains(track);
                // Tracks in another project language are always removed; when any track already
                // targets the language, every non-targeted track is removed too, so at most the
                // targeted tracks remain.
                if (otherLanguages.Any(l => SameLanguage(l.Code, track.Language))
                    || (!mine && targeted.Count > 0))
                {
                    media.CaptionTracks.Remove(track);
                    continue;
                }
                if (mine)
                    continue;
                // Only reached when no track targets the language, so every surviving track is
                // relabelled.
                track.Language = language;
                track.Label = DisplayName(language);
            }
        }
    }
}
