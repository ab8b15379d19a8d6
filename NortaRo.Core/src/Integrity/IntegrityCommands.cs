using System.Text.Json;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Integrity;

/// <summary>
/// Builds the commands that keep the project consistent with itself.
///
/// The project is a graph addressed by id - triggers name objects, expressions
/// name variables, every state names a cue - and a delete that leaves those
/// names behind leaves a course that no longer runs. Each operation here
/// composes the deletion with the cleanup it implies as one undoable step, so
/// undo restores both halves together.
///
/// The rule applied throughout: a trigger that has lost a load-bearing part
/// (its event or action) is removed, because it cannot do what it was written
/// to do; a trigger that merely has an optional part gone is kept and that
/// condition or else-action is dropped. Properties that merely point at a
/// missing thing are cleared back to their "none" value. See <see cref="ReferenceIndex"/>.
/// </summary>
public static class IntegrityCommands
{
    /// <summary>
    /// Deletes an object, and anything inside it the user cannot see on the
    /// canvas: group members and the embedded-media children the media object
    /// creates. Leaving those behind orphans audio, video and answer buckets
    /// with nothing to delete them.
    /// </summary>
    public static IModelCommand DeleteObject(Project project, Slide slide, SlideObject obj)
    {
        var steps = new List<IModelCommand>();

        // Members tied to this object that are not already inside it are
        // deleted along with it, sharing one cleanup.
        var inside = obj.SelfAndDescendants().ToHashSet();
        // Members tied to this object through state membership may live outside its subtree. They
        // and their own nested members are gathered first, so a single cleanup covers them all.
        var members = new List<SlideObject>();
        for (var i = -1; i < members.Count; i++)
            foreach (var member in StateObjects.WithMembers(slide, [i < 0 ? obj : members[i]]).Where(m => !inside.Contains(m)))
            {
                members.Add(member);
                inside.UnionWith(member.SelfAndDescendants());
            }

        var deleted = inside.Select(o => new IdRef(RefKind.Object, o.Id)).ToList();
        deleted.AddRange(MediaCues.Of(inside).Select(c => new IdRef(RefKind.CuePoint, c.Id)));

        // Everything being deleted is skipped as a holder, so stripping its references would
        // only add undo steps for items that are going away.
        steps.AddRange(CleanupCommands(
            project, deleted,
            skipHolders: inside.Cast<object>().ToHashSet()));

        var forget = FreeformQuestion.ForgetObjects(project, slide,
            inside.Select(o => o.Id).ToHashSet());
        // ForgetObjects returns null when there is nothing to forget, so only a real step is
        // added.
        if (forget is not null) steps.Add(forget);

        // The deletion comes after every cleanup step, so the composite first fixes referrers
        // while the targets still exist.
        foreach (var member in Enumerable.Reverse(members))
            steps.Add(ModelCommands.DeleteObject(slide, member));
        steps.Add(ModelCommands.DeleteObject(slide, obj));
        return new CompositeCommand("Delete " + obj.Name, steps);
    }

    /// <summary>
    /// Deletes a slide and cleans the references pointing into it: triggers
    /// here or elsewhere that target it, and navigation pointing at it.
    /// </summary>
    public static IModelCommand DeleteSlide(Project project, Slide slide)
    {
        var deleted = new List<IdRef> { new(RefKind.Slide, slide.Id) };
        deleted.AddRange(slide.AllLayers().Select(l => new IdRef(RefKind.Layer, l.Id)));
        // The slide id is also added as a Layer target, so references that name the slide's base
        // layer by the slide id are cleaned as well.
        deleted.Add(new IdRef(RefKind.Layer, slide.Id));
        deleted.AddRange(slide.AllObjects().Select(o => new IdRef(RefKind.Object, o.Id)));
        deleted.AddRange(MediaCues.AllIn(slide).Select(c => new IdRef(RefKind.CuePoint, c.Id)));

        // Referrers inside this slide are skipped because they are deleted along with it.
        var steps = CleanupCommands(project, deleted, excludeSlide: slide).ToList();

        // Results scopes list slides by id outside the reference index, so a
        // results slide left pointing at this one is cleaned here.
        steps.AddRange(DropFromResultScopes(project, [slide.Id]));

        steps.Add(ModelCommands.DeleteSlide(project, slide));
        return new CompositeCommand("Delete Slide " + slide.Name, steps);
    }

