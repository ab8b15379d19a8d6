using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace NortaRo.Core.Media.Speech;

/// <summary>Raised when a project cannot be spoken because the engine or its
/// voice is not there. A typed condition, because the answer to it is to offer a
/// download rather than to report an error.</summary>
public sealed class SpeechEngineMissingException : InvalidOperationException
{
    public SpeechEngineMissingException(string message) : base(message) { }
}

/// <summary>
/// Runs the offline voice. One engine process per passage, input over standard
/// input, rather than a resident process that has to be started eagerly and kept
/// alive.
/// </summary>
public static class PiperEngine
{
    private static readonly TimeSpan LongestRun = TimeSpan.FromMinutes(15);

    /// <summary>Renders a passage to a wav and returns its path.</summary>
    /// <exception cref="SpeechEngineMissingException">The engine or the requested
    /// voice is not downloaded. Thrown before a process is started whose only
    /// possible outcome is that.</exception>
    public static async Task<string> SynthesizeAsync(PiperStore store, string text,
        string voiceKey, int rate, string outputPath, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputPath);

        if (!store.IsEngineInstalled)
            throw new SpeechEngineMissingException(
                "The Piper engine is not installed. Use Get more voices to download it.");
        // The voice check follows the engine check, so a missing engine is reported first even
        // when the voice is missing too.
        if (!store.IsVoiceInstalled(voiceKey))
            throw new SpeechEngineMissingException(
                $"The Piper voice \"{voiceKey}\" is not downloaded. Use Get more voices to download it.");

        var start = new ProcessStartInfo(store.EnginePath)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            // The engine is handed its working directory on purpose: it loads
            // its libraries and data relative to the current directory.
            WorkingDirectory = store.EngineDirectory,
            RedirectStandardInput = true,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardErrorEncoding = Encoding.UTF8,
        };
        // ArgumentList quotes each argument separately, so paths with spaces reach the engine
        // intact.
        foreach (var argument in PiperCommandLine.Build(store.ModelPath(voiceKey), outputPath, rate))
            start.ArgumentList.Add(argument);

        using var process = new Process { StartInfo = start };
        try { process.Start(); }
        catch (Exception e) when (e is Win32Exception or IOException)
        {
            throw new InvalidOperationException("The Piper engine could not start: " + e.Message, e);
        }

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The linked source fires on the caller's cancellation or after fifteen minutes, whichever
        // comes first.
        limit.CancelAfter(LongestRun);

        try
        {
            // Both streams are drained while the input is being written, or a
            // long passage fills the pipe buffer and the two processes wait
            // on each other forever.
            var errors = process.StandardError.ReadToEndAsync(limit.Token);
            var output = process.StandardOutput.ReadToEndAsync(limit.Token);

            try
            {
                await process.StandardInput.WriteAsync(
                        PiperCommandLine.StandardInput(text).AsMemory(), limit.Token)
                    .ConfigureAwait(false);
                // Closing input signals end of text; without it the engine waits for more and
                // never exits.
                process.StandardInput.Close();
            }
            catch (IOException)
            {
                // The engine quit before reading everything. Its exit code below
                // is the thing worth reporting, not the broken pipe.
            }

            await process.WaitForExitAsync(limit.Token).ConfigureAwait(false);
            // The output is awaited only to finish draining; its content is not used.
            await output.ConfigureAwait(false);
            var log = await errors.ConfigureAwait(false);

            if (process.ExitCode != 0)
                throw new InvalidOperationException(
                    $"The Piper engine failed (exit code {process.ExitCode}). {LastLine(log)}".TrimEnd());
        }
        catch (OperationCanceledException)
        {
            Stop(process);
            TryDelete(outputPath);
            // If the caller cancelled, the cancellation itself propagates; otherwise only the time
            // limit can have fired, and that becomes an error.
            if (ct.IsCancellationRequested) throw;
            // The partial wav is already deleted by this point, so no truncated file is left
            // behind.
            throw new InvalidOperationException("The Piper engine took too long and was stopped.");
        }

        // A 44-byte header with nothing after it is not a recording, and would
        // otherwise be kept as silence for that slide.
        if (!File.Exists(outputPath) || new FileInfo(outputPath).Length <= 44)
            throw new InvalidOperationException("The Piper engine wrote no audio.");
        return outputPath;
    }

    /// <summary>The engine's last diagnostic line, which is the useful one.</summary>
    private static string LastLine(string log) =>
        log.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault() ?? string.Empty;

    /// <summary>The whole tree, not the process: an engine that wrote its wav has
    /// no child, but the day there is one this has to be right.</summary>
    private static void Stop(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                // The wait is bounded to two seconds so a process that will not die cannot hold
                // cancellation up.
                process.WaitForExit(2000);
            }
        }
        catch (Exception e) when (e is InvalidOperationException or Win32Exception) { }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
