using NortaRo.Core.Animation;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>What Ungroup carries from a group onto its children, and how it re-attributes the Triggers that named the group.
/// Each child's timeline spans are intersected with the group's. The group's entrance and exit are taken only where the child has none of its own.
/// The group's emphasis effects and motion paths are put ahead of the child's own. Every Trigger that named the group is rewritten to name the children instead.</summary>
public static class UngroupCarryOver
{
    /// <summary>The commands carrying the group's timing onto <paramref name="children"/>, followed by the commands that re-point the Triggers naming the group on every layer of
    /// <paramref name="slide"/>. Yields nothing when there are no children.</summary>
    public static IEnumerable<IModelCommand> For(Slide slide,
        ContainerObject group, IReadOnlyList<SlideObject> children)
    {
        // Returning early here also keeps ids[0] in Triggers from being read on an empty list.
        if (children.Count == 0) yield break;
        var g = group.Timeline;

        foreach (var child in children)
        {
            var own = child.Timeline;
            var intersected = Intersect(own.Spans, g.Spans);
            if (intersected != null)
                yield return SetPropertyCommand.Create(own, "Spans", intersected, "Ungroup");
            if (g.Entrance.Effect != AnimationEffect.None && own.Entrance.Effect == AnimationEffect.None)
                yield return SetPropertyCommand.Create(own, "Entrance", g.Entrance, "Ungroup");
            if (g.Exit.Effect != AnimationEffect.None && own.Exit.Effect == AnimationEffect.None)
                yield return SetPropertyCommand.Create(own, "Exit", g.Exit, "Ungroup");
            // The group's emphasis effects come first and the child's own follow.
            if (g.Emphasis.Count > 0)
                yield return SetPropertyCommand.Create(own, "Emphasis",
                    g.Emphasis.Concat(own.Emphasis).ToList(), "Ungroup");
            if (g.Paths.Count > 0)
                yield return SetPropertyCommand.Create(own, "Paths",
                    g.Paths.Concat(own.Paths).ToList(), "Ungroup");
        }

        // The id list is built once and shared by the trigger rewrites of every layer.
        var ids = children.Select(c => c.Id).ToList();
        foreach (var layer in slide.AllLayers())
            foreach (var command in Triggers(layer, group.Id, ids))
                yield return command;
    }

    /// <summary>The child's own spans intersected pairwise with the group's spans. A pair where both run "until the end" stays "until the end" from the later start;
    /// any other pair ends at the earlier of the two ends and is kept only when it has a positive length. A single group span that starts at zero and runs until the end
    /// leaves the own spans as they are, so null is returned. When nothing overlaps, the result is one zero-length span at the start of the group's first span.</summary>
    public static IReadOnlyList<TimelineSpan>? Intersect(IReadOnlyList<TimelineSpan> own, IReadOnlyList<TimelineSpan> group)
    {
        // This matches a list holding exactly one span that starts at zero and runs until the end.
        // A longer list still goes through the pairwise intersection.
        if (group is [{ Start: 0, UntilEnd: true }])
            return null;
        var spans = new List<TimelineSpan>();
        foreach (var o in own)
            foreach (var g in group)
            {
                var start = Math.Max(o.Start, g.Start);
                if (o.UntilEnd && g.UntilEnd)
                {
                    spans.Add(TimelineSpan.ToEnd(start));
                    continue;
                }
                // Infinity stands for "until the end", so Min picks the finite end whenever only
                // one side is open. For example, own ToEnd(2) with group Of(1, 6) gives start 2
                // and end 7, which is Of(2, 5).
                var end = Math.Min(o.UntilEnd ? double.PositiveInfinity : o.Start + o.Duration,
                                   g.UntilEnd ? double.PositiveInfinity : g.Start + g.Duration);
                if (end > start)
                    spans.Add(TimelineSpan.Of(start, end - start));
            }
        // For example, own Of(0, 5) with group Of(10, 4) has no overlap, so the result is Of(10,
        // 0).
        if (spans.Count == 0) spans.Add(TimelineSpan.Of(group[0].Start, 0));
        return spans;
    }

    private static bool IsLearnerEvent(TriggerEvent e) => e is ClickEvent or DoubleClickEvent or RightClickEvent or MouseDownEvent
        or MouseUpEvent or HoverEvent or FocusGainedEvent or FocusLostEvent or SwipeEvent or DropEvent or DragOverEvent or DragStartEvent or KeyPressEvent;

