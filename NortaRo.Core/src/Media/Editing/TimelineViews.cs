namespace NortaRo.Core.Media.Editing;

/// <summary>
/// How a video clip is shown in the preview window, as the fractions of the <i>output</i>
/// frame it occupies once its scale, anchor, position offset and crop take effect.
/// </summary>
public readonly record struct PreviewFrame(
    double Width,
    double Height,
    double OffsetX,
    double OffsetY)
{
}

/// <summary>
/// One blurred region of the preview frame: where it sits in the output and how it is drawn.
/// </summary>
public readonly record struct BlurBox(
    /// <summary>
    /// Where it sits in the output frame: left, top, width, height, as fractions of it.
    /// </summary>
    double X,

    double Y,

    double Width,

    double Height,

    /// <summary>
    /// How it is drawn
    /// </summary>
    bool Pixelate);

/// <summary>
/// What a cut transition does to both clips, resolved at one instant.
/// </summary>
public readonly record struct CutTransitionView(
    /// <summary>
    /// The playing clip's own dim over the cut
    /// </summary>
    double Dim,

    /// <summary>
    /// Its volume, dips included
    /// </summary>
    double Volume,

    /// <summary>
    /// The other clip's source time, or <see cref="double.NaN"/> with none on the cut
    /// </summary>
    double OtherSourceTime,

    /// <summary>
    /// Its opacity
    /// </summary>
    double OtherOpacity)
{
    /// <summary>
    /// Carries no transition.
    /// </summary>
    public static readonly CutTransitionView None = new(1, 1, double.NaN, 0);

    /// <summary>
    /// Whether the other clip exists at this instant
    /// </summary>
    public bool HasOther => OtherOpacity > 0 && double.IsFinite(OtherSourceTime);

    /// <summary>
    /// Does the other clip take the cut, or does the playing clip lead out of it
    /// </summary>
    public bool OtherIsNext { get; init; }

    /// <summary>
    /// The blend — which clip takes the preview's cut and how.
    /// <see cref="CutBlend.Dissolve"/> is a crossfade.
    /// </summary>
    public CutBlend Blend { get; init; }

    /// <summary>
    /// How each clip shows itself through the overlap, for the current blend.
    /// </summary>
    public TransitionMask Mask() => Mask(Blend);

    /// <summary>
    /// What the mask is this pair would take for a given blend. The editor asks when a transition
    /// is dragged, so that the preview follows the candidate blend rather than the old one.
    /// </summary>
    public TransitionMask Mask(CutBlend blend)
    {
        // With no other clip, meaning zero opacity or a non-finite source time as in None, every
        // blend gives Hidden.
        if (!HasOther)
            return TransitionMask.Hidden;

        // next is how far the incoming clip has taken over, from 0 to 1. When the other clip leads
        // out, the playing clip is the incoming one, so its share is the complement. For example,
        // OtherOpacity 0.25 gives next 0.75.
        var next = OtherIsNext ? OtherOpacity : 1 - OtherOpacity;
        // The circle holds at radius 0 until next reaches 1/3, then grows linearly to 1 at 2/3.
        // For example, next 0.2 gives 0, 0.5 gives 0.5 and 0.8 gives 1, so the reveal finishes
        // before the overlap ends.
        var radius = Math.Clamp((3 * next) - 1, 0, 1);
        // In a slide, From is the playing clip's shift and To is the other clip's, always one
        // frame apart. At next 0.25 with the other clip coming in, they are -0.25 and 0.75.
        // Dissolve, and any blend not listed, falls to a whole-frame fade at OtherOpacity.
        return blend switch
        {
            CutBlend.Slide => OtherIsNext
                ? new(TransitionMaskShape.Slide, 1, -next, 1 - next)
                : new(TransitionMaskShape.Slide, 1, 1 - next, -next),

            CutBlend.Wipe => OtherIsNext
                ? new(TransitionMaskShape.Band, 1, 1 - next, 1)
                : new(TransitionMaskShape.Band, 1, 0, 1 - next),

            CutBlend.Circle => new(
                OtherIsNext ? TransitionMaskShape.HollowCircle : TransitionMaskShape.Circle,
                1,
                radius,
                radius),

            _ => new(TransitionMaskShape.Whole, OtherOpacity, 0, 1),
        };
    }
}

/// <summary>
/// How a transition clip shows itself over a cut, for the preview and the exporter's passes.
/// </summary>
public readonly record struct TransitionMask(
    TransitionMaskShape Shape,
    double Opacity,
    double From,
    double To)
{
    /// <summary>
    /// Nothing to show — no transition.
    /// </summary>
    public static readonly TransitionMask Hidden = new(TransitionMaskShape.None, 0, 0, 0);

    /// <summary>
    /// The playing clip's shift along the slide's direction; zero for any other shape.
    /// </summary>
    public double PlayingShift => Shape == TransitionMaskShape.Slide ? From : 0;

    /// <summary>
    /// The other clip's shift along the slide's direction; zero for any other shape.
    /// </summary>
    public double OtherShift => Shape == TransitionMaskShape.Slide ? To : 0;
}
