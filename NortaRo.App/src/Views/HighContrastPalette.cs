using System.Windows.Media;

namespace NortaRo.App.Views;

/// <summary>Colour tests of the active palette.</summary>
public static class HighContrastPalette
{
    /// <summary>Whether <paramref name="color"/> is dark: its relative luminance is below one half.</summary>
    public static bool IsDark(Color color)
        => (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B) / 255.0 < 0.5;
}
