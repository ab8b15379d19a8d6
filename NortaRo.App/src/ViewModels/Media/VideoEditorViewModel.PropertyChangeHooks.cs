/*
 * These hooks run after the generated property setters. The selection hooks keep a blur and a
 * magnifier from being selected together and redraw the preview. The finder hooks reset
 * out-of-range settings and re-run marking. The transform, time and look hooks pass each new value
 * through Change as an edit to the spec. A rejected value is fixed by assigning the property
 * again, which re-enters the same hook; settings are saved and marks refreshed only when the hook
 * runs with a value that passes its check. While _syncing is set, the crop hooks create no edit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Editing;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// Drives the video editor and applies undoable edits (transform, time, look).
/// </summary>
public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
{
    // ---------------------------------------------------------------- tools

    /// <summary>The selected magnifier, or -1 when none is selected.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedZoom))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomStart))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomEnd))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomLevel))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomCentreX))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomCentreY))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomLevelText))]
    [NotifyPropertyChangedFor(nameof(SelectedZoomWindow))]
    [NotifyPropertyChangedFor(nameof(IsPlacingZoom))]
    [NotifyCanExecuteChangedFor(nameof(RemoveZoomCommand))]
    public partial int SelectedZoomIndex { get; set; } = -1;

    /// <summary>
    /// Selecting a blur clears the magnifier selection, then redraws the blurs and the preview
    /// frame at the current position so the new selection shows.
    /// </summary>
    partial void OnSelectedBlurIndexChanged(int value)
    {
        // A blur and a magnifier are never selected at the same time.
        if (value >= 0)
        {
            // This re-enters OnSelectedZoomIndexChanged with -1, which leaves the blur index
            // alone, so the two hooks do not loop.
            SelectedZoomIndex = -1;
        }

        RefreshBlurs();

        if (IsAvailable)
        {
            Preview.Update(Position);
        }
    }

    /// <summary>
    /// This mirrors the blur hook: a non-negative index clears the blur selection, and the placing
    /// state is recomputed on every change, including a deselect to -1.
    /// </summary>
    partial void OnSelectedZoomIndexChanged(int value)
    {
        if (value >= 0)
        {
            SelectedBlurIndex = -1;
        }

        ZoomPlacingChanged();
    }

    // ---------------------------------------------------------------- preview

    partial void OnPositionChanged(double value)
    {
        if (IsAvailable)
        {
            Preview.Update(value);
        }
    }

    partial void OnIsPlayingChanged(bool value) => ZoomPlacingChanged();

    // ---------------------------------------------------------------- finders

    partial void OnStillMinSecondsChanged(double value)
    {
        // A non-finite entry falls back to 2 seconds, and values below 1.5 are raised. For
        // example, NaN gives 2, and 0.5 gives 1.5.
        var clamped = Math.Clamp(double.IsFinite(value) ? value : 2, 1.5, MaxFreezeSeconds);
        if (!clamped.Equals(value))
        {
            // The setter runs this hook again with the clamped value, which passes the check and
            // reaches the save below.
            StillMinSeconds = clamped;
            return;
        }

        RememberFinderSettings();
        if (Marking != MarkKind.None)
        {
            RefreshMarks();
        }
    }

    partial void OnStillToleranceChanged(int value)
    {
        // An index outside the tolerance list is replaced with entry 1 rather than clamped to the
        // nearest end.
        if (value < 0 || value >= StillParts.Tolerances.Count)
        {
            StillTolerance = 1;
            return;
        }

        RememberFinderSettings();
        if (Marking != MarkKind.None)
        {
            RefreshMarks();
        }
    }

    partial void OnPauseLongestChanged(double value)
    {
        // Pauses decides the allowed range; an unchanged result means the value is accepted.
        var clamped = Pauses.ClampLongest(value);
        if (!clamped.Equals(value))
        {
            PauseLongest = clamped;
            return;
        }

        RememberFinderSettings();
        if (Marking != MarkKind.None)
        {
            RefreshMarks();
        }
    }

    partial void OnPauseLevelChanged(int value)
    {
        if (value < 0 || value >= Pauses.Levels.Count)
        {
            PauseLevel = 1;
            return;
        }

        RememberFinderSettings();
        if (Marking != MarkKind.None)
        {
            RefreshMarks();
        }
    }

    partial void OnMarkingChanged(MarkKind value) => OnPropertyChanged(nameof(FoundLabel));

    // ---------------------------------------------------------------- transform

    partial void OnCropEnabledChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowCropFrame));

        // Turning the crop on switches the preview off the rendered result, but not while syncing.
        if (value && !_syncing)
        {
            Preview.ShowResult = false;
        }

        if (_syncing || !IsAvailable)
        {
            return;
        }

        // With no crop yet, enabling starts from the full frame trimmed to the chosen aspect;
        // disabling clears an existing crop.
        if (value && Spec.Crop is null)
        {
            Change(s => s with
            {
                Crop = CropMath.ApplyAspect(CropMath.Full(VideoWidth, VideoHeight), Aspect.Value, VideoWidth, VideoHeight),
            }, null);
            return;
        }

        if (!value && Spec.Crop is not null)
        {
            Change(s => s with { Crop = null }, null);
        }
    }

    partial void OnAspectChanged(MediaOption<double> value)
    {
        // Crop is copied into crop here; with no crop there is nothing to reshape to the new
        // aspect.
        if (_syncing || !IsAvailable || Crop is not { } crop)
        {
            return;
        }

        Change(s => s with { Crop = CropMath.ApplyAspect(crop, value.Value, VideoWidth, VideoHeight) }, null);
    }

    partial void OnFlipHorizontalChanged(bool value)
    {
        OnPropertyChanged(nameof(PreviewScaleX));
        Change(s => s with { FlipHorizontal = value }, null);
    }

    partial void OnFlipVerticalChanged(bool value)
    {
        OnPropertyChanged(nameof(PreviewScaleY));
        Change(s => s with { FlipVertical = value }, null);
    }

    // ---------------------------------------------------------------- time

    partial void OnSpeedChanged(double value) =>
        Change(s => s with { Speed = Math.Clamp(value, 0.25, 4) }, nameof(Speed));

    /// <summary>
    /// The limit uses s.ResultLength from the spec being edited, so a fade can never outlast the
    /// result.
    /// </summary>
    partial void OnFadeInChanged(double value) =>
        Change(s => s with { FadeIn = Math.Clamp(value, 0, s.ResultLength) }, nameof(FadeIn));

    partial void OnFadeOutChanged(double value) =>
        Change(s => s with { FadeOut = Math.Clamp(value, 0, s.ResultLength) }, nameof(FadeOut));

    partial void OnCutFadeChanged(double value) =>
        Change(s => s with { CutFade = Math.Clamp(double.IsFinite(value) ? value : 0, 0, 4) }, nameof(CutFade));

    partial void OnCutDissolveChanged(bool value) =>
        Change(s => s with { CutDissolve = value }, null);

    /// <summary>
    /// For example, style 2 turns dissolve on with blend 1, while style 0 turns dissolve off but
    /// keeps the previous blend.
    /// </summary>
    partial void OnCutStyleChanged(int value)
    {
        // Style 0 is a hard cut; every other style dissolves with the matching blend.
        var style = Math.Clamp(value, 0, CutStyles.Count - 1);
        Change(s => s with
        {
            CutDissolve = style > 0,
            CutBlend = style > 0 ? (CutBlend)(style - 1) : s.CutBlend,
        }, null);
    }

    // ---------------------------------------------------------------- look

    partial void OnVolumeChanged(double value) =>
        Change(s => s with { Volume = Math.Clamp(value, 0, 2) }, nameof(Volume));

    partial void OnBrightnessChanged(double value)
    {
        Change(s => s with { Brightness = Math.Clamp(value, -100, 100) }, nameof(Brightness));
        // Raised after the change so CorrectionsNote is read with the new brightness.
        OnPropertyChanged(nameof(CorrectionsNote));
    }

    partial void OnContrastChanged(double value)
    {
        Change(s => s with { Contrast = Math.Clamp(value, -100, 100) }, nameof(Contrast));
        // Raised after the change so CorrectionsNote is read with the new contrast.
        OnPropertyChanged(nameof(CorrectionsNote));
    }

    partial void OnMuteChanged(bool value) =>
        Change(s => s with { Mute = value }, null);
}
