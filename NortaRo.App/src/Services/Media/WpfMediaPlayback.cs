/*
 * Wraps a WPF MediaElement that only the calls here drive. OpenAsync sets the source and waits for
 * MediaOpened or MediaFailed, or gives up after a timeout. Play starts a dispatcher timer whose
 * ticks raise PositionChanged. Pause, and the element reaching its end, stop that timer and clear
 * IsPlaying.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace NortaRo.App.Services.Media;

/// <summary>
/// The WPF <see cref="MediaElement"/> behind <see cref="IMediaPlayback"/>, driven manually and
/// polled on a dispatcher timer while playing.
/// </summary>
public sealed class WpfMediaPlayback : IMediaPlayback
{
    private const double OpenTimeoutSeconds = 8.0;
    // ~20 Hz keeps the ruler, the thumb and the transport counter moving as one.
    private const double PollMilliseconds = 50.0;

    private readonly MediaElement _element;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(PollMilliseconds) };

    /// <summary>
    /// OpenAsync replaces this on every open, and the element's open and fail handlers settle
    /// whichever one is current. TrySetResult means a late or repeated event does not throw.
    /// </summary>
    private TaskCompletionSource<bool>? _opening;

    public WpfMediaPlayback(MediaElement element)
    {
        _element = element;
        _element.LoadedBehavior = MediaState.Manual;
        _element.UnloadedBehavior = MediaState.Manual;
        // With scrubbing on, setting Position while paused updates the shown frame.
        _element.ScrubbingEnabled = true;

        _element.MediaOpened += (_, _) =>
        {
            _opening?.TrySetResult(true);
            StateChanged?.Invoke(this, EventArgs.Empty);
        };
        _element.MediaFailed += (_, _) => _opening?.TrySetResult(false);
        _element.MediaEnded += (_, _) =>
        {
            IsPlaying = false;
            _timer.Stop();
            StateChanged?.Invoke(this, EventArgs.Empty);
        };

        _timer.Tick += (_, _) => PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? PositionChanged;
    public event EventHandler? StateChanged;

    /// <summary>
    /// Reads 0 before the media has opened, or when its duration has no time span.
    /// </summary>
    public double Duration => _element.NaturalDuration.HasTimeSpan
        ? _element.NaturalDuration.TimeSpan.TotalSeconds
        : 0;

    public double Position
    {
        get => _element.Position.TotalSeconds;
        set
        {
            // A negative seek is clamped, so -1.5 becomes 0. PositionChanged fires at once because
            // the timer only ticks while playing.
            _element.Position = TimeSpan.FromSeconds(Math.Max(0, value));
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsPlaying { get; private set; }

    public double Volume
    {
        get => _element.Volume;
        set => _element.Volume = Math.Clamp(value, 0, 1);
    }

    public double SpeedRatio
    {
        get => _element.SpeedRatio;
        set => _element.SpeedRatio = value;
    }

    public async Task<bool> OpenAsync(string path)
    {
        // Register the TCS before assigning Source: the open can fire synchronously
        // for a file already resolved.
        _opening = new TaskCompletionSource<bool>();
        _element.Source = new Uri(path);
        // Play followed straight away by Pause starts loading without leaving it playing.
        // IsPlaying stays false and the timer is not started.
        _element.Play();
        _element.Pause();

        var first = await Task.WhenAny(_opening.Task, Task.Delay(TimeSpan.FromSeconds(OpenTimeoutSeconds)));
        // If the timeout wins, the result is false. Otherwise it is true for MediaOpened and false
        // for MediaFailed.
        return first == _opening.Task && _opening.Task.Result;
    }

    public void Play()
    {
        _element.Play();
        IsPlaying = true;
        _timer.Start();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Pause()
    {
        _element.Pause();
        IsPlaying = false;
        _timer.Stop();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _timer.Stop();
        _element.Stop();
        _element.Close();
    }
}
