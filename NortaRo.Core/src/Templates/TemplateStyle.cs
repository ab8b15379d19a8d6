namespace NortaRo.Core.Templates;

/// <summary>
/// Geometry and palette-role hooks for one template family.
/// Colors are role names (<c>@accent</c>, <c>@surface</c>), not literals.
/// </summary>
public sealed record TemplateStyle {
    public double ContentMax { get; init; } = 1120;
    public double Gap { get; init; } = 16;
    public double Pad { get; init; } = 32;
    public double PadMobile { get; init; } = 16;
    public double Radius { get; init; } = 8;

    /// <summary>
    /// Role names are resolved against the active theme, so changing the theme recolors cards
    /// without editing this record.
    /// </summary>
    public string CardFill { get; init; } = "@surface";
    public string CardStroke { get; init; } = "@border";
    public double CardPadding { get; init; } = 20;
    public double MinCard { get; init; } = 240;

    public double HeroMinHeight { get; init; } = 480;
    public string HeroFill { get; init; } = "@surface";
    public bool CenterHero { get; init; } = true;
    /// <summary>
    /// Touch-target floor, 44 by default; nothing in this record enforces it, so consumers must
    /// apply it when sizing interactive elements.
    /// </summary>
    public double MinTap { get; init; } = 44;
}
