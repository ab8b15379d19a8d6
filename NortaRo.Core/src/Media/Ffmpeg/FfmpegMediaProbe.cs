namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// <see cref="IMediaProbe"/> built on <c>ffmpeg -hide_banner -i</c>, which has no
/// structured output: the answer is the Input header block in stderr and nothing
/// else, so the result is parsed by <see cref="MediaProbeParser"/>. FFmpeg prints
/// that block in full even though it exits 1, which is why
/// <see cref="FfmpegRunResult.Success"/> is deliberately not consulted here.
/// </summary>
public sealed class FfmpegMediaProbe : IMediaProbe
{
    /// <summary>
    /// How long a probe may run before it counts as a hang; a timeout means the
    /// result is discarded outright.
    /// </summary>
    public static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(30);

    private readonly IFfmpegRunner _runner;

    /// <summary>
    /// The probe's only state is this runner.
    /// </summary>
    public FfmpegMediaProbe(IFfmpegRunner runner) => _runner = runner;

    public async Task<MediaInfo?> ProbeAsync(string path, CancellationToken ct = default)
    {
        FfmpegRunResult res;
        try
        {
            // Stderr is capped at 128 KiB, which is enough for the header block that Parse reads.
            res = await _runner.RunAsync(
                FfmpegArgs.Probe(path),
                new FfmpegRunOptions { Timeout = ProbeTimeout, StderrCap = 128 * 1024 },
                ct).ConfigureAwait(false);
        }
        // A missing binary is the expected state on a machine where the user chose
        // not to install the media feature, not an error the caller should see for
        // every single imported file.
        catch (FfmpegNotAvailableException) { return null; }
        // Corrupt or truncated media — FFmpeg refuses to describe what it cannot
        // parse at all — is likewise "no facts", not a reason to fail the import.
        catch (FfmpegFailedException) { return null; }

        // A timeout discards any partial stderr rather than guessing at a half-read
        // header block.
        return res.TimedOut ? null : MediaProbeParser.Parse(res.Stderr);
    }
}
