/*
 * Runs a delegate on a newly created STA thread and exposes its outcome as a task, mapping a
 * result, a cancellation or an exception onto that task.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NortaRo.Wpf.Export;

/// <summary>Runs work on an STA thread — WPF objects are not free-threaded, the pool is MTA.</summary>
public static class StaRunner
{
    public static Task<T> RunAsync<T>(Func<T> work, CancellationToken cancellation = default)
    {
        // Continuations run asynchronously so awaiting code does not execute on the worker thread
        // before its dispatcher has been shut down.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            // The token is checked only once, before work starts; after that, the work itself must
            // observe it.
            try { cancellation.ThrowIfCancellationRequested(); tcs.SetResult(work()); }
            catch (OperationCanceledException) { tcs.SetCanceled(cancellation); }
            catch (Exception exception) { tcs.SetException(exception); }
            finally { Dispatcher.FromThread(Thread.CurrentThread)?.InvokeShutdown(); }
        })
        { IsBackground = true, Name = "NortaRo export" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }
}
