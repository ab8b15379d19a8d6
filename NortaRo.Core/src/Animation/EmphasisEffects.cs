namespace NortaRo.Core.Animation;

/// <summary>
/// One frame of an emphasis keyframe timeline, at a 0..1 offset among the others.
/// A nullable member means "no property at this frame" — interpolation then takes
/// that component at its <b>neutral</b> value instead, so an effect need not
/// declare every property on every frame.
/// </summary>
public readonly record struct EffectFrame(
    double Offset,
    double? Opacity = null,
    double? Scale = null,
    double? RotateDeg = null,
    double? TranslateXPct = null,
    double? TranslateYPct = null,
    double? HueDeg = null,
    double? Saturate = null);

/// <summary>
/// Interpolates a 0..1 progress through one of the shipped <see cref="EmphasisKind"/>
/// keyframe timelines.
/// </summary>
public static class EmphasisEffects
{
    /// <summary>The frames for <paramref name="spec"/>'s kind, with its Intensity applied.</summary>
    public static IReadOnlyList<EffectFrame> FramesFor(EmphasisSpec spec) =>
        Get(spec.Kind).Frames(Math.Clamp(spec.Intensity, EmphasisSpec.MinIntensity, EmphasisSpec.MaxIntensity));

    /// <summary>
    /// The frame at <paramref name="progress"/>, blended from the two adjacent frames
    /// around it by their offsets. <paramref name="progress"/> is the already-eased
    /// time t, so an ease still shapes how fast each frame is traversed.
    /// </summary>
    public static EffectFrame Sample(IReadOnlyList<EffectFrame> frames, double progress)
    {
        double Lerp(double? x, double? y, double neutral, double f) =>
            (x ?? neutral) + ((y ?? neutral) - (x ?? neutral)) * f;

        // Clamped to the frame range.
        progress = Math.Clamp(progress, 0, 1);

        if (frames.Count == 0)
        {
            // With no frames, every component is null and the caller uses its neutral values.
            return new EffectFrame(progress);
        }

        var index = 0;
        // The search stops at the second-to-last frame so b always exists; frames must be sorted
        // by Offset.
        while (index < frames.Count - 2 && frames[index + 1].Offset < progress)
        {
            index++;
        }
        var a = frames[index];
        // With a single frame, a and b are the same frame, so span is 0.
        var b = frames[Math.Min(index + 1, frames.Count - 1)];

        var span = b.Offset - a.Offset;
        // A zero span snaps to b to avoid dividing by zero. For frames at 0.2 and 0.4 with
        // progress 0.3, f is 0.5.
        var f = span <= 1e-9 ? 1.0 : Math.Clamp((progress - a.Offset) / span, 0, 1);

        return new EffectFrame(
            progress,
            Opacity: Lerp(a.Opacity, b.Opacity, 1, f),
            Scale: Lerp(a.Scale, b.Scale, 1, f),
            RotateDeg: Lerp(a.RotateDeg, b.RotateDeg, 0, f),
            TranslateXPct: Lerp(a.TranslateXPct, b.TranslateXPct, 0, f),
            TranslateYPct: Lerp(a.TranslateYPct, b.TranslateYPct, 0, f),
            HueDeg: Lerp(a.HueDeg, b.HueDeg, 0, f),
            Saturate: Lerp(a.Saturate, b.Saturate, 1, f));
    }

    /// <summary>
    /// ToDictionary below throws if two effects share a Kind, including the 3D strategies spread in
    /// here.
    /// </summary>
    private static readonly IReadOnlyList<IEmphasisEffect> All =
    [
        new PulseEffect(),
        new TeeterEffect(),
        new SpinEffect(),
        new GrowShrinkEffect(),
        new ColorPulseEffect(),
        new TransparencyEffect(),
        new BounceEffect(),
        new FlashEffect(),
        new WaveEffect(),
        .. Models3D.Model3DEffects.EmphasisStrategies,
    ];

    private static readonly Dictionary<EmphasisKind, IEmphasisEffect> ByKind =
        All.ToDictionary(e => e.Kind);

    /// <summary>Every shipped effect.</summary>
    public static IReadOnlyList<IEmphasisEffect> Registered => All;

    /// <summary>
    /// An unregistered kind throws KeyNotFoundException instead of falling back like Easings.Get.
    /// </summary>
    public static IEmphasisEffect Get(EmphasisKind kind) => ByKind[kind];
}

internal sealed class PulseEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Pulse;
    public string DisplayName => "Pulse";
    public string Description => "Swells briefly and settles back.";

    /// <summary>
    /// k scales only the swing: at intensity 2 the peak scale is 1.3; the first and last frames
    /// stay at 1.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new EffectFrame(0, Scale: 1),
        new EffectFrame(0.5, Scale: 1 + (0.15 * k)),
        new EffectFrame(1, Scale: 1),
    ];
}

internal sealed class TeeterEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Teeter;
    public string DisplayName => "Teeter";
    public string Description => "Rocks left and right.";

    /// <summary>
    /// The amplitudes decay (8, 8, 5, 4) so the rock settles, ending at 0 to match the neutral
    /// pose.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new EffectFrame(0.0, RotateDeg: 0),
        new EffectFrame(0.2, RotateDeg: -8 * k),
        new EffectFrame(0.4, RotateDeg: 8 * k),
        new EffectFrame(0.6, RotateDeg: -5 * k),
        new EffectFrame(0.8, RotateDeg: 4 * k),
        new EffectFrame(1.0, RotateDeg: 0),
    ];
}
