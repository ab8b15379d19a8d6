using NortaRo.Core.Media.Editing;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// One recording job, fully described.
///
/// <para>
/// Everything a session needs, with no user interface in it. A recording produces a
/// <see cref="RecordingResult"/>.
/// </para>
/// </summary>
public sealed record RecordingRequest
{
    /// <summary>Frames per second when the caller does not say otherwise.</summary>
    public const int DefaultFps = 30;

    /// <summary>Seconds of countdown before capture starts.</summary>
    public const int DefaultCountdownSeconds = 3;

    /// <summary>The most countdown the session accepts.</summary>
    public const int MaxCountdownSeconds = 10;

    /// <summary>
    /// What to capture.
    /// </summary>
    public RecordingTarget Target { get; init; }

    /// <summary>
    /// The rectangle when <see cref="Target"/> is <see cref="RecordingTarget.Region"/>.
    /// </summary>
    public ScreenRegion? Region { get; init; }

    /// <summary>
    /// The window when <see cref="Target"/> is <see cref="RecordingTarget.Window"/>,
    /// matched by its title.
    /// </summary>
    public string? WindowTitle { get; init; }

    /// <summary>
    /// The microphone to record, or <c>null</c> for none.
    /// </summary>
    public AudioInputDevice? Microphone { get; init; }

    /// <summary>
    /// The computer's own audio to record, or <c>null</c> for none.
    /// </summary>
    public AudioInputDevice? SystemAudio { get; init; }

    /// <summary>
    /// A camera for a picture-in-picture face cam, independent of <see cref="Target"/>:
    /// the screen is still what gets captured, the camera is drawn over it.
    /// <c>null</c> for no face cam.
    /// </summary>
    public VideoInputDevice? Camera { get; init; }

    /// <summary>
    /// Where the picture-in-picture camera sits. Ignored when <see cref="Camera"/> is
    /// <c>null</c>, or when the camera is the whole capture.
    /// </summary>
    public CameraCorner CameraCorner { get; init; }

    /// <summary>
    /// How big the camera picture is drawn by default, as a percentage of the frame's width.
    /// </summary>
    public const int DefaultCameraPercent = 25;

    /// <summary>How big the camera picture is drawn, as a percentage of the frame's width.</summary>
    public int CameraPercent { get; init; } = DefaultCameraPercent;

    /// <summary>
    /// True when the camera is drawn over a screen capture rather than being what gets
    /// captured.
    /// </summary>
    public bool IsPictureInPicture => Camera is not null
        && Target != RecordingTarget.Camera;

    /// <summary>Frames per second.</summary>
    public int Fps { get; init; } = DefaultFps;

    /// <summary>
    /// True to put the cursor into the recording, so a course can show what was pointed
    /// at instead of declaring it afterwards.
    /// </summary>
    public bool CaptureCursor { get; init; } = true;

    /// <summary>Seconds to wait after <c>Start</c> before capture begins; zero to skip.</summary>
    public int CountdownSeconds { get; init; } = DefaultCountdownSeconds;

    /// <summary>Which capture backend to use.</summary>
    public CaptureBackend Backend { get; init; }

    /// <summary>
    /// True to draw a highlight ring around each mouse click in the recording.
    /// </summary>
    public bool HighlightClicks { get; init; } = false;

    /// <summary>
    /// The cursor decorations shown while recording. Null means plain Windows behaviour.
    /// </summary>
    public PointerEffects? Pointer { get; init; }

    /// <summary>
    /// True when pointer pixels are already present in the recorded video and an exporter must
    /// not draw another synthesized cursor. Camera-only recordings never inherit screen-capture
    /// pointer settings from the host.
    /// </summary>
    public bool CapturePointerPixels =>
        CaptureCursor && (Pointer is null || Target == RecordingTarget.Camera);

    /// <summary>
    /// True to play a sound on each mouse click, so the click is heard as well as seen.
    /// </summary>
    public bool ClickSounds { get; init; } = false;

    /// <summary>
    /// True to record each keyboard press as it happens, so the keys can be shown in the
    /// video or written out as captions.
    /// </summary>
    public bool ShowKeystrokes { get; init; } = false;

