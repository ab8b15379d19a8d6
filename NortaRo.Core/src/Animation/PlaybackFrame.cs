namespace NortaRo.Core.Animation;

using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

/// <summary>
/// What a single object looks like at one instant of a slide's timeline: whether it is
/// visible, plus the inputs the renderer consumes (opacity, transform, clip, hue).
/// </summary>
public readonly record struct PlaybackFrame(bool Visible, double Opacity, double ScaleX, double ScaleY,
    double RotateDeg, double OffsetX, double OffsetY, RevealClip Clip, double HueDeg)
{
    /// <summary>
    /// The identity frame that every animation starts from: visible, fully opaque, no transform, no
    /// clip and no hue shift.
    /// </summary>
    public static PlaybackFrame Shown { get; } = new(
        Visible: true, Opacity: 1.0, ScaleX: 1.0, ScaleY: 1.0,
        RotateDeg: 0.0, OffsetX: 0.0, OffsetY: 0.0,
        Clip: RevealClip.None, HueDeg: 0.0);

    /// <summary>Hidden: the shown frame, made invisible and fully transparent.</summary>
    public static PlaybackFrame Off { get; } = Shown with
    {
        Visible = false,
        Opacity = 0.0,
    };

    /// <summary>
    /// The rotation matrix carried while a 3D model turns. <c>null</c> outside a turn.
    /// </summary>
    public double[]? Turn { get; init; }

    /// <summary>
    /// True for a shown frame with nothing animating it: every transform at its identity
    /// (within 1e-9), no clip, no hue shift and no turn.
    /// </summary>
    public bool IsNeutral =>
        Visible && Math.Abs(Opacity - 1.0) < 1e-9 && Math.Abs(ScaleX - 1.0) < 1e-9 && Math.Abs(ScaleY - 1.0) < 1e-9
        && Math.Abs(RotateDeg) < 1e-9 && Math.Abs(OffsetX) < 1e-9 && Math.Abs(OffsetY) < 1e-9
        && Clip.IsNone && Math.Abs(HueDeg) < 1e-9
        && Turn == null;  // a turn mid-flight is still an animation in progress
}
