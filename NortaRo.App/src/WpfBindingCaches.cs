using System.Windows;
using System.Windows.Threading;

namespace NortaRo.App;

/// <summary>Lets views that were closed (a previous document's editors) be collected once the
/// application is idle, instead of lingering until the next allocation burst.</summary>
public static class WpfBindingCaches
{
    private static bool s_queued;

    /// <summary>Queues one collection for when the dispatcher is idle; no-op while one is queued.</summary>
    public static void ReleaseInactiveViewsWhenIdle()
    {
        if (s_queued || Application.Current?.Dispatcher is not { } dispatcher) return;
        s_queued = true;
        dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
        {
            s_queued = false;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        });
    }
}
