// Stand-in for Fluent.Ribbon: the ribbon, its tabs, groups and galleries, and the ribbon window.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Fluent;

/// <summary>Stand-in: the main window of a ribbon program.</summary>
public class RibbonWindow : Window
{
}

/// <summary>Stand-in: the ribbon, a tab control of <see cref="RibbonTabItem"/>s with the backstage
/// menu at its left and quick tool items at its right. Minimizing it shows only the tab headers.</summary>
[ContentProperty(nameof(Tabs))]
public class Ribbon : ContentControl
{
    public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
        nameof(IsMinimized), typeof(bool), typeof(Ribbon),
        new PropertyMetadata(false, (d, e) => ((Ribbon)d).OnIsMinimizedChanged(e)));

    public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(
        nameof(Menu), typeof(object), typeof(Ribbon),
        new PropertyMetadata(null, (d, e) => ((ContentPresenter)((Ribbon)d)._menuHost).Content = e.NewValue));

    public static readonly DependencyProperty TitleBarProperty = DependencyProperty.Register(
        nameof(TitleBar), typeof(RibbonTitleBar), typeof(Ribbon));

    private readonly ContentPresenter _menuHost = new() { VerticalAlignment = VerticalAlignment.Top };

    public Ribbon()
    {
        TabControl = new RibbonTabControl(this) { ItemsSource = Tabs };
        var tools = new ItemsControl { ItemsSource = ToolBarItems, VerticalAlignment = VerticalAlignment.Top };
        tools.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { });
        tools.ItemsPanel.VisualTree!.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var dock = new DockPanel();
        DockPanel.SetDock(_menuHost, Dock.Left);
        DockPanel.SetDock(tools, Dock.Right);
        dock.Children.Add(_menuHost);
        dock.Children.Add(tools);
        dock.Children.Add(TabControl);
        Content = dock;
        Tabs.CollectionChanged += OnTabsChanged;
    }

    /// <summary>The tabs, in order.</summary>
    public ObservableCollection<RibbonTabItem> Tabs { get; } = new();

    /// <summary>The groups that contextual tabs belong to.</summary>
    public ObservableCollection<RibbonContextualTabGroup> ContextualGroups { get; } = new();

    /// <summary>Controls shown at the right of the tab headers.</summary>
    public ObservableCollection<UIElement> ToolBarItems { get; } = new();

    /// <summary>The tab strip that shows the tabs.</summary>
    public TabControl TabControl { get; }

    public RibbonTabItem? SelectedTabItem
    {
        get => TabControl.SelectedItem as RibbonTabItem;
        set => TabControl.SelectedItem = value;
    }

    /// <summary>Raised when another tab is selected.</summary>
    public event SelectionChangedEventHandler? SelectedTabChanged;

    /// <summary>Raised when <see cref="IsMinimized"/> changes.</summary>
    public event DependencyPropertyChangedEventHandler? IsMinimizedChanged;

    public bool IsMinimized
    {
        get => (bool)GetValue(IsMinimizedProperty);
        set => SetValue(IsMinimizedProperty, value);
    }

    /// <summary>The backstage menu (or other menu) at the ribbon's left.</summary>
    public object? Menu
    {
        get => GetValue(MenuProperty);
        set => SetValue(MenuProperty, value);
    }

    public RibbonTitleBar? TitleBar
    {
        get => (RibbonTitleBar?)GetValue(TitleBarProperty);
        set => SetValue(TitleBarProperty, value);
    }

    internal void RaiseSelectedTabChanged(SelectionChangedEventArgs e) => SelectedTabChanged?.Invoke(this, e);

    private void OnIsMinimizedChanged(DependencyPropertyChangedEventArgs e)
    {
        foreach (var tab in Tabs) tab.ShowGroups(!IsMinimized);
        IsMinimizedChanged?.Invoke(this, e);
    }

    private void OnTabsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var tab in e.NewItems?.OfType<RibbonTabItem>() ?? [])
            tab.ShowGroups(!IsMinimized);
    }

    /// <summary>The tab strip: raises the ribbon's tab change for its own selection only.</summary>
    private sealed class RibbonTabControl(Ribbon ribbon) : TabControl
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (ReferenceEquals(e.OriginalSource, this)) ribbon.RaiseSelectedTabChanged(e);
        }
    }
}

