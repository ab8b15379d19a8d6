using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>How a wide row becomes narrower ones. A row and its columns are ordinary containers, so a
/// structure that stacks does so through overrides at exactly two widths — Tablet and Mobile — while the
/// base stays the row the desktop gets.</summary>
public static class StackModes
{
    public static string Label(StackMode m) => m switch
    {
        StackMode.Mobile => "Mobile",
        StackMode.TabletAndMobile => "Tablet & Mobile",
        StackMode.TabletTwoUp => "Tablet 2-up",
        _ => "Never"
    };

    /// <summary>
    /// Any role other than Grid or Row has no rows, so stacking operations on it do nothing.
    /// </summary>
    public static IEnumerable<ContainerObject> RowsOf(ContainerObject c) => c.Role switch
    {
        ContainerRole.Grid => c.Children.OfType<ContainerObject>().Where(r => r.Role == ContainerRole.Row),
        ContainerRole.Row => (new ContainerObject[] { c }),
        _ => Array.Empty<ContainerObject>()
    };

    /// <summary>Every override a mode carries on <paramref name="row"/> and its non-fixed columns. <c>null</c> =
    /// clear. Only Direction, WrapMode and MinWidth; padding and gaps stay the base's.</summary>
    public static IEnumerable<(SlideObject Target, Breakpoint Bp, string Prop, object? Value)> Plan(ContainerObject row, StackMode mode)
    {
        // Every entry is written for every mode, with null where the mode does not use it, so
        // switching modes clears what the old mode set.
        yield return (row, Breakpoint.Tablet, nameof(ContainerObject.Direction),
            mode == StackMode.TabletAndMobile ? LayoutDirection.Column : null);
        yield return (row, Breakpoint.Mobile, nameof(ContainerObject.Direction),
            mode is StackMode.Mobile or StackMode.TabletTwoUp ? LayoutDirection.Column : null);
        yield return (row, Breakpoint.Tablet, nameof(ContainerObject.WrapMode),
            mode == StackMode.TabletTwoUp ? WrapMode.Balanced : null);
        yield return (row, Breakpoint.Mobile, nameof(ContainerObject.WrapMode),
            mode == StackMode.TabletTwoUp ? WrapMode.NoWrap : null);
        // Fixed columns are skipped: their width comes from the fixed value, not a minimum.
        foreach (var col in row.Children.OfType<ContainerObject>().Where(c => c.WidthMode != SizeMode.Fixed))
        {
            yield return (col, Breakpoint.Tablet, nameof(ContainerObject.MinWidth),
                mode == StackMode.TabletTwoUp ? StructureBuilder.TwoUpMinWidth : null);
            // Zero rather than null, so the mobile value explicitly replaces the tablet minimum of
            // 320 instead of cascading from it.
            yield return (col, Breakpoint.Mobile, nameof(ContainerObject.MinWidth), mode == StackMode.TabletTwoUp ? 0d : null);   // touch never wants the tablet minimum
        }
    }

    /// <summary>Writes every override of the plan straight onto the row and its columns.</summary>
    public static void ApplyDirect(ContainerObject row, StackMode mode)
    {
        foreach (var (target, bp, prop, value) in Plan(row, mode))
            OverridableProperties.Get(prop).SetOverride(target.Overrides.For(bp), value);
    }

    /// <summary>The mode a row's overrides express (the dialog's pre-selection and what the menu's checkmark
    /// follows).</summary>
    public static StackMode Detect(ContainerObject row)
    {
        var tablet = row.Overrides.Tablet;
        var mobile = row.Overrides.Mobile;
        // Order matters: TabletTwoUp also stacks on mobile, so it is tested before plain Mobile; a
        // tablet column direction wins over both.
        if (tablet.Direction == LayoutDirection.Column) return StackMode.TabletAndMobile;
        if (tablet.WrapMode == WrapMode.Balanced && mobile.Direction == LayoutDirection.Column) return StackMode.TabletTwoUp;
        if (mobile.Direction == LayoutDirection.Column) return StackMode.Mobile;
        return StackMode.Never;
    }
}
