namespace NortaRo.Core.Animation;

using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

/// <summary>
/// Resolves a <see cref="SlideObject"/>'s timeline into a <see cref="PlaybackFrame"/>
/// at a given instant.
///
/// <para>Holds nothing between calls beyond a small path-sample cache, keyed by the
/// path instance itself.</para>
/// </summary>
public sealed class TimelinePlayback
{
    private static readonly IEasing RevealEasing = Easings.Get(EasingKind.EaseOut);

    private readonly double _stageWidth;
    private readonly double _stageHeight;
    // Keyed by reference: the same path instance reuses its cached samples.
    private readonly Dictionary<MotionPathSpec, IReadOnlyList<PathSample>> _samples =
        new(ReferenceEqualityComparer.Instance);

    public TimelinePlayback(double stageWidth, double stageHeight)
    {
        // Keeps the stage at least 1 wide and 1 high, because Fly offsets and path sampling are
        // measured against it.
        _stageWidth = Math.Max(1.0, stageWidth);
        _stageHeight = Math.Max(1.0, stageHeight);
    }

    /// <summary>
    /// What <paramref name="obj"/> looks like at <paramref name="time"/> seconds into its own
    /// slide's playback, or <see cref="PlaybackFrame.Off"/> if it is not visible then.
    /// <paramref name="layerDuration"/> is where a span that runs until the end stops.
    /// <paramref name="x"/>/<paramref name="y"/>/<paramref name="width"/>/<paramref name="height"/>
    /// are the object's own geometry, used by the reveal animations and path motion.
    /// </summary>
    public PlaybackFrame FrameAt(SlideObject obj, double time, double layerDuration,
        double x, double y, double width, double height)
    {
        ArgumentNullException.ThrowIfNull(obj);

        // An object hidden at design time is never shown.
        if (string.Equals(obj.InitialState, "Hidden", StringComparison.OrdinalIgnoreCase))
            return PlaybackFrame.Off;

        var tl = obj.Timeline;
        var layer = Math.Max(0.0, layerDuration);

        // The first span holding this instant is the live one; an until-end span lasts
        // up to and including the layer's end, a bounded span excludes its end.
        TimelineSpan? live = null;
        foreach (var span in tl.Spans)
        {
            if (time < span.Start) continue;
            // An until-end span stays live through time == layer, while a bounded span stops just
            // before Start + Duration, so a span of Duration 2 from Start 3 is live for 3 <= time
            // < 5.
            if (span.UntilEnd ? time > layer : time >= span.Start + span.Duration) continue;
            live = span;
            break;
        }

        if (live is { } s)
        {
            var since = time - s.Start;
            var frame = PlaybackFrame.Shown;

            var reveal = Revealing(tl.Entrance, since);
            if (reveal is { } p)
            {
                // A 2D reveal takes precedence, so during it a 3D model's depth entrance is not
                // applied.
                frame = Reveal(tl.Entrance, p, x, y, width, height);
            }
            else if (obj is Model3DObject && Model3DPreview.EntranceOrExit(tl.Entrance, since, exit: false) is { } depth)
            {
                // A 3D model's entrance plays as a depth frame.
                frame = Depth(frame, depth, width, height);
            }

            // Emphasis and motion paths are timed from the span's start, so one that starts before
            // the object appears waits until it is visible.
            var combined = Combine(frame, Effects(obj, time, s.Start, x, y, width, height));
            // Model-only emphasis is applied last, over the 2D result, and only to 3D models.
            return obj is Model3DObject ? ModelEmphasis(combined, tl, time, s.Start, width, height) : combined;
        }

        // Not live in any span: after a bounded span that ends before the layer does,
        // play the exit animation from shown to hidden.
        foreach (var span in tl.Spans)
        {
            if (span.UntilEnd) continue;
            var end = span.Start + span.Duration;
            // A span that ends within 1e-9 of the layer's end gets no exit, so an object running
            // to the end of the layer never plays one.
            if (end >= layer - 1e-9) continue;
            // The exit is the entrance reveal run backwards: eased progress 0.2 gives Reveal at
            // 0.8, so the object is nearly fully shown.
            if (Revealing(tl.Exit, time - end) is { } p)
                return Reveal(tl.Exit, 1.0 - p, x, y, width, height);
            // A 3D model's exit plays as a depth frame.
            if (obj is Model3DObject && time - end >= 0
                && Model3DPreview.EntranceOrExit(tl.Exit, time - end, exit: true) is { } depth)
                return Depth(PlaybackFrame.Shown, depth, width, height);
        }

        return PlaybackFrame.Off;
    }

