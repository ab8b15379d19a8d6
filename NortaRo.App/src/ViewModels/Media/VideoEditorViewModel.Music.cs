using System.IO;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Editing;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// The music beneath the video: choosing a track (a new one takes the place of the last), how
/// loud it plays, and whether it ducks. Also the pictures either side of a dissolving cut.
/// </summary>
public sealed partial class VideoEditorViewModel
{
    public string? MusicFile => Spec.MusicFile;

    /// <summary>The file name of the track, or "No music".</summary>
    public string MusicName => Spec.MusicFile is { } file ? Path.GetFileName(file) : "No music";

    public bool HasMusic => Spec.MusicFile is not null;

    /// <summary>How loud the music plays, from 0 to 100.</summary>
    public double MusicVolumePercent
    {
        // Stored as 0 to 1 and shown as 0 to 100; the rounding keeps 0.29 from showing as
        // 28.999999999999996.
        get => Math.Round(Spec.MusicVolume * 100, 3);
        // The property name is passed so a value clamped back to 0 or 100 is read again by the
        // view.
        set => Change(s => s with { MusicVolume = Math.Clamp(value, 0, 100) / 100 }, nameof(MusicVolumePercent));
    }

    public bool MusicDuck
    {
        get => Spec.MusicDuck;
        set => Change(s => s with { MusicDuck = value }, null);
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void ChooseMusic()
    {
        // With no dialog service there is nothing to open, and nothing changes.
        var path = _dialogs?.ShowOpenFile(
            "Audio|*.mp3;*.wav;*.ogg;*.m4a;*.aac;*.flac|All files|*.*", "Choose background music");
        if (path is not null)
        {
            SetMusic(path);
        }
    }

    /// <summary>Puts this track under the video; null takes the music away.</summary>
    public void SetMusic(string? path) => Change(s => s with { MusicFile = path }, null);

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void RemoveMusic() => SetMusic(null);

    /// <summary>
    /// Raised together so everything bound to the music is read again after an undo, redo or new
    /// edit.
    /// </summary>
    private void RefreshMusic()
    {
        OnPropertyChanged(nameof(MusicFile));
        OnPropertyChanged(nameof(MusicName));
        OnPropertyChanged(nameof(HasMusic));
        OnPropertyChanged(nameof(MusicVolumePercent));
        OnPropertyChanged(nameof(MusicDuck));
    }

    // -------------------------------------------------------------------------------------------
    // Transition frames: the pictures either side of a dissolving cut, fetched once and kept by
    // their source time.
    // -------------------------------------------------------------------------------------------

    private static long FrameKey(double sourceTime) => (long)Math.Round(sourceTime * 1000);

    /// <summary>The picture of a source moment at the width a cut is drawn at, or nothing when it
    /// hasn't been worked out yet - the picture is then fetched, and the preview is updated when
    /// it is there.</summary>
    private ImageSource? CutFrameAt(double sourceTime)
    {
        var key = FrameKey(sourceTime);
        if (_cutFrames.TryGetValue(key, out var frame))
        {
            return frame;
        }

        // Discarded on purpose: the load reports through the preview redraw, and catches its own
        // cancellation.
        _ = LoadCutFrameAsync(sourceTime, key);
        return null;
    }

    /// <summary>Starts fetching the pictures the dissolves of this edit show, so they are there
    /// when they are drawn.</summary>
    private void PrefetchCutFrames(VideoEditSpec spec)
    {
        foreach (var source in VideoPreview.DissolveFrames(spec))
        {
            CutFrameAt(source);
        }
    }

    private async Task LoadCutFrameAsync(double sourceTime, long key)
    {
        // The loading set lets only one fetch per moment run at a time, however often it is drawn.
        if (_path is null || _cutFramesCts.IsCancellationRequested || !_cutFramesLoading.Add(key))
        {
            return;
        }

        try
        {
            var png = await _services.Thumbnails.ExtractPngAsync(
                _path, sourceTime, TransitionFrameWidth, _cutFramesCts.Token).ConfigureAwait(true);
            // A cancel that came after the picture arrived still counts, so no picture is stored
            // for an edit that is gone.
            if (_cutFramesCts.IsCancellationRequested)
            {
                return;
            }

            // A moment that could not be read is remembered as nothing too, so it isn't fetched
            // over and over.
            _cutFrames[key] = png is { Length: > 0 } ? MediaThumbnails.Decode(png) : null;
            // Draw the preview again so the new picture shows.
            Preview.Update(Position);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            // The key leaves the loading set even on failure, so a later draw can try again.
            _cutFramesLoading.Remove(key);
        }
    }
}
