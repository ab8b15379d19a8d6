// Stand-in for the WpfMath library: only the members NortaRo.Wpf calls.
using System.Windows.Media;
using XamlMath;

namespace WpfMath.Rendering;

/// <summary>Makes the environment a formula is drawn in.</summary>
public static class WpfTeXEnvironment
{
    public static TexEnvironment Create(TexStyle style = TexStyle.Display, double scale = 20,
        string systemTextFontName = "Arial", Brush? foreground = null) =>
        new(style, scale, systemTextFontName, foreground ?? Brushes.Black);
}
