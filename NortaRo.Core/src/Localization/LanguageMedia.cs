using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;

namespace NortaRo.Core.Localization;

/// <summary>One media asset the project references, with the distinct places it is used.</summary>
public sealed record LanguageMediaItem(Asset Asset, IReadOnlyList<string> Locations, Asset Variant);

/// <summary>
/// Language-specific media substitution: for each language the project can author a
/// replacement for any media asset it references and leave the rest shared.
/// </summary>
public static class LanguageMedia {
    /// <summary>Only media kinds that can have a per-language replacement belong here.</summary>
    public static bool CanVary(AssetKind kind)
        => kind is AssetKind.Image or AssetKind.Audio or AssetKind.Video or AssetKind.Model;

    /// <summary>The variant the author chose for this asset in this language, or <c>null</c> for the original.</summary>
    public static string? Variant(Project project, string language, string assetId) {
        ArgumentNullException.ThrowIfNull(project);
        var map = Map(project, language);
        return map is not null && map.TryGetValue(assetId, out var v) ? v : null;
    }

    /// <summary>
    /// Every piece of media the project actually uses: substitutable assets the project
    /// references and that still exist, with the places that use them and the variant already
    /// chosen. Orphaned references are left out.
    /// </summary>
    public static IReadOnlyList<LanguageMediaItem> Items(Project project, string language) {
        ArgumentNullException.ThrowIfNull(project);
        // References that are already language variants are excluded, so a variant is never listed
        // as media that can itself vary.
        var used = AssetReferenceScanner.Scan(project)
            .Where(r => !r.IsLanguageVariant)
            .GroupBy(r => r.AssetId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<string>)g.Select(r => r.Location).Distinct().ToList(), StringComparer.Ordinal);

        return project.Assets
            .Where(a => CanVary(a.Kind) && used.ContainsKey(a.Id))
            .Select(a => new LanguageMediaItem(a, used[a.Id],
                Variant(project, language, a.Id) is { } v ? project.FindAsset(v) : null))
            .ToList();
    }

    /// <summary>
    /// Point a source asset at a variant, or back to the original (<paramref name="variantId"/> = <c>null</c>).
    /// The entry is removed rather than left empty so the project does not accumulate dead rows.
    /// </summary>
    public static IModelCommand SetVariant(Project project, string language, string sourceId, string? variantId, string? description = null) {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentException.ThrowIfNullOrWhiteSpace(language);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceId);
        // Linking an asset to itself makes no sense: it means the original.
        if (variantId == sourceId) variantId = null;

        var data = project.Localization;
        string? old = null;
        string? key = null;
        return new DelegateCommand(description ?? (variantId is null ? "Use Original Media" : "Set Language Media"),
            () => {
                // The language key is resolved when the command runs, not when it is created. An
                // existing key that differs only in case is reused, and undo writes back to that
                // same key.
                key = data.MediaVariants.Keys.FirstOrDefault(k => string.Equals(k, language, StringComparison.OrdinalIgnoreCase)) ?? language;
                // The previous value is recorded at execute time, so undo restores exactly what
                // was there, including "no entry".
                old = data.MediaVariants.TryGetValue(key, out var m) && m.TryGetValue(sourceId, out var v) ? v : null;
                Write(data, key, sourceId, variantId);
            },
            () => Write(data, key!, sourceId, old));
    }

    /// <summary>
    /// When the author swaps one media asset for another, the variant already authored for the
    /// old one is carried across the swap to the new one.
    /// </summary>
    /// <remarks>
    /// The old asset's variant moves to the new asset. If that variant is the new asset itself,
    /// the new asset keeps its own variant instead.
    /// </remarks>
    public static IModelCommand? Rekey(Project project, string language, string oldSourceId, string newSourceId) {
        ArgumentNullException.ThrowIfNull(project);
        if (oldSourceId == newSourceId) return null;

        var oldVariant = Variant(project, language, oldSourceId);
        if (oldVariant is null) return null;

        var newVariant = Variant(project, language, newSourceId);
        // Example: old A→B, new B→C. Carrying B onto B would mean "original", so B keeps its own C
        // instead.
        string? carried = oldVariant == newSourceId ? newVariant : oldVariant;

        // The old entry is cleared before the new one is set. Both steps go into one command, so a
        // single undo reverts them together.
        return new CompositeCommand("Replace Media", [
            SetVariant(project, language, oldSourceId, null),
            SetVariant(project, language, newSourceId, carried)]);
    }

    /// <summary>
    /// Build-time switch: repoint every substitutable media reference to this language's variant.
    /// Run it on a working copy when producing a language package, never on the project the
    /// author is editing - it is a destructive, one-way transformation.
    /// </summary>
    /// <remarks>
    /// Returns the number of references substituted.
    /// </remarks>
    public static int Apply(Project project, string language) {
        ArgumentNullException.ThrowIfNull(project);
        var map = Map(project, language);
        if (map is null || map.Count == 0) return 0;

        int n = 0;
        // The scan is materialised before any retargeting, because executing commands changes the
        // references being enumerated.
        foreach (var r in AssetReferenceScanner.Scan(project).Where(r => !r.IsLanguageVariant).ToList()) {
            if (!map.TryGetValue(r.AssetId, out var variantId)) continue;
            if (project.FindAsset(variantId) is null) continue; // dangling variant: leave the original in place
            var command = r.Retarget(variantId);
            // A reference that cannot be retargeted is skipped and not counted.
            if (command is null) continue;
            command.Execute();
            n++;
        }
        return n;
    }

    private static Dictionary<string, string>? Map(Project project, string language) {
        var matches = project.Localization.MediaVariants;
        // The exact-case match is tried first. The case-insensitive fallback takes the first key
        // found when several differ only in case.
        if (matches.TryGetValue(language, out var exact)) return exact;
        // A language code is case-insensitive, so a hand-edited project still resolves.
        var key = matches.Keys.FirstOrDefault(k => string.Equals(k, language, StringComparison.OrdinalIgnoreCase));
        return key is null ? null : matches[key];
    }

    private static void Write(LocalizationData data, string key, string sourceId, string? variantId) {
        if (!data.MediaVariants.TryGetValue(key, out var map)) {
            // Clearing a language with no map is a no-op, so no empty map is created.
            if (variantId is null) return; // nothing to clear
            data.MediaVariants[key] = map = new Dictionary<string, string>(StringComparer.Ordinal);
        }
        if (variantId is null) map.Remove(sourceId);
        else map[sourceId] = variantId;
        // An empty language map is removed, which keeps the rule that a language present in
        // MediaVariants always has at least one entry.
        if (map.Count == 0) data.MediaVariants.Remove(key);
    }
}
