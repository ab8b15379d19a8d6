// Stand-in for the WpfMath/XamlMath library: only the members NortaRo.Wpf calls.
namespace XamlMath;

/// <summary>A parsed formula, ready to be laid out and drawn.</summary>
public sealed class TexFormula
{
    internal TexFormula(TexNode root) => Root = root;

    internal TexNode Root { get; }
}
