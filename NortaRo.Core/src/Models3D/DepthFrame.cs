/*
 * An immutable keyframe for a 3D model: an offset, rotations about three axes that default to
 * zero, and optional translation, opacity and scale; Flat turns it into a flat EffectFrame.
 */
using NortaRo.Core.Animation;

namespace NortaRo.Core.Models3D;

public readonly record struct DepthFrame(
    double Offset,
    double Rx = 0,
    double Ry = 0,
    double Rz = 0,
    double? TranslateXPct = null,
    double? TranslateYPct = null,
    double? Opacity = null,
    double? Scale = null)
{
    public EffectFrame Flat => new(Offset, Opacity, Scale, null, TranslateXPct, TranslateYPct, null, null);
}
