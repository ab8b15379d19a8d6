using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Integrity;

/// <summary>Objects the author hid in the editor, and how to strip them from a project.</summary>
public static class HiddenObjects
{
    public static bool Any(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Slides check only the flag on each object; masters and layouts also look inside
        // containers.
        if (project.AllSlides().Any(s => s.AllObjects().Any(o => o.EditorHidden))) return true;
        return project.Masters.Any(m => m.Decorations.Any(o => Hidden(o))
                                        || m.Layouts.Any(l => l.Decorations.Any(o => Hidden(o))));
    }

    /// <summary>A copy of the project with every hidden object removed, for any consumer that knows
    /// nothing about the flag.</summary>
    public static Project Prune(Project project)
    {
        // With nothing hidden, the same instance is returned, not a copy; callers must not mutate
        // it.
        if (!Any(project)) return project;
        var pruned = ModelCloner.Clone(project, false);
        foreach (var slide in pruned.AllSlides()) PruneSlide(slide);
        foreach (var master in pruned.Masters)
        {
            RemoveHidden(master.Decorations);
            foreach (var layout in master.Layouts) RemoveHidden(layout.Decorations);
        }
        return pruned;
    }

    /// <summary>The ids of every hidden object on this slide and everything nested under one.</summary>
    public static HashSet<string> HiddenIds(Slide slide)
    {
        ArgumentNullException.ThrowIfNull(slide);
        var ids = new HashSet<string>(StringComparer.Ordinal);
        // Descendants of a hidden object are included even if not flagged themselves, because they
        // go with it.
        foreach (var o in slide.AllObjects().Where(o => o.EditorHidden))
            foreach (var d in o.SelfAndDescendants()) ids.Add(d.Id);
        return ids;
    }

    /// <summary>Whether a trigger refers to a hidden object or a hidden choice.</summary>
    public static bool RefersTo(Trigger trigger, ISet<string> hiddenObjectIds, ISet<string> hiddenChoiceIds)
        => TriggerReferences.Of(trigger).Any(r => r.Item3.Kind switch
        {
            RefKind.Object => hiddenObjectIds.Contains(r.Item3.Id),
            RefKind.Choice => hiddenChoiceIds.Contains(r.Item3.Id),
            _ => false,
        });

    /// <summary>The project with hidden objects gone, reusing every slide that holds none by reference.
    /// Each slide that had to be pruned is recorded in <paramref name="prunedCopies"/> against its source.</summary>
    internal static Project PrunedShell(Project project, IDictionary<Slide, Slide> prunedCopies)
    {
        ArgumentNullException.ThrowIfNull(project);
        var destination = project.ShallowCopy();

        var scenes = new System.Collections.ObjectModel.ObservableCollection<Scene>();
        foreach (var scene in project.Scenes)
        {
            var copy = scene.ShallowCopy();
            var kept = new System.Collections.ObjectModel.ObservableCollection<Slide>();
            foreach (var slide in scene.Slides)
            {
                // Untouched slides are shared with the source, so the result must not be edited as
                // if it owned them.
                if (!slide.AllObjects().Any(o => o.EditorHidden)) { kept.Add(slide); continue; }
                var pruned = ModelCloner.CloneSlide(slide, false);
                PruneSlide(pruned);
                // Keyed by the source slide so callers can map a source slide to its pruned copy.
                prunedCopies[slide] = pruned;
                kept.Add(pruned);
            }
            copy.Slides = kept;
            scenes.Add(copy);
        }
        destination.Scenes = scenes;

        // When no master has hidden content, the masters collection stays shared with the source.
        if (project.Masters.Any(m => m.Decorations.Any(Hidden) || m.Layouts.Any(l => l.Decorations.Any(Hidden))))
        {
            var masters = new System.Collections.ObjectModel.ObservableCollection<SlideMaster>();
            foreach (var source in project.Masters)
            {
                // Masters are cloned before pruning so the source project keeps its decorations.
                var copy = ModelCloner.Clone(source, false);
                RemoveHidden(copy.Decorations);
                foreach (var layout in copy.Layouts) RemoveHidden(layout.Decorations);
                masters.Add(copy);
            }
            destination.Masters = masters;
        }
        return destination;
    }

    /// <summary>Removes hidden objects from the slide in place, along with the triggers that point at
    /// them, and clears labels and descriptions that named a hidden object.</summary>
    public static void PruneSlide(Slide slide)
    {
        var hidden = HiddenIds(slide);
        if (hidden.Count == 0) return;
        // Choices of a hidden question are collected so triggers that point at them are dropped
        // too.
        var choices = slide.AllObjects().Where(o => hidden.Contains(o.Id)).OfType<QuizQuestionObject>()
            .SelectMany(q => q.Choices).Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var layer in slide.AllLayers())
        {
            // Triggers are dropped before objects; ToList snapshots them so the collection can be
            // changed while removing.
            foreach (var t in layer.Triggers.Where(t => RefersTo(t, hidden, choices)).ToList()) layer.Triggers.Remove(t);
            RemoveHidden(layer.Objects);
            // Labels and descriptions that named a removed object are cleared so they do not point
            // at nothing.
            var name = layer.LabeledById;
            if (name is not null && hidden.Contains(name)) layer.LabeledById = null;
            var description = layer.DescribedById;
            if (description is not null && hidden.Contains(description)) layer.DescribedById = null;
        }
    }

    private static void RemoveHidden(System.Collections.ObjectModel.ObservableCollection<SlideObject> list)
    {
        // Iterated by index, not foreach-and-Remove: the list must not be mutated mid-enumeration.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].EditorHidden) { list.RemoveAt(i); continue; }
            // A removed container takes its children along, so only kept containers are searched.
            if (list[i] is ContainerObject container) RemoveHidden(container.Children);
        }
    }

    private static bool Hidden(SlideObject o) => o.SelfAndDescendants().Any(x => x.EditorHidden);
}
