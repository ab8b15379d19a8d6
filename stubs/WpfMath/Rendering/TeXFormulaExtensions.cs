// Stand-in for the WpfMath library: only the members NortaRo.Wpf calls.
using System.Windows.Media;
using XamlMath;

namespace WpfMath.Rendering;

/// <summary>Draws a formula.</summary>
public static class TeXFormulaExtensions
{
    /// <summary>The formula's outlines, the baseline of its first line at y = 0, at font size
    /// <paramref name="scale"/>.</summary>
    public static Geometry RenderToGeometry(this TexFormula formula, TexEnvironment environment, double scale)
    {
        var layout = new TexLayout(environment.TextFont, environment.Style == TexStyle.Display);
        var box = layout.Build(formula.Root, scale > 0 ? scale : environment.Scale, environment.Style == TexStyle.Display);
        var group = new GeometryGroup { FillRule = FillRule.Nonzero };
        box.Draw(group, 0, 0);
        group.Freeze();
        return group;
    }
}