    /// <summary>The Triggers-side commands for one layer. Each Trigger that references the group is rewritten.
    /// When its expanded event is a learner event that still names the group, there is one Trigger per child in <paramref name="ids"/>; otherwise the event goes to the first child.
    /// An action that names the group likewise yields one Trigger per child; otherwise it goes to the first child.
    /// Conditions, else actions and else-if branches are pointed at the first child. The first combination replaces the Trigger in place.
    /// The others are inserted directly after it, and later indices are shifted by what was inserted before them.</summary>
    private static IEnumerable<IModelCommand> Triggers(Layer layer, string groupId, IReadOnlyList<string> ids)
    {
        bool Named(IEnumerable<IdRef> refs) => refs.Any(r => r.Kind == RefKind.Object && r.Id == groupId);

        // Only object references to the group are swapped for id. Every other reference keeps its
        // own id.
        Func<IdRef, string> First(string id) => r => r.Kind == RefKind.Object && r.Id == groupId ? id : r.Id;

        var shift = 0;
        // The trigger list is copied first because the insert commands grow layer.Triggers. Each
        // index is therefore an original position, and shift turns it into a current one.
        foreach (var (t, index) in layer.Triggers.Select((t, i) => (t, i)).ToList())
        {
            if (!Named(TriggerReferences.Of(t).Select(x => x.Item3))) continue;
            var expanded = ExpandLists(t.Event, groupId, ids);
            // Named is checked on the expanded event. A group inside a target or object list has
            // already been replaced by the children, so only an event that still names the group,
            // such as a click on it, is split per child.
            var references = IsLearnerEvent(expanded) && Named(TriggerReferences.Of(expanded))
                ? ids : [ids[0]];
            IReadOnlyList<string> actionTargets = Named(TriggerReferences.Of(t.Action)) ? ids : [ids[0]];
            var first = First(ids[0]);
            IReadOnlyList<TriggerCondition> conditions = t.Conditions.Select(c => TriggerReferences.Rewrite(c, first)).ToList();
            IReadOnlyList<TriggerAction> elseActions = t.ElseActions.Select(a => TriggerReferences.Rewrite(a, first)).ToList();
            var elseIfs = TriggerReferences.Rewrite(t.ElseIfs, first);

            var added = 0;
            foreach (var reference in references)
                foreach (var target in actionTargets)
                {
                    var evt = TriggerReferences.Rewrite(expanded, First(reference));
                    var action = TriggerReferences.Rewrite(t.Action, First(target));
                    // Only the first combination rewrites the existing Trigger. The getter reads
                    // all five parts and the setter writes all five, so the whole definition
                    // changes as one command.
                    if (added++ == 0)
                    {
                        yield return new SetPropertyCommand<(TriggerEvent, TriggerAction, IReadOnlyList<TriggerCondition>, IReadOnlyList<TriggerAction>, IReadOnlyList<ElseIfBranch>)>(
                            t, "Definition",
                            () => (t.Event, t.Action, t.Conditions, t.ElseActions, t.ElseIfs),
                            v =>
                            {
                                t.Event = v.Item1;
                                t.Action = v.Item2;
                                t.Conditions = v.Item3;
                                t.ElseActions = v.Item4;
                                t.ElseIfs = v.Item5;
                            },
                            (evt, action, conditions, elseActions, elseIfs), "Ungroup");
                    }
                    else
                    {
                        // Every copy is given the same rewritten condition, else-action and
                        // else-if values as the replaced Trigger. Only the event and the action
                        // differ between copies.
                        var copy = t.Clone();
                        copy.Event = evt;
                        copy.Action = action;
                        copy.Conditions = conditions;
                        copy.ElseActions = elseActions;
                        copy.ElseIfs = elseIfs;
                        // added has already been incremented, so the second combination goes at
                        // index + shift + 1, directly after the rewritten Trigger, and the third
                        // at index + shift + 2.
                        yield return new InsertItemCommand<Trigger>(layer.Triggers, copy, index + shift + added - 1, "Ungroup");
                    }
                }
            // With 2 references and 3 action targets there are 6 combinations. The first replaces
            // the Trigger, 5 are inserted, and every later original index moves down by 5.
            shift += added - 1;
        }
    }

    /// <summary>A list-valued event whose list holds the group gets the children of <paramref name="ids"/> in the group's place, without duplicates.
    /// A state-change event on the group itself moves to the first child, and the remaining children join its other objects.</summary>
    private static TriggerEvent ExpandLists(TriggerEvent e, string groupId, IReadOnlyList<string> ids)
    {
        // Distinct keeps the first occurrence, so a child that already stood before the group in
        // the list keeps its place.
        IReadOnlyList<string> Expand(IReadOnlyList<string> list) => list.Contains(groupId)
            ? list.SelectMany(i => i == groupId ? ids : [i]).Distinct().ToList()
            : list;
        return e switch
        {
            ClickOutsideEvent x => x with { ObjectIds = Expand(x.ObjectIds) },
            DropEvent d => d with { TargetIds = Expand(d.TargetIds) },
            DragOverEvent d => d with { TargetIds = Expand(d.TargetIds) },
            IntersectEvent i => i with { OtherObjectIds = Expand(i.OtherObjectIds) },
            StateChangeEvent s when s.ObjectId == groupId => s with
                { ObjectId = ids[0], OtherObjectIds = Expand([..ids.Skip(1), ..s.OtherObjectIds]) },
            StateChangeEvent s => s with { OtherObjectIds = Expand(s.OtherObjectIds) },
            _ => e,
        };
    }
}
