using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The drawing surface for a slide. Renders a <see cref="Slide"/>'s objects and lets the
/// user edit them; every edit goes to <see cref="Undo"/> as a command.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas,
    IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Finish looking around a 360 image. A changed look becomes the object's start view in
    /// one undo step; a cancelled or unchanged look puts the object's own view back.
    /// </summary>
    public void EndPanoramaLook(bool cancel)
    {
        // Clearing _look before anything else means a second call returns at once, and the look
        // cannot be committed twice.
        if (_look is not var (obj, view, bitmap, frame, oldYaw, oldPitch, yaw, pitch)) return;
        _look = null;

        // A change of 0.05 degrees or less on both axes counts as no change, so a click without a
        // drag leaves no undo step.
        bool changed = Math.Abs(yaw - oldYaw) > 0.05 || Math.Abs(pitch - oldPitch) > 0.05;
        if (cancel || !changed || Undo is null)
        {
            // Put the object's own view back.
            if (_nodeMap.TryGetValue(obj, out var node))
                EmbedVisuals.ShowPanoramaView(frame, view, bitmap, oldYaw, oldPitch,
                    node.Rect.Width, node.Rect.Height, false);
            return;
        }
        // SealMerge on both sides of Execute keeps this batch from merging with the edits before
        // or after it, so one undo restores the old view.
        Undo.SealMerge();
        Undo.Execute(new PropertyBatchCommand("Set 360 Start View",
        [
            ShapeCommands.PlainWrite(obj, "InitialYaw", Math.Round(yaw, 1)),
            ShapeCommands.PlainWrite(obj, "InitialPitch", Math.Round(pitch, 1))
        ]));
        Undo.SealMerge();
        FlushUpdate();
    }

    private static Button CreatePanoramaButton()
    {
        var image = new Image
        {
            Width = 20, Height = 20,
            Source = Application.Current?.TryFindResource("Icon.Preview3D") as ImageSource
        };
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        var button = new Button
        {
            Width = EditButtonSize,
            Height = EditButtonSize,
            Padding = new Thickness(0),
            Command = EditPanoramaCommand,
            Cursor = Cursors.Hand,
            ToolTip = "Open 3D Editor: look around, set the start view and add hotspots",
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235)),
            BorderThickness = new Thickness(1.5),
            Template = PanoramaButtonTemplate(),
            Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.3 },
            Content = image
        };
        AutomationProperties.SetName(button, "Open 3D Editor");
        AutomationProperties.SetAutomationId(button, "OpenPanoramaEditorOnCanvas");
        // Pointer and keyboard both run the command directly.
        button.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // With no command, or one that can run, the click executes. The event is always marked
            // handled, so the button's own click handling never runs as well.
            if (button.Command?.CanExecute(button.CommandParameter) ?? true)
                button.Command?.Execute(button.CommandParameter);
            e.Handled = true;
        };
        button.KeyDown += (_, e) =>
        {
            if (e.Key is Key.Enter or Key.Space)
            {
                button.Command?.Execute(button.CommandParameter);
                e.Handled = true;
            }
        };
        return button;
    }

    private static ControlTemplate PanoramaButtonTemplate()
    {
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        // A corner radius of 17 is larger than half of a 20-pixel icon plus padding, so the border
        // draws as a pill or circle whatever EditButtonSize is.
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(17));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(presenter);
        template.VisualTree = border;
        return template;
    }

    // ---- picture editing ---------------------------------------------------------------------

    /// <summary>
    /// A one-shot eye-dropper over the selected picture. Nothing is committed until a real
    /// click lands on a visible, non-transparent pixel.
    /// </summary>
    public event EventHandler? PictureColorPickChanged;

    public bool PictureColorPickMode
    {
        get => _pictureColorPick;
        set
        {
            if (_pictureColorPick == value)
                return;
            _pictureColorPick = value;
            PictureColorPickChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The single picture being edited, if exactly one unlocked image with an asset is selected.</summary>
    private (ImageObject Image, SceneNode Node)? SinglePicture()
    {
        if (Selection is { Count: 1 } sel
            && sel.Primary is ImageObject img
            && !img.Locked
            && img.AssetId is not null
            && _nodeMap.TryGetValue(img, out var node))
        {
            return (img, node);
        }
        return null;
    }

    /// <summary>The straight colour under a surface point, in the picture's own pixel layer.
    /// A transparent pixel answers null: a pick there would ask for a colour the viewer can
    /// never see.</summary>
    public string? PictureColorAt(Point screen)
    {
        var picked = PicturePickAt(screen);
        return picked?.Color;
    }

    /// <summary>The straight colour and normalised position under a surface point.</summary>
    private (string Color, double X, double Y)? PicturePickAt(Point screen)
    {
        if (SinglePicture() is not var (img, node))
            return null;
        var asset = Project?.FindAsset(img.AssetId);
        if (asset is null || AssetPathResolver?.Invoke(asset) is not string path || !InsideRotated(node, screen))
            return null;
        if (SlideRenderer.LoadImage(path) is not { } source)
            return null;

        var local = FrameLocal(node, screen);
        var pixel = PicturePixelMap.SourcePixel(img, node.Rect.Width, node.Rect.Height,
            source.PixelWidth, source.PixelHeight, local.X, local.Y);
        if (pixel is not var (sourceX, sourceY))
            return null;

        var bytes = new byte[4];
        // The source is converted to Bgra32 before the single-pixel crop, so the four bytes always
        // come in B, G, R, A order whatever the file's own format is.
        new CroppedBitmap(
            new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0),
            new Int32Rect(sourceX, sourceY, 1, 1)).CopyPixels(bytes, 4, 0);
        // Pixels with alpha under 8 count as transparent, so a pick there returns null and commits
        // nothing.
        if (bytes[3] < 8)
            return null;
        // The hex string is built as #RRGGBB from the Bgra32 byte order (index 2 red, 1 green, 0
        // blue); alpha is dropped, so the colour stored is the straight colour.
        var color = $"#{bytes[2]:X2}{bytes[1]:X2}{bytes[0]:X2}";
        // The seed position is the centre of the source pixel, normalised to 0..1. In a
        // 200-pixel-wide image, pixel 49 gives (49 + 0.5) / 200 = 0.2475.
        return (color, (sourceX + 0.5) / source.PixelWidth, (sourceY + 0.5) / source.PixelHeight);
    }

    public Point SlideToSurfacePoint(Point slide)
    {
        return ToSurface(slide);
    }

    /// <summary>Pick the key colour at a surface point, then leave the mode: the source is
    /// the clicked pixel's own hue and its exact position, so the viewer's key lines up.
    /// Returns false when the point is not over a key-able pixel.</summary>
    public bool PickPictureColorAt(Point screen)
    {
        var picked = PicturePickAt(screen);
        // The picture is read again here, apart from the pick. If the selection no longer holds a
        // single picture, img is null and nothing is committed.
        var (img, _) = SinglePicture() ?? (null!, default);
        // The mode is left before the result is checked, so a click that misses a key-able pixel
        // still ends the eye-dropper.
        PictureColorPickMode = false;
        if (picked is not var (color, posX, posY) || img is null || Undo is null)
            return false;
        // Sealing on both sides keeps the three writes together as one undo step that no
        // neighbouring edit can merge into.
        Undo.SealMerge();
        Undo.Execute(new CompositeCommand("Set Transparent Color",
        [
            SetPropertyCommand.Create(img, nameof(ImageObject.TransparentColor), color),
            SetPropertyCommand.Create(img, nameof(ImageObject.TransparentSeedX), posX),
            SetPropertyCommand.Create(img, nameof(ImageObject.TransparentSeedY), posY)
        ]));
        Undo.SealMerge();
        FlushUpdate();
        return true;
    }

    private bool TryPictureColorPickMouseDown(Point screen, MouseButtonEventArgs e)
    {
        if (!_pictureColorPick)
            return false;
        PickPictureColorAt(screen);
        e.Handled = true;
        return true;
    }

    private bool PictureColorPickKeyDown(Key key)
    {
        if (!_pictureColorPick || key != Key.Escape)
            return false;
        PictureColorPickMode = false;
        return true;
    }

    // ---- timeline playback -------------------------------------------------------------------
    public double PlaybackTime
    {
        get => (double)GetValue(PlaybackTimeProperty);
        set => SetValue(PlaybackTimeProperty, value);
    }

    public bool IsTimelinePlayback
    {
        get => !double.IsNaN(PlaybackTime);
    }

    public PlaybackFrame? PlaybackFrameOf(SlideObject obj)
    {
        return _playbackFrames.TryGetValue(obj, out var frame) ? frame : null;
    }

    /// <summary>The rendered element for a model object (the surface the playback moves), or
    /// null when there is none.</summary>
    public FrameworkElement? VisualOf(SlideObject obj)
    {
        return _elements.GetValueOrDefault(obj);
    }

    private void OnPlaybackTimeChanged(double oldValue, double newValue)
    {
        if (double.IsNaN(newValue))
        {
            if (!double.IsNaN(oldValue))
                EndPlaybackView();
            return;
        }
        // This is the move from editing into playback: stop any preview, flush a queued rebuild so
        // the nodes match the model, then hide the editing overlays.
        if (double.IsNaN(oldValue))
        {
            StopPreview();
            if (_updateQueued)
                FlushUpdate();
            _overlay.Visibility = Visibility.Hidden;
            _editorHost.Visibility = Visibility.Hidden;
            UpdateEditButton();
        }
        ApplyPlaybackFrame();
    }

    private void EndPlaybackView()
    {
        ClosePlaybackMedia();
        RestorePlaybackVisuals();
        _playback = null;
        _overlay.Visibility = Visibility.Visible;
        _editorHost.Visibility = Visibility.Visible;
        UpdateEditButton();
        _overlay.InvalidateVisual();
    }

    private void RestorePlaybackVisuals()
    {
        // Each element goes back to the transform, origin, opacity, clip, effect and visibility
        // recorded the first time playback touched it.
        foreach (var (el, orig) in _playbackOriginals)
        {
            el.RenderTransform = orig.Transform;
            el.RenderTransformOrigin = orig.Origin;
            el.Opacity = orig.Opacity;
            el.Clip = orig.Clip;
            el.Effect = orig.Effect;
            el.Visibility = orig.Visibility;
        }
        // A 3D model turned during playback is reset to its own stored view, because the live
        // rotation lives outside the saved render properties.
        foreach (var (el, o3d) in _turned)
            Model3DVisuals.SetLiveRotation(el, o3d.GetView());
        _turned.Clear();
        _playbackOriginals.Clear();
        _playbackFrames.Clear();
    }

    private void RefreshPlaybackAfterUpdate()
    {
        // After a rebuild the elements may be new, so only visibility is put back on the old ones.
        // The records are dropped and captured again when the frame is applied.
        foreach (var (el, orig) in _playbackOriginals)
            el.Visibility = orig.Visibility;
        _turned.Clear();
        _playbackOriginals.Clear();
        _playbackFrames.Clear();
        ApplyPlaybackFrame();
    }

    private void ApplyPlaybackFrame()
    {
        if (!IsTimelinePlayback || EffectiveActiveLayer is not { } layer)
            return;
        // A new TimelinePlayback is made whenever the slide size changes, because it is built from
        // the stage width and height.
        if (_playback is null || _playbackStage != _slideSize)
        {
            _playback = new TimelinePlayback(_slideSize.Width, _slideSize.Height);
            _playbackStage = _slideSize;
        }

        double t = PlaybackTime, duration = layer.Duration;
        foreach (var node in _nodes)
        {
            // Only nodes on the active layer are animated. Nodes elsewhere keep their edit-time
            // look.
            if (!ReferenceEquals(node.Layer, layer))
                continue;
            var obj = node.Object;
            var frame = _playback.FrameAt(obj, t, duration, node.Rect.X, node.Rect.Y, node.Rect.Width, node.Rect.Height);
            // A child is seen through its group: the group's arrival moves it too.
            if (node.Parent is { } groupNode && _playbackFrames.TryGetValue(groupNode, out var groupFrame))
                frame = !groupFrame.Visible ? PlaybackFrame.Off
                    : frame with
                    {
                        Opacity = frame.Opacity * groupFrame.Opacity,
                        OffsetX = frame.OffsetX + groupFrame.OffsetX,
                        OffsetY = frame.OffsetY + groupFrame.OffsetY
                    };
            _playbackFrames[obj] = frame;
            if (_elements.GetValueOrDefault(obj) is { } el)
                Apply(el, frame, obj as Model3DObject);
            // The mirror fades and disappears with its object, so the reflection cannot
            // occupy a space its object has left.
            if (_reflections.GetValueOrDefault(obj) is { } reflection)
                Apply(reflection, frame.Visible
                    ? frame with { ScaleX = 1, ScaleY = 1, RotateDeg = 0, Clip = RevealClip.None, Turn = null }
                    : frame);
        }
        SyncPlaybackMedia();
    }

    private void Apply(FrameworkElement el, PlaybackFrame f, Model3DObject? o3d = null)
    {
        // The original state is captured only once, so later frames always start from the
        // edit-time look and not from the previous frame.
        if (!_playbackOriginals.TryGetValue(el, out var orig))
        {
            _playbackOriginals[el] = orig = new PlaybackOriginal(el.RenderTransform, el.RenderTransformOrigin,
                el.Opacity, el.Clip, el.Effect, el.Visibility);
        }

        if (!f.Visible)
        {
            // Only visibility is changed here. Opacity, transform and the rest are left as they
            // were until the element shows again.
            el.Visibility = Visibility.Hidden;          // hidden / not yet arrived
            return;
        }

        el.Visibility = orig.Visibility;
        // A turn is the model's own rotation, eased: the pose moves but the size and the
        // place it stands do not, because the quad behind it never resizes.
        if (o3d is not null && (f.Turn is not null || _turned.ContainsKey(el)))
        {
            Model3DVisuals.SetLiveRotation(el, o3d.GetView(),
                f.Turn is { } turn ? ModelViewMath.Multiply3(turn, ModelViewMath.RotationMatrix(o3d.RotationX, o3d.RotationY, o3d.RotationZ)) : null);
            if (f.Turn is null)
                _turned.Remove(el);
            else
                _turned[el] = o3d;
        }
        if (f.IsNeutral)
        {
            el.RenderTransform = orig.Transform;
            el.RenderTransformOrigin = orig.Origin;
            el.Opacity = orig.Opacity;
            el.Clip = orig.Clip;
            el.Effect = orig.Effect;
            return;
        }

        // Scaling and rotation happen about the element's own centre so it grows on the spot.
        var group = new TransformGroup();
        var baseTransform = orig.Transform;
        // The element's own transform comes first in the group, so the animated scale, rotation
        // and offset add to it instead of replacing it.
        if (baseTransform is not null && !ReferenceEquals(baseTransform, Transform.Identity))
            group.Children.Add(baseTransform.CloneCurrentValue());
        group.Children.Add(new ScaleTransform(f.ScaleX, f.ScaleY));
        if (f.RotateDeg != 0)
            group.Children.Add(new RotateTransform(f.RotateDeg));
        group.Children.Add(new TranslateTransform(f.OffsetX, f.OffsetY));

        // The origin is set to the centre, so the scale and rotation work about the middle of the
        // element.
        el.RenderTransformOrigin = new Point(0.5, 0.5);
        el.RenderTransform = group;
        // Frame opacity is clamped to 0..1 and multiplied by the original, so a half-transparent
        // object fading in never becomes more opaque than it was.
        el.Opacity = orig.Opacity * Math.Clamp(f.Opacity, 0, 1);
        // When no reveal clip is in play, the element keeps its own clip.
        el.Clip = ClipOf(f.Clip, el.Width, el.Height) ?? orig.Clip;
        // The glow grows with HueDeg up to full blur at 70. For example, HueDeg 35 gives a blur of
        // 9. A value of 1 or less keeps the original effect.
        el.Effect = f.HueDeg > 1
            ? new DropShadowEffect { Color = Colors.Gold, BlurRadius = 18 * Math.Min(1, f.HueDeg / 70),
                ShadowDepth = 0, Opacity = 0.9 }
            : orig.Effect;
    }

    private static Geometry? ClipOf(RevealClip c, double w, double h)
    {
        // With NaN width or height, for example an auto-sized element, no clip can be built, so
        // the caller falls back to the original clip.
        if (c.IsNone || double.IsNaN(w) || double.IsNaN(h))
            return null;
        if (!double.IsNaN(c.Circle))
        {
            // Circle is a CSS circle() percentage, of the diagonal over √2 as the player draws it, so
            // 71 just reaches the corners. For a 300×400 element that is 0.71 × 500 / √2 ≈ 251.
            double radius = c.Circle / 100.0 * Math.Sqrt(w * w + h * h) / Math.Sqrt(2);
            return new EllipseGeometry(new Point(w / 2, h / 2), radius, radius);   // iris wipe
        }
        double l = c.Left * w, t = c.Top * h;
        // Left, Top, Right and Bottom are fractions of the size. Width and height are floored at 0
        // so that insets overlapping each other cannot give a negative rect.
        return new RectangleGeometry(new Rect(l, t, Math.Max(0, w - l - c.Right * w), Math.Max(0, h - t - c.Bottom * h)));
    }

    // ---- playback media ----------------------------------------------------------------------
    public bool PlaybackRunning
    {
        get => (bool)GetValue(PlaybackRunningProperty);
        set => SetValue(PlaybackRunningProperty, value);
    }

    /// <summary>Creates a media player for an asset path.</summary>
    public Func<string, IPlaybackMediaPlayer?>? PlaybackMediaFactory { get; set; }

    /// <summary>The player a media object is driven by during playback, if one has opened.</summary>
    public IPlaybackMediaPlayer? PlaybackPlayerOf(MediaObject media)
    {
        return _mediaRuns.GetValueOrDefault(media)?.Player;
    }

    /// <summary>The slide's own background track, if one has opened for playback.</summary>
    public IPlaybackMediaPlayer? PlaybackBackgroundPlayer
    {
        get => _backgroundRun?.Player;
    }

    /// <summary>The element painting a video during playback, if one is open.</summary>
    public FrameworkElement? PlaybackVideoSurfaceOf(VideoObject video)
    {
        return _mediaRuns.GetValueOrDefault(video)?.Surface;
    }

    /// <summary>How many players are open right now (media plus the background track).</summary>
    public int PlaybackMediaCount
    {
        get => _mediaRuns.Count + (_backgroundRun is null ? 0 : 1);
    }

    /// <summary>Bring every playback player into line with the clock: the slide's own background
    /// track and each audio/video on the playing layer (its scheduled span, its play/pause state,
    /// and its position once the stream is open). Runs on every playback tick; a no-op while
    /// playback is not presenting, and re-entrancy-guarded because opening a player raises
    /// Opened, which refreshes the frame.</summary>
    private void SyncPlaybackMedia()
    {
        if (_syncingMedia)
            return;
        // Leaving playback, or losing the project, slide or layer, closes every player, so nothing
        // keeps playing after the view ends.
        if (!IsTimelinePlayback || Project is not { } project || Slide is not { } slide || EffectiveActiveLayer is not { } layer)
        {
            ClosePlaybackMedia();
            return;
        }

        _syncingMedia = true;
        try
        {
        double t = PlaybackTime;
        bool running = PlaybackRunning;
        var live = new HashSet<MediaObject>(ReferenceEqualityComparer.Instance);
        bool keepAudible = false;
        foreach (var node in _nodes)
        {
            if (!ReferenceEquals(node.Layer, layer) || node.Object is not MediaObject media
                || !TimelineMedia.PlaysOnTimeline(media) || RunFor(media) is not { } run)
                continue;
            live.Add(media);
            var cue = TimelineMedia.At(media, t, layer.Duration, run.Player.Duration);
            // A media that has not arrived keeps its source loaded but does not sound until it does.
            if (node.Parent is not null && _playbackFrames.TryGetValue(media, out var frame) && !frame.Visible)
                cue = cue with { Playing = false };
            run.Cue = cue;
            Drive(run.Player, cue, running);
            // This records whether any layer media is actually sounding, and passes that to the
            // background track.
            keepAudible |= cue.Playing;
            if (media is VideoObject video)
                AttachSurface(video, run);
        }
        // Players whose media left the layer or stopped qualifying are closed. ToList copies the
        // keys first, because CloseRun changes _mediaRuns during the loop.
        foreach (var key in _mediaRuns.Keys.Where(k => !live.Contains(k)).ToList())
            CloseRun(key);
        SyncBackground(project, slide, t, running, keepAudible);
        }
        finally
        {
            _syncingMedia = false;
        }
    }

    /// <summary>The open run for a media object, opening one if its asset is on disk. Null when
    /// the asset is missing: that media simply stays silent during playback.</summary>
    private MediaRun? RunFor(MediaObject m)
    {
        if (_mediaRuns.TryGetValue(m, out var run))
        {
            // The media's asset can change mid-frame (the producer picks another source);
            // a run left on the old asset would keep sounding the wrong file.
            if (run.AssetId == m.AssetId)
                return run;
            CloseRun(m);
        }
        // A null player leaves no entry, so the open is tried again on the next tick.
        return OpenPlayer(m.AssetId) is not { } player ? null : _mediaRuns[m] = new MediaRun(player, m.AssetId);
    }
}
