/*
 * Counts how often each font family is used across the project and builds one undoable command
 * that swaps one family for another. Scan and Replace both walk rich-text runs and the same set of
 * theme slots, which ThemeSlots yields lazily as getter/setter pairs. A slot's setter builds a
 * property command instead of writing the value itself. Replace returns null when there is nothing
 * to change.
 */
using NortaRo.Core.Commands;
using static NortaRo.Core.Commands.EditorCommands;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Tools;

/// <summary>Find and replace fonts across the whole project (objects, runs, the theme).</summary>
public static class FontReplacement
{
    /// <summary>Every font used, with a count: per-run usage first (how the page shows it), then theme fonts not already there.</summary>
    public static IReadOnlyList<FontUsage> Scan(Project project)
    {
        // Case-insensitive keys merge "Arial" and "arial" into one count, kept under the spelling
        // seen first; blank run fonts are not counted.
        var runs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var theme = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var text in RichTextHolders.AllTexts(project))
        foreach (var run in text.Paragraphs.SelectMany(p => p.Runs))
            if (!string.IsNullOrWhiteSpace(run.FontFamily))
                runs[run.FontFamily] = runs.GetValueOrDefault(run.FontFamily) + 1;
        // Theme slots are counted apart from runs, so one family can carry both a run count and a
        // theme count.
        foreach (var slot in ThemeSlots(project))
            if (!string.IsNullOrWhiteSpace(slot.Get())) theme[slot.Get()] = theme.GetValueOrDefault(slot.Get()) + 1;
        // Example: runs {Arial:3} and theme {arial:1, Lato:2} give Arial(3 runs, 1 theme) and
        // Lato(0, 2), sorted by Total descending with ties broken by name.
        return runs.Keys.Concat(theme.Keys).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(f => new FontUsage(f, runs.GetValueOrDefault(f), theme.GetValueOrDefault(f)))
            .OrderByDescending(u => u.Total).ThenBy(u => u.Family, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>One undoable step replacing <paramref name="from"/> everywhere: run fonts on every object, plus the theme slots when asked.</summary>
    public static IModelCommand? Replace(Project project, string from, string to, bool includeTheme)
    {
        // Names that differ only by case count as equal here, so a case-only rename returns null.
        if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to) || string.Equals(from, to, StringComparison.OrdinalIgnoreCase)) return null;
        var commands = new List<IModelCommand>();
        // Matching goes through Same, so surrounding spaces are ignored; runs that do not match
        // come back unchanged.
        commands.AddRange(RichTextHolders.MapRuns(project, r => Same(r.FontFamily, from) ? r with { FontFamily = to } : r, "Replace Font"));
        if (includeTheme)
            foreach (var slot in ThemeSlots(project).Where(s => Same(s.Get(), from)))
                commands.Add(slot.Set(to));
        // Null when neither a run nor a selected theme slot held the old family.
        return commands.Count == 0 ? null : new CompositeCommand($"Replace font {from} with {to}", commands);
    }

    /// <summary>
    /// A null slot or run value never matches.
    /// </summary>
    private static bool Same(string? a, string b) => a is not null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    private sealed record ThemeSlot(Func<string> Get, Func<string, IModelCommand> Set);

    private static IEnumerable<ThemeSlot> ThemeSlots(Project project)
    {
        yield return Property(project.Theme, nameof(CourseTheme.HeadingFont), () => project.Theme.HeadingFont, v => project.Theme.HeadingFont = v);
        yield return Property(project.Theme, nameof(CourseTheme.BodyFont), () => project.Theme.BodyFont, v => project.Theme.BodyFont = v);
        foreach (var libraryTheme in project.ThemeLibrary.Themes)
        {
            foreach (var set in new[] { libraryTheme.Fonts.Major, libraryTheme.Fonts.Minor })
            {
                var set2 = set;
                yield return Property(set2, nameof(FontSet.Latin), () => set2.Latin, v => set2.Latin = v);
                // EastAsian and Complex are offered only when set, so their getters are not
                // expected to return null.
                if (set2.EastAsian is not null)
                    yield return Property(set2, nameof(FontSet.EastAsian), () => set2.EastAsian!, v => set2.EastAsian = v);
                if (set2.Complex is not null)
                    yield return Property(set2, nameof(FontSet.Complex), () => set2.Complex!, v => set2.Complex = v);
                // Copying the keys keeps this loop independent of the dictionary while the lazy
                // iterator is paused or a setter writes Scripts[key].
                foreach (var script in set2.Scripts.Keys.ToList())
                {
                    var key = script;
                    yield return Property(set2.Scripts, $"Scripts[{key}]", () => set2.Scripts.GetValueOrDefault(key)!, v => set2.Scripts[key] = v);
                }
            }
            foreach (var style in libraryTheme.TextStyles.Styles.Where(s => !string.IsNullOrWhiteSpace(s.Font)))
            {
                var style2 = style;
                yield return Property(style2, nameof(TextStyle.Font), () => style2.Font, v => style2.Font = v);
            }
        }
        // The source language comes first, then each target language; entries without a font are
        // skipped.
        foreach (var language in project.Localization.Languages.Prepend(project.Localization.Source)
            .Where(l => !string.IsNullOrWhiteSpace(l.FontFamily)))
        {
            var language2 = language;
            yield return Property(language2, nameof(NortaRo.Core.Localization.LanguageInfo.FontFamily), () => language2.FontFamily, v => language2.FontFamily = v);
        }
    }

    /// <summary>
    /// The getter's null becomes an empty string for the command, and every change is labelled
    /// "Replace Font".
    /// </summary>
    private static ThemeSlot Property(object target, string property, Func<string> get, Action<string> set) => new(get, v =>
        SetPropertyCommand.Create(target, property, () => get() ?? string.Empty, set, v, "Replace Font"));
}
