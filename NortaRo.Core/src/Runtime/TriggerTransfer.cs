/*
 * Copies triggers onto a target slide and redirects their references to objects and layers on
 * other slides to same-named ones on the target. NameMatches builds an old-to-new id map first.
 * CopyTo then clones each trigger with new ids, passing that map to the cloner, and gives each
 * copy a fresh trigger Id.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;
public static class TriggerTransfer
{
    public static List<Trigger> CopyTo(Project project, Slide target, IEnumerable<Trigger> triggers)
    {
        // Materialized once so the same list feeds both the id mapping and the cloning.
        var list = triggers.ToList();
        var built = NameMatches(project, target, list);
        return list.Select(t =>
        {
            var copy = ModelCloner.Clone(t, newIds: true, built);
            // Sets a fresh trigger Id from Ids.New after cloning.
            copy.Id = Ids.New();
            return copy;
        }).ToList();
    }

    /// <summary>
    /// An id is mapped only if it appears among the triggers' string values, is not already on the
    /// target, and belongs to another slide. The first source slide to match wins, because existing
    /// keys are never overwritten. Ids with no match are left out.
    /// </summary>
    public static Dictionary<string, string> NameMatches(Project project, Slide target, IReadOnlyList<Trigger> triggers)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        var refs = new HashSet<string>(StringComparer.Ordinal);
        // Every string value is a candidate; strings that are not ids never equal an object or
        // layer id, so they are never mapped.
        foreach (var t in triggers) refs.UnionWith(ModelCloner.StringValues(t));
        var targetObjects = target.AllObjects().ToList();
        var targetLayers = target.AllLayers().ToList();
        // Ids already on the target slide need no remapping.
        var acceptedIds = targetObjects.Select(o => o.Id).Concat(targetLayers.Select(l => l.Id)).ToHashSet(StringComparer.Ordinal);

        foreach (var source in project.AllSlides())
        {
            if (ReferenceEquals(source, target)) continue;
            foreach (var item in source.AllObjects())
                if (refs.Contains(item.Id) && !acceptedIds.Contains(item.Id) && !result.ContainsKey(item.Id))
                {
                    // Prefers the same name and the same runtime type, then falls back to the same
                    // name alone. Example: for a source Button "OK" on a target holding Text "OK"
                    // and Button "OK", the Button is chosen.
                    var match = targetObjects.FirstOrDefault(o => o.Name == item.Name && o.GetType() == item.GetType())
                                ?? targetObjects.FirstOrDefault(o => o.Name == item.Name);
                    if (match is not null) result[item.Id] = match.Id;
                }

            foreach (var item in source.AllLayers())
                if (refs.Contains(item.Id) && !acceptedIds.Contains(item.Id) && !result.ContainsKey(item.Id))
                {
                    // A base layer maps to the target's base layer whatever its name; other layers
                    // match by name among non-base layers.
                    var match = item.IsBase ? targetLayers.FirstOrDefault(l => l.IsBase)
                               : targetLayers.FirstOrDefault(l => !l.IsBase && l.Name == item.Name);
                    if (match is not null) result[item.Id] = match.Id;
                }
        }
        return result;
    }
}
