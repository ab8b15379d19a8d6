using System.Windows.Input;
using System.Windows.Media.Imaging;
using NortaRo.Core.Media.Recording;

namespace NortaRo.App.Services.Recording;

/// <summary>Takes pictures of the screen: a region, or one window, and lists the windows that can
/// be taken.</summary>
public interface IScreenCapture
{
    IReadOnlyList<RecordableWindow> ListWindows();

    BitmapSource CaptureWindow(RecordableWindow window);

    BitmapSource CaptureRegion(ScreenRegion region);
}

/// <summary>The screens' areas in screen pixels.</summary>
public interface IScreenInfo
{
    /// <summary>The area that covers every screen.</summary>
    ScreenRegion VirtualScreen { get; }

    /// <summary>The main screen.</summary>
    ScreenRegion PrimaryScreen { get; }
}

/// <summary>A key combination that works while another program has the focus.</summary>
public interface IGlobalHotkey
{
    /// <summary>Calls <paramref name="pressed"/> on the combination until the returned
    /// registration is disposed; null when the combination cannot be registered.</summary>
    IDisposable? Register(ModifierKeys modifiers, Key key, Action pressed);
}

/// <summary>Reports the mouse clicks made anywhere on the screen, in screen pixels.</summary>
public interface IClickHook
{
    /// <summary>Reports clicks until the returned session is disposed; null when the hook cannot
    /// be installed.</summary>
    IDisposable? Start(Action<int, int> clicked);
}

/// <summary>Reports the keys typed anywhere: a character, or the name of a non-character key.</summary>
public interface IKeyHook
{
    /// <summary>Reports keys until the returned session is disposed (text, and whether it is a
    /// typed character); null when the hook cannot be installed.</summary>
    IDisposable? Start(Action<string, bool> typed);
}

/// <summary>Reads a microphone's level for the meter.</summary>
public interface IMicLevelSource : IDisposable
{
    /// <summary>Starts reporting peaks (0 to 1) of the named microphone; false when it cannot be opened.</summary>
    bool Start(string microphone, Action<double> peak);

    void Stop();
}
