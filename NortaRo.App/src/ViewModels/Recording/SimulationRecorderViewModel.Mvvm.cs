using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Recording;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Recording;

public sealed partial class SimulationRecorderViewModel : ObservableObject, IRecordingBarModel
{
    private readonly IScreenCapture _capture;
    private readonly IClickHook _hook;
    private readonly Func<int, int, (string Type, string Name)?>? _describeAt;
    private readonly IGlobalHotkey? _hotkey;
    private IDisposable? _session;
    private IDisposable? _hotkeyRegistration;
    private ScreenRegion _region;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    private RecordableWindow? _selectedWindow;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RecordCommand))]
    [NotifyCanExecuteChangedFor(nameof(StopCommand))]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    [NotifyCanExecuteChangedFor(nameof(TogglePauseCommand))]
    private bool _isRecording;

    [ObservableProperty]
    // toggling pause only changes which label the bar shows; CanExecute doesn't depend
    // on it, so this doesn't also need NotifyCanExecuteChangedFor like IsRecording does
    [NotifyPropertyChangedFor(nameof(BarStatus))]
    private bool _isPaused;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    private bool _showMe = true;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    private bool _tryMe = true;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    private bool _testMe;

    [ObservableProperty]
    private bool _gradeTestMe;

    [ObservableProperty]
    private bool _gradeTryMe;

    [ObservableProperty]
    private double _clickBoxSize = 56;

    [ObservableProperty]
    private int _attempts;

    [ObservableProperty]
    private string _status = "Pick a window and press Record, then click through the task in that window.";

    public SimulationRecorderViewModel(IScreenCapture capture, IClickHook hook, Func<int, int, (string Type, string Name)?>? describe = null, IGlobalHotkey? hotkey = null)
    {
        _capture = capture;
        _hook = hook;
        _describeAt = describe;
        _hotkey = hotkey;
        Windows = new ObservableCollection<RecordableWindow>();
        Steps = new ObservableCollection<SimulationStepItem>();
    }

    public ObservableCollection<RecordableWindow> Windows { get; }

    public ObservableCollection<SimulationStepItem> Steps { get; }

    // Lets a click that lands on NortaRo itself (the preview or the floating bar)
    // be left out of the recorded steps. Optional: without it every click while
    // recording counts.
    public Func<int, int, bool>? IsOwnWindowAt { get; set; }

    /// <summary>
    /// Singular wording for exactly one step; 0 reads "0 steps".
    /// </summary>
    public string BarValue => Steps.Count == 1 ? "1 step" : $"{Steps.Count} steps";
    public string BarStatus => IsPaused ? "Paused" : "Recording";

    public ICommand BarPauseCommand => TogglePauseCommand;
    public ICommand BarStopCommand => StopCommand;
    /// <summary>
    /// Null tells the floating bar there is no discard action to offer.
    /// </summary>
    public ICommand? BarDiscardCommand => null;

    public SimulationRequest? Result { get; private set; }

    public event EventHandler? Finished;

    public void Load()
    {
        Windows.Clear();
        foreach (var window in _capture.ListWindows())
            Windows.Add(window);

        // An existing selection is kept. With no windows listed, this stays null and Record is
        // disabled.
        SelectedWindow ??= Windows.FirstOrDefault();
    }

    public IReadOnlyList<SimulationMode> Modes
    {
        get
        {
            var modes = new[]
            {
                (on: ShowMe, mode: SimulationMode.ShowMe),
                (on: TryMe, mode: SimulationMode.TryMe),
                (on: TestMe, mode: SimulationMode.TestMe),
            };
            // Order is always ShowMe, TryMe, TestMe. The list is empty when all are off, which
            // CanInsert prevents at insert time.
            return modes.Where(predicate: m => m.on).Select(selector: m => m.mode).ToList();
        }
    }

    [RelayCommand(CanExecute = nameof(CanRecord))]
    private void Record()
    {
        var window = SelectedWindow;
        if (window == null)
            return;

        // A window handle is only valid while that window is open and not minimized,
        // so the choice can go stale before Record is pressed. Re-resolving turns a
        // stale pick into a clear message.
        if (window.Handle != 0)
        {
            var current = _capture.ListWindows().FirstOrDefault(x => x.Handle == window.Handle);
            if (current == null)
            {
                Load();
                Status = $"\"{window.Title}\" was closed or minimized. Restore it or pick another window, then press Record.";
                return;
            }
            // Use the freshly listed entry so the recorded bounds reflect where the window is now,
            // not where it was when it was picked.
            window = current;
        }

        _region = window.Bounds;

        // The hook reports every click. OnClick does all the filtering by recording state, pause,
        // own window and bounds.
        _session = _hook.Start(OnClick);
        // can be null if installing the hook fails -- the window still works, the user just
        // can't record anything this time
        if (_session == null)
        {
            Status = "Clicks could not be recorded on this computer.";
            return;
        }

        IsPaused = false;

        // Stop already has a button on the floating bar; this is just a way to stop clicking
        // after the window has been dismissed. Optional, so the hotkey can be left out
        // without changing Record's behaviour.
        _hotkeyRegistration = _hotkey?.Register(ModifierKeys.Control | ModifierKeys.Shift, Key.F10, Stop);

        // Steps is not cleared here, so a new recording appends to earlier steps. The bar needs
        // the current count as soon as it appears.
        OnPropertyChanged(nameof(BarValue));
        IsRecording = true;
        Status = $"Recording clicks in \"{window.Title}\". Press Stop on the floating bar{(_hotkeyRegistration == null ? "" : " or Ctrl+Shift+F10")} when you are done.";
    }

    [RelayCommand(CanExecute = nameof(IsRecording))]
    private void TogglePause() => IsPaused = !IsPaused;

    private bool CanRecord() => !IsRecording && SelectedWindow != null;


    [RelayCommand(CanExecute = nameof(IsRecording))]
    public void Stop()
    {
        _session?.Dispose();
        _session = null;

        _hotkeyRegistration?.Dispose();
        _hotkeyRegistration = null;

        // Clearing pause here means the next recording starts live rather than paused.
        IsPaused = false;
        IsRecording = false;
        Status = Steps.Count == 0 ? "No clicks were recorded." : $"{Steps.Count} step(s) recorded. Check the captions, then Insert.";
    }

    public void OnClick(int x, int y)
    {
        // Clicks while paused are dropped entirely, not queued.
        if (!IsRecording || IsPaused)
            return;

        // Checked first: a click on the preview or the floating bar can sit inside the
        // selected window's bounds as well as outside them.
        if (IsOwnWindowAt?.Invoke(x, y) == true)
            return;

        // A local copy keeps all the bounds checks and the capture using one region value.
        var region = _region;

        // a click outside the recorded window is ignored, not a step
        if (x < region.X || y < region.Y || x >= region.X + region.Width || y >= region.Y + region.Height)
            return;

        BitmapSource picture;
        try { picture = _capture.CaptureRegion(region); }
        catch (Exception ex) when (ex is IOException or ArgumentException or System.Runtime.InteropServices.ExternalException)
        {
            return;
        }

        // Click coordinates are stored relative to the window's top-left corner, not the screen. A
        // window at X=100 clicked at screen X=340 gives ClickX 240.
        var step = new SimulationStepItem(picture, x - region.X, y - region.Y, "Click here")
        {
            Number = Steps.Count + 1
        };
        Steps.Add(step);
        OnPropertyChanged(nameof(BarValue));
        Status = $"Recording: {Steps.Count} step(s).";

        if (_describeAt is not { } describe)
            return;

        // Not awaited, so the step appears at once and the caption fills in later. DescribeAsync
        // handles its own failures, so nothing is left unobserved.
        _ = DescribeAsync(step, describe, x, y);
    }

    private static async Task DescribeAsync(SimulationStepItem step, Func<int, int, (string Type, string Name)?> describe, int x, int y)
    {
        (string Type, string Name)? hit;
        try
        {
            hit = await Task.Run(() => describe(x, y));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A failed lookup leaves the caption as it was; the click is already
            // recorded and the screenshot exists.
            return;
        }

        // This runs after the await, so the user may have typed a caption in the meantime. An
        // edited caption always wins over the looked-up one.
        if (hit is { } found && !step.CaptionEdited)
            step.Caption = Core.Templates.SimulationBuilder.CaptionForClick(found.Type, found.Name);
    }

    [RelayCommand]
    private void RemoveStep(SimulationStepItem? step)
    {
        if (step == null || !Steps.Remove(step))
            return;

        // Renumber so the steps stay 1..n with no gaps. Removing step 2 of 4 turns the old 3 and 4
        // into 2 and 3.
        for (var i = 0; i < Steps.Count; i++)
            Steps[i].Number = i + 1;

        // CanInsert depends on Steps.Count, which no property change reports, so the command is
        // refreshed by hand.
        InsertCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanInsert))]
    public void Insert(string? folder)
    {
        // Stop first so no click is added while the images are being written.
        if (IsRecording)
            Stop();

        // With no folder given, each insert gets its own temp folder named by 8 hex characters of
        // a new GUID.
        folder ??= Path.Combine(Path.GetTempPath(), "NortaRo", "simulation-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(folder);

        var images = new List<(string path, double x, double y, string caption)>();
        for (var i = 0; i < Steps.Count; i++)
        {
            var step = Steps[i];
            // The three-digit padding keeps name order equal to step order up to step 999
            // (step-001, step-002, …).
            var path = GdiScreenCapture.SavePng(step.Picture, Path.Combine(folder, $"step-{i + 1:000}.png"));
            images.Add((path, step.ClickX, step.ClickY, step.Caption));
        }

        Result = new SimulationRequest(images, Modes, new Core.Templates.SimulationOptions(
            ClickBoxSize: ClickBoxSize,
            ShowMeSeconds: 4,
            TryAgainText: "Not quite. Try again:",
            AnimatedPointer: true,
            ClickSound: false,
            Attempts: Attempts,
            Graded: GradeTestMe,
            Points: 10,
            GradeTryMe: GradeTryMe && TryMe));

        Finished?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Inserting needs at least one step and at least one mode, and never happens mid-recording.
    /// </summary>
    private bool CanInsert() => !IsRecording && Steps.Count > 0 && (ShowMe || TryMe || TestMe);

    public void Close()
    {
        if (IsRecording)
            Stop();
    }

    /// <summary>Every value the attempt limit is allowed to be. 0 is unlimited.</summary>
    public static IReadOnlyList<KeyValuePair<int, string>> AttemptChoices { get; } =
    [
        new KeyValuePair<int, string>(0, "Unlimited"),
        new KeyValuePair<int, string>(1, "1 try"),
        new KeyValuePair<int, string>(2, "2 tries"),
        new KeyValuePair<int, string>(3, "3 tries"),
        new KeyValuePair<int, string>(5, "5 tries"),
    ];
}
