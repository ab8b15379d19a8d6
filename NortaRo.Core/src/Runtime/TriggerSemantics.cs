/*
 * Stateless rules for trigger playback: which branch of a trigger runs, whether drag, drop, key,
 * state and intersect events fire, how much wait time passes, and which action undoes another.
 * Every method is static and keeps no state, so callers pass in current state through
 * IRuntimeState, delegates or before/after flags. Most event checks compare a before and an after
 * value and fire only on the change between them.
 */
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Core.Runtime;
public static class TriggerSemantics
{
    /// <summary>
    /// A disabled trigger yields no actions; an enabled one takes the actions of whichever branch
    /// SelectBranch picks.
    /// </summary>
    public static IReadOnlyList<TriggerAction> SelectActions(Trigger trigger, IRuntimeState state)
    {
        if (!trigger.Enabled) return Array.Empty<TriggerAction>();
        return SelectBranch(trigger, state).Actions;
    }

    /// <summary>
    /// Checks in order: the main conditions, where an empty list counts as true and gives Then;
    /// then each ElseIf, where the first match wins and its index is returned; then Else if it has
    /// actions; otherwise Skipped. Example: main conditions false and ElseIfs [false, true, true]
    /// gives ElseIf with index 1. Enabled is not checked here.
    /// </summary>
    public static (TriggerRunResult Branch, int ElseIfIndex, IReadOnlyList<TriggerAction> Actions) SelectBranch(Trigger trigger, IRuntimeState state)
    {
        if (trigger.Conditions.Count == 0 || ConditionEvaluator.Evaluate(trigger.Conditions, state))
            return (TriggerRunResult.Then, -1, new[] { trigger.Action });
        for (int i = 0; i < trigger.ElseIfs.Count; i++)
            if (ConditionEvaluator.Evaluate(trigger.ElseIfs[i].Conditions, state))
                return (TriggerRunResult.ElseIf, i, trigger.ElseIfs[i].Actions);
        return trigger.ElseActions.Count > 0
            ? (TriggerRunResult.Else, -1, trigger.ElseActions)
            : (TriggerRunResult.Skipped, -1, Array.Empty<TriggerAction>());
    }

    /// <summary>
    /// An unchanged value yields nothing. Otherwise the old object gets DraggedOut before the new
    /// one gets DraggedOver, and a null or empty side yields no event. Example: "a" to "b" yields
    /// (DraggedOut, "a") then (DraggedOver, "b").
    /// </summary>
    public static IEnumerable<(DragOverKind Kind, string Object)> DragOverStep(string? was, string? now)
    {
        if (string.Equals(was, now, StringComparison.Ordinal)) yield break;
        if (!string.IsNullOrEmpty(was)) yield return (DragOverKind.DraggedOut, was!);
        if (!string.IsNullOrEmpty(now)) yield return (DragOverKind.DraggedOver, now!);
    }

    /// <summary>
    /// An empty TargetIds list accepts any target, but an empty targetId never fires.
    /// </summary>
    public static bool DragOverFires(DragOverEvent e, string draggedId, string targetId, DragOverKind kind) =>
        e.ObjectId == draggedId && e.Kind == kind && targetId.Length > 0 &&
        (e.TargetIds.Count == 0 || e.TargetIds.Contains(targetId));

    public static bool DragStartFires(DragStartEvent e, string draggedId) =>
        e.ObjectId.Length > 0 && e.ObjectId == draggedId;

    /// <summary>
    /// Paused, non-finite, zero or negative wall time adds nothing; any other value is scaled by
    /// the sanitized playback speed.
    /// </summary>
    public static double WaitElapsed(double wallSeconds, bool paused, double speed) =>
        paused || !double.IsFinite(wallSeconds) || wallSeconds <= 0 ? 0 : wallSeconds * PlaybackSpeeds.Sanitize(speed);

    public static bool RestoresOnLeave(Trigger trigger) => trigger.Event is HoverEvent { RestoreOnLeave: true };

