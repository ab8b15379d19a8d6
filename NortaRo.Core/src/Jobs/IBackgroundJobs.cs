namespace NortaRo.Core.Jobs;

/// <summary>Where a job's work reports progress and reads its cancellation (<see cref="BackgroundJob"/>).</summary>
public interface IJobContext
{
    System.Threading.CancellationToken Token { get; }

    /// <summary>A fraction 0..1 of the work done.</summary>
    void Report(double fraction);

    void SetMessage(string message);
}

/// <summary>The registry of running background jobs (<see cref="BackgroundJobs"/>).</summary>
public interface IBackgroundJobs
{
    /// <summary>Raised when a job begins, changes state or ends.</summary>
    event EventHandler? Changed;

    IReadOnlyList<BackgroundJob> Jobs { get; }

    int RunningCount { get; }

    Task<T> RunAsync<T>(string title, Func<IJobContext, Task<T>> work);

    Task RunAsync(string title, Func<IJobContext, Task> work);

    void CancelAll();

    void ClearFinished();
}

/// <summary>Where a background job stands.</summary>
public enum JobState
{
    Running,
    Succeeded,
    Cancelled,
    Failed,
    Completed = Succeeded,
}