/// <summary>Stand-in: a ribbon tab holding its groups side by side. A tab in a contextual group is
/// shown while the group is visible.</summary>
[ContentProperty(nameof(Groups))]
public class RibbonTabItem : TabItem, IHeaderedControl, IKeyTipedControl
{
    public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
        nameof(Group), typeof(RibbonContextualTabGroup), typeof(RibbonTabItem),
        new PropertyMetadata(null, (d, e) => ((RibbonTabItem)d).OnGroupChanged()));

    private readonly ItemsControl _groups;

    public RibbonTabItem()
    {
        _groups = new ItemsControl { ItemsSource = Groups };
        _groups.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)));
        _groups.ItemsPanel.VisualTree!.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        Content = _groups;
    }

    /// <summary>The groups of the tab, left to right.</summary>
    public ObservableCollection<RibbonGroupBox> Groups { get; } = new();

    /// <summary>The contextual group the tab belongs to; null for an ordinary tab.</summary>
    public RibbonContextualTabGroup? Group
    {
        get => (RibbonContextualTabGroup?)GetValue(GroupProperty);
        set => SetValue(GroupProperty, value);
    }

    /// <summary>The names of the groups in the order they shrink when space runs short.</summary>
    public string? ReduceOrder { get; set; }

    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }

    internal void ShowGroups(bool show) => _groups.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

    private void OnGroupChanged()
    {
        if (Group is null) BindingOperations.ClearBinding(this, VisibilityProperty);
        else SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = Group });
    }
}

/// <summary>Stand-in: the caption over a set of contextual tabs; hiding it hides them.</summary>
public class RibbonContextualTabGroup : Control, IHeaderedControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(RibbonContextualTabGroup));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
}

/// <summary>Stand-in: the size state of a group.</summary>
public enum RibbonGroupBoxState
{
    Large,
    Middle,
    Small,
    Collapsed,
    QuickAccess,
}

/// <summary>Stand-in: a captioned group of controls on a ribbon tab.</summary>
public class RibbonGroupBox : HeaderedItemsControl, IHeaderedControl, IKeyTipedControl
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(RibbonGroupBox));
    public static readonly DependencyProperty MediumIconProperty = DependencyProperty.Register("MediumIcon", typeof(object), typeof(RibbonGroupBox));
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State), typeof(RibbonGroupBoxState), typeof(RibbonGroupBox), new PropertyMetadata(RibbonGroupBoxState.Large));

    private static readonly ControlTemplate s_template = MakeTemplate();

    public RibbonGroupBox()
    {
        Template = s_template;
        var panel = new FrameworkElementFactory(typeof(WrapPanel));
        panel.SetValue(WrapPanel.OrientationProperty, Orientation.Vertical);
        panel.SetValue(MaxHeightProperty, 72.0);
        ItemsPanel = new ItemsPanelTemplate(panel);
    }

    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public RibbonGroupBoxState State { get => (RibbonGroupBoxState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }

    object? IHeaderedControl.Header { get => Header; set => Header = value; }

    private static ControlTemplate MakeTemplate()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
        border.SetValue(Border.PaddingProperty, new Thickness(4, 2, 4, 2));
        var dock = new FrameworkElementFactory(typeof(DockPanel));
        var header = new FrameworkElementFactory(typeof(ContentPresenter));
        header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
        header.SetValue(DockPanel.DockProperty, Dock.Bottom);
        header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        dock.AppendChild(header);
        dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
        border.AppendChild(dock);
        return new ControlTemplate(typeof(RibbonGroupBox)) { VisualTree = border };
    }
}

/// <summary>Stand-in: one item of a gallery.</summary>
public class GalleryItem : ListBoxItem
{
}

/// <summary>Stand-in: a list of tiles in rows, optionally grouped by a property of its items.</summary>
public class Gallery : ListBox
{
    public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(nameof(ItemWidth), typeof(double), typeof(Gallery), new PropertyMetadata(double.NaN, Relayout));
    public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(nameof(ItemHeight), typeof(double), typeof(Gallery), new PropertyMetadata(double.NaN, Relayout));
    public static readonly DependencyProperty GroupByProperty = DependencyProperty.Register(nameof(GroupBy), typeof(string), typeof(Gallery), new PropertyMetadata(null, Regroup));
    public static readonly DependencyProperty IsGroupedProperty = DependencyProperty.Register(nameof(IsGrouped), typeof(bool), typeof(Gallery), new PropertyMetadata(false, Regroup));

