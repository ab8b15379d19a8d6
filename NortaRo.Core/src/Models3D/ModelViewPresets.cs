/*
 * Defines the fixed named view orientations as Euler triples that ModelViewMath turns into
 * rotation matrices, looks them up by key, and declares records for lights and lighting setups.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

/// <summary>
/// X, Y and Z are degrees about the model axes, fed to RotationMatrix in that order; Key is the
/// lookup id.
/// </summary>
public sealed record ModelViewPreset(string Key, string Name, double X, double Y, double Z);

/// <summary>The fixed named views; degrees relative to the model's authored axes.</summary>
public static class ModelViewPresets
{
    /// <summary>
    /// tan 35.2644° ≈ 1/√2, so with Y at ±45 or ±135 the view looks along a cube's body diagonal.
    /// </summary>
    public const double Iso = 35.2644;

    /// <summary>
    /// Order matters to NearestPreset, which returns the first entry within tolerance.
    /// </summary>
    public static IReadOnlyList<ModelViewPreset> All { get; } =
    [
        new("front", "Front", 0, 0, 0),
        new("back", "Back", 0, 180, 0),
        new("left", "Left", 0, 90, 0),
        new("right", "Right", 0, -90, 0),
        new("top", "Top", 90, 0, 0),
        new("bottom", "Bottom", -90, 0, 0),
        new("aboveFrontLeft", "Above Front Left", Iso, 45, 0),
        new("aboveFrontRight", "Above Front Right", Iso, -45, 0),
        new("aboveBackLeft", "Above Back Left", Iso, 135, 0),
        new("aboveBackRight", "Above Back Right", Iso, -135, 0),
        new("belowFrontLeft", "Below Front Left", -Iso, 45, 0),
        new("belowFrontRight", "Below Front Right", -Iso, -45, 0),
        new("aboveFront", "Above Front", 30, 0, 0),
        new("belowFront", "Below Front", -30, 0, 0),
    ];

    /// <summary>
    /// Case-insensitive key match; an unknown key gives null.
    /// </summary>
    public static ModelViewPreset? Find(string key) =>
        All.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
}

/// <summary>One authored light: direction plus color and intensity.</summary>
public sealed record ModelLight(double X, double Y, double Z, string Color, double Intensity);

/// <summary>A named built-in lighting setup.</summary>
public sealed record ModelLightingPreset(ModelLighting Kind, string Name, string AmbientColor,
    double AmbientIntensity, IReadOnlyList<ModelLight> Lights);
