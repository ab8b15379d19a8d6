namespace NortaRo.Core.Media.Recording;

/// <summary>
/// What the producer hands back to the editor, re-arranged for a learner again.
///
/// Merging, deleting, and re-ordering pictures is a decision only the learner can
/// make — nothing automatic gets any of them right — and none of it touches the
/// video.
///
/// Every method returns a new collection rather than mutating the editor's. The
/// editor decides what commits and what equality means, so the result goes through
/// <see cref="StepDraft"/>'s record equality instead of this file's.
/// </summary>
public static class StepEdits
{
    /// <summary>
    /// Moves the step at <paramref name="index"/> by <paramref name="delta"/>, clamped
    /// to the list: the step is removed and inserted at its new place, so with a delta
    /// of one it trades places with its neighbour and nothing else moves — which is the
    /// whole of what a move-up/down button is for.
    /// </summary>
    public static IReadOnlyList<StepDraft> Move(IReadOnlyList<StepDraft> steps, int index, int delta)
    {
        if (index < 0 || index >= steps.Count)
        {
            return steps;
        }

        // A delta past either end stops at the first or last place; a step already there returns
        // the same list instance.
        var at = Math.Clamp(index + delta, 0, steps.Count - 1);
        if (at == index)
        {
            return steps;
        }

        // The copy leaves the caller's list untouched; removing first and then inserting at the
        // clamped index gives the right final position both when moving up and when moving down.
        var moved = steps.ToList();
        var step = moved[index];
        moved.RemoveAt(index);
        moved.Insert(at, step);
        return moved;
    }

    /// <summary>
    /// Returning <paramref name="steps"/> unchanged for an
    /// out-of-range index is deliberate: the caller's buttons can be clicked again
    /// before the panel has caught up with an edit, and an operation that throws
    /// there reports a crash on a control that was never really active.
    /// </summary>
    public static IReadOnlyList<StepDraft> Delete(IReadOnlyList<StepDraft> steps, int index)
        => index < 0 || index >= steps.Count ? steps : steps.Where((_, i) => i != index).ToList();

    /// <summary>
    /// The merged step keeps the earlier step's picture and point, the two captions
    /// joined, and the earlier step's typed text or else the later one's.
    /// </summary>
    public static IReadOnlyList<StepDraft> MergeWithNext(IReadOnlyList<StepDraft> steps, int index)
        => index < 0 || index + 1 >= steps.Count
            ? steps
            : steps.Select((s, i) => i == index
                   ? s with
                   {
                       Caption = JoinCaptions(s.Caption, steps[index + 1].Caption),
                       TypedText = s.TypedText ?? steps[index + 1].TypedText,
                   }
                   : s).Where((_, i) => i != index + 1).ToList();

    /// <remarks>
    /// The caption is trimmed. <c>null</c> or blank — clearing the field — falls back
    /// to «Click here»; an empty heading would put narration on a take that then says
    /// nothing at all.
    /// </remarks>
    public static IReadOnlyList<StepDraft> SetCaption(IReadOnlyList<StepDraft> steps, int index, string? caption)
        => index < 0 || index >= steps.Count
            ? steps
            : steps.Select((s, i) => i == index
                ? s with { Caption = string.IsNullOrWhiteSpace(caption) ? "Click here" : caption.Trim() }
                : s).ToList();

    /// <summary>
    /// "Confirm Sales" and "Enter the order" become "Confirm Sales, then enter the
    /// order". The second caption's leading capital is lowered unless its second
    /// character is a capital too, so an acronym keeps its case.
    /// </summary>
    public static string JoinCaptions(string first, string second)
    {
        // Only the first caption loses its trailing full stops, so joined text has no ". then";
        // the second keeps its own ending.
        first = first.Trim().TrimEnd('.');
        second = second.Trim();
        if (second.Length == 0)
        {
            return first;
        }

        if (first.Length == 0)
        {
            return second;
        }

        // Example: "URL" stays "URL", "Enter" becomes "enter"; a single-character caption is left
        // as it is.
        var continued = second.Length > 1 && char.IsUpper(second[0]) && !char.IsUpper(second[1])
            ? char.ToLowerInvariant(second[0]) + second[1..]
            : second;
        return first + ", then " + continued;
    }
}
