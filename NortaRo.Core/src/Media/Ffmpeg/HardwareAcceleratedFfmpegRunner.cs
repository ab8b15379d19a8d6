using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Routes premium H.264 passes through a hardware encoder when one both exists and works.
///
/// Everything else goes straight to the software runner. Which commands qualify is decided in
/// <see cref="HardwareEncoderArgs"/>.
///
/// The wrapper is also bypassed when a graceful stop is possible or a reader owns stdout, since
/// there is then no finished file to verify.
/// </summary>
public sealed class HardwareAcceleratedFfmpegRunner : IFfmpegRunner
{
    private readonly IFfmpegRunner _inner;
    private readonly IHardwareEncoderProbe _probe;
    private readonly Func<bool> _enabled;

    public HardwareAcceleratedFfmpegRunner(IFfmpegRunner inner, IHardwareEncoderProbe probe, Func<bool> enabled)
    {
        _inner = inner;
        _probe = probe;
        _enabled = enabled;
    }

    /// <summary>Which encoder the most recent pass actually used. For diagnostics and tests.</summary>
    public HardwareVideoEncoder LastEncoder { get; private set; } = HardwareVideoEncoder.None;

    /// <summary>How many passes fell back to software, for the batch log.</summary>
    public int Fallbacks { get; private set; }

    /// <summary>A failure that says nothing about the driver. The encoder is not marked broken and
    /// every later pass still uses it; only the pass that happened to hit it pays.</summary>
    public int TransientFallbacks { get; private set; }

    /// <summary>
    /// Raised when a hardware pass failed and software was used instead. Carries the stderr
    /// text straight into the job log, which is what makes the fallback diagnosable at all.
    /// </summary>
    public event EventHandler<string>? FellBack;

    public bool IsAvailable => _inner.IsAvailable;

    public async Task<FfmpegRunResult> RunAsync(
        IReadOnlyList<string> arguments, FfmpegRunOptions? options = null, CancellationToken ct = default)
    {
        options ??= new FfmpegRunOptions();

        // Only commands that encode software H.264 without a stdout reader or graceful stop are
        // rewritten; everything else passes through untouched.
        if (!_enabled() || options.GracefulStop.CanBeCanceled || options.StdoutReader is not null
            || !HardwareEncoderArgs.UsesSoftwareH264(arguments))
        {
            return await _inner.RunAsync(arguments, options, ct).ConfigureAwait(false);
        }

        var encoder = await _probe.GetAsync(ct).ConfigureAwait(false);
        var rewritten = HardwareEncoderArgs.Rewrite(arguments, encoder);

        // Null means the arguments could not be rewritten for this encoder; run them as they are.
        if (rewritten is null)
        {
            LastEncoder = HardwareVideoEncoder.None;
            return await _inner.RunAsync(arguments, options, ct).ConfigureAwait(false);
        }

        // Relies on the output path being the last argument, as in an ordinary ffmpeg command
        // line.
        var output = arguments[^1];
        var hardware = await _inner.RunAsync(rewritten, options, ct).ConfigureAwait(false);

        // A zero exit code with an empty or missing output file still counts as a failure.
        if (hardware.Success && OutputLooksValid(output))
        {
            LastEncoder = encoder;
            return hardware;
        }

        // A cancelled pass would otherwise be indistinguishable from a real failure, and
        // rerunning it in software would spend a whole encode nobody is waiting for.
        ct.ThrowIfCancellationRequested();

        // Only a failure that is not transient is held against the encoder.
        if (HardwareEncoderArgs.IsTransientFailure(hardware.Stderr)) TransientFallbacks++;
        else _probe.MarkBroken(encoder);

        Fallbacks++;
        FellBack?.Invoke(this, hardware.Stderr);

        // Removes the partial hardware output before the software pass writes the same path.
        TryDelete(output);
        LastEncoder = HardwareVideoEncoder.None;
        return await _inner.RunAsync(arguments, options, ct).ConfigureAwait(false);
    }

    /// <summary>A real output file has bytes in it. Pipes are taken on trust.</summary>
    private static bool OutputLooksValid(string output)
    {
        // Pipe output cannot be checked on disk, so only the exit code decides.
        if (output == "-" || output.StartsWith("pipe:", StringComparison.Ordinal)) return true;
        try { return File.Exists(output) && new FileInfo(output).Length > 0; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        { return false; }
    }

    private static void TryDelete(string output)
    {
        try { if (File.Exists(output)) File.Delete(output); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // The software pass writes over it in a moment; a leaked name is not worth failing a job.
        }
    }
}
