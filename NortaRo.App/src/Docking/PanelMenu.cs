namespace NortaRo.App.Docking;

using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// One entry in the panel context menu, kept as plain data so the menu's shape can
/// be computed and tested without instantiating WPF MenuItems.
/// </summary>
public sealed record PanelMenuEntry(string Header, string? IconKey, ICommand? Command, bool IsSeparator = false)
{
    /// <summary>
    /// One shared instance serves all menus. Its empty header is never shown.
    /// </summary>
    public static PanelMenuEntry Separator { get; } = new("", null, null, IsSeparator: true);

    /// <summary>
    /// Separators and entries with no command count as enabled, so only a command's CanExecute can
    /// grey out an entry.
    /// </summary>
    public bool IsEnabled => IsSeparator || (Command?.CanExecute(null) ?? true);
}

/// <summary>
/// The menu shared by a grid tab, a strip chevron, and a float window: three verbs
/// plus a reset. Collapse/Expand is only available while the panel is docked;
/// Float/Dock toggles between the docked and floating states.
/// </summary>
public static class PanelMenu
{
    /// <summary>The Collapse/Expand toggle's caption, so its two states name one
    /// place. These read as the transition on offer rather than the panel's
    /// current appearance.</summary>
    public const string CollapseText = "Collapse";
    public const string ExpandText = "Expand";

    /// <summary>The Float toggle when the panel is docked, and the label it becomes
    /// once it floats — the counterpart of <see cref="CollapseText"/>, named once so
    /// the two always agree.</summary>
    public const string FloatText = "Float";
    public const string DockText = "Dock";

    public const string HideText = "Hide";
    public const string ResetText = "Reset Layout";

    /// <summary>
    /// Mode and collapse state are read once, so the headers and the CanExecute check describe the
    /// layout as it was when the menu was built. Build a new menu after each change.
    /// </summary>
    public static IReadOnlyList<PanelMenuEntry> Build(WorkspaceLayout layout, string panelId)
    {
        var mode = layout.ModeOf(panelId);
        var collapsed = layout.IsCollapsed(panelId);
        return
        [
            new PanelMenuEntry(collapsed ? ExpandText : CollapseText,
                collapsed ? "Icon.ExpandPanel" : "Icon.CollapsePanel",
                new RelayCommand(() => layout.ToggleCollapse(panelId), () => mode == PanelMode.Docked)),
            new PanelMenuEntry(mode == PanelMode.Floating ? DockText : FloatText,
                mode == PanelMode.Floating ? "Icon.DockPanel" : "Icon.FloatPanel",
                new RelayCommand(() => layout.ToggleFloat(panelId))),
            new PanelMenuEntry(HideText, "Icon.HidePanel",
                new RelayCommand(() => layout.Hide(panelId))),
            PanelMenuEntry.Separator,
            new PanelMenuEntry(ResetText, "Icon.ResetLayout", new RelayCommand(layout.Reset)),
        ];
    }
}
