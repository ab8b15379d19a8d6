using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

// The video editor's core: the edit history and the one path every change takes, the playback
// and preview it drives, loading the film, and closing.
public sealed partial class VideoEditorViewModel
{
    public VideoEditorViewModel(ProjectDocument doc, VideoObject media, MediaServices services,
        IMediaPlayback playback, IDialogService dialogs)
    {
        _doc = doc;
        Media = media;
        _services = services;
        _playback = playback;
        _dialogs = dialogs;
        _path = string.Empty;
        _info = new MediaInfo();
        _clipPosters = new(StringComparer.OrdinalIgnoreCase);
        _history = new EditHistory<VideoEditSpec>(new VideoEditSpec { Cuts = MediaEditList.FromLength(1) }, limit: 200);
        _applier = new MediaEditApplier(services);
        _fileTools = new MediaFileToolsViewModel(doc, media, services, dialogs, SourcePath, FileReplacedAsync);
        Playback = new MediaPlaybackViewModel(doc, media, CurrentPosition, Seek, SourceLength, UnchangedView,
            dialogs, _fileTools);
        Preview = new VideoLivePreview(playback, Current, TextState, ViewSize);
        Preview.PropertyChanged += OnNestedChanged;
        _playback.PositionChanged += OnPlaybackMoved;
        _playback.StateChanged += OnPlaybackState;
        PixelsPerSecond = 40;

        // The finder settings are read back from the media settings without saving them again.
        var settings = services.Settings.Editor ?? (services.Settings.Editor = new MediaEditorSettings());
        _loadingSettings = true;
        StillMinSeconds = settings.StillMinSeconds;
        StillTolerance = settings.StillTolerance;
        PauseLongest = Pauses.ClampLongest(settings.PauseLongest);
        PauseLevel = settings.PauseLevel;
        _loadingSettings = false;
    }

    /// <summary>Raised when the window should close, e.g. after the file was replaced.</summary>
    public event EventHandler? CloseRequested;

    /// <summary>The video object being edited.</summary>
    public VideoObject Media { get; }

    /// <summary>Play, markers and the file tools of the media.</summary>
    public MediaPlaybackViewModel Playback { get; }

    /// <summary>The live preview of the edited result at the playhead.</summary>
    public VideoLivePreview Preview { get; }

    /// <summary>The edit as it stands.</summary>
    public VideoEditSpec Spec => _history.Current;

    public bool CanUndo => _history?.CanUndo ?? false;
    public bool CanRedo => _history?.CanRedo ?? false;

    private bool CanEdit => IsAvailable && !IsBusy;

    public bool HasAudio => _info.HasAudio;

    /// <summary>The crop frame shows while cropping and looking at the source picture.</summary>
    public bool ShowCropFrame => CropEnabled && !Preview.ShowResult;

    /// <summary>-1 mirrors the preview left to right.</summary>
    public double PreviewScaleX => FlipHorizontal ? -1 : 1;

    /// <summary>-1 mirrors the preview top to bottom.</summary>
    public double PreviewScaleY => FlipVertical ? -1 : 1;

    /// <summary>A note on the picture corrections, shown while any is set.</summary>
    public string CorrectionsNote => Spec.HasCorrections
        ? $"Brightness {Brightness:+0;-0;0}, contrast {Contrast:+0;-0;0}"
        : string.Empty;

    /// <summary>True when the edit keeps the source's timing: nothing cut, inserted or sped up.</summary>
    private bool TimesUnchanged => IsAvailable && Spec.Cuts.IsUntouched(_sourceLength) && Math.Abs(Spec.Speed - 1) < 1e-9;

    /// <summary>Loads the film: finds it, reads it with FFmpeg and opens it for playback.</summary>
    public async Task InitializeAsync()
    {
        _path = MediaSource.ResolvePath(_doc.Project, _doc.Assets, Media) ?? string.Empty;
        if (_path.Length == 0)
        {
            Status = "Add the file to the project first.";
            return;
        }
        if (await _services.Locator.GetAsync() is null)
        {
            Status = "The video editor needs FFmpeg. Set its location under File > Media.";
            return;
        }
        if (await _services.Probe.ProbeAsync(_path) is not { Video: not null } info || info.Duration is null)
        {
            Status = "FFmpeg could not read the picture of this file.";
            return;
        }
        _info = info;
        _sourceLength = info.DurationSeconds;
        VideoWidth = info.DisplayWidth;
        VideoHeight = info.DisplayHeight;
        _history = new EditHistory<VideoEditSpec>(
            new VideoEditSpec { Cuts = MediaEditList.FromLength(_sourceLength) }, limit: 200);
        await _playback.OpenAsync(_path);
        IsAvailable = true;
        await _fileTools.InitializeAsync();
        _ = LoadFilmAsync();
        OnPropertyChanged(nameof(HasAudio));
        Refresh();
        Status = "Drag on the time line to select, then cut, silence or speed it up.";
    }