    /// <summary>Eased progress of a revealing animation at <paramref name="since"/> seconds
    /// into its play, or <c>null</c> when <paramref name="spec"/> has no revealing
    /// effect or <paramref name="since"/> falls outside that play's own window.</summary>
    private static double? Revealing(AnimationSpec spec, double since)
    {
        if (spec.Effect is AnimationEffect.None || Model3DEffects.IsModelOnly(spec.Effect)) return null;
        // A duration of zero or less falls back to 0.5 seconds, which also keeps the division from
        // failing.
        var dur = spec.Duration > 0 ? spec.Duration : 0.5;
        // Outside its own window the reveal yields null, so after the entrance ends the frame
        // stays at Shown.
        if (since < 0 || since >= dur) return null;
        // The upper bound of 1.2 leaves room for an easing that overshoots, but Reveal clamps p
        // back to 0..1 afterwards.
        return Math.Clamp(RevealEasing.Evaluate(since / dur), 0.0, 1.2);
    }

    /// <summary>Resolves one entrance/exit reveal animation at progress <paramref name="p"/>
    /// (0 = fully hidden, 1 = fully shown) into a frame.</summary>
    public PlaybackFrame Reveal(AnimationSpec spec, double p, double x, double y, double width, double height)
    {
        ArgumentNullException.ThrowIfNull(spec);
        // Progress is clamped here, so an eased value past 1 never pushes an effect beyond fully
        // shown.
        p = Math.Clamp(p, 0.0, 1.0);
        var f = PlaybackFrame.Shown;
        switch (spec.Effect)
        {
            case AnimationEffect.Fade:
                f = f with { Opacity = p };
                break;
            case AnimationEffect.Fly:
            {
                (double X, double Y) end = spec.Direction switch
                {
                    AnimationDirection.FromRight => (_stageWidth - x, 0.0),
                    AnimationDirection.FromTop => (0.0, -(y + height)),
                    AnimationDirection.FromBottom => (0.0, _stageHeight - y),
                    AnimationDirection.FromTopLeft => (-(x + width), -(y + height)),
                    AnimationDirection.FromTopRight => (_stageWidth - x, -(y + height)),
                    AnimationDirection.FromBottomLeft => (-(x + width), _stageHeight - y),
                    AnimationDirection.FromBottomRight => (_stageWidth - x, _stageHeight - y),
                    // FromLeft is also the fallback.
                    _ => (-(x + width), 0.0),
                };
                // Fly starts just off-stage on the chosen side: from the left the offset is -(x +
                // width), so at p = 0 the right edge sits at 0, and the offset shrinks to zero as
                // p reaches 1.
                f = f with { OffsetX = end.X * (1.0 - p), OffsetY = end.Y * (1.0 - p) };
                break;
            }
            case AnimationEffect.Grow:
                f = f with { ScaleX = Lerp(0.3, 1.0), ScaleY = Lerp(0.3, 1.0), Opacity = p };
                break;
            case AnimationEffect.Zoom:
                f = f with { ScaleX = Lerp(1.8, 1.0), ScaleY = Lerp(1.8, 1.0), Opacity = p };
                break;
            case AnimationEffect.Spin:
                f = f with { RotateDeg = Lerp(-180.0, 0.0), ScaleX = Lerp(0.4, 1.0), ScaleY = Lerp(0.4, 1.0), Opacity = p };
                break;
            case AnimationEffect.Wipe:
            {
                // The hidden fraction is removed from the side named by the direction, so the wipe
                // uncovers from that side.
                var hidden = 1.0 - p;
                f = f with
                {
                    Clip = spec.Direction switch
                    {
                        AnimationDirection.FromRight => new RevealClip(Right: hidden),
                        AnimationDirection.FromTop => new RevealClip(Top: hidden),
                        AnimationDirection.FromBottom => new RevealClip(Bottom: hidden),
                        AnimationDirection.FromTopLeft => new RevealClip(Top: hidden, Left: hidden),
                        AnimationDirection.FromTopRight => new RevealClip(Top: hidden, Right: hidden),
                        AnimationDirection.FromBottomLeft => new RevealClip(Bottom: hidden, Left: hidden),
                        AnimationDirection.FromBottomRight => new RevealClip(Bottom: hidden, Right: hidden),
                        _ => new RevealClip(Left: hidden),
                    },
                };
                break;
            }
            case AnimationEffect.Float:
            {
                // Float rises from 40 below, or drops from 40 above when the direction includes
                // the top, and eases into place as it fades in.
                var dir = spec.Direction is AnimationDirection.FromTop or
                    AnimationDirection.FromTopLeft or AnimationDirection.FromTopRight ? -40.0 : 40.0;
                f = f with { OffsetY = dir * (1.0 - p), Opacity = p };
                break;
            }
            case AnimationEffect.Split:
            {
                // Split clips half the hidden fraction from each opposite side, so at p = 0 the
                // gap is 0.5 on each side and nothing shows.
                var gap = (1.0 - p) * 0.5;
                f = f with
                {
                    Clip = spec.Direction is AnimationDirection.FromTop or AnimationDirection.FromBottom
                        ? new RevealClip(Top: gap, Bottom: gap)
                        : new RevealClip(Left: gap, Right: gap),
                };
                break;
            }
            case AnimationEffect.Circle:
                // At p = 1 no clip is set, so the finished frame keeps RevealClip.None and stays
                // neutral.
                if (p < 1.0) f = f with { Clip = new RevealClip(Circle: 71.0 * p) };
                break;
            case AnimationEffect.Swivel:
            {
                // Keyframes 0%: scaleX .05, 40%: scaleX .6, 100%: scaleX 1, in two linear segments.
                var swivel = p < 0.4 ? 0.05 + (0.6 - 0.05) * (p / 0.4) : 0.6 + 0.4 * ((p - 0.4) / 0.6);
                // Opacity reaches 1 at p = 0.4, the same point as the middle keyframe.
                f = f with { ScaleX = swivel, Opacity = Math.Min(1.0, p / 0.4) };
                break;
            }
            case AnimationEffect.Bounce:
            {
                // Keyframed vertical offsets: dive, land, rebound, land, small rebound, rest.
                (double P, double Dy)[] bounce =
                [
                    (0.0, -60.0),
                    (0.45, 0.0),
                    (0.65, -18.0),
                    (0.8, 0.0),
                    (0.9, -5.0),
                    (1.0, 0.0),
                ];
                var dy = 0.0;
                for (var i = 1; i < bounce.Length; i++)
                {
                    // Finds the first keyframe at or past p; the last segment is always used, so p
                    // = 1 lands on the final rest value.
                    if (p > bounce[i].P && i < bounce.Length - 1) continue;
                    var span = bounce[i].P - bounce[i - 1].P;
                    // Linear interpolation within the segment: p = 0.55 lies halfway from 0.45 to
                    // 0.65, giving dy = -9.
                    dy = bounce[i - 1].Dy + (bounce[i].Dy - bounce[i - 1].Dy) * (span <= 0 ? 1.0 : Math.Clamp((p - bounce[i - 1].P) / span, 0.0, 1.0));
                    break;
                }
                // Fades in fully by the first landing at p = 0.45.
                f = f with { OffsetY = dy, Opacity = Math.Min(1.0, p / 0.45) };
                break;
            }
        }
        return f;

        // Moves from a at p = 0 to t at p = 1; the local function reads the clamped p.
        double Lerp(double a, double t) => a + (t - a) * p;
    }

