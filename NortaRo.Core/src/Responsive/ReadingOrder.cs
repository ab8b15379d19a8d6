namespace NortaRo.Core.Responsive;

using NortaRo.Core.Model;

/// <summary>
/// The flow a container's children read in at one breakpoint.
///
/// Each child's resolved Order decides where it reads at a size,
/// resolved per breakpoint exactly the way widths and columns are.
///
/// Ties fall back to Children position and the sort is stable, so a size
/// with no declarations reads in Children order: divergence is something
/// a designer did, not an artefact of sorting.
/// </summary>
public static class ReadingOrder
{
    /// <summary>
    /// <paramref name="container"/>'s children in the order they read at
    /// <paramref name="bp"/>.
    /// </summary>
    public static IReadOnlyList<SlideObject> Sorted(ContainerObject container, Breakpoint bp)
    {
        var children = container.Children;
        // A copy is returned even here, so callers never hold the container's own list.
        if (children.Count < 2) return children.ToList();

        // Each child's Order is resolved at this breakpoint, so a tablet override also governs
        // mobile unless mobile declares its own.
        return children
            .Select((c, i) => (c, i, order: PropertyCascade.Resolve(c, bp).Order))
            .OrderBy(x => x.order)
            .ThenBy(x => x.i)
            .Select(x => x.c)
            .ToList();
    }

    /// <summary>The player's source order: the order children read in at mobile.</summary>
    public static IReadOnlyList<SlideObject> DomOrder(ContainerObject container)
        => Sorted(container, Breakpoint.Mobile);

    /// <summary>
    /// True when <paramref name="container"/>'s children read at
    /// <paramref name="bp"/> in a different order from the source order.
    /// </summary>
    public static bool Diverges(ContainerObject container, Breakpoint bp)
    {
        // Both lists come from the same children, so they are the same length and only their order
        // can differ.
        var dom = DomOrder(container);
        var sorted = Sorted(container, bp);
        for (var i = 0; i < dom.Count; i++)
        {
            // Compared by reference, so two equal-valued children in swapped places still count as
            // a divergence.
            if (!ReferenceEquals(dom[i], sorted[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when at any breakpoint <paramref name="container"/>'s children
    /// read in a different order from the source order.
    /// </summary>
    public static bool DivergesAnywhere(ContainerObject container)
        => container.Children.Count > 1
           && PropertyCascade.Breakpoints.Any(b => Diverges(container, b));

    /// <summary>
    /// Moves <paramref name="child"/> to index <paramref name="newIndex"/>
    /// within its flow at <paramref name="bp"/> and returns every child
    /// with its position in the resulting sequence; empty when
    /// <paramref name="child"/> is not among the children.
    /// </summary>
    public static IReadOnlyList<(SlideObject Child, int Index)> MoveTo(
        ContainerObject container, SlideObject child, int newIndex, Breakpoint bp)
    {
        var resolved = Sorted(container, bp).ToList();
        var from = resolved.IndexOf(child);
        if (from < 0) return Array.Empty<(SlideObject Child, int Index)>();

        // Removing first is what indexes from the moved child's side:
        // inserting without the removal is off by one.
        resolved.RemoveAt(from);
        // The clamp is against the shortened list, so an index past the end moves the child to
        // last and a negative one to first; e.g. four children, newIndex 9 becomes 3.
        resolved.Insert(Math.Clamp(newIndex, 0, resolved.Count), child);

        // Indexes are positions in the new sequence, ready to be written back as each child's
        // Order at this size.
        return resolved.Select((c, i) => (c, i)).ToList();
    }
}
