using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaRo.Core.Jobs;

/// <summary>
/// Runs long operations on a background task and lets any view show them and cancel them.
///
/// <para>This is deliberately small. It is a registry of in-flight jobs, not a work queue
/// with a scheduler.</para>
/// </summary>
public sealed class BackgroundJobs : IBackgroundJobs
{
    /// <summary>How many finished jobs to remember for the panel to explain a recent failure.</summary>
    public const int FinishedHistory = 10;

    private readonly object _gate = new();
    private readonly List<BackgroundJob> _jobs = [];

    /// <summary>
    /// Raised on whatever thread a job changed state or progressed on. Subscribers marshal —
    /// this object has no notion of a UI and must not acquire one.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>A copy, so enumerating it cannot race a job beginning or ending.</summary>
    public IReadOnlyList<BackgroundJob> Jobs
    {
        get
        {
            lock (_gate)
            {
                return [.. _jobs];
            }
        }
    }

    /// <summary>How many are still running — what an idle status line shows.</summary>
    public int RunningCount
    {
        get
        {
            lock (_gate)
            {
                return _jobs.Count(static j => j.IsRunning);
            }
        }
    }

    /// <summary>
    /// Runs <paramref name="work"/> on a background task, showing it until it finishes.
    /// Cancellation and failure both end the job and are rethrown to the awaiting caller
    /// through the returned task.
    /// </summary>
    public async Task<T> RunAsync<T>(string title, Func<IJobContext, Task<T>> work)
    {
        var job = new BackgroundJob(title);
        lock (_gate)
        {
            // Newest first, so the panel lists recent jobs at the top and Trim keeps the newest
            // finished ones.
            _jobs.Insert(0, job);
        }

        // Raised outside the lock so a handler that reads Jobs or RunningCount cannot deadlock.
        Changed?.Invoke(this, EventArgs.Empty);

        try
        {
            // The token only stops the task from starting; once the work runs, it must watch the
            // token itself to stop early.
            T result = await Task.Run(() => work(job), job.Token).ConfigureAwait(false);
            // A job that never reported progress still ends as a full bar on success.
            job.Report(1);
            job.State = JobState.Succeeded;
            return result;
        }
        catch (OperationCanceledException)
        {
            // Caught before the general handler so a cancellation is never recorded as a failure
            // with an error message.
            job.State = JobState.Cancelled;
            throw;
        }
        catch (Exception ex)
        {
            job.Error = ex.Message;
            job.State = JobState.Failed;
            throw;
        }
        finally
        {
            // Disposal, trimming and the final notification run on every outcome, including a
            // rethrown failure.
            job.Dispose();
            Trim();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <inheritdoc />
    public Task RunAsync(string title, Func<IJobContext, Task> work) =>
        RunAsync(title, async ctx =>
        {
            // Wraps the untyped work so both overloads share one tracking path; the true result is
            // discarded.
            await work(ctx).ConfigureAwait(false);
            return true;
        });

    /// <summary>Cancels everything still running — for a project being closed.</summary>
    public void CancelAll()
    {
        // Jobs is a snapshot, so cancelling cannot race the list changing while it is enumerated.
        foreach (BackgroundJob job in Jobs.Where(static j => j.IsRunning))
        {
            job.Cancel();
        }
    }

    /// <summary>Forgets every finished job.</summary>
    public void ClearFinished()
    {
        lock (_gate)
        {
            // Running jobs stay, since they are still in flight and their runner will trim them
            // when they end.
            _jobs.RemoveAll(static j => !j.IsRunning);
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Caps finished history so a long session does not accrete unboundedly.</summary>
    private void Trim()
    {
        lock (_gate)
        {
            int finished = 0;
            for (int i = 0; i < _jobs.Count; i++)
            {
                if (_jobs[i].IsRunning) continue;
                // Counting runs from newest to oldest, so with 12 finished jobs the 11th and 12th,
                // the oldest two, are removed.
                if (++finished > FinishedHistory)
                {
                    _jobs.RemoveAt(i);
                    // Steps back so the element that slid into this index is not skipped.
                    i--;
                }
            }
        }
    }
}
