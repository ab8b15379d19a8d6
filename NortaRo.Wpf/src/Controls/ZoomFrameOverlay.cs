using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Media.Editing;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The video editor's zoom window over the preview: the square (in source fractions) that a
/// cinematic zoom enlarges, shown with the rest of the picture shaded. Dragging inside moves it,
/// dragging a corner resizes it about the opposite corner; the edit is raised once on release.
/// </summary>
public sealed class ZoomFrameOverlay : FrameworkElement
{
    private const double HandleSize = 9;
    private const double GrabPixels = 9;

    public static readonly DependencyProperty VideoWidthProperty = Reg<int>(nameof(VideoWidth), 0);
    public static readonly DependencyProperty VideoHeightProperty = Reg<int>(nameof(VideoHeight), 0);
    public static readonly DependencyProperty RegionProperty = Reg<ZoomRegion?>(nameof(Region), null);

    private static DependencyProperty Reg<T>(string name, T def) =>
        DependencyProperty.Register(name, typeof(T), typeof(ZoomFrameOverlay),
            new FrameworkPropertyMetadata(def, FrameworkPropertyMetadataOptions.AffectsRender));

    public int VideoWidth { get => (int)GetValue(VideoWidthProperty); set => SetValue(VideoWidthProperty, value); }
    public int VideoHeight { get => (int)GetValue(VideoHeightProperty); set => SetValue(VideoHeightProperty, value); }

    /// <summary>The zoom whose window is shown; null shows nothing.</summary>
    public ZoomRegion? Region { get => (ZoomRegion?)GetValue(RegionProperty); set => SetValue(RegionProperty, value); }

    /// <summary>Raised once when a drag ends, with the moved or resized window.</summary>
    public event EventHandler<ZoomRegion>? RegionEdited;

    /// <summary>A click on the shade, outside the window.</summary>
    public event EventHandler? ClickedOutside;

    /// <summary>0 = none, 1 = move, 2..5 = the corner (top-left, top-right, bottom-left, bottom-right) held.</summary>
    private int _grab;
    private Point _last;
    private ZoomRegion? _drag;

    /// <summary>The shown picture's rectangle inside this element (the video fitted, centred).</summary>
    private Rect Picture()
    {
        var (scale, x, y) = CropMath.Fit(ActualWidth, ActualHeight, VideoWidth, VideoHeight);
        return new Rect(x, y, VideoWidth * scale, VideoHeight * scale);
    }

    private Rect ToView(ZoomRegion r)
    {
        var p = Picture();
        return new Rect(p.X + r.X * p.Width, p.Y + r.Y * p.Height, r.Width * p.Width, r.Width * p.Height);
    }

    protected override void OnRender(DrawingContext dc)
    {
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        var region = _grab != 0 ? _drag : Region;
        if (region is not { } r || VideoWidth <= 0 || VideoHeight <= 0) return;
        var picture = Picture();
        var view = ToView(r);
        var dim = new SolidColorBrush(Color.FromArgb(150, 0, 0, 0));
        dc.DrawGeometry(dim, null, new CombinedGeometry(GeometryCombineMode.Exclude,
            new RectangleGeometry(picture), new RectangleGeometry(view)));
        var accent = TryFindResource("AccentBrush") as Brush ?? Brushes.DeepSkyBlue;
        dc.DrawRectangle(null, new Pen(Brushes.White, 1.5), view);
        foreach (var c in Corners(view))
            dc.DrawRectangle(accent, new Pen(Brushes.White, 1),
                new Rect(c.X - HandleSize / 2, c.Y - HandleSize / 2, HandleSize, HandleSize));
    }

    private static Point[] Corners(Rect v) =>
        [v.TopLeft, v.TopRight, v.BottomLeft, v.BottomRight];

    private int HitTest(ZoomRegion r, Point p)
    {
        var view = ToView(r);
        var corners = Corners(view);
        for (int i = 0; i < corners.Length; i++)
            if ((corners[i] - p).Length <= GrabPixels) return i + 2;
        return view.Contains(p) ? 1 : 0;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var p = e.GetPosition(this);
        if (_grab == 0 || e.LeftButton != MouseButtonState.Pressed || _drag is not { } d)
        {
            Cursor = Region is { } r && VideoWidth > 0 ? HitTest(r, p) switch
            {
                1 => Cursors.SizeAll,
                2 or 5 => Cursors.SizeNWSE,
                3 or 4 => Cursors.SizeNESW,
                _ => Cursors.Arrow,
            } : Cursors.Arrow;
            return;
        }
        var picture = Picture();
        if (picture.Width <= 0 || picture.Height <= 0) return;
        // Mouse steps become source fractions on each axis.
        double dx = (p.X - _last.X) / picture.Width, dy = (p.Y - _last.Y) / picture.Height;
        _last = p;
        double minSide = 1 / ZoomPan.MaxZoom, maxSide = 1 / ZoomPan.MinZoom;
        if (_grab == 1)
        {
            _drag = d with { X = Math.Clamp(d.X + dx, 0, 1 - d.Width), Y = Math.Clamp(d.Y + dy, 0, 1 - d.Width) };
        }
        else
        {
            // The window stays square in fractions: the larger of the two moves sets the side,
            // and the opposite corner stays put.
            bool left = _grab is 2 or 4, top = _grab is 2 or 3;
            double grow = Math.Max(left ? -dx : dx, top ? -dy : dy);
            double right = d.X + d.Width, bottom = d.Y + d.Width;
            double side = Math.Clamp(d.Width + grow, minSide, Math.Min(maxSide,
                Math.Min(left ? right : 1 - d.X, top ? bottom : 1 - d.Y)));
            _drag = d with { X = left ? right - side : d.X, Y = top ? bottom - side : d.Y, Width = side };
        }
        InvalidateVisual();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (Region is not { } r || VideoWidth <= 0) return;
        var p = e.GetPosition(this);
        var hit = HitTest(r, p);
        if (hit == 0)
        {
            ClickedOutside?.Invoke(this, EventArgs.Empty);
            return;
        }
        _grab = hit;
        _drag = r;
        _last = p;
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (_grab == 0) return;
        ReleaseMouseCapture();
        _grab = 0;
        if (_drag is { } edited) RegionEdited?.Invoke(this, edited);
        InvalidateVisual();
    }
}
