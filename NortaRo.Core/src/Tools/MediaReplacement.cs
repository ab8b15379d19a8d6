using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

/// <summary>What replacing one asset with another will touch, computed without changing anything — the preview the dialog shows first.</summary>
public sealed record MediaReplacementPlan(string OldId, string NewId, IReadOnlyList<string> Locations, string? Problem)
{
    /// <summary>True when the replacement can be applied; otherwise <see cref="Problem"/> says why not.</summary>
    public bool CanApply => Problem is null;

    /// <summary>
    /// Locations are listed per reference, so an asset used twice on one slide counts twice.
    /// </summary>
    public int Count => Locations.Count;
}

/// <summary>
/// Replace one media asset with another everywhere it is referenced, and report what will be affected before anything changes.
/// The application is one composite command, so a single undo restores every reference.
/// </summary>
public static class MediaReplacement
{
    public static MediaReplacementPlan Plan(Project project, string oldId, string newId)
    {
        var old = project.FindAsset(oldId);
        var replacement = project.FindAsset(newId);
        string? problem = null;
        // Checks run in order and only the first problem is kept: missing old asset, missing
        // replacement, same id, then kind mismatch.
        if (old is null) problem = "The asset to replace is not in the project.";
        else if (replacement is null) problem = "The replacement file is not in the project.";
        else if (oldId == newId) problem = "Choose a different file as the replacement.";
        else if (old.Kind != replacement.Kind)
            problem = $"A {replacement.Kind.ToString().ToLowerInvariant()} cannot replace a {old.Kind.ToString().ToLowerInvariant()}.";

        // Locations are gathered even when a problem exists, so the dialog can still show where
        // the old asset is used.
        var locations = AssetReferenceScanner.Scan(project).Where(r => r.AssetId == oldId).Select(r => r.Location).ToList();
        // An unused asset is a problem only if nothing else failed first.
        if (problem is null && locations.Count == 0) problem = "The file is not used anywhere in the project.";
        return new MediaReplacementPlan(oldId, newId, locations, problem);
    }

    /// <summary>The command that swaps every reference to <paramref name="oldId"/> for <paramref name="newId"/>:
    /// one retarget per scanned reference, so undo and redo replay the whole set as a unit.</summary>
    /// <param name="removeOld">also delete the old asset from the library (a clean swap rather than a leftover duplicate)</param>
    public static IModelCommand? Replace(Project project, string oldId, string newId, bool removeOld = false)
    {
        // The same checks as the preview gate the change, so a plan the dialog rejects never
        // produces a command.
        if (!Plan(project, oldId, newId).CanApply) return null;
        var commands = AssetReferenceScanner.Scan(project).Where(r => r.AssetId == oldId)
            .Select(r => r.Retarget.Invoke(newId)).OfType<IModelCommand>().ToList();
        if (commands.Count == 0) return null;
        // The non-null assertion holds because the plan check above fails when the old asset is
        // absent.
        var old = project.FindAsset(oldId)!;
        // The removal is added last, after every retarget, so redo repoints all references before
        // the asset goes and undo brings it back first.
        if (removeOld) commands.Add(new RemoveItemCommand<Asset>(project.Assets, old, "Remove old media"));
        return new CompositeCommand($"Replace {old.OriginalName}", commands);
    }
}