    /// <summary>Sums every auto-play 2D emphasis and motion path that has started by
    /// <paramref name="time"/> into one pose. Each starts at the later of its own
    /// <c>Start</c> and <paramref name="visibleSince"/>.</summary>
    private PreviewPose Effects(SlideObject obj, double time, double visibleSince, double x, double y, double width, double height)
    {
        var tl = obj.Timeline;
        var pose = PreviewPose.Neutral;
        foreach (var e in tl.Emphasis)
        {
            // Model-only kinds are skipped here; ModelEmphasis applies them separately.
            if (!e.AutoPlay || Model3DEffects.IsModelOnly(e.Kind)) continue;
            var since = time - Math.Max(e.Start, visibleSince);
            if (since < 0) continue;
            pose = Add(pose, AnimationPreview.Emphasis(e, since, width, height));
        }
        foreach (var path in tl.Paths)
        {
            if (!path.AutoPlay) continue;
            var since = time - Math.Max(path.Start, visibleSince);
            if (since < 0) continue;
            // Samples are built once per path instance and reused on later frames; a path that is
            // replaced is sampled again.
            if (!_samples.TryGetValue(path, out var samples))
                _samples[path] = samples = PathSampler.Sample(path, PathSampler.SuggestedSampleCount(path), _stageWidth, _stageHeight);
            pose = Add(pose, AnimationPreview.Path(samples, path, since, _stageWidth, _stageHeight, x, y));
        }
        return pose;
    }

