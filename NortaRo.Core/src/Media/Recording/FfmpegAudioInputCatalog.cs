using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Asks the support-tools ffmpeg which dshow capture devices the machine has, so the
/// microphone picker offers the host's own microphones.
/// Off Windows the catalog is empty.
/// </summary>
public sealed class FfmpegAudioInputCatalog : IAudioInputCatalog
{
    /// <summary>
    /// The runner is shared with the video catalog; both run the same device listing.
    /// </summary>
    private readonly IFfmpegRunner _runner;

    /// <summary>Initialises <see cref="FfmpegAudioInputCatalog"/>.</summary>
    public FfmpegAudioInputCatalog(IFfmpegRunner runner)
    {
        _runner = runner;
    }

    /// <summary>Probes the machine. Empty off Windows, and empty when ffmpeg is not available.</summary>
    public async Task<IReadOnlyList<AudioInputDevice>> ListAsync(CancellationToken ct = default)
    {
        // The dshow listing only exists on Windows, so no probe is run elsewhere.
        if (!OperatingSystem.IsWindows())
        {
            return [];
        }

        try
        {
            // The device list comes from ffmpeg's stderr, and is read whether or not the run
            // reports success.
            var probe = await _runner.RunAsync(
                ScreenRecordingArgs.ListAudioDevices(),
                new FfmpegRunOptions { Timeout = TimeSpan.FromSeconds(15) }, ct).ConfigureAwait(false);
            return ScreenRecordingArgs.ParseAudioDevices(probe.Stderr);
        }
        catch (FfmpegNotAvailableException)
        {
            return [];
        }
    }
}

/// <summary>
/// Asks the support-tools ffmpeg which dshow capture devices the machine has that carry
/// video, so the session's source list offers the host's own cameras.
///
/// The device listing holds microphones too, which <see cref="ScreenRecordingArgs.ParseVideoDevices"/> filters.
/// </summary>
public sealed class FfmpegVideoInputCatalog : IVideoInputCatalog
{
    private readonly IFfmpegRunner _runner;

    /// <summary>Initialises <see cref="FfmpegVideoInputCatalog"/>.</summary>
    public FfmpegVideoInputCatalog(IFfmpegRunner runner)
    {
        _runner = runner;
    }

    /// <summary>Probes the machine. Empty off Windows, and empty when ffmpeg is not available.</summary>
    public async Task<IReadOnlyList<VideoInputDevice>> ListAsync(CancellationToken ct = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            return [];
        }

        try
        {
            // The same listing call as for microphones: one dshow listing holds both kinds, and
            // the parse step keeps the video devices.
            var probe = await _runner.RunAsync(
                ScreenRecordingArgs.ListAudioDevices(),
                new FfmpegRunOptions { Timeout = TimeSpan.FromSeconds(15) }, ct).ConfigureAwait(false);
            return ScreenRecordingArgs.ParseVideoDevices(probe.Stderr);
        }
        catch (FfmpegNotAvailableException)
        {
            return [];
        }
    }
}
