namespace NortaRo.Core.Model;

/// <summary>How slides change.</summary>
/// <param name="Kind">The transition style.</param>
/// <param name="Duration">Seconds.</param>
/// <param name="Direction">Travel direction (only for directional kinds).</param>
public sealed record SlideTransition
{
    public TransitionKind Kind { get; set; }
    /// <summary>
    /// Half a second by default; this type does not check for zero or negative values.
    /// </summary>
    public double Duration { get; set; } = 0.5;
    /// <summary>
    /// Kept even for kinds where HasDirection is false, where it should be ignored.
    /// </summary>
    public AnimationDirection Direction { get; set; }

    /// <summary>Default: no transition, half a second.</summary>
    public static SlideTransition None { get; } = new();

    /// <summary>Only directional kinds have a meaningful travel direction.</summary>
    public static bool HasDirection(TransitionKind kind) => kind is
        TransitionKind.Push or TransitionKind.Cover or TransitionKind.Uncover
        or TransitionKind.Wipe or TransitionKind.Split or TransitionKind.Blinds
        or TransitionKind.Checkerboard or TransitionKind.RandomBars;
}
