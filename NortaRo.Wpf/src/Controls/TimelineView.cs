using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The timeline panel's view: a seconds ruler, one row per object of the layer being edited with a
/// bar for each span it shows in (its entrance and exit tinted), and the playhead. A click on a
/// row selects its object. By default it reads the slide, layer, selection and playhead time from
/// its data context's <c>CurrentSlide</c>, <c>ActiveLayer</c>, <c>Selection</c> and
/// <c>TimelinePlaybackTime</c>.
/// </summary>
public sealed class TimelineView : FrameworkElement
{
    /// <summary>The icon resource key drawn beside each kind of object, by object kind.</summary>
    public static readonly IReadOnlyDictionary<string, string> KindIconKeys = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [ObjectKinds.Shape] = "Icon.Shape", [ObjectKinds.TextBox] = "Icon.Text", [ObjectKinds.Image] = "Icon.Picture",
        [ObjectKinds.Video] = "Icon.Video", [ObjectKinds.Audio] = "Icon.Video", [ObjectKinds.Hotspot] = "Icon.Hotspot",
        [ObjectKinds.Marker] = "Icon.Marker", [ObjectKinds.Checkbox] = "Icon.Checkbox", [ObjectKinds.RadioButton] = "Icon.RadioButton",
        [ObjectKinds.TextEntry] = "Icon.TextEntry", [ObjectKinds.Slider] = "Icon.Slider", [ObjectKinds.Dial] = "Icon.Dial",
        [ObjectKinds.Quiz] = "Icon.Quiz", [ObjectKinds.Container] = "Icon.Container", [ObjectKinds.Web] = "Icon.WebObject",
        [ObjectKinds.Panorama] = "Icon.Panorama", [ObjectKinds.Model3D] = "Icon.Model3D", [ObjectKinds.Chart] = "Icon.Chart",
        [ObjectKinds.Timer] = "Icon.Timer", [ObjectKinds.Progress] = "Icon.ProgressBar", [ObjectKinds.Dropdown] = "Icon.Dropdown",
        [ObjectKinds.ZoomRegion] = "Icon.ZoomArea",
    };

    /// <summary>
    /// A change to the slide, layer, playhead time or zoom remeasures and redraws. Selection
    /// instead hooks its model's Changed event.
    /// </summary>
    public static readonly DependencyProperty SlideProperty = Register(nameof(Slide), typeof(Slide), null);
    public static readonly DependencyProperty ActiveLayerProperty = Register(nameof(ActiveLayer), typeof(Layer), null);
    public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register(nameof(Selection),
        typeof(SelectionModel), typeof(TimelineView), new PropertyMetadata(null, (d, e) => ((TimelineView)d).OnSelectionChanged(e)));
    public static readonly DependencyProperty TimeProperty = Register(nameof(Time), typeof(double), 0d);
    public static readonly DependencyProperty PixelsPerSecondProperty = Register(nameof(PixelsPerSecond), typeof(double), 60d);

    /// <summary>
    /// The layout is fixed: a 20-unit ruler, 22-unit rows, and a 140-unit name column that the bars
    /// start after.
    /// </summary>
    private const double RulerHeight = 20, RowHeight = 22, NameWidth = 140;
    private static readonly Typeface s_face = new("Segoe UI");
    private static readonly Brush s_bar = Frozen(new SolidColorBrush(Color.FromRgb(0x93, 0xC5, 0xFD)));
    private static readonly Brush s_barEdge = Frozen(new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)));
    private static readonly Brush s_effect = Frozen(new SolidColorBrush(Color.FromArgb(0x99, 0x25, 0x63, 0xEB)));
    private static readonly Brush s_selectedRow = Frozen(new SolidColorBrush(Color.FromArgb(0x33, 0x25, 0x63, 0xEB)));
    private static readonly Pen s_grid = Frozen(new Pen(Frozen(new SolidColorBrush(Color.FromArgb(0x30, 0, 0, 0))), 1));
    private static readonly Pen s_playhead = Frozen(new Pen(Brushes.Red, 1.5));

    public TimelineView()
    {
        Focusable = true;
        // Takes focus on click but shows no focus rectangle.
        FocusVisualStyle = null;
        ClipToBounds = true;
        // These are default bindings against the data context; setting one of these properties
        // directly replaces its binding.
        SetBinding(SlideProperty, new Binding("CurrentSlide"));
        SetBinding(ActiveLayerProperty, new Binding("ActiveLayer"));
        SetBinding(SelectionProperty, new Binding("Selection"));
        SetBinding(TimeProperty, new Binding("TimelinePlaybackTime"));
    }

    public Slide? Slide { get => (Slide?)GetValue(SlideProperty); set => SetValue(SlideProperty, value); }
    public Layer? ActiveLayer { get => (Layer?)GetValue(ActiveLayerProperty); set => SetValue(ActiveLayerProperty, value); }
    public SelectionModel? Selection { get => (SelectionModel?)GetValue(SelectionProperty); set => SetValue(SelectionProperty, value); }

    /// <summary>The playhead, seconds from the layer's start.</summary>
    public double Time { get => (double)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

    /// <summary>The zoom: how wide one second is drawn.</summary>
    public double PixelsPerSecond { get => (double)GetValue(PixelsPerSecondProperty); set => SetValue(PixelsPerSecondProperty, value); }

    private static DependencyProperty Register(string name, Type type, object? value) =>
        DependencyProperty.Register(name, type, typeof(TimelineView),
            new FrameworkPropertyMetadata(value, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>The layer shown: the one being edited, else the slide's base layer.</summary>
    private Layer? Layer => ActiveLayer ?? Slide?.BaseLayer;

    /// <summary>
    /// A copy of the layer's objects at the time of each read; with no layer there are no rows.
    /// </summary>
    private IReadOnlyList<SlideObject> Rows => Layer?.Objects.ToList() ?? [];

    /// <summary>
    /// The length is the longer of the layer's duration and the latest span end, with ends resolved
    /// against the duration. A 5 s layer with a span to 8 s gives 8; with no spans it is the
    /// duration.
    /// </summary>
    private double Length(Layer layer) =>
        Math.Max(layer.Duration, Rows.Select(o => o.Timeline.Spans.Select(s => s.GetEnd(layer.Duration)).DefaultIfEmpty(0).Max()).DefaultIfEmpty(0).Max());

    private void OnSelectionChanged(DependencyPropertyChangedEventArgs e)
    {
        // Moves the Changed handler from the old model to the new one. Changes inside the current
        // selection then redraw, and the old model no longer does.
        if (e.OldValue is SelectionModel old) old.Changed -= OnSelectionItemsChanged;
        if (e.NewValue is SelectionModel now) now.Changed += OnSelectionItemsChanged;
        InvalidateVisual();
    }

    private void OnSelectionItemsChanged(object? sender, EventArgs e) => InvalidateVisual();

    protected override Size MeasureOverride(Size availableSize)
    {
        // Name column plus timeline plus 40 of slack: 10 s at 60 px/s gives 140 + 600 + 40 = 780.
        // The width is capped to the space available unless that is infinite.
        var width = Layer is { } layer ? NameWidth + Length(layer) * PixelsPerSecond + 40 : 0;
        return new Size(double.IsInfinity(availableSize.Width) ? width : Math.Min(width, availableSize.Width),
            RulerHeight + Rows.Count * RowHeight);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Fills the whole area so clicks on empty space still hit-test and reach
        // OnMouseLeftButtonDown.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        if (Layer is not { } layer) return;
        // Text is laid out for the monitor's DPI.
        var ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        // A zoom below 1 is drawn as 1 pixel per second.
        double pps = Math.Max(1, PixelsPerSecond), length = Length(layer);
        // The ruler: a tick each second, labelled.
        for (int s = 0; s <= Math.Ceiling(length); s++)
        {
            // Ticks run from 0 to the length rounded up, so 4.2 s gives ticks 0 through 5.
            double x = NameWidth + s * pps;
            dc.DrawLine(s_grid, new Point(x, RulerHeight - 6), new Point(x, RenderSize.Height));
            dc.DrawText(Text(s.ToString(CultureInfo.InvariantCulture) + "s", 10, ppd), new Point(x + 2, 2));
        }
        var rows = Rows;
        for (int i = 0; i < rows.Count; i++)
        {
            var o = rows[i];
            double top = RulerHeight + i * RowHeight;
            if (Selection?.Contains(o) == true)
                dc.DrawRectangle(s_selectedRow, null, new Rect(0, top, RenderSize.Width, RowHeight));
            dc.DrawLine(s_grid, new Point(0, top + RowHeight), new Point(RenderSize.Width, top + RowHeight));
            // An unnamed object shows its type name. A long name is cut to one line with an
            // ellipsis within the column.
            var name = Text(string.IsNullOrEmpty(o.Name) ? o.GetType().Name : o.Name, 11, ppd);
            name.MaxTextWidth = NameWidth - 8;
            name.MaxLineCount = 1;
            name.Trimming = TextTrimming.CharacterEllipsis;
            dc.DrawText(name, new Point(4, top + (RowHeight - name.Height) / 2));
            foreach (var span in o.Timeline.Spans)
            {
                double start = span.Start, end = span.GetEnd(length);
                // A bar is at least 2 wide, so a zero-length span still shows. It is inset 4 above
                // and below within its row.
                var bar = new Rect(NameWidth + start * pps, top + 4, Math.Max(2, (end - start) * pps), RowHeight - 8);
                dc.DrawRoundedRectangle(s_bar, new Pen(s_barEdge, 1), bar, 3, 3);
                // The entrance and exit effects show as darker ends of the bar.
                if (o.Timeline.Entrance.Effect != AnimationEffect.None)
                    dc.DrawRectangle(s_effect, null, new Rect(bar.X, bar.Y, Math.Min(bar.Width, o.Timeline.Entrance.Duration * pps), bar.Height));
                // An effect band never exceeds the bar. Where entrance and exit overlap, the two
                // translucent bands stack darker.
                if (o.Timeline.Exit.Effect != AnimationEffect.None)
                {
                    var w = Math.Min(bar.Width, o.Timeline.Exit.Duration * pps);
                    dc.DrawRectangle(s_effect, null, new Rect(bar.Right - w, bar.Y, w, bar.Height));
                }
            }
        }
        // A negative time keeps the playhead at the start of the timeline.
        double head = NameWidth + Math.Max(0, Time) * pps;
        dc.DrawLine(s_playhead, new Point(head, 0), new Point(head, RenderSize.Height));
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        Focus();
        var at = e.GetPosition(this);
        // Rows start below the ruler: y = 50 gives floor(30 / 22), which is row 1.
        int index = (int)Math.Floor((at.Y - RulerHeight) / RowHeight);
        var rows = Rows;
        if (at.Y < RulerHeight || index < 0 || index >= rows.Count || Selection is not { } selection) return;
        // Ctrl adds or removes the row's object; a plain click replaces the selection with it.
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) selection.Toggle(rows[index]);
        else selection.Select(rows[index]);
        // Only a click on a row is marked handled. Clicks on the ruler or past the last row bubble
        // on.
        e.Handled = true;
    }

    private FormattedText Text(string text, double size, double ppd) =>
        new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_face, size, Brushes.Black, ppd);

    /// <summary>
    /// The static brushes and pens are frozen, so every instance can share them and none can change
    /// them.
    /// </summary>
    private static T Frozen<T>(T f) where T : Freezable
    {
        f.Freeze();
        return f;
    }
}
