using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;
using NortaRo.Wpf;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// The video editor window's state: a time line (cutting), the start picture (picture in
/// picture), trimming, rotating and the sound. It edits one <see cref="VideoObject"/>.
/// </summary>
public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
{
    /// <summary>Finds a font the produced video can show the mark with, or none.</summary>
    public static string? FindFont()
    {
        string fonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        return new[] { "segoeui.ttf", "arial.ttf", "calibri.ttf", "tahoma.ttf" }
            .Select(f => Path.Combine(fonts, f)).FirstOrDefault(File.Exists);
    }

    /// <summary>Removes the selected range from the video.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void DeleteSelection()
    {
        if (SelectionStart is not { } a || SelectionEnd is not { } b || Math.Abs(b - a) < 0.02)
        {
            Status = "Select a range on the time line first.";
            return;
        }

        double lo = Math.Min(a, b), hi = Math.Max(a, b);
        double? from = SourceToList(lo, SnapDirection.Left);
        double? to = SourceToList(hi, SnapDirection.Right);
        if (from is null || to is null || to.Value - from.Value < 0.001)
        {
            Status = "That part is already removed.";
            return;
        }

        Change(s => s with { Cuts = s.Cuts.Delete(from.Value, to.Value) });
        SelectionStart = SelectionEnd = null;
    }

    /// <summary>Splits the video at the playhead.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void Split()
    {
        if (SourceToList(Position, SnapDirection.Left) is { } at)
        {
            Change(s => s with { Cuts = s.Cuts.Split(at) });
        }
    }

    /// <summary>Selects the whole video.</summary>
    [RelayCommand]
    private void SelectAll() => SetSelection(0, Duration);

    /// <summary>Starts the selection at the playhead.</summary>
    [RelayCommand]
    private void MarkIn() =>
        SetSelection(Position, SelectionEnd is { } end && end > Position ? end : Duration);

    /// <summary>Ends the selection at the playhead.</summary>
    [RelayCommand]
    private void MarkOut() =>
        SetSelection(SelectionStart is { } start && start < Position ? start : 0, Position);

    /// <summary>Marks the part that is kept.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void KeepSelection()
    {
        if (SelectionStart is not { } a || SelectionEnd is not { } b || Math.Abs(b - a) < 0.02)
        {
            Status = "Select the part to keep first.";
            return;
        }

        double lo = Math.Min(a, b), hi = Math.Max(a, b);
        Change(s =>
        {
            var list = s.Cuts;
            if (SourceToListIn(list, hi, SnapDirection.Left) is { } cutFrom && list.Length - cutFrom > 0.001)
                list = list.Delete(cutFrom, list.Length);
            if (SourceToListIn(list, lo, SnapDirection.Right) is { } cutTo && cutTo > 0.001)
                list = list.Delete(0, cutTo);
            return s with { Cuts = list };
        });
        SelectionStart = SelectionEnd = null;
    }

    /// <summary>Maps a time from the source video into the current time line.</summary>
    private static double? SourceToListIn(MediaEditList list, double t, SnapDirection snap)
        => list.FromSource(t, snap);

    /// <summary>The selected range mapped into the current time line, or none with a message.</summary>
    private (double From, double To)? KeptSelection()
    {
        if (SelectionStart is not { } a || SelectionEnd is not { } b || Math.Abs(b - a) < 0.02)
        {
            Status = "Select a range on the time line first.";
            return null;
        }

        double? from = SourceToList(Math.Min(a, b), SnapDirection.Left);
        double? to = SourceToList(Math.Max(a, b), SnapDirection.Right);
        if (from is null || to is null || to.Value - from.Value < 0.001)
        {
            Status = "That part is removed.";
            return null;
        }

        return (from.Value, to.Value);
    }

    /// <summary>Plays the selected range without sound.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SilenceSelection()
    {
        if (KeptSelection() is not var (from, to)) return;
        Change(s => s with { Cuts = s.Cuts.Silence(from, to, true) });
        Status = "The selection plays without sound.";
    }

    /// <summary>Plays the selected range louder or quieter, in decibels.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SetSelectionVolume()
    {
        if (KeptSelection() is not var (from, to)) return;
        double gain = Math.Clamp(double.IsFinite(SelectionGainDb) ? SelectionGainDb : 0, -40, 20);
        Change(s => s with { Cuts = s.Cuts.SetVolume(from, to, gain) });
        Status = Math.Abs(gain) < 1e-9
            ? "The selection plays at its recorded volume again."
            : $"The selection plays {(gain > 0 ? "louder" : "quieter")} ({gain:+0.#;-0.#} dB).";
    }

    /// <summary>Plays the selected range faster or slower.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void SetSelectionSpeed()
    {
        if (KeptSelection() is not var (from, to)) return;
        double speed = Math.Clamp(double.IsFinite(SelectionSpeed) && SelectionSpeed > 0 ? SelectionSpeed : 1, 0.25, 4);
        double old = Spec.ResultLength;
        Change(s => s with { Cuts = s.Cuts.SetSpeed(from, to, speed) });
        Status = Math.Abs(speed - 1) < 1e-9
            ? "The selection plays at its recorded speed again."
            : $"The selection plays {(speed > 1 ? "faster" : "slower")} ({speed:0.##}x); " +
              $"the result is {Spec.ResultLength:0.0} s (was {old:0.0} s).";
    }

    /// <summary>Plays every still part of the video faster than the rest.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task SpeedUpStillParts()
    {
        // The still parts are read by the same scan that marks them.
        var stills = await ScanStillsAsync();
        if (stills is null) return;
        double old = Spec.ResultLength;

        var (cuts, _) = StillParts.SpeedUp(Spec.Cuts, stills, 2.0);
        Change(s => s with { Cuts = cuts });
        SelectionStart = SelectionEnd = null;
        Status = "The still parts play quickly and the moving ones at the same speed; " +
                 $"the video fits in {Spec.ResultLength / 60:0.#} minutes (was {old / 60:0.#}).";
    }

    /// <summary>Shortens the pauses between the sentences of a talk.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ShortenPauses()
    {
        // Every dropout the pause scan finds; each is kept down to the longest pause.
        var silent = await ScanPausesAsync();
        if (silent is null) return;
        double d = Spec.ResultLength;

        var (cuts, _, _) = Pauses.Shorten(Spec.Cuts, silent, _sourceLength, Pauses.ClampLongest(PauseLongest));
        Change(s => s with { Cuts = cuts });
        SelectionStart = SelectionEnd = null;
        Status = $"The pauses keep only {Pauses.ClampLongest(PauseLongest):0.#} s; " +
                 $"the video fits in {Spec.ResultLength / 60:0.#} minutes (was {d / 60:0.#}).";
    }

    /// <summary>Freezes the playhead's position for the chosen time.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void FreezeFrame()
    {
        double seconds = Math.Clamp(double.IsFinite(FreezeSeconds) ? FreezeSeconds : 2,
            MinFreezeSeconds, MaxFreezeSeconds);
        // The picture is taken where the playhead is; the user stops where the picture
        // must be stuck.
        double at = Math.Clamp(Position, 0, Math.Max(0, _sourceLength - MinFreezeSeconds));
        if (Spec.Cuts.PointFromSource(at) is not { } point)
        {
            Status = "The playhead is in a removed part. Move it onto the kept video first.";
            return;
        }

        Change(s => s with { Cuts = s.Cuts.InsertFreeze(point, at, seconds) });
        Status = $"The picture at {(int)(at / 60)}:{at % 60:00.0} stands still for " +
                 $"{seconds:0.#} s (the result is that much longer).";
    }

    /// <summary>Puts a still picture in the video, starting where the playhead is.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task InsertPicture()
    {
        if (_dialogs?.ShowOpenFile(PictureFilter, "Insert a picture at the playhead") is not { } file)
        {
            return;
        }

        await InsertPictureAsync(file);
    }

    /// <summary>Cuts a picture into the video at the playhead; false with a message.</summary>
    public async Task<bool> InsertPictureAsync(string file)
    {
        // The picture goes where the playhead is, so the user can stop and click
        // "Insert here" instead of working out where the play head lands.
        double at = SourceToList(Position, SnapDirection.Forward) ?? Spec.Cuts.Length;
        Change(s => s with { Cuts = s.Cuts.InsertStill(at, file, 10) });
        Status = "A still picture is at the start.";
        return true;
    }

    /// <summary>Puts a clip at the playhead.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task InsertClip()
    {
        if (_dialogs?.ShowOpenFile(ClipFilter, "Insert a video clip at the playhead") is not { } file)
        {
            return;
        }

        await InsertClipAsync(file);
    }

    /// <summary>Cuts a clip into the video; a full copy, so the size and sound hold.</summary>
    public async Task<bool> InsertClipAsync(string file)
    {
        // The clip goes where the playhead is, so the user can stop and click "Insert here".
        // It shows as the picture it opens on, and plays when the cut gets there.
        double at = SourceToList(Position, SnapDirection.Forward) ?? Spec.Cuts.Length;
        if (await _services.Probe.ProbeAsync(file) is not { Duration: not null } clip)
        {
            Status = "That clip could not be read.";
            return false;
        }
        double length = clip.DurationSeconds;
        Change(s => s with { Cuts = s.Cuts.InsertFile(at, file, length) });

        await LoadClipPosterAsync(file, length);

        Status = "The clip is in the video. It plays when the video gets there, and says how long " +
                 "the piece above needs to last.";
        return true;
    }

    // The picture a cut clip shows: an early frame, saved once in a temporary folder,
    // so looking at it twice is free.
    private async Task LoadClipPosterAsync(string file, double length)
    {
        if (_clipPosters.ContainsKey(file)) return;
        try
        {
            var png = await _services.Thumbnails.ExtractPngAsync(file, Math.Min(0.05, length / 2), TransitionFrameWidth);
            if (png is not { Length: > 0 }) return;
            _posterFolder ??= Path.Combine(Path.GetTempPath(), "NortaRo", "video-clips-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_posterFolder);
            string path = Path.Combine(_posterFolder, _clipPosters.Count + ".png");
            await File.WriteAllBytesAsync(path, png);
            _clipPosters[file] = path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>The picture a cut clip shows.</summary>
    public string? ClipPoster(string file) => _clipPosters.TryGetValue(file, out string? png) ? png : null;

    // Removes the pictures of the clips; run when the editor is left.
    private void DeleteClipPosters()
    {
        if (_posterFolder is null) return;
        try { Directory.Delete(_posterFolder, recursive: true); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    private static bool IsPicture(string file)
    {
        try
        {
            using var stream = File.OpenRead(file);
            var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            return frame.PixelWidth > 0 && frame.PixelHeight > 0;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException
            or ArgumentException or InvalidOperationException or COMException or FileFormatException)
        { return false; }
    }

    /// <summary>True while the video stands on a still.</summary>
    public bool IsHolding => _holdTimer is not null;

    /// <summary>The still part the playhead crossed moving from <paramref name="from"/> to
    /// <paramref name="to"/>, or none.</summary>
    public (double At, double Length)? HoldCrossed(double from, double to)
    {
        if (to <= from || to - from > 1.5 || Holds is not { Count: > 0 } holds) return null;
        foreach (var hold in holds.OrderBy(h => h.At))
        {
            if (hold.At > from + 1e-6 && hold.At <= to + 1e-6) return hold;
        }

        return null;
    }

    /// <summary>Stops on a still part, shows its picture for its length, then goes on.</summary>
    private void StartHold((double At, double Length) hold)
    {
        _playback.Pause();
        _playback.Position = hold.At;
        Position = hold.At;
        double length = Holds.Where(h => Math.Abs(h.At - hold.At) < 1e-6).Sum(h => h.Length);
        HoldPicture = Spec.Cuts.Stills.Where(s => Math.Abs(s.Anchor - hold.At) < 1e-6).Select(s => s.File)
            .Concat(Spec.Cuts.Clips.Where(s => Math.Abs(s.Anchor - hold.At) < 1e-6).Select(s => ClipPoster(s.File) ?? string.Empty))
            .FirstOrDefault();
        if (HoldPicture is "") HoldPicture = null;

        _holdTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(length) };
        _holdTimer.Tick += (_, _) =>
        {
            StopHold();
            _playback.Position = Math.Min(_sourceLength, hold.At + 0.01);
            _playback.Play();
        };
        _holdTimer.Start();
        IsPlaying = true;
        OnPropertyChanged(nameof(IsHolding));
    }

    /// <summary>Ends a still and lets the playhead run.</summary>
    private bool StopHold()
    {
        if (_holdTimer is null) return false;
        _holdTimer.Stop();
        _holdTimer = null;
        HoldPicture = null;
        IsPlaying = _playback.IsPlaying;
        OnPropertyChanged(nameof(IsHolding));
        return true;
    }

    /// <summary>Undoes the last change.</summary>
    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        if (!_history!.Undo())
        {
            return;
        }

        SelectionStart = SelectionEnd = null;
        Refresh();
    }

    /// <summary>Redoes the last undone change.</summary>
    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        if (_history!.Redo())
        {
            Refresh();
        }
    }

    /// <summary>Makes the time line bigger.</summary>
    [RelayCommand]
    private void ZoomIn() => PixelsPerSecond = Math.Min(4_000, PixelsPerSecond * 1.5);

    /// <summary>Makes the time line smaller.</summary>
    [RelayCommand]
    private void ZoomOut() => PixelsPerSecond = Math.Max(2, PixelsPerSecond / 1.5);

    /// <summary>Sets the zoom so the whole video shows across <paramref name="viewWidth"/>
    /// units.</summary>
    public void FitZoom(double viewWidth)
    {
        if (viewWidth > 40 && Duration > 0)
        {
            PixelsPerSecond = Math.Clamp((viewWidth - 8) / Duration, 2, 4_000);
        }
    }

    /// <summary>Turns the picture a quarter turn clockwise.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void RotateRight() => Change(s => s with { Rotate = (s.Rotate + 90) % 360, Crop = null });

    /// <summary>Turns the picture a quarter turn anticlockwise.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void RotateLeft() => Change(s => s with { Rotate = (s.Rotate + 270) % 360, Crop = null });

    /// <summary>Mirrors the picture sideways.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ToggleFlipHorizontal() => FlipHorizontal = !FlipHorizontal;

    /// <summary>Turns the picture upside down.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ToggleFlipVertical() => FlipVertical = !FlipVertical;

    /// <summary>Removes the crop.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ResetCrop() => Change(s => s with { Crop = null });

    /// <summary>Chooses the new sound.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ChooseReplacementAudio()
    {
        if (_dialogs?.ShowOpenFile("Audio|*.mp3;*.wav;*.ogg;*.m4a;*.aac;*.flac|All files|*.*",
                "Choose the new sound") is { } file)
        {
            SetReplacementAudio(file);
        }
    }

    /// <summary>Puts <paramref name="path"/> behind the video instead of its own sound, or back.</summary>
    public void SetReplacementAudio(string? path) =>
        Change(s => s with { ReplacementAudio = path, Mute = path is null ? s.Mute : false });

    /// <summary>Keeps the original sound.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ClearReplacementAudio() => SetReplacementAudio(null);

    /// <summary>Saves the video's sound as its own audio next to the video.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ExtractAudioAsync()
    {
        if (_path is null || !HasAudio)
        {
            Status = "This video has no sound.";
            return;
        }

        IsBusy = true;
        Status = "Extracting the sound...";
        try
        {
            string path = _path;
            var audio = await _applier.AddAudioAsync(_doc, Media,
                "Extract Audio", ".mp3",
                output => FfmpegArgs.Edit(path, output, new MediaEditSpec { ExtractAudio = true }, _sourceLength),
                _sourceLength);
            Status = audio is null ? "The video is not on a slide."
                : "Audio added next to the video.";
        }
        catch (OperationCanceledException) { Status = "Cancelled."; }
        catch (Exception ex) when (ex is IOException or FfmpegNotAvailableException) { Status = ex.Message; }
        finally { IsBusy = false; }
    }

    /// <summary>Saves the current frame as the picture shown over the video.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task SetPosterAsync()
    {
        if (_path is null)
        {
            return;
        }

        IsBusy = true;
        Status = "Making the picture...";
        try
        {
            byte[]? png = await _services.Thumbnails.ExtractPngAsync(_path, Position, 720);
            if (png?.Length is not > 0)
            {
                Status = "That frame could not be read.";
                return;
            }

            Directory.CreateDirectory(_services.AssetFolder);
            string file = Path.Combine(_services.AssetFolder,
                $"video-poster-{Guid.NewGuid():N}.png");
            await File.WriteAllBytesAsync(file, png);
            Change(s => s with { Poster = Path.GetFullPath(file) });
            Status = "The picture is at this point.";
        }
        catch (Exception ex) when (ex is IOException or FfmpegNotAvailableException)
        {
            Status = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Chooses the overlay picture.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ChooseOverlayImage() =>
        OverlayImage = _dialogs?.ShowOpenFile("Pictures|*.png;*.jpg;*.jpeg|All files|*.*",
            "Choose a picture") ?? OverlayImage;

    /// <summary>Removes the overlay picture.</summary>
    [RelayCommand]
    private void ClearOverlayImage() => OverlayImage = null;

    public bool EveryUse
    {
        get => _applier.EveryUse;
        set
        {
            _applier.EveryUse = value;
            _fileTools.EveryUse = value;
            OnPropertyChanged();
        }
    }
}
