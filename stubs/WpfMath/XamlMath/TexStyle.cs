// Stand-in for the WpfMath/XamlMath library: only the members NortaRo.Wpf calls.
namespace XamlMath;

/// <summary>How a formula is set: displayed (stacked fractions at full size) or inline in text.</summary>
public enum TexStyle
{
    Display,
    Text,
}
