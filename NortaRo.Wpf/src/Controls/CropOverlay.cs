using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The crop UI: the captured area, a dimming mask over what leaves the frame, a thirds
/// grid and eight grips, laid over the video with the same fit <c>CropMath</c> computes.
///
/// * dragging edits a private copy of the rect, moved or resized by <c>CropMath</c>, and
///   raises <see cref="CropEdited"/> once on release;
/// * setting <see cref="Crop"/> externally re-renders the overlay.
///
/// <see cref="Aspect"/> holds a lock through every resize. 0 leaves it free.
/// </summary>
public sealed class CropOverlay : FrameworkElement
{
    private const double HandleSize = 9;
    /// <summary>
    /// This is divided by the fit scale to get a grab distance in video pixels, so the grab zone
    /// stays about 9 screen pixels at any zoom. At scale 0.5 it becomes 18 video pixels.
    /// </summary>
    private const double GrabPixels = 9;

    public static readonly DependencyProperty VideoWidthProperty =
        Reg<int>(nameof(VideoWidth), 0);
    public static readonly DependencyProperty VideoHeightProperty =
        Reg<int>(nameof(VideoHeight), 0);
    public static readonly DependencyProperty CropProperty =
        Reg<CropRect?>(nameof(Crop), null);
    public static readonly DependencyProperty AspectProperty =
        Reg<double>(nameof(Aspect), 0);

    /// <summary>
    /// AffectsRender means any change to these properties reruns OnRender. That is how setting Crop
    /// externally redraws the overlay.
    /// </summary>
    private static DependencyProperty Reg<T>(string name, T def) =>
        DependencyProperty.Register(name, typeof(T), typeof(CropOverlay),
            new FrameworkPropertyMetadata(def, FrameworkPropertyMetadataOptions.AffectsRender));

    public int VideoWidth { get => (int)GetValue(VideoWidthProperty); set => SetValue(VideoWidthProperty, value); }
    public int VideoHeight { get => (int)GetValue(VideoHeightProperty); set => SetValue(VideoHeightProperty, value); }
    public CropRect? Crop { get => (CropRect?)GetValue(CropProperty); set => SetValue(CropProperty, value); }
    public double Aspect { get => (double)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }

    /// <summary>Raised once when a drag ends, with the edited rect.</summary>
    public event EventHandler<CropRect>? CropEdited;
    /// <summary>A click on the shade, outside the rect and its grips.</summary>
    public event EventHandler? ClickedOutside;

    // Grab bookkeeping for drags.
    private CropHandle _grab;
    private Point _last;
    /// <summary>
    /// The working copy during a drag. Crop itself is never written here, so anything bound to Crop
    /// sees only what CropEdited handlers commit.
    /// </summary>
    private CropRect _drag;

    /// <summary>
    /// The scale and offset that map video pixels onto this element, from the same
    /// <c>CropMath.Fit</c> the preview uses.
    /// </summary>
    private (double scale, double x, double y) Fit() =>
        CropMath.Fit(ActualWidth, ActualHeight, VideoWidth, VideoHeight);

