/*
 * Wires one window's docking system together and exposes its parts. Create builds a layout from
 * the default panel registry, then persistence, the DPI-aware work-area provider and controller,
 * and binds the given Grids to the layout. It publishes layout and controller on the owner window
 * so descendant elements can find them. The menu and toggle builders bind UI checked state to
 * panel visibility through PanelVisibilityItem. The owner's Closing event flushes persistence.
 */
using NortaRo.App.Services;
using System.Windows; using System.Windows.Automation; using System.Windows.Controls; using System.Windows.Data;
using System.Windows.Input; using System.Windows.Media;
namespace NortaRo.App.Docking;

/// <summary>Owns the docking layout, geometry provider, controller, grid binder and persistence for a
/// window and its Grids.</summary>
public sealed class MainWorkspace : IDisposable
{
    private readonly Window _owner;
    private MainWorkspace(Window owner, WorkspaceLayout layout, WorkspaceController controller,
        WorkspaceGridBinder binder, WorkspacePersistence persistence)
    {
        _owner = owner;
        Layout = layout; Controller = controller; Binder = binder; Persistence = persistence;
        // Flushing on Closing writes pending layout state while the window still exists, before
        // Dispose runs.
        owner.Closing += (_, _) => persistence.Flush();
    }

    public WorkspaceLayout Layout { get; }
    public WorkspaceController Controller { get; }
    public WorkspaceGridBinder Binder { get; }
    public WorkspacePersistence Persistence { get; }

    public static MainWorkspace Create(Window owner, SettingsService settings, params Grid[] grids)
    {
        var layout = new WorkspaceLayout(StandardPanels.CreateDefault());
        var persistence = new WorkspacePersistence(layout, settings);
        // The delegate reads the owner's DPI each time the provider calls it, so a later DPI
        // change is picked up instead of a value fixed at creation.
        var provider = new NativeWorkAreaProvider(() => NativeWorkAreaProvider.ScaleForDpi(
            VisualTreeHelper.GetDpi(owner).PixelsPerInchX));
        var controller = new WorkspaceController(owner, layout, provider);
        // Both properties inherit, so any element under the owner, such as header bars, resolves
        // the same layout and controller without passing them down.
        DockingProperties.SetLayout(owner, layout);
        DockingProperties.SetController(owner, controller);
        var binder = WorkspaceGridBinder.Attach(layout, grids);
        return new MainWorkspace(owner, layout, controller, binder, persistence);
    }

    /// <summary>Panes toggle menu bound to the registered panes with their IconKeys from the owner's theme,
    /// plus Reset Layout below a separator.</summary>
    public void BuildPanelsMenu(Fluent.DropDownButton button)
    {
        var vm = new PanelsMenuViewModel(Layout);
        foreach (var item in vm.Items)
        {
            var menuItem = new Fluent.MenuItem { Header = item.Title, IsCheckable = true };
            if (_owner.TryFindResource(item.IconKey) is ImageSource icon) menuItem.Icon = icon;
            // TwoWay makes ticking a menu item write IsVisible back to the item, not only reflect
            // it.
            menuItem.SetBinding(Fluent.MenuItem.IsCheckedProperty,
                new Binding(nameof(PanelVisibilityItem.IsVisible)) { Source = item, Mode = BindingMode.TwoWay });
            button.Items.Add(menuItem);
        }
        button.Items.Add(new Separator());
        var reset = new Fluent.MenuItem { Header = "Reset Layout", Command = vm.ResetLayoutCommand };
        if (_owner.TryFindResource("Icon.ResetLayout") is ImageSource resetIcon) reset.Icon = resetIcon;
        button.Items.Add(reset);
    }

    /// <summary>Binds a view toggle's checked state to a panel's IsVisible.</summary>
    public void BindPanelToggle(System.Windows.Controls.Primitives.ToggleButton toggle, string panelId)
    {
        // An unknown panel id leaves the toggle unbound and unchecked rather than throwing.
        var descriptor = Layout.Registry.Panels.FirstOrDefault(p => p.Id == panelId);
        if (descriptor is null) return;
        var item = new PanelVisibilityItem(Layout, descriptor);
        // The item is refreshed on every layout change so the toggle follows visibility changes
        // made elsewhere, such as from the panels menu or a floating window.
        Layout.Changed += (_, _) => item.Refresh();
        toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            new Binding(nameof(PanelVisibilityItem.IsVisible)) { Source = item, Mode = BindingMode.TwoWay });
    }

    /// <summary>
    /// Persistence is disposed first, before the binder and controller it depends on are torn down.
    /// </summary>
    public void Dispose() { Persistence.Dispose(); Binder.Dispose(); Controller.Dispose(); }
}
