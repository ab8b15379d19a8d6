/*
 * Turns a video edit spec and a playback moment into bindable preview state, some of which it also
 * pushes straight to a media player. The spec, the overlay state and the picture size are read
 * through delegates on every Update, so the latest values are always used. Each Update sets speed,
 * volume, opacity, a masked frame of the other clip during a cut transition, the crop frame, zoom,
 * blur boxes and overlay visibility. ClipFor turns a transition mask into the clip geometry for
 * that frame.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Editing;
using System.Windows;
using System.Windows.Media;

namespace NortaRo.App.ViewModels.Media;

/// <summary>What the live preview shows of the element actually being
/// edited, read at preview time so a tweak of its text or image is seen
/// without rebuilding the transition or the preview.</summary>
public readonly record struct OverlayState(
    string Text, string TextColor, double TextFrom, double TextTo, bool HasImage);

/// <summary>Shows the result as seen by the learner. <see cref="Update"/> moves the
/// picture clip and the playback speed.</summary>
public sealed partial class VideoLivePreview : ObservableObject
{
    private readonly IMediaPlayback _playback;
    /// <summary>
    /// Invoked on each Update instead of being cached, so an edit takes effect without rebuilding
    /// this object.
    /// </summary>
    private readonly Func<VideoEditSpec> _spec;
    private readonly Func<OverlayState> _overlays;
    private readonly Func<(double Width, double Height)> _picture;

    public VideoLivePreview(IMediaPlayback playback, Func<VideoEditSpec> spec,
        Func<OverlayState> overlays, Func<(double Width, double Height)> picture)
    {
        _playback = playback;
        _spec = spec;
        _overlays = overlays;
        _picture = picture;
    }

    /// <summary>
    /// Returns null for a zero or negative size and for any shape not handled below.
    /// </summary>
    public static Geometry? ClipFor(TransitionMask mask, double width, double height)
    {
        if (width <= 0 || height <= 0) return null;
        // Only the Shrink case uses this full-frame rectangle.
        var frame = new RectangleGeometry(new Rect(0, 0, width, height));
        switch (mask.Shape)
        {
            case TransitionMaskShape.Empty:
                return Geometry.Empty;
            case TransitionMaskShape.Wipe:
                // From and To are fractions of the width, clamped to 0..1. For example, From 0.25
                // and To 0.75 on a 400-wide frame give a strip from 100 to 300. If To is below
                // From, the strip width becomes 0.
                double left = Math.Clamp(mask.From, 0, 1) * width;
                double right = Math.Clamp(mask.To, 0, 1) * width;
                return new RectangleGeometry(new Rect(left, 0, Math.Max(0, right - left), height));
            case TransitionMaskShape.Shrink:
            case TransitionMaskShape.Expand:
                // From scales half the diagonal, so at 1 the circle reaches the corners. For
                // example, a 300x400 frame has a diagonal of 500, so From 0.5 gives a radius of
                // 125.
                double radius = Math.Clamp(mask.From, 0, 1) * Math.Sqrt(width * width + height * height) / 2;
                var hole = new EllipseGeometry(new Point(width / 2, height / 2), radius, radius);
                // Expand shows only the circle, while Shrink keeps the frame with the circle cut
                // out of it.
                return mask.Shape == TransitionMaskShape.Expand
                    ? hole
                    : new CombinedGeometry(GeometryCombineMode.Exclude, frame, hole);
            default:
                return null;
        }
    }

    [ObservableProperty] private double _frameWidth;
    [ObservableProperty] private double _frameHeight;
    [ObservableProperty] private double _offsetX;
    [ObservableProperty] private double _offsetY;
    /// <summary>
    /// When false, zoom is reset, blur boxes are emptied and the text and image overlays are
    /// hidden.
    /// </summary>
    [ObservableProperty] private bool _showResult = true;
    [ObservableProperty] private double _opacity = 1;

    /// <summary>Picture-relative, already scaled: zoom moves the video, not the captions over it.</summary>
    [ObservableProperty] private double _zoomScale = 1;
    [ObservableProperty] private double _zoomOffsetX;
    [ObservableProperty] private double _zoomOffsetY;
    [ObservableProperty] private IReadOnlyList<BlurBox> _blurBoxes = Array.Empty<BlurBox>();
    [ObservableProperty] private ImageSource? _transitionFrame;
    [ObservableProperty] private double _transitionOpacity;
    [ObservableProperty] private TransitionMask _transitionMask = TransitionMask.Hidden;
    [ObservableProperty] private bool _textVisible;
    [ObservableProperty] private bool _imageVisible;
    [ObservableProperty] private Brush _textBrush = Brushes.White;

    /// <summary>Supplies the other side's picture by source time.</summary>
    public Func<double, ImageSource?>? FrameAt { get; set; }

    /// <summary>Hold zoom is a rendering decision, not a curve on the spec.</summary>
    public Func<bool>? HoldZoom { get; set; }

    /// <summary>Moves the picture clip and the playback speed to the given moment.</summary>
    public void Update(double sourceTime)
    {
        VideoEditSpec spec = _spec();
        // Speed and volume are set on the player directly rather than through bindings.
        _playback.SpeedRatio = VideoPreview.SpeedRatio(spec, sourceTime);
        _playback.Volume = VideoPreview.PlayerVolume(spec, sourceTime);

        Opacity = VideoPreview.Opacity(spec, sourceTime);

        var transition = VideoPreview.CutTransition(spec, sourceTime);
        // If the transition has no other side or FrameAt returns nothing, the mask is hidden and
        // its opacity is 0.
        ImageSource? other = transition.HasOther ? FrameAt?.Invoke(transition.OtherSourceTime) : null;
        TransitionFrame = other;
        TransitionMask = other is null ? TransitionMask.Hidden : transition.Mask();
        TransitionOpacity = other is null ? 0 : TransitionMask.Opacity;

        var picture = _picture();
        var frame = VideoPreview.Frame(picture.Width, picture.Height, spec.Crop, ShowResult);
        FrameWidth = frame.Width;
        FrameHeight = frame.Height;
        OffsetX = frame.OffsetX;
        OffsetY = frame.OffsetY;

        OverlayState overlay = _overlays();
        // Zoom, blur and text timing use the result time derived from the spec, not the source
        // time.
        double time = VideoPreview.ResultTime(spec, sourceTime);
        (ZoomScale, ZoomOffsetX, ZoomOffsetY) = ShowResult && HoldZoom?.Invoke() != true
            ? ZoomPan.View(spec.Zooms, time, frame.Width, frame.Height)
            : (1, 0, 0);
        var boxes = ShowResult
            ? VideoPreview.BlurBoxes(spec.Blurs, time, frame.Width, frame.Height)
            : (IReadOnlyList<BlurBox>)Array.Empty<BlurBox>();
        // The list is replaced only when its contents differ, so unchanged boxes raise no change
        // notification.
        if (!boxes.SequenceEqual(BlurBoxes)) BlurBoxes = boxes;

        // A TextTo that is not after TextFrom is passed as null.
        TextVisible = ShowResult && !string.IsNullOrWhiteSpace(overlay.Text)
            && VideoPreview.IsVisible(overlay.TextFrom, overlay.TextTo > overlay.TextFrom ? overlay.TextTo : null, time);
        ImageVisible = ShowResult && overlay.HasImage;
        VideoPreview.TryParseColor(overlay.TextColor, out var color);
        // Only the red, green and blue channels of the parsed color are used.
        TextBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
    }

    /// <summary>
    /// Re-runs Update at the current playback position so the toggle shows at once.
    /// </summary>
    partial void OnShowResultChanged(bool value) => Update(_playback.Position);
}
