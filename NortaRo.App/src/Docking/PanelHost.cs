/*
 * Wraps one dockable panel's content and mirrors the panel's state from the workspace layout into
 * read-only properties the template binds to. Attach runs when the host is loaded and PanelId is
 * set; both the PanelId change callback and the Loaded handler call it. It resolves the layout,
 * fills in a missing title and icon from the registry, subscribes to layout changes, and registers
 * the host as a panel site with the controller. Detach undoes the subscription and the
 * registration. Through the IPanelSite members the controller can take this host's Content away or
 * hand content back.
 */
namespace NortaRo.App.Docking;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// The visual wrapper every dockable panel lives inside. It tracks whether its panel
/// is docked, collapsed, or collapsed into a vertical strip on a left or right
/// region. Everything is data-bound, so one panel control serves every context
/// without being rebuilt.
/// </summary>
public class PanelHost : ContentControl, IPanelSite
{
    /// <summary>
    /// Changing the id re-runs Attach, so the host rebinds to the new panel. Attach ignores values
    /// set before load, and Loaded picks them up later.
    /// </summary>
    public static readonly DependencyProperty PanelIdProperty = DependencyProperty.Register(
        nameof(PanelId), typeof(string), typeof(PanelHost),
        new PropertyMetadata(null, (d, _) => ((PanelHost)d).Attach()));
    /// <summary>
    /// An empty title counts as unset, and Attach replaces it with the registry title.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(PanelHost), new PropertyMetadata(""));

