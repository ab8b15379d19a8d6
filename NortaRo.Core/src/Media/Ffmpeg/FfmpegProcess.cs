using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Runs a FFmpeg process to completion: argument-vector launch, asynchronous stream draining, capped stderr capture, graceful
/// `q`-on-stdin stop, and process-tree hard kill. The two pump tasks are explicit <see cref="Task"/> handles and
/// <c>Task.WhenAny</c> merely bounds the pump-drain wait.
/// </summary>
internal static class FfmpegProcess
{
    private static readonly TimeSpan PumpGrace = TimeSpan.FromSeconds(3);

    /// <summary>Pump-drain grace used once the process has exited on its own or timed out, so the complete output tail can be consumed.</summary>
    private static readonly TimeSpan ExitedPumpGrace = TimeSpan.FromSeconds(60);

    /// <summary>FFmpeg's version banner, or <c>null</c> when the binary is unusable (timeout / start failure).</summary>
    public static async Task<string?> ReadVersionLineAsync(string exe, CancellationToken ct)
    {
        // Set on the first stdout line only; the reader keeps draining the rest so the process is
        // not blocked on a full pipe.
        var first = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var result = await RunAsync(
            exe,
            new[] { "-hide_banner", "-version" },
            new FfmpegRunOptions
            {
                Timeout = FfmpegLocator.VersionTimeout,
                StdoutReader = async (s, token) =>
                {
                    using var reader = new StreamReader(s, Encoding.UTF8);
                    first.TrySetResult(await reader.ReadLineAsync(token).ConfigureAwait(false));
                    while (await reader.ReadLineAsync(token).ConfigureAwait(false) != null)
                    {
                    }
                },
                StderrCap = 2048
            },
            ct).ConfigureAwait(false);
        // A failed run or a run that produced no stdout line yields null even if a line was partly
        // seen.
        return result.Success && first.Task.IsCompleted ? await first.Task.ConfigureAwait(false) : null;
    }

