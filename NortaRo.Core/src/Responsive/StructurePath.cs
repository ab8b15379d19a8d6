using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>The question the Layers panel's structure rail and the selection bar's breadcrumb both answer:
/// how deep is this object, and what does each ancestor look like (its role's own icon).</summary>
public static class StructurePath
{
    /// <summary>The ordered chain, slide-level ancestor first (index 0) and the object itself last. A list
    /// holding only the object means it sits directly on the slide.</summary>
    public static IReadOnlyList<SlideObject> To(Slide slide, SlideObject obj)
    {
        // The object itself is placed first and ancestors are inserted before it, giving
        // slide-level first.
        var chain = new List<SlideObject> { obj };
        var current = obj;
        // The walk stops at the first parent that is missing or is not a container, so the slide
        // itself is never in the chain.
        while (ObjectLocation.Find(slide, current) is { Parent: not null } loc && loc.Parent is ContainerObject parent)
        {
            chain.Insert(0, parent);
            current = parent;
        }
        return chain;
    }

    /// <summary>The role icon key for any object in a structure chain — a plain non-structural container
    /// gets the generic container mark rather than a structure one; anything else gets none.</summary>
    public static string? IconKey(SlideObject o, SlideObject? parent)
    {
        // The parent is only used as a container; a non-container parent gives no inference, so
        // the role comes from the object alone.
        if (o is ContainerObject c) return StructureQueries.RoleOf(c, parent as ContainerObject) switch
        {
            ContainerRole.Row => "Icon.StructRow",
            ContainerRole.Column => "Icon.StructColumn",
            ContainerRole.Grid => "Icon.StructGridRole",
            _ => "Icon.Container",
        };
        return null;
    }
}
