namespace NortaRo.Wpf.Controls;

/// <summary>The swatch set the colour picker shows, in the order of its palette list.</summary>
public enum ColorPaletteKind
{
    Theme,
    Project,
    Standard,
    Recent,
}
