/*
 * Covers every monitor with a nearly transparent topmost window and samples the screen pixel under
 * the cursor through GDI on load and on each mouse move, showing it as a swatch and formatted text
 * in a tip that follows the pointer. A left click samples once more, stores that color in Result
 * and closes; a right click or Escape closes with Result left null. PixelAt reads one screen pixel
 * and can be called without the window.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The full-desktop dropper overlay: a borderless, layered, topmost window that
/// tracks the cursor across every monitor, samples the GDI pixel under it (the
/// presentation stack can't read pixels outside its own surfaces), and shows a
/// swatch+hex loupe.
/// </summary>
public sealed class EyedropperWindow : Window
{
    private Color _current;

    [DllImport("user32.dll")] private static extern bool GetCursorPos(out POINT p);
    [DllImport("user32.dll")] private static extern nint GetDC(nint hwnd);
    [DllImport("user32.dll")] private static extern int ReleaseDC(nint hwnd, nint dc);
    [DllImport("gdi32.dll")] private static extern uint GetPixel(nint dc, int x, int y);
    private struct POINT { public int X, Y; }

    /// <summary>Picked color, or null when the user cancels.</summary>
    public Color? Result { get; private set; }

    private readonly Border _tip = new()
    {
        BorderBrush = Brushes.Black,
        BorderThickness = new Thickness(1),
        Background = Brushes.White,
        Padding = new Thickness(4, 2, 4, 2),
        CornerRadius = new CornerRadius(3),
    };
    private readonly Border _chip = new()
    {
        Width = 16, Height = 16,
        BorderBrush = Brushes.Black, BorderThickness = new Thickness(1),
        Margin = new Thickness(0, 0, 6, 0),
    };
    private readonly TextBlock _label = new() { FontFamily = new FontFamily("Consolas"), Foreground = Brushes.Black };

    public EyedropperWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Topmost = true;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)); // near-invisible but hit-testable
        // Virtual-screen bounds span all monitors, including ones at negative coordinates, so
        // moves and clicks are caught anywhere.
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
        Cursor = Cursors.Cross;

        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        stack.Children.Add(_chip);
        stack.Children.Add(_label);
        _tip.Child = stack;
        // Keeps the tip from taking mouse events, so they always reach the window.
        _tip.IsHitTestVisible = false;
        var canvas = new Canvas();
        canvas.Children.Add(_tip);
        Content = canvas;

        MouseMove += (_, e) =>
        {
            Sample();
            var p = e.GetPosition(this);
            // Offsetting by 18 keeps the tip clear of the cursor.
            Canvas.SetLeft(_tip, p.X + 18);
            Canvas.SetTop(_tip, p.Y + 18);
        };
        // Samples again so Result matches the pixel at click time, not the last move.
        MouseLeftButtonDown += (_, e) => { Sample(); Result = _current; e.Handled = true; Close(); };
        MouseRightButtonDown += (_, _) => { Close(); };
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        // Activating and focusing lets KeyDown see Escape, and the first Sample fills the tip
        // before any move.
        Loaded += (_, _) => { Activate(); Focus(); Sample(); };
    }

    /// <summary>GDI pixel under a virtual-screen physical pixel.</summary>
    public static Color PixelAt(int x, int y)
    {
        // A zero window handle gives the whole-screen DC, which the finally block releases even if
        // reading fails.
        var dc = GetDC(nint.Zero);
        try
        {
            var px = GetPixel(dc, x, y);
            // The pixel is packed with red in the low byte: 0x00336699 gives R 0x99, G 0x66, B
            // 0x33.
            return Color.FromRgb((byte)(px & 0xFF), (byte)((px >> 8) & 0xFF), (byte)((px >> 16) & 0xFF));
        }
        finally { ReleaseDC(nint.Zero, dc); }
    }

    private void Sample()
    {
        // If the cursor position can't be read, the previous color and tip stay.
        if (!GetCursorPos(out var p)) return;
        _current = PixelAt(p.X, p.Y);
        _chip.Background = new SolidColorBrush(_current);
        _label.Text = NortaRo.Core.Model.ColorValue.Format(_current.R, _current.G, _current.B, 255);
    }
}