    /// <summary>
    /// The panel's glyph. When not set explicitly it is bound as a resource reference
    /// to the panel's icon key, so it resolves through the resource scope the host
    /// lives in.
    /// </summary>
    public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
        nameof(IconSource), typeof(ImageSource), typeof(PanelHost));

    /// <summary>
    /// Only RefreshState writes these keys. IsDocked starts true, so an unattached host renders as
    /// docked.
    /// </summary>
    private static readonly DependencyPropertyKey IsDockedKey =
        DependencyProperty.RegisterReadOnly(nameof(IsDocked), typeof(bool), typeof(PanelHost), new PropertyMetadata(true));
    private static readonly DependencyPropertyKey IsCollapsedKey =
        DependencyProperty.RegisterReadOnly(nameof(IsCollapsed), typeof(bool), typeof(PanelHost), new PropertyMetadata(false));
    private static readonly DependencyPropertyKey IsVerticalStripKey =
        DependencyProperty.RegisterReadOnly(nameof(IsVerticalStrip), typeof(bool), typeof(PanelHost), new PropertyMetadata(false));

    public static readonly DependencyProperty IsDockedProperty = IsDockedKey.DependencyProperty;
    public static readonly DependencyProperty IsCollapsedProperty = IsCollapsedKey.DependencyProperty;
    public static readonly DependencyProperty IsVerticalStripProperty = IsVerticalStripKey.DependencyProperty;

    /// <summary>
    /// Set by Attach and cleared by Detach. An unknown id leaves it set but unsubscribed.
    /// </summary>
    private WorkspaceLayout? _layout;
    private WorkspaceController? _controller;
    /// <summary>
    /// The template's chevron button. It is swapped whenever the template is reapplied.
    /// </summary>
    private Button? _stripMenu;

    static PanelHost()
        => DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelHost), new FrameworkPropertyMetadata(typeof(PanelHost)));

    public PanelHost()
    {
        // The command reads PanelId when it executes. It does nothing without an id or an attached
        // layout.
        ExpandCommand = new RelayCommand(() => { if (PanelId is { } id) _layout?.Expand(id); });
        FloatCommand = new RelayCommand(() => { if (PanelId is { } id) _layout?.Float(id); });
        // Without the Unloaded detach, the layout's Changed event would keep referencing a host
        // that has left the tree.
        Loaded += (_, _) => Attach();
        Unloaded += (_, _) => Detach();
    }

    public string? PanelId
    {
        get => (string?)GetValue(PanelIdProperty);
        set => SetValue(PanelIdProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ImageSource? IconSource
    {
        get => (ImageSource?)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    public bool IsDocked => (bool)GetValue(IsDockedProperty);
    public bool IsCollapsed => (bool)GetValue(IsCollapsedProperty);
    public bool IsVerticalStrip => (bool)GetValue(IsVerticalStripProperty);

    public ICommand ExpandCommand { get; }
    public ICommand FloatCommand { get; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Unhooking the previous part first stops a reapplied template from leaving duplicate
        // Click handlers.
        if (_stripMenu != null)
            _stripMenu.Click -= OnStripMenuClick;
        _stripMenu = GetTemplateChild("PART_StripMenu") as Button;
        if (_stripMenu != null)
            _stripMenu.Click += OnStripMenuClick;
    }

    /// <summary>
    /// The strip's chevron is the one menu a collapsed panel exposes, so it opens
    /// the panel's context menu, from which Expand brings the panel back out.
    /// </summary>
    private void OnStripMenuClick(object sender, RoutedEventArgs e)
    {
        if (_layout is null || PanelId is not { } id || _stripMenu is null) return;
        // If Create yields null, no menu opens.
        if (PanelContextMenu.Create(this, _layout, id) is { } menu)
            PanelContextMenu.Open(_stripMenu, menu);
    }

    /// <summary>
    /// The public PanelId may be null, but the controller's view of it throws instead.
    /// </summary>
    string IPanelSite.PanelId
        => PanelId ?? throw new InvalidOperationException("PanelHost.PanelId is not set.");

    FrameworkElement IPanelSite.Element => this;

    object? IPanelSite.DetachContent()
    {
        var content = Content;
        // Clearing before returning frees the content, so another site can take it as its own
        // content.
        Content = null;
        return content;
    }

    void IPanelSite.AttachContent(object? content) => Content = content;

    private void Attach()
    {
        if (!IsLoaded || PanelId is not { } id) return;
        // Detaching first keeps repeated calls from the PanelId callback and Loaded from
        // subscribing or registering twice.
        Detach();

        _layout = DockingProperties.GetLayout(this);
        // For an id the layout does not know, the host keeps its default flags and never
        // registers.
        if (_layout is null || !_layout.Knows(id)) return;

        var panel = _layout.Registry.FindPanel(id);
        // SetCurrentValue fills the title without discarding a binding on Title.
        if (string.IsNullOrEmpty(Title))
            SetCurrentValue(TitleProperty, panel.Title);
        if (IconSource is null)
            SetResourceReference(IconSourceProperty, panel.IconKey);

        _layout.Changed += OnLayoutChanged;
        // Changed only reports later changes, so the current state is read once here.
        RefreshState();

        _controller = DockingProperties.GetController(this);
        _controller?.RegisterSite(this);
    }

    private void Detach()
    {
        if (_layout is not null) _layout.Changed -= OnLayoutChanged;
        _layout = null;
        _controller?.UnregisterSite(this);
        _controller = null;
    }

    private void OnLayoutChanged(object? sender, LayoutChangedEventArgs e) => RefreshState();

    private void RefreshState()
    {
        if (_layout is null || PanelId is not { } id) return;
        var mode = _layout.ModeOf(id);
        // Collapse only counts while docked. A floating panel reports not collapsed even if the
        // layout marks it collapsed.
        var collapsed = mode == PanelMode.Docked && _layout.IsCollapsed(id);
        var slot = _layout.Registry.FindSlot(_layout.Registry.FindPanel(id).SlotId);
        SetValue(IsDockedKey, mode == PanelMode.Docked);
        SetValue(IsCollapsedKey, collapsed);
        // Example: a collapsed docked panel in a Left region slot gives true, while the same panel
        // in a Bottom region or in a non-region slot gives false.
        SetValue(IsVerticalStripKey, collapsed && slot.IsRegion && slot.Side is DockSide.Left or DockSide.Right);
    }
}
