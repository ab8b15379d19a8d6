namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>Finds the ffmpeg binary; <see cref="FfmpegLocator"/> is the program's locator.</summary>
public interface IFfmpegLocator
{
    /// <summary>Raised when the path setting or the found binary changes.</summary>
    event EventHandler? Changed;

    /// <summary>The user's FfmpegPath setting, tried first.</summary>
    string? UserPath { get; set; }

    /// <summary>The binary found by the last resolution, or null.</summary>
    FfmpegInfo? Current { get; }

    /// <summary>The current binary, resolving it on first use.</summary>
    Task<FfmpegInfo?> GetAsync(CancellationToken ct = default);

    /// <summary>Searches again.</summary>
    Task<FfmpegInfo?> RefreshAsync(CancellationToken ct = default);
}