    /// <summary>Composes a 3D depth frame (opacity, scale, translation, turn) over
    /// <paramref name="f"/>.</summary>
    private static PlaybackFrame Depth(PlaybackFrame f, DepthFrame d, double width, double height)
    {
        var f2 = f with
        {
            Opacity = f.Opacity * d.Opacity.GetValueOrDefault(1.0),
            ScaleX = f.ScaleX * d.Scale.GetValueOrDefault(1.0),
            ScaleY = f.ScaleY * d.Scale.GetValueOrDefault(1.0),
            OffsetX = f.OffsetX + (d.TranslateXPct.GetValueOrDefault() / 100.0) * width,
            OffsetY = f.OffsetY + (d.TranslateYPct.GetValueOrDefault() / 100.0) * height,
        };
        // An existing turn composes with this one into a single matrix.
        var turn = ModelViewMath.RotationMatrix(d.Rx, d.Ry, d.Rz);
        // The new turn multiplies on the left of the existing one, so turns applied later come
        // after earlier ones in the product.
        return f2 with { Turn = f.Turn == null ? turn : ModelViewMath.Multiply3(turn, f.Turn) };
    }

    /// <summary>Applies every auto-play model-only emphasis that has started as depth
    /// frames over <paramref name="f"/>.</summary>
    private static PlaybackFrame ModelEmphasis(PlaybackFrame f, TimelineInfo tl, double time, double visibleSince, double width, double height)
    {
        foreach (var e in tl.Emphasis)
        {
            if (!e.AutoPlay || !Model3DEffects.IsModelOnly(e.Kind)) continue;
            var since = time - Math.Max(e.Start, visibleSince);
            if (since < 0) continue;
            if (Model3DPreview.Emphasis(e, since) is { } depth)
                f = Depth(f, depth, width, height);
        }
        return f;
    }

    /// <summary>
    /// Multiplicative terms multiply and additive terms add, so several effects stack: two 0.5
    /// opacities give 0.25.
    /// </summary>
    private static PreviewPose Add(PreviewPose a, PreviewPose b) => new(
        Opacity: a.Opacity * b.Opacity,
        Scale: a.Scale * b.Scale,
        RotateDeg: a.RotateDeg + b.RotateDeg,
        OffsetX: a.OffsetX + b.OffsetX,
        OffsetY: a.OffsetY + b.OffsetY,
        HueDeg: a.HueDeg + b.HueDeg,
        Saturate: a.Saturate * b.Saturate);

    /// <summary>
    /// Saturate is left out, because PlaybackFrame has no field to hold it.
    /// </summary>
    private static PlaybackFrame Combine(PlaybackFrame f, PreviewPose p) => f with
    {
        Opacity = f.Opacity * p.Opacity,
        ScaleX = f.ScaleX * p.Scale,
        ScaleY = f.ScaleY * p.Scale,
        RotateDeg = f.RotateDeg + p.RotateDeg,
        OffsetX = f.OffsetX + p.OffsetX,
        OffsetY = f.OffsetY + p.OffsetY,
        HueDeg = f.HueDeg + p.HueDeg,
    };
}
