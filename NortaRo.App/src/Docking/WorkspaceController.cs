using System.Windows;

namespace NortaRo.App.Docking;

/// <summary>
/// Carries out the layout on screen: a floating panel's content leaves its site in the window
/// for a <see cref="FloatingPanelWindow"/>, and comes back when the panel is docked or hidden.
/// While inactive (before the window loads, and on the start screen) no floating window shows.
/// </summary>
public sealed class WorkspaceController : IDisposable
{
    private readonly Window _owner;
    private readonly NativeWorkAreaProvider _workAreas;
    private readonly Dictionary<string, IPanelSite> _sites = [];
    private readonly Dictionary<string, FloatingPanelWindow> _windows = [];
    private bool _active;
    private int _cascade;
    private bool _disposed;

    public WorkspaceController(Window owner, WorkspaceLayout layout, NativeWorkAreaProvider workAreas)
    {
        _owner = owner;
        Layout = layout;
        _workAreas = workAreas;
        layout.Changed += OnLayoutChanged;
    }

    public WorkspaceLayout Layout { get; }

    /// <summary>Whether floating panels show in their windows.</summary>
    public bool IsActive
    {
        get => _active;
        set
        {
            if (_active == value) return;
            _active = value;
            Sync();
        }
    }

    public void RegisterSite(IPanelSite site)
    {
        _sites[site.PanelId] = site;
        Sync();
    }

    public void UnregisterSite(IPanelSite site)
    {
        if (_sites.TryGetValue(site.PanelId, out var known) && ReferenceEquals(known, site))
        {
            _sites.Remove(site.PanelId);
        }
    }

    /// <summary>The floating window of a panel, or null while it is not floating.</summary>
    public FloatingPanelWindow? WindowOf(string panelId) => _windows.GetValueOrDefault(panelId);

    /// <summary>Brings a panel into view: shows it when hidden, expands its slot when collapsed,
    /// and activates its window when it floats.</summary>
    public void Reveal(string panelId)
    {
        if (!Layout.Knows(panelId)) return;
        switch (Layout.ModeOf(panelId))
        {
            case PanelMode.Hidden:
                Layout.Show(panelId);
                break;
            case PanelMode.Docked when Layout.IsCollapsed(panelId):
                Layout.Expand(panelId);
                break;
        }
        if (WindowOf(panelId) is { } window) window.Activate();
        else if (_sites.TryGetValue(panelId, out var site)) site.Element.BringIntoView();
    }

    public void Dispose()
    {
        _disposed = true;
        Layout.Changed -= OnLayoutChanged;
        foreach (var id in _windows.Keys.ToList()) CloseWindow(id);
    }

    private void OnLayoutChanged(object? sender, LayoutChangedEventArgs e)
    {
        if (e.Kind is LayoutChangeKind.Mode or LayoutChangeKind.Reset) Sync();
    }

    /// <summary>Opens a window for every floating panel with a site, and closes the others.</summary>
    private void Sync()
    {
        foreach (var descriptor in Layout.Registry.Panels)
        {
            var floats = _active && Layout.ModeOf(descriptor.Id) == PanelMode.Floating && _sites.ContainsKey(descriptor.Id);
            if (floats && !_windows.ContainsKey(descriptor.Id)) OpenWindow(descriptor);
            else if (!floats && _windows.ContainsKey(descriptor.Id)) CloseWindow(descriptor.Id);
        }
    }

    private void OpenWindow(PanelDescriptor descriptor)
    {
        var site = _sites[descriptor.Id];
        var window = new FloatingPanelWindow(descriptor, Layout, site.Element, site.DetachContent()) { Owner = _owner };
        var areas = _workAreas.WorkAreas();
        var bounds = Layout.GetPanel(descriptor.Id).FloatBounds is { IsValid: true } stored
            ? ScreenClamp.Clamp(stored, areas)
            : ScreenClamp.Place(340, 480, new PanelBounds(_owner.Left, _owner.Top, _owner.ActualWidth, _owner.ActualHeight), _cascade++, areas);
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = bounds.Left; window.Top = bounds.Top; window.Width = bounds.Width; window.Height = bounds.Height;
        window.LocationChanged += (_, _) => Remember(window);
        window.SizeChanged += (_, _) => Remember(window);
        // A window the user closes hides its panel; one closed here has handed its content back
        // already. The hide waits a turn so that owned windows closing with the main window
        // (which disposes this controller) leave the saved layout alone.
        window.Closed += (_, _) =>
        {
            if (window.IsClosedByController) return;
            _windows.Remove(descriptor.Id);
            if (_sites.TryGetValue(descriptor.Id, out var home)) home.AttachContent(window.TakeContent());
            _owner.Dispatcher.BeginInvoke(() => { if (!_disposed) Layout.Hide(descriptor.Id); });
        };
        _windows[descriptor.Id] = window;
        window.Show();
    }

    private void Remember(FloatingPanelWindow window)
    {
        if (window.CurrentBounds is { IsValid: true } bounds) Layout.SetFloatBounds(window.Descriptor.Id, bounds);
    }

    private void CloseWindow(string panelId)
    {
        var window = _windows[panelId];
        _windows.Remove(panelId);
        window.IsClosedByController = true;
        var content = window.TakeContent();
        if (_sites.TryGetValue(panelId, out var site)) site.AttachContent(content);
        window.Close();
    }
}
