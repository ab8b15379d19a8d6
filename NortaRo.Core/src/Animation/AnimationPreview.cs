namespace NortaRo.Core.Animation;

using NortaRo.Core.Model;

/// <summary>
/// A pure function of time: the animation the preview pane plays. It takes a
/// decoded <see cref="EmphasisSpec"/> or <see cref="MotionPathSpec"/> and turns an
/// elapsed time into the visual result.
///
/// Nothing here reads a UI element, a clock, or a desktop type.
///
/// <b>Repeat $\\to$ time.</b> <c>repeat</c> counts the iterations (at least one);
/// a looping animation never completes and plays indefinitely.
/// </summary>
public static class AnimationPreview
{
    /// <summary>
    /// The moment at <paramref name="t"/>, as a fraction of one iteration, and
    /// whether the animation is playing at that moment.
    /// </summary>
    public static (double Phase, bool Started) CycleAt(double t, double duration, int repeat, bool loop)
    {
        // A zero-length window never plays; Phase 1 with Started false lets callers show the end
        // state without dividing by zero.
        if (duration <= 1e-9)
        {
            return (1.0, false); // an empty window completes immediately, once
        }
        if (t < 0)
        {
            return (0.0, false); // nothing has STARTED — the subject holds its base frame
        }
        var position = t / duration;
        // Repeat below 1 still plays once; with loop the bound is infinite so position never
        // reaches it.
        var total = loop ? double.PositiveInfinity : Math.Max(1, repeat);
        // With duration 2 and repeat 3, t = 6 gives position 3, which is complete; t = 5 gives
        // position 2.5 and phase 0.5.
        if (position >= total)
        {
            return (1, false); // completed — back to its base frame ("fill removed")
        }
        // The fractional part restarts each iteration at 0, so phase stays in [0, 1).
        return (position - Math.Floor(position), true);
    }

    public static PreviewPose Emphasis(EmphasisSpec spec, double t, double objectWidth, double objectHeight)
    {
        var (phase, started) = CycleAt(t, spec.Duration, spec.Repeat, spec.Loop);
        // Before start and after completion the pose is neutral, not the last frame.
        if (!started)
        {
            return PreviewPose.Neutral;
        }
        // Easing runs before sampling, so frame offsets are reached at eased times rather than at
        // even intervals.
        var progress = Easings.Get(spec.Easing).Evaluate(phase);
        var c = EmphasisEffects.Sample(EmphasisEffects.FramesFor(spec), progress);
        // Missing components take their neutral values; translations are percentages of the
        // object's own size, e.g. 10% of 200 wide is 20.
        return new PreviewPose(
            c.Opacity ?? 1,
            c.Scale ?? 1,
            c.RotateDeg ?? 0,
            ((c.TranslateXPct ?? 0) / 100.0) * objectWidth,
            ((c.TranslateYPct ?? 0) / 100.0) * objectHeight,
            c.HueDeg ?? 0,
            c.Saturate ?? 1);
    }

    /// <summary>The motion path's full play time, in seconds (<c>double.PositiveInfinity</c> when it repeats indefinitely).</summary>
    public static double TotalDuration(MotionPathSpec spec) =>
        spec.Loop ? double.PositiveInfinity : spec.Duration * Math.Max(1, spec.Repeat);

    /// <summary>
    /// The translation and rotation a motion path produces at time <paramref name="t"/>.
    /// <c>samples</c> come from <see cref="PathSampler"/>; a <c>relative</c> path moves
    /// the subject along its CURVE but starts AT ITS CURRENT POSITION, so the offset is
    /// measured from the path's own starting sample rather than from the slide.
    /// Both translations are zero when there's nothing to draw.
    /// </summary>
    public static PreviewPose Path(
        IReadOnlyList<PathSample> samples,
        MotionPathSpec spec,
        double t,
        double stageWidth,
        double stageHeight,
        double originX = 0,
        double originY = 0)
    {
        // The sample count is checked first because samples[0] below needs at least one sample.
        if (samples.Count == 0 || t < 0)
        {
            return PreviewPose.Neutral; // not started — the subject stays where it is (still for a relative path)
        }
        var (phase, started) = CycleAt(t, spec.Duration, spec.Repeat, spec.Loop);
        // Once the cycle has completed, the path is held at its end (du = 1) rather than reset,
        // unlike emphasis.
        var du = started ? Easings.Get(spec.Easing).Evaluate(phase) : 1.0;
        var p = PathSampler.At(samples, du);
        var first = samples[0];
        // A relative path subtracts its first sample so the offset starts at zero at the subject's
        // position.
        var dx = spec.Relative ? p.X - first.X : p.X;
        var dy = spec.Relative ? p.Y - first.Y : p.Y;
        // The origin only applies to absolute paths, turning slide coordinates into an offset from
        // where the subject sits.
        var ox = spec.Relative ? 0 : originX;
        var oy = spec.Relative ? 0 : originY;
        var pose = PreviewPose.Neutral;
        // Samples are in stage percent: X 50 on a 1000-wide stage is 500, minus originX.
        pose.OffsetX = dx * stageWidth / 100.0 - ox;
        pose.OffsetY = dy * stageHeight / 100.0 - oy;
        // Turn the subject to where it's headed.
        pose.RotateDeg = spec.OrientToPath ? p.AngleDeg : 0;
        return pose;
    }
}
