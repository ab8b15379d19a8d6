// Stand-in for the WpfMath library: only the members NortaRo.Wpf calls.
using XamlMath;

namespace WpfMath.Parsers;

/// <summary>Parses TeX math into a <see cref="TexFormula"/>.</summary>
public sealed class WpfTeXFormulaParser
{
    public static WpfTeXFormulaParser Instance { get; } = new();

    private WpfTeXFormulaParser() { }

    /// <summary>The formula <paramref name="tex"/> writes; throws <see cref="FormatException"/> on
    /// unbalanced groups or a command missing its argument.</summary>
    public TexFormula Parse(string tex) => new(new TexParser(tex).ParseAll());
}
