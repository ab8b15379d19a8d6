using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

namespace NortaRo.App.Services.Busy;

/// <summary>
/// The overlay's state: what it says, the determinate part, the Cancel button,
/// and whether it is on screen at all.
/// </summary>
public sealed partial class BusyState : ObservableObject
{
    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private bool _isBlocking;
    [ObservableProperty] private string _label = string.Empty;
    [ObservableProperty] private string _detail = string.Empty;

    /// <summary>The determinate part, 0–1. Ignored while <see cref="IsIndeterminate"/>.</summary>
    [ObservableProperty] private double _fraction;

    /// <summary>True while no fraction is known, so the bar pulses.</summary>
    [ObservableProperty] private bool _isIndeterminate = true;

    /// <summary>The fraction as text ("37 %"), or empty while indeterminate.</summary>
    [ObservableProperty] private string _percentText = string.Empty;

    /// <summary>
    /// Changing either flag re-queries CancelCommand, so the button greys out the moment cancelling
    /// starts or the run stops offering it.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
    private bool _canCancel;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
    private bool _isCancelling;

    /// <summary>What the overlay's Cancel button does. Executable only while <see cref="CanCancel"/> and not for a second press.</summary>
    [RelayCommand(CanExecute = nameof(CanRunCancel))]
    private void Cancel()
    {
        // Guards direct calls as well as the command, so a second press never invokes the cancel
        // action twice.
        if (!CanCancel || IsCancelling) { return; }
        IsCancelling = true;
        CancelAction?.Invoke();
    }

    private bool CanRunCancel() => CanCancel && !IsCancelling;

    internal Action? CancelAction { get; set; }
}

/// <summary>
/// One busy window shared by the whole application. Operations may overlap;
/// the overlay shows the latest one that has run long enough to be shown.
/// </summary>
public sealed class BusyService : IBusyService
{
    /// <summary>
    /// Order matters: the last shown entry is the one the overlay displays. Not synchronised, so
    /// RunAsync and Suspend are expected on the UI thread.
    /// </summary>
    private readonly List<Operation> _ops = new();
    private IDisposable? _host;
    private int _suspended;

    /// <summary>The singleton every window shows and drives.</summary>
    public static BusyService Shared { get; } = new()
    {
        HostFactory = BusyOverlayHost.Attach,
    };

    /// <summary>Produces the window that carries this service's <see cref="BusyService.State"/>.</summary>
    public Func<Window?, BusyState, IDisposable>? HostFactory { get; set; }

    /// <summary>
    /// The overlay stays away until an operation has run this long, so quick
    /// commands never put a window between the user and a control they just
    /// used. Zero shows it at once.
    /// </summary>
    public TimeSpan ShowDelay { get; set; } = TimeSpan.FromMilliseconds(300);

    /// <summary>The state the overlay binds to.</summary>
    public BusyState State { get; } = new();

    /// <summary>True while any operation runs.</summary>
    public bool IsBusy => _ops.Count > 0;

    /// <summary>
    /// Operations in flight, counting ones too quick to show.
    /// </summary>
    public int Depth => _ops.Count;

    /// <summary>Whether the overlay is held off the screen by <see cref="Suspend"/>.</summary>
    public bool IsSuspended => _suspended > 0;

