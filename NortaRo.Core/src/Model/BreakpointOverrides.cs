namespace NortaRo.Core.Model;

/// <summary>
/// Per-slide overrides keyed by breakpoint. Desktop is the base (stored on the object itself);
/// these are the Tablet and Mobile layers. Each layer is a sparse subset — fields a layer leaves
/// null fall through to the inherited value.
/// </summary>
public sealed class BreakpointOverrides
{
    /// <summary>
    /// Both layers always exist, empty by default, so callers need no null checks.
    /// </summary>
    public PropOverrides Tablet { get; set; } = new();
    public PropOverrides Mobile { get; set; } = new();

    /// <summary>The layer for a non-desktop breakpoint.</summary>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Desktop has no layer of its own — its values live on the object itself.
    /// </exception>
    public PropOverrides For(Breakpoint breakpoint) => breakpoint switch
    {
        Breakpoint.Tablet   => Tablet,
        Breakpoint.Mobile   => Mobile,
        _ => throw new System.ArgumentOutOfRangeException(nameof(breakpoint), "Desktop values are stored on the object itself."),
    };

    /// <summary>
    /// Each layer is cloned on its own so edits to the copy do not reach the original.
    /// </summary>
    public BreakpointOverrides Clone() => new()
    {
        Tablet = Tablet.Clone(),
        Mobile = Mobile.Clone(),
    };
}
