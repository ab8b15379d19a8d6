/*
 * Walks every slide master and its layouts, checking each trigger's references against the
 * objects, slides, scenes and variables that part can reach. Check builds id sets with Objects and
 * passes them to CheckTrigger; master triggers see only their own set, while layout triggers also
 * get the master's decoration ids, once as shown and once as all. The caller supplies varExists to
 * resolve variable names. Missing targets are warnings; triggers aimed at decorations that some
 * slides hide get an extra info note.
 */
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Validation;

/// <summary>
/// Triggers on a master or layout only make sense for the part of that
/// cascade they are stored on.  A layout's trigger that points at an object
/// the master owns can only work when the layout shows the master's
/// decorations, which layered inheritance does not.
/// </summary>
public static class MasterTriggerValidator
{
    public static IEnumerable<ValidationIssue> Check(Project project, Func<string, bool> varExists)
    {
        foreach (var m in project.Masters)
        {
            // The master's set covers decorations and placeholder templates together with all
            // their descendants.
            var masterObjs = Objects(m.Decorations, m.Placeholders);
            foreach (var t in m.Triggers)
                foreach (var issue in CheckTrigger(project, t, $"Trigger on slide master '{m.Name}'", masterObjs, varExists,
                             m, layout: null))
                    yield return issue;

            foreach (var l in m.Layouts)
            {
                var objs = Objects(l.Decorations, l.Placeholders);
                // Only the master's decorations carry over into a layout; the master's
                // placeholders are left out by passing an empty array.
                var fromMaster = Objects(m.Decorations, Array.Empty<Placeholder>());
                // masterShown is null when the layout hides the master's decorations, so
                // references to them fall through to the "hides" reason instead of passing.
                foreach (var t in l.Triggers)
                    foreach (var issue in CheckTrigger(project, t, $"Trigger on layout '{l.Name}'", objs, varExists,
                                 m, l, masterShown: l.ShowMasterDecorations ? fromMaster : null, masterAll: fromMaster))
                        yield return issue;
            }
        }
    }

    // Every object an id-valued trigger on this part could sensibly target.
    private static HashSet<string> Objects(IEnumerable<SlideObject> decorations,
        IEnumerable<Placeholder> placeholders) =>
        decorations
            .SelectMany(d => d.SelfAndDescendants()).Select(o => o.Id)
            .Concat(placeholders
                .Select(p => p.Template)
                .OfType<SlideObject>()
                .SelectMany(o => o.SelfAndDescendants()).Select(o => o.Id))
            .ToHashSet(StringComparer.Ordinal);

    private static IEnumerable<ValidationIssue> CheckTrigger(
        Project project, Trigger t, string where, HashSet<string> own,
        Func<string, bool> varExists, SlideMaster master, SlideLayout? layout,
        HashSet<string>? masterShown = null, HashSet<string>? masterAll = null)
    {
        // Ids of referenced objects that are decorations, not placeholder templates; any entry at
        // all triggers the slide scan below.
        var decorationIds = new List<string>();
        foreach (var (part, _, r) in TriggerReferences.Of(t))
        {
            // For objects, an empty id passes; an id in the part's own set or the shown master set
            // passes; an id only in the master's full set is hidden; anything else is not found. A
            // layer reference with any id is always flagged.
            string? reason = r.Kind switch
            {
                RefKind.Slide => project.FindSlide(r.Id) is null ? "target slide not found" : null,
                RefKind.Scene => project.FindScene(r.Id) is null ? "target scene not found" : null,
                RefKind.Layer => string.IsNullOrEmpty(r.Id) ? null : "masters and layouts have no layers",
                RefKind.Object => string.IsNullOrEmpty(r.Id) || own.Contains(r.Id) || masterShown?.Contains(r.Id) == true
                    ? null
                    : masterAll?.Contains(r.Id) == true
                        ? "the layout hides the master's objects"
                        : "object not found on this master",
                RefKind.Variable => varExists(r.Id) ? null : $"unknown variable '{r.Id}'",
                _ => null,
            };
            // The message ends with the trigger part the reference came from, in lower case.
            if (reason is not null)
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"{where}: {reason} ({part.ToString().ToLowerInvariant()}).", t.Id);

            // An object that no placeholder provides is a decoration, which
            // only shows on slides that show the decorations.
            if (r.Kind == RefKind.Object && !string.IsNullOrEmpty(r.Id)
                && (own.Contains(r.Id) || masterAll?.Contains(r.Id) == true)
                && layout?.Placeholders.Any(p => p.Template?.Id == r.Id) != true
                && !master.Placeholders.Any(p => p.Template?.Id == r.Id))
                decorationIds.Add(r.Id);
        }

        if (decorationIds.Count == 0)
            yield break;

        // A master trigger is checked on slides using any of that master's layouts, a layout
        // trigger only on slides using that layout; each slide's cascade decides whether
        // decorations show.
        var idle = project.AllSlides().Where(s =>
            s.LayoutId is { } lid && project.FindLayout(lid) is { } sel
            && (layout is null ? master.Layouts.Contains(sel) : sel == layout)
            && !LayeredCascade.ShowsDecorations(CascadeContext.For(project, s)))
            .Select(s => s.Name).ToList();
        // With five such slides the note names the first three and adds "and 2 more".
        if (idle.Count > 0)
            yield return new ValidationIssue(IssueSeverity.Info,
                $"{where}: does nothing on {string.Join(", ", idle.Take(3).Select(n => $"'{n}'"))}" +
                (idle.Count > 3 ? $" and {idle.Count - 3} more" : "") + ", which hide the master's objects.",
                t.Id);
    }
}
