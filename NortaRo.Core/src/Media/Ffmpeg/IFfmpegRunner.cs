namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Runs one ffmpeg command; <see cref="FfmpegRunner"/> is the program's runner and
/// <see cref="HardwareAcceleratedFfmpegRunner"/> wraps it.
/// </summary>
public interface IFfmpegRunner
{
    /// <summary>True when an ffmpeg binary is known right now.</summary>
    bool IsAvailable { get; }

    /// <summary>Runs ffmpeg with <paramref name="arguments"/>.</summary>
    /// <exception cref="FfmpegNotAvailableException">No ffmpeg is available.</exception>
    Task<FfmpegRunResult> RunAsync(IReadOnlyList<string> arguments, FfmpegRunOptions? options = null, CancellationToken ct = default);
}
