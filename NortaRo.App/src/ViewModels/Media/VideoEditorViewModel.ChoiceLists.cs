using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Wpf;
using Microsoft.Win32;

namespace NortaRo.App.ViewModels.Media {
  /// <summary>
  /// Cutting, zooming and adding overlays to a video.
  /// </summary>
  public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable {
    public static IReadOnlyList<string> BlurStyles { get; } = ["Blur", "Pixelate"];

    /// <summary>The tolerance levels offered in the picture parts readout.</summary>
    public static IReadOnlyList<string> StillTolerances { get; } = [.. StillParts.Tolerances.Select(t => t.Label)];

    /// <summary>The levels offered when looking for pauses.</summary>
    public static IReadOnlyList<string> PauseLevels { get; } = [.. NortaRo.Core.Media.Editing.Pauses.Levels.Select(l => l.Label)];

    public static IReadOnlyList<string> CutStyles { get; } = [
        "Dip to black", "Dissolve", "Wipe", "Slide", "Circle"];

    /// <summary>The transitions a cut can take, with the icon drawn on its marker.</summary>
    public static IReadOnlyList<(string Label, string Icon, CutTransitionKind? Kind)> CutChoices { get; } = [
        ("Same as all cuts", "Icon.Transition", null),
        ("Dip to black", "Icon.TransitionFade", CutTransitionKind.DipToBlack),
    ("Dissolve", "Icon.AnimFade", CutTransitionKind.Dissolve),
    ("Wipe", "Icon.AnimWipe", CutTransitionKind.Wipe),
    ("Slide", "Icon.TransitionPush", CutTransitionKind.Slide),
    ("Circle", "Icon.AnimCircle", CutTransitionKind.Circle),
    ("Hard cut", "Icon.TransitionNone", CutTransitionKind.HardCut)];

    /// <summary>
    /// Null is the first entry and stands apart from the fixed lengths in seconds.
    /// </summary>
    public static IReadOnlyList<double?> CutLengths { get; } = [null, 0.5, 1.0, 2.0, 3.0];

    /// <summary>The zoom levels offered in the Zoom and pan comboboxes.</summary>
    public static IReadOnlyList<double> ZoomLevels { get; } = [1.5, 2, 3, 4];
    /// <summary>
    /// Built from ZoomLevels in the same order, so an index picks matching entries in both lists;
    /// 1.5 shows as "1.5x" and 2 as "2x", with the current culture's decimal sign.
    /// </summary>
    public static IReadOnlyList<string> ZoomLevelTexts { get; } = [
        .. ZoomLevels.Select(z => z.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + "x")];

    /// <summary>A copy of a spec with its crop spanning the whole picture.</summary>
    private VideoEditSpec WithFullCrop(VideoEditSpec s) {
      // A shallow copy: the record "with" leaves reference members shared with the original spec,
      // so only Crop is replaced here.
      // A spec without a crop stays without one; any crop becomes the full frame at the current
      // video size.
      return s with { Crop = s.Crop is null ? null : CropMath.Full(VideoWidth, VideoHeight) };
    }

    private VideoEditSpec Current() => _history.Current;

    private OverlayState TextState() =>
      new(OverlayText, OverlayTextColor, OverlayTextFrom, OverlayTextTo, !string.IsNullOrEmpty(OverlayImage));

    private (double Width, double Height) ViewSize() => (VideoWidth, VideoHeight);

    /// <summary>The playhead in seconds.</summary>
    private double CurrentPosition() => Position;

    /// <summary>The length of the source film.</summary>
    private double SourceLength() => _sourceLength;

    private bool UnchangedView() => TimesUnchanged;

    private string SourcePath() => _path;

    /// <summary>True while the viewer is waiting for a drag to place an effect.</summary>
    private bool NowPlacingAnEffect() => IsPlacingZoom || IsPlacingBlur;
    private void OnNestedChanged(object? _, PropertyChangedEventArgs e) {
      // Toggling ShowResult changes whether the crop frame and the placing modes apply, so those
      // bindings are refreshed and nothing else is handled.
      if (e.PropertyName == nameof(VideoLivePreview.ShowResult)) {
        OnPropertyChanged(nameof(ShowCropFrame));
        OnPropertyChanged(nameof(IsPlacingZoom));
        OnPropertyChanged(nameof(IsPlacingBlur));
        return;
      }
      // The blur frame size and the selected blur rectangle follow the crop editor's frame size,
      // so they are raised again when it changes.
      if (e.PropertyName is nameof(VideoLivePreview.FrameWidth) or nameof(VideoLivePreview.FrameHeight)) {
        OnPropertyChanged(nameof(BlurFrameWidth));
        OnPropertyChanged(nameof(BlurFrameHeight));
        OnPropertyChanged(nameof(SelectedBlurRect));
      }
    }

    /// <summary>
    /// Kinds not listed here get no icon.
    /// </summary>
    internal static string? IconFor(PieceKind k) => k switch {
      PieceKind.Hold => "hold",
      PieceKind.Picture => "picture",
      PieceKind.Video => "clip",
      _ => null
    };
  }
}
