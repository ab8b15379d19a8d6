namespace NortaRo.Core.Commands;

using NortaRo.Core.Model;

/// <summary>The responsive container a row or column should be created in, and where it goes.</summary>
public sealed record StructureTarget(ContainerObject Parent, int Index)
{
    /// <summary>
    /// Where a new row or column belongs for the current selection. A selected row or column is the target itself, so
    /// repeated insertions build up row by row. Everything else adds to the nearest static container, right after the
    /// selection. No selection, the root itself, or a selection with no static container above it adds to the root.
    /// </summary>
    public static StructureTarget Resolve(Slide slide, Layer layer, SlideObject selection)
    {
        var root = layer.ResponsiveRoot
                   ?? throw new InvalidOperationException("Rows and columns can only be inserted on a responsive slide.");
        // An index of −1 means append to the end of the parent.
        if (selection is null || ReferenceEquals(selection, root)) return new(root, -1);

        var location = ObjectLocation.Find(slide, selection);
        // An object that cannot be located, sits on another layer, or has no parent falls back to
        // appending to the root.
        if (location is null || !ReferenceEquals(location.Layer, layer) || location.Parent is null)
            return new(root, -1);
        // A static structure container or column takes the insertion itself.
        if (selection is ContainerObject container && container.Mode == ContainerMode.Static && !container.IsGroup
            && container.Role is ContainerRole.Grid or ContainerRole.Column)
            return new(container, -1);
        // Inserting at Index + 1 places the new row or column directly after the selection among
        // its siblings.
        if (location.Parent.Mode == ContainerMode.Static) return new(location.Parent, location.Index + 1);

        // Non-static parents are climbed until a static one is found; the new item goes right
        // after the ancestor that sits inside it.
        var ancestor = location.Parent;
        while (true)
        {
            var ancestorLocation = ObjectLocation.Find(slide, ancestor);
            if (ancestorLocation is null) return new(root, -1);
            // Reaching a top-level ancestor without finding a static container appends to the
            // root.
            if (ancestorLocation.Parent is not { } parent) return new(root, -1);
            if (parent.Mode == ContainerMode.Static) return new(parent, ancestorLocation.Index + 1);
            ancestor = parent;
        }
    }
}
