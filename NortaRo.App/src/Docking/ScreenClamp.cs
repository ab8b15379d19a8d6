namespace NortaRo.App.Docking;

/// <summary>
/// Keeps floated windows on screens that still exist: restored bounds are
/// intersected with the live working areas, and a window left with no overlap at
/// all is re-homed onto the area it sat closest to.
/// </summary>
public static class ScreenClamp
{
    public const double MinWidth = 160;
    public const double MinHeight = 100;

    public static PanelBounds Clamp(PanelBounds bounds, IReadOnlyList<PanelBounds> workAreas)
    {
        // With no screens or invalid bounds, the bounds come back unchanged.
        if (workAreas.Count == 0 || !bounds.IsValid) return bounds;

        var area = PickArea(bounds, workAreas);
        // Size is capped at the area but never below the minimum. A 120-wide area still allows
        // 160, so the window can overhang.
        var width = Math.Min(bounds.Width, Math.Max(area.Width, MinWidth));
        var height = Math.Min(bounds.Height, Math.Max(area.Height, MinHeight));
        // Max keeps the clamp range valid when the window is wider than the area. The window is
        // then pinned to the area's left edge.
        var left = Math.Clamp(bounds.Left, area.Left, Math.Max(area.Left, area.Right - width));
        var top = Math.Clamp(bounds.Top, area.Top, Math.Max(area.Top, area.Bottom - height));
        return new PanelBounds(left, top, width, height);
    }

    /// <summary>A centred-on-owner placement for a floating panel, given the size
    /// the window actually measured and a counter that staggers successive floats.</summary>
    public static PanelBounds Place(
        double width,
        double height,
        PanelBounds owner,
        int cascade,
        IReadOnlyList<PanelBounds> workAreas)
    {
        const double step = 28;
        // Each cascade step shifts the window 28 units right and down. For example, cascade 2 adds
        // 56 before the clamp.
        var left = owner.Left + ((owner.Width - width) / 2) + (cascade * step);
        var top = owner.Top + ((owner.Height - height) / 2) + (cascade * step);
        return Clamp(new PanelBounds(left, top, width, height), workAreas);
    }

    private static PanelBounds PickArea(PanelBounds bounds, IReadOnlyList<PanelBounds> areas)
    {
        var bestIndex = 0;
        // Starting at -1 means the first area is picked even with zero overlap, and the loop keeps
        // the first of any tie.
        var bestOverlap = -1.0;
        for (var i = 0; i < areas.Count; i++)
        {
            var overlap = bounds.IntersectionArea(areas[i]);
            if (overlap > bestOverlap)
            {
                bestIndex = i;
                bestOverlap = overlap;
            }
        }
        // Only a real overlap counts. With none at all, the area whose centre is nearest the
        // window's centre is picked, by squared distance.
        if (bestOverlap > 0) return areas[bestIndex];

        var cx = bounds.Left + (bounds.Width / 2);
        var cy = bounds.Top + (bounds.Height / 2);
        return areas.MinBy(a =>
        {
            var dx = (a.Left + (a.Width / 2)) - cx;
            var dy = (a.Top + (a.Height / 2)) - cy;
            return (dx * dx) + (dy * dy);
        });
    }
}
