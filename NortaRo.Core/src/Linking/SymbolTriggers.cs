using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Linking;

/// <summary>
/// The behaviour behind the trigger sharing modes. The operations that change
/// the model return commands instead of applying them.
/// </summary>
public static class SymbolTriggers
{
    /// <summary>
    /// Every local id that has a counterpart inside the other object, plus the
    /// objects themselves by id. Two copies of one symbol have the same
    /// skeleton path for path, so the map is exact for them.
    /// </summary>
    public static Dictionary<string, string> IdMap(SlideObject from, SlideObject to)
    {
        var a = SymbolSync.PathIds(SymbolSync.ToJson(from));
        var b = SymbolSync.PathIds(SymbolSync.ToJson(to));
        // The root pair is added explicitly so the objects map onto each other whether or not
        // PathIds includes the root.
        var map = new Dictionary<string, string>(StringComparer.Ordinal) { [from.Id] = to.Id };
        foreach (var (path, idA) in a)
        {
            // Paths present in only one object stay unmapped, and Remapped then leaves those
            // references unchanged.
            if (b.TryGetValue(path, out var idB))
            {
                map[idA] = idB;
            }
        }

        return map;
    }

    /// <summary>
    /// The trigger with every reference to a mapped id pointed at the other
    /// object — events, targets and conditions alike. Anything unmapped, such
    /// as a slide for a go-to-slide, survives unchanged.
    /// </summary>
    public static Trigger Remapped(Trigger t, IReadOnlyDictionary<string, string> map, string? id = null)
    {
        string Rewrite(IdRef r) =>
            r.Kind is RefKind.Object or RefKind.Choice && map.TryGetValue(r.Id, out var target)
                ? target
                : r.Id;
        var trigger = t.Clone();
        trigger.Event = TriggerReferences.Rewrite(t.Event, Rewrite);
        trigger.Action = TriggerReferences.Rewrite(t.Action, Rewrite);
        trigger.Conditions = t.Conditions.Select(x => TriggerReferences.Rewrite(x, Rewrite)).ToList();
        trigger.ElseActions = t.ElseActions.Select(x => TriggerReferences.Rewrite(x, Rewrite)).ToList();
        trigger.ElseIfs = TriggerReferences.Rewrite(t.ElseIfs, Rewrite);
        if (id is not null)
        {
            trigger.Id = id;
        }

        return trigger;
    }

    /// <summary>
    /// Every trigger directly on the slide that involves the copy: an event on
    /// the copy itself or in one of its descendants.
    /// </summary>
    public static List<(Layer Layer, Trigger Trigger)> OwnTriggers(Slide slide, SlideObject copy)
    {
        // Ordinal comparison matches the dictionary in IdMap, so ids that differ only in case stay
        // distinct.
        var ids = copy.SelfAndDescendants().Select(o => o.Id).ToHashSet(StringComparer.Ordinal);
        return slide.AllLayers().SelectMany(l => l.Triggers.Select(t => (l, t)))
            .Where(x => x.t.Event.GetSourceObjectId() is { } id && ids.Contains(id))
            .ToList();
    }

    /// <summary>
    /// The symbol's triggers with every reference into its master skeleton
    /// pointed at the same skeleton element of the target copy.
    /// </summary>
    public static List<Trigger> ForCopy(SymbolDefinition def, SlideObject copy, bool stableIds = false)
    {
        if (def.Content is null || def.Triggers.Count == 0)
        {
            return new List<Trigger>();
        }

        var map = IdMap(def.Content, copy);
        return def.Triggers.Select(t => Remapped(t, map, stableIds ? StableId(t.Id, copy.Id) : Ids.New())).ToList();
    }

