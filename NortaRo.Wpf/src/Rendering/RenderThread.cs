using System.Threading.Tasks;
using System.Windows.Threading;

namespace NortaRo.Wpf.Rendering;

// WPF elements are STA and bound to the dispatcher that created them, so every
// render runs on one dedicated STA thread with its own Dispatcher.
public sealed class RenderThread : System.IDisposable
{
    private readonly System.Threading.Thread _thread;
    /// <summary>
    /// Set on the new thread before _ready is signalled; the constructor waits, so it is never read
    /// unassigned.
    /// </summary>
    private Dispatcher _dispatcher = default!;
    private readonly System.Threading.ManualResetEventSlim _ready = new();

    public RenderThread()
    {
        _thread = new System.Threading.Thread(() =>
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _ready.Set();
            Dispatcher.Run();
        })
        { IsBackground = true, Name = "NortaRo render thread" };
        // STA must be set before Start.
        _thread.SetApartmentState(System.Threading.ApartmentState.STA);
        _thread.Start();
        _ready.Wait();
    }

    public int ThreadId => _thread.ManagedThreadId;
    /// <summary>
    /// Work is queued to the render dispatcher; the task completes with its result or exception.
    /// </summary>
    public Task<T> Run<T>(System.Func<T> f) => _dispatcher.InvokeAsync(f).Task;
    public void Dispose() => _dispatcher?.InvokeShutdown();
}
