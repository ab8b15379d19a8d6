using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// Finds the speech in a media file with FFmpeg’s <c>silencedetect</c> filter.
/// Streaming with a capped log, so hour-long videos stay memory-flat.
/// </summary>
public sealed class FfmpegSpeechDetector : ISpeechDetector
{
    /// <summary>Hard cap on the retained log – silence readings are tiny.</summary>
    public const int LogCapBytes = 8 * 1024 * 1024;

    /// <summary>Way past the slowest plausible decode of a two-hour lecture.</summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);

    private readonly IFfmpegRunner _runner;

    /// <summary>Creates a detector bound to an FFmpeg runner.</summary>
    public FfmpegSpeechDetector(IFfmpegRunner runner) => _runner = runner;

    /// <inheritdoc />
    public bool IsAvailable => _runner.IsAvailable;

    /// <inheritdoc />
    public async Task<IReadOnlyList<SpeechRegion>> DetectAsync(
        string path, double duration, SpeechDetectOptions options, CancellationToken ct = default)
    {
        // The same normalized options drive both the FFmpeg filter and the region shaping, so the
        // two agree.
        var o = options.Normalized();
        var result = await _runner.RunAsync(
            FfmpegArgs.SilenceDetect(path, o),
            new FfmpegRunOptions { Timeout = Timeout, StderrCap = LogCapBytes },
            ct).ConfigureAwait(false);

        // A failed run throws with the exit code and stderr instead of returning an empty list
        // that would look like all silence.
        if (!result.Success)
            throw new FfmpegFailedException("Speech detection failed", result.ExitCode, result.Stderr);

        // silencedetect reports on stderr, so the capped stderr is the log that gets parsed.
        return SpeechRegions.FromSilences(SpeechRegions.ParseSilences(result.Stderr), duration, o);
    }
}