    /// <summary>
    /// The font used when keystrokes are shown.
    /// </summary>
    public string? KeystrokeFont { get; init; }

    /// <summary>
    /// The client-area size the window's picture is captured at; <c>null</c> when not given.
    /// </summary>
    public (int Width, int Height)? WindowPictureSize { get; init; }

    /// <summary>Where the media is written.</summary>
    public required string OutputPath { get; init; }

    /// <summary>
    /// Checks the request and returns the reason it is wrong, or <c>null</c> when it is fine.
    /// </summary>
    public string? Validate()
    {
        // Whitespace-only paths are refused along with empty ones, so a path of "   " reports the
        // same reason as no path at all.
        if (string.IsNullOrWhiteSpace(OutputPath))
        {
            // The returned reasons are shown to a person, so each names what to do rather than
            // which field failed.
            return "No output file was given.";
        }

        // Both ends are inclusive: 1 and 120 are accepted, 0 and 121 are not. The default of 30
        // falls inside, so a request built without an Fps passes this step.
        if (Fps is < 1 or > 120)
        {
            return "The frame rate must be between 1 and 120.";
        }

        // Zero is allowed and means no countdown; negative values are refused here rather than
        // treated as zero. The upper bound follows MaxCountdownSeconds, and the message reads it
        // too, so changing that constant keeps the text in step.
        if (CountdownSeconds is < 0 or > MaxCountdownSeconds)
        {
            return $"The countdown must be between 0 and {MaxCountdownSeconds} seconds.";
        }

        // Checks run in order and the first failure wins, so a request with a bad output path and
        // a bad frame rate reports only the output path. Within this switch only one arm can
        // match: a Region request with a valid area skips the picture-in-picture size check,
        // because the switch has already chosen the Region arm's guard as false and moves on to
        // later arms in order. A Region or Window request that passes its own arm still reaches
        // the camera-size arm. A Camera target never does, since IsPictureInPicture is false
        // whenever the camera is the capture itself, so CameraPercent is only bounded when a face
        // cam is drawn over a screen.
        return Target switch
        {
            RecordingTarget.Region when Region is not { IsValid: true } =>
                "Select an area of at least 16 x 16 pixels.",
            RecordingTarget.Window when string.IsNullOrWhiteSpace(WindowTitle) =>
                "Choose the window to record.",
            RecordingTarget.Camera when Camera is null =>
                "Choose the camera to record.",
            _ when IsPictureInPicture && (CameraPercent is < 10 or > 50) =>
                "The camera picture must be between 10 and 50 percent of the width.",
            _ => null,
        };
    }
}

/// <summary>What finishing a recording produced.</summary>
/// <param name="Path">The media file.</param>
/// <param name="Duration">How long it runs.</param>
/// <param name="Warning">Anything that could not be recorded, kept short enough for a
/// message box; <c>null</c> when all went well.</param>
public sealed record RecordingResult(
    string Path,
    TimeSpan Duration,
    string? Warning = null)
{
    /// <summary>Mouse clicks in capture order; empty when none were captured.</summary>
    public IReadOnlyList<RecordedClick> Clicks { get; init; } = Array.Empty<RecordedClick>();

    /// <summary>Captured keystrokes in order; empty unless keystroke capture ran.</summary>
    public IReadOnlyList<RecordedKey> Keys { get; init; } = Array.Empty<RecordedKey>();

    /// <summary>Cursor samples; empty unless screen pointer capture ran.</summary>
    public IReadOnlyList<RecordedPointer> Pointer { get; init; } = Array.Empty<RecordedPointer>();
}

/// <summary>A recording could not be started, or could not be ended cleanly.</summary>
/// <param name="message">What was wrong, in a form a person can act on.</param>
/// <param name="inner">The underlying native failure, when there is one.</param>
public sealed class RecordingFailedException(string message, Exception? inner = null)
    : IOException(message, inner);

/// <summary>One captured step for guide-mode documentation.</summary>
public sealed record RecordedStep(
    double FrameSeconds,
    double X,
    double Y,
    string Caption,
    string? TypedText = null);
