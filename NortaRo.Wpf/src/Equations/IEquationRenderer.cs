namespace NortaRo.Wpf.Equations;

/// <summary>Turns LaTeX into geometry for an equation object.</summary>
public interface IEquationRenderer
{
    /// <summary>Renders <paramref name="latex"/> at <paramref name="fontSize"/>, in display
    /// (stacked) or text (inline) style.</summary>
    EquationDrawing Render(string latex, double fontSize, bool display);
}
