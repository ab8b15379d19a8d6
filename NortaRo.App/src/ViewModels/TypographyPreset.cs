namespace NortaRo.App.ViewModels;

/// <summary>A typography preset: role (Heading/Body) + size + weight/style.</summary>
public sealed record TypographyPreset(string Name, bool Heading, double Size,
    bool Bold, bool Italic, string Hint);
