namespace NortaRo.Core.Animation;

/// <summary>The emphasis effects; the last three drive a 3D model's own rotation.</summary>
public enum EmphasisKind
{
    Pulse,
    Teeter,
    Spin,
    GrowShrink,
    ColorPulse,
    Transparency,
    Bounce,
    Flash,
    Wave,
    Turntable,
    Swing,
    JumpAndTurn,
}

/// <summary>The timing functions that <see cref="Easings"/> maps to curves.</summary>
public enum EasingKind { Linear, EaseIn, EaseOut, EaseInOut, BackIn, BackOut, BackInOut }

/// <summary>
/// The standard motion path shapes of <see cref="MotionPathFactory"/>, a drawn path
/// (<see cref="Freeform"/>), and a standard path whose points were edited (<see cref="EditedShape"/>).
/// </summary>
public enum MotionPathKind { Line, Arc, Curve, Circle, ZigZag, Freeform, Custom, EditedShape }

/// <summary>One emphasis effect: its kind, its names, and its keyframes at a given strength.</summary>
public interface IEmphasisEffect
{
    EmphasisKind Kind { get; }
    string DisplayName { get; }
    string Description { get; }

    /// <summary>The keyframes, at offsets 0..1, with the strength applied.</summary>
    IReadOnlyList<EffectFrame> Frames(double intensity);
}
