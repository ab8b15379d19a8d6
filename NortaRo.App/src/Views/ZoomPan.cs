/*
 * Adds zoom and pan behaviour to a ScrollViewer through attached properties. Setting IsEnabled
 * hooks the viewer's preview mouse, size and load events. Zoom is coerced into MinZoom..MaxZoom
 * and applied as a LayoutTransform on the Content. After each zoom or size change, ReflowWidth is
 * recalculated as the unscaled width the content can bind to so that it fills the viewport.
 * Ctrl+wheel zooms around the pointer, and Shift+wheel scrolls sideways. A middle-button drag, or
 * a left-button drag that starts on empty space, pans the view. The drag state is kept per viewer
 * in a private attached property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace NortaRo.App.Views;

/// <summary>Attached Ctrl+wheel zoom and canvas drag for scroll viewers.</summary>
public static class ZoomPan
{
    public const double MinZoom = 0.1;
    public const double MaxZoom = 2.0;

    /// <summary>
    /// The changed callback only runs when the value actually changes, so setting true twice does
    /// not subscribe the handlers twice.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ZoomPan),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static readonly DependencyProperty ZoomProperty =
        DependencyProperty.RegisterAttached("Zoom", typeof(double), typeof(ZoomPan),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnZoomChanged, CoerceZoom));

    /// <summary>
    /// Output only. It stays NaN until the first reflow of an enabled viewer.
    /// </summary>
    public static readonly DependencyProperty ReflowWidthProperty =
        DependencyProperty.RegisterAttached("ReflowWidth", typeof(double), typeof(ZoomPan),
            new PropertyMetadata(double.NaN));

    /// <summary>
    /// Acts as a floor for ReflowWidth and as the content width for Fit. Changing it reflows the
    /// viewer at once, and elements that are not ScrollViewers are ignored.
    /// </summary>
    public static readonly DependencyProperty MinContentWidthProperty =
        DependencyProperty.RegisterAttached("MinContentWidth", typeof(double), typeof(ZoomPan),
            new PropertyMetadata(0.0, (d, _) => Reflow(d as ScrollViewer)));

    public static bool GetIsEnabled(DependencyObject d) =>
        (bool)d.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject d, bool value) =>
        d.SetValue(IsEnabledProperty, value);

    public static double GetZoom(DependencyObject d) =>
        (double)d.GetValue(ZoomProperty);

    public static void SetZoom(DependencyObject d, double value) =>
        d.SetValue(ZoomProperty, value);

    public static double GetReflowWidth(DependencyObject d) =>
        (double)d.GetValue(ReflowWidthProperty);

    public static void SetReflowWidth(DependencyObject d, double value) =>
        d.SetValue(ReflowWidthProperty, value);

    public static double GetMinContentWidth(DependencyObject d) =>
        (double)d.GetValue(MinContentWidthProperty);

    public static void SetMinContentWidth(DependencyObject d, double value) =>
        d.SetValue(MinContentWidthProperty, value);

    /// <summary>
    /// Example: viewport 800 and content 1600 gives 0.5, while content 100 would give 8 and is
    /// clamped to 2. A zero or negative size yields 1.0.
    /// </summary>
    public static double FitZoom(double viewportWidth, double contentWidth)
    {
        if (contentWidth <= 0 || viewportWidth <= 0)
        {
            return 1.0;
        }
        return Math.Clamp(viewportWidth / contentWidth, MinZoom, MaxZoom);
    }

    public static void Fit(ScrollViewer viewer)
    {
        SetZoom(viewer, FitZoom(viewer.ViewportWidth, GetMinContentWidth(viewer)));
    }

    /// <summary>
    /// Anchors the zoom at the viewport centre, so the middle of the view stays in place.
    /// </summary>
    public static void ZoomBy(ScrollViewer viewer, double factor)
    {
        var point = new Point(viewer.ViewportWidth / 2, viewer.ViewportHeight / 2);
        ZoomAt(viewer, GetZoom(viewer) * factor, point);
    }

    private static object? CoerceZoom(DependencyObject d, object value)
    {
        var z = (double)value;
        // NaN and infinite requests become 1.0 before clamping. Callers must therefore read Zoom
        // back rather than assume the requested value.
        return Math.Clamp(double.IsFinite(z) ? z : 1.0, MinZoom, MaxZoom);
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer viewer)
        {
            return;
        }
        if ((bool)e.NewValue)
        {
            viewer.PreviewMouseWheel += OnMouseWheel;
            viewer.PreviewMouseDown += OnMouseDown;
            viewer.PreviewMouseMove += OnMouseMove;
            viewer.PreviewMouseUp += OnMouseUp;
            viewer.SizeChanged += OnSizeChanged;
            viewer.Loaded += OnLoaded;
            // A viewer that is already loaded will not raise Loaded again, so the current zoom is
            // applied immediately.
            if (viewer.IsLoaded)
            {
                ApplyZoom(viewer);
            }
        }
        else
        {
            viewer.PreviewMouseWheel -= OnMouseWheel;
            viewer.PreviewMouseDown -= OnMouseDown;
            viewer.PreviewMouseMove -= OnMouseMove;
            viewer.PreviewMouseUp -= OnMouseUp;
            viewer.SizeChanged -= OnSizeChanged;
            viewer.Loaded -= OnLoaded;
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyZoom((ScrollViewer)sender);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        Reflow((ScrollViewer)sender);
    }

    private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ScrollViewer viewer && GetIsEnabled(viewer))
        {
            ApplyZoom(viewer);
        }
    }

    private static void ApplyZoom(ScrollViewer viewer)
    {
        var zoom = GetZoom(viewer);
        if (viewer.Content is FrameworkElement content)
        {
            // A LayoutTransform, unlike a RenderTransform, changes the measured size, so the
            // scroll extent follows the zoom. A value within 1e-6 of 1 uses the identity
            // transform.
            content.LayoutTransform = Math.Abs(zoom - 1.0) < 1e-6
                ? Transform.Identity
                : new ScaleTransform(zoom, zoom);
        }
        Reflow(viewer);
    }

    private static void Reflow(ScrollViewer? viewer)
    {
        if (viewer is null || !GetIsEnabled(viewer))
        {
            return;
        }
        // Leaves room for a vertical scroll bar plus 2 units. Example: ActualWidth 1019 with a
        // 17-wide bar gives 1000. At zoom 0.5 that becomes 2000, and a MinContentWidth of 1200
        // would only win at a zoom of about 0.83 or more.
        var raw = viewer.ActualWidth - SystemParameters.VerticalScrollBarWidth - 2;
        var width = Math.Max(GetMinContentWidth(viewer), raw / GetZoom(viewer));
        // An unmeasured viewer gives a negative width, which is skipped unless MinContentWidth is
        // positive.
        if (double.IsFinite(width) && width > 0)
        {
            SetReflowWidth(viewer, width);
        }
    }

    private static void ZoomAt(ScrollViewer viewer, double newZoom, Point viewportPoint)
    {
        var oldZoom = GetZoom(viewer);
        // Converts the anchor from viewport coordinates to unscaled content coordinates at the old
        // zoom.
        var contentPoint = new Point(
            (viewer.HorizontalOffset + viewportPoint.X) / oldZoom,
            (viewer.VerticalOffset + viewportPoint.Y) / oldZoom);

        SetZoom(viewer, newZoom);
        var actual = GetZoom(viewer);

        // Layout is updated so the extent already reflects the new scale when the offsets are set.
        // Example: offset 100, anchor x 200 and zoom 1 give content x 300. At zoom 2 the new
        // offset is 600 − 200 = 400, which keeps that point under the anchor.
        viewer.UpdateLayout();
        viewer.ScrollToHorizontalOffset(contentPoint.X * actual - viewportPoint.X);
        viewer.ScrollToVerticalOffset(contentPoint.Y * actual - viewportPoint.Y);
    }

    private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        // Without Ctrl the event is left unhandled, so normal vertical scrolling still happens.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
                e.Handled = true;
            }
            return;
        }
        // Each wheel unit scales by 0.15%. A delta of +120 gives about ×1.197, and −120 gives
        // about ×0.835.
        var factor = Math.Pow(1.0015, e.Delta);
        ZoomAt(viewer, GetZoom(viewer) * factor, e.GetPosition(viewer));
        e.Handled = true;
    }

    /// <summary>
    /// Holds the pointer position and scroll offsets captured at press time. Middle selects which
    /// button must stay down, and Active becomes true once the drag threshold is passed.
    /// </summary>
    private sealed class PanState
    {
        public PanState(Point start, double offsetX, double offsetY, bool middle)
        {
            Start = start;
            OffsetX = offsetX;
            OffsetY = offsetY;
            Middle = middle;
        }

        public Point Start { get; }
        public double OffsetX { get; }
        public double OffsetY { get; }
        public bool Middle { get; }
        public bool Active { get; set; }
    }

    private static readonly DependencyProperty PanStateProperty =
        DependencyProperty.RegisterAttached("PanState", typeof(PanState), typeof(ZoomPan));

    private static void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        var middle = e.ChangedButton == MouseButton.Middle;
        // The middle button always arms a pan, and the left button only arms one on empty space.
        // The press is not marked handled, so a plain click still reaches the content.
        if (!middle
            && !(e.ChangedButton == MouseButton.Left
                 && IsEmptySpace(viewer, e.OriginalSource as DependencyObject)))
        {
            return;
        }
        viewer.SetValue(PanStateProperty,
            new PanState(e.GetPosition(viewer), viewer.HorizontalOffset, viewer.VerticalOffset, middle));
    }

    private static void OnMouseMove(object sender, MouseEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        if (viewer.GetValue(PanStateProperty) is not PanState state)
        {
            return;
        }
        var pressed = state.Middle ? e.MiddleButton : e.LeftButton;
        // A release that never arrived here, for example one that happened outside the viewer,
        // ends the pan on the next move.
        if (pressed != MouseButtonState.Pressed)
        {
            EndPan(viewer);
            return;
        }
        var delta = e.GetPosition(viewer) - state.Start;
        if (!state.Active)
        {
            // Until the system drag distance is exceeded, the mouse is not captured and the view
            // does not move, so small jitters stay ordinary clicks.
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            state.Active = true;
            viewer.CaptureMouse();
            viewer.Cursor = Cursors.SizeAll;
        }
        // Subtracting the delta makes the content follow the pointer. Dragging right by 30 lowers
        // the offset by 30.
        viewer.ScrollToHorizontalOffset(state.OffsetX - delta.X);
        viewer.ScrollToVerticalOffset(state.OffsetY - delta.Y);
        e.Handled = true;
    }

    private static void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        // The release is swallowed only after a real drag, so a click without movement still
        // reaches the content.
        if (viewer.GetValue(PanStateProperty) is PanState state && state.Active)
        {
            e.Handled = true;
        }
        EndPan(viewer);
    }

    private static void EndPan(ScrollViewer viewer)
    {
        if (viewer.GetValue(PanStateProperty) is not PanState state)
        {
            return;
        }
        // The state is cleared before anything else, so a press that never became a drag just
        // forgets its start point.
        viewer.SetValue(PanStateProperty, null);
        if (!state.Active)
        {
            return;
        }
        viewer.ReleaseMouseCapture();
        viewer.ClearValue(FrameworkElement.CursorProperty);
    }

    private static bool IsEmptySpace(ScrollViewer viewer, DependencyObject? source)
    {
        // Visual elements are walked through the visual tree. Non-visual ones, such as text
        // elements, are walked through the logical tree, because they have no visual parent.
        for (var d = source; d is not null && d != viewer; d = d is Visual or Visual3D
                 ? VisualTreeHelper.GetParent(d)
                 : LogicalTreeHelper.GetParent(d))
        {
            // Any interactive control, or any element tagged "slide", on the way up to the viewer
            // blocks a left-button pan.
            if (d is ButtonBase or ScrollBar or TextBoxBase or Thumb or ComboBox or Slider)
            {
                return false;
            }
            if (d is FrameworkElement { Tag: "slide" })
            {
                return false;
            }
        }
        return true;
    }
}
