/*
 * Publishes a project in one or more languages through an inner IPublisher. The language list is
 * cleaned first. In SinglePackage mode, or with one language, a single call makes the first
 * language primary and the rest additional languages. Otherwise there is one sequential call per
 * language, into a sibling folder named by PackageFolder, with a language-suffixed course
 * identifier and progress scaled into that language's share. MultiLanguageResult gathers the
 * results and tags warnings with the language when there is more than one result.
 */
using System.Security.Cryptography;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.IO;

namespace NortaRo.Publish;

public sealed record MultiLanguageResult(IReadOnlyList<(string Language, PublishResult Result)> Results)
{
    /// <summary>
    /// The single-package path yields one result labelled with the comma-joined codes, so its
    /// warnings stay untagged.
    /// </summary>
    public IEnumerable<string> Warnings => Results.SelectMany(r =>
        r.Result.Warnings.Select(w => Results.Count > 1 ? $"[{r.Language}] {w}" : w));
}

/// <summary>
/// Expands the selected languages: one package with the rest as switchable extra languages in
/// <c>SinglePackage</c> mode or when only one language is selected, otherwise one folder each.
/// </summary>
public sealed class MultiLanguagePublisher(IPublisher inner)
{
    public MultiLanguagePublisher() : this(new HtmlPublisher())
    {
    }

    /// <summary>
    /// For example, "out/course/" with "pt-BR" gives "out/course-pt-BR", and "zh Hans" gives the
    /// suffix "zh_Hans"; non-ASCII letters also become '_'.
    /// </summary>
    public static string PackageFolder(string baseFolder, string languageCode)
    {
        var trimmed = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var suffix = new string(languageCode.Select(c => char.IsAsciiLetterOrDigit(c) || c == '-' ? c : '_').ToArray());
        return trimmed + "-" + suffix;
    }

    public Task<MultiLanguageResult> PublishAsync(Project project, IAssetStore assets,
        PublishOptions options, IProgress<PublishProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        var selected = PublishLanguageFilter.Selected(project);
        // With no language selected, only the project's source language is published.
        if (selected.Count == 0) selected = [PublishLanguageFilter.SourceOf(project)];
        return PublishAsync(project, assets, options, selected, project.Localization.PublishMode, progress, cancellationToken);
    }

    public async Task<MultiLanguageResult> PublishAsync(Project project, IAssetStore assets,
        PublishOptions options, IReadOnlyList<string> languages, LanguagePublishMode mode,
        IProgress<PublishProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(options);
        // Blank codes are dropped and duplicates are removed case-insensitively, keeping the first
        // spelling and the given order.
        var codes = languages.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (codes.Count == 0) codes.Add(string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language);

        if (mode == LanguagePublishMode.SinglePackage || codes.Count == 1)
        {
            var single = await inner.PublishAsync(project, assets,
                options with { Language = codes[0], AdditionalLanguages = [.. codes.Skip(1)] },
                progress, cancellationToken).ConfigureAwait(false);
            // Labelled with all codes, e.g. "en,fr".
            return new MultiLanguageResult([(string.Join(",", codes), single)]);
        }

        // Every folder derives its course identity from the one course, with the language as suffix.
        var campaign = ScormManifest.CourseIdentifier(project, options);
        var results = new List<(string, PublishResult)>();
        for (var i = 0; i < codes.Count; i++)
        {
            var code = codes[i];
            // The for variable is shared across iterations, so the lambda captures this copy.
            var index = i;
            var folder = PackageFolder(options.OutputDirectory, code);
            // With 3 languages, the second at half done reports (1 + 0.5) / 3 = 0.5 overall.
            var folderProgress = progress is null ? null : new Progress<PublishProgress>(p =>
                progress.Report(new PublishProgress((index + p.Fraction) / codes.Count, $"[{code}] {p.Message}")));
            // AdditionalLanguages is cleared so each folder holds one language; a cancelled token
            // stops the remaining folders.
            var r = await inner.PublishAsync(project, assets,
                options with { Language = code, AdditionalLanguages = null, OutputDirectory = folder, CourseIdentifier = campaign + "-" + code },
                folderProgress, cancellationToken).ConfigureAwait(false);
            results.Add((code, r));
        }
        return new MultiLanguageResult(results);
    }
}
