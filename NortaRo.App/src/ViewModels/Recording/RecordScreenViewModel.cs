using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Recording;
using NortaRo.Core;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Recording;

/// <summary>
/// The video recorder's whole presentation: whether a capture is available at all,
/// what gets recorded, and the controls that start, pause and stop one. The actual
/// recording is owned by <see cref="IScreenRecorder"/>.
/// </summary>
public sealed partial class RecordScreenViewModel : ObservableObject, IDisposable, IRecordingBarModel
{
    /// <summary>The frame rates offered for a recording.</summary>
    public static readonly IReadOnlyList<int> FrameRates = new[] { 15, 24, 30, 60 };

    /// <summary>The fixed stop hotkey: Ctrl+Shift+F10.</summary>
    public const ModifierKeys StopModifiers = ModifierKeys.Control | ModifierKeys.Shift;
    public const Key StopKey = Key.F10;

    /// <summary>How often the elapsed clock is refreshed.</summary>
    private static readonly TimeSpan ClockInterval = TimeSpan.FromMilliseconds(250);

    private readonly IScreenRecorder _recorder;
    private readonly IRegionPicker _picker;
    private readonly IWindowCatalog _windows;
    private readonly IAudioInputCatalog _audio;
    private readonly IScreenInfo _screen;
    private readonly IGlobalHotkey _hotkey;
    private readonly IFfmpegLocator _locator;
    private readonly IVideoInputCatalog? _cameras;
    private readonly Func<string> _outputPath;
    private CancellationTokenSource? _session;
    private IDisposable? _hotkeyRegistration;
    private ScreenRegion? _region;
    private bool _camerasListed;
    private IDisposable? _clickSession;
    private IDisposable? _keySession;
    private RecordingRequest? _running;

    /// <summary>The sizes the pointer can be drawn at.</summary>
    public static IReadOnlyList<double> PointerScales => PointerEffects.Scales;

    /// <summary>Whether any pointer capture effect is turned on.</summary>
    public bool HasPointerEffects => SmoothPointer || HighlightPointer || Math.Abs(PointerScale - 1.0) > 1e-9;

    /// <summary>Whether at least one pointer effect applies to what is being recorded.</summary>
    public bool CanUsePointerEffects => CaptureCursor && Target != RecordingTarget.Camera && PointerPosition is not null;

    /// <summary>
    /// Where the pointer is, in physical pixels. Read only while a pointer effect
    /// is on.
    /// </summary>
    public Func<(int X, int Y)?>? PointerPosition { get; init; }

    /// <summary>
    /// Reads the pointer and reports it, relative to the picture being captured —
    /// because that, not the pointer's position on screen, is what its effects
    /// appear on. Called by the pointer timer while the recording is on.
    /// </summary>
    public void SamplePointer()
    {
        // Read once into a local, because the timer thread calls this while the UI thread can set
        // _running to null at the end of a run.
        RecordingRequest? request = _running;
        if (request?.Pointer is null) return;
        (int x, int y)? position = PointerPosition?.Invoke();
        if (position is not { } screen) return;
        ScreenRegion? picture = PictureArea(request);
        if (picture is not { } captured) return;

        // The bounds are half-open: a pointer at X + Width is already outside, and it is still
        // reported, with outside set, so an effect can leave the picture rather than freeze at its
        // edge.
        bool outside = screen.x < captured.X || screen.y < captured.Y
            || screen.x >= captured.X + captured.Width || screen.y >= captured.Y + captured.Height;
        // Coordinates are made relative to the picture's top-left; with the picture at 100, 50, a
        // pointer at 130, 70 is reported as 30, 20.
        _recorder.ReportPointer(screen.x - captured.X, screen.y - captured.Y, outside);
    }

    /// <summary>The thread reports and clicks arrive on; marshalling back keeps the observable state on one thread.</summary>
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    // ------------------------------------------------------------------
    // Options
    // ------------------------------------------------------------------

