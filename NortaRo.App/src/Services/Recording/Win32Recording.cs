using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Recording;
using NortaRo.Core.Media.Recording;

namespace NortaRo.App.Services.Recording;

/// <summary>Builds the screen recorder with the parts the running Windows desktop provides.</summary>
public static class RecordingServices
{
    public static RecordScreenViewModel CreateViewModel(MediaServices media)
    {
        var screen = new Win32Screen();
        return new RecordScreenViewModel(new ScreenRecorder(media.Runner), new RegionPicker(screen),
            new GdiScreenCapture(screen), new FfmpegAudioInputCatalog(media.Runner), screen,
            new Win32GlobalHotkey(), media.Locator, cameras: new FfmpegVideoInputCatalog(media.Runner))
        {
            MicLevelSource = new WaveInMicLevelSource(),
            ClickHook = new NortaRo.App.Views.Win32ClickHook(),
            KeyHook = new Win32KeyHook(),
            KeystrokeFont = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "segoeui.ttf"),
        };
    }
}

/// <summary>The screens' areas, from the system metrics, in screen pixels.</summary>
public sealed class Win32Screen : IScreenInfo
{
    public ScreenRegion VirtualScreen => new(
        Native.GetSystemMetrics(Native.SM_XVIRTUALSCREEN), Native.GetSystemMetrics(Native.SM_YVIRTUALSCREEN),
        Native.GetSystemMetrics(Native.SM_CXVIRTUALSCREEN), Native.GetSystemMetrics(Native.SM_CYVIRTUALSCREEN));

    public ScreenRegion PrimaryScreen => new(0, 0,
        Native.GetSystemMetrics(Native.SM_CXSCREEN), Native.GetSystemMetrics(Native.SM_CYSCREEN));
}

/// <summary>Takes pictures of the screen with GDI, and lists the windows that can be taken.</summary>
public sealed class GdiScreenCapture : IScreenCapture, IWindowCatalog
{
    private readonly IScreenInfo _screen;

    public GdiScreenCapture(IScreenInfo screen) => _screen = screen;

    public IReadOnlyList<RecordableWindow> List() => ListWindows();

    /// <summary>The visible, titled, not minimised top-level windows, front to back, each cut to the desktop.</summary>
    public IReadOnlyList<RecordableWindow> ListWindows()
    {
        var desktop = _screen.VirtualScreen;
        var windows = new List<RecordableWindow>();
        Native.EnumWindows((hwnd, _) =>
        {
            var length = Native.GetWindowTextLength(hwnd);
            if (length == 0 || !Native.IsWindowVisible(hwnd) || Native.IsIconic(hwnd)
                || !Native.GetWindowRect(hwnd, out var r)) return true;
            var title = new StringBuilder(length + 1);
            Native.GetWindowText(hwnd, title, title.Capacity);
            var left = Math.Max(r.Left, desktop.X);
            var top = Math.Max(r.Top, desktop.Y);
            var right = Math.Min(r.Right, desktop.X + desktop.Width);
            var bottom = Math.Min(r.Bottom, desktop.Y + desktop.Height);
            if (right > left && bottom > top)
                windows.Add(new RecordableWindow(title.ToString(), new ScreenRegion(left, top, right - left, bottom - top), hwnd));
            return true;
        }, IntPtr.Zero);
        return windows;
    }

    public BitmapSource CaptureWindow(RecordableWindow window) => CaptureRegion(window.Bounds);

    public BitmapSource CaptureRegion(ScreenRegion region)
    {
        var screenDc = Native.GetDC(IntPtr.Zero);
        var memoryDc = Native.CreateCompatibleDC(screenDc);
        var bitmap = Native.CreateCompatibleBitmap(screenDc, region.Width, region.Height);
        var old = Native.SelectObject(memoryDc, bitmap);
        try
        {
            if (!Native.BitBlt(memoryDc, 0, 0, region.Width, region.Height, screenDc, region.X, region.Y,
                    Native.SRCCOPY | Native.CAPTUREBLT))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            var picture = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            picture.Freeze();
            return picture;
        }
        finally
        {
            Native.SelectObject(memoryDc, old);
            Native.DeleteObject(bitmap);
            Native.DeleteDC(memoryDc);
            Native.ReleaseDC(IntPtr.Zero, screenDc);
        }
    }

    /// <summary>Writes the picture as a PNG file and returns its path.</summary>
    public static string SavePng(BitmapSource picture, string path)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(picture));
        using var file = File.Create(path);
        encoder.Save(file);
        return path;
    }

    /// <summary>A file for a screenshot taken at <paramref name="taken"/>, in the temp folder.</summary>
    public static string TempPath(DateTime taken) =>
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NortaRo", $"Screenshot {taken:yyyy-MM-dd HHmmss}.png");
}

/// <summary>Lets the user drag out an area over the whole desktop; Esc or a right click cancels.</summary>
public sealed class RegionPicker : IRegionPicker
{
    private readonly IScreenInfo _screen;

    public RegionPicker(IScreenInfo screen) => _screen = screen;

