using System.IO;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

// The video editor's apply (the edit rendered by FFmpeg through the applier, and the poster kept)
// and the film strip and waveform its time line shows.
public sealed partial class VideoEditorViewModel
{
    /// <summary>Renders the edit into a new file that replaces the video's (one undo step), and
    /// sets the chosen poster picture; then closes the editor.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ApplyAsync()
    {
        // The text and picture overlays the preview shows go into the edit, with the zoom stage's output
        // size that zooms, blurs and inserted media need; drawtext reads the text from a file.
        string? font = string.IsNullOrWhiteSpace(OverlayText) ? null : FindFont();
        string? textFile = font is null ? null : Path.Combine(Path.GetTempPath(), "NortaRo-text-" + Guid.NewGuid().ToString("N") + ".txt");
        var spec = WithZoomOutput(Spec with
        {
            Texts = textFile is null ? [] : [new TextOverlay(textFile, font!, OverlayTextX, OverlayTextY, OverlayTextSize, OverlayTextColor,
                OverlayTextFrom, OverlayTextTo > OverlayTextFrom ? OverlayTextTo : null)],
            Images = string.IsNullOrEmpty(OverlayImage) ? [] : [new ImageOverlay(OverlayImage, OverlayImageX, OverlayImageY, OverlayImageWidth)],
        });
        bool edits = !spec.IsNoOp(_sourceLength);
        if (_path.Length == 0 || (!edits && spec.Poster is null))
        {
            Status = "Nothing to apply yet.";
            return;
        }

        _playback.Pause();
        StopHold();
        IsBusy = true;
        Status = "Applying...";
        try
        {
            if (edits)
            {
                if (textFile is not null) await File.WriteAllTextAsync(textFile, OverlayText);
                string path = _path;
                bool hasAudio = _info.HasAudio;
                var extension = MediaFilePlanner.ChooseExtension(Path.GetExtension(path), isVideo: true);
                await _applier.ReplaceAsync(
                    _doc, Media, "Edit Video", extension,
                    output => VideoEditArgs.Build(path, output, spec, _sourceLength, hasAudio),
                    spec.ResultLength,
                    new MediaFileChange(0, null, TimeMap: spec.TimeMap));
            }

            if (spec.Poster is { } poster && File.Exists(poster))
            {
                Asset asset = await Task.Run(() => _doc.Assets.Import(poster));
                _doc.Undo.Execute(new CompositeCommand("Set Poster Frame",
                [
                    ModelCommands.AddAsset(_doc.Project, asset),
                    SetPropertyCommand.Create(Media, nameof(VideoObject.PosterAssetId), asset.Id),
                ]));
            }

            Status = "Applied. Undo restores the previous file.";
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
            if (textFile is not null) File.Delete(textFile);
        }
    }

    partial void OnIsAvailableChanged(bool value) => NotifyEditCommands();

    partial void OnIsBusyChanged(bool value) => NotifyEditCommands();

    /// <summary>Re-reads the commands the window's buttons bind, which depend on the editor being
    /// ready and not busy.</summary>
    private void NotifyEditCommands()
    {
        ApplyCommand.NotifyCanExecuteChanged();
        AddZoomCommand.NotifyCanExecuteChanged();
        AddBlurCommand.NotifyCanExecuteChanged();
        ChooseMusicCommand.NotifyCanExecuteChanged();
        RemoveMusicCommand.NotifyCanExecuteChanged();
        ExtractAudioCommand.NotifyCanExecuteChanged();
        SetPosterCommand.NotifyCanExecuteChanged();
        RotateRightCommand.NotifyCanExecuteChanged();
        ShowStillPartsCommand.NotifyCanExecuteChanged();
        SpeedUpStillPartsCommand.NotifyCanExecuteChanged();
        ShowPausesCommand.NotifyCanExecuteChanged();
        ShortenPausesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The stills and inserted clips the video stands on, at their anchors in the source,
    /// and which of them play silent.</summary>
    private void RefreshHolds()
    {
        var cuts = Spec.Cuts;
        Holds = [.. cuts.Stills.Select(s => (s.Anchor, s.Length)).Concat(cuts.Clips.Select(c => (c.Anchor, c.Length)))];
        MutedHolds = [.. cuts.MutedClips.Select(m => m.Anchor)];
    }

    /// <summary>Reads the film strip (up to <see cref="MaxFrames"/> pictures) and the sound's
    /// waveform for the time line, in the background.</summary>
    private async Task LoadFilmAsync()
    {
        _filmCts?.Cancel();
        var cts = _filmCts = new CancellationTokenSource();
        try
        {
            if (_info.HasAudio)
            {
                Peaks = await _services.Waveform.GetPeaksAsync(_path, 4_000, cts.Token);
            }

            var frames = new List<System.Windows.Media.ImageSource>();
            int count = (int)Math.Clamp(Math.Ceiling(_sourceLength), 1, MaxFrames);
            for (int i = 0; i < count && !cts.IsCancellationRequested; i++)
            {
                var png = await _services.Thumbnails.ExtractPngAsync(_path, (i + 0.5) * _sourceLength / count, FrameWidth, cts.Token);
                if (png is { Length: > 0 } && MediaThumbnails.Decode(png) is { } frame) frames.Add(frame);
            }

            if (!cts.IsCancellationRequested) Frames = frames;
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or FfmpegNotAvailableException) { }
    }
}
