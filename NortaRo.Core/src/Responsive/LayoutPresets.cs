using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// One-click recipes composed from containers + breakpoints.
/// Each modifies the given container in place.
/// </summary>
public static class LayoutPresets
{
    /// <summary>Stack this container's children vertically at a
    /// breakpoint (Column direction override) — a stacked two-column layout
    /// becomes one column on mobile.</summary>
    public static void StackAt(ContainerObject container, Breakpoint bp)
    {
        // At Base the container's own direction changes, so every breakpoint without its own
        // Direction override stacks too.
        if (bp == Breakpoint.Default) container.Direction = LayoutDirection.Column;
        else container.Overrides.For(bp).Direction = LayoutDirection.Column;
    }

    /// <summary>Auto-fit: switch the container to Row + Balanced wrap so its
    /// children flow into however many columns the available width allows,
    /// with the children given a shared minimum width.</summary>
    public static void AutoFitColumns(ContainerObject container, double minColumnWidth)
    {
        // These writes go to the base values, not a breakpoint override, so the recipe applies at
        // every breakpoint that doesn't override them.
        container.Direction = LayoutDirection.Row;
        container.WrapMode = WrapMode.Balanced;
        // Each child gets the same floor, so columns stay equal in minimum width; for example 240
        // across a 600-wide container leaves room for two.
        foreach (var c in container.Children) c.MinWidth = minColumnWidth;
    }
}
