/*
 * Turns a TabControl's TabItems into panel sites and keeps tab visibility and selection in step
 * with the workspace layout. On load, Attach resolves the layout and controller and subscribes to
 * Changed. SyncSites then wraps each new tab whose attached PanelId the layout knows in a TabSite
 * registered with the controller; tabs added while loaded are synced through the items
 * collection's change event. RefreshState runs after each sync and layout change: it hides tabs
 * whose panels are not docked, repairs the selection, and updates the three read-only flags. While
 * the group is collapsed, a click on a tab header expands the selected panel.
 */
namespace NortaRo.App.Docking;

using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// A TabControl whose tabs are dockable panels. Tabs of panels that are not docked
/// stay in the items collection but are hidden; the group reports whether any
/// docked tab remains and whether the selected panel's slot is collapsed.
/// </summary>
public class PanelTabGroup : TabControl
{
    private static readonly DependencyPropertyKey SelectedPanelIdKey =
        DependencyProperty.RegisterReadOnly(nameof(SelectedPanelId), typeof(string), typeof(PanelTabGroup), new PropertyMetadata(null));
    private static readonly DependencyPropertyKey IsCollapsedKey =
        DependencyProperty.RegisterReadOnly(nameof(IsCollapsed), typeof(bool), typeof(PanelTabGroup), new PropertyMetadata(false));
    /// <summary>
    /// Defaults to true, so the group counts as populated until the first refresh.
    /// </summary>
    private static readonly DependencyPropertyKey HasDockedTabsKey =
        DependencyProperty.RegisterReadOnly(nameof(HasDockedTabs), typeof(bool), typeof(PanelTabGroup), new PropertyMetadata(true));

    public static readonly DependencyProperty SelectedPanelIdProperty = SelectedPanelIdKey.DependencyProperty;
    public static readonly DependencyProperty IsCollapsedProperty = IsCollapsedKey.DependencyProperty;
    public static readonly DependencyProperty HasDockedTabsProperty = HasDockedTabsKey.DependencyProperty;

    private WorkspaceLayout? _layout;
    private WorkspaceController? _controller;
    /// <summary>
    /// Keyed by tab, so each tab gets at most one site. Detach unregisters and clears every site.
    /// </summary>
    private readonly Dictionary<TabItem, TabSite> _sites = new();

    static PanelTabGroup() => DefaultStyleKeyProperty.OverrideMetadata(
        typeof(PanelTabGroup), new FrameworkPropertyMetadata(typeof(PanelTabGroup)));

    public PanelTabGroup()
    {
        Loaded += (_, _) => Attach();
        Unloaded += (_, _) => Detach();
        ((INotifyCollectionChanged)Items).CollectionChanged += (_, _) => { if (IsLoaded) SyncSites(); };
    }

    /// <summary>The panel of the selected tab; the collapse strip's name for what it
    /// will reopen. Null while no tab is selected.</summary>
    public string? SelectedPanelId => (string?)GetValue(SelectedPanelIdProperty);

    public bool IsCollapsed => (bool)GetValue(IsCollapsedProperty);
    public bool HasDockedTabs => (bool)GetValue(HasDockedTabsProperty);

