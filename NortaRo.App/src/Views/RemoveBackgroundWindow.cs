/*
 * Lets the user mark a subject box and paint keep and remove strokes over an image preview, then
 * reports the resulting cut either as formatted text or as a discard. Mouse events on the surface
 * run BeginDrag, DragTo and EndDrag: the area tool draws a rubber-band box that becomes the cut's
 * area on release, while the keep and remove tools draw a stroke and record sampled points as
 * normalised marks. Recompute copies the mark lists into Cut, repositions the box, redraws the
 * marks as dots and rebuilds the tinted overlay from BackgroundRemoval.Mask. Show runs the window
 * modally, and KeepChanges and DiscardAll close it only in that mode.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using Point = System.Windows.Point;

namespace NortaRo.App.Views;

/// <summary>The remove-background dialog. The box and the keep and remove markings are held
/// as normalised points, and the preview tints what the cut removes.</summary>
public sealed partial class RemoveBackgroundWindow : Window
{
    private const double MaxPreview = 520;

    /// <summary>
    /// Size of the preview surface, used to turn surface points into 0..1 fractions (p.X / _w) and
    /// back again (Cut.X * _w).
    /// </summary>
    private readonly double _w;
    private readonly double _h;
    /// <summary>
    /// BGRA bytes of a _pw by _ph image fed to BackgroundRemoval.Mask; when null, Recompute still
    /// moves the box and dots but builds no overlay.
    /// </summary>
    private readonly byte[] _pixels;
    private readonly int _pw, _ph;
    /// <summary>
    /// Its source is replaced on every Recompute with a new tint bitmap.
    /// </summary>
    private readonly Image _overlay;
    private readonly Rectangle _box;
    private readonly Canvas _surface;
    /// <summary>
    /// Holds the live stroke while dragging and the mark dots; DrawMarks empties it each time.
    /// </summary>
    private readonly Canvas _marks;
    private readonly ToggleButton _areaTool;
    private readonly ToggleButton _keepTool;
    private readonly ToggleButton _removeTool;
    private readonly TextBlock _hint;
    /// <summary>
    /// Normalised points, at most 500 per list (see Mark), copied into Cut by Recompute.
    /// </summary>
    private readonly List<(double X, double Y)> _keep = [];
    private readonly List<(double X, double Y)> _remove = [];
    /// <summary>
    /// Non-null only between mouse down and mouse up; DragTo and EndDrag do nothing without it.
    /// </summary>
    private Point? _dragStart;
    /// <summary>
    /// Set only by Show; WPF throws if DialogResult is set on a window not opened with ShowDialog,
    /// so KeepChanges and DiscardAll check it first.
    /// </summary>
    private bool _modal;
    private Polyline? _stroke;

    public BackgroundCut Cut { get; private set; }

    /// <summary>What the dialog decided: apply a cut, or discard the image's.</summary>
    public RemoveBackgroundResult Result { get; private set; } = new RemoveBackgroundResult((string?)null);

    /// <summary>Shows the dialog and waits; null when it was cancelled. Clearing the image behind
    /// it is left to the caller.</summary>
    public static RemoveBackgroundResult? Show(Window owner, ImageObject image, BitmapSource picture)
    {
        // Setting _modal in the initializer lets the decision methods close the dialog through
        // DialogResult.
        var dialog = new RemoveBackgroundWindow(image, picture) { Owner = owner, _modal = true };
        // Closing the window any other way leaves DialogResult unset, which gives null here.
        return dialog.ShowDialog() == true ? dialog.Result : null;
    }

    public BackgroundTool Tool
    {
        // Keep wins over Remove, and Area is the fallback, including when no button is checked.
        get => _keepTool.IsChecked == true ? BackgroundTool.Keep : _removeTool.IsChecked == true ? BackgroundTool.Remove : BackgroundTool.Area;
        set
        {
            // Checks exactly one button; the Checked handlers also uncheck the others, so the end
            // state is the same either way.
            _areaTool.IsChecked = value == BackgroundTool.Area;
            _keepTool.IsChecked = value == BackgroundTool.Keep;
            _removeTool.IsChecked = value == BackgroundTool.Remove;
            UpdateHint();
        }
    }

    /// <summary>What the preview currently shows as removed: 0 kept, 1 removed.</summary>
    public float[]? PreviewMask { get; private set; }
    public (int Width, int Height) PreviewSize => (_pw, _ph);

    /// <summary>
    /// All four values are fractions of the surface, as produced by EndDrag.
    /// </summary>
    public void SetArea(double x, double y, double width, double height)
    {
        Cut = Cut.WithArea(x, y, width, height);
        Recompute();
    }

    public void Mark(BackgroundTool tool, double x, double y, bool recompute = true)
    {
        // The Area tool maps to null, so marking with it is ignored.
        var marks = tool switch { BackgroundTool.Keep => _keep, BackgroundTool.Remove => _remove, _ => null };
        if (marks is null || marks.Count >= 500) return;
        // Clamping keeps points dragged past the edge on the image, e.g. x = 1.2 is stored as 1.
        marks.Add((Math.Clamp(x, 0, 1), Math.Clamp(y, 0, 1)));
        // Drags pass false so the mask is not rebuilt for every point; EndDrag recomputes once at
        // the end.
        if (recompute) Recompute();
    }

    public void ClearMarks()
    {
        _keep.Clear();
        _remove.Clear();
        Recompute();
    }

    public void KeepChanges()
    {
        // Format turns the cut into the string carried by the result.
        Result = new RemoveBackgroundResult(BackgroundRemoval.Format(Cut));
        if (_modal) DialogResult = true;
    }

    public void DiscardAll()
    {
        // A null string means the image's cut is to be discarded.
        Result = new RemoveBackgroundResult((string?)null);
        if (_modal) DialogResult = true;
    }

    private ToggleButton ToolButton(string text, string icon, string tip)
    {
        var image = new Image { Width = 16, Height = 16, Margin = new(0, 0, 5, 0) };
        // A resource reference rather than a fixed source, so the icon follows resource changes.
        image.SetResourceReference(Image.SourceProperty, icon);
        var button = new ToggleButton
        {
            Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { image, new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center } } },
            Padding = new(8, 3, 8, 3), Margin = new(0, 0, 6, 0), ToolTip = tip,
        };
        // The content is a panel, so the label is set as the automation name for assistive tools.
        AutomationProperties.SetName(button, text);
        return button;
    }

    #region Input.

    private void Surface_MouseDown(object sender, MouseButtonEventArgs e)
    {
        BeginDrag(e.GetPosition(_surface));
        // Capturing the mouse keeps move and up events coming even when the pointer leaves the
        // surface.
        _surface.CaptureMouse();
        e.Handled = true;
    }

    private void Surface_MouseMove(object sender, MouseEventArgs e)
    {
        if (_dragStart is not null && e.LeftButton == MouseButtonState.Pressed) DragTo(e.GetPosition(_surface));
    }

    private void Surface_MouseUp(object sender, MouseButtonEventArgs e)
    {
        _surface.ReleaseMouseCapture();
        EndDrag(e.GetPosition(_surface));
    }

    /// <summary>
    /// The three toggle buttons are not grouped, so each Checked handler unchecks the other two by
    /// hand.
    /// </summary>
    private void AreaTool_Checked(object? sender, RoutedEventArgs e)
    {
        _keepTool.IsChecked = _removeTool.IsChecked = false;
        UpdateHint();
    }

    private void KeepTool_Checked(object? sender, RoutedEventArgs e)
    {
        _areaTool.IsChecked = _removeTool.IsChecked = false;
        UpdateHint();
    }

    private void RemoveTool_Checked(object? sender, RoutedEventArgs e)
    {
        _areaTool.IsChecked = _keepTool.IsChecked = false;
        UpdateHint();
    }

    private void Keep_Click(object? sender, RoutedEventArgs e) => KeepChanges();
    private void Discard_Click(object? sender, RoutedEventArgs e) => DiscardAll();

    #endregion

    #region Drawing.

    private void BeginDrag(Point p)
    {
        _dragStart = p;
        // The area tool only needs the start point; DragTo draws the box from it.
        if (Tool == BackgroundTool.Area) return;
        _stroke = new Polyline
        {
            Stroke = new SolidColorBrush(Tool == BackgroundTool.Keep ? Color.FromRgb(0x2F, 0xA0, 0x43) : Color.FromRgb(0xE0, 0x44, 0x3A)),
            StrokeThickness = Math.Max(3, 0.06 * Math.Min(_w, _h)), StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, Opacity = 0.7,
        };
        _stroke.Points.Add(p);
        // The start point goes in twice, giving the stroke a segment at once and a last point for
        // DragTo to compare with.
        _stroke.Points.Add(p);
        _marks.Children.Add(_stroke);
        // The press itself already records a mark.
        Mark(Tool, p.X / _w, p.Y / _h, recompute: false);
    }

    private void DragTo(Point p)
    {
        if (_dragStart is not { } start) return;
        // Rect(start, p) orders the corners, so boxes can be dragged in any direction.
        if (Tool == BackgroundTool.Area) { ShowBox(new Rect(start, p)); return; }

        // Only sample once the pointer has moved a little, so the marks stay few.
        var last = _stroke!.Points[^1];
        // Three percent of the shorter side: on 400 by 300, moves under 9 units add nothing.
        if ((p - last).Length < 0.03 * Math.Min(_w, _h)) return;
        _stroke.Points.Add(p);
        Mark(Tool, p.X / _w, p.Y / _h, recompute: false);
    }

    private void EndDrag(Point p)
    {
        if (_dragStart is not { } start) return;
        _dragStart = null;
        // Keep and remove drags end by dropping the stroke and recomputing, which replaces it with
        // dots.
        if (Tool == BackgroundTool.Area)
        {
            var box = new Rect(start, p);
            // A box under 6 units in either direction counts as a click, and the box shown during
            // the drag snaps back to the current area.
            if (box.Width >= 6 && box.Height >= 6) SetArea(box.X / _w, box.Y / _h, box.Width / _w, box.Height / _h);
            else ShowBox(AreaRect());
        }
        else { _stroke = null; Recompute(); }
    }

    private Rect AreaRect() => new(Cut.X * _w, Cut.Y * _h, Cut.Width * _w, Cut.Height * _h);

    private void ShowBox(Rect r)
    {
        Canvas.SetLeft(_box, r.X);
        Canvas.SetTop(_box, r.Y);
        _box.Width = r.Width;
        _box.Height = r.Height;
    }

    private void Recompute()
    {
        // Arrays are copied, so later list changes don't alter the stored cut.
        Cut = Cut with { Keep = _keep.ToArray(), Remove = _remove.ToArray() };
        ShowBox(AreaRect());
        DrawMarks();
        if (_pixels is null) return;

        PreviewMask = BackgroundRemoval.Mask(_pixels, _pw, _ph, PixelOrder.Bgra, Cut);
        var visual = new byte[_pw * _ph * 4];
        for (var i = 0; i < PreviewMask.Length; i++)
        {
            // Pbgra32 needs colour scaled by alpha: a mask of 1 gives alpha 150 and B 117, G 35, R
            // 125 by integer division, and a mask of 0 gives a fully transparent pixel.
            var tint = (byte)Math.Round(PreviewMask[i] * RemovedTint.A);
            visual[i * 4] = (byte)(RemovedTint.B * tint / 255);
            visual[i * 4 + 1] = (byte)(RemovedTint.G * tint / 255);
            visual[i * 4 + 2] = (byte)(RemovedTint.R * tint / 255);
            visual[i * 4 + 3] = tint;
        }
        // Four bytes per pixel, so the stride is _pw * 4.
        var overlay = BitmapSource.Create(_pw, _ph, 96, 96, PixelFormats.Pbgra32, null, visual, _pw * 4);
        // Freezing makes the bitmap read-only, which WPF can render without tracking changes.
        overlay.Freeze();
        _overlay.Source = overlay;
    }

    private void DrawMarks()
    {
        _marks.Children.Clear();
        // Same formula as the stroke width, so dots match the strokes they replace.
        var thickness = Math.Max(3, 0.06 * Math.Min(_w, _h));
        void Dot(double nx, double ny, Color c)
        {
            var dot = new Ellipse { Width = thickness, Height = thickness, Fill = new SolidColorBrush(c), Opacity = 0.55 };
            // Offset by half the size so the dot is centred on the point.
            Canvas.SetLeft(dot, nx * _w - thickness / 2);
            Canvas.SetTop(dot, ny * _h - thickness / 2);
            _marks.Children.Add(dot);
        }
        foreach (var (x, y) in _keep) Dot(x, y, Color.FromRgb(0x2F, 0xA0, 0x43));
        foreach (var (x, y) in _remove) Dot(x, y, Color.FromRgb(0xE0, 0x44, 0x3A));
    }

    private void UpdateHint()
    {
        _hint.Text = Tool switch
        {
            BackgroundTool.Keep => "Paint over parts of the subject that are tinted but should stay.",
            BackgroundTool.Remove => "Paint over background that is not tinted but should go.",
            _ => "Drag a box around the subject. The tinted parts will be removed.",
        };
    }

    private static readonly Color RemovedTint = Color.FromArgb(150, 214, 60, 200);

    /// <summary>
    /// A 16-unit white tile with two light grey 8-unit squares on one diagonal, tiled in absolute
    /// units to make a checkerboard.
    /// </summary>
    private static DrawingBrush Checkerboard()
    {
        var squares = new GeometryGroup();
        squares.Children.Add(new RectangleGeometry(new Rect(0, 0, 8, 8)));
        squares.Children.Add(new RectangleGeometry(new Rect(8, 8, 8, 8)));
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD)), null, squares));
        var brush = new DrawingBrush(group) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 16, 16), ViewportUnits = BrushMappingMode.Absolute };
        brush.Freeze();
        return brush;
    }
    #endregion
}
