using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media;

/// <summary>
/// <see cref="IMediaTranscoder"/> built on the vendored FFmpeg bundle. Encoding
/// sits on top of <see cref="IFfmpegRunner"/>.
/// </summary>
public sealed class FfmpegMediaTranscoder : IMediaTranscoder
{
    private readonly IFfmpegRunner _runner;

    public FfmpegMediaTranscoder(IFfmpegRunner runner) => _runner = runner;

    public bool IsAvailable => _runner.IsAvailable;

    public Task TranscodeToWebAsync(string input, string output, WebTranscodeOptions options,
        MediaInfo info, IProgress<double>? progress = null, CancellationToken ct = default)
        => RunJobAsync(FfmpegArgs.WebTranscode(input, output, options, info.HasVideo),
                       output, info.DurationSeconds, progress, "Converting the media failed", ct);

    /// <summary>
    /// Re-encodes a trim/concat edit. Progress is measured against the length of
    /// the edited clip when the spec can tell it, else against the whole source.
    /// </summary>
    public Task EditAsync(string input, string output, MediaEditSpec spec, MediaInfo info,
        IProgress<double>? progress = null, CancellationToken ct = default)
        => RunJobAsync(
            FfmpegArgs.Edit(input, output, spec, info.Duration.HasValue ? info.Duration.Value.TotalSeconds : null),
            output,
            spec.ClipSeconds(info.Duration.HasValue ? info.Duration.Value.TotalSeconds : null) ?? info.DurationSeconds,
            progress, "Editing the media failed", ct);

    /// <summary>
    /// Runs a filter graph the renderer assembled itself — topologies the
    /// trim/concat argument shape does not describe, but which want the same
    /// runner, temp file and progress contract.
    /// </summary>
    public Task RunGraphAsync(IReadOnlyList<string> arguments, string output, double expectedSeconds,
        IProgress<double>? progress = null, CancellationToken ct = default)
        => RunJobAsync(arguments.ToList(), output, expectedSeconds, progress,
                       "Editing the media failed", ct);

    /// <inheritdoc/>
    /// <remarks>
    /// <see cref="FfmpegArgs.Compress"/> returns null when the file is already under
    /// the size cap; this reports that as <c>false</c> rather than running FFmpeg
    /// to produce a no-op re-encode.
    /// </remarks>
    public async Task<bool> CompressAsync(string input, string output, MediaQuality quality,
        MediaInfo info, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var args = FfmpegArgs.Compress(input, output, quality, info.HasVideo);
        // A null argument list means nothing is run and no output file is created.
        if (args is null) return false;

        await RunJobAsync(args, output, info.DurationSeconds, progress, "Compressing the media failed", ct)
            .ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Runs one encode into its temp file, deleting that file on every failure path
    /// including cancellation, and treats an output that is absent or zero bytes as
    /// a failure too — FFmpeg exits 0 writing nothing far more often than it looks.
    /// </summary>
    private async Task RunJobAsync(List<string> args, string output, double totalSeconds,
        IProgress<double>? progress, string failure, CancellationToken ct)
    {
        // With no known length (0 or less), progress can't be expressed as a fraction, so nothing
        // is forwarded until the final 1.0.
        IProgress<FfmpegProgress>? forwarded =
            progress is null || totalSeconds <= 0
                ? null
                : new Progress<FfmpegProgress>(p => progress.Report(Math.Clamp(p.Seconds / totalSeconds, 0, 1)));

        FfmpegRunResult res;
        try
        {
            res = await _runner.RunAsync(args, new FfmpegRunOptions { Progress = forwarded }, ct)
                .ConfigureAwait(false);
        }
        catch
        {
            // Covers cancellation and runner exceptions; the bare throw rethrows the original
            // exception with its stack trace.
            TryDelete(output);
            throw;
        }

        if (!res.Success || !File.Exists(output) || new FileInfo(output).Length == 0)
        {
            TryDelete(output);
            // A timeout is reported as failure by the runner but deserves its own
            // sentence.
            throw new FfmpegFailedException(
                res.TimedOut ? failure + " (it took too long)" : failure,
                res.ExitCode, res.Stderr);
        }

        // Sent only after the output has been checked, so 1.0 means a non-empty file exists.
        progress?.Report(1.0);
    }

    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
