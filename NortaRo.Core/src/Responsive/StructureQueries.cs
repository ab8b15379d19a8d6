using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>Read-only questions the editing surfaces ask about rows, columns and grids. A container's role is
/// its stored <see cref="ContainerObject.Role"/> when set, otherwise inferred from its parent's shape.</summary>
public static class StructureQueries
{
    /// <summary>The most columns a row may hold.</summary>
    public const int MaxColumns = 12;

    /// <summary>The structural role of <paramref name="c"/> within its parent — explicit first, else
    /// inferred. Only the shapes the controls wrote are inferred; a static box or a group is left alone.</summary>
    public static ContainerRole RoleOf(ContainerObject c, ContainerObject? parent)
    {
        // An explicit role always wins, even over a parent that would infer another.
        if (c.Role != ContainerRole.None) return c.Role;
        // A column is inferred only inside a flowing horizontal parent that itself has a role and
        // holds more than one child, all of them containers.
        if (c.Mode != ContainerMode.Static && !c.IsGroup && parent is { Mode: ContainerMode.Flow, Direction: LayoutDirection.Row }
            && parent.Children.Count > 1
            && parent.Children.All(k => k is ContainerObject)
            && parent.Role != ContainerRole.None)
            return ContainerRole.Column;
        return ContainerRole.None;
    }

    public static bool IsRow(SlideObject o) => o is ContainerObject { Role: ContainerRole.Row };
    public static bool IsColumn(SlideObject o) => o is ContainerObject { Role: ContainerRole.Column };

    /// <summary>The row's per-column weights, in document (= reading) order — the divider's and the dialog's
    /// one source. A Fill column counts its grow, at least 1; everything else is 0.</summary>
    public static double[] Weights(ContainerObject row, Breakpoint bp) =>
        row.Children.Select(ch =>
        {
            // Weights come from the resolved cascade for the breakpoint, so tablet or mobile
            // overrides change them.
            var p = PropertyCascade.Resolve(ch, bp);
            // Grow below 1 is read as 1, so a Fill column never weighs less than a full share.
            return p.WidthMode != SizeMode.Fill ? 0 : Math.Max(p.Grow, 1);
        }).ToArray();

    /// <summary>The Layers/Problems label.</summary>
    public static string Label(ContainerObject c, ContainerObject? parent) => RoleOf(c, parent) switch
    {
        ContainerRole.Row => $"Row ({c.Children.Count} column{(c.Children.Count == 1 ? "" : "s")})",
        ContainerRole.Column => "Column",
        ContainerRole.Grid => $"Grid ({c.Children.Count} row{(c.Children.Count == 1 ? "" : "s")})",
        _ => "Container"
    };
}
