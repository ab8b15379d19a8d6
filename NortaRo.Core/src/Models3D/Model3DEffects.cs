/*
 * Builds and samples keyframe tracks for effects that only apply to 3D models: the entrance
 * effects Arrive and Leave, and the emphasis effects Turntable, Swing and JumpAndTurn.
 * EntranceFrames and EmphasisFrames turn a spec into a short list of DepthFrames, scaled by an
 * intensity that K clamps. Sample then interpolates any such list at a progress value. The nested
 * IEmphasisEffect classes supply the flat, non-rotating part of each emphasis. JumpAndTurn's
 * bounce and squash values are reused by EmphasisFrames, so the flat and 3D versions stay in step.
 */
using NortaRo.Core.Animation;
using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

public static class Model3DEffects
{
    public static IReadOnlySet<EmphasisKind> EmphasisKinds { get; } = new HashSet<EmphasisKind>
    {
        EmphasisKind.Turntable,
        EmphasisKind.Swing,
        EmphasisKind.JumpAndTurn,
    };

    public static IReadOnlySet<AnimationEffect> EntranceEffects { get; } = new HashSet<AnimationEffect>
    {
        AnimationEffect.Arrive,
        AnimationEffect.Leave,
    };

    public static bool IsModelOnly(EmphasisKind kind) => EmphasisKinds.Contains(kind);

    public static bool IsModelOnly(AnimationEffect effect) => EntranceEffects.Contains(effect);

    /// <summary>
    /// A NaN or infinite intensity falls back to 1, and the result is clamped to 0.25..3, so an
    /// intensity of 5 gives 3 and 0.1 gives 0.25.
    /// </summary>
    private static double K(double intensity)
        => Math.Clamp(double.IsFinite(intensity) ? intensity : 1, 0.25, 3);

    /// <summary>
    /// Puts the angle on one rotation component. X goes to Rx and Z to Rz; every other axis value,
    /// Y included, goes to Ry.
    /// </summary>
    private static DepthFrame Turn(double offset, ModelAxis axis, double degrees, double? tx = null, double? ty = null, double? opacity = null, double? scale = null)
        => axis switch
        {
            ModelAxis.X => new DepthFrame(offset, Rx: degrees, TranslateXPct: tx, TranslateYPct: ty, Opacity: opacity, Scale: scale),
            ModelAxis.Z => new DepthFrame(offset, Rz: degrees, TranslateXPct: tx, TranslateYPct: ty, Opacity: opacity, Scale: scale),
            _ => new DepthFrame(offset, Ry: degrees, TranslateXPct: tx, TranslateYPct: ty, Opacity: opacity, Scale: scale),
        };

    public static IReadOnlyList<DepthFrame> EntranceFrames(AnimationSpec spec)
    {
        // Any effect other than Arrive or Leave has no 3D track, so the result is empty.
        if (!IsModelOnly(spec.Effect))
        {
            return [];
        }

        double k = K(spec.Intensity);
        // The start offset is 70 away on the chosen side. Any direction other than left, right or
        // top starts from below, at +70 on Y.
        var (dx, dy) = spec.Direction switch
        {
            AnimationDirection.FromLeft => (-70.0, 0.0),
            AnimationDirection.FromRight => (70.0, 0.0),
            AnimationDirection.FromTop => (0.0, -70.0),
            _ => (0.0, 70.0),
        };

        // Leave turns the positive way and every other effect the negative way. With k = 1, Arrive
        // starts at -120 degrees, is at -42 by the midpoint and ends at 0.
        double degrees = (spec.Effect == AnimationEffect.Leave ? 1.0 : -1.0) * 120 * k;

        // The model starts invisible at scale 0.6 with the full offset. By the midpoint it is
        // fully opaque, at scale 0.92 and 20% of the offset, and it ends at rest.
        return
        [
            Turn(0, spec.Axis, degrees, dx, dy, 0, 0.6),
            Turn(0.5, spec.Axis, degrees * 0.35, dx * 0.2, dy * 0.2, 1, 0.92),
            Turn(1, spec.Axis, 0, 0, 0, 1, 1),
        ];
    }
    public static IReadOnlyList<DepthFrame> EmphasisFrames(EmphasisSpec spec)
    {
        double k = K(spec.Intensity);
        // Only FromLeft reverses the turn; every other direction turns the positive way.
        int side = spec.Direction == AnimationDirection.FromLeft ? -1 : 1;
        ModelAxis axis = spec.Axis;
        return spec.Kind switch
        {
            EmphasisKind.Turntable =>
            [
                Turn(0, axis, 0),
                Turn(1, axis, 360 * Math.Max(1, Math.Round(k)) * side),
            ],
            EmphasisKind.Swing =>
            [
                Turn(0, axis, 0),
                Turn(0.2, axis, 30 * k * side),
                Turn(0.5, axis, -24 * k * side),
                Turn(0.8, axis, 10 * k * side),
                Turn(1, axis, 0),
            ],
            EmphasisKind.JumpAndTurn =>
            [
                Turn(0, axis, 0, ty: Model3DEffects.JumpAndTurnEffect.Flat(k)[0].TranslateYPct, scale: Model3DEffects.JumpAndTurnEffect.Flat(k)[0].Scale),
                Turn(0.15, axis, 0, ty: Model3DEffects.JumpAndTurnEffect.Flat(k)[1].TranslateYPct, scale: Model3DEffects.JumpAndTurnEffect.Flat(k)[1].Scale),
                Turn(0.5, axis, 180 * side, ty: Model3DEffects.JumpAndTurnEffect.Flat(k)[2].TranslateYPct, scale: Model3DEffects.JumpAndTurnEffect.Flat(k)[2].Scale),
                Turn(0.85, axis, 360 * side, ty: Model3DEffects.JumpAndTurnEffect.Flat(k)[3].TranslateYPct, scale: Model3DEffects.JumpAndTurnEffect.Flat(k)[3].Scale),
                Turn(1, axis, 360 * side, ty: Model3DEffects.JumpAndTurnEffect.Flat(k)[4].TranslateYPct, scale: Model3DEffects.JumpAndTurnEffect.Flat(k)[4].Scale),
            ],
            _ => [],
        };
    }

