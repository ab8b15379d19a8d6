using NortaRo.Core.Localization;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>The languages a publish run resolves, and the package those languages are written into.
/// <para><see cref="Primary"/> is the deck in <see cref="PublishOptions.Language"/> (the deck's own
/// source language when none is asked for). A course with no languages publishes its project as it
/// stands. Each of <see cref="Variants"/> is another deck. <see cref="PackageLanguages"/> is what the
/// package carries: the primary first, then every variant's code in publishing order, or nothing when
/// there are no variants.</para>
/// <para>A name the project has never heard of is a warning and is left out. A shown text that is still
/// untranslated in a projected deck, or a translation whose source text has changed since, becomes a
/// publish warning through <see cref="LanguageProjection.Create"/>'s counts.</para></summary>
internal sealed record LanguagePlan(
    Project Primary,
    IReadOnlyList<LanguageVariant> Variants,
    IReadOnlyList<string> PackageLanguages);

/// <summary>Decides which language decks a publish run writes, and in what shape.</summary>
internal static class LanguageOutputs
{
    public static LanguagePlan Prepare(Project project, PublishOptions options, List<string> warnings)
    {
        // A blank or whitespace project language counts as "en", so every later comparison has a
        // concrete source code.
        string source = string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language;
        string? requested = Known(project, options.Language, source, warnings);
        // Publishing "in" the deck's own language is still a published deck and points at it:
        // a course with no translations at all publishes exactly as it always has.
        string primaryCode = requested ?? source;
        // Unknown codes become null and are dropped, the primary is removed, and case-only
        // duplicates collapse to the first spelling, so asking for "FR" and "fr" makes one
        // variant.
        List<string> requestedVariants = (options.AdditionalLanguages ?? [])
            .Select(c => Known(project, c, source, warnings))
            .OfType<string>()
            .Where(c => !string.Equals(c, primaryCode, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Every deck is projected here, before anything is written.
        bool primaryIsProject = string.Equals(primaryCode, source, StringComparison.OrdinalIgnoreCase)
                                && requestedVariants.Count == 0;
        // The project itself is used only when publishing its own language with no variants; once
        // a package carries several languages, even the source deck is projected, so fallback and
        // outdated warnings cover it too.
        Project primary = primaryIsProject ? project : Project(project, primaryCode, warnings);
        List<LanguageVariant> variants = requestedVariants
            .Select(c => new LanguageVariant(c, Project(project, c, warnings)))
            .ToList();
        // A single-language run lists no package languages at all; with variants, the primary
        // always comes first, e.g. primary "de" with variants "fr", "it" gives de, fr, it.
        IReadOnlyList<string> packageLanguages = variants.Count == 0
            ? []
            : [primaryCode, .. variants.Select(v => v.Code)];
        return new LanguagePlan(primary, variants, packageLanguages);
    }

    /// <summary>Projects one deck and reports, as warnings, the texts that fall back to the source text
    /// and the translations that are outdated.</summary>
    private static Project Project(Project project, string code, List<string> warnings)
    {
        LanguageProjection.Result result = LanguageProjection.Create(project, code);
        if (result.Fallbacks > 0)
            warnings.Add($"Language {code}: {result.Fallbacks} text(s) have no translation and show the source text.");
        if (result.Outdated > 0)
            warnings.Add($"Language {code}: {result.Outdated} translation(s) are outdated (the source text changed after they were made).");
        return result.Project;
    }

    /// <summary>Resolves a requested language, in the editor's case-insensitive way, and warns about
    /// one the project does not speak. null when none is asked for or the language is unknown.</summary>
    private static string? Known(Project project, string? code, string source, List<string> warnings)
    {
        // The source language resolves to the source code even when the project's localization
        // list does not name it; a blank request means none was asked for.
        if (string.IsNullOrWhiteSpace(code) || string.Equals(code, source, StringComparison.OrdinalIgnoreCase))
            return string.IsNullOrWhiteSpace(code) ? null : source;
        LanguageInfo? language = project.Localization.Find(code);
        if (language is not null)
            return language.Code;
        warnings.Add("Language " + code + " is not defined in the project and was skipped.");
        return null;
    }
}