    private Rect ToView(CropRect r)
    {
        var (scale, x, y) = Fit();
        return new Rect(x + r.X * scale, y + r.Y * scale, r.Width * scale, r.Height * scale);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // The transparent fill makes the whole element hit-testable. Without it, clicks on empty
        // shade would never reach this element and ClickedOutside could not fire.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        // While a grip is held, the working copy is drawn, not Crop.
        var crop = _grab != CropHandle.None ? _drag : Crop;
        if (crop is not { } cr || VideoWidth <= 0) return;

        var (scale, x, y) = Fit();
        var video = new Rect(x, y, VideoWidth * scale, VideoHeight * scale);
        var view = ToView(cr);

        // Everything outside the kept rect, darkened — what WILL be cut away shows.
        var dim = new SolidColorBrush(Color.FromArgb(150, 0, 0, 0));
        // The mask is the video area minus the kept rect, so letterbox bars outside the video are
        // never dimmed.
        var mask = new CombinedGeometry(GeometryCombineMode.Exclude,
            new RectangleGeometry(video), new RectangleGeometry(view));
        dc.DrawGeometry(dim, null, mask);

        // This is read at every render rather than tracked, so a theme change shows on the next
        // redraw.
        var accent = TryFindResource("AccentBrush") as Brush ?? Brushes.DeepSkyBlue;
        dc.DrawRectangle(null, new Pen(Brushes.White, 1.5), view);

        // Thirds, so framing has something to align to.
        var thirds = new Pen(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)), 0.7);
        for (var i = 1; i < 3; i++)
        {
            dc.DrawLine(thirds, new Point(view.X + view.Width * i / 3, view.Y),
                                new Point(view.X + view.Width * i / 3, view.Y + view.Height));
            dc.DrawLine(thirds, new Point(view.X, view.Y + view.Height * i / 3),
                                new Point(view.X + view.Width, view.Y + view.Height * i / 3));
        }

        // Grips — corners and edge midpoints, the names CropMath already speaks.
        foreach (var p in new[]
        {
            new Point(view.X, view.Y), new Point(view.X + view.Width, view.Y),
            new Point(view.X, view.Y + view.Height), new Point(view.X + view.Width, view.Y + view.Height),
            new Point(view.X + view.Width / 2, view.Y), new Point(view.X + view.Width / 2, view.Y + view.Height),
            new Point(view.X, view.Y + view.Height / 2), new Point(view.X + view.Width, view.Y + view.Height / 2),
        })
            dc.DrawRectangle(accent, new Pen(Brushes.White, 1),
                new Rect(p.X - HandleSize / 2, p.Y - HandleSize / 2, HandleSize, HandleSize));
    }

    /// <summary>The view point mapped into video space — where CropMath lives.</summary>
    private Point ToVideo(Point view)
    {
        var (scale, x, y) = Fit();
        // This inverts ToView. With scale 0.5 and x offset 40, view X 140 maps to video X 200.
        return new Point((view.X - x) / scale, (view.Y - y) / scale);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var p = e.GetPosition(this);
        if (_grab == CropHandle.None || e.LeftButton != MouseButtonState.Pressed)
        {
            // Resize cursor over grips; the move cursor inside the rect.
            Cursor = Crop is { } c && VideoWidth > 0
                ? CursorFor(CropMath.HitTest(c, ToVideo(p).X, ToVideo(p).Y, GrabPixels / Fit().scale))
                : Cursors.Arrow;
            return;
        }
        var (scale, _, _) = Fit();
        // Deltas are measured from the previous move event, not from the drag start, and converted
        // to video pixels. A 10 px mouse step at scale 0.5 moves 20 video pixels.
        var dx = (p.X - _last.X) / scale;
        var dy = (p.Y - _last.Y) / scale;
        _last = p;
        // Aspect applies only to resizes; Move keeps the size.
        _drag = _grab == CropHandle.Move
            ? CropMath.Move(_drag, dx, dy, VideoWidth, VideoHeight)
            : CropMath.Resize(_drag, _grab, dx, dy, VideoWidth, VideoHeight, Aspect);
        InvalidateVisual();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (Crop is not { } c || VideoWidth <= 0) return;
        var p = ToVideo(e.GetPosition(this));
        var hit = CropMath.HitTest(c, p.X, p.Y, GrabPixels / Fit().scale);
        // A miss is not marked Handled, so the click keeps routing to elements underneath.
        if (hit == CropHandle.None)
        {
            // On the SHADE, not the rect.
            ClickedOutside?.Invoke(this, EventArgs.Empty);
            return;
        }
        _grab = hit;
        _drag = c;
        _last = e.GetPosition(this);
        // Capture keeps moves and the release arriving after the pointer leaves the element.
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (_grab == CropHandle.None) return;
        ReleaseMouseCapture();
        // The grab is cleared before raising the event, so the next render draws Crop. A handler
        // must write Crop back, or the overlay snaps to the old rect.
        _grab = CropHandle.None;
        // Commit once, on release.
        CropEdited?.Invoke(this, _drag);
        InvalidateVisual();
    }

    private static Cursor CursorFor(CropHandle h) => h switch
    {
        CropHandle.Move => Cursors.SizeAll,
        CropHandle.Left or CropHandle.Right => Cursors.SizeWE,
        CropHandle.Top or CropHandle.Bottom => Cursors.SizeNS,
        CropHandle.TopLeft or CropHandle.BottomRight => Cursors.SizeNWSE,
        CropHandle.TopRight or CropHandle.BottomLeft => Cursors.SizeNESW,
        _ => Cursors.Arrow,
    };
}
