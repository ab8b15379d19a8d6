/*
 * Turns the job list exposed by IBackgroundJobs into bindable status properties (busy flag,
 * summary text, progress fraction, per-job details) and a cancel-all command. Refresh recomputes
 * all of them. It runs when the jobs source raises Changed, marshalled onto the dispatcher
 * captured at construction, and on a 250 ms timer that Refresh starts while jobs run and stops
 * once none do. Dispose stops the timer and detaches the Changed handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Jobs;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace NortaRo.App.ViewModels.Media;

public sealed partial class BackgroundJobsViewModel : ObservableObject, IDisposable
{
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromMilliseconds(250);

    private readonly IBackgroundJobs _jobs;
    private readonly DispatcherTimer _timer;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    /// <summary>
    /// Kept so Dispose can unsubscribe this same delegate instance; a new lambda would not match
    /// and the handler would stay attached.
    /// </summary>
    private readonly EventHandler _onChanged;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelAllCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string _text = string.Empty;

    [ObservableProperty]
    private double _fraction;

    [ObservableProperty]
    private bool _isIndeterminate = true;

    [ObservableProperty]
    private string _details = string.Empty;

    public BackgroundJobsViewModel(IBackgroundJobs jobs)
    {
        _jobs = jobs;
        _timer = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Threading.Dispatcher.CurrentDispatcher) { Interval = RefreshInterval };
        _timer.Tick += (_, _) => Refresh();
        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        _onChanged = (_, _) =>
        {
            // BeginInvoke queues Refresh on the constructing thread's dispatcher, so property
            // updates happen there rather than on the thread raising Changed.
            _dispatcher.BeginInvoke(new Action(Refresh));
        };
        jobs.Changed += _onChanged;
    }

    public void Dispose()
    {
        _timer.Stop();
        _jobs.Changed -= _onChanged;
    }

    /// <summary>
    /// Enabled only while IsBusy is true; the attribute on _isBusy re-queries this whenever IsBusy
    /// changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsBusy))]
    private void CancelAll() => _jobs.CancelAll();

    public void Refresh()
    {
        IReadOnlyList<BackgroundJob> all = _jobs.Jobs;
        List<BackgroundJob> running = all.Where(j => j.IsRunning).ToList();

        IsBusy = running.Count > 0;

        if (running.Count == 0)
        {
            // Polling ends here, and the next Changed-driven Refresh that finds running jobs
            // restarts it.
            _timer.Stop();
            BackgroundJob? last = all.FirstOrDefault();
            Text = last == null
                ? string.Empty
                : last.State switch
                {
                    JobState.Completed => last.Title + " finished",
                    JobState.Cancelled => last.Title + " cancelled",
                    JobState.Failed    => last.Title + " failed: " + last.Error,
                    _                  => string.Empty,
                };
            Details = Text;
            Fraction = 0;
            IsIndeterminate = true;
            return;
        }

        if (!_timer.IsEnabled) _timer.Start();

        var determinate = running.Where(j => !j.IsIndeterminate).ToList();
        IsIndeterminate = determinate.Count == 0;
        // Indeterminate jobs are left out of the average, so two determinate jobs at 0.2 and 0.6
        // give 0.4.
        Fraction = determinate.Count == 0 ? 0 : determinate.Average(j => j.Progress);

        BackgroundJob first = running[0];
        // With invariant culture, a Progress of 0.456 becomes " 46%".
        string suffix = first.IsIndeterminate ? string.Empty : string.Create(CultureInfo.InvariantCulture, $" {first.Progress * 100:0}%");
        // A single running job shows its title and percent; more show only a count, such as "3
        // background tasks".
        Text = running.Count == 1 ? first.Title + suffix : $"{running.Count} background tasks";
        Details = string.Join("\n", running.Select(j => j.Title + (j.IsIndeterminate ? string.Empty : string.Create(CultureInfo.InvariantCulture, $" ({j.Progress * 100:0}%)"))));
    }
}
