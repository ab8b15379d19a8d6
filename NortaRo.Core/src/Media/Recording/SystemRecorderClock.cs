using System.Diagnostics;

namespace NortaRo.Core.Media.Recording;

/// <summary>The wall clock, read from <see cref="Stopwatch"/>.</summary>
public sealed class SystemRecorderClock : IRecorderClock
{
    /// <summary>Elapsed from a wall-clock timestamp, converted to the tick scale <see cref="TimeSpan"/> reports.</summary>
    public TimeSpan Now => TimeSpan.FromTicks((long)(Stopwatch.GetTimestamp()
        * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency)));

    /// <summary>Waits in wall time.</summary>
    public Task DelayAsync(TimeSpan delay, CancellationToken ct) => Task.Delay(delay, ct);
}
