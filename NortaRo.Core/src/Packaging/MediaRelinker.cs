using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NortaRo.Core.Packaging;

/// <summary>Locates and re-hydrates media files that are missing from the project.
/// A project that travels between machines can carry paths that no longer resolve; this
/// finds the file again by name in a folder, and stages a model command that puts every
/// reference back on it.</summary>
public static class MediaRelinker
{
    /// <summary>Search a folder, recursively, for files with these names; first match wins per
    /// name. The caller scopes the folder; an unreadable subtree is skipped rather than fatal.</summary>
    public static IReadOnlyDictionary<string, string> FindInFolder(
        string folder, IEnumerable<MissingAsset> missing)
    {
        // Keyed by asset id, not file name, so two missing assets that share a name can both map
        // to the same found file.
        var found = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!Directory.Exists(folder)) return found;

        // File names compare case-insensitively, so "Intro.MP4" on disk answers a missing
        // "intro.mp4"; TryAdd keeps the first path enumerated and ignores later duplicates.
        var wanted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in Directory.EnumerateFiles(folder, "*",
            new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
            wanted.TryAdd(Path.GetFileName(path), path);

        // An asset whose name is not found is simply absent from the result; an empty sequence
        // gives an empty map.
        foreach (var m in missing)
            if (wanted.TryGetValue(m.Name, out var path)) found[m.AssetId] = path;
        return found;
    }

    /// <summary>Adopt one file for a missing asset, returning null when it cannot stand in
    /// (gone, or the wrong kind): import it fresh and repoint every reference, then drop the
    /// husk — one steppable command, so an accidental relink undoes as one step.</summary>
    public static IModelCommand? Relink(Project project, IAssetStore assets, string assetId, string file)
    {
        var missing = project.FindAsset(assetId);
        if (missing is null || !File.Exists(file)) return null;

        // Only the kind is compared, so a same-kind file with different content is accepted.
        if (Asset.Classify(file).Item1 != missing.Kind) return null; // wrong kind of file

        var fresh = assets.Import(file);
        // The new asset is added before references are retargeted, so on execution no reference
        // points at an id the project does not yet hold.
        var steps = new List<IModelCommand> { ModelCommands.AddAsset(project, fresh) };

        // References whose Retarget result is not a model command drop out of the composite and
        // keep pointing at the old id.
        steps.AddRange(AssetReferenceScanner.Scan(project)
            .Where(r => r.AssetId == assetId)
            .Select(r => r.Retarget(fresh.Id))
            .OfType<IModelCommand>());

        // Removing the husk comes last, after every reference has moved off it.
        steps.Add(new RemoveItemCommand<Asset>(project.Assets, missing, "Remove missing media"));
        return new CompositeCommand("Relink media", steps);
    }
}
