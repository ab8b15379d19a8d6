namespace NortaRo.App.Services.Busy;

/// <summary>
/// Runs subordinate work behind the busy overlay (see <see cref="BusyService"/>), and holds the
/// overlay off while a dialog is up.
/// </summary>
public interface IBusyService
{
    /// <summary>Runs <paramref name="work"/> with progress and cancellation; its outcome flows back
    /// through the returned task.</summary>
    Task<T> RunAsync<T>(string label, Func<IProgress<BusyProgress>, CancellationToken, Task<T>> work,
        BusyOptions? options = null);

    /// <summary>Keeps the overlay off the screen until the returned scope ends.</summary>
    IDisposable Suspend();
}