    /// <summary>
    /// Runs <paramref name="work"/> as a subordinate task: the overlay goes up
    /// (at once, or after <see cref="ShowDelay"/> for a quick one), the caller
    /// gets an <see cref="IProgress{BusyProgress}"/>, and the outcome —
    /// result, exception, or cancellation — flows back through the returned
    /// task unchanged, so the caller's own error handling still applies.
    /// </summary>
    public async Task<T> RunAsync<T>(
        string label,
        Func<IProgress<BusyProgress>, CancellationToken, Task<T>> work,
        BusyOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(work);
        options ??= new BusyOptions();

        // The operation captures the current synchronization context here, so progress from other
        // threads is later posted back to this thread.
        var op = new Operation(this, label, options);
        _ops.Add(op);

        // Only the first concurrent operation creates the host window; nested runs reuse it.
        if (_ops.Count == 1)
        {
            State.IsBlocking = true;
            // A host that fails to appear is logged and skipped; the work still runs without an
            // overlay.
            try { _host = HostFactory?.Invoke(options.Owner, State); }
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
            {
                Log.Warning(ex, "Busy overlay could not be shown");
                _host = null;
            }
            catch
            {
                _ops.Remove(op);
                op.Dispose();
                State.IsBlocking = false;
                throw;
            }
        }

        Refresh();

        // Work can throw synchronously before it returns a task; the outcome
        // must come back through the task, not from this call site.
        Task<T> task;
        // Exceptions thrown before the work returns a task are turned into a faulted task, so the
        // finally below still removes the operation.
        try { task = work(op.Progress, op.Token); }
        catch (Exception ex) { task = Task.FromException<T>(ex); }

        try
        {
            // Work that already finished never waits for the delay and is never shown.
            if (!task.IsCompleted)
            {
                var delay = Task.Delay(ShowDelay);
                // The operation is shown only if the delay won and it is still listed; with
                // ShowDelay 300 ms, a run finishing at 250 ms never appears.
                if (await Task.WhenAny(task, delay).ConfigureAwait(true) == delay
                    && !task.IsCompleted && _ops.Contains(op))
                {
                    op.Shown = true;
                    Refresh();
                }
            }

            return await task.ConfigureAwait(true);
        }
        finally
        {
            // Runs on success, fault and cancellation alike, so the stack never keeps a finished
            // operation.
            _ops.Remove(op);
            op.Dispose();
            if (_ops.Count == 0)
            {
                // The host is detached and the state cleared before disposal, so a re-entrant run
                // started during Dispose creates a fresh host.
                var host = _host;
                _host = null;
                State.IsBlocking = false;
                Refresh();
                host?.Dispose();
            }
            else
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// Holds the overlay off the screen for the scope's lifetime. Reference
    /// counted; the overlay returns when the last scope ends.
    /// </summary>
    public IDisposable Suspend()
    {
        // Counted, so nested Suspend scopes keep the overlay down until every one has ended.
        _suspended++;
        Refresh();
        return new SuspendScope(this);
    }

    /// <summary>
    /// Brings <see cref="State"/> in line with the operations still running:
    /// the latest shown one sets the overlay's words; with none shown, or while
    /// suspended, the overlay is down.
    /// </summary>
    private void Refresh()
    {
        // Picks the most recent operation that has been shown; an earlier shown one takes over
        // when a later one ends.
        var top = _suspended > 0 ? null : _ops.LastOrDefault(o => o.Shown);
        if (top is null)
        {
            State.IsVisible = false;
            // Clearing the action means a stale Cancel press cannot reach an operation that is no
            // longer on top.
            State.CancelAction = null;
            State.CanCancel = false;
            return;
        }

        State.Label = top.Label;
        var latest = top.Latest;
        State.Detail = latest.Message ?? string.Empty;
        // NaN counts as unknown and gives the pulsing bar; other values are clamped, so 1.4 shows
        // "100 %" and -0.2 shows "0 %".
        if (latest.Fraction is { } f && !double.IsNaN(f))
        {
            State.Fraction = Math.Clamp(f, 0, 1);
            State.IsIndeterminate = false;
            State.PercentText = $"{Math.Round(State.Fraction * 100):0} %";
        }
        else
        {
            State.IsIndeterminate = true;
            State.PercentText = string.Empty;
        }

        State.CanCancel = top.CanCancel;
        State.IsCancelling = top.CancelRequested;
        // Only cancellable runs expose their Cancel; otherwise the button has nothing to call.
        State.CancelAction = top.CanCancel ? top.Cancel : null;
        State.IsVisible = true;
    }

    /// <summary>Ends its <see cref="BusyService.Suspend"/> scope.</summary>
    private sealed class SuspendScope(BusyService owner) : IDisposable
    {
        private bool _done;

        public void Dispose()
        {
            // Disposing twice must not decrement the count twice, or another scope's suspension
            // would end early.
            if (_done) { return; }
            _done = true;
            owner._suspended--;
            owner.Refresh();
        }
    }

    /// <summary>
    /// One in-flight operation: its label, whether it may be cancelled, what it
    /// has reported last, and the token the work watches. Reports coalesce —
    /// the answer is the latest value, however fast it arrives.
    /// </summary>
    private sealed class Operation : IDisposable
    {
        private readonly BusyService _owner;
        private readonly CancellationTokenSource _cts;
        private readonly SynchronizationContext? _context;
        private BusyProgress _latest;
        private int _posted;

        public Operation(BusyService owner, string label, BusyOptions options)
        {
            _owner = owner;
            Label = label;
            CanCancel = options.CanCancel;
            // Linked, so either the caller's token or the overlay's button cancels the work
            // through a single token.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(options.Cancellation);
            _context = SynchronizationContext.Current;
            Progress = new Reporter(this);
        }

        public string Label { get; }
        public bool CanCancel { get; }
        public bool Shown { get; set; }
        public bool CancelRequested { get; private set; }
        public CancellationToken Token => _cts.Token;
        public IProgress<BusyProgress> Progress { get; }
        public BusyProgress Latest => _latest;

        public void Cancel()
        {
            CancelRequested = true;
            // The source may already be disposed if the run ended between the press and this call.
            try { _cts.Cancel(); }
            catch (ObjectDisposedException) { }
            _owner.Refresh();
        }

        private void Report(BusyProgress value)
        {
            // Always stored first, so a posted update that is already queued applies the newest
            // value, not the one that queued it.
            _latest = value;

            // Same-context (the UI thread) or no context: apply inline. Other
            // threads coalesce into one posted update — posting each report
            // would queue every intermediate word.
            if (_context is null || ReferenceEquals(_context, SynchronizationContext.Current))
            {
                Apply();
                return;
            }

            // At most one post is pending; later reports only overwrite _latest and ride along
            // with it.
            if (Interlocked.Exchange(ref _posted, 1) == 1) { return; }
            _context.Post(_ =>
            {
                // The flag is cleared before applying, so a report arriving during Apply queues a
                // fresh post instead of being lost.
                Volatile.Write(ref _posted, 0);
                Apply();
            }, null);
        }

        private void Apply()
        {
            // Reports from unshown or finished operations do not touch the overlay.
            if (Shown && _owner._ops.Contains(this)) { _owner.Refresh(); }
        }

        public void Dispose() => _cts.Dispose();

        private sealed class Reporter(Operation op) : IProgress<BusyProgress>
        {
            public void Report(BusyProgress value) => op.Report(value);
        }
    }
}
