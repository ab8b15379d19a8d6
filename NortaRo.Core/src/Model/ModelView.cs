using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

/// <summary>A 3D model's viewpoint: rotation in degrees, zoom multiplier, pan and field of view.</summary>
public record struct ModelView(
    double RotationX,
    double RotationY,
    double RotationZ,
    double Zoom,
    double PanX,
    double PanY,
    double FieldOfView = Model3DObject.DefaultFov)
{
    /// <summary>The resting view: unrotated, zoom 1, centred.</summary>
    public static ModelView Default => new(0, 0, 0, 1, 0, 0);
}