    public Task<ScreenRegion?> PickAsync(CancellationToken ct = default)
    {
        var done = new TaskCompletionSource<ScreenRegion?>();
        var desktop = _screen.VirtualScreen;
        var box = new Rectangle { Stroke = Brushes.Red, StrokeThickness = 2, Visibility = Visibility.Collapsed };
        var canvas = new Canvas { Background = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0)), Cursor = Cursors.Cross };
        canvas.Children.Add(box);
        var window = new Window
        {
            WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent,
            Topmost = true, ShowInTaskbar = false, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.Manual, Content = canvas,
            Left = SystemParameters.VirtualScreenLeft, Top = SystemParameters.VirtualScreenTop,
            Width = SystemParameters.VirtualScreenWidth, Height = SystemParameters.VirtualScreenHeight,
        };
        Point? start = null;
        Rect Dragged(Point end) => new(start!.Value, end);
        void Finish(ScreenRegion? region)
        {
            done.TrySetResult(region);
            window.Close();
        }
        canvas.MouseLeftButtonDown += (_, e) =>
        {
            start = e.GetPosition(canvas);
            canvas.CaptureMouse();
        };
        canvas.MouseMove += (_, e) =>
        {
            if (start is null) return;
            var r = Dragged(e.GetPosition(canvas));
            Canvas.SetLeft(box, r.X);
            Canvas.SetTop(box, r.Y);
            box.Width = r.Width;
            box.Height = r.Height;
            box.Visibility = Visibility.Visible;
        };
        canvas.MouseLeftButtonUp += (_, e) =>
        {
            if (start is null) return;
            canvas.ReleaseMouseCapture();
            // The window spans the desktop, so its units scale to the desktop's pixels.
            var r = Dragged(e.GetPosition(canvas));
            double sx = desktop.Width / canvas.ActualWidth, sy = desktop.Height / canvas.ActualHeight;
            var width = (int)Math.Round(r.Width * sx);
            var height = (int)Math.Round(r.Height * sy);
            Finish(width > 0 && height > 0
                ? new ScreenRegion(desktop.X + (int)Math.Round(r.X * sx), desktop.Y + (int)Math.Round(r.Y * sy), width, height)
                : null);
        };
        canvas.MouseRightButtonUp += (_, _) => Finish(null);
        window.KeyDown += (_, e) => { if (e.Key == Key.Escape) Finish(null); };
        window.Closed += (_, _) => done.TrySetResult(null);
        ct.Register(() => window.Dispatcher.BeginInvoke(() => Finish(null)));
        window.Show();
        window.Activate();
        return done.Task;
    }
}

/// <summary>Key combinations registered with Windows, reported through a message-only window.</summary>
public sealed class Win32GlobalHotkey : IGlobalHotkey
{
    private static int s_nextId = 0x5100;

    public IDisposable? Register(ModifierKeys modifiers, Key key, Action pressed)
    {
        var source = new HwndSource(new HwndSourceParameters("NortaRo hotkey") { ParentWindow = Native.HWND_MESSAGE });
        var id = Interlocked.Increment(ref s_nextId);
        // ModifierKeys has the same bit values as the MOD_ flags Windows takes.
        if (!Native.RegisterHotKey(source.Handle, id, (uint)modifiers | Native.MOD_NOREPEAT,
                (uint)KeyInterop.VirtualKeyFromKey(key)))
        {
            source.Dispose();
            return null;
        }
        source.AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
        {
            if (msg == Native.WM_HOTKEY && wParam.ToInt32() == id)
            {
                pressed();
                handled = true;
            }
            return IntPtr.Zero;
        });
        return new Registration(() =>
        {
            Native.UnregisterHotKey(source.Handle, id);
            source.Dispose();
        });
    }

    private sealed class Registration(Action release) : IDisposable
    {
        private Action? _release = release;

        public void Dispose()
        {
            _release?.Invoke();
            _release = null;
        }
    }
}

internal static class Native
{
    public const int SM_CXSCREEN = 0, SM_CYSCREEN = 1;
    public const int SM_XVIRTUALSCREEN = 76, SM_YVIRTUALSCREEN = 77, SM_CXVIRTUALSCREEN = 78, SM_CYVIRTUALSCREEN = 79;
    public const int SRCCOPY = 0x00CC0020, CAPTUREBLT = 0x40000000;
    public const int WM_HOTKEY = 0x0312;
    public const uint MOD_NOREPEAT = 0x4000;
    public static readonly IntPtr HWND_MESSAGE = new(-3);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    [DllImport("user32.dll")] public static extern int GetSystemMetrics(int index);
    [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);
    [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr hwnd);
    [DllImport("user32.dll")] public static extern bool IsIconic(IntPtr hwnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowTextLength(IntPtr hwnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int max);
    [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);
    [DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hwnd);
    [DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);
    [DllImport("user32.dll", SetLastError = true)] public static extern bool RegisterHotKey(IntPtr hwnd, int id, uint modifiers, uint key);
    [DllImport("user32.dll")] public static extern bool UnregisterHotKey(IntPtr hwnd, int id);
    [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr dc);
    [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleBitmap(IntPtr dc, int width, int height);
    [DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);
    [DllImport("gdi32.dll", SetLastError = true)] public static extern bool BitBlt(IntPtr dest, int x, int y, int width, int height, IntPtr src, int sx, int sy, int rop);
    [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr obj);
    [DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr dc);
}