    /// <summary>
    /// Hidden tabs are included. Returns null when no tab carries the id.
    /// </summary>
    public TabItem? TabOf(string panelId)
        => Items.OfType<TabItem>().FirstOrDefault(t => DockingProperties.GetPanelId(t) == panelId);

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        (SelectedItem as FrameworkElement)?.BringIntoView();
        // Kept in step here on every selection change, as well as in RefreshState.
        SetValue(SelectedPanelIdKey, SelectedItem is DependencyObject o ? DockingProperties.GetPanelId(o) : null);
    }

    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        base.OnPreviewMouseWheel(e);
        // Scrolling only applies when an earlier handler has not claimed the wheel, the strip
        // overflows and the pointer is over it.
        if (e.Handled || GetTemplateChild("PART_TabStrip") is not ScrollViewer scroll
            || scroll.ScrollableWidth <= 0 || !scroll.IsMouseOver) return;
        // A notch with Delta 120 moves the strip 60 units left, and wheeling down moves it right.
        scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - e.Delta / 2.0);
        e.Handled = true;
    }

    /// <summary>
    /// A tab header doubles as the strip's expand control: while the group is
    /// collapsed, clicking any tab reopens the selected panel, because the header
    /// belongs to the region and the selected tab is merely its label.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        if (_layout is null || !IsCollapsed || SelectedPanelId is not { } id) return;
        // The event is a preview and is not marked handled, so the tab's own click handling still
        // runs after the expand.
        if (FindTab(e.OriginalSource as DependencyObject) is not null) _layout.Expand(id);
    }

    private TabItem? FindTab(DependencyObject? source)
    {
        // Click sources can be content elements that are not Visuals, so those climb the logical
        // tree instead. The walk stops at the group, so clicks outside any tab give null.
        for (var node = source; node != null && !ReferenceEquals(node, this);
             node = node is Visual or System.Windows.Media.Media3D.Visual3D
                 ? VisualTreeHelper.GetParent(node)
                 : LogicalTreeHelper.GetParent(node))
            if (node is TabItem tab) return tab;
        return null;
    }

    private void Attach()
    {
        // Loaded is the only caller, so no IsLoaded check is needed.
        Detach();
        _layout = DockingProperties.GetLayout(this);
        if (_layout is null) return;
        _layout.Changed += OnLayoutChanged;
        // The controller is resolved before SyncSites, so new sites register with it.
        _controller = DockingProperties.GetController(this);
        SyncSites();
        RefreshState();
    }

    private void Detach()
    {
        if (_layout != null) _layout.Changed -= OnLayoutChanged;
        _layout = null;
        // Sites are unregistered from the controller they were registered with before that
        // reference is dropped.
        foreach (var site in _sites.Values) _controller?.UnregisterSite(site);
        _sites.Clear();
        _controller = null;
    }

    private void SyncSites()
    {
        if (_layout is null) return;
        foreach (var tab in Items.OfType<TabItem>())
        {
            if (_sites.ContainsKey(tab)) continue;
            var id = DockingProperties.GetPanelId(tab);
            // Tabs without a known id get no site but stay visible in RefreshState.
            if (id is null || !_layout.Knows(id)) continue;
            var site = new TabSite(tab, id);
            _sites[tab] = site;
            _controller?.RegisterSite(site);
        }
        RefreshState();
    }

    /// <summary>
    /// Only a mode change that leaves the panel docked passes its id. For example, docking a
    /// floating panel back selects its tab, and other changes pass null.
    /// </summary>
    private void OnLayoutChanged(object? sender, LayoutChangedEventArgs e)
        => RefreshState(e is { Kind: LayoutChangeKind.Mode, PanelId: { } id }
            && _layout?.ModeOf(id) == PanelMode.Docked ? id : null);

    private void RefreshState(string? selectDocked = null)
    {
        if (_layout is null) return;

        TabItem? firstDocked = null;
        foreach (var tab in Items.OfType<TabItem>())
        {
            var id = DockingProperties.GetPanelId(tab);
            // Tabs with no id or an unknown id count as docked.
            var docked = id is null || !_layout.Knows(id) || _layout.ModeOf(id) == PanelMode.Docked;
            tab.Visibility = docked ? Visibility.Visible : Visibility.Collapsed;
            if (docked && firstDocked is null) firstDocked = tab;
        }
        SetValue(HasDockedTabsKey, firstDocked is not null);

        // Precedence: a panel that was just docked wins, then a hidden selection moves to the
        // first docked tab, then an empty selection takes it. Example: with tabs A, B and C and B
        // selected, floating B hides it and selects A. If every tab is hidden, the selection stays
        // put and HasDockedTabs becomes false.
        if (selectDocked is not null && TabOf(selectDocked) is { } revealed)
            SelectedItem = revealed;
        else if (SelectedItem is TabItem { Visibility: not Visibility.Visible } && firstDocked is not null)
            SelectedItem = firstDocked;
        else if (SelectedItem is null && firstDocked is not null)
            SelectedItem = firstDocked;

        SetValue(SelectedPanelIdKey, SelectedItem is DependencyObject o ? DockingProperties.GetPanelId(o) : null);
        // Collapse comes from the selected panel's slot. It is false with no selection or an
        // unknown id.
        var slot = SelectedPanelId is { } id2 && _layout.Knows(id2)
            ? _layout.Registry.FindPanel(id2).SlotId : null;
        SetValue(IsCollapsedKey, slot != null && _layout.IsSlotCollapsed(slot));
    }

    /// <summary>
    /// Exposes a tab to the workspace controller as a panel site: the tab itself is
    /// the element, and its content is what moves between sites.
    /// </summary>
    private sealed class TabSite : IPanelSite
    {
        private readonly TabItem _tab;

        public TabSite(TabItem tab, string panelId)
        {
            _tab = tab;
            PanelId = panelId;
        }

        public string PanelId { get; }
        public FrameworkElement Element => _tab;
        /// <summary>
        /// Clears the tab's content before returning it, the same way PanelHost does.
        /// </summary>
        public object? DetachContent()
        {
            var content = _tab.Content;
            _tab.Content = null;
            return content;
        }
        public void AttachContent(object? content) => _tab.Content = content;
    }
}
