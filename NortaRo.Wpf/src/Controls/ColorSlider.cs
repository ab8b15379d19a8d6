/*
 * Draws a horizontal rail, either a hue spectrum or a checker-backed opacity ramp of BaseColor,
 * with a thumb at Position in the range 0..1. A mouse press or drag maps the pointer's x to
 * Position and raises Changed for every sample, then Completed on release. Arrow, Home and End
 * keys move Position and raise Changed and Completed together. Callers read Position and, for the
 * opacity rail, set BaseColor.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// One-dimensional slider painted from a gradient: the full hue spectrum
/// (<see cref="IsHue"/>) or a transparent-to-color opacity ramp. Sets
/// Position 0..1.
/// </summary>
public sealed class ColorSlider : FrameworkElement
{
    /// <summary>
    /// AffectsRender makes each Position change redraw the thumb; values outside 0..1 are stored as
    /// given and clamped only when drawn.
    /// </summary>
    public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register(nameof(Position), typeof(double), typeof(ColorSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    /// <summary>
    /// Only the opacity rail uses it, and only its RGB channels; its own alpha is ignored.
    /// </summary>
    public static readonly DependencyProperty BaseColorProperty =
        DependencyProperty.Register(nameof(BaseColor), typeof(Color), typeof(ColorSlider),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// True from a press on this element until its release, so moves and releases that did not
    /// start here are ignored.
    /// </summary>
    private bool _drag;

    public ColorSlider(bool isHue)
    {
        IsHue = isHue;
        Focusable = true;
        Height = 16;
        AutomationProperties.SetName(this, isHue ? "Hue" : "Opacity");
    }

    public bool IsHue { get; }
    public double Position { get => (double)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    public Color BaseColor { get => (Color)GetValue(BaseColorProperty); set => SetValue(BaseColorProperty, value); }

    public event EventHandler? Changed;
    /// <summary>Fires once per user edit (key nudge, drag end) rather than on
    /// every mouse-drag sample.</summary>
    public event EventHandler? Completed;

    /// <summary>Two-tone checkerboard shared by the opacity rail.</summary>
    public static Brush Checker { get; } = MakeChecker();

    /// <summary>
    /// An 8x8 white tile with two 4x4 grey squares on its diagonal, tiled in absolute units; frozen
    /// so the one static brush can be shared.
    /// </summary>
    private static Brush MakeChecker()
    {
        var g = new DrawingGroup();
        g.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 8, 8))));
        g.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(200, 200, 200)), null,
            new GeometryGroup
            {
                Children =
                {
                    new RectangleGeometry(new Rect(0, 0, 4, 4)),
                    new RectangleGeometry(new Rect(4, 4, 4, 4))
                }
            }));
        var b = new DrawingBrush(g) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 8, 8), ViewportUnits = BrushMappingMode.Absolute };
        b.Freeze();
        return b;
    }

    protected override void OnRender(DrawingContext dc)
    {
        // The rail is inset 3 px top and bottom and is at least 2 px tall, so the full-height
        // thumb overhangs it.
        var track = new Rect(0, 3, ActualWidth, Math.Max(2, ActualHeight - 6));
        if (IsHue)
        {
            var stops = new GradientStopCollection();
            // Seven stops with hue i*60 at offset i/6; for example, i=3 puts hue 180 at the
            // middle.
            for (var i = 0; i <= 6; i++)
            {
                var (hr, hg, hb) = ColorMath.FromHsv(i * 60, 1, 1);
                stops.Add(new GradientStop(Color.FromRgb(hr, hg, hb), i / 6.0));
            }
            dc.DrawRectangle(new LinearGradientBrush(stops, 0), null, track);
        }
        else
        {
            // The checker is drawn first so it shows through the transparent end of the ramp.
            dc.DrawRectangle(Checker, null, track);
            var c = BaseColor;
            dc.DrawRectangle(new LinearGradientBrush(Color.FromArgb(0, c.R, c.G, c.B),
                Color.FromArgb(255, c.R, c.G, c.B), 0), null, track);
        }
        dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(90, 0, 0, 0)), 1), track);
        // On a 200 px rail at Position 1, x is 200, and the 6 px thumb's left edge clamps from 197
        // to 194 so the thumb stays inside.
        var x = Math.Clamp(Position, 0, 1) * ActualWidth;
        var thumb = new Rect(Math.Clamp(x - 3, 0, Math.Max(0, ActualWidth - 6)), 0, 6, ActualHeight);
        dc.DrawRoundedRectangle(Brushes.White,
            new Pen(IsKeyboardFocused ? Brushes.DodgerBlue : Brushes.DimGray, IsKeyboardFocused ? 2 : 1),
            thumb, 2, 2);
    }

    private void FromPoint(Point p)
    {
        // Dividing by at least 1 avoids a zero width before layout; x=50 on a 200 px rail gives
        // 0.25.
        Position = Math.Clamp(p.X / Math.Max(1, ActualWidth), 0, 1);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Focus enables the keys and the focus pen; capture keeps the drag going when the pointer
        // leaves the rail.
        Focus();
        _drag = true;
        CaptureMouse();
        FromPoint(e.GetPosition(this));
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_drag) FromPoint(e.GetPosition(this));
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (!_drag) return;
        _drag = false;
        ReleaseMouseCapture();
        Completed?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // The thumb pen depends on IsKeyboardFocused, which does not trigger a redraw by itself.
        InvalidateVisual();
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        InvalidateVisual();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        // Hue moves one degree out of 360 per press, or 15 with Shift; opacity moves by 1%, or 10%
        // with Shift.
        var step = IsHue ? (shift ? 15.0 : 1.0) / 360.0 : (shift ? 0.1 : 0.01);
        switch (e.Key)
        {
            case Key.Left:
            case Key.Down: Position = Math.Max(0, Position - step); break;
            case Key.Right:
            case Key.Up: Position = Math.Min(1, Position + step); break;
            case Key.Home: Position = 0; break;
            case Key.End: Position = 1; break;
            // Other keys return without setting Handled, so Tab and the rest keep their usual
            // behaviour.
            default: return;
        }
        e.Handled = true;
        // A key press is a finished edit, so both events fire.
        Changed?.Invoke(this, EventArgs.Empty);
        Completed?.Invoke(this, EventArgs.Empty);
    }
}
