namespace NortaRo.Core.Media;

/// <summary>
/// Peaks for a waveform drawing; <see cref="WavWaveformProvider"/>, <see cref="Ffmpeg.FfmpegWaveformProvider"/> and
/// <see cref="Ffmpeg.CompositeWaveformProvider"/> are the program's providers.
/// </summary>
public interface IWaveformProvider
{
    /// <summary><paramref name="buckets"/> peaks of 0..1, or null when this provider cannot read the file.</summary>
    Task<float[]?> GetPeaksAsync(string path, int buckets, CancellationToken ct = default);
}
