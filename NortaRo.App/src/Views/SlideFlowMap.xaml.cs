using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Runtime;

namespace NortaRo.App.Views;

public partial class SlideFlowMap : UserControl
{
    /// <summary>
    /// Two-way by default so a bound zoom setting follows Fit and ZoomBy.
    /// </summary>
    public static readonly DependencyProperty ZoomProperty =
        DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(SlideFlowMap),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public double Zoom
    {
        get => (double)GetValue(ZoomProperty);
        set => SetValue(ZoomProperty, value);
    }

    /// <summary>Shows the whole story in view.</summary>
    public void Fit() => ZoomPan.Fit(Scroller);

    /// <summary>Zooms in or out by a factor about the middle of the view.</summary>
    public void ZoomBy(double factor) => ZoomPan.ZoomBy(Scroller, factor);

    private DocumentViewModel? _doc;

    // Edges and positions change independently, and with them redrawn all at once, so any
    // number of changes in one UI pass earn a single redraw.
    private bool _refreshQueued;

    /// <summary>
    /// Edges were not rebuilt on the last change, because the map was not visible. They are
    /// rebuilt when the map becomes visible, and the geometry is refreshed after that.
    /// </summary>
    private bool _edgesStale;

    /// <summary>
    /// The marked card that was pressed, however long it has to wait for the button to come
    /// back up: plain clicking a marked card narrows a selection to it, and only when it is
    /// released on it, since pressing it down to drag a marked range must not throw that
    /// range away first.
    /// </summary>
    private SlideItemViewModel? _pressedMarked;

    public SlideFlowMap()
    {
        InitializeComponent();
        // Drag handlers sit on the scroller so drops in the gaps between cards and past the last
        // one still arrive.
        SlideDrag.Attach(Scroller, horizontal: true);
        DataContextChanged += (_, _) => Attach();
        // Any layout pass can move cards, so arrow geometry is refreshed after each, merged by
        // QueueRefresh.
        LayoutUpdated += (_, _) => QueueRefresh();
        IsVisibleChanged += (_, e) =>
        {
            if (e.NewValue is true && _edgesStale) { RebuildEdges(); }
        };
        Scroller.PreviewMouseMove += (_, e) =>
            Scroller.ToolTip = Arrows.Hover(e.GetPosition(Arrows));
        Scroller.MouseLeave += (_, _) => { Arrows.ClearHover(); Scroller.ToolTip = null; };
    }

    private void Attach()
    {
        if (_doc is not null)
        {
            _doc.ModelChanged -= OnModelChanged;
        }
        _doc = DataContext as DocumentViewModel;
        if (_doc is not null)
        {
            _doc.ModelChanged += OnModelChanged;
        }
        // Building edges while hidden is deferred; IsVisibleChanged rebuilds them when the map is
        // shown.
        if (IsVisible)
        {
            RebuildEdges();
        }
        else
        {
            _edgesStale = true;
        }
    }

    private void OnModelChanged(object? sender, EventArgs e)
    {
        if (!IsVisible)
        {
            _edgesStale = true;
            return;
        }
        RebuildEdges();
    }

    private void RebuildEdges()
    {
        // Cleared first so a rebuild reached from either path is not repeated on the next
        // visibility change.
        _edgesStale = false;
        // Without a document the arrows are emptied rather than left from the previous one.
        Arrows.SetEdges(_doc is null ? Array.Empty<StoryEdge>() : StoryGraph.Edges(_doc.Project));
        QueueRefresh();
    }

    private void QueueRefresh()
    {
        // Hidden maps skip refreshing; the rebuild on becoming visible queues one.
        if (_refreshQueued || !IsVisible)
        {
            return;
        }
        _refreshQueued = true;
        // Background priority runs after layout settles, so cards have final positions when arrows
        // are measured.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            _refreshQueued = false;
            Arrows.UpdateCards(Cards);
        });
    }

    private void OnCardMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: SlideItemViewModel item } || _doc is null)
        {
            return;
        }
        ModifierKeys mods = Keyboard.Modifiers;
        ClickCard(item, mods);
        // A plain click on a marked slide may also start a drag of the whole marked range:
        // the range is only narrowed to this slide when the button is released on it.
        _pressedMarked = (mods & (ModifierKeys.Control | ModifierKeys.Shift)) == 0 &&
                         item.IsMarked && _doc.HasSeveralMarked
            ? item
            : null;
    }

    private void OnCardMouseUp(object sender, MouseButtonEventArgs e)
    {
        SlideItemViewModel? held = _pressedMarked;
        if (held is null || _doc is null)
        {
            return;
        }
        _pressedMarked = null;
        // Narrowing applies only when released on the same card; a drag or a release elsewhere
        // keeps the marks.
        if (sender is FrameworkElement { DataContext: SlideItemViewModel up } && up == held)
        {
            _doc.ClearMarks();
        }
    }

    /// <summary>
    /// Ctrl adds or takes away just this slide, leaving the others marked; Shift marks the
    /// whole run back to the slide that was selected. A plain click on a marked slide keeps
    /// the marks; any other plain click selects just that slide.
    /// </summary>
    public void ClickCard(SlideItemViewModel item, ModifierKeys modifiers)
    {
        if (_doc is null)
        {
            return;
        }
        // Shift wins when Ctrl is also held.
        if ((modifiers & ModifierKeys.Shift) != 0)
        {
            _doc.MarkRange(item.Slide);
        }
        else if ((modifiers & ModifierKeys.Control) != 0)
        {
            _doc.ToggleMark(item.Slide);
        }
        else if (item.IsMarked && _doc.HasSeveralMarked)
        {
            _doc.SelectKeepingMarks(item.Slide);
        }
        else
        {
            _doc.Select(item.Slide);
        }
    }

    private void OnCardMiddleDown(object sender, MouseButtonEventArgs e)
    {
        // MouseDown fires for every button; only the middle one opens a tab.
        if (e.ChangedButton != MouseButton.Middle ||
            sender is not FrameworkElement { DataContext: SlideItemViewModel item } || _doc is null)
        {
            return;
        }
        _doc.Tabs.OpenInNewTab(item.Slide);
        e.Handled = true;
    }
}
