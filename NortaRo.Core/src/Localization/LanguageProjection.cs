using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Builds a single-language copy of a project for one publish run - the translated
/// strings are written into every slot, so no renderer knows localization exists. The
/// project passed in is never modified.</summary>
public static class LanguageProjection
{
    /// <summary>
    /// Returns the copy with the number of slots that fell back to source text and the number whose
    /// translation predates the current source; both stay zero for the source language.
    /// </summary>
    public static Result Create(Project project, string language)
    {
        ArgumentNullException.ThrowIfNull(project);
        var clone = ModelCloner.Clone(project, newIds: false);

        // The store reads the unmodified project, so entries and the source language come from the
        // original rather than the clone.
        var store = new TranslationStore(project);
        var isSource = string.Equals(language, store.SourceLanguage, StringComparison.OrdinalIgnoreCase);

        // Identify the target by its own declared language when it has one;
        // otherwise the bare qualified code stands.
        var info = isSource ? project.Localization.Source : project.Localization.Find(language);

        var fallbacks = 0; var outdated = 0;
        if (!isSource)
        {
            foreach (var slot in TextSlots.Enumerate(clone))
            {
                var source = slot.Source;
                var entry = store.Entry(language, slot.Key);
                if (entry is { State: TranslationState.NotApplicable }) continue;     // slot not shown
                // A missing or empty translation leaves the clone's source text in place and is
                // counted, so publish can report the holes.
                if (entry is null || entry.Text.Length == 0) { fallbacks++; continue; }  // fall back to source
                // An outdated translation is still written; it is only counted.
                if (TranslationStore.IsOutdated(entry, source)) outdated++;
                slot.Write(entry.Text);
            }
            CaptionSlots.RetargetTracks(clone, language);
            LanguageMedia.Apply(clone, language);
            clone.Language = language;
        }

        // The texts about to be written were authored for one direction. A translated copy
        // carries the language's; the source language's own copy keeps the project's.
        clone.Localization.Source = info?.Clone() ?? new LanguageInfo { Code = language };
        // Forced after the clone so a declared language stored with different casing still
        // publishes under the requested code.
        clone.Localization.Source.Code = language;

        // A translated copy in a right-to-left language gets its paragraphs mirrored, decided
        // by the language's direction rather than by its code.
        if (!isSource && clone.Localization.Source.IsRightToLeft) MirrorAlignment(clone);

        // Read from the copied language info, so a source-language copy also gets the source
        // language's font.
        var family = clone.Localization.Source.FontFamily;
        // Null or empty family leaves all theme fonts as they are.
        if (family is { Length: > 0 }) ApplyFont(clone, family);
        return new Result(clone, fallbacks, outdated);
    }

    /// <summary>Point the course's fonts at the language's family: the major and minor Latin
    /// fonts of every theme in the library, and the heading and body fonts of the project's
    /// theme. A language with no family keeps whatever its themes say.</summary>
    private static void ApplyFont(Project project, string family)
    {
        foreach (var theme in project.ThemeLibrary.Themes)
        { theme.Fonts.Major.Latin = family; theme.Fonts.Minor.Latin = family; }

        project.Theme.HeadingFont = family;
        project.Theme.BodyFont = family;
    }

    /// <summary>A translated paragraph keeps its alignment, so a left-aligned source paragraph
    /// would stay left aligned in a right-to-left language. Mirrors the alignment of every
    /// paragraph in texts whose reading direction is Auto.</summary>
    private static void MirrorAlignment(Project project)
    {
        // Texts with an explicit reading direction are left alone; only Auto texts follow the
        // language.
        var texts = AllRichTexts(project).Where(t => t.ReadingDirection == TextReadingDirection.Auto);
        foreach (var text in texts)
            foreach (var paragraph in text.Paragraphs)
                paragraph.Align = TextBidi.Mirror(paragraph.Align);
    }

    private static IEnumerable<RichText> AllRichTexts(Project project)
    {
        // Covers slides, question-bank slides and bank questions, plus each object's states and
        // table cells, so no text escapes mirroring.
        foreach (var obj in project.AllSlides().SelectMany(s => s.AllObjects())
                     .Concat(project.BankSlides().SelectMany(s => s.AllObjects()))
                     .Concat(project.Banks.SelectMany(b => b.Questions)))
        {
            if (obj.Text is not null) yield return obj.Text;
            foreach (var state in obj.States) if (state.Text is not null) yield return state.Text;
            if (obj is TableObject table)
                foreach (var cell in table.Grid.Cells) if (cell.Text is not null) yield return cell.Text;
        }
    }

    public sealed record Result(Project Project, int Fallbacks, int Outdated);
}
