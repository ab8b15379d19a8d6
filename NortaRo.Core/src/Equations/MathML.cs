namespace NortaRo.Core.Equations;

/// <summary>
/// A grid of cells: a matrix, a set of cases or aligned equations.
/// </summary>
/// <param name="Rows">
/// Row-major cell grid, top to bottom. Rows are not assumed to be the same
/// length.
/// </param>
/// <param name="Open">The fence opening the grid; empty for none.</param>
/// <param name="Close">The fence closing the grid; empty for none.</param>
/// <param name="Kind">What the grid is; selects the spoken gloss.</param>
public sealed record MathMatrix(
    IReadOnlyList<IReadOnlyList<MathNode>> Rows,
    string Open,
    string Close,
    MatrixKind Kind) : MathNode;

/// <summary>
/// An accent over a body, such as a vector arrow, a hat or a bar.
/// </summary>
/// <param name="Body">The content carrying the mark.</param>
/// <param name="Kind">Which mark.</param>
public sealed record MathAccent(MathNode Body, MathAccentKind Kind) : MathNode;

/// <summary>
/// A subtree drawn in a different math font, such as blackboard bold or bold.
/// </summary>
/// <param name="Body">The content drawn in the other font.</param>
/// <param name="Font">The font to use.</param>
public sealed record MathStyled(MathNode Body, MathFont Font) : MathNode;

/// <summary>
/// Rewrites text into a styled math alphabet.
/// </summary>
public static class MathAlphabets
{
    /// <summary>
    /// Styles <paramref name="text"/> in <paramref name="font"/>.
    /// </summary>
    public static string Style(string text, MathFont font) => LatexSymbols.ToStyled(text, font);
}