    /// <summary>
    /// Interpolates linearly between the two keyframes around progress, which is first clamped to
    /// 0..1. An empty list gives a neutral frame at that progress. The returned Offset is always
    /// the progress itself, not a keyframe offset.
    /// </summary>
    public static DepthFrame Sample(IReadOnlyList<DepthFrame> frames, double progress)
    {
        progress = Math.Clamp(progress, 0, 1);
        if (frames.Count == 0)
        {
            return new DepthFrame(progress);
        }

        int index = 0;
        // Moves right while the next frame's offset is still below progress. The limit at Count -
        // 2 keeps a right neighbour in range. With offsets 0, 0.5 and 1, a progress of 0.75 stops
        // at index 1, so f = 0.5.
        while (index < frames.Count - 2 && frames[index + 1].Offset < progress)
        {
            index++;
        }

        DepthFrame left = frames[index];
        DepthFrame right = frames[Math.Min(index + 1, frames.Count - 1)];
        double span = right.Offset - left.Offset;
        // Two frames at the same offset, or a single frame where left and right are the same
        // frame, give f = 1, which takes the right frame's values.
        double f = span <= 1e-9 ? 1 : Math.Clamp((progress - left.Offset) / span, 0, 1);

        static double L(double a, double b, double f) => a + (b - a) * f;
        // A missing value counts as neutral: 0 for translation, 1 for opacity and scale. The
        // result is therefore never null.
        static double? LN(double? a, double? b, double neutral, double f) => (a ?? neutral) + ((b ?? neutral) - (a ?? neutral)) * f;

        return new DepthFrame(
            progress,
            L(left.Rx, right.Rx, f),
            L(left.Ry, right.Ry, f),
            L(left.Rz, right.Rz, f),
            LN(left.TranslateXPct, right.TranslateXPct, 0, f),
            LN(left.TranslateYPct, right.TranslateYPct, 0, f),
            LN(left.Opacity, right.Opacity, 1, f),
            LN(left.Scale, right.Scale, 1, f));
    }

    /// <summary>
    /// One strategy exists for each model-only emphasis kind.
    /// </summary>
    internal static IReadOnlyList<IEmphasisEffect> EmphasisStrategies { get; } =
    [
        new TurntableEffect(),
        new SwingEffect(),
        new JumpAndTurnEffect(),
    ];

    /// <summary>
    /// Every preset lies inside the 0.25..3 range that K allows.
    /// </summary>
    public static IReadOnlyList<(string Name, double Value)> Intensities { get; } =
    [
        ("Subtle", 0.5),
        ("Moderate", 1.0),
        ("Strong", 2.0),
    ];

    private sealed class TurntableEffect : IEmphasisEffect
    {
        public EmphasisKind Kind => EmphasisKind.Turntable;
        public string DisplayName => "Turntable";
        public string Description => "3D model: spins around like on a display turntable.";

        /// <summary>
        /// Only neutral start and end frames; the spin itself comes from EmphasisFrames.
        /// </summary>
        public IReadOnlyList<EffectFrame> Frames(double intensity) =>
        [
            new(0),
            new(1),
        ];
    }

    private sealed class SwingEffect : IEmphasisEffect
    {
        public EmphasisKind Kind => EmphasisKind.Swing;
        public string DisplayName => "Swing";
        public string Description => "3D model: rocks back and forth and settles.";

        public IReadOnlyList<EffectFrame> Frames(double intensity) =>
        [
            new(0),
            new(1),
        ];
    }

    private sealed class JumpAndTurnEffect : IEmphasisEffect
    {
        public EmphasisKind Kind => EmphasisKind.JumpAndTurn;
        public string DisplayName => "Jump & Turn";
        public string Description => "3D model: jumps, turns a full circle in the air and lands.";

        public IReadOnlyList<EffectFrame> Frames(double intensity) => Flat(K(intensity));

        /// <summary>
        /// The fields passed are the offset, then opacity, then scale, then TranslateYPct in sixth
        /// place. With k = 1 the model dips 4, rises to -30 at the midpoint, and squashes to 0.94
        /// before stretching to 1.04.
        /// </summary>
        internal static EffectFrame[] Flat(double k) =>
        [
            new(0, null, 1, null, null, 0),
            new(0.15, null, 0.94, null, null, 4),
            new(0.5, null, 1.04, null, null, -30 * k),
            new(0.85, null, 0.97, null, null, 0),
            new(1, null, 1, null, null, 0),
        ];
    }
}
