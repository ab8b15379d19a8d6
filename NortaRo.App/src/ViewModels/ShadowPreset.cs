namespace NortaRo.App.ViewModels;

/// <summary>A shadow-preset definition.</summary>
/// <param name="Glow">Optional glow; null = no glow.</param>
public sealed record ShadowPreset(string Name, bool On, double Blur,
    double Distance, double Angle, double Opacity, string? Glow = null);
