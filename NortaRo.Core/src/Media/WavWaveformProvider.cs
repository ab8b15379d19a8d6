using System.IO;

namespace NortaRo.Core.Media;

/// <summary>
/// Real peak data for a <b>.wav</b> file; any other file gets <c>null</c>, as does one that cannot be read as
/// PCM audio.
/// </summary>
public sealed class WavWaveformProvider : IWaveformProvider
{
    public Task<float[]?> GetPeaksAsync(string path, int buckets, CancellationToken ct = default)
    {
        // The extension is checked before the task, so any other file is answered on the calling thread.
        if (!string.Equals(Path.GetExtension(path), ".wav", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<float[]?>(null);
        return Task.Run<float[]?>(() =>
        {
            // Runs on the thread pool because reading the file and computing peaks blocks.
            try { return AudioTools.Peaks(path, buckets); }
            catch (AudioException) { return null; }   // not readable PCM after all
        }, ct);
    }
}