    /// <summary>
    /// Removes slides from every results scope that grades them (as a question or
    /// as a result screen), so a scope never holds a slide id whose slide is gone.
    ///
    /// A slide whose id is itself among those being removed is left alone: its
    /// scope goes with it.
    /// </summary>
    public static IEnumerable<IModelCommand> DropFromResultScopes(
        Project project, IReadOnlyCollection<string> slideIds)
    {
        var gone = slideIds.ToHashSet(StringComparer.Ordinal);
        foreach (var slide in project.AllSlides())
        {
            // A slide that is itself being removed is skipped, because its scope goes with it.
            // Slides with no scope are skipped too.
            if (slide.ResultScope is not { } scope || gone.Contains(slide.Id)) continue;
            // Only scopes that actually name a removed slide produce a command, so slides that are
            // not affected add no undo steps.
            if (!scope.QuestionSlideIds.Any(gone.Contains)
                && !scope.ResultSlideIds.Any(gone.Contains)) continue;

            var updated = scope with
            {
                QuestionSlideIds = scope.QuestionSlideIds.Where(id => !gone.Contains(id)).ToList(),
                ResultSlideIds = scope.ResultSlideIds.Where(id => !gone.Contains(id)).ToList(),
            };
            // The loop variable is copied into a local, so each getter and setter lambda captures
            // its own slide.
            var target = slide;
            yield return new SetPropertyCommand<ResultSlideScope?>(
                target, nameof(Slide.ResultScope),
                () => target.ResultScope, v => target.ResultScope = v,
                updated, "Results Slide Scope");
        }
    }

    public static IModelCommand DeleteLayer(Project project, Slide slide, Layer layer)
    {
        var deleted = new List<IdRef> { new(RefKind.Layer, layer.Id) };
        deleted.AddRange(layer.AllObjects().Select(o => new IdRef(RefKind.Object, o.Id)));
        deleted.AddRange(layer.CuePoints.Select(c => new IdRef(RefKind.CuePoint, c.Id)));
        // Cue points owned by media objects on the layer are targets as well as the layer's own
        // cue points.
        deleted.AddRange(MediaCues.Of(layer.AllObjects()).Select(c => new IdRef(RefKind.CuePoint, c.Id)));

        // Referrers on this layer are skipped because they are deleted along with it.
        var steps = CleanupCommands(project, deleted, excludeLayer: layer).ToList();
        steps.Add(ModelCommands.DeleteLayer(slide, layer));
        return new CompositeCommand("Delete Layer " + layer.Name, steps);
    }

    public static IModelCommand DeleteVariable(Project project, Variable variable)
    {
        var steps = CleanupCommands(project,
                [new IdRef(RefKind.Variable, variable.Name)]).ToList();
        steps.Add(ModelCommands.RemoveVariable(project, variable));
        return new CompositeCommand("Delete Variable " + variable.Name, steps);
    }

    public static IModelCommand DeleteCuePoint(Project project, Layer layer, CuePoint cue)
    {
        var steps = CleanupCommands(project,
                [new IdRef(RefKind.CuePoint, cue.Id)]).ToList();
        steps.Add(new RemoveItemCommand<CuePoint>(
            layer.CuePoints, cue, "Delete Cue Point " + cue.Name));
        return new CompositeCommand("Delete Cue Point " + cue.Name, steps);
    }

    public static IModelCommand DeleteMediaCuePoint(Project project, MediaObject media, CuePoint cue)
    {
        var steps = CleanupCommands(project,
                [new IdRef(RefKind.CuePoint, cue.Id)]).ToList();
        steps.Add(new RemoveItemCommand<CuePoint>(
            media.CuePoints, cue, "Delete Cue Point " + cue.Name));
        return new CompositeCommand("Delete Cue Point " + cue.Name, steps);
    }

    /// <summary>
    /// Clears every reference in the project that points at a missing thing -
    /// orphans left by older builds that deleted without cleanup, or by
    /// external edits. Destructive only in the sense any cleanup is: the
    /// references already named nothing, so the project changes only in how
    /// honestly it says so.
    /// </summary>
    public static IModelCommand FixDanglingReferences(Project project)
    {
        // Dangling targets are treated as if they had just been deleted, so they get the same
        // cleanup rules as a real delete.
        var deleted = ReferenceIndex.Build(project).FindDangling(project).ToList();
        return new CompositeCommand(
            "Fix Broken References", CleanupCommands(project, deleted));
    }

