namespace NortaRo.Core.Animation;

//
// The built-in emphasis behaviours. Each effect is additive: the element's own geometry
// is never rewritten, and every effect finishes where it started.
//

/// <summary>Spin once around its centre.</summary>
internal sealed class SpinEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Spin;
    public string DisplayName => "Spin";
    public string Description => "Turns once around its center.";

    /// <summary>
    /// Rounds the strength to whole turns, at least one, so the element ends at its starting angle;
    /// k = 2.4 gives 720 degrees.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, RotateDeg: 0),
        new(1, RotateDeg: 360 * Math.Max(1, Math.Round(k))),
    ];
}

/// <summary>Grows, holds briefly, then returns to its size.</summary>
internal sealed class GrowShrinkEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.GrowShrink;
    public string DisplayName => "Grow/Shrink";
    public string Description => "Grows noticeably, holds and returns.";

    /// <summary>
    /// The two middle frames hold the peak size between 35% and 65% of the time; k = 1 peaks at 1.4
    /// times the size.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, Scale: 1),
        new(0.35, Scale: 1 + 0.4 * k),
        new(0.65, Scale: 1 + 0.4 * k),
        new(1, Scale: 1),
    ];
}

/// <summary>Shifts hue and saturation briefly, then returns.</summary>
internal sealed class ColorPulseEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.ColorPulse;
    public string DisplayName => "Color Pulse";
    public string Description => "Shifts the hue and saturation, then returns.";

    /// <summary>
    /// Hue and saturation both scale with strength and return to 0 and 1, so the effect leaves no
    /// lasting colour change.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, HueDeg: 0, Saturate: 1),
        new(0.5, HueDeg: 70 * k, Saturate: 1 + 0.5 * k),
        new(1, HueDeg: 0, Saturate: 1),
    ];
}

/// <summary>Fades partly out and back in.</summary>
internal sealed class TransparencyEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Transparency;
    public string DisplayName => "Transparency";
    public string Description => "Fades partly out and back in.";

    /// <summary>
    /// The floor of 0.05 keeps the element faintly visible at high strength; k = 1 dips to 0.4, and
    /// k = 2 would reach -0.2 without it.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, Opacity: 1),
        new(0.5, Opacity: Math.Max(0.05, 1 - 0.6 * k)),
        new(1, Opacity: 1),
    ];
}

/// <summary>A little hop and settle.</summary>
internal sealed class BounceEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Bounce;
    public string DisplayName => "Bounce";
    public string Description => "Hops up and lands twice.";

    /// <summary>
    /// Negative TranslateYPct lifts the element; the second hop is 10 against 25, and every path returns
    /// to 0 at the end.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, TranslateYPct: 0),
        new(0.3, TranslateYPct: -25 * k),
        new(0.55, TranslateYPct: 0),
        new(0.75, TranslateYPct: -10 * k),
        new(1, TranslateYPct: 0),
    ];
}

/// <summary>Blinks twice — a quick opacity strobe.</summary>
internal sealed class FlashEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Flash;
    public string DisplayName => "Flash";
    public string Description => "Blinks twice.";

    /// <summary>
    /// Ignores the strength entirely; it always blinks fully out twice.
    /// </summary>
    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, Opacity: 1),
        new(0.25, Opacity: 0),
        new(0.5, Opacity: 1),
        new(0.75, Opacity: 0),
        new(1, Opacity: 1),
    ];
}

/// <summary>Rises and tilts like a passing wave, then settles.</summary>
internal sealed class WaveEffect : IEmphasisEffect
{
    public EmphasisKind Kind => EmphasisKind.Wave;
    public string DisplayName => "Wave";
    public string Description => "Rises and tilts like a passing wave.";

    public IReadOnlyList<EffectFrame> Frames(double k) =>
    [
        new(0, RotateDeg: 0, TranslateYPct: 0),
        new(0.25, RotateDeg: -6 * k, TranslateYPct: -10 * k),
        new(0.5, RotateDeg: 6 * k, TranslateYPct: 0),
        new(0.75, RotateDeg: -3 * k, TranslateYPct: -5 * k),
        new(1, RotateDeg: 0, TranslateYPct: 0),
    ];
}
