namespace NortaRo.Core.Animation;

/// <summary>
/// The closed catalogue of timing functions and its lookup by <see cref="EasingKind"/>.
/// An unknown kind falls back to <see cref="EasingKind.Linear"/> rather than failing.
/// </summary>
public static class Easings
{
    /// <summary>
    /// The Back curves have y outside [0,1], so progress overshoots; EmphasisEffects.Sample clamps
    /// it back into range.
    /// </summary>
    private static readonly Dictionary<EasingKind, IEasing> Map = new()
    {
        [EasingKind.Linear] = new LinearEasing(),
        [EasingKind.EaseIn] = new CubicBezierEasing(0.42, 0, 1, 1),
        [EasingKind.EaseOut] = new CubicBezierEasing(0, 0, 0.58, 1),
        [EasingKind.EaseInOut] = new CubicBezierEasing(0.42, 0, 0.58, 1),
        [EasingKind.BackIn] = new CubicBezierEasing(0.36, 0, 0.66, -0.56),
        [EasingKind.BackOut] = new CubicBezierEasing(0.34, 1.56, 0.64, 1),
        [EasingKind.BackInOut] = new CubicBezierEasing(0.68, -0.6, 0.32, 1.6),
    };

    /// <summary>
    /// GetValueOrDefault returns null for a missing kind, which then falls back to Linear.
    /// </summary>
    public static IEasing Get(EasingKind kind) =>
        Map.GetValueOrDefault(kind) ?? Map[EasingKind.Linear];
}
