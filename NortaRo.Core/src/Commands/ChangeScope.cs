using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// Which slides a command writes, read from the objects and lists it changes. Null means it
/// cannot be told (a project-wide change, or a command whose targets are not visible); callers
/// then treat every slide as changed.
/// </summary>
public static class ChangeScope
{
    /// <summary>The ids of the slides <paramref name="command"/> (and the history step
    /// <paramref name="alternative"/> it ran in, if any) writes to.</summary>
    public static IReadOnlySet<string>? SlidesWritten(Project project, IModelCommand? command, IModelCommand? alternative = null)
    {
        if (command is null) return null;
        var owners = Index(project.AllSlidesAndBankSlides());
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var c in alternative is null ? [command] : new[] { command, alternative })
            if (!Collect(c, owners, ids)) return null;
        return ids;
    }

    /// <summary>The slides a command touches; the same set as <see cref="SlidesWritten"/>.</summary>
    public static IReadOnlySet<string>? SlidesTouched(Project project, IModelCommand? command)
        => SlidesWritten(project, command);

    /// <summary>True when the command (and its step) writes nothing but <paramref name="slide"/>.</summary>
    public static bool OnlyOn(Slide slide, IModelCommand? command, IModelCommand? step = null)
    {
        if (command is null) return false;
        var owners = Index([slide]);
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var c in step is null ? [command] : new[] { command, step })
            if (!Collect(c, owners, ids)) return false;
        return ids.All(id => id == slide.Id);
    }

    /// <summary>Adds the slide ids a command writes; false when one of its writes has no known slide.</summary>
    private static bool Collect(IModelCommand command, Dictionary<object, string> owners, HashSet<string> ids)
    {
        switch (command)
        {
            case CompositeCommand composite:
                return composite.Commands.All(c => Collect(c, owners, ids));
            case IStepParts parts:
                return parts.Parts.All(c => Collect(c, owners, ids));
            case IPropertyWriteCommand write:
                return Add(write.Target, owners, ids);
            case PropertyBatchCommand batch:
                return batch.Targets.All(t => Add(t, owners, ids));
            case IListEdit edit:
                if (edit.Item is Slide slide) ids.Add(slide.Id);
                return edit.Item is Slide && edit.Lists.All(l => !owners.ContainsKey(l) || Add(l, owners, ids))
                    || edit.Lists.All(l => Add(l, owners, ids));
            default:
                return false;
        }
    }

    private static bool Add(object target, Dictionary<object, string> owners, HashSet<string> ids)
    {
        if (!owners.TryGetValue(target, out var id)) return false;
        ids.Add(id);
        return true;
    }

    /// <summary>Every model object and list that belongs to one of the slides, with that slide's id.</summary>
    private static Dictionary<object, string> Index(IEnumerable<Slide> slides)
    {
        var owners = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        foreach (var slide in slides)
        {
            void Own(object? o)
            {
                if (o is not null) owners[o] = slide.Id;
            }
            Own(slide);
            Own(slide.Layers);
            foreach (var layer in slide.AllLayers())
            {
                Own(layer);
                Own(layer.Objects);
                Own(layer.Triggers);
                foreach (var t in layer.Triggers) Own(t);
                foreach (var o in layer.AllObjects())
                {
                    Own(o);
                    Own(o.States);
                    foreach (var state in o.States) Own(state);
                    Own(o.Accessibility);
                    Own(o.Timeline);
                    Own(o.Overrides);
                    Own(o.Overrides.Tablet);
                    Own(o.Overrides.Mobile);
                    if (o is ContainerObject c) Own(c.Children);
                }
            }
        }
        return owners;
    }
}