    /// <summary>
    /// Renames a variable and rewrites every reference to its name - readers
    /// (triggers, expressions), properties bound to it by name, and text that
    /// shows its value.
    /// </summary>
    public static IModelCommand RenameVariable(Project project, Variable variable, string newName)
    {
        // Names containing '.' are rejected here even when Variable.IsValidName accepts them.
        if (!Variable.IsValidName(newName) || newName.Contains('.'))
            throw new ArgumentException($"'{newName}' is not a valid variable name.", nameof(newName));

        var oldName = variable.Name;
        // Renaming to the same name gives an empty composite rather than an error.
        if (newName == oldName)
            return new CompositeCommand("Rename Variable", Array.Empty<IModelCommand>());
        // A name that clashes with an existing variable or with a built-in name is refused before
        // any step is built.
        if (project.FindVariable(newName) is not null || BuiltInVariables.IsBuiltIn(newName))
            throw new ArgumentException($"A variable named '{newName}' already exists.", nameof(newName));

        string Rename(IdRef r) => r.Kind == RefKind.Variable && r.Id == oldName ? newName : r.Id;

        var steps = new List<IModelCommand>();
        // Distinct stops a holder that references the variable several times from producing
        // duplicate rewrite steps.
        foreach (var holder in ReferenceIndex.Build(project).GetReferrers(RefKind.Variable, oldName)
                     .Select(r => r.Holder).Distinct())
        {
            if (holder is Trigger t)
            {
                steps.Add(SetTrigger(t,
                    TriggerReferences.Rewrite(t.Event, Rename),
                    TriggerReferences.Rewrite(t.Action, Rename),
                    t.Conditions.Select(c => TriggerReferences.Rewrite(c, Rename)).ToList(),
                    t.ElseActions.Select(a => TriggerReferences.Rewrite(a, Rename)).ToList(),
                    "Rename Variable",
                    TriggerReferences.Rewrite(t.ElseIfs, Rename)));
            }
            else if (holder is IVariableBound bound && bound.VariableName == oldName)
            {
                steps.Add(SetPropertyCommand.Create(
                    (SlideObject)bound, "VariableName", newName));
            }

            // This is checked separately from the else-if chain, so a timer that is also
            // variable-bound can have both names rewritten.
            if (holder is TimerObject timer && timer.RunVariableName == oldName)
                steps.Add(SetPropertyCommand.Create(timer, "RunVariableName", newName));

            if (holder is SlideObject obj && obj.Text is { } text)
            {
                var renamed = VariableText.Rename(text, oldName, newName);
                // VariableText.Rename is compared by reference, so a step is added only when a
                // different string instance comes back.
                if (!ReferenceEquals(renamed, text))
                    steps.Add(ModelCommands.SetText(obj, renamed));
            }

            if (holder is SlideObject described && described.Accessibility.AltText is { } alt)
            {
                var renamed = VariableText.Rename(alt, oldName, newName);
                // Both reference and value equality are checked, so a rename that returns an equal
                // but new string adds no step.
                if (!ReferenceEquals(renamed, alt) && renamed != alt)
                    steps.Add(SetPropertyCommand.Create(
                        described.Accessibility, "AltText", renamed, "Rename Variable"));
            }

            if (holder is MarkerObject marker && marker.Content is { } content)
            {
                var renamed = VariableText.Rename(content, oldName, newName);
                if (!ReferenceEquals(renamed, content))
                    steps.Add(SetPropertyCommand.Create(marker, "Content", renamed));
            }

            if (holder is ObjectState state && state.Text is { } stateText)
            {
                var renamed = VariableText.Rename(stateText, oldName, newName);
                if (!ReferenceEquals(renamed, stateText))
                    steps.Add(SetPropertyCommand.Create(state, "Text", renamed));
            }
        }

        // The variable itself is renamed last, after every referrer has been rewritten to the new
        // name.
        steps.Add(SetPropertyCommand.Create(variable, "Name", newName));
        return new CompositeCommand("Rename Variable " + oldName, steps);
    }

    // ------------------------------------------------------------------------
    // Cleanup
    // ------------------------------------------------------------------------