    /// <summary>Starts FFmpeg with an argument vector, drains stdout/stderr, and returns the captured result. On cancel/timeout the process is
    /// asked to quit gracefully (stdin <c>q</c>, only when <paramref name="options"/>.<c>GracefulStop</c> is live), then force-killed if it does
    /// not exit within <see cref="FfmpegRunOptions.GracefulStopTimeout"/>.</summary>
    /// <exception cref="OperationCanceledException">The passed token was cancelled.</exception>
    /// <exception cref="FfmpegFailedException">FFmpeg could not be started.</exception>
    public static async Task<FfmpegRunResult> RunAsync(
        string exe, IReadOnlyList<string> args, FfmpegRunOptions options, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var startInfo = new ProcessStartInfo(exe)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardErrorEncoding = Encoding.UTF8,
            StandardOutputEncoding = options.StdoutReader == null ? Encoding.UTF8 : null
        };
        foreach (var arg in args)
        {
            // ArgumentList passes each argument as its own entry, so spaces and quotes in paths
            // need no escaping.
            startInfo.ArgumentList.Add(arg);
        }

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or IOException)
        {
            // Exit code -1 marks a launch failure, as there is no process exit code to report.
            throw new FfmpegFailedException("FFmpeg could not be started", -1, ex.Message);
        }

        // The process cannot be orphaned past the host: assigned to a kill-on-close job.
        ChildProcessJob.Assign(process);

        // No-token paths keep stdin closed so a prompting ffmpeg fails fast with EOF instead of hanging.
        var hasGracefulStop = options.GracefulStop.CanBeCanceled;
        if (!hasGracefulStop)
        {
            try
            {
                process.StandardInput.Close();
            }
            catch (IOException)
            {
                // already gone
            }
        }

        // Cancelled once the run returns, so a pending graceful-stop kill timer for this process
        // never fires afterwards.
        using var finished = new CancellationTokenSource(); // finish-cancellation
        using var stopRegistration = hasGracefulStop
            ? options.GracefulStop.Register(() => RequestQuit(process, options.GracefulStopTimeout, finished.Token))
            : default;
        // The watchdog fires after the timeout; linked with the caller token, either one ends the
        // exit wait and the pumps.
        using var watchdog = new CancellationTokenSource(options.Timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, watchdog.Token);

        var stderrCap = new CappedLog(options.StderrCap);
        var stderrPump = PumpLinesAsync(process.StandardError, stderrCap.AddLine, linked.Token);
        // A custom stdout reader owns the raw BaseStream; otherwise the line pump does.
        Task stdoutPump;
        if (options.StdoutReader != null)
        {
            var custom = options.StdoutReader;
            stdoutPump = Guard(() => custom(process.StandardOutput.BaseStream, linked.Token));
        }
        else
        {
            var parser = new FfmpegProgressParser();
            var progress = options.Progress;
            stdoutPump = PumpLinesAsync(
                process.StandardOutput,
                line =>
                {
                    if (progress != null && parser.Feed(line) is { } snapshot)
                    {
                        progress.Report(snapshot);
                    }
                },
                linked.Token);
        }

        var cancelled = false;
        Exception waitForExitFailure = null;
        try
        {
            // Waits on the linked token, so a timeout and a caller cancel both land in the catch
            // below.
            await process.WaitForExitAsync(linked.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex)
        {
            // Caller cancel or watchdog timeout: keep the exception and take the kill path.
            waitForExitFailure = ex;
        }

        // Any cancel/timeout → force-kill. A caller cancel drains briefly and rethrows; a timeout is reported as a cancelled result.
        if (waitForExitFailure != null)
        {
            Kill(process);
            // Only a watchdog timeout counts as cancelled; a caller cancel is rethrown instead of
            // being returned as a result.
            cancelled = !ct.IsCancellationRequested;
            if (!cancelled)
            {
                await DrainAsync(process, stdoutPump, stderrPump, PumpGrace).ConfigureAwait(false);
                // Rethrows with the original stack trace after the pumps had a short drain.
                ExceptionDispatchInfo.Capture(waitForExitFailure).Throw();
            }
        }

        // Cleared so the exception is no longer kept alive during the drain below.
        waitForExitFailure = null;
        // A process that exited on its own gets the long grace so the whole stderr tail and the
        // final progress block are read.
        await DrainAsync(process, stdoutPump, stderrPump, cancelled ? PumpGrace : ExitedPumpGrace).ConfigureAwait(false);
        finished.Cancel();
        // A timed-out run reports -1 because the killed process's exit code says nothing about the
        // conversion.
        return new FfmpegRunResult(cancelled ? -1 : process.ExitCode, stderrCap.ToString(), cancelled);
    }

    /// <summary>Asks FFmpeg to stop the lossless-correct way: write <c>q</c> on stdin. A watchdog then kills the process after the grace unless
    /// the run has already finished (<paramref name="finished"/>).</summary>
    private static void RequestQuit(Process process, TimeSpan grace, CancellationToken finished)
    {
        try
        {
            process.StandardInput.Write('q');
            process.StandardInput.Flush();
            // Closing stdin after the q also gives EOF to a process that was waiting for more
            // input.
            process.StandardInput.Close();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            // already exited or stdin broken
        }

        // The kill runs only if the grace passes before the run finishes; cancelling finished
        // turns the delay into a cancelled task.
        _ = Task.Delay(grace, finished).ContinueWith(
            t =>
            {
                if (!t.IsCanceled)
                {
                    Kill(process);
                }
            },
            TaskScheduler.Default);
    }

    /// <summary>Waits briefly for the process to exit, then for both pumps to end, bounded by <paramref name="pumpGrace"/>.</summary>
    private static async Task DrainAsync(Process process, Task stdoutPump, Task stderrPump, TimeSpan pumpGrace)
    {
        try
        {
            // This first wait is always bounded by the 3-second PumpGrace, whatever pumpGrace is
            // passed.
            await process.WaitForExitAsync(new CancellationTokenSource(PumpGrace).Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // not exited within the grace — proceed to bounded pump drain either way
        }

        // The pumps are not awaited past the grace; a pump still running is left behind instead of
        // blocking the return.
        await Task.WhenAny(Task.WhenAll(stdoutPump, stderrPump), Task.Delay(pumpGrace)).ConfigureAwait(false);
    }

    private static void Kill(Process process)
    {
        try
        {
            // An already exited process is skipped; the race between check and kill is absorbed by
            // the catch.
            if (!process.HasExited)
            {
                // Kills the whole tree so child processes started by the tool stop as well.
                process.Kill(entireProcessTree: true);
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception or NotSupportedException)
        {
            // exited between the check and the kill
        }
    }

    private static async Task Guard(Func<Task> work)
    {
        // Cancellation and read failures only end this pump so the drain grace applies.
        try
        {
            await work().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or ObjectDisposedException)
        {
        }
    }

    /// <summary>Pumps a text reader line by line until EOF or cancel; cancellation and read failures end the pump quietly
    /// (see <see cref="Guard"/>).</summary>
    private static Task PumpLinesAsync(StreamReader reader, Action<string> onLine, CancellationToken ct) =>
        Guard(async () =>
        {
            // Ends at EOF when ReadLineAsync returns null.
            while (await reader.ReadLineAsync(ct).ConfigureAwait(false) is { } line)
            {
                onLine(line);
            }
        });
}
