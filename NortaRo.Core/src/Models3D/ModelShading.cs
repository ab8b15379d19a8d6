using System.Numerics;
using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

/// <summary>The editor's light rig for a lighting preset: the ambient colour and each
/// directional light, colours scaled by their intensities.</summary>
public static class ModelShading
{
    /// <summary>The lights <paramref name="lighting"/> draws a model with in the editor.</summary>
    public static EditorLightSet EditorLights(ModelLighting lighting)
    {
        var preset = ModelLightingPresets.Get(lighting);
        return new EditorLightSet(
            Rgb(preset.AmbientColor) * (float)preset.AmbientIntensity,
            preset.Lights.Select(l => new EditorLight(Unit(l.X, l.Y, l.Z), Rgb(l.Color) * (float)l.Intensity)).ToList());
    }

    /// <summary>The direction toward the light, of length one.</summary>
    private static Vec3 Unit(double x, double y, double z)
    {
        var length = Math.Sqrt(x * x + y * y + z * z);
        return length < 1e-12 ? new Vec3(0, 0, 1) : new Vec3(x / length, y / length, z / length);
    }

    /// <summary>A hex colour as 0–1 channels; white when it cannot be read.</summary>
    private static Vector3 Rgb(string color) =>
        ColorValue.TryParse(color, out var r, out var g, out var b, out _)
            ? new Vector3(r / 255f, g / 255f, b / 255f)
            : Vector3.One;
}
