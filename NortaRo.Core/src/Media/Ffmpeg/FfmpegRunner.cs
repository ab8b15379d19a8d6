using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Knobs for <see cref="FfmpegRunner.RunAsync"/> and the lower level <see cref="FfmpegProcess"/> driver.
/// </summary>
/// <remarks>
/// Output redirection is intentionally absent: `-progress pipe:1` plus the <see cref="Progress"/> reader is the
/// single stdout channel, so callers cannot enable a second (raw) redirect that would race with it.
/// </remarks>
public sealed record FfmpegRunOptions
{
    /// <summary>30 minutes. Hard kill after this - per-operation overrides go through <see cref="Timeout"/>.</summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(30);

    /// <summary>10 seconds. Wait for ffmpeg to exit on its own after writing <c>q</c> to its stdin.</summary>
    public static readonly TimeSpan DefaultGracefulStopTimeout = TimeSpan.FromSeconds(10);

    /// <summary>64 KiB - generous in logging mode, tiny in quiet mode. Tune up only for `-v verbose`.</summary>
    public const int DefaultStderrCap = 64 * 1024;

    /// <summary>Hard kill timeout. When this elapses the process is killed and result.TimedOut = true.</summary>
    public TimeSpan Timeout { get; init; } = DefaultTimeout;

    /// <summary>
    /// Optional progress sink. <c>null</c> means "do not pass -progress and do not start the stdout reader" - the
    /// stdout stream is then drained with a no-op loop so we don't take a 64 KiB pipe-buffer stall (any caller that
    /// previously did `Task.WaitAll(stdoutTask, waitForExitAsync)` keeps its exact contract).
    /// </summary>
    public IProgress<FfmpegProgress>? Progress { get; init; }

    /// <summary>
    /// Optional callback that takes ownership of ffmpeg's stdout. When set the runner does NOT read stdout itself; the
    /// callback gets the stream and is responsible for draining it to EOF (otherwise ffmpeg stalls on a full pipe).
    /// Used by the waveform pump (`-f s16le - pipe:1`).
    /// <para>
    /// Only meaningful when <see cref="Progress"/> is <c>null</c>: a callback cannot coexist with `-progress pipe:1` since
    /// both would race over stdout, so protect it at the call site.
    /// </para>
    /// </summary>
    public Func<Stream, CancellationToken, Task>? StdoutReader { get; init; }

    /// <summary>Per-stream cap (default 64 KiB). stderr is captured as a string for diagnostics; oversized stderr gets truncated to this many chars (not bytes).</summary>
    public int StderrCap { get; init; } = DefaultStderrCap;

    /// <summary>
    /// Caller's cancellation. Cancelling this does NOT immediately kill ffmpeg: the runner first tries to send `q` to
    /// ffmpeg's stdin (graceful shutdown - ffmpeg flushes moov / trailer and closes the output file properly) and waits
    /// up to <see cref="GracefulStopTimeout"/> for exit.
    /// </summary>
    public CancellationToken GracefulStop { get; init; }

    /// <summary>10 seconds. After `q` lands on stdin, ffmpeg may need a moment to flush + rewrite moov; this caps the wait.</summary>
    public TimeSpan GracefulStopTimeout { get; init; } = DefaultGracefulStopTimeout;

    /// <summary>What the run is for (e.g. <c>encoder-probe</c>), for diagnostics.</summary>
    public string? OperationTag { get; init; }
}

/// <summary>Outcome of one ffmpeg invocation.</summary>
public sealed record FfmpegRunResult(int ExitCode, string Stderr, bool TimedOut)
{
    /// <summary>True iff ExitCode == 0 AND TimedOut == false. Callers should treat any other combination as failure.</summary>
    public bool Success => ExitCode == 0 && !TimedOut;
}

/// <summary>
/// Convenience wrapper around <see cref="FfmpegLocator"/> + <see cref="FfmpegProcess"/> for callers that don't resolve
/// the binary themselves. Every <see cref="RunAsync"/> call asks the locator for the current ffmpeg and runs it.
/// </summary>
public sealed class FfmpegRunner : IFfmpegRunner
{
    private readonly IFfmpegLocator _locator;

    /// <summary>Constructor takes the locator so the host can swap implementations (tests, hot-update) in one place.</summary>
    public FfmpegRunner(IFfmpegLocator locator)
    {
        // The constructor never queries the locator. IsAvailable reads Current and RunAsync calls
        // GetAsync, each at the moment it is used.
        _locator = locator;
    }

    /// <summary>True when the locator currently has a non-null binary. Useful for disabling export buttons in the GUI.</summary>
    public bool IsAvailable => _locator.Current is not null;

    /// <summary>
    /// Runs ffmpeg with the given args, using the binary the locator resolves at the moment of the call.
    /// </summary>
    /// <exception cref="FfmpegNotAvailableException">Thrown when no ffmpeg is available at the moment of the call.</exception>
    public async Task<FfmpegRunResult> RunAsync(
        IReadOnlyList<string> arguments,
        FfmpegRunOptions? options = null,
        CancellationToken ct = default)
    {
        // The binary is resolved on every call, not cached in the runner, so a locator swap
        // applies from the next run on. A null result means no ffmpeg right now and throws
        // FfmpegNotAvailableException, which the waveform and thumbnail callers turn into a null
        // result.
        FfmpegInfo bin = await _locator.GetAsync(ct).ConfigureAwait(false)
                           ?? throw new FfmpegNotAvailableException();
        // Null options mean the defaults: 30-minute hard timeout, 10-second graceful stop, 64 KiB
        // stderr cap, no progress sink and no stdout reader. There are two cancellation paths: ct
        // goes straight to the process driver, while options.GracefulStop is the one that tries
        // `q` before a kill.
        return await FfmpegProcess.RunAsync(bin.Path, arguments, options ?? new FfmpegRunOptions(), ct).ConfigureAwait(false);
    }
}
