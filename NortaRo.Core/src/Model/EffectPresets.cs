namespace NortaRo.Core.Model;

/// <summary>One preset shadow look: blur in px, offset distance in px, angle in degrees.</summary>
public sealed record ShadowLook(double Blur, double Distance, double Angle, double Opacity);

/// <summary>
/// Preset shadow looks, looked up by key; unknown keys give null.
/// </summary>
public static class EffectPresets
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Soft" returns null. Each call builds a new record.
    /// </summary>
    public static ShadowLook? Shadow(string key) => key switch
    {
        "outer" => new ShadowLook(8, 4, 45, 0.35),
        "bottom" => new ShadowLook(10, 6, 90, 0.35),
        "soft" => new ShadowLook(24, 8, 90, 0.25),
        "hard" => new ShadowLook(0, 5, 45, 0.6),
        "glowlike" => new ShadowLook(16, 0, 0, 0.45),
        _ => null,
    };
}
