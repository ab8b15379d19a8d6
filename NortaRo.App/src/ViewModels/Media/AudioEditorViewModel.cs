using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// Edits an audio clip on the timeline (delete a range, silence it, change
/// its volume or speed, shorten long pauses, insert audio or silence),
/// plays what the result will sound like, undoes edits, and replaces the
/// file in the project.
/// </summary>
public sealed partial class AudioEditorViewModel : ObservableObject, IDisposable
{
    public const int PeaksPerSecond = 100;
    public const int MaxPeaks = 24_000;

    private readonly ProjectDocument _doc;
    private readonly MediaServices _services;
    private readonly IMediaPlayback _playback;
    private readonly MediaEditApplier _applier;
    private readonly MediaFileToolsViewModel _fileTools;
    private readonly IDialogService? _dialogs;

    public bool EveryUse
    {
        get => _applier.EveryUse;
        set { _applier.EveryUse = value; _fileTools.EveryUse = value; OnPropertyChanged(); }
    }

    private string? _path;
    private MediaInfo? _info;
    private double _sourceLength;
    private EditHistory<AudioEditSpec> _history = new(
        new AudioEditSpec { Cuts = MediaEditList.FromLength(1) }, limit: 200);
    private float[] _sourcePeaks = Array.Empty<float>();
    private string? _previewPath;
    private bool _previewStale = true;
    private bool _syncing;
    private string? _tempDirectory;
    private Func<string?>? _recorder;

    public AudioEditorViewModel(ProjectDocument doc, AudioObject media,
        MediaServices services, IMediaPlayback playback,
        IDialogService? dialogs = null)
    {
        _doc = doc;
        Media = media;
        _services = services;
        _playback = playback;
        _applier = new MediaEditApplier(services);
        _dialogs = dialogs;
        Playback = new MediaPlaybackViewModel(
            doc, media, () => Position, Seek, () => _sourceLength,
            timesUnchanged: () => TimesUnchanged,
            dialogs,
            _fileTools = new MediaFileToolsViewModel(
                doc, media, services, dialogs, () => _path, FileReplacedAsync));
        _playback.PositionChanged += OnPlaybackMoved;
        _playback.StateChanged += OnPlaybackState;
        var settings = services.Settings.Editor ?? (services.Settings.Editor = new MediaEditorSettings());
        // The flag stops the two assignments below from saving settings back through
        // RememberPauseSettings while they are only being read.
        _loadingSettings = true;
        PauseLongest = Pauses.ClampLongest(settings.PauseLongest);
        // A stored level outside the list falls back to 1, the same default OnPauseLevelChanged
        // uses.
        PauseLevel = settings.PauseLevel >= 0 && settings.PauseLevel < Pauses.Levels.Count ? settings.PauseLevel : 1;
        _loadingSettings = false;
    }

    /// <summary>Called once the file tools replaced the file; the window
    /// closes itself when it hears this.</summary>
    private Task FileReplacedAsync()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public event EventHandler? CloseRequested;

    public MediaObject Media { get; }
    public MediaPlaybackViewModel Playback { get; }

    /// <summary>
    /// Whether the edit keeps the clip's times as they were: no cuts, no
    /// speed change and no silence removal.
    /// </summary>
    private bool TimesUnchanged
    {
        get
        {
            if (!IsAvailable)
            {
                return false;
            }
            var spec = _history.Current;
            return spec is not null && spec.Cuts.IsUntouched(_sourceLength)
                && Math.Abs(spec.Speed - 1) < 1e-9 && !spec.RemoveSilence;
        }
    }

    /// <summary>The names of the Silence levels, for the picker.</summary>
    public static IReadOnlyList<string> PauseLevels { get; } =
        Pauses.Levels.Select(l => l.Label).ToList();

    private bool _loadingSettings;

    /// <summary>Save the pause settings, so the next clip opens the way
    /// this one was left.</summary>
    private void RememberPauseSettings()
    {
        if (_loadingSettings)
        {
            return;
        }
        var settings = _services.Settings;
        (settings.Editor ??= new MediaEditorSettings()).PauseLongest = PauseLongest;
        settings.Editor.PauseLevel = PauseLevel;
        _services.Store.Save();
    }


    /// <summary>Something copied or cut, for the clipboard buttons.</summary>
    public bool HasClipboard => _clipboard.Count > 0;

    public bool HasMoreEffectsInUse => BassDb != 0 || MidDb != 0 || TrebleDb != 0
        || DeEssPercent != 0 || EvenOutPercent != 0
        || Math.Abs(Speed - 1) > 1e-9 || ChangePitch;

    /// <summary>What to call each preset, for its button.</summary>
    public static IReadOnlyList<string> EqualizerPresets { get; } =
        AudioEditSpec.EqualizerPresets.Select(p => p.Name).ToList();

    public AudioEditSpec Spec => _history.Current;

    public bool CanUndo => _history?.CanUndo ?? false;
    public bool CanRedo => _history?.CanRedo ?? false;

    public string Summary => _info is null
        ? string.Empty
        : $"{_info.Audio?.Codec} {_info.Audio?.SampleRate} Hz, {_info.Audio?.Channels} ch, {_sourceLength:0.0} s";

    private bool CanEdit => IsAvailable && !IsBusy;