    /// <summary>
    /// Returns null when there is nothing to undo. Show is undone only if the layer was hidden
    /// before, and Hide only if it was visible and has an id. A state change reverts only to a
    /// different previous state, compared case-insensitively. Play is always undone by Pause. A
    /// timeline pause or resume is undone only if it changed the paused flag.
    /// </summary>
    public static TriggerAction? GetReverseAction(TriggerAction action, string? previousState = null, bool layerWasVisible = false, bool timelineWasPaused = false) =>
        action switch
        {
            ShowLayerAction s => layerWasVisible ? null : new HideLayerAction { LayerId = s.LayerId },
            HideLayerAction h when h.LayerId is { } layer => layerWasVisible ? new ShowLayerAction { LayerId = layer } : null,
            ChangeStateAction s when previousState is not null
                && !string.Equals(previousState, s.StateName, StringComparison.OrdinalIgnoreCase) => s with { StateName = previousState },
            PlayMediaAction p => new PauseMediaAction { ObjectId = p.ObjectId },
            PauseTimelineAction p when !timelineWasPaused => new ResumeTimelineAction { TargetId = p.TargetId },
            ResumeTimelineAction r when timelineWasPaused => new PauseTimelineAction { TargetId = r.TargetId },
            _ => null
        };

    /// <summary>
    /// Compares each watched object's state with StateName, ignoring case, and combines the results
    /// with All, None or Any (the default). Becomes false inverts the result. With no objects, All
    /// and None hold and Any does not.
    /// </summary>
    public static bool StatePredicate(StateChangeEvent e, Func<string, string?> stateOf)
    {
        var matches = e.AllObjectIds().Select(id => string.Equals(stateOf(id), e.StateName, StringComparison.OrdinalIgnoreCase)).ToList();
        bool holds = e.Match switch
        {
            StateMatch.All => matches.All(x => x),
            StateMatch.None => !matches.Any(x => x),
            _ => matches.Any(x => x)
        };
        return e.Becomes ? holds : !holds;
    }

    /// <summary>
    /// Fires only on an edge: the changed object must be watched, and the predicate must be false
    /// before and true after, so later changes while it still holds do not fire again.
    /// </summary>
    public static bool StateEventFires(StateChangeEvent e, string changedObjectId, Func<string, string?> stateBefore, Func<string, string?> stateAfter) =>
        e.AllObjectIds().Contains(changedObjectId) && !StatePredicate(e, stateBefore) && StatePredicate(e, stateAfter);

    public static bool KeyMatches(KeyPressEvent e, string key, bool shift, bool ctrl, bool alt)
    {
        // "Any" ignores Shift but rejects Ctrl or Alt combinations and the keys IsAnyKey excludes.
        if (e.Key == "Any") return !ctrl && !alt && IsAnyKey(key);
        // Single-character keys match case-insensitively ("a" matches "A"); longer key names must
        // match exactly. The modifiers must also match exactly.
        bool keyMatch = e.Key.Length == 1 && key.Length == 1
            ? string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)
            : string.Equals(e.Key, key, StringComparison.Ordinal);
        return keyMatch && e.Shift == shift && e.Ctrl == ctrl && e.Alt == alt;
    }

    /// <summary>
    /// Rejects empty keys, the listed modifier and lock names, and function keys such as "F5" or
    /// "F12": two or three characters starting with F and then a digit.
    /// </summary>
    public static bool IsAnyKey(string key) =>
        key.Length > 0 && key is not ("Tab" or "Alt" or "Shift" or "Control" or "Meta" or "Dead" or "AltGraph" or "CapsLock" or "Unidentified")
        && !(key.Length is 2 or 3 && key[0] == 'F' && char.IsDigit(key[1]));

    /// <summary>
    /// Only the event's own object counts. DroppedOn needs the pointer over a listed target; the
    /// other kind fires when it is not, and a null target counts as not over.
    /// </summary>
    public static bool DropFires(DropEvent e, string draggedId, string? targetUnderPointer)
    {
        if (draggedId != e.ObjectId) return false;
        bool over = targetUnderPointer is not null && e.TargetIds.Contains(targetUnderPointer);
        return e.Kind == DropKind.DroppedOn ? over : !over;
    }

    /// <summary>
    /// Strict comparisons mean rectangles that only touch do not intersect. Example: a at X 0 with
    /// Width 10 and b at X 10 gives 10 &lt; 10, which is false.
    /// </summary>
    public static bool Intersects(RectD a, RectD b) =>
        a.X < b.X + b.Width && b.X < a.X + a.Width && a.Y < b.Y + b.Height && b.Y < a.Y + a.Height;

    /// <summary>
    /// Begins fires on a change from not intersecting to intersecting; the other kind fires on the
    /// reverse change.
    /// </summary>
    public static bool IntersectFires(IntersectEvent e, bool wasIntersecting, bool isIntersecting) =>
        e.Kind == IntersectKind.Begins ? !wasIntersecting && isIntersecting : wasIntersecting && !isIntersecting;
}
