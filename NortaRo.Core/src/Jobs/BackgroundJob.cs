using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Jobs;

/// <summary>One unit of background work, observable so it can be shown live. Built only by <see cref="BackgroundJobs"/>.</summary>
public sealed class BackgroundJob : ObservableObject, IJobContext
{
    private readonly System.Threading.CancellationTokenSource _cts = new();
    private double _progress;
    private bool _isIndeterminate = true;
    private JobState _state;
    private string _message = string.Empty;
    private string? _error;

    /// <summary>
    /// Only BackgroundJobs constructs a job, so every instance is registered before its work
    /// starts.
    /// </summary>
    internal BackgroundJob(string title) => Title = title;

    public string Title { get; }

    /// <summary>0..1 — only meaningful when <see cref="IsIndeterminate"/> is false.</summary>
    public double Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    /// <summary>True until the work reports a fraction; the UI then shows the spinner rather than a bar.</summary>
    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set => SetProperty(ref _isIndeterminate, value);
    }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    public JobState State
    {
        get => _state;
        internal set
        {
            // IsRunning is derived from State, so it has to be announced whenever State actually
            // changes.
            if (SetProperty(ref _state, value))
            {
                OnPropertyChanged(nameof(IsRunning));
            }
        }
    }

    public bool IsRunning => State == JobState.Running;

    public string? Error
    {
        get => _error;
        internal set => SetProperty(ref _error, value);
    }

    public System.Threading.CancellationToken Token => _cts.Token;

    public void Cancel()
    {
        try
        {
            _cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // A job can finish and be disposed between the check and the cancel.
        }
    }

    public void Report(double fraction)
    {
        // Switching to determinate before setting the value lets a UI bound to both never draw a
        // bar with a stale fraction.
        IsIndeterminate = false;
        // NaN or infinity becomes 0, and anything else is clamped to 0..1; for example 1.7 shows
        // as a full bar and -0.2 as empty.
        Progress = Math.Clamp(double.IsFinite(fraction) ? fraction : 0, 0, 1);
    }

    public void SetMessage(string message) => Message = message;

    /// <summary>
    /// After this, Token must not be read; Cancel copes with the disposed source.
    /// </summary>
    internal void Dispose() => _cts.Dispose();
}