    /// <summary>
    /// The size of the picture in the corner, as a percentage of the width: the
    /// picture-in-picture layouts' own default (25%).
    /// </summary>
    [ObservableProperty] private int _cameraPercent = 25;
    /// <summary>Seconds counted down, on screen, before capture begins. 0 starts at once.</summary>
    [ObservableProperty] private int _countdownSeconds = 3;
    [ObservableProperty] private int _fps = 30;
    [ObservableProperty] private bool _captureCursor = true;
    [ObservableProperty] private bool _highlightClicks = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPointerEffects))] private double _pointerScale = 1.0;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPointerEffects))] private bool _smoothPointer;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPointerEffects))] private bool _highlightPointer;
    /// <summary>How often the pointer is sampled while a pointer effect is on. High enough for a ring to follow.</summary>
    public const int PointerSamplesPerSecond = 60;

    private System.Threading.Timer? _pointerTimer;
    [ObservableProperty] private bool _clickSounds;
    [ObservableProperty] private bool _showKeystrokes;

    // ------------------------------------------------------------------
    // Session state
    // ------------------------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSetup), nameof(IsPaused), nameof(BarValue), nameof(BarStatus))]
    [NotifyCanExecuteChangedFor(nameof(RecordCommand), nameof(StopCommand), nameof(CancelRecordingCommand), nameof(TogglePauseCommand))]
    private RecordingPhase _phase = RecordingPhase.Setup;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(AreaFrame))]
    private bool _isPickingRegion;

    [ObservableProperty] private string? _error;
    [ObservableProperty] private string? _recordedPath;
    [ObservableProperty] private string? _recordedWarning;
    /// <summary>Whether FFmpeg was found; recording needs it.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsFfmpegMissing)), NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    private bool _isFfmpegAvailable;

    // ------------------------------------------------------------------
    // Sources
    // ------------------------------------------------------------------

    /// <summary>
    /// The microphone, the computer's own sound and the camera switch between
    /// <i>off</i> and available.
    /// </summary>
    [ObservableProperty] private bool _useMicrophone;
    [ObservableProperty] private AudioInputDevice? _selectedMicrophone;
    [ObservableProperty] private bool _useSystemAudio;

    /// <summary>
    /// The webcam. It can be turned on only when there <b>is</b> one, and the
    /// selected device defaults to the first one listed.
    /// </summary>
    [ObservableProperty] private bool _useCamera;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    private VideoInputDevice? _selectedCamera;
    [ObservableProperty] private CameraCorner _cameraCorner = CameraCorner.BottomRight;

    // ------------------------------------------------------------------
    // The live bar
    // ------------------------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BarValue))] private string _countdownText = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BarValue))] private string _elapsedText = FormatElapsed(TimeSpan.Zero);

    // ------------------------------------------------------------------
    // What is recorded
    // ------------------------------------------------------------------

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    private RecordingTarget _target = RecordingTarget.FullScreen;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    private RecordableWindow? _selectedWindow;

    public IReadOnlyList<RecordedClick> RecordedClicks { get; private set; } = Array.Empty<RecordedClick>();
    public IReadOnlyList<RecordedKey> RecordedKeys { get; private set; } = Array.Empty<RecordedKey>();

    public ObservableCollection<VideoInputDevice> Cameras { get; } = new();
    public ObservableCollection<RecordableWindow> Windows { get; } = new();
    public ObservableCollection<AudioInputDevice> Microphones { get; } = new();
    public string StopHint { get; private set; } = "Press Stop to finish.";

    /// <summary>What has been said about the last reading (empty until speech was heard).</summary>
    public string MicrophoneLevelText { get; private set; } = string.Empty;

    private readonly MicMeter _micMeter = new();
    public RecordScreenViewModel(
        IScreenRecorder recorder,
        IRegionPicker picker,
        IWindowCatalog windows,
        IAudioInputCatalog audio,
        IScreenInfo screen,
        IGlobalHotkey hotkey,
        IFfmpegLocator locator,
        Func<string>? outputPath = null,
        IVideoInputCatalog? cameras = null)
    {
        _cameras = cameras;
        _recorder = recorder;
        _picker = picker;
        _windows = windows;
        _audio = audio;
        _screen = screen;
        _hotkey = hotkey;
        _locator = locator;
        _outputPath = outputPath ?? DefaultOutputPath;

        _recorder.StateChanged += OnRecorderStateChanged;
    }
    public IClickHook? ClickHook { get; init; }

    public IKeyHook? KeyHook { get; init; }

    /// <summary>
    /// The face the key text is written in, or null for the FFmpeg default. The
    /// shell passes it in.
    /// </summary>
    public string? KeystrokeFont { get; init; }

    /// <summary>Whether key text can be captured at all — the seam exists and the recording is a screen.</summary>
    public bool CanShowKeystrokes => KeyHook is not null && Target != RecordingTarget.Camera;

    /// <summary>
    /// Takes one key from the seam and hands it to the recording, when the running
    /// recording shows keystrokes.
    /// </summary>
    public void OnKey(string text, bool isChar)
    {
        RecordingRequest? request = _running;
        if (request is null || !request.ShowKeystrokes) return;   // Off: never reaches the recording.
        _recorder.ReportKey(text, isChar);
    }

    /// <summary>
    /// The client area of a window, in screen pixels, or null when it cannot be
    /// measured. A closure, so the view model never sees the shell's window
    /// management.
    /// </summary>
    public Func<nint, ScreenRegion?>? ClientArea { get; init; }

    /// <summary>
    /// Describes whatever lies under a point — the control and the window it is
    /// in — for the steps the recording produces from itself.
    /// </summary>
    public Func<int, int, (string Control, string Window)?>? Describe { get; init; }

    /// <summary>
    /// True when a point on screen is a window of this application — a control of
    /// its own, the recording bar above all. Clicks there are not recorded. A
    /// probe, like <see cref="Describe"/>, so the view model never sees window handles.
    /// </summary>
    public Func<int, int, bool>? IsOwnWindowAt { get; set; }

    /// <summary>
    /// Turns a click on the screen into a recorded point, if it landed on the
    /// recorded picture. Called by the host's pointer hook on its own thread; it
    /// only <b>reads</b> here — <see cref="IScreenRecorder.ReportClick"/> is the
    /// thread-safe part. A click away from the picture is simply not recorded.
    /// </summary>
    public void OnClick(int x, int y)
    {
        // One read of _running serves the whole call; the hook thread can see it cleared at any
        // moment after.
        RecordingRequest? request = _running;
        // A missing probe counts as "not our window", so every click is then considered.
        if (request is null || (IsOwnWindowAt?.Invoke(x, y) ?? false)) return;

        ScreenRegion? frame = PictureArea(request);
        if (frame is not { } picture) return;
        // Same half-open bounds as the pointer: a click at exactly X + Width is outside the
        // picture and dropped.
        if (x < picture.X || y < picture.Y || x >= picture.X + picture.Width || y >= picture.Y + picture.Height) return;

        // A negative index means the recorder did not keep the click, so there is nothing to
        // caption.
        int index = _recorder.ReportClick(x - picture.X, y - picture.Y);
        if (index < 0) return;

        // Off the UI thread: naming what was clicked is a probe, and it has no
        // business holding up the pointer hook that reported the click.
        if (Describe is { } describe)
            _ = Task.Run(() =>
            {
                // Any failure of the probe only leaves the click without a caption; the recording
                // goes on.
                try { if (describe(x, y) is { } named) _recorder.SetClickCaption(index, SimulationBuilder.CaptionForClick(named.Control, named.Window)); }
                catch (Exception ex) when (ex is not OutOfMemoryException) { }
            });
    }

    /// <summary>
    /// The area <i>this</i> recording captures, or null when there is none (a
    /// camera-only recording has no picture to put a pointer on). The one formula
    /// that decides it, so capture and pointer stay against the same area.
    /// </summary>
    private ScreenRegion? PictureArea(RecordingRequest request)
    {
        switch (request.Target)
        {
            case RecordingTarget.Window:
                RecordableWindow? window = SelectedWindow;
                // A handle of 0 or an unmeasurable client area gives no picture, so clicks and
                // pointer samples are then dropped.
                return window is null || window.Handle == 0 ? null : ClientArea?.Invoke(window.Handle);

            case RecordingTarget.Camera:
                return null;

            default:
                // Region and full-screen both land here; a region that is not valid falls back to
                // the whole virtual desktop. Even() is applied so the area checked matches the one
                // used for capture.
                return request.Region is { IsValid: true } area ? area.Even() : _screen.VirtualScreen;
        }
    }

    // ------------------------------------------------------------------
    // The more-options drawer
    // ------------------------------------------------------------------

    /// <summary>True when something in the more-options drawer is off its default.</summary>
    public bool HasMoreOptionsInUse => UseCamera || CountdownSeconds != 3 || Fps != 30 || !CaptureCursor
        || !HighlightClicks || ClickSounds || HasPointerEffects || ShowKeystrokes || InsertAs != RecordingInsertMode.Video;

    /// <summary>
    /// Highlighting, clicks and key text play on the recorded video, so
    /// they are unavailable when no screen is recorded.
    /// </summary>
    public bool CanHighlightClicks => Target != RecordingTarget.Camera;

    /// <summary>Whether the insert mode includes Test me, whose steps can be marked.</summary>
    public bool CanGradeSteps =>
        InsertAs == RecordingInsertMode.TestMe || InsertAs == RecordingInsertMode.AllModes;

    /// <summary>Whether the Try-me results can be graded — the insert mode includes Try me.</summary>
    public bool CanGradeTryMeSteps =>
        InsertAs == RecordingInsertMode.TryMe || InsertAs == RecordingInsertMode.AllModes;

    public static IReadOnlyList<KeyValuePair<RecordingInsertMode, string>> InsertModes { get; } = new[]
    {
        new KeyValuePair<RecordingInsertMode, string>(RecordingInsertMode.Video, "Video on this slide"),
        new KeyValuePair<RecordingInsertMode, string>(RecordingInsertMode.ShowMe, "Step-by-step slides: Show me"),
        new KeyValuePair<RecordingInsertMode, string>(RecordingInsertMode.TryMe, "Step-by-step slides: Try me"),
        new KeyValuePair<RecordingInsertMode, string>(RecordingInsertMode.TestMe, "Step-by-step slides: Test me"),
        new KeyValuePair<RecordingInsertMode, string>(RecordingInsertMode.AllModes, "Step-by-step slides: all three modes"),
    };

    /// <summary>The modes the recording becomes as steps — empty for the Video choice.</summary>
    public IReadOnlyList<SimulationMode> StepModes => Target == RecordingTarget.Camera ? Array.Empty<SimulationMode>() : InsertAs switch
    {
        RecordingInsertMode.ShowMe => new[] { SimulationMode.ShowMe },
        RecordingInsertMode.TryMe => new[] { SimulationMode.TryMe },
        RecordingInsertMode.TestMe => new[] { SimulationMode.TestMe },
        RecordingInsertMode.AllModes => new[] { SimulationMode.ShowMe, SimulationMode.TryMe, SimulationMode.TestMe },
        _ => Array.Empty<SimulationMode>(),
    };

    public static IReadOnlyList<KeyValuePair<CameraCorner, string>> CameraCorners { get; } = new[]
    {
        new KeyValuePair<CameraCorner, string>(CameraCorner.BottomRight, "Bottom right"),
        new KeyValuePair<CameraCorner, string>(CameraCorner.BottomLeft, "Bottom left"),
        new KeyValuePair<CameraCorner, string>(CameraCorner.TopRight, "Top right"),
        new KeyValuePair<CameraCorner, string>(CameraCorner.TopLeft, "Top left"),
    };

    /// <summary>The five sizes the picture-in-picture layouts ship, smallest first.</summary>
    public static IReadOnlyList<int> CameraPercents { get; } = new[] { 15, 20, 25, 33, 50 };

    /// <summary>"Custom" first, then the standard sizes.</summary>
    public static IReadOnlyList<string> AreaSizes { get; } = new List<string> { "Custom" }
        .Concat(RecordingAreaSize.Standard.Select(s => s.Label))
        .ToArray();

    public string AreaSize
    {
        get
        {
            // No region chosen reads as "Custom", the first entry of AreaSizes.
            if (_region is not { } r) return AreaSizes[0];
            RecordingAreaSize match = RecordingAreaSize.Standard.FirstOrDefault(s => s.Width == r.Width && s.Height == r.Height);
            // A default struct from FirstOrDefault has Width 0, which is how "no standard size
            // matches" is detected.
            return match.Width <= 0 ? AreaSizes[0] : match.Label;
        }
        set
        {
            RecordingAreaSize size = RecordingAreaSize.Standard.FirstOrDefault(s => s.Label == value);
            // "Custom" or an unknown label has no standard size and changes nothing.
            if (size.Width <= 0) return;
            UseArea(size.Place(_screen.PrimaryScreen, _region));
        }
    }

    /// <summary>
    /// Takes a region as the recording area. Size and picture turn together, so
    /// the badge's frame and the selected size are the same rectangle by
    /// construction.
    /// </summary>
    private void UseArea(ScreenRegion region)
    {
        _region = region;
        // Setting Target raises its own notifications; the region-only ones follow because _region
        // changed without a property setter.
        Target = RecordingTarget.Region;
        OnPropertyChanged(nameof(RegionText));
        OnPropertyChanged(nameof(AreaSize));
        OnPropertyChanged(nameof(AreaFrame));
        RecordCommand.NotifyCanExecuteChanged();
    }
    public ScreenRegion? AreaFrame => Target == RecordingTarget.Region && !IsPickingRegion && _region is { IsValid: true } r ? r : null;

    /// <summary>The whole virtual desktop, for the Full screen badge's frame.</summary>
    public ScreenRegion Desktop => _screen.VirtualScreen;

    public bool HasCamera => Cameras.Count > 0;

    public bool IsCameraOnly
    {
        get => Target == RecordingTarget.Camera;
        // Setting false does nothing; another target's setter clears it by changing Target.
        set { if (value) Target = RecordingTarget.Camera; }
    }

    /// <summary>The picture-in-picture question: what the screen recording does with a camera it has.</summary>
    public bool CanPictureInPicture => HasCamera && Target != RecordingTarget.Camera;

    /// <summary>
    /// The explanation shown under the camera picker, or null when there is nothing
    /// to explain: once the cameras were listed and none was found.
    /// </summary>
    public string? CameraHint => _camerasListed && !HasCamera ? "No webcam was found." : null;

    // ------------------------------------------------------------------
    // The live bar (IRecordingBarModel)
    // ------------------------------------------------------------------

    public AudioInputDevice? SystemAudioDevice { get; private set; }

    public bool IsSetup => Phase == RecordingPhase.Setup;
    public bool IsPaused => Phase == RecordingPhase.Paused;

    /// <summary>The big figure on the bar: the countdown while counting, otherwise the clock.</summary>
    public string BarValue => Phase switch
    {
        RecordingPhase.Countdown => CountdownText,
        RecordingPhase.Starting => string.Empty,
        _ => ElapsedText,
    };

    public string BarStatus => Phase switch
    {
        RecordingPhase.Countdown => "Starting in",
        RecordingPhase.Starting => "Starting...",
        RecordingPhase.Paused => "Paused",
        RecordingPhase.Saving => "Saving...",
        _ => "Recording",
    };

    /// <summary>
    /// The bar's actions are this view model's own commands, so every way of
    /// pausing, stopping or discarding behaves alike.
    /// </summary>
    public ICommand BarPauseCommand => TogglePauseCommand;
    public ICommand BarStopCommand => StopCommand;
    public ICommand BarDiscardCommand => CancelRecordingCommand;

    // ------------------------------------------------------------------

    /// <summary>
    /// True when the owner window should be minimized for the capture: not when
    /// the window being recorded is the owner itself, and never for a camera-only
    /// recording.
    /// </summary>
    public bool ShouldMinimizeOwner(nint ownerHandle)
        => Target switch
        {
            RecordingTarget.Window => SelectedWindow is null || SelectedWindow.Handle != ownerHandle,
            RecordingTarget.Camera => false,
            _ => true,
        };

    /// <summary>The selected application/window survived the overlaid recording and can be brought back.</summary>
    public nint WindowToRaise =>
        Target == RecordingTarget.Window && SelectedWindow is not null ? SelectedWindow.Handle : 0;

    /// <summary>True while recording cannot start because FFmpeg is absent.</summary>
    public bool IsFfmpegMissing => !IsFfmpegAvailable;

    /// <summary>The readiness concern's own wording.</summary>
    public string MissingFfmpegText => new FfmpegNotAvailableException().Message;

    public bool IsFullScreen
    {
        get => Target == RecordingTarget.FullScreen;
        set { if (value) Target = RecordingTarget.FullScreen; }
    }

    public bool IsWindow
    {
        get => Target == RecordingTarget.Window;
        set { if (value) Target = RecordingTarget.Window; }
    }

    public bool IsRegion
    {
        get => Target == RecordingTarget.Region;
        set { if (value) Target = RecordingTarget.Region; }
    }

    public string RegionText => _region is { } region
        ? $"{region.Width} x {region.Height} pixels at {region.X}, {region.Y}"
        : "No area selected";

    public bool SystemAudioAvailable => SystemAudioDevice is not null;

    public string SystemAudioHint =>
        !SystemAudioAvailable
            ? "No speakers or headphones were found, so the computer's sound cannot be recorded."
            : SystemAudioDevice!.Name;

    /// <summary>The host's check for the Windows loopback capture. Absent, the computer's own sound is simply never offered.</summary>
    public Func<bool>? ComputerSoundAvailable { get; init; }

    public bool HasMicrophone => Microphones.Count > 0;

    /// <summary>
    /// Finds FFmpeg and lists the windows, the audio devices and the cameras.
    /// Without FFmpeg only the windows are listed.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        FfmpegInfo? ffmpeg = await _locator.GetAsync(ct).ConfigureAwait(true);
        IsFfmpegAvailable = ffmpeg is not null;

        RefreshWindows();

        if (!IsFfmpegAvailable) return;

        IReadOnlyList<AudioInputDevice> devices = await _audio.ListAsync(ct).ConfigureAwait(true);
        Microphones.Clear();
        // Loopback devices are kept out of the microphone list; one of them may serve as the
        // system sound below.
        foreach (AudioInputDevice device in devices.Where(d => !d.IsLoopback)) Microphones.Add(device);
        // ??= keeps a microphone already chosen.
        SelectedMicrophone ??= Microphones.FirstOrDefault();

        // A loopback device from the list is preferred; otherwise the computer's
        // own sound is offered only where the host's loopback check answers.
        AudioInputDevice? system = devices.FirstOrDefault(d => d.IsLoopback)
            ?? (ComputerSoundAvailable?.Invoke() == true ? ComputerSound.Device : null);
        SystemAudioDevice = system;
        // Forced off so a stale switch never asks for a device that does not exist.
        if (SystemAudioDevice is null) UseSystemAudio = false;

        OnPropertyChanged(nameof(HasMicrophone));
        OnPropertyChanged(nameof(SystemAudioAvailable));
        OnPropertyChanged(nameof(SystemAudioHint));

        // Cameras are read last, so the audio devices are offered before the
        // camera list has answered.
        if (_cameras is null) return;

        IReadOnlyList<VideoInputDevice> cameras = await _cameras.ListAsync(ct).ConfigureAwait(true);
        // Set even when the list is empty, so CameraHint can tell "none found" from "not yet
        // listed".
        _camerasListed = true;
        Cameras.Clear();
        foreach (VideoInputDevice camera in cameras) Cameras.Add(camera);

        // The first device listed is the default.
        SelectedCamera ??= Cameras.FirstOrDefault();
        // With no camera the overlay switch is turned off, so BuildRequest never asks for one.
        if (!HasCamera) UseCamera = false;
        OnPropertyChanged(nameof(HasCamera));
        OnPropertyChanged(nameof(CanPictureInPicture));
        OnPropertyChanged(nameof(CameraHint));
        RecordCommand.NotifyCanExecuteChanged();
    }

    #region Windows

    [RelayCommand]
    private void RefreshWindows()
    {
        // Keep the same application selected where it still exists.
        string? keep = SelectedWindow?.Title;

        Windows.Clear();
        foreach (RecordableWindow window in _windows.List()) Windows.Add(window);

        SelectedWindow = Windows.FirstOrDefault(w => w.Title == keep) ?? Windows.FirstOrDefault();
    }

    /// <summary>
    /// The overlay takes the whole screen, so the drag happens here rather than on
    /// the workspace. It returns only a usable selection; an abandoned drag leaves
    /// the previous area and picture exactly as they were.
    /// </summary>
    [RelayCommand]
    private async Task SelectRegionAsync()
    {
        // The area badge is hidden while the picker is open and comes back
        // afterwards.
        IsPickingRegion = true;
        ScreenRegion? picked;
        try
        {
            picked = await _picker.PickAsync().ConfigureAwait(true);
        }
        finally
        {
            // Reset in finally, so a failed or abandoned pick still brings back the area badge.
            IsPickingRegion = false;
        }

        // An invalid or abandoned selection leaves the previous region and target untouched.
        if (picked is not { IsValid: true } chosen) return;
        UseArea(chosen);
    }

    #endregion

    #region Recording

    private bool CanRecord() =>
        IsFfmpegAvailable
        && Phase == RecordingPhase.Setup
        && Target switch
        {
            RecordingTarget.Window => SelectedWindow is not null,
            RecordingTarget.Region => _region is { IsValid: true },
            RecordingTarget.Camera => SelectedCamera is not null,
            _ => true,
        };

    /// <summary>
    /// Builds the recording's own request from the drawer's selectors. Public
    /// because the host that wires the hotkey also needs the identical request —
    /// there is no second way to describe a recording.
    /// </summary>
    public RecordingRequest BuildRequest()
    {
        // The picture-dependent options are forced off for a camera-only target, even when their
        // switches are still on.
        RecordingRequest request = new()
        {
            Target = Target,
            Region = Target switch
            {
                RecordingTarget.Region => _region,
                // A camera session has no screen area to trim by — the device is
                // the picture — so no full-screen default is invented for one.
                RecordingTarget.Camera => null,
                _ => _screen.PrimaryScreen,
            },
            WindowTitle = Target == RecordingTarget.Window ? SelectedWindow?.Title : null,
            Microphone = UseMicrophone ? SelectedMicrophone : null,
            SystemAudio = UseSystemAudio ? SystemAudioDevice : null,
            Camera = Target == RecordingTarget.Camera || UseCamera ? SelectedCamera : null,
            CameraCorner = CameraCorner,
            CameraPercent = CameraPercent,
            Fps = Fps,
            CaptureCursor = CaptureCursor,
            HighlightClicks = HighlightClicks && Target != RecordingTarget.Camera,
            ClickSounds = ClickSounds && Target != RecordingTarget.Camera,
            Pointer = HasPointerEffects && CanUsePointerEffects
                ? new PointerEffects(SmoothPointer, PointerScale, HighlightPointer) : null,
            ShowKeystrokes = ShowKeystrokes && CanShowKeystrokes,
            KeystrokeFont = KeystrokeFont,
            WindowPictureSize = Target == RecordingTarget.Window && SelectedWindow is { Handle: not 0 } window
                && ClientArea?.Invoke(window.Handle) is { } interior ? (interior.Width, interior.Height) : null,
            CountdownSeconds = Math.Clamp(CountdownSeconds, 0, 10),
            OutputPath = _outputPath(),
        };
        return request;
    }

    [RelayCommand(CanExecute = nameof(CanRecord))]
    private async Task RecordAsync()
    {
        Error = null;
        RecordedPath = null;
        RecordedWarning = null;

        RecordingRequest request = BuildRequest();

        // One cancellable clock for the whole of the capture. The recorder is not
        // told about it; cancellation is the ordinary route to a cancelled result.
        _session = new CancellationTokenSource();

        // The drawer closes for the capture, so the live bar shows the countdown
        // first. With no countdown requested, the bar simply moves to Starting.
        Phase = request.CountdownSeconds > 0 ? RecordingPhase.Countdown : RecordingPhase.Starting;

        RegisterHotkey();
        // Set before the hooks and timer start, since their callbacks read it to decide whether
        // anything is being recorded.
        _running = request;
        if (request.Target != RecordingTarget.Camera) _clickSession = ClickHook?.Start(OnClick);
        if (request.ShowKeystrokes) _keySession = KeyHook?.Start(OnKey);

        // Sampled at a rate a ring can keep up with, and only while the effect is on
        // — a recording without it never reads the pointer at all.
        if (request.Pointer is not null)
            _pointerTimer = new System.Threading.Timer(_ =>
            {
                try { SamplePointer(); }
                catch (Exception ex) when (ex is not OutOfMemoryException) { /* a sample with nothing to say */ }
            }, null, 0, 1000 / PointerSamplesPerSecond);
        Task clock = RunClockAsync(_session.Token);
        try
        {
            // ConfigureAwait(true) returns to the UI thread, so the observable results below are
            // set there.
            RecordingResult result = await _recorder.RecordAsync(request, _session.Token).ConfigureAwait(true);
            RecordedWarning = result.Warning;
            RecordedClicks = result.Clicks;
            RecordedKeys = result.Keys;
            RecordedPath = result.Path;
        }
        catch (OperationCanceledException)
        {
            // Cancelling the clock is the ordinary way a discarded recording ends;
            // there is nothing left to say about it.
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Error = ex.Message;
        }
        finally
        {
            // Cancelling stops the clock loop; it is awaited before cleanup so no tick writes
            // ElapsedText after the phase goes back to Setup.
            _session.Cancel();
            _session.Dispose();
            _session = null;
            await clock.ConfigureAwait(true);

            _hotkeyRegistration?.Dispose();
            _hotkeyRegistration = null;
            _clickSession?.Dispose();
            _clickSession = null;
            _keySession?.Dispose();
            _keySession = null;
            _pointerTimer?.Dispose();
            _pointerTimer = null;
            // Cleared after the hooks are disposed, so late callbacks find no running request and
            // return.
            _running = null;

            // Set last: returning to Setup re-enables Record and restarts the mic meter, which
            // needs _running and the hooks already gone.
            Phase = RecordingPhase.Setup;
        }
    }

    [RelayCommand(CanExecute = nameof(CanStop))]
    private void Stop()
    {
        // The recorder decides what "too early" means; this only asks it to end.
        _recorder.Stop();
    }

    private bool CanStop() => Phase is RecordingPhase.Countdown or RecordingPhase.Starting or RecordingPhase.Recording or RecordingPhase.Paused;

    [RelayCommand(CanExecute = nameof(CanTogglePause))]
    private void TogglePause()
    {
        if (Phase == RecordingPhase.Paused) _recorder.Resume();
        else _recorder.Pause();
    }

    private bool CanTogglePause() => Phase is RecordingPhase.Recording or RecordingPhase.Paused;

    /// <summary>
    /// The third bar action: discards the recording.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStop))]
    private void CancelRecording()
    {
        _recorder.Cancel();
    }

    /// <summary>
    /// Registers the one fixed stop hotkey, with the effect the Stop button has.
    /// If the platform refuses it, the hint names only the Stop button, never a
    /// combination that does not work.
    /// </summary>
    private void RegisterHotkey()
    {
        // A null registration means the platform refused the hotkey; the hint below then names
        // only the Stop button.
        _hotkeyRegistration = _hotkey.Register(StopModifiers, StopKey, () => _recorder.Stop());
        StopHint = _hotkeyRegistration is null
            ? "Press Stop to finish."
            : "Press Ctrl+Shift+F10 or Stop to finish.";
        OnPropertyChanged(nameof(StopHint));
    }

    private void OnRecorderStateChanged(object? sender, RecorderStateChangedEventArgs e)
    {
        Post(() =>
        {
            // Ignores a final callback that lands after the run has ended.
            if (_session is null) return;
            // The countdown text is blanked for every other state, so a stale number never shows
            // after the countdown.
            CountdownText = e.State == RecorderState.Countdown ? e.CountdownRemaining.ToString(CultureInfo.InvariantCulture) : string.Empty;
            // Unknown recorder states keep the current phase rather than reset it.
            Phase = e.State switch
            {
                RecorderState.Countdown => RecordingPhase.Countdown,
                RecorderState.Starting => RecordingPhase.Starting,
                RecorderState.Recording => RecordingPhase.Recording,
                RecorderState.Paused => RecordingPhase.Paused,
                RecorderState.Saving => RecordingPhase.Saving,
                _ => Phase,
            };
        });
    }

    /// <summary>Ticks the elapsed clock while a recording is running.</summary>
    private async Task RunClockAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                ElapsedText = FormatElapsed(_recorder.Elapsed);
                await Task.Delay(ClockInterval, ct).ConfigureAwait(true);
            }
        }
        catch (OperationCanceledException) { /* the session ended */ }
    }

    /// <summary>Runs on this view model's own thread, wherever the report arrived from.</summary>
    private void Post(Action action)
    {
        // With no captured context, or already on it, the action runs inline; otherwise it is
        // queued, never run synchronously from another thread.
        if (_context is null || SynchronizationContext.Current == _context) { action(); return; }
        _context.Post(_ => action(), null);
    }

    public static string FormatElapsed(TimeSpan t)
    {
        // Seconds always, so the clock visibly ticks.
        return t.TotalHours >= 1
            ? $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}"
            : $"{t.Minutes}:{t.Seconds:00}";
    }

    private static string DefaultOutputPath() => Path.Combine(
        Path.GetTempPath(), "NortaRo", "recordings",
        $"Recording {DateTime.Now:yyyy-MM-dd HH-mm-ss}.mp4");

    #endregion

    #region Cleanup

    private bool _disposed;

    public void Dispose()
    {
        // Dispose runs once; the flag also keeps UpdateMicListening from starting the meter
        // afterwards.
        if (_disposed) return;
        _disposed = true;

        _recorder.StateChanged -= OnRecorderStateChanged;
        // Cancelling ends the clock and makes RecordAsync's cleanup release the rest.
        _session?.Cancel();
        _hotkeyRegistration?.Dispose();
        _clickSession?.Dispose();
        _keySession?.Dispose();
        _keySession = null;
        MicLevelSource?.Dispose();
    }

    #endregion

    // ------------------------------------------------------------------
    // The mic test — a level reading for the window that records the mic, so a
    // wrong device or a too-quiet mike shows before the recording, not after it.
    // Driven by the host while the window is open and nothing is recording.
    // ------------------------------------------------------------------

    /// <summary>The platform's microphone meter, opened only while it is on the screen.</summary>
    public IMicLevelSource? MicLevelSource { get; init; }

    /// <summary>The last reading, 0 to 1, for the meter's own bar.</summary>
    public double MicrophoneLevel { get; private set; }

    /// <summary>What the presentation's meter colours by.</summary>
    public MicVerdict MicrophoneVerdict { get; private set; }

    /// <summary>True when there is a reading to show.</summary>
    public bool ShowMicMeter => _micMeterOn && UseMicrophone && SelectedMicrophone is not null && MicLevelSource is not null;

    /// <summary>
    /// Called (on the window's thread) when it opens or closes, so the host
    /// starts or stops the capture with the window's own lifetime.
    /// </summary>
    public void SetMicMeterActive(bool on)
    {
        _micMeterOn = on;
        UpdateMicListening();
    }

    /// <summary>Whether the window showing the meter is open.</summary>
    private bool _micMeterOn;

    /// <summary>A peak, called from the capture's own thread.</summary>
    public void ReportMicPeak(double peak) => _micMeter.Report(peak);

    /// <summary>Once a tenth of a second, on the window's own thread.</summary>
    public void TickMicMeter(double seconds)
    {
        if (!_micListening) return;
        _micMeter.Tick(seconds);
        MicrophoneLevel = _micMeter.Level;
        MicVerdict verdict = _micMeter.Verdict;
        OnPropertyChanged(nameof(MicrophoneLevel));
        // The wording changes only with the verdict, not with every tick.
        if (verdict == MicrophoneVerdict && MicrophoneLevelText.Length > 0) return;
        MicrophoneVerdict = verdict;
        // A verdict with no advice falls back to the prompt to speak.
        MicrophoneLevelText = MicMeter.Advice(verdict) ?? "Speak to test the level.";
        OnPropertyChanged(nameof(MicrophoneVerdict));
        OnPropertyChanged(nameof(MicrophoneLevelText));
    }

    private void UpdateMicListening()
    {
        bool want = _micMeterOn && !_disposed && UseMicrophone && SelectedMicrophone is not null
            && Phase == RecordingPhase.Setup && MicLevelSource is not null;

        // Starting again here would open a second capture on the same source.
        if (want && _micListening)
        {
            // Already listening; only the meter's visibility may have changed.
            OnPropertyChanged(nameof(ShowMicMeter));
            return;
        }
        if (want)
        {
            _micMeter.Reset();
            // Start returning false leaves the meter off with an explanation, while the microphone
            // can still be recorded.
            _micListening = MicLevelSource!.Start(SelectedMicrophone!.Name, ReportMicPeak);
            MicrophoneLevel = 0;
            MicrophoneVerdict = MicVerdict.Waiting;
            MicrophoneLevelText = _micListening ? "Speak to test the level." : "The level of this microphone cannot be shown; it can still be recorded.";
        }
        else
        {
            // Stop is called only when a capture was started.
            if (_micListening) MicLevelSource?.Stop();
            _micListening = false;
            MicrophoneLevel = 0;
            MicrophoneLevelText = string.Empty;
        }
        OnPropertyChanged(nameof(MicrophoneLevel));
        OnPropertyChanged(nameof(MicrophoneLevelText));
        OnPropertyChanged(nameof(MicrophoneVerdict));
        OnPropertyChanged(nameof(ShowMicMeter));
    }

    /// <summary>
    /// How the recording is placed: as a video on the slide, or as steps of a
    /// step-by-step slide in one or all of its modes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StepModes), nameof(CanGradeSteps), nameof(CanGradeTryMeSteps))]
    private RecordingInsertMode _insertAs = RecordingInsertMode.Video;

    [ObservableProperty]
    private bool _gradeSteps;

    [ObservableProperty]
    private bool _gradeTryMeSteps;

    [ObservableProperty]
    private int _stepAttempts;

    private bool _micListening;

    /// <summary>Turning the microphone on or off starts or stops the level reading.</summary>
    partial void OnUseMicrophoneChanged(bool value) => UpdateMicListening();

    /// <summary>A changed device rebuilds an open capture against the new one, rather than metering the old.</summary>
    partial void OnSelectedMicrophoneChanged(AudioInputDevice? value)
    {
        // Cleared first, so UpdateMicListening restarts the capture on the new device instead of
        // treating it as already listening.
        _micListening = false;
        MicLevelSource?.Stop();
        UpdateMicListening();
    }

    partial void OnCaptureCursorChanged(bool value) => OnPropertyChanged(nameof(CanUsePointerEffects));

    /// <summary>The level is read only while setting up, never during a recording.</summary>
    partial void OnPhaseChanged(RecordingPhase value) => UpdateMicListening();

    /// <summary>
    /// A change of target changes every property that depends on it.
    /// </summary>
    partial void OnTargetChanged(RecordingTarget value)
    {
        OnPropertyChanged(nameof(IsFullScreen));
        OnPropertyChanged(nameof(IsWindow));
        OnPropertyChanged(nameof(IsRegion));
        OnPropertyChanged(nameof(IsCameraOnly));
        OnPropertyChanged(nameof(CanPictureInPicture));
        OnPropertyChanged(nameof(CanHighlightClicks));
        OnPropertyChanged(nameof(CanShowKeystrokes));
        OnPropertyChanged(nameof(CanUsePointerEffects));
        OnPropertyChanged(nameof(StepModes));
        OnPropertyChanged(nameof(AreaFrame));
    }
}
