/*
 * Handles freehand motion-path drawing and live animation preview for slide objects. Pen drags
 * collect points in slide coordinates, and on release the stroke is fitted into a freeform motion
 * path that is added through the command pipeline. A preview builds timed tracks from the object's
 * emphasis and path animations, plus model-only entrance and exit effects for 3D models, and saves
 * the element's original visuals in a run. A timer-driven tick combines all started tracks into
 * one pose and applies it to the element, and StopPreview puts the saved visuals back.
 */
using System.Windows.Automation.Peers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using C = NortaRo.Core.Model;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Layout;
using System.Linq;
using System.Windows.Media.Animation;
using NortaRo.Wpf.Rendering;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Import;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
    ITableTarget, ITablePenTarget, ITextEditTarget
{
    private void PenMove(Point p)
    {
        // A null point list means no stroke is in progress, so moves outside a drag are ignored.
        if (_penPoints is null) return;
        var s = ToSurface(p);
        // Points closer than 2 units to the last kept point, measured after ToSurface conversion,
        // are dropped, which thins the stroke.
        if ((s - ToSurface(_penPoints[^1])).Length < 2) return;
        _penPoints.Add(p);
        _overlay.InvalidateVisual();
    }

    private void PenEnd()
    {
        var pts = _penPoints;
        // The list is cleared before capture is released, so any later move is ignored.
        _penPoints = null;
        _surface.ReleaseMouseCapture();
        // If no path was created, the overlay is only redrawn to erase the stroke.
        if (pts is null || !DrawMotionPath(pts)) _overlay.InvalidateVisual();
        else PathDrawMode = false;   // auto-disarm so the next drag drags again
    }

    public bool DrawMotionPath(IReadOnlyList<Point> slidePoints)
    {
        // Fails unless there are at least two points and SingleAnimatable yields an object and
        // node.
        if (slidePoints.Count < 2 || SingleAnimatable() is not var (obj, node)) return false;
        var origin = slidePoints[0];
        // A stroke whose total length is under 8 is rejected. For example, (0,0),(3,4),(3,7) has
        // length 5+3=8 and is accepted.
        if (slidePoints.Zip(slidePoints.Skip(1), (a, b) => (b - a).Length).Sum() < 8) return false;
        // Points are made relative to the first point before fitting with the slide size and a
        // value of 3.
        var nodes = PathFitting.Fit(slidePoints.Select(q => (q.X - origin.X, q.Y - origin.Y)).ToList(),
            _slideSize.Width, _slideSize.Height, 3);
        var spec = new MotionPathSpec { Kind = MotionPathKind.Freeform, Name = MotionPathFactory.Label(MotionPathKind.Freeform), Nodes = nodes };
        // SealMerge is called on both sides of Execute, so the add forms its own undo merge
        // boundary.
        Undo?.SealMerge();
        Execute(AnimationCommands.AddPath(obj, spec));
        Undo?.SealMerge();
        ActivePathId = spec.Id;   // the fitted path becomes the editable one (Alter Path)
        _overlay.InvalidateVisual();
        AnimationEdited?.Invoke(this, EventArgs.Empty);
        return true;
    }

    // ---------------------------------------------------------------- preview

    public double[]? PreviewRotation { get; private set; }

    /// <summary>Advances an in-flight preview to the current clock time (also driven by a timer).</summary>
    public void TickPreview() => OnPreviewTick(this, EventArgs.Empty);

    public bool IsPreviewing => _preview is not null || _zoomPreview is not null;

    public bool PreviewAnimation(C.SlideObject obj, string? animationId = null)
    {
        // Stopping first restores any previous preview's visuals before new originals are
        // captured.
        StopPreview();
        if (obj is C.ZoomRegionObject zr) return PreviewZoomRegion(zr);
        // Returns false without starting anything when the object has no rendered element or
        // layout node.
        if (!_elements.TryGetValue(obj, out var element) || element is null
            || !_nodeMap.TryGetValue(obj, out var node))
            return false;

        var w = node.Rect.Width;
        var h = node.Rect.Height;
        var stage = _slideSize;
        var tracks = new List<PreviewTrack>();

        // With a null id every emphasis plays at its own start time. With an id only the match
        // plays, starting at 0.
        foreach (var spec in obj.Timeline.Emphasis.Where(a => animationId is null || a.Id == animationId))
        {
            var copy = spec;
            // The 3D depth function is supplied only for a 3D model whose emphasis kind is
            // model-only.
            Func<double, NortaRo.Core.Models3D.DepthFrame?>? clean3d =
                obj is C.Model3DObject && NortaRo.Core.Models3D.Model3DEffects.IsModelOnly(spec.Kind)
                    ? t => NortaRo.Core.Models3D.Model3DPreview.Emphasis(copy, t) : null;
            // Each track's duration is capped at 30 seconds.
            tracks.Add(new PreviewTrack(spec.Id,
                animationId is null ? spec.Start : 0, Math.Min(spec.TotalDuration, 30),
                t => AnimationPreview.Emphasis(copy, t, w, h), clean3d));
        }
        foreach (var spec in obj.Timeline.Paths.Where(a => animationId is null || a.Id == animationId))
        {
            var copy = spec;
            // The path is sampled once here, so each tick only evaluates the prepared samples.
            var samples = PathSampler.Sample(copy,
                PathSampler.SuggestedSampleCount(copy), stage.Width, stage.Height);
            tracks.Add(new PreviewTrack(spec.Id,
                animationId is null ? spec.Start : 0, Math.Min(AnimationPreview.TotalDuration(copy), 30),
                t => AnimationPreview.Path(samples, copy, t, stage.Width, stage.Height, node.Rect.X, node.Rect.Y)));
        }

        // A selected 3D model also previews its model-only Entrance (first) and Exit (after
        // the other tracks), held as extra tracks so the player picks them up too.
        if (obj is C.Model3DObject && animationId is null) Add3DEntranceAndExit(obj, tracks, w, h);

        if (tracks.Count == 0) return false;
        // End is the latest track finish. Tracks (start 0, 2s) and (start 1.5, 1s) give End 2.5.
        _preview = new PreviewRun
        {
            Object = obj,
            Element = element,
            Tracks = tracks,
            OriginalTransform = element.RenderTransform,
            OriginalOrigin = element.RenderTransformOrigin,
            OriginalOpacity = element.Opacity,
            OriginalEffect = element.Effect,
            End = tracks.Max(t => t.Start + t.Duration),
        };
        PreviewTimer.Start();
        UpdateEditButton();
        return true;
    }

    private static void Add3DEntranceAndExit(C.SlideObject obj, List<PreviewTrack> tracks, double w, double h)
    {
        var tl = obj.Timeline;

        if (NortaRo.Core.Models3D.Model3DEffects.IsModelOnly(tl.Entrance.Effect))
        {
            var spec = tl.Entrance;
            // A duration of zero or less falls back to 0.5 seconds.
            double d = spec.Duration > 0 ? spec.Duration : 0.5;
            tracks.Insert(0,
                new PreviewTrack("entrance", 0, d,
                    t => FlatOf(NortaRo.Core.Models3D.Model3DPreview.EntranceOrExit(spec, t, false), w, h),
                    t => NortaRo.Core.Models3D.Model3DPreview.EntranceOrExit(spec, t, false)));
        }

        if (NortaRo.Core.Models3D.Model3DEffects.IsModelOnly(tl.Exit.Effect))
        {
            var spec = tl.Exit;
            double d = spec.Duration > 0 ? spec.Duration : 0.5;
            // Exit begins when the latest finite track ends, and infinite durations count as 0.
            // Tracks (0, 2s) and (1, ∞) give a start of 2.
            double start = tracks.Count == 0 ? 0 : tracks.Max(x => x.Start + (double.IsFinite(x.Duration) ? x.Duration : 0));
            tracks.Add(new PreviewTrack("exit", start, d,
                t => FlatOf(NortaRo.Core.Models3D.Model3DPreview.EntranceOrExit(spec, t, true), w, h),
                t => NortaRo.Core.Models3D.Model3DPreview.EntranceOrExit(spec, t, true)));
        }
    }

    /// <summary>
    /// Turns percentage offsets into pixels, so TranslateXPct 50 with w 200 gives 100. A null frame
    /// gives the neutral pose.
    /// </summary>
    private static PreviewPose FlatOf(NortaRo.Core.Models3D.DepthFrame? f, double w, double h) =>
        f is { } d
            ? new PreviewPose(d.Opacity ?? 1, d.Scale ?? 1, 0,
                (d.TranslateXPct ?? 0) / 100 * w, (d.TranslateYPct ?? 0) / 100 * h, 0, 1)
            : PreviewPose.Neutral;

    public void StopPreview()
    {
        StopZoomPreview();
        StopTransitionPreview();
        var run = _preview;
        if (run is null) return;
        _preview = null;
        PreviewTimer.Stop();
        UpdateEditButton();
        // Restores the transform, origin, opacity and effect captured when the run began.
        run.Element.RenderTransform = run.OriginalTransform;
        run.Element.RenderTransformOrigin = run.OriginalOrigin;
        run.Element.Opacity = run.OriginalOpacity;
        run.Element.Effect = run.OriginalEffect;
        // Passing null clears the live rotation shown during preview.
        if (run.Object is C.Model3DObject model)
            Model3DVisuals.SetLiveRotation(run.Element, model.GetView(), null);
    }

    private void OnPreviewTick(object? sender, EventArgs e)
    {
        var run = _preview;
        // A tick arriving after the run was cleared only stops the timer.
        if (run is null) { PreviewTimer.Stop(); return; }
        double t = run.Clock.Elapsed.TotalSeconds;
        // Past End the run stops and the element is restored.
        if (t > run.End) { StopPreview(); return; }
        var pose = PreviewPose.Neutral;
        // Accumulate any 3-D model effect's spin separately, applied in
        // ModelViewMath.Multiply3(effect, base) order; 2D-layer effects ride on the transform.
        double[]? previewSpin = null;
        foreach (var track in run.Tracks)
        {
            double local = t - track.Start;
            // Tracks not yet started are skipped. Finished tracks are still evaluated, with a
            // local time beyond their duration.
            if (local < 0) continue;
            var depth = track.Depth?.Invoke(local);
            // The first depth frame starts from the model's own rotation. Each later one is
            // multiplied onto the accumulated spin.
            if (depth is { } d && run.Object is C.Model3DObject m3)
            {
                var fx = NortaRo.Core.Models3D.ModelViewMath.RotationMatrix(d.Rx, d.Ry, d.Rz);
                var basePos = NortaRo.Core.Models3D.ModelViewMath.RotationMatrix(
                    m3.RotationX, m3.RotationY, m3.RotationZ);
                previewSpin = NortaRo.Core.Models3D.ModelViewMath.Multiply3(fx,
                    previewSpin ?? basePos);
            }
            var p = track.Pose(local);
            // Opacity, scale and saturation multiply across tracks, while rotation, offsets and
            // hue add.
            pose = new PreviewPose(pose.Opacity * p.Opacity, pose.Scale * p.Scale,
                pose.RotateDeg + p.RotateDeg, pose.OffsetX + p.OffsetX, pose.OffsetY + p.OffsetY,
                pose.HueDeg + p.HueDeg, pose.Saturate * p.Saturate);
        }

        var group = new TransformGroup();
        // The original transform is cloned and applied first, so preview motion sits on top of it.
        // An identity transform is skipped.
        if (run.OriginalTransform is { } ot && !ReferenceEquals(ot, Transform.Identity))
            group.Children.Add(ot.CloneCurrentValue());
        group.Children.Add(new ScaleTransform(pose.Scale, pose.Scale));
        group.Children.Add(new RotateTransform(pose.RotateDeg));
        group.Children.Add(new TranslateTransform(pose.OffsetX, pose.OffsetY));
        run.Element.RenderTransformOrigin = new Point(0.5, 0.5);
        run.Element.RenderTransform = group;
        // Opacity is scaled from the original value rather than replacing it.
        run.Element.Opacity = run.OriginalOpacity * pose.Opacity;
        if (run.Object is C.Model3DObject m)
            Model3DVisuals.SetLiveRotation(run.Element, m.GetView(), previewSpin);
        PreviewRotation = previewSpin;
        // A hue above 1 shows a gold glow whose blur grows to 18 at 70 degrees, so a hue of 35
        // gives 9. Otherwise the original effect is shown.
        run.Element.Effect = pose.HueDeg > 1
            ? new DropShadowEffect
            {
                Color = System.Windows.Media.Colors.Gold,
                BlurRadius = 18 * Math.Min(1, pose.HueDeg / 70),
                ShadowDepth = 0,
                Opacity = 0.9,
            }
            : run.OriginalEffect;
    }

    /// <summary>
    /// Freezes the brush and returns that same instance.
    /// </summary>
    private static Brush Freeze(SolidColorBrush b) { b.Freeze(); return b; }
}
