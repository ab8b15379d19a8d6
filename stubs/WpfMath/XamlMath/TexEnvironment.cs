// Stand-in for the WpfMath/XamlMath library: only the members NortaRo.Wpf calls.
using System.Windows.Media;

namespace XamlMath;

/// <summary>What a formula is drawn with: its style, font size, text font and colour.</summary>
public sealed class TexEnvironment
{
    internal TexEnvironment(TexStyle style, double scale, string textFont, Brush foreground)
    {
        Style = style;
        Scale = scale;
        TextFont = textFont;
        Foreground = foreground;
    }

    public TexStyle Style { get; }

    /// <summary>The font size, in device-independent units.</summary>
    public double Scale { get; }

    public string TextFont { get; }

    public Brush Foreground { get; }
}