    /// <summary>
    /// The steps that keep references consistent once the targets in
    /// <paramref name="deleted"/> are about to be deleted or have already
    /// gone. Referrers inside <paramref name="excludeSlide"/> or
    /// <paramref name="excludeLayer"/> are skipped, since they go with it,
    /// as are the holders in <paramref name="skipHolders"/>.
    ///
    /// A trigger whose event or action is lost is removed; a trigger that
    /// only loses a condition, else-action or else-if branch is kept minus
    /// that part. Other referrers have the dangling property cleared.
    /// See ReferenceIndex.
    /// </summary>
    public static IEnumerable<IModelCommand> CleanupCommands(
        Project project,
        IEnumerable<IdRef> deleted,
        Slide? excludeSlide = null,
        Layer? excludeLayer = null,
        ISet<object>? skipHolders = null)
    {
        var targets = deleted.ToHashSet();
        // An empty target set yields nothing and skips building the reference index.
        if (targets.Count == 0) yield break;

        // Holders the caller is about to delete itself must not also be
        // stripped of their references.
        var referrers = ReferenceIndex.Build(project).All
            .Where(r => targets.Contains(r.Target))
            .Where(r => excludeSlide is null || !ReferenceEquals(r.Slide, excludeSlide))
            .Where(r => excludeLayer is null || !ReferenceEquals(r.Layer, excludeLayer))
            .Where(r => skipHolders is null || !skipHolders.Contains(r.Holder))
            .ToList();

        foreach (var group in referrers
                     .Where(r => r.Kind == ReferrerKind.Trigger)
                     .GroupBy(r => (Trigger)r.Holder))
        {
            var trigger = group.Key;
            // Every referrer in a trigger's group comes from the same trigger, so the first one's
            // Layer stands for all of them; the null-forgiving operator assumes trigger referrers
            // always carry a layer.
            var layer = group.First().Layer!;

            // Losing the event or action makes the trigger unable to run, so the whole trigger
            // goes and its optional parts are not examined.
            if (group.Any(r => r.Part is TriggerPart.Event or TriggerPart.Action))
            {
                yield return ModelCommands.RemoveTrigger(layer, trigger);
                continue;
            }

            // Each part keeps its own set of indices. The same number can name a condition in one
            // set and an else-action in another, so the sets must not be merged.
            var badElse  = group.Where(r => r.Part is TriggerPart.ElseAction).Select(r => r.Index).ToHashSet();
            var badCond  = group.Where(r => r.Part is TriggerPart.Condition).Select(r => r.Index).ToHashSet();
            var badElseIf = group.Where(r => r.Part is TriggerPart.ElseIf).Select(r => r.Index).ToHashSet();

            var conds = trigger.Conditions
                .Where((_, i) => !badCond.Contains(i)).ToList();
            // The first surviving condition's Logic is forced to And when condition 0 was removed,
            // so the condition that moves into first place never keeps the join it had to a
            // predecessor that is now gone.
            if (conds.Count > 0 && badCond.Contains(0))
                conds[0] = conds[0] with { Logic = ConditionLogic.And };

            // Indices here are reference indices (Condition, ElseAction, ElseIf),
            // so filter each list by its own position.
            yield return SetTrigger(trigger,
                trigger.Event, trigger.Action,
                conds,
                trigger.ElseActions.Where((_, i) => !badElse.Contains(i)).ToList(),
                "Remove Broken References",
                trigger.ElseIfs.Where((_, i) => !badElseIf.Contains(i)).ToList());
        }

        // Non-trigger referrers: clear the now-dangling reference.
        // These are always single-reference holders (no part
        // granularity), so the whole reference goes.
        foreach (var r in referrers
                     .Where(r => r.Kind is ReferrerKind.ObjectProperty
                         or ReferrerKind.ObjectList or ReferrerKind.Voice
                         or ReferrerKind.Feedback or ReferrerKind.Navigation)
                     .DistinctBy(r => (r.Holder, r.Property)))
        {
            // Setting the property to null returns it to its "none" value.
            yield return SetPropertyCommand.Create(r.Holder, r.Property, null, "Clear Reference");
        }
    }

    // Event, action, conditions, else-actions and else-if branches are set
    // together as one value, so a single undo restores them as a unit.
    private static IModelCommand SetTrigger(Trigger t,
        TriggerEvent e, TriggerAction a,
        IReadOnlyList<TriggerCondition> conds, IReadOnlyList<TriggerAction> elses,
        string description, IReadOnlyList<ElseIfBranch>? elseIfs = null)
        => new SetPropertyCommand<(TriggerEvent,
            TriggerAction, IReadOnlyList<TriggerCondition>, IReadOnlyList<TriggerAction>,
            IReadOnlyList<ElseIfBranch>)>(
            t, "Definition",
            () => (t.Event, t.Action, t.Conditions, t.ElseActions, t.ElseIfs),
            v => (t.Event, t.Action, t.Conditions, t.ElseActions, t.ElseIfs) = v,
            (e, a, conds, elses, elseIfs ?? t.ElseIfs),
            description);
}
