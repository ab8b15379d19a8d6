namespace NortaRo.App.Services.Media;

/// <summary>
/// Plays one media file for an editor (see <see cref="WpfMediaPlayback"/>): open, play, pause and
/// seek, with events for position and play-state changes. Times are in seconds.
/// </summary>
public interface IMediaPlayback : IDisposable
{
    event EventHandler? PositionChanged;
    event EventHandler? StateChanged;

    double Duration { get; }
    double Position { get; set; }
    bool IsPlaying { get; }
    double Volume { get; set; }
    double SpeedRatio { get; set; }

    /// <summary>Opens the file; false when it cannot be played.</summary>
    Task<bool> OpenAsync(string path);

    void Play();
    void Pause();
}
