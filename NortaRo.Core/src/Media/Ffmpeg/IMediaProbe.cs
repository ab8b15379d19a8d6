namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Reads media metadata.
/// </summary>
public interface IMediaProbe
{
    /// <summary>
    /// Reads metadata only; the returned MediaInfo is what the transcoder methods take as their
    /// info argument.
    /// </summary>
    Task<MediaInfo> ProbeAsync(string path, CancellationToken ct = default);
}
