using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    private IPlaybackMediaPlayer? OpenPlayer(string? assetId)
    {
        // A slide may name an asset that is no longer in the project (an undo removed the video, the file was
        // deleted). That is routine, not an error: there is nothing to play and the slide shows empty.
        Asset? asset = assetId is null ? null : Project?.FindAsset(assetId);
        // A resolver that is not set, or that gives no path, leaves the slide with nothing to
        // play, the same as a missing asset.
        string? path = asset is null ? null : AssetPathResolver?.Invoke(asset);
        if (path is null || !File.Exists(path)) return null;

        IPlaybackMediaPlayer player;
        try { player = PlaybackMediaFactory(path); }
        // The factory may throw rather than return null for media it cannot open. Do not crash the slide
        // presentation over media that will not open.
        catch (Exception ex) when (ex is InvalidOperationException or UriFormatException
                                    or IOException or NotSupportedException) { return null; }

        // The handler is detached again in CloseRun and CloseBackground before the player is
        // disposed, so each open pairs with one close.
        player.Opened += OnPlaybackMediaOpened;
        return player;
    }

    /// <summary>
    /// Some of a medium is unknown until its container is parsed — the duration above all. So the first
    /// answer syncs the playback media again.
    /// </summary>
    private void OnPlaybackMediaOpened(object? sender, EventArgs e) => SyncPlaybackMedia();

    /// <summary>
    /// The transport that keeps every medium honest about where it is. Called for the running slide and for the
    /// background layer, and cheap when the player is already where it should be, so it can run every pass.
    /// </summary>
    private static void Drive(IPlaybackMediaPlayer player, MediaCue cue, bool running)
    {
        // Volume is set on every pass, playing or not, so a volume change in the cue reaches a
        // paused player too.
        player.Volume = cue.Volume;

        if (running && cue.Playing)
        {
            // Play starts only from a stopped player, so a running player is never restarted on
            // each pass; only a drift past PlayingTolerance moves it.
            if (!player.IsPlaying)
            {
                // Resumes at exactly the position the cue declares.
                player.Position = cue.Position;
                player.Play();
            }
            else if (Math.Abs(player.Position - cue.Position) > PlayingTolerance)
            {
                // Reached by dragging the playhead mid-run, and by the declared position jumping.
                player.Position = cue.Position;
            }
        }
        else
        {
            // When the slide is not running or the cue is not playing, the player is held paused
            // at the cue's position, so scrubbing while stopped still shows the right frame.
            if (player.IsPlaying) player.Pause();
            if (Math.Abs(player.Position - cue.Position) > PausedTolerance)
                player.Position = cue.Position;
        }
    }

    /// <summary>
    /// Keeps the project's background audio in step with the slide: opens, replaces or closes its player as the
    /// enabled track changes, and drives it to the cue the timeline gives for this slide and time.
    /// </summary>
    private void SyncBackground(Project project, Slide slide, double t, bool running, bool slideMediaPlaying)
    {
        var background = project.BackgroundAudio;
        // Only the first track is played; reading Tracks[0] assumes an enabled background always
        // has at least one track.
        string? asset = background.IsEnabled ? background.Tracks[0] : null;

        // A change of track, or disabling it, closes the old player before any new one is opened,
        // so two background players never run at once.
        if (_backgroundRun is { } had && had.AssetId != asset) CloseBackground();
        if (asset is null) return;

        if (_backgroundRun is null)
        {
            var player = OpenPlayer(asset);
            // If the asset will not open, no run is kept and the next pass tries again.
            if (player is null) return;
            _backgroundRun = new MediaRun(player, asset);
        }

        var run = _backgroundRun;
        // The cue depends on the player's duration, which can still be unknown before the media
        // opens; the Opened handler calls this again once it is known.
        run.Cue = TimelineMedia.BackgroundAt(project, slide, t, run.Player.Duration, slideMediaPlaying);
        Drive(run.Player, run.Cue.Value, running);
    }

    /// <summary>
    /// Puts a presented playback video's picture into its object's frame. Idempotent: asking again while the
    /// surface is already in the same frame does nothing, so the same surface is not built twice.
    /// </summary>
    private void AttachSurface(VideoObject video, MediaRun run)
    {
        // A video with no element yet, for example before layout, simply gets no surface.
        if (_elements.GetValueOrDefault(video) is not { } element) return;

        // The element itself is the frame when it is a panel; when it is a border, the frame is the panel
        // inside that border.
        Panel? frame = element as Panel ?? (element as Border)?.Child as Panel;
        if (frame is null) return;

        // The surface counts as attached only while it is still a child of this same frame; a
        // rebuilt frame gets a new surface.
        if (run.Surface is not null && ReferenceEquals(run.Host, frame) && frame.Children.Contains(run.Surface)) return;

        // Any surface in a previous frame is removed first, so one run never leaves its picture in
        // two places.
        DetachSurface(run);
        Brush? brush = run.Player.CreateVideoBrush(StretchOf(video.Fit));
        // A player that gives no brush, such as one with audio only, leaves the frame as it is.
        if (brush is null) return;

        Grid group = new() { Background = Brushes.Black, IsHitTestVisible = false, Tag = "playback-video" };

        // A 360 video whose player draws a DrawingBrush is wrapped as a panorama. Every other one keeps the
        // stretch-to-the-box brush.
        if (Video360.IsSphere(video)
            && brush is DrawingBrush sphere
            && _nodeMap.TryGetValue(video, out var node))
        {
            // The panorama is laid out for the node's current size, so a resize needs a new
            // surface to follow it.
            group.Children.Add(Video360Surface(video, sphere.Drawing, node.Rect.Width, node.Rect.Height));
        }
        else
        {
            group.Children.Add(new Rectangle { Fill = brush });
        }

        // Placed under the controls when they are shown, so the surface never paints over them.
        int i = video.ShowControls && frame.Children.Count > 0 ? frame.Children.Count - 1 : frame.Children.Count;
        frame.Children.Insert(i, group);
        run.Surface = group;
        run.Host = frame;
    }

    /// <summary>
    /// Lays a player's equirectangular picture out as the view of a 360 video. Each cell of the view is filled
    /// with its part of the frame, split in two where it crosses the panorama seam.
    /// </summary>
    public static FrameworkElement Video360Surface(VideoObject video, Drawing frame, double w, double h)
    {
        // Width and height are at least 1, which keeps the aspect ratio below finite and free of
        // division by zero.
        w = Math.Max(1, w);
        h = Math.Max(1, h);
        var group = new Canvas { Width = w, Height = h, ClipToBounds = true, IsHitTestVisible = false,
                                 Tag = "playback-video-360" };

        double aspect = w / h;
        double vfov = PanoramaMath.CoverFov(video.InitialFov, aspect);

        // A stereo file holds a picture for each eye; only the first eye's part of the frame is shown.
        var (ox, oy, ow, oh) = video.Stereo switch
        {
            VideoStereoLayout.TopBottom => (0d, 0d, 1d, 0.5),

            VideoStereoLayout.SideBySide => (0d, 0d, 0.5, 1d),
            _ => (0d, 0d, 1d, 1d),
        };

        // One cell of the view: the given part of the frame, drawn into the given rectangle of the surface.
        void Cell(double u, double v, double cw, double ch, double x, double y, double dw, double dh)
        {
            // Every cell shares the player's one Drawing, so all cells show the same live frame.
            var brush = new DrawingBrush(frame)
            {
                Viewbox = new Rect(ox + u * ow, oy + v * oh,
                                   Math.Max(1e-6, cw * ow), Math.Max(1e-6, ch * oh)),
                ViewboxUnits = BrushMappingMode.RelativeToBoundingBox,
                Stretch = Stretch.Fill,
            };

            var cell = new System.Windows.Shapes.Rectangle
            {
                // The over-draw hides the faint seams where adjacent cells' rounding disagrees by a fraction.
                Width = dw + 0.6,
                Height = dh + 0.6,
                Fill = brush,
            };

            Canvas.SetLeft(cell, x);
            Canvas.SetTop(cell, y);
            group.Children.Add(cell);
        }

        foreach (var c in PanoramaMath.ViewCells(video.InitialYaw, video.InitialPitch, vfov, aspect, Video360Columns, 8))
        {
            double rx = c.X0 * w, ry = c.Y0 * h, rw = (c.X1 - c.X0) * w, rh = (c.Y1 - c.Y0) * h;
            // A cell reaching past the bottom of the frame takes only the part that is there.
            double hy = Math.Min(c.Height, 1 - c.V);

            if (c.U + c.Width <= 1)
            {
                Cell(c.U, c.V, c.Width, hy, rx, ry, rw, rh);
                continue;
            }

            // A cell crossing the panorama seam is drawn in two parts: the end of the frame, then its start.
            double first = (1 - c.U) / c.Width;
            Cell(c.U, c.V, 1 - c.U, hy, rx, ry, rw * first, rh);
            Cell(0, c.V, c.U + c.Width - 1, hy, rx + rw * first, ry, rw * (1 - first), rh);
        }

        return group;
    }

    /// <summary>
    /// Any fit other than Cover or Stretch shows the whole picture letterboxed.
    /// </summary>
    private static Stretch StretchOf(MediaFit fit) => fit switch
    {
        MediaFit.Cover => Stretch.UniformToFill,
        MediaFit.Fill => Stretch.Fill,
        _ => Stretch.Uniform,
    };

    /// <summary>
    /// Releases the surface from a run's frame. The element itself belongs to <see cref="_elements"/> and is fixed:
    /// only the content that fills it changes, which is why the surface is a child and not the element.
    /// </summary>
    private static void DetachSurface(MediaRun run)
    {
        if (run.Surface is { } surface && run.Host is { } host) host.Children.Remove(surface);
        run.Surface = null;
        run.Host = null;
    }

    private void CloseRun(MediaObject m)
    {
        // Closing a media object that has no open run does nothing, so it can be called more than
        // once.
        if (!_mediaRuns.Remove(m, out var run)) return;

        DetachSurface(run);
        run.Player.Opened -= OnPlaybackMediaOpened;
        run.Player.Dispose();
    }

    private void CloseBackground()
    {
        var run = _backgroundRun;
        if (run is null) return;

        _backgroundRun = null;
        run.Player.Opened -= OnPlaybackMediaOpened;
        run.Player.Dispose();
    }

    /// <summary>
    /// Releases every open player and the decoders behind them, the slide media and the background alike.
    /// </summary>
    public void ClosePlaybackMedia()
    {
        // The keys are copied first because CloseRun removes entries from the dictionary during
        // the loop.
        foreach (var m in _mediaRuns.Keys.ToList()) CloseRun(m);
        CloseBackground();
    }
}
