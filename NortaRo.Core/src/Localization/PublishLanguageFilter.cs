using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Decides which languages a publish writes — the source, every language the
/// author has added, or every language but the ones they have marked not to publish.</summary>
public static class PublishLanguageFilter
{
    /// <summary>The language the project's text is written in when its <c>language</c>
    /// is unset.</summary>
    public const string DefaultSource = "en";

    /// <summary>The language the project's text is written in.</summary>
    public static string SourceOf(Project project)
        => !string.IsNullOrWhiteSpace(project.Language) ? project.Language.Trim() : DefaultSource;

    /// <summary>Every language the course can be published in — the source first, then
    /// the added catalogues in the order they were added.</summary>
    public static IReadOnlyList<string> All(Project project)
    {
        // The source language always comes first. Added codes are deduplicated case-insensitively,
        // and the first spelling seen is kept.
        var codes = new List<string> { SourceOf(project) };
        foreach (var info in project.Localization.Languages)
            if (!string.IsNullOrWhiteSpace(info.Code) && !codes.Contains(info.Code, StringComparer.OrdinalIgnoreCase))
                codes.Add(info.Code);
        return codes;
    }

    /// <summary>Whether <paramref name="code"/> is published, that is, not marked as
    /// excluded.</summary>
    public static bool IsPublished(Project project, string code)
        => !project.Localization.PublishExcluded.Contains(code, StringComparer.OrdinalIgnoreCase);

    /// <summary>The catalogues a publish actually writes, source first.</summary>
    public static IReadOnlyList<string> Selected(Project project)
        => All(project).Where(code => IsPublished(project, code)).ToList();

    /// <summary>The command that publishes or stops publishing one language. A null when
    /// the language is already in the requested state, which is nothing to undo.</summary>
    public static IModelCommand? SetPublished(Project project, string code, bool published)
    {
        var loc = project.Localization;
        // Returns null when nothing would change, so no empty undo step is recorded.
        if (IsPublished(project, code) == published) return null;

        var codes = All(project);
        // Rebuilds the exclusion list without this code and without codes that are no longer among
        // the course's languages.
        var next = loc.PublishExcluded
            .Where(c => codes.Contains(c, StringComparer.OrdinalIgnoreCase) && !string.Equals(c, code, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Stores the catalogue's own spelling of the code when it has one.
        if (!published) next.Add(codes.FirstOrDefault(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase)) ?? code);

        // The undo restores the previous list object; the redo assigns a new list, so the two
        // never share one instance.
        var old = loc.PublishExcluded;
        return new DelegateCommand(
            published ? "Publish Language " + code : "Do Not Publish Language " + code,
            () => loc.PublishExcluded = next,
            () => loc.PublishExcluded = old);
    }

    /// <summary>The command that sets whether every language or only the chosen ones are
    /// published; null when it already is that.</summary>
    public static IModelCommand? SetMode(Project project, LanguagePublishMode mode)
    {
        var loc = project.Localization;
        if (loc.PublishMode == mode) return null;

        var old = loc.PublishMode;
        return new DelegateCommand("Set Language Publish Mode",
            () => loc.PublishMode = mode,
            () => loc.PublishMode = old);
    }
}