    /// <summary>Every setting path funnels through here: the new spec is pushed (a keyed change
    /// merges with the previous one of that key, so dragging a slider is one undo step) and the
    /// editor is rebuilt from it.</summary>
    private void Change(Func<VideoEditSpec, VideoEditSpec> edit, string? key = null)
    {
        if (!IsAvailable || _syncing) return;
        if (!_history.Push(edit(_history.Current), key)) return;
        if (key is null) _history.EndGesture();
        Refresh();
    }

    /// <summary>Ends a keyed gesture, so the next change is its own undo step.</summary>
    public void EndGesture() => _history?.EndGesture();

    /// <summary>Rebuilds everything shown from the current spec.</summary>
    private void Refresh()
    {
        var spec = _history.Current;
        var speed = spec.Speed > 0 ? spec.Speed : 1;
        Duration = Math.Max(spec.ResultLength, 0.01);
        Boundaries = spec.Cuts.Boundaries.Select(b => b / speed).ToList();
        SyncProperties(spec);
        OnPropertyChanged(nameof(Spec));
        OnPropertyChanged(nameof(CorrectionsNote));
        RefreshBlurs();
        RefreshZooms();
        RefreshMarks();
        RefreshMusic();
        RefreshHolds();
        Playback.Refresh();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        if (Position > Duration) Seek(Duration);
        Preview.Update(Position);
    }

    /// <summary>Copies the spec into the bound settings without pushing them back as edits.</summary>
    private void SyncProperties(VideoEditSpec spec)
    {
        _syncing = true;
        try
        {
            Crop = spec.Crop;
            CropEnabled = spec.Crop is not null;
            Rotate = spec.Rotate;
            FlipHorizontal = spec.FlipHorizontal;
            FlipVertical = spec.FlipVertical;
            Speed = spec.Speed;
            FadeIn = spec.FadeIn;
            FadeOut = spec.FadeOut;
            CutFade = spec.CutFade;
            CutDissolve = spec.CutDissolve;
            Volume = spec.Volume;
            Mute = spec.Mute;
            ReplacementAudio = spec.ReplacementAudio;
            Brightness = spec.Brightness;
            Contrast = spec.Contrast;
        }
        finally { _syncing = false; }
    }

    /// <summary>Sets the crop rectangle drawn on the preview.</summary>
    public void SetCrop(CropRect rect) => Change(s => s with { Crop = rect }, "crop");

    [RelayCommand(CanExecute = nameof(IsAvailable))]
    private void PlayPause()
    {
        if (IsPlaying) _playback.Pause();
        else _playback.Play();
    }

    /// <summary>Keeps the finder settings for the next editor.</summary>
    private void RememberFinderSettings()
    {
        if (_loadingSettings) return;
        var editor = _services.Settings.Editor ??= new MediaEditorSettings();
        editor.StillMinSeconds = StillMinSeconds;
        editor.StillTolerance = StillTolerance;
        editor.PauseLongest = PauseLongest;
        editor.PauseLevel = PauseLevel;
        _services.Store.Save();
    }

    private void OnPlaybackMoved(object? sender, EventArgs e)
    {
        var from = Position;
        Position = _playback.Position;
        if (_playback.IsPlaying && HoldCrossed(from, Position) is { } hold) StartHold(hold);
    }

    private void OnPlaybackState(object? sender, EventArgs e) => IsPlaying = _playback.IsPlaying;

    private Task FileReplacedAsync()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _playback.PositionChanged -= OnPlaybackMoved;
        _playback.StateChanged -= OnPlaybackState;
        Preview.PropertyChanged -= OnNestedChanged;
        _filmCts?.Cancel();
        _holdTimer?.Stop();
        DeleteClipPosters();
        _playback.Dispose();
    }
}
