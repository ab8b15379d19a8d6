using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>One media file the canvas's playback clock drives: seek, play, pause, volume,
/// and a brush for its picture.</summary>
public interface IPlaybackMediaPlayer : IDisposable
{
    /// <summary>Raised once the media has opened and its length and size are known.</summary>
    event EventHandler? Opened;

    /// <summary>The media's length in seconds; null until it is known.</summary>
    double? Duration { get; }

    /// <summary>The playing position in seconds.</summary>
    double Position { get; set; }

    bool IsPlaying { get; }

    /// <summary>0 to 1.</summary>
    double Volume { get; set; }

    void Play();

    void Pause();

    /// <summary>A brush that shows the media's picture.</summary>
    Brush CreateVideoBrush(Stretch stretch);
}
