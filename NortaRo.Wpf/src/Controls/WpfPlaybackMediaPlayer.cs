using System.Windows;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// WPF's <see cref="MediaPlayer"/> behind the Core surface the playback clock
/// drives.
///
/// A <see cref="VideoDrawing"/> draws through the same player rather than a
/// second one, so picture and sound share one stream and one clock.
/// </summary>
public sealed class WpfPlaybackMediaPlayer : IPlaybackMediaPlayer, IDisposable
{
    /// <summary>
    /// Scrubbing keeps the shown frame in step with seeks made while paused.
    /// </summary>
    private readonly MediaPlayer _player = new() { ScrubbingEnabled = true };
    private VideoDrawing? _drawing;
    private bool _disposed;

    public WpfPlaybackMediaPlayer(string path)
    {
        _player.MediaOpened += OnOpened;
        _player.MediaEnded += OnEnded;
        // A relative path throws here. Open is asynchronous, so size and duration are unknown
        // until MediaOpened.
        _player.Open(new Uri(path, UriKind.Absolute));
    }

    public event EventHandler? Opened;

    /// <summary>
    /// Null until the media has opened and reports a length.
    /// </summary>
    public double? Duration =>
        _player.NaturalDuration.HasTimeSpan ? _player.NaturalDuration.TimeSpan.TotalSeconds : null;

    public double Position
    {
        get => _player.Position.TotalSeconds;
        // Negative positions are clamped to 0.
        set => _player.Position = TimeSpan.FromSeconds(Math.Max(0, value));
    }

    /// <summary>
    /// Tracks only this wrapper's own Play and Pause calls, plus media end.
    /// </summary>
    public bool IsPlaying { get; private set; }

    public double Volume
    {
        get => _player.Volume;
        set => _player.Volume = Math.Clamp(value, 0, 1);
    }

    public void Play()
    {
        if (_disposed) return;
        _player.Play();
        IsPlaying = true;
    }

    public void Pause()
    {
        if (_disposed) return;
        _player.Pause();
        IsPlaying = false;
    }

    /// <summary>
    /// A brush that draws the player's video. The drawing is created once and
    /// shared by every brush.
    /// </summary>
    public Brush CreateVideoBrush(Stretch stretch)
    {
        _drawing ??= new VideoDrawing { Player = _player, Rect = VideoRect() };
        return new DrawingBrush(_drawing) { Stretch = stretch };
    }

    /// <summary>
    /// Natural size reads 0 until the media opens. Until then a 16 by 9 rect is used, and OnOpened
    /// resizes it.
    /// </summary>
    private Rect VideoRect() =>
        _player.NaturalVideoWidth > 0 && _player.NaturalVideoHeight > 0
            ? new Rect(0, 0, _player.NaturalVideoWidth, _player.NaturalVideoHeight)
            : new Rect(0, 0, 16, 9);

    private void OnOpened(object? sender, EventArgs e)
    {
        // Every brush shares this drawing, so one update resizes all of them.
        if (_drawing is not null) _drawing.Rect = VideoRect();
        Opened?.Invoke(this, EventArgs.Empty);
    }

    private void OnEnded(object? sender, EventArgs e) => IsPlaying = false;

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Handlers are removed first so no event fires during teardown.
        _player.MediaOpened -= OnOpened;
        _player.MediaEnded -= OnEnded;
        // Unhooking the player leaves existing brushes with nothing to draw.
        if (_drawing is not null) _drawing.Player = null;
        _player.Stop();
        _player.Close();
        IsPlaying = false;
    }
}
