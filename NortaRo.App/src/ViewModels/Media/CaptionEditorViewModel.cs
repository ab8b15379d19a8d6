/*
 * Edits the captions and transcript of one media object in a window of its own, working on a
 * CaptionDraft built from the media and an optional slide. Cue and track edits go through
 * CaptionEditor objects built over the draft's undo stack, and Save hands the draft to the
 * document's undo stack. Playback events keep Position and the preview text current. Changes on
 * the draft's undo stack trigger revalidation, a preview refresh and command-state updates.
 * InitializeAsync must be awaited after construction to open the media, set Duration and load the
 * waveform. Dispose removes the event handlers and disposes the playback.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

public sealed partial class CaptionEditorViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Number of peak values requested from the waveform provider in InitializeAsync.
    /// </summary>
    public const int WaveformBuckets = 4000;
    public const double StepSeconds = 0.1;
    public const double BigStepSeconds = 1d;
    /// <summary>
    /// Distance moved by JumpBack and JumpForward.
    /// </summary>
    public const double JumpSeconds = 5d;
    /// <summary>
    /// Upper bound used by ZoomBy; the lower bound there is 1.
    /// </summary>
    public const double MaxZoom = 40d;
    /// <summary>
    /// Passed to TimelineScale as the floor when computing PixelsPerSecond.
    /// </summary>
    public const double MinPixelsPerSecond = 8d;
    /// <summary>
    /// Fallback when the project has no language, when the UI culture name is empty (the invariant
    /// culture), and in the suggested export file name.
    /// </summary>
    public const string DefaultLanguage = "en";
    /// <summary>
    /// Added after the last cue's end when no duration is known: a last cue ending at 42 s gives 47
    /// s.
    /// </summary>
    private const double DefaultTailSeconds = 5d;
    private const string CannotPlayText = "This file cannot be played here, but you can still time and type captions on the waveform.";
    /// <summary>
    /// Pairs of description and pattern in the form the open-file dialog takes; the first entry
    /// matches all four formats at once.
    /// </summary>
    private const string CaptionFilter = "Caption files (*.vtt;*.srt;*.sbv;*.sub)|*.vtt;*.srt;*.sbv;*.sub|WebVTT (*.vtt)|*.vtt|SubRip (*.srt)|*.srt|YouTube SBV (*.sbv)|*.sbv|SubViewer (*.sub)|*.sub";
    private const string ExportFilter = "WebVTT (*.vtt)|*.vtt|SubRip (*.srt)|*.srt|YouTube SBV (*.sbv)|*.sbv|SubViewer (*.sub)|*.sub";

    public const string CaptionHelpText = "Insert Caption (Enter) adds a caption at the playhead. Click a caption block and type its text; drag it to move it and drag its edges to resize it (it snaps to neighbours and the playhead).\nTab moves to the next caption. Ctrl+Enter splits the caption at the playhead. Space plays and pauses. Ctrl+Z and Ctrl+Y undo and redo inside this window.\n\nAuto-detect speech finds the spoken parts from loudness (no speech recognition) and adds an empty caption for each, so you only type the text.\n\nThe Transcript tab shows the text of all captions. Click a line to jump there; Build transcript from captions and Sync captions from transcript copy the text in either direction. Save applies everything as one undo step.";

    private readonly ProjectDocument _doc;
    private readonly IMediaPlayback _playback;
    private readonly IWaveformProvider _waveform;
    private readonly ISpeechDetector? _detector;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Null when MediaSource cannot resolve a file. CanPlay and CanDetect then read false, and
    /// InitializeAsync stops early.
    /// </summary>
    private readonly string? _mediaPath;
    /// <summary>
    /// The cue whose PropertyChanged is subscribed, kept so the handler can be removed when the
    /// selection changes or on Dispose.
    /// </summary>
    private CaptionCue? _watchedCue;
    /// <summary>
    /// Cancels the running speech detection; a new source is made for each preview run, and the
    /// source is cancelled on discard and on Dispose.
    /// </summary>
    private CancellationTokenSource? _detectCts;

    /// <summary>
    /// Changing the track clears the cue and transcript selection and revalidates, through
    /// OnSelectedTrackChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Cues), nameof(HasTrack))]
    private CaptionTrack? _selectedTrack;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCue), nameof(SelectedStart), nameof(SelectedEnd))]
    private CaptionCue? _selectedCue;

    [ObservableProperty]
    private double _position;

    /// <summary>
    /// Seconds; 0 means unknown. In that case the validator gets null and Seek only clamps at 0.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PixelsPerSecond))]
    private double _duration;

    [ObservableProperty]
    private bool _isPlaying;

    /// <summary>
    /// Null until InitializeAsync has loaded the waveform.
    /// </summary>
    [ObservableProperty]
    private float[]? _peaks;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PixelsPerSecond))]
    private double _viewportWidth;

    /// <summary>
    /// Assigned straight to the field in the constructor so that OnTranscriptTextChanged does not
    /// run and write into the draft during construction.
    /// </summary>
    [ObservableProperty]
    private string _transcriptText;

    /// <summary>
    /// Chooses whether the transcript text box edits the slide transcript or the media transcript.
    /// </summary>
    [ObservableProperty]
    private bool _isSlideTranscript;

    /// <summary>
    /// Setting a cue here selects it and seeks to its start; null is ignored.
    /// </summary>
    [ObservableProperty]
    private CaptionCue? _transcriptSelection;

    [ObservableProperty]
    private bool _isDetectPanelOpen;

    [ObservableProperty]
    private bool _isDetecting;

    [ObservableProperty]
    private IReadOnlyList<SpeechRegion>? _detectedRegions;

    public ObservableCollection<CaptionIssue> Issues { get; } = new();

    [ObservableProperty]
    private string _previewText = string.Empty;

    [ObservableProperty]
    private string _status = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PixelsPerSecond))]
    private double _zoom = 1d;

    /// <summary>
    /// These four settings are read into a fresh SpeechDetectOptions every time DetectOptions is
    /// read.
    /// </summary>
    [ObservableProperty]
    private double _thresholdDb = -35d;

    [ObservableProperty]
    private double _minSilenceSeconds = 0.5;

    [ObservableProperty]
    private double _minCaptionSeconds = 0.4;

    [ObservableProperty]
    private double _maxCaptionSeconds = 6d;

    [ObservableProperty]
    private string _detectStatus = string.Empty;

    public CaptionEditorViewModel(ProjectDocument doc, MediaObject media, IMediaPlayback playback, IWaveformProvider waveform, IDialogService dialogs, ISpeechDetector? detector = null, Slide? slide = null)
    {
        _doc = doc;
        Media = media;
        _playback = playback;
        _waveform = waveform;
        _dialogs = dialogs;
        _detector = detector;
        // Resolves before the draft is built; the result decides whether playback and detection
        // can work at all.
        _mediaPath = MediaSource.ResolvePath(doc.Project, doc.Assets, media);
        Draft = CaptionDraft.From(media, slide);
        // Ensures there is one track to select. It is added directly to the collection rather than
        // through an undo command.
        if (Draft.Tracks.Count == 0)
        {
            Draft.Tracks.Add(new CaptionTrack
            {
                Language = doc.Project.Language ?? DefaultLanguage,
                Label = LanguageLabel(doc.Project.Language ?? DefaultLanguage),
            });
        }
        // Called after the default track is added so the window starts with IsChanged, which reads
        // Draft.Undo.IsDirty, in its saved state.
        Draft.Undo.MarkSaved();
        // Each of these four subscriptions is undone in Dispose.
        _playback.PositionChanged += OnPlaybackMoved;
        _playback.StateChanged += OnPlaybackState;
        Draft.Undo.Changed += OnDraftChanged;
        Draft.TranscriptChanged += OnDraftTranscriptChanged;
        // Set after the subscriptions so OnSelectedTrackChanged can revalidate and build the
        // preview against the draft.
        SelectedTrack = Draft.Tracks.FirstOrDefault();
        _transcriptText = Draft.Transcript ?? string.Empty;
    }

    public MediaObject Media { get; }

    public CaptionDraft Draft { get; }

    public ObservableCollection<CaptionTrack> Tracks => Draft.Tracks;

    public bool IsVideo => Media is VideoObject;

    public bool CanPlay => _mediaPath is not null;

    public bool IsChanged => Draft.Undo.IsDirty;

    public bool HasSlide => Draft.HasSlide;

    public ObservableCollection<CaptionCue>? Cues => SelectedTrack?.Cues;

    public bool HasTrack => SelectedTrack is not null;

    public bool HasCue => SelectedCue is not null;

    /// <summary>
    /// Re-read by bindings whenever ViewportWidth, Duration or Zoom changes, through
    /// NotifyPropertyChangedFor.
    /// </summary>
    public double PixelsPerSecond => TimelineScale.PixelsPerSecond(ViewportWidth, Duration, Zoom, MinPixelsPerSecond);

    /// <summary>
    /// Reads 0 with no cue selected. Writes go through Retime, so the stored start may be snapped
    /// and can differ from the typed value.
    /// </summary>
    public double SelectedStart
    {
        get => SelectedCue?.Start ?? 0d;
        set
        {
            if (SelectedCue is { } cue) Retime(cue, value, cue.End, true);
        }
    }

    public double SelectedEnd
    {
        get => SelectedCue?.End ?? 0d;
        set
        {
            if (SelectedCue is { } cue) Retime(cue, cue.Start, value, false);
        }
    }

    /// <summary>
    /// A new CaptionEditor is built on each read, over the draft's undo stack and the current
    /// track. Each method takes it once into a local.
    /// </summary>
    private CaptionEditor? Editor => SelectedTrack is not null ? new CaptionEditor(Draft.Undo, SelectedTrack) : null;

    /// <summary>
    /// Sets Duration before revalidating, because the validator checks cues against it.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (_mediaPath is null)
        {
            Status = "Captions can be edited for embedded files only; add the file to the project first.";
            return;
        }
        // When the player cannot open the file, the duration falls back to KnownDuration and the
        // waveform is still loaded, so captions can be timed without playback.
        if (!await _playback.OpenAsync(_mediaPath))
        {
            Status = CannotPlayText;
            Duration = KnownDuration();
        }
        else
        {
            // A player that reports no duration gets the same fallback.
            Duration = _playback.Duration > 0d ? _playback.Duration : KnownDuration();
        }
        // Not cancellable; the result replaces Peaks once the provider returns.
        Peaks = await _waveform.GetPeaksAsync(_mediaPath, WaveformBuckets, CancellationToken.None);
        Revalidate();
    }

    /// <summary>
    /// Uses the asset's duration when it is positive. Otherwise it takes the latest cue end across
    /// all tracks plus the tail; with no cues at all that gives 0 + 5 = 5 s.
    /// </summary>
    private double KnownDuration()
    {
        if (Media.AssetId is { } assetId && _doc.Project.FindAsset(assetId) is { DurationSeconds: > 0d } asset)
            return asset.DurationSeconds;
        return Draft.Tracks.SelectMany(t => t.Cues).Select(c => c.End).DefaultIfEmpty(0d).Max() + DefaultTailSeconds;
    }

    private string ActiveTranscript => (IsSlideTranscript ? Draft.SlideTranscript : Draft.Transcript) ?? string.Empty;

    /// <summary>
    /// Any property change on the selected cue, such as a drag or an undo of a retime, re-raises
    /// both timing properties so bound fields follow.
    /// </summary>
    private void OnCueChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(SelectedStart));
        OnPropertyChanged(nameof(SelectedEnd));
    }

    /// <summary>
    /// Runs after each change on the draft's undo stack. An undo can remove the selected cue from
    /// its track, so the selection is cleared before validation and the preview use the cues.
    /// </summary>
    private void OnDraftChanged(object? sender, UndoChangedEventArgs e)
    {
        if (SelectedCue is not null && SelectedTrack is not null && !SelectedTrack.Cues.Contains(SelectedCue))
            SelectedCue = null;
        Revalidate();
        UpdatePreview();
        OnPropertyChanged(nameof(IsChanged));
        NotifyCommands();
    }

    /// <summary>
    /// Covers undo and redo of transcript edits. OnTranscriptTextChanged then finds the text equal
    /// to the draft and writes nothing back.
    /// </summary>
    private void OnDraftTranscriptChanged(object? sender, EventArgs e)
    {
        TranscriptText = ActiveTranscript;
    }

    private void OnPlaybackMoved(object? sender, EventArgs e)
    {
        Position = _playback.Position;
        UpdatePreview();
    }

    private void OnPlaybackState(object? sender, EventArgs e)
    {
        IsPlaying = _playback.IsPlaying;
        // Only a positive player duration replaces the current one.
        if (_playback.Duration > 0d) Duration = _playback.Duration;
    }

    /// <summary>
    /// Joins, with line breaks, every cue active at the playhead. A cue with a speaker shows as
    /// "Host: Hello"; one without shows only its text.
    /// </summary>
    private void UpdatePreview()
    {
        if (SelectedTrack is null)
        {
            PreviewText = string.Empty;
            return;
        }
        var active = CaptionTimeline.ActiveAt(SelectedTrack.Cues.Select(CaptionEditor.Data), Position);
        PreviewText = string.Join('\n', active.Select(c =>
            c.Speaker is { Length: > 0 } speaker ? speaker + ": " + c.Text : c.Text));
    }

    /// <summary>
    /// The issue list is rebuilt from scratch; with no track it stays empty.
    /// </summary>
    private void Revalidate()
    {
        Issues.Clear();
        if (SelectedTrack is null) return;
        foreach (var issue in CaptionValidator.Validate(SelectedTrack.Cues, Duration > 0d ? Duration : null))
            Issues.Add(issue);
    }

    /// <summary>
    /// These CanExecute results depend on selection, undo and detection state that the toolkit does
    /// not watch, so they are refreshed by hand.
    /// </summary>
    private void NotifyCommands()
    {
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        SaveCommand.NotifyCanExecuteChanged();
        DeleteCueCommand.NotifyCanExecuteChanged();
        SplitAtPlayheadCommand.NotifyCanExecuteChanged();
        MergeWithNextCommand.NotifyCanExecuteChanged();
        DeleteAllCommand.NotifyCanExecuteChanged();
        DetectSpeechCommand.NotifyCanExecuteChanged();
        ApplyDetectionCommand.NotifyCanExecuteChanged();
        ImportCommand.NotifyCanExecuteChanged();
        ExportCommand.NotifyCanExecuteChanged();
        BuildTranscriptCommand.NotifyCanExecuteChanged();
        SyncCaptionsCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void PlayPause()
    {
        if (!CanPlay) return;
        if (_playback.IsPlaying) _playback.Pause();
        else _playback.Play();
    }

    /// <summary>
    /// With a known Duration the value is clamped to [0, Duration]. With Duration 0 the upper bound
    /// becomes max(0, seconds), so only negatives are clamped: -3 gives 0 and 12 stays 12. Position
    /// is then read back from the player.
    /// </summary>
    public void Seek(double seconds)
    {
        _playback.Position = Math.Clamp(seconds, 0d, Duration > 0d ? Duration : Math.Max(0d, seconds));
        Position = _playback.Position;
        UpdatePreview();
    }

    public void Step(double seconds) => Seek(Position + seconds);

    [RelayCommand]
    private void JumpBack() => Step(-JumpSeconds);

    [RelayCommand]
    private void JumpForward() => Step(JumpSeconds);

    /// <summary>
    /// Added through an undo command so it can be undone, and then selected.
    /// </summary>
    public CaptionTrack AddTrack(string language, string label)
    {
        var track = new CaptionTrack { Language = language, Label = label };
        Draft.Undo.Execute(new InsertItemCommand<CaptionTrack>(Draft.Tracks, track, -1, "Add Caption Language"));
        SelectedTrack = track;
        return track;
    }

    [RelayCommand]
    private void AddLanguage()
    {
        // The invariant UI culture has an empty name, so "en" is suggested instead.
        var suggestion = CultureInfo.CurrentUICulture.Name.Length > 0 ? CultureInfo.CurrentUICulture.Name : DefaultLanguage;
        var code = _dialogs.Prompt("Language code for the new captions (for example en, fr, pt-BR):", suggestion, "Add Language");
        // A cancelled or blank prompt adds nothing.
        if (string.IsNullOrWhiteSpace(code)) return;
        AddTrack(code.Trim(), LanguageLabel(code.Trim()));
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void EditLanguage()
    {
        if (SelectedTrack is not { } track) return;
        var label = _dialogs.Prompt("Name shown in the player's language menu:", track.Label, "Language Name");
        // Null means the prompt was cancelled; an empty name is accepted. The language code is
        // kept as it is.
        if (label is not null) SetTrackInfo(track.Language, label);
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void RemoveTrack()
    {
        if (SelectedTrack is not { } track) return;
        Draft.Undo.Execute(new RemoveItemCommand<CaptionTrack>(Draft.Tracks, track, "Delete Caption Language"));
        // Falls back to the first remaining track, or null when none is left.
        SelectedTrack = Draft.Tracks.FirstOrDefault();
    }

    /// <summary>
    /// Both properties change in one ExecuteAll call, so a single undo reverts language and label
    /// together.
    /// </summary>
    public void SetTrackInfo(string language, string label)
    {
        if (SelectedTrack is not { } track) return;
        IEnumerable<IModelCommand> commands =
        [
            SetPropertyCommand.Create(track, nameof(CaptionTrack.Language), language, null),
            SetPropertyCommand.Create(track, nameof(CaptionTrack.Label), label, null),
        ];
        Draft.Undo.ExecuteAll("Edit Caption Language", commands);
    }

    /// <summary>
    /// Gives the culture's native name, such as "français" for "fr", and returns the code unchanged
    /// when .NET does not know the culture.
    /// </summary>
    private static string LanguageLabel(string code)
    {
        try
        {
            return CultureInfo.GetCultureInfo(code).NativeName;
        }
        catch (CultureNotFoundException)
        {
            return code;
        }
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void InsertCaption()
    {
        if (Editor is not { } editor) return;
        // AddCue returns null when the playhead has no free room, and the message below is shown
        // instead.
        var cue = editor.AddCue(Position, "");
        if (cue is not null) SelectedCue = cue;
        else Status = "There is no room for a caption at the playhead.";
    }

    [RelayCommand(CanExecute = nameof(HasCue))]
    private void DeleteCue()
    {
        if (SelectedCue is not { } cue || Editor is not { } editor) return;
        editor.Delete(cue);
        SelectedCue = null;
    }

    [RelayCommand(CanExecute = nameof(HasCue))]
    private void SplitAtPlayhead()
    {
        if (SelectedCue is not { } cue || Editor is not { } editor) return;
        // Split returns null when the playhead is outside the cue or too close to an edge.
        var second = editor.Split(cue, Position);
        if (second is not null) SelectedCue = second;
        else Status = "Put the playhead inside the caption, away from its edges, to split it.";
    }

    [RelayCommand(CanExecute = nameof(HasCue))]
    private void MergeWithNext()
    {
        if (SelectedCue is not { } cue || Editor is not { } editor) return;
        if (!editor.MergeWithNext(cue))
            Status = "This is the last caption; there is nothing to merge with.";
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void DeleteAll()
    {
        // An empty track needs no confirmation and nothing is replaced.
        if (Editor is not { } editor || SelectedTrack is not { Cues.Count: > 0 }) return;
        if (!_dialogs.AskYesNo("Delete all captions of this language? You can undo this.", "Delete All Captions")) return;
        editor.ReplaceAll(Array.Empty<CaptionCueData>());
        SelectedCue = null;
    }

    /// <summary>
    /// With nothing selected, or a selected cue not in the track, IndexOf yields -1 and the first
    /// cue is chosen. The index is clamped, so at the last of three cues (index 2) Min(3, 2) keeps
    /// the last one. The playhead is then moved to the chosen cue's start.
    /// </summary>
    public CaptionCue? SelectNextCue()
    {
        if (SelectedTrack is not { } track || track.Cues.Count == 0) return null;
        var index = SelectedCue is null ? -1 : track.Cues.IndexOf(SelectedCue);
        var next = track.Cues[Math.Min(index + 1, track.Cues.Count - 1)];
        SelectedCue = next;
        Seek(next.Start);
        return next;
    }

    public void SetCueText(CaptionCue cue, string text) => Editor?.SetText(cue, text);

    public void RetimeCue(CaptionCue cue, double start, double end) => Editor?.SetTiming(cue, start, end, "Retime Caption");

    /// <summary>
    /// Finds the free gap around the cue from the other cues' spans and the duration, then snaps
    /// only the edited edge within that gap while the other edge stays fixed.
    /// </summary>
    private void Retime(CaptionCue cue, double start, double end, bool startChanged)
    {
        if (Editor is not { } editor) return;
        var (low, high) = CaptionSnap.Gap(
            SelectedTrack!.Cues.Where(c => !ReferenceEquals(c, cue)).Select(c => (c.Start, c.End)),
            cue.Start, cue.End, Duration);
        var targets = new List<double>();
        double newStart, newEnd;
        if (startChanged)
        {
            newStart = CaptionSnap.Edge(start, true, cue.End, targets, 0d, low, high);
            newEnd = cue.End;
        }
        else
        {
            newStart = cue.Start;
            newEnd = CaptionSnap.Edge(end, false, cue.Start, targets, 0d, low, high);
        }
        editor.SetTiming(cue, newStart, newEnd, "Retime Caption");
        // Raised again because the stored value may differ from what was typed after snapping and
        // the gap limit.
        OnPropertyChanged(nameof(SelectedStart));
        OnPropertyChanged(nameof(SelectedEnd));
    }

    public void ZoomBy(double factor)
    {
        // Zoom 30 times 2 would be 60 and becomes 40; a result under 1 becomes 1.
        Zoom = Math.Clamp(Zoom * factor, 1d, MaxZoom);
    }

    [RelayCommand]
    private void LearnMore() => _dialogs.ShowMessage(CaptionHelpText, "Captions and Transcript");

    /// <summary>
    /// Works on the draft's stack only; the document's undo history is untouched until Save.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo() => Draft.Undo.Undo();

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo() => Draft.Undo.Redo();

    private bool CanUndo() => Draft.Undo.CanUndo;

    private bool CanRedo() => Draft.Undo.CanRedo;

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private async Task ImportAsync()
    {
        if (Editor is not { } editor) return;
        var path = _dialogs.ShowOpenFile(CaptionFilter, "Import Captions");
        if (path is null) return;
        // Confirmation is asked only when the track already has cues.
        if (SelectedTrack is { Cues.Count: > 0 }
            && !_dialogs.AskYesNo("Replace the existing captions of this language with the file's captions? You can undo this.", "Import Captions"))
            return;
        try
        {
            var result = await CaptionFormats.ImportAsync(path, CancellationToken.None);
            // A file with no cues leaves the track as it was and shows the warnings in the status.
            if (result.Cues.Count == 0)
            {
                Status = "No captions were found in that file. " + string.Join(" ", result.Warnings);
                return;
            }
            editor.ReplaceAll(result.Cues);
            Status = $"Imported {result.Cues.Count} captions" + (result.Warnings.Count > 0 ? $" ({result.Warnings.Count} warnings)." : ".");
            if (result.Warnings.Count > 0)
            {
                // At most 12 warnings are listed: with 15 the dialog shows 12 lines and then "...
                // and 3 more".
                _dialogs.ShowMessage(
                    "Some parts of the file were skipped:\n\n" + string.Join("\n", result.Warnings.Take(12))
                    + (result.Warnings.Count > 12 ? $"\n... and {result.Warnings.Count - 12} more" : ""),
                    "Import Captions");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Status = "Could not read the file: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private async Task ExportAsync()
    {
        if (Editor is not { } editor) return;
        // Suggests "<media name>.<language>.vtt", using "en" when there is no track.
        var path = _dialogs.ShowSaveFile(ExportFilter, Media.Name + "." + (SelectedTrack?.Language ?? DefaultLanguage) + ".vtt", "Export Captions");
        if (path is null) return;
        try
        {
            // Exports a snapshot of the current track's cues.
            await CaptionFormats.ExportAsync(path, editor.Snapshot(), CancellationToken.None);
            Status = "Exported " + Path.GetFileName(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Status = "Could not write the file: " + ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void BuildTranscript()
    {
        if (SelectedTrack is not { } track) return;
        var text = TranscriptSync.Build(track.Cues);
        // Writes into whichever transcript is shown; the draft's TranscriptChanged event then
        // refreshes the text box.
        if (IsSlideTranscript) Draft.SetSlideTranscript(text, "Build Transcript from Captions");
        else Draft.SetTranscript(text, "Build Transcript from Captions");
        Status = "Transcript built from the captions.";
    }

    [RelayCommand(CanExecute = nameof(HasTrack))]
    private void SyncCaptions()
    {
        if (Editor is not { } editor) return;
        // Returns the number of cues changed; 0 produces the "already match" message.
        var updated = editor.ApplyTranscript(ActiveTranscript, Duration);
        Status = updated == 0 ? "The captions already match the transcript." : $"Updated {updated} captions from the transcript.";
    }

    public bool CanDetect => _detector is { IsAvailable: true } && _mediaPath is not null;

    public SpeechDetectOptions DetectOptions => new(ThresholdDb, MinSilenceSeconds, MinCaptionSeconds, MaxCaptionSeconds);

    [RelayCommand(CanExecute = nameof(CanDetect))]
    private void DetectSpeech()
    {
        // Toggles the panel; closing it also cancels any running detection and drops its results.
        IsDetectPanelOpen = !IsDetectPanelOpen;
        if (!IsDetectPanelOpen) DiscardDetection();
    }

    [RelayCommand(CanExecute = nameof(CanDetect))]
    private async Task PreviewDetectionAsync()
    {
        if (_detector is null || _mediaPath is null) return;
        // Cancels any previous run before a new token is made for this one.
        _detectCts?.Cancel();
        _detectCts = new CancellationTokenSource();
        var token = _detectCts.Token;
        IsDetecting = true;
        DetectStatus = "Analyzing the audio...";
        try
        {
            var regions = await _detector.DetectAsync(_mediaPath, Duration, DetectOptions, token);
            DetectedRegions = regions;
            DetectStatus = regions.Count == 0
                ? "No speech found. Try a higher threshold (closer to 0 dB) or a shorter minimum caption."
                : $"{regions.Count} speech regions found.";
        }
        catch (OperationCanceledException)
        {
            DetectStatus = "Cancelled.";
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            // Failure clears the regions, which disables ApplyDetection; a cancelled run leaves
            // earlier regions in place.
            DetectedRegions = null;
            DetectStatus = "Detection failed: " + ex.Message;
        }
        finally
        {
            IsDetecting = false;
            // ApplyDetection's CanExecute reads IsDetecting and DetectedRegions, which the toolkit
            // does not track, so it is refreshed here.
            ApplyDetectionCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanApplyDetection))]
    private void ApplyDetection()
    {
        if (Editor is not { } editor || DetectedRegions is not { } regions) return;
        // A count of 0 is reported as every region overlapping existing captions.
        var added = editor.AddRegions(regions);
        Status = added == 0 ? "All detected regions overlap existing captions." : $"Added {added} empty captions. Click one and type the text.";
        DiscardDetection();
        IsDetectPanelOpen = false;
    }

    /// <summary>
    /// Needs a track, at least one region, and no run in progress.
    /// </summary>
    private bool CanApplyDetection() => HasTrack && DetectedRegions is { Count: > 0 } && !IsDetecting;

    [RelayCommand]
    private void DiscardDetection()
    {
        _detectCts?.Cancel();
        DetectedRegions = null;
        DetectStatus = string.Empty;
        ApplyDetectionCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(IsChanged))]
    private void Save()
    {
        // Hands the draft's changes to the document's undo stack, then refreshes IsChanged and the
        // command states explicitly.
        Draft.Save(_doc.Undo);
        OnPropertyChanged(nameof(IsChanged));
        NotifyCommands();
        Status = "Saved.";
    }

    /// <summary>
    /// Returns false only when the user cancels. Yes saves before closing; No closes and drops the
    /// draft.
    /// </summary>
    public bool ConfirmClose()
    {
        if (!IsChanged) return true;
        bool? answer = _dialogs.AskYesNoCancel("Save your changes to the captions and transcript?", "Captions and Transcript");
        if (answer is null) return false;
        if (answer.Value) Save();
        return true;
    }

    /// <summary>
    /// Removes every handler added in the constructor and on the watched cue, then disposes the
    /// playback passed to the constructor.
    /// </summary>
    public void Dispose()
    {
        _detectCts?.Cancel();
        _playback.PositionChanged -= OnPlaybackMoved;
        _playback.StateChanged -= OnPlaybackState;
        Draft.Undo.Changed -= OnDraftChanged;
        Draft.TranscriptChanged -= OnDraftTranscriptChanged;
        if (_watchedCue is not null) _watchedCue.PropertyChanged -= OnCueChanged;
        _playback.Dispose();
    }

    partial void OnSelectedTrackChanged(global::NortaRo.Core.Model.CaptionTrack? value)
    {
        // The cue and transcript selections belong to the previous track, so both are cleared.
        SelectedCue = null;
        TranscriptSelection = null;
        Revalidate();
        UpdatePreview();
        NotifyCommands();
    }

    partial void OnSelectedCueChanged(global::NortaRo.Core.Model.CaptionCue? value)
    {
        // Moves the PropertyChanged subscription from the previously selected cue to the new one.
        if (_watchedCue is not null) _watchedCue.PropertyChanged -= OnCueChanged;
        _watchedCue = value;
        if (value is not null) value.PropertyChanged += OnCueChanged;
        NotifyCommands();
    }

    partial void OnTranscriptTextChanged(string value)
    {
        // Text that already matches the draft came from the draft, through
        // OnDraftTranscriptChanged or a transcript switch, so writing it back would only add an
        // undo entry.
        if (value == ActiveTranscript) return;
        if (IsSlideTranscript) Draft.SetSlideTranscript(value, "Edit Slide Transcript");
        else Draft.SetTranscript(value, "Edit Transcript");
    }

    partial void OnIsSlideTranscriptChanged(bool value)
    {
        // Shows the other transcript; the handler above sees equal text and writes nothing.
        TranscriptText = ActiveTranscript;
    }

    partial void OnTranscriptSelectionChanged(global::NortaRo.Core.Model.CaptionCue? value)
    {
        // Clearing the transcript selection leaves the current cue selected.
        if (value is null) return;
        SelectedCue = value;
        Seek(value.Start);
    }
}
