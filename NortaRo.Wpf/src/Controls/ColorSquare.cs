/*
 * Paints a saturation/brightness field for a given Hue and lets the user pick a point in it with
 * the mouse or arrow keys. Saturation runs 0..1 from left to right and Brightness 0..1 from bottom
 * to top. A pointer press or drag sets both and raises Changed for every sample, then Completed on
 * release, while each key press raises both. Hue is only read for painting, and the control never
 * changes it.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Saturation/brightness square for the active hue. X = saturation, Y =
/// brightness (1 at top, matching common swatch conventions).
/// </summary>
public sealed class ColorSquare : FrameworkElement
{
    public static readonly DependencyProperty HueProperty =
        DependencyProperty.Register(nameof(Hue), typeof(double), typeof(ColorSquare),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    /// <summary>
    /// Saturation and Brightness both default to 1, so the cursor starts at the top-right corner.
    /// </summary>
    public static readonly DependencyProperty SaturationProperty =
        DependencyProperty.Register(nameof(Saturation), typeof(double), typeof(ColorSquare),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty BrightnessProperty =
        DependencyProperty.Register(nameof(Brightness), typeof(double), typeof(ColorSquare),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Set by a press on this element and cleared on release, so only drags that start here move
    /// the cursor.
    /// </summary>
    private bool _drag;

    public ColorSquare()
    {
        Focusable = true;
        Height = 120;
        Cursor = Cursors.Cross;
        AutomationProperties.SetName(this, "Saturation and brightness");
    }

    public double Hue { get => (double)GetValue(HueProperty); set => SetValue(HueProperty, value); }
    public double Saturation { get => (double)GetValue(SaturationProperty); set => SetValue(SaturationProperty, value); }
    public double Brightness { get => (double)GetValue(BrightnessProperty); set => SetValue(BrightnessProperty, value); }

    public event EventHandler? Changed;
    /// <summary>Fires once per user edit (key nudge, drag end) rather than on
    /// every mouse-drag sample.</summary>
    public event EventHandler? Completed;

    protected override void OnRender(DrawingContext dc)
    {
        var r = new Rect(0, 0, ActualWidth, ActualHeight);
        // Three layers: the pure hue, then a left-to-right white-to-clear fade for saturation,
        // then a top-to-bottom clear-to-black fade for brightness.
        var (pr, pg, pb) = ColorMath.FromHsv(Hue, 1, 1);
        dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(pr, pg, pb)), null, r);
        dc.DrawRectangle(new LinearGradientBrush(Colors.White, Color.FromArgb(0, 255, 255, 255),
            new Point(0, 0), new Point(1, 0)), null, r);
        dc.DrawRectangle(new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black,
            new Point(0, 0), new Point(0, 1)), null, r);
        // On a 200x120 square, Saturation 0.5 and Brightness 0.75 put the cursor at (100, 30).
        var cursor = new Point(Saturation * ActualWidth, (1 - Brightness) * ActualHeight);
        // A thick black ring under a thin white one keeps the cursor visible on both light and
        // dark areas.
        dc.DrawEllipse(null, new Pen(Brushes.Black, 3), cursor, 6, 6);
        dc.DrawEllipse(null, new Pen(Brushes.White, 1.5), cursor, 6, 6);
        if (IsKeyboardFocused)
            dc.DrawRectangle(null, new Pen(Brushes.DodgerBlue, 2), r);
    }

    private void FromPoint(Point p)
    {
        Saturation = Math.Clamp(p.X / Math.Max(1, ActualWidth), 0, 1);
        // Y is inverted: a point (50, 30) on a 200x120 square gives Saturation 0.25 and Brightness
        // 0.75, and points dragged outside are clamped to the edges.
        Brightness = 1 - Math.Clamp(p.Y / Math.Max(1, ActualHeight), 0, 1);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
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
        // The focus outline depends on IsKeyboardFocused, so the control must redraw when focus
        // changes.
        InvalidateVisual();
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        InvalidateVisual();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Steps are 0.01, or 0.1 with Shift, clamped to 0..1; Up raises brightness because the top
        // is the bright edge.
        var step = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 0.1 : 0.01;
        switch (e.Key)
        {
            case Key.Left: Saturation = Math.Max(0, Saturation - step); break;
            case Key.Right: Saturation = Math.Min(1, Saturation + step); break;
            case Key.Up: Brightness = Math.Min(1, Brightness + step); break;
            case Key.Down: Brightness = Math.Max(0, Brightness - step); break;
            // Other keys are left unhandled so they keep their usual behaviour.
            default: return;
        }
        e.Handled = true;
        Changed?.Invoke(this, EventArgs.Empty);
        Completed?.Invoke(this, EventArgs.Empty);
    }
}
