using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

/// <summary>
/// Where an object physically lives: which slide, which layer, and which collection
/// of siblings holds it.
/// </summary>
public sealed record ObjectLocation(Slide Slide, Layer Layer, ContainerObject? Parent, ObservableCollection<SlideObject> Owner, int Index)
{
    /// <summary>Locates an object anywhere on a slide, including inside groups and on layers.</summary>
    public static ObjectLocation? Find(Slide slide, SlideObject obj)
    {
        // Layers are searched in the order AllLayers yields them, and the first match wins; an
        // object reachable from two layers reports only the first.
        foreach (var layer in slide.AllLayers())
        {
            var found = Search(slide, layer, null, layer.Objects, obj);
            if (found is not null) return found;
        }
        return null;
    }

    /// <summary>
    /// Depth-first search: a container is checked itself before its children, and Parent is the
    /// container whose Children list holds the target, or null at layer level.
    /// </summary>
    private static ObjectLocation? Search(Slide slide, Layer layer, ContainerObject? parent, ObservableCollection<SlideObject> list, SlideObject target)
    {
        for (var i = 0; i < list.Count; i++)
        {
            // Reference identity, not Equals, so two equal-looking objects are never confused;
            // Owner and Index together let callers remove or reinsert at the same spot.
            if (ReferenceEquals(list[i], target)) return new ObjectLocation(slide, layer, parent, list, i);
            if (list[i] is ContainerObject child)
            {
                var nested = Search(slide, layer, child, child.Children, target);
                if (nested is not null) return nested;
            }
        }
        return null;
    }
}