    /// <summary>A trigger id that two producers agree on without meeting.</summary>
    private static string StableId(string a, string b) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(a + "/" + b)))[..32];

    /// <summary>
    /// What a shared trigger looks like without its own id. Equal signatures
    /// mean the same trigger, which keeps sharing triggers that already are
    /// shared idempotent.
    /// </summary>
    public static string Signature(Trigger t)
    {
        var json = JsonNode.Parse(ProjectSerializer.SerializeFragmentUtf8(t))!.AsObject();
        // Dropping the id means two triggers with different ids but equal content give the same
        // signature.
        json.Remove("id");
        return json.ToJsonString();
    }

    /// <summary>
    /// Share the copy's own triggers with every instance of its symbol. The
    /// definition gets the copy's triggers with references into the object
    /// rewritten to point at its skeleton element, and each own trigger
    /// disappears from its layer on the slide. Null when there is
    /// nothing to do — the object has no triggers of its own, or the symbol
    /// no longer has a skeleton for its content.
    /// </summary>
    public static IModelCommand? Share(Project project, Slide slide, SlideObject copy) => Share(project, slide, copy, null);

    /// <summary>
    /// Like <see cref="Share(Project, Slide, SlideObject)"/> with a selection
    /// of the copy's triggers. Null triggers selects all of them, as before;
    /// an empty selection is nothing to do. Triggers in <paramref name="only"/>
    /// that the copy does not really have are ignored.
    /// </summary>
    public static IModelCommand? Share(Project project, Slide slide, SlideObject copy, IEnumerable<Trigger>? only)
    {
        var def = SymbolSync.Find(project, copy);
        if (def?.Content is not { } master || !SymbolSync.Compatible(def, copy))
        {
            return null;
        }

        var own = OwnTriggers(slide, copy);
        if (only is not null)
        {
            // Matching uses the trigger objects' own equality, so a selected trigger that is not
            // one of the copy's own triggers falls out here.
            var keep = only.ToHashSet();
            own = own.Where(x => keep.Contains(x.Trigger)).ToList();
        }

        // Either the copy has no own triggers or the selection matched none, and an empty
        // composite command would only leave a no-op on the undo stack.
        if (own.Count == 0)
        {
            return null;
        }

        // Direction matters: copy to master turns the copy's own ids into skeleton ids, the
        // reverse of the map ForCopy and Materialize use.
        var map = IdMap(copy, master);
        var commands = new List<IModelCommand>();
        var defSignatures = new HashSet<string>(def.Triggers.Select(Signature), StringComparer.Ordinal);
        foreach (var (layer, t) in own)
        {
            var shared = Remapped(t, map, Ids.New());
            // HashSet.Add returning false means an equal trigger is already in the definition or
            // was added earlier in this loop, so it is not inserted again, but the own trigger is
            // still removed below.
            if (defSignatures.Add(Signature(shared)))
            {
                commands.Add(new InsertItemCommand<Trigger>(def.Triggers, shared, -1, "Share Triggers"));
            }

            commands.Add(new RemoveItemCommand<Trigger>(layer.Triggers, t, "Share Triggers"));
        }

        // Another instance of the symbol that has an equal trigger of its own
        // on its slide would run it twice; that own trigger goes. Matching the
        // whole trigger, not only the references into this object, leaves the
        // instance's other triggers alone.
        foreach (var (otherSlide, other) in SymbolSync.InstancesOf(project, def))
        {
            // The instance being shared is skipped because its own triggers are already being
            // removed in the loop above.
            if (!ReferenceEquals(other, copy))
            {
                var otherMap = IdMap(other, master);
                foreach (var (layer, t) in OwnTriggers(otherSlide, other))
                {
                    // The candidate is remapped onto the skeleton with its own id kept, because
                    // Signature drops the id; only the structure decides whether it duplicates a
                    // shared trigger.
                    if (defSignatures.Contains(Signature(Remapped(t, otherMap, t.Id))))
                    {
                        commands.Add(new RemoveItemCommand<Trigger>(layer.Triggers, t, "Share Triggers"));
                    }
                }
            }
        }

        return new CompositeCommand("Share Triggers of " + def.Name, commands);
    }

    /// <summary>
    /// Undo sharing: materialise the definition's triggers as the object's own
    /// and clear the definition. Every instance on the slides gets a copy,
    /// rewritten back onto its own ids, and the definition's triggers leave.
    /// Null when there is nothing to do.
    /// </summary>
    public static IModelCommand? Unshare(Project project, SymbolDefinition def) => Unshare(project, def, null);

    /// <summary>
    /// Like <see cref="Unshare(Project, SymbolDefinition)"/> with a selection
    /// of the definition's triggers. Null triggers selects all of them, as
    /// before; an empty selection is nothing to do. Triggers in
    /// <paramref name="only"/> that the definition does not really have are
    /// ignored.
    /// </summary>
    public static IModelCommand? Unshare(Project project, SymbolDefinition def, IEnumerable<Trigger>? only)
    {
        var keep = only is null ? null : only.ToHashSet();
        var triggers = def.Triggers.Where(t => keep is null || keep.Contains(t)).ToList();
        if (triggers.Count == 0)
        {
            return null;
        }

        var commands = new List<IModelCommand>();
        // The instance list is taken up front so building commands does not depend on enumerating
        // the project while it is read.
        foreach (var (s, o) in SymbolSync.InstancesOf(project, def).ToList())
        {
            commands.AddRange(Materialize(s, def, o, triggers));
        }

        // Definition triggers are removed only after each instance has received its copy, so undo
        // takes the copies out before the definition triggers come back.
        foreach (var t in triggers)
        {
            commands.Add(new RemoveItemCommand<Trigger>(def.Triggers, t, "Make Triggers Local"));
        }

        // The plural wording is used only when every definition trigger is selected; a partial
        // selection of several still gets the singular wording.
        var noun = triggers.Count == def.Triggers.Count
            ? "Triggers of " + def.Name + " Local"
            : "Trigger of " + def.Name + " Local";
        return new CompositeCommand("Make " + noun, commands);
    }

    /// <summary>The commands materialising the triggers on one instance; also
    /// the clean-up for an instance leaving the symbol.</summary>
    internal static IEnumerable<IModelCommand> Materialize(
        Slide slide, SymbolDefinition def, SlideObject copy, IReadOnlyList<Trigger>? only = null)
    {
        // An incompatible instance, one no longer on the slide, or a symbol without content gets
        // no commands, so it simply keeps none of the shared triggers.
        if (!SymbolSync.Compatible(def, copy) || ObjectLocation.Find(slide, copy) is not { } loc || def.Content is null)
        {
            return Array.Empty<IModelCommand>();
        }

        var triggers = only ?? def.Triggers;
        if (triggers.Count == 0)
        {
            return Array.Empty<IModelCommand>();
        }

        var map = IdMap(def.Content, copy);
        // Each materialised trigger gets a fresh id so it never collides with the definition
        // trigger it came from or with copies on other instances.
        return triggers.Select(t =>
            (IModelCommand)new InsertItemCommand<Trigger>(loc.Layer.Triggers, Remapped(t, map, Ids.New()), -1, "Keep Triggers")).ToList();
    }

    /// <summary>
    /// Every trigger a symbol instance uses from its definition. The list shows
    /// the references already resolved onto this instance.
    /// </summary>
    public static List<SharedTriggerView> SharedOn(Project project, IEnumerable<SlideObject> objects)
    {
        var views = new List<SharedTriggerView>();
        // Returns early before building the lookup when no symbol shares anything, which is the
        // common case.
        if (!project.Symbols.Any(d => d.Triggers.Count > 0))
        {
            return views;
        }

        var defs = new Dictionary<string, SymbolDefinition>(StringComparer.Ordinal);
        foreach (var d in project.Symbols)
        {
            if (d.Triggers.Count > 0 && d.Content is not null)
            {
                // TryAdd keeps the first definition with a given id, so a duplicate id never
                // throws.
                defs.TryAdd(d.Id, d);
            }
        }

        foreach (var o in objects)
        {
            if (o.SymbolId is { } sid && defs.TryGetValue(sid, out var def) && SymbolSync.Compatible(def, o))
            {
                var map = ViewMap(def, o);
                foreach (var t in def.Triggers)
                {
                    // A stable id keeps a view's trigger id unchanged between calls for the same
                    // instance, so the same entry can be found again by id.
                    views.Add(new SharedTriggerView(def, o, t, Remapped(t, map, StableId(t.Id, o.Id))));
                }
            }
        }

        return views;
    }

    /// <summary>
    /// How references onto a symbol are seen through one instance. An instance
    /// with a structure of its own — a quiz question, an object with children,
    /// or triggers that speak of choices — is matched element for element.
    /// Otherwise only the symbol's content maps onto the instance itself.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ViewMap(SymbolDefinition def, SlideObject copy)
    {
        var content = def.Content!;
        // The full path map is built only when the instance, the content, or a choice reference
        // can have inner ids; otherwise a one-entry map is enough.
        var exact = copy is QuizQuestionObject ||
                    copy.GetChildren().Any() ||
                    content.GetChildren().Any() ||
                    def.Triggers.Any(t => TriggerReferences.Of(t).Any(r => r.Item3.Kind == RefKind.Choice));
        return exact
            ? IdMap(content, copy)
            : new Dictionary<string, string>(StringComparer.Ordinal) { [content.Id] = copy.Id };
    }

    /// <summary>
    /// Edit a shared trigger where it is used: references into the instance
    /// speak its ids, and the definition keeps the skeleton's own
    /// ids. Returns the definition update, or null when this edit does not
    /// change it.
    /// </summary>
    public static IModelCommand? EditShared(SymbolDefinition def, Trigger shared, SlideObject copy, Trigger edited)
    {
        if (def.Content is null)
        {
            return null;
        }

        // The map runs from the instance back to the content, turning the edited trigger's
        // instance ids into skeleton ids; keeping the shared id makes the signature comparison
        // below depend only on content.
        var updated = Remapped(edited, IdMap(copy, def.Content), shared.Id);
        // Folder is copied from the shared trigger so a folder difference in the edited copy never
        // counts as a change and is never written back.
        updated.Folder = shared.Folder;

        // An edit that maps back onto the definition as it was changes nothing.
        if (Signature(updated) == Signature(shared))
        {
            return null;
        }

        // The old tuple is read through the getter when the command runs, so undo restores
        // whatever the shared trigger held at that moment; Id and Folder are never touched.
        return new SetPropertyCommand<(TriggerEvent, TriggerAction, IReadOnlyList<TriggerCondition>, IReadOnlyList<TriggerAction>, bool, IReadOnlyList<ElseIfBranch>)>(
            shared,
            "Definition",
            () => (shared.Event, shared.Action, shared.Conditions, shared.ElseActions, shared.Enabled, shared.ElseIfs),
            v =>
            {
                shared.Event = v.Item1;
                shared.Action = v.Item2;
                shared.Conditions = v.Item3;
                shared.ElseActions = v.Item4;
                shared.Enabled = v.Item5;
                shared.ElseIfs = v.Item6;
            },
            (updated.Event, updated.Action, updated.Conditions, updated.ElseActions, updated.Enabled, updated.ElseIfs),
            "Edit Shared Trigger of " + def.Name);
    }

    /// <summary>Every id a shared trigger of this definition speaks at, that
    /// is not inside its content — a go-to-slide and whatever else its actions
    /// target. Pasting one in another project without remapping it would aim
    /// at something else there.</summary>
    public static IEnumerable<IdRef> ForeignReferences(SymbolDefinition def, Trigger t)
    {
        // Object and choice ids are checked against the content's own ids, while instance
        // references are checked against the path ids.
        var own = def.Content?.SelfAndDescendants().Select(o => o.Id).ToHashSet(StringComparer.Ordinal)
                  ?? new HashSet<string>();
        var inner = def.Content is null
            ? new HashSet<string>()
            : SymbolSync.PathIds(SymbolSync.ToJson(def.Content)).Values.ToHashSet(StringComparer.Ordinal);
        foreach (var (_, _, r) in TriggerReferences.Of(t))
        {
            if (r.Kind switch
                {
                    RefKind.Layer or RefKind.Slide or RefKind.Quiz => true,
                    RefKind.Object or RefKind.Choice => !own.Contains(r.Id),
                    RefKind.Instance => !inner.Contains(r.Id),
                    _ => false,
                })
            {
                yield return r;
            }
        }
    }
}
