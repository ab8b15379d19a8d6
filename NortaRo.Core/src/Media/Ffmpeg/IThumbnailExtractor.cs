namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>Pulls single frames out of video — thumbnails and filmstrip strips.</summary>
public interface IThumbnailExtractor
{
    /// <summary>One frame at <paramref name="seconds"/>, PNG-encoded, scaled to
    /// <paramref name="maxWidth"/> when it's set.</summary>
    Task<byte[]> ExtractPngAsync(string videoPath, double seconds, int maxWidth = 0, CancellationToken ct = default);
}
