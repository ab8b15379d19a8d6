using NortaRo.Core.Model;

namespace NortaRo.Core.Export;

public static class ExportScopes
{
    /// <summary>
    /// Turns a scope choice into a slide list. The selection is re-validated against the project
    /// rather than trusted as-is: the tree might have been re-sorted, or a slide deleted, between
    /// the checkbox being ticked and the export actually running.
    /// </summary>
    public static IReadOnlyList<Slide> Resolve(Project project, ExportScope scope, Slide? current, IEnumerable<Slide>? selected)
    {
        var all = project.AllSlides().ToList();

        switch (scope)
        {
            case ExportScope.SelectedSlides:
                // A null selection counts as empty.
                var picked = (selected ?? Array.Empty<Slide>()).Select(s => s.Id).ToHashSet();
                // The result follows project order, not selection order. Duplicate or stale
                // selections collapse or drop out through the Id set.
                var chosen = all.Where(s => picked.Contains(s.Id)).ToList();
                // An empty selection quietly falls back to the open slide rather than exporting nothing.
                if (chosen.Count > 0) return chosen;
                break;

            case ExportScope.AllSlides:
                return all;
        }

        // The open slide is looked up by Id in the project, so a null or deleted current slide
        // gives an empty list.
        return current is not null ? all.Where(s => s.Id == current.Id).ToList() : new List<Slide>();
    }
}
