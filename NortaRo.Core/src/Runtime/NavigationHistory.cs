namespace NortaRo.Core.Runtime;

/// <summary>
/// The back stack of a player session, shared by the exported player and every preview so they can
/// never disagree about where "back" leads.
///
/// Back does NOT reverse. Nothing un-happens: a correct answer stays scored, variables keep their
/// values, overlays opened keep their state, and pressing Next again lands wherever forward would
/// have gone. It is a way back to READ something again.
/// </summary>
public static class NavigationHistory
{
    /// <summary>How far back a session remembers. Enough to untangle a path; bounded against a decision structure that revisits.</summary>
    public const int MaxEntries = 30;

    /// <summary>
    /// Returns the history with "came from" pushed onto it. Revisiting the slide already showing adds
    /// nothing, and neither does a slide already on top of the stack. The oldest entries fall away
    /// once there are more than <see cref="MaxEntries"/>.
    /// </summary>
    public static IReadOnlyList<string> Push(IReadOnlyList<string> history, string from, string to)
    {
        // An empty origin or a self-navigation leaves the history untouched, and the same instance
        // is returned.
        if (string.IsNullOrEmpty(from) || from == to)
        {
            return history;
        }
        var next = history.ToList();
        // No consecutive duplicates; A to B to A to B keeps the stack from growing with repeated
        // pairs.
        if (next.Count > 0 && next[^1] == from)
        {
            return next;
        }
        next.Add(from);
        if (next.Count > MaxEntries)
        {
            // Trims from the front, so the oldest entries go first and the most recent 30 are
            // kept.
            next.RemoveRange(0, next.Count - MaxEntries);
        }
        return next;
    }

    /// <summary>
    /// The slide to step back to, and the history left once we are there. Entries that can no longer
    /// be reached - no longer in the project - are passed over rather than shown as a dead end.
    /// </summary>
    public static (string? slideId, IReadOnlyList<string> history) Back(IReadOnlyList<string> history, string current, Func<string, bool> exists)
    {
        // A copy is made so the input list is never mutated.
        var next = history.ToList();
        while (next.Count > 0)
        {
            var candidate = next[^1];
            next.RemoveAt(next.Count - 1);
            // Entries equal to the current slide or no longer existing are skipped and consumed.
            if (candidate != current && exists(candidate))
            {
                return (candidate, next);
            }
        }
        // When nothing usable is found, the original history is returned, not the drained copy.
        return (null, history);
    }
}
