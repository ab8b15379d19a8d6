using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NortaRo.App.Views;

/// <summary>
/// Makes the corner square of a two-scrollbar <see cref="ScrollViewer"/> (the
/// template part named <c>Corner</c>) transparent. <b>Install</b> once at startup
/// and every <c>ScrollViewer</c> is handled as it loads; <see cref="Clear"/>
/// handles a single one directly.
/// </summary>
public static class ScrollCorner
{
    /// <summary>
    /// This guard has no locking, so Install is expected to be called from one thread.
    /// </summary>
    private static bool s_installed;

    /// <summary>Register a process-wide Loaded handler. Safe to call repeatedly.</summary>
    public static void Install()
    {
        if (s_installed) return;
        s_installed = true;
        // A class handler fires for every ScrollViewer in the process, including ones created
        // later. Registering it twice would run Clear twice per load.
        EventManager.RegisterClassHandler(typeof(ScrollViewer),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler((s, _) => { if (s is ScrollViewer sv) Clear(sv); }));
    }

    /// <summary>
    /// True if the corner square was found; it is then transparent.
    /// Idempotent — safe to call any number of times.
    /// </summary>
    public static bool Clear(ScrollViewer sv)
    {
        // FindName only sees template parts once the template is applied. A missing template or a
        // Corner that is not a Rectangle returns false.
        if (!(sv.Template?.FindName("Corner", sv) is Rectangle corner)) return false;
        // Skipping an assignment that changes nothing avoids a needless property change.
        if (!ReferenceEquals(corner.Fill, Brushes.Transparent))
            corner.Fill = Brushes.Transparent;
        return true;
    }
}