    public Gallery()
    {
        ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        Relayout(this, default);
    }

    public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
    public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

    /// <summary>The property of the items whose value groups them.</summary>
    public string? GroupBy { get => (string?)GetValue(GroupByProperty); set => SetValue(GroupByProperty, value); }
    public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }

    /// <summary>False keeps a click from leaving an item selected.</summary>
    public bool Selectable { get; set; } = true;
    public int MinItemsInRow { get; set; } = 1;
    public int MaxItemsInRow { get; set; } = int.MaxValue;

    protected override DependencyObject GetContainerForItemOverride() => new GalleryItem();
    protected override bool IsItemItsOwnContainerOverride(object item) => item is GalleryItem;

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        if (!Selectable && SelectedIndex >= 0) Dispatcher.BeginInvoke(() => SelectedIndex = -1);
    }

    protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);
        Regroup(this, default);
    }

    private static void Relayout(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (Gallery)d;
        var panel = new FrameworkElementFactory(typeof(WrapPanel));
        panel.SetValue(WrapPanel.ItemWidthProperty, g.ItemWidth);
        panel.SetValue(WrapPanel.ItemHeightProperty, g.ItemHeight);
        g.ItemsPanel = new ItemsPanelTemplate(panel);
    }

    private static void Regroup(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (Gallery)d;
        var view = CollectionViewSource.GetDefaultView(g.ItemsSource ?? g.Items);
        if (view?.GroupDescriptions is null) return;
        view.GroupDescriptions.Clear();
        if (g.IsGrouped && !string.IsNullOrEmpty(g.GroupBy)) view.GroupDescriptions.Add(new PropertyGroupDescription(g.GroupBy));
        if (g.GroupStyle.Count == 0)
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            header.SetValue(MarginProperty, new Thickness(4, 4, 4, 2));
            g.GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
        }
    }
}

/// <summary>Stand-in: a gallery shown in the ribbon itself, in one row that scrolls.</summary>
public class InRibbonGallery : ListBox
{
    public InRibbonGallery()
    {
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        ItemsPanel = new ItemsPanelTemplate(panel);
        ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Auto);
    }

    /// <summary>Raised when the full gallery opens (the stand-in shows all items in its row, so it
    /// never opens one).</summary>
    public event EventHandler? DropDownOpened;

    /// <summary>Raised when the full gallery closes.</summary>
    public event EventHandler? DropDownClosed;

    protected override DependencyObject GetContainerForItemOverride() => new GalleryItem();
    protected override bool IsItemItsOwnContainerOverride(object item) => item is GalleryItem;
}

/// <summary>Stand-in: the File menu at the ribbon's left; <see cref="IsOpen"/> shows its page,
/// the <see cref="Page"/> given as its XAML content.</summary>
[ContentProperty(nameof(Page))]
public class Backstage : System.Windows.Controls.Primitives.ToggleButton
{
    private readonly System.Windows.Controls.Primitives.Popup _popup = new() { StaysOpen = false };

    public Backstage()
    {
        Content = "File";
        SetBinding(IsCheckedProperty, new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });
        _popup.PlacementTarget = this;
        _popup.SetBinding(System.Windows.Controls.Primitives.Popup.IsOpenProperty,
            new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });
        _popup.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
        // The page belongs to this menu's logical tree, so it finds the window and its names.
        AddLogicalChild(_popup);
    }

    protected override System.Collections.IEnumerator LogicalChildren
        => new object?[] { Content, _popup }.OfType<object>().GetEnumerator();

    /// <summary>What the open menu shows.</summary>
    public UIElement? Page
    {
        get => _popup.Child;
        set => _popup.Child = value;
    }

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Backstage));

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
}

/// <summary>Stand-in: the window title bar of the ribbon.</summary>
public class RibbonTitleBar : HeaderedItemsControl
{
    public static readonly DependencyProperty HideContextTabsProperty = DependencyProperty.Register(
        "HideContextTabs", typeof(bool), typeof(RibbonTitleBar));
}

/// <summary>Stand-in: the caption buttons of a ribbon window, with the brush they draw in.</summary>
public class WindowCommands : ItemsControl
{
    public static readonly DependencyProperty ButtonBrushProperty = DependencyProperty.Register(
        "ButtonBrush", typeof(Brush), typeof(WindowCommands));
}
