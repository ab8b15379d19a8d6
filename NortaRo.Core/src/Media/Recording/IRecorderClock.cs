namespace NortaRo.Core.Media.Recording;

/// <summary>
/// The recording session's source of time.
/// </summary>
public interface IRecorderClock
{
    /// <summary>Elapsed time since the clock started.</summary>
    TimeSpan Now { get; }

    /// <summary>Waits for <paramref name="delay"/>, or until <paramref name="ct"/> is
    /// cancelled — whichever comes first.</summary>
    Task DelayAsync(TimeSpan delay, CancellationToken ct);
}