    public async Task InitializeAsync()
    {
        // History is reset before any check can return early. A failed open then holds a harmless
        // one-second spec instead of the previous clip's edits.
        _history = new EditHistory<AudioEditSpec>(
            new AudioEditSpec { Cuts = MediaEditList.FromLength(1) }, limit: 200);
        _path = MediaSource.ResolvePath(_doc.Project, _doc.Assets, Media);
        if (_path is null)
        {
            Status = "Add the file to the project first.";
            return;
        }
        if (await _services.Locator.GetAsync() is null)
        {
            Status = "The audio editor needs FFmpeg. Set its location under File > Media.";
            return;
        }
        _info = await _services.Probe.ProbeAsync(_path);
        if (_info?.Audio is null || _info.Duration is null)
        {
            Status = "FFmpeg could not read the sound of this file.";
            return;
        }
        _sourceLength = _info.DurationSeconds;
        _history = new EditHistory<AudioEditSpec>(
            new AudioEditSpec { Cuts = MediaEditList.FromLength(_sourceLength) }, limit: 200);

        _tempDirectory = Path.Combine(Path.GetTempPath(), "NortaRo",
            "audio-editor-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_tempDirectory);

        // Decode the whole file at 100 peaks a second, within fixed bounds.
        var total = (int)Math.Clamp(_sourceLength * PeaksPerSecond, 2000, MaxPeaks);
        _sourcePeaks = await _services.FineWaveform.GetPeaksAsync(_path, total) ?? Array.Empty<float>();

        // IsAvailable is set only after length, history and peaks exist. Its change notification
        // enables the commands, and Change does nothing until then.
        IsAvailable = true;
        OnPropertyChanged(nameof(Summary));
        Refresh();
        Status = "Drag on the waveform to select, then Delete or Silence. Ctrl + wheel zooms.";
        await Playback.FileTools.InitializeAsync();
        Playback.Refresh();
    }

    // Every setting path funnels through here: it builds the new spec
    // from the current cut list and the changed scalar, pushes it (for
    // the scalar controls under a coalescing key, so dragging a slider
    // is one undo step), and rebuilds.
    private void Change(Func<AudioEditSpec, AudioEditSpec> edit, string? key = null)
    {
        // _syncing is true while SyncProperties copies the spec into the bound properties. Those
        // setters fire the change hooks, and without this check each undo or refresh would push
        // its own edits back into history.
        if (!IsAvailable || _syncing)
        {
            return;
        }
        // Push returning false means nothing was recorded, for example an equal spec. Refresh and
        // preview invalidation are skipped in that case.
        if (!_history.Push(edit(_history.Current), key))
        {
            return;
        }
        // Toggles and commands have no key and end the gesture right away. Keyed slider changes
        // stay open and keep merging until EndGesture is called, for example from SetFade.
        if (key is null)
        {
            _history.EndGesture();
        }
        _previewStale = true;
        Refresh();
    }

    private void Refresh()
    {
        var spec = _history.Current;
        // The cut list is in source seconds; everything shown is on the
        // sped-up clock, so every boundary moves by its speed.
        var speed = spec.Speed > 0 ? spec.Speed : 1;
        // The duration is kept at least 0.01 s, so a clip cut down to nothing still gives FitZoom
        // and Seek a positive length.
        Duration = Math.Max(spec.ResultLength, 0.01);
        Boundaries = spec.Cuts.Boundaries.Select(b => b / speed).ToList();
        var muted = new List<(double Start, double End)>();
        var levels = new List<(double Start, double End, double GainDb)>();
        var rates = new List<(double Start, double End, double Speed)>();
        var time = 0.0;
        foreach (var piece in spec.Cuts.Pieces)
        {
            if (piece.HasSpeed)
            {
                // Adjacent runs at one rate are one tint, not several.
                if (rates.Count > 0 && Math.Abs(rates[^1].End - time / speed) < 1e-9
                    && Math.Abs(rates[^1].Speed - piece.Rate) < 1e-9)
                {
                    rates[^1] = (rates[^1].Start, (time + piece.Length) / speed, piece.Rate);
                }
                else
                {
                    rates.Add((time / speed, (time + piece.Length) / speed, piece.Rate));
                }
            }
            // Silenced pieces are drawn as muted even if they carry a gain, so a muted run never
            // also shows as a volume range.
            if (!piece.IsAudible)
            {
                muted.Add((time / speed, (time + piece.Length) / speed));
            }
            else if (piece.HasGain)
            {
                // Adjacent runs at one volume are merged into one range,
                // so the picture shows which stretches play at what volume.
                if (levels.Count > 0 && Math.Abs(levels[^1].End - time / speed) < 1e-9
                    && Math.Abs(levels[^1].GainDb - piece.GainDb) < 1e-9)
                {
                    levels[^1] = (levels[^1].Start, (time + piece.Length) / speed, piece.GainDb);
                }
                else
                {
                    levels.Add((time / speed, (time + piece.Length) / speed, piece.GainDb));
                }
            }
            // time advances by every piece's length, including muted and normal ones, so the next
            // piece's start is right on the source clock.
            time += piece.Length;
        }
        MutedRanges = muted;
        VolumeRanges = levels;
        SpeedRanges = rates;
        // The peak count follows the edited length, 100 a second, and stays between 200 and
        // MaxPeaks. For example, 30 s gives 3000 and a 10-minute clip is capped at 24000.
        DisplayPeaks = EditedPeaks.Build(spec.Cuts, _sourcePeaks, _sourceLength,
            spec.GainDb, (int)Math.Clamp(Duration * PeaksPerSecond, 200, MaxPeaks),
            _importedPeaks);
        SyncProperties(spec);
        OnPropertyChanged(nameof(Spec));
        RefreshMarks();
        Playback.Refresh();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        // An edit that shortens the clip can leave the playhead past the end, so it is pulled back
        // to the new end.
        if (Position > Duration)
        {
            Position = Duration;
        }
    }

    private void SyncProperties(AudioEditSpec s)
    {
        _syncing = true;
        try
        {
            GainDb = s.GainDb;
            FadeIn = s.FadeIn;
            FadeOut = s.FadeOut;
            Normalize = s.Normalize;
            NoiseReduction = s.NoiseReduction;
            NoiseReductionDb = s.NoiseReductionDb;
            RemoveSilence = s.RemoveSilence;
            SilenceThresholdDb = s.SilenceThresholdDb;
            SilenceMinSeconds = s.SilenceMinSeconds;
            Speed = s.Speed;
            ChangePitch = s.ChangePitch;
            BassDb = s.BassDb;
            MidDb = s.MidDb;
            TrebleDb = s.TrebleDb;
            // Stored as 0-1, shown and typed as 0-100.
            DeEssPercent = Math.Round(s.DeEss * 100, 3);
            EvenOutPercent = Math.Round(s.EvenOut * 100, 3);
            OnPropertyChanged(nameof(EqualizerPresetName));
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// The preset the three bands match, for what the buttons show.
    /// Written with a name back, it puts the bands at that preset - one
    /// history step, like every other control here.
    /// </summary>
    public string? EqualizerPresetName
    {
        get => AudioEditSpec.EqualizerPresets.FirstOrDefault(p => p.Bass == BassDb && p.Mid == MidDb
            && p.Treble == TrebleDb).Name;
        set
        {
            // Writing the name already in effect, or null, is ignored, so the picker reporting its
            // own selection adds no history step.
            if (value is null || value == EqualizerPresetName)
            {
                return;
            }
            Change(s => s.WithEqualizerPreset(value));
        }
    }

    /// <summary>
    /// Commit the gesture in progress, if there is one, so the next edit
    /// makes its own undo step.
    /// </summary>
    public void EndGesture() => _history?.EndGesture();

    /// <summary>From the fade handles under the waveform: one step, so a
    /// handle drag (a coalescing gesture) rounds off as a unit.</summary>
    public void SetFade(bool fadeIn, double seconds)
    {
        if (fadeIn)
        {
            FadeIn = seconds;
        }
        else
        {
            FadeOut = seconds;
        }
        EndGesture();
    }

    public void SetSelection(double? start, double? end)
    {
        SelectionStart = start;
        SelectionEnd = end;
    }

    /// <summary>From clicks on the waveform; clamped to the clip.</summary>
    public void Seek(double seconds)
    {
        Position = Math.Clamp(seconds, 0, Duration);
        // The player only moves when a preview matching the current edits is loaded. A stale
        // preview's times would not line up with the edited clock.
        if (_previewPath is not null && !_previewStale)
        {
            _playback.Position = Position;
        }
    }

    private (double Start, double End)? ListSelection()
    {
        // A selection under 5 ms counts as none. This stops a plain click, which sets two
        // near-equal ends, from acting as a range.
        if (SelectionStart is not { } a || SelectionEnd is not { } b || Math.Abs(b - a) < 0.005)
        {
            Status = "Select a range on the waveform first.";
            return null;
        }
        // The selection lives on the sped-up clock; the cut list is in
        // source seconds.
        var speed = Spec.Speed;
        // Selection times are multiplied by the speed to reach source seconds. At 2x, a selection
        // from 3 s to 5 s addresses source 6 s to 10 s.
        return (Math.Min(a, b) * speed, Math.Max(a, b) * speed);
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void DeleteSelection()
    {
        if (ListSelection() is not { } range)
        {
            return;
        }
        Change(s => s with { Cuts = s.Cuts.Delete(range.Start, range.End) });
        // The playhead goes to the selection's earlier end, where the deleted range used to begin.
        // SelectionStart and SelectionEnd are still set here because ListSelection returned a
        // range.
        Position = Math.Min(SelectionStart!.Value, SelectionEnd!.Value);
        SelectionEnd = SelectionStart = null;
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SilenceSelection()
    {
        if (ListSelection() is not { } range)
        {
            return;
        }
        Change(s => s with { Cuts = s.Cuts.Silence(range.Start, range.End) });
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SetSelectionVolume()
    {
        if (ListSelection() is not { } range)
        {
            return;
        }
        // The volume is clamped to between -40 and +20 dB. 0 dB means the range plays at its
        // recorded level.
        var db = Math.Clamp(SelectionGainDb, -40, 20);
        Change(s => s with { Cuts = s.Cuts.SetVolume(range.Start, range.End, db) });
        Status = Math.Abs(db) < 1e-9
            ? "The selection plays at its recorded volume again."
            : $"The selection plays {(db > 0 ? "louder" : "quieter")} ({db:+0.#;-0.#} dB).";
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SetSelectionSpeed()
    {
        if (ListSelection() is not { } range)
        {
            return;
        }
        // A non-finite or non-positive typed speed falls back to 1, then the value is clamped to
        // between 0.25x and 4x.
        var speed = Math.Clamp(double.IsFinite(SelectionSpeed) && SelectionSpeed > 0
            ? SelectionSpeed : 1, 0.25, 4);
        Change(s => s with { Cuts = s.Cuts.SetSpeed(range.Start, range.End, speed) });
        // The selection is on the edited clock and the change just moved
        // it: drop the now-wrong range rather than leave it floating.
        SelectionEnd = SelectionStart = null;
        Status = Math.Abs(speed - 1) < 1e-9
            ? "The selection plays at its recorded speed again."
            : $"The selection plays {(speed > 1 ? "faster" : "slower")} ({speed:0.##}x); the clip is now {Spec.ResultLength:0.0} s.";
    }

    /// <summary>
    /// Find every gap of silence longer than the chosen longest pause and
    /// shorten it to that longest pause (the shared <see cref="Pauses"/>
    /// rule). Runs FFmpeg's silence detection over the clip.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ShortenPausesAsync()
    {
        var scan = await ScanPausesAsync();
        if (scan is null)
        {
            return;
        }
        var longest = Pauses.ClampLongest(PauseLongest);
        var before = Spec.ResultLength;
        var (pauses, changes, _) = Pauses.Shorten(Spec.Cuts, scan, _sourceLength, longest);
        if (changes == 0)
        {
            Status = $"No pause longer than {longest:0.#} s was found in the kept sound."
                + (PauseLevel < Pauses.Levels.Count - 1 ? " If the room is noisy, pick a noisier Silence below." : string.Empty);
            return;
        }
        Change(s => s with { Cuts = pauses });
        SelectionEnd = SelectionStart = null;
        Status = $"{changes} pause{(changes == 1 ? " was" : "s were")} shortened to"
            + $" {longest:0.#} s; the clip is {before - Spec.ResultLength:0.0} s shorter."; 
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void CopySelection()
    {
        if (ListSelection() is not { } span)
        {
            return;
        }
        SetClipboard(Spec.Cuts.Extract(span.Start, span.End));
        Status = "Copied. Click where it should go, then Paste (Ctrl+V).";
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void CutSelection()
    {
        if (ListSelection() is not { } span)
        {
            return;
        }
        SetClipboard(Spec.Cuts.Extract(span.Start, span.End));
        DeleteSelection();
    }

    [RelayCommand(CanExecute = nameof(CanPaste))]
    private void Paste()
    {
        if (_clipboard.Count == 0)
        {
            return;
        }
        // The clipboard is in source seconds; the playhead and selection
        // are not, so the insert point and the selected length move with
        // the speed.
        var k = Spec.Speed;
        // The clipboard list is captured before Change, so the lambda inserts exactly the pieces
        // that were shown when Paste ran.
        var pieces = _clipboard;
        if (SelectionStart is { } from && SelectionEnd is { } to
            && Math.Abs(to - from) >= 0.005)
        {
            var first = Math.Min(from, to);
            var last = Math.Max(from, to);
            // Deleting the selected range and inserting the clipboard happen in one Change, so
            // they form one undo step.
            Change(s => s with
            {
                Cuts = s.Cuts.Delete(first * k, last * k)
                    .InsertPieces(first * k, pieces)
            });
            Position = first;
        }
        else
        {
            Change(s => s with { Cuts = s.Cuts.InsertPieces(Position * k, pieces) });
        }
        // Select what was inserted, on the new sped-up clock.
        var inserted = pieces.Sum(p => p.Length) / k;
        SetSelection(Position, Position + inserted);
    }

    private bool CanPaste => CanEdit && HasClipboard;

    private void SetClipboard(IReadOnlyList<EditPiece> pieces)
    {
        _clipboard = pieces;
        OnPropertyChanged(nameof(HasClipboard));
        PasteCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task InsertAudio()
    {
        var file = _dialogs?.ShowOpenFile(
            "Audio files|*.mp3;*.wav;*.m4a;*.aac;*.ogg;*.opus;*.flac;*.wma|All files|*.*",
            "Insert audio at the playhead");
        if (file is null)
        {
            return;
        }
        await InsertFileAsync(file);
    }

    /// <summary>
    /// Set by the window when recording is possible. Returns the file it
    /// recorded, or null when the author cancelled.
    /// </summary>
    public Func<string?>? Recorder
    {
        get => _recorder;
        set
        {
            _recorder = value;
            RecordCommand.NotifyCanExecuteChanged();
            OnPropertyChanged();
        }
    }

    private bool CanRecord => CanEdit && _recorder is not null;

    [RelayCommand(CanExecute = nameof(CanRecord))]
    private async Task RecordAsync()
    {
        if (_recorder is null)
        {
            return;
        }
        // Stop the clip so the new sound is heard from where it landed.
        if (_playback.IsPlaying)
        {
            _playback.Pause();
        }
        if (_recorder() is not { } file)
        {
            Status = "Recording cancelled.";
            return;
        }
        // This is read before inserting, because InsertFileAsync replaces the selection with the
        // inserted span. After that call the selection always exists, and the message has to say
        // what it used to be.
        var replacedSelection = HasSelectionRange;
        if (await InsertFileAsync(file, replaceSelection: true))
        {
            // After the insert the selection spans the new recording, so its length on the view
            // clock is what gets reported.
            Status = $"Recorded {(SelectionEnd - SelectionStart) ?? 0:0.0} s "
                + (replacedSelection ? "in place of the selection" : "at the playhead") + ".";
        }
    }

    private bool HasSelectionRange
    {
        get => SelectionStart is { } a && SelectionEnd is { } b && Math.Abs(b - a) >= 0.005;
    }

    /// <param name="replaceSelection">Drop a highlighted range, then put
    /// the file where it was — record over this take, or bring in a sound
    /// to stand in its place.</param>
    public async Task<bool> InsertFileAsync(string file, bool replaceSelection = false)
    {
        if (!CanEdit)
        {
            return false;
        }
        var info = await _services.Probe.ProbeAsync(file);
        if (info?.Audio is null || info.Duration is null || info.DurationSeconds < 0.001)
        {
            Status = $"FFmpeg could not read the sound of {Path.GetFileName(file)}.";
            return false;
        }
        var full = Path.GetFullPath(file);
        var length = info.DurationSeconds;
        if (!_importedPeaks.ContainsKey(full))
        {
            // Peaks are decoded once per full path, compared without regard to case. Inserting the
            // same file again reuses them, and Refresh passes them to EditedPeaks to draw the
            // inserted pieces.
            _importedPeaks[full] = (await _services.FineWaveform.GetPeaksAsync(
                full, (int)Math.Clamp(length * PeaksPerSecond, 200, MaxPeaks)) ?? Array.Empty<float>(), length);
        }
        var start = Position;
        if (replaceSelection && HasSelectionRange)
        {
            var from = Math.Min(SelectionStart!.Value, SelectionEnd!.Value);
            var to = Math.Max(SelectionStart.Value, SelectionEnd.Value);
            start = from;
            // Delete and insert are one undo step.
            Change(s => s with
            {
                Cuts = s.Cuts.Delete(from * s.Speed, to * s.Speed).InsertFile(from * s.Speed, full, length)
            });
            Position = start;
        }
        else
        {
            Change(s => s with { Cuts = s.Cuts.InsertFile(start * s.Speed, full, length) });
        }
        // Select what was inserted, on the sped-up clock the selection lives on.
        SetSelection(start, start + length / Spec.Speed);
        Status = $"Inserted {Path.GetFileName(file)} ({length:0.0} s) at the playhead.";
        return true;
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void InsertSilence()
    {
        Change(s => s with
        {
            Cuts = s.Cuts.InsertSilence(Position * s.Speed, Math.Clamp(InsertSeconds, 0.01, 600))
        });
    }

    /// <summary>
    /// Apply the clean-up settings as one undo step; Apply writes the file.
    /// </summary>
    [RelayCommand]
    private void CleanUp()
    {
        Change(s => s.WithCleanUp());
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void Split()
    {
        Change(s => s with { Cuts = s.Cuts.Split(Position * s.Speed) });
    }

    [RelayCommand]
    private void SelectAll()
    {
        SetSelection(0, Duration);
    }

    /// <summary>Set one end of the selection to the playhead, the other
    /// staying where it is (or the far end of the clip if there was
    /// none) — the way to mark a range a little at a time while
    /// listening.</summary>
    [RelayCommand]
    private void MarkIn()
    {
        SetSelection(Position, SelectionEnd is { } e && e > Position ? e : Duration);
    }

    [RelayCommand]
    private void MarkOut()
    {
        SetSelection(SelectionStart is { } s && s < Position ? s : 0, Position);
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        if (!_history.Undo())
        {
            return;
        }
        _previewStale = true;
        SelectionEnd = SelectionStart = null;
        Refresh();
    }

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        if (!_history.Redo())
        {
            return;
        }
        _previewStale = true;
        Refresh();
    }

    [RelayCommand]
    private void ZoomIn() => PixelsPerSecond = Math.Min(4000, PixelsPerSecond * 1.5);

    [RelayCommand]
    private void ZoomOut() => PixelsPerSecond = Math.Max(2, PixelsPerSecond / 1.5);

    /// <summary>Call once the scroll viewer knows its own width.</summary>
    public void FitZoom(double viewWidth)
    {
        if (viewWidth > 40 && Duration > 0)
        {
            PixelsPerSecond = Math.Clamp((viewWidth - 8) / Duration, 2, 4000);
        }
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task PlayPauseAsync()
    {
        if (_playback.IsPlaying)
        {
            _playback.Pause();
            return;
        }
        // The preview is rendered only when edits changed since the last one. Otherwise the
        // existing file is replayed.
        if (_previewStale && !await RenderPreviewAsync())
        {
            return;
        }
        // Within 50 ms of the end, Play starts again from the beginning instead of at the end.
        if (Position >= Duration - 0.05)
        {
            Position = 0;
        }
        _playback.Position = Position;
        _playback.Play();
    }

    private async Task<bool> RenderPreviewAsync()
    {
        if (_path is null || _info?.Audio is not { } audio || _tempDirectory is null)
        {
            return false;
        }
        IsBusy = true;
        Status = "Preparing the preview...";
        try
        {
            var spec = Spec;
            // Each preview gets a new file name, so the file the player still has open is never
            // overwritten. All of them are removed with the temp folder in Dispose.
            var output = Path.Combine(_tempDirectory, $"preview-{Guid.NewGuid():N}.wav");
            var args = AudioEditArgs.Build(_path, output, spec, audio.SampleRate, audio.Channels);
            await _services.Jobs.RunAsync("Audio preview",
                ctx => _services.Transcoder.RunGraphAsync(args, output, spec.ResultLength,
                    new Progress<double>(ctx.Report), ctx.Token));
            if (!await _playback.OpenAsync(output))
            {
                Status = "The preview could not be played.";
                return false;
            }
            _previewPath = output;
            _previewStale = false;
            Status = "Playing the edited result.";
            return true;
        }
        catch (OperationCanceledException)
        {
            Status = "Preview cancelled.";
            return false;
        }
        catch (Exception ex) when (ex is IOException or FfmpegNotAvailableException)
        {
            Status = ex.Message;
            return false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OnPlaybackMoved(object? sender, EventArgs e)
    {
        // Player positions are ignored while the preview is stale or paused, so a file that
        // predates the last edit cannot move the playhead.
        if (_previewStale || !_playback.IsPlaying)
        {
            return;
        }
        Position = _playback.Position;
    }

    private void OnPlaybackState(object? sender, EventArgs e) => IsPlaying = _playback.IsPlaying;

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ApplyAsync()
    {
        if (_path is null || _info?.Audio is not { } audio)
        {
            return;
        }
        var spec = Spec;
        // If the spec changes nothing, the file is not rewritten and no replace step is added.
        if (spec.IsNoOp(_sourceLength))
        {
            Status = "Nothing to apply yet.";
            return;
        }
        // Playback is paused before the file is replaced, so the player is no longer playing the
        // preview during the replace.
        _playback.Pause();
        IsBusy = true;
        Status = "Applying...";
        try
        {
            var extension = MediaFilePlanner.ChooseExtension(Path.GetExtension(_path), isVideo: false);
            // Cue points and captions are remapped only when the edit's times are exact. Silence
            // removal yields no map, so the change carries none.
            var change = spec.HasExactTimes
                ? new MediaFileChange(0, null, TimeMap: spec.TimeMap)
                : new MediaFileChange(0, null);
            await _applier.ReplaceAsync(
                _doc, Media, "Edit Audio", extension,
                output => AudioEditArgs.Build(_path, output, spec, audio.SampleRate, audio.Channels),
                spec.ResultLength,
                change);
            Status = spec.HasExactTimes
                ? "Applied. Undo restores the previous file."
                : "Applied. Cue points and captions were not moved because removing silence changes the times.";
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            Status = "Cancelled.";
        }
        catch (Exception ex) when (ex is IOException or FfmpegNotAvailableException or UnauthorizedAccessException)
        {
            Status = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void Dispose()
    {
        Playback.Dispose();
        // Handlers are detached before the player is disposed, so no late event reaches this view
        // model.
        _playback.PositionChanged -= OnPlaybackMoved;
        _playback.StateChanged -= OnPlaybackState;
        _playback.Dispose();
        if (_tempDirectory is not null)
        {
            try
            {
                Directory.Delete(_tempDirectory, recursive: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Temp cleanup only.
            }
        }
    }

    /// <summary>The last pause scan: the longest-pause setting and Silence
    /// level it ran with, and the silences it found.</summary>
    private (double SourceLength, int Level, IReadOnlyList<SilenceRange> Silences)? _pauseScan;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PlayPauseCommand), nameof(ApplyCommand), nameof(DeleteSelectionCommand),
        nameof(SilenceSelectionCommand), nameof(InsertSilenceCommand), nameof(SplitCommand),
        nameof(SetSelectionVolumeCommand), nameof(SetSelectionSpeedCommand), nameof(CopySelectionCommand), nameof(CutSelectionCommand),
        nameof(PasteCommand), nameof(InsertAudioCommand), nameof(RecordCommand),
        nameof(ShortenPausesCommand), nameof(ShowPausesCommand))]
    private bool _isAvailable;
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PlayPauseCommand), nameof(ApplyCommand))]
    private bool _isBusy;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private double _position;
    [ObservableProperty] private double _duration;
    [ObservableProperty] private double _pixelsPerSecond = 80;
    [ObservableProperty] private bool _isPlaying;
    [ObservableProperty] private double? _selectionStart;
    [ObservableProperty] private double? _selectionEnd;
    [ObservableProperty] private float[]? _displayPeaks;
    [ObservableProperty] private IReadOnlyList<double>? _boundaries;
    [ObservableProperty] private IReadOnlyList<(double Start, double End)>? _mutedRanges;
    [ObservableProperty] private IReadOnlyList<(double Start, double End, double GainDb)>? _volumeRanges;
    [ObservableProperty] private IReadOnlyList<(double Start, double End, double Speed)>? _speedRanges;
    [ObservableProperty] private double _selectionGainDb = -6;
    [ObservableProperty] private double _selectionSpeed = 2;
    /// <summary>The longest pause to keep, in seconds: any longer pause is
    /// shortened to this. 1 s.</summary>
    [ObservableProperty] private double _pauseLongest = 1;
    /// <summary>The Silence level by index into <see cref="PauseLevels"/>:
    /// which sound counts as silence for the pause tools.</summary>
    [ObservableProperty] private int _pauseLevel = 1;
    partial void OnPauseLongestChanged(double value)
    {
        var clamped = Pauses.ClampLongest(value);
        // An out-of-range value is replaced by its clamped value. That assignment runs this hook
        // again, and the clamped pass does the saving and marking.
        if (!clamped.Equals(value)) { PauseLongest = clamped; return; }
        RememberPauseSettings();
        RefreshMarks();
    }
    partial void OnPauseLevelChanged(int value)
    {
        // An out-of-range index is reset to 1 in the same way, and the saving and marking happen
        // on the re-entered call.
        if (value < 0 || value >= Pauses.Levels.Count) { PauseLevel = 1; return; }
        RememberPauseSettings();
        RefreshMarks();
    }
    [ObservableProperty] private double _insertSeconds = 1;
    [ObservableProperty] private double _gainDb;
    [ObservableProperty] private double _fadeIn;
    [ObservableProperty] private double _fadeOut;
    [ObservableProperty] private bool _normalize;

    partial void OnGainDbChanged(double value)
    {
        Change(s => s with { GainDb = Math.Clamp(value, -40, 40) }, nameof(GainDb));
    }

    partial void OnFadeInChanged(double value)
    {
        // Fades are clamped to the current result length, so a fade never runs past the clip.
        Change(s => s with { FadeIn = Math.Clamp(value, 0, s.ResultLength) }, nameof(FadeIn));
    }

    partial void OnFadeOutChanged(double value)
    {
        Change(s => s with { FadeOut = Math.Clamp(value, 0, s.ResultLength) }, nameof(FadeOut));
    }

    partial void OnNormalizeChanged(bool value)
    {
        Change(s => s with { Normalize = value });
    }
    [ObservableProperty] private bool _noiseReduction;
    [ObservableProperty] private double _bassDb;
    [ObservableProperty] private double _midDb;
    [ObservableProperty] private double _trebleDb;
    partial void OnNoiseReductionChanged(bool value)
    {
        Change(s => s with { NoiseReduction = value });
    }
    partial void OnBassDbChanged(double value)
        => Change(s => s with { BassDb = Math.Clamp(value, -12, 12) }, nameof(BassDb));
    partial void OnMidDbChanged(double value)
        => Change(s => s with { MidDb = Math.Clamp(value, -12, 12) }, nameof(MidDb));
    partial void OnTrebleDbChanged(double value)
        => Change(s => s with { TrebleDb = Math.Clamp(value, -12, 12) }, nameof(TrebleDb));
    [ObservableProperty] private double _deEssPercent;
    [ObservableProperty] private double _evenOutPercent;
    partial void OnDeEssPercentChanged(double value)
        => Change(s => s with { DeEss = Math.Clamp(value, 0, 100) / 100 }, nameof(DeEssPercent));
    partial void OnEvenOutPercentChanged(double value)
        => Change(s => s with { EvenOut = Math.Clamp(value, 0, 100) / 100 }, nameof(EvenOutPercent));
    [ObservableProperty] private double _noiseReductionDb = 12;
    partial void OnNoiseReductionDbChanged(double value)
    {
        Change(s => s with { NoiseReductionDb = Math.Clamp(value, 6, 40) }, nameof(NoiseReductionDb));
    }
    [ObservableProperty] private bool _removeSilence;
    [ObservableProperty] private double _silenceThresholdDb = -45;
    [ObservableProperty] private double _silenceMinSeconds = 0.6;
    [ObservableProperty] private double _speed = 1;
    [ObservableProperty] private bool _changePitch;
    partial void OnRemoveSilenceChanged(bool value)
    {
        Change(s => s with { RemoveSilence = value });
    }

    partial void OnSilenceThresholdDbChanged(double value)
    {
        Change(s => s with { SilenceThresholdDb = Math.Clamp(value, -80, -10) }, nameof(SilenceThresholdDb));
    }

    partial void OnSilenceMinSecondsChanged(double value)
    {
        Change(s => s with { SilenceMinSeconds = Math.Clamp(value, 0.1, 10) }, nameof(SilenceMinSeconds));
    }
    partial void OnSpeedChanged(double value)
    {
        // SyncProperties sets Speed on undo and refresh. Skipping here keeps that from clearing
        // the selection, and Change would ignore the edit anyway.
        if (_syncing)
        {
            return;
        }
        // The marked region is a range on the rate before this, which
        // no longer contains what it used to; keep it and it would
        // address the wrong seconds.
        SelectionEnd = SelectionStart = null;
        Change(s => s with { Speed = Math.Clamp(value, 0.25, 4) }, nameof(Speed));
    }
    partial void OnChangePitchChanged(bool value)
    {
        Change(s => s with { ChangePitch = value });
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(FoundLabel))]
    private bool _showingPauses;

    [ObservableProperty] private IReadOnlyList<(double Start, double End)> _foundRanges = Array.Empty<(double, double)>();
    private readonly HashSet<long> _keptPauses = new();

    /// <summary>The clipboard holds source seconds: the view sits on
    /// the sped-up clock, so pasting through the raw ranges would land
    /// its pieces at the wrong place.</summary>
    private IReadOnlyList<EditPiece> _clipboard = Array.Empty<EditPiece>();

    /// <summary>
    /// Peaks of inserted files, by full path, so the edited waveform can
    /// draw them without decoding them again.
    /// </summary>
    private readonly Dictionary<string, (float[] Peaks, double Length)> _importedPeaks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A kept pause's key: its start, to the millisecond.</summary>
    private static long KeepKey(double start)
        => (long)Math.Round(start * 1000);

    /// <summary>The found pauses that were not kept.</summary>
    private IReadOnlyList<SilenceRange> PausesToCut(IReadOnlyList<SilenceRange> found)
    {
        var cuts = new List<SilenceRange>();
        // Pauses whose start key was kept are dropped. An empty scan gives an empty list.
        cuts.AddRange(found.Where(s => !_keptPauses.Contains(KeepKey(s.Start))));
        return cuts;
    }

    /// <summary>The label over the timeline while the set is shown.</summary>
    public string? FoundLabel => ShowingPauses ? "Pause" : null;

    public bool IsMarkedAt(double time) =>
        FoundRanges.Any(r => time >= r.Start && time <= r.End);

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ShowPausesAsync()
    {
        var scan = await ScanPausesAsync();
        if (scan is null)
        {
            return;
        }
        _keptPauses.Clear();
        ShowingPauses = true;
        RefreshMarks();
        var total = FoundRanges.Sum(r => r.End - r.Start);
        Status = FoundRanges.Count == 0
            ? $"No pause longer than {Pauses.ClampLongest(PauseLongest):0.#} s was found in the kept sound."
            : $"{FoundRanges.Count} pause{(FoundRanges.Count == 1 ? " is" : "s are")} marked in purple on the waveform: Shorten pauses cuts {total:0.0} s. Right-click one to keep it.";
    }

    [RelayCommand]
    private void HideMarks()
    {
        ShowingPauses = false;
        _keptPauses.Clear();
        RefreshMarks();
    }



    /// <summary>
    /// Keep the marked pause under the pointer: Show pauses's right
    /// click. The host translates a pixel to seconds; only a pause
    /// still marked there answers, so a stray click keeps nothing.
    /// </summary>
    public bool KeepMarkAt(double time)
    {
        if (!IsMarkedAt(time) || _pauseScan is not { } scan)
        {
            return false;
        }
        // A zero or negative speed falls back to 1, so the division below never divides by zero.
        var speed = Spec.Speed > 0 ? Spec.Speed : 1;
        foreach (var silence in PausesToCut(scan.Silences))
        {
            // Each silence is mapped on its own so the click can be matched to the one pause under
            // it. Only the first match is kept, then the loop stops.
            if (Pauses.MarkedOnTimeLine(Spec.Cuts, new[] { silence }, _sourceLength, scan.SourceLength)
                .Any(r => time >= r.Start / speed && time <= r.End / speed))
            {
                // The key is the pause's source start rounded to the millisecond. For example, a
                // start of 12.3456 s keys as 12346. A later scan with the same settings still
                // matches the same pause.
                _keptPauses.Add(KeepKey(silence.Start));
                break;
            }
        }
        RefreshMarks();
        Status = $"This pause stays as it is; {FoundRanges.Count} pause"
            + $"{(FoundRanges.Count == 1 ? " is" : "s are")} still marked.";
        return true;
    }

    /// <summary>
    /// The sound's silences, by the longest pause and the Silence level,
    /// read once per setting: a scan runs FFmpeg's filter over the whole clip.
    /// </summary>
    private async Task<IReadOnlyList<SilenceRange>?> ScanPausesAsync()
    {
        if (_path is null)
        {
            return null;
        }
        var longest = Pauses.ClampLongest(PauseLongest);
        // A scan is keyed by the clamped longest pause and the level alone. Cut edits don't
        // invalidate it, because the silences are in source seconds and are mapped through the
        // current cut list each time they are used.
        if (_pauseScan is {} scan2 && scan2.SourceLength.Equals(longest) && scan2.Level == PauseLevel)
        {
            // The cached path still filters out the kept pauses. A repeat Shorten pauses therefore
            // leaves alone what the author right-clicked to keep.
            return PausesToCut(scan2.Silences);
        }
        _playback.Pause();
        IsBusy = true;
        Status = "Looking for pauses...";
        try
        {
            var run = await _services.Runner.RunAsync(
                Pauses.DetectArgs(_path, longest, Pauses.LevelDb(PauseLevel)),
                new FfmpegRunOptions { Timeout = TimeSpan.FromMinutes(10), StderrCap = 4 << 20 });
            if (!run.Success)
            {
                Status = "FFmpeg could not read the sound to find pauses.";
                return null;
            }
            var silences = SpeechRegions.ParseSilences(run.Stderr);
            // The first slot holds the clamped longest-pause setting, not a length in seconds of
            // the clip; ScanPausesAsync and RefreshMarks compare it with
            // Pauses.ClampLongest(PauseLongest), so the cached scan is reused only while both the
            // setting and the level match.
            _pauseScan = (SourceLength: longest, Level: PauseLevel, Silences: silences);
            // A fresh scan drops the kept pauses, since their keys name starts from the previous
            // scan's silences.
            _keptPauses.Clear();
            return silences;
        }
        catch (OperationCanceledException)
        {
            Status = "Cancelled.";
            return null;
        }
        catch (Exception ex) when (ex is FfmpegNotAvailableException or IOException)
        {
            Status = ex.Message;
            return null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Re-derive what's marked from the last scan and the current cut
    /// list; hide the marks when the scan no longer matches the settings.
    /// </summary>
    private void RefreshMarks()
    {
        IReadOnlyList<(double Start, double End)> found = Array.Empty<(double Start, double End)>();
        if (ShowingPauses && _pauseScan is { } scan
            && scan.SourceLength.Equals(Pauses.ClampLongest(PauseLongest))
            && scan.Level == PauseLevel)
        {
            var speed = Spec.Speed > 0 ? Spec.Speed : 1;
            // MarkedOnTimeLine works in source seconds and takes the cut list. The division by
            // speed moves each range onto the sped-up clock the waveform draws, the same way
            // Refresh maps boundaries.
            found = Pauses.MarkedOnTimeLine(Spec.Cuts, PausesToCut(scan.Silences), _sourceLength, scan.SourceLength)
                .Select(r => (r.Start / speed, r.End / speed)).ToList();
        }
        else if (ShowingPauses)
        {
            // Changing the longest pause or the level makes the shown marks belong to a scan that
            // no longer applies. The marks are hidden rather than left showing ranges for other
            // settings.
            ShowingPauses = false;
        }
        // The ranges are only assigned when they differ, so an unchanged set raises no change
        // notification and causes no redraw on every edit.
        if (!found.SequenceEqual(FoundRanges))
        {
            FoundRanges = found;
        }
    }

}
