using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// When a layout-bound object has a property edited
/// directly (inspector, ribbon — anything outside the applier's reconcile),
/// mark it a local override so the next <see cref="LayoutApplier"/> pass
/// doesn't silently overwrite the user's deliberate change with the
/// layout's value. Meant to be called from the edit path that owns
/// property writes, not wired into every model setter.
/// </summary>
public static class OverrideTracker
{
    /// <summary>Marks the property local if the object is bound to a layout
    /// (placeholder or style) and the property is one the layout governs.
    /// Returns true if anything was marked.</summary>
    public static bool Track(SlideObject o, string propertyName)
    {
        // Writes made during the applier's own sync are layout values, not user edits, and must
        // not be marked local.
        if (propertyName is null || LayoutApplier.Syncing) return false;
        if (!o.PlaceholderIdx.HasValue && o.ShapeStyleId == null) return false;
        if (OverridableProperties.TryGet(propertyName) == null) return false;
        // Already marked, so nothing changes and false tells the caller no new mark was added.
        if (o.OverriddenProps?.Contains(propertyName) == true) return false;
        LayoutApplier.MarkLocal(o, propertyName);
        return true;
    }
}
