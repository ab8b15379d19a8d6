namespace NortaRo.Core.Media.Recording;

/// <summary>Notification that the recorder moved to a new phase.</summary>
public sealed class RecorderStateChangedEventArgs : EventArgs
{
    /// <summary>Initialises <see cref="RecorderStateChangedEventArgs"/>.</summary>
    public RecorderStateChangedEventArgs(RecorderState state, int countdownRemaining)
    {
        // The countdown value is stored as given; the zero-outside-countdown rule depends on the
        // caller.
        State = state;
        CountdownRemaining = countdownRemaining;
    }

    /// <summary>The new state.</summary>
    public RecorderState State { get; }

    /// <summary>The seconds still on the countdown; zero outside it.</summary>
    public int CountdownRemaining { get; }
}

/// <summary>
/// The built-in screen recorder — the tool behind the toolbar's <c>Rec</c> button.
///
/// Hosts that run their own recording can supply another implementation without touching
/// the rest of the program.
/// </summary>
public interface IScreenRecorder
{
    /// <summary>Current lifecycle state. Poll it, or subscribe to <see cref="StateChanged"/>.</summary>
    RecorderState State { get; }

    /// <summary>Seconds remaining on the countdown; zero outside the countdown state.</summary>
    int CountdownRemaining { get; }

    /// <summary>Time recorded but not paused, for the indicator.</summary>
    TimeSpan Elapsed { get; }

    /// <summary>Raised whenever <see cref="State"/> or <see cref="CountdownRemaining"/> changes.</summary>
    event EventHandler<RecorderStateChangedEventArgs> StateChanged;

    /// <summary>
    /// Runs the countdown, then records until stopped or cancelled.
    /// </summary>
    /// <param name="request">What to capture.</param>
    /// <param name="ct">Cancels the session in any state.</param>
    Task<RecordingResult> RecordAsync(RecordingRequest request, CancellationToken ct = default);

    /// <summary>Ends the recording.</summary>
    void Stop();

    /// <summary>Pauses an active recording.</summary>
    void Pause();

    /// <summary>Resumes a paused recording.</summary>
    void Resume();

    /// <summary>Cancels the session and discards the file, in whichever state it is in.</summary>
    void Cancel();

    /// <summary>
    /// Records a click for the editor that will open the clip — its place and time.
    /// </summary>
    /// <returns>
    /// The click's index for <see cref="SetClickCaption"/>, or <c>-1</c> when the click is not
    /// recorded. The default records nothing.
    /// </returns>
    int ReportClick(double x, double y) => -1;

    /// <summary>
    /// Replaces the caption of a click previously reported with <see cref="ReportClick"/>.
    /// The default does nothing.
    /// </summary>
    void SetClickCaption(int index, string caption)
    {
    }

    /// <summary>
    /// Records one key press's text for the editor that opens the clip. Implementations that cannot
    /// record keystrokes return false.
    /// </summary>
    bool ReportKey(string text, bool isChar) => false;

    /// <summary>
    /// Records where the pointer rests without pressing, in the recording's own coordinates.
    /// Implementations that cannot observe the pointer return false.
    /// </summary>
    bool ReportPointer(double x, double y, bool hidden = false) => false;
}
