/*
 * Evaluates 3D model effects at a time t and combines them with the model's resting view rotation.
 * Emphasis uses the spec's cycle and easing. Entrances and exits use a fixed ease-out, and an exit
 * plays the entrance backwards. Both return null when no 3D effect applies at t.
 */
using NortaRo.Core.Animation;
using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

public static class Model3DPreview
{
    public static DepthFrame? Emphasis(EmphasisSpec spec, double t)
    {
        if (!Model3DEffects.IsModelOnly(spec.Kind))
        {
            return null;
        }

        // CycleAt gives the local progress within the cycle and whether the effect is active at t.
        // Outside its active time there is no frame.
        var (local, active) = AnimationPreview.CycleAt(t, spec.Duration, spec.Repeat, spec.Loop);
        return active ? Model3DEffects.Sample(Model3DEffects.EmphasisFrames(spec), Easings.Get(spec.Easing).Evaluate(local)) : null;
    }

    public static DepthFrame? EntranceOrExit(AnimationSpec spec, double t, bool exit)
    {
        if (!Model3DEffects.IsModelOnly(spec.Effect) || t < 0)
        {
            return null;
        }

        // A duration of zero or less falls back to 0.5.
        double duration = spec.Duration > 0 ? spec.Duration : 0.5;
        if (t > duration)
        {
            return null;
        }

        double p = Easings.Get(EasingKind.EaseOut).Evaluate(Math.Clamp(t / duration, 0, 1));
        // For an exit the eased progress is reversed, so the model ends where the entrance starts:
        // faded and offset.
        return Model3DEffects.Sample(Model3DEffects.EntranceFrames(spec), exit ? 1 - p : p);
    }

    public static double[] Rotation(ModelView view, DepthFrame? frame)
    {
        double[] m = ModelViewMath.RotationMatrix(view.RotationX, view.RotationY, view.RotationZ);
        // With no frame the resting view matrix is returned as it is. Otherwise the effect's
        // rotation matrix is the first operand of Multiply3.
        return frame is not { } f
            ? m
            : ModelViewMath.Multiply3(ModelViewMath.RotationMatrix(f.Rx, f.Ry, f.Rz), m);
    }
}
