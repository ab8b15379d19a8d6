namespace NortaRo.Core.Equations;

/// <summary>A problem found while reading an equation's LaTeX source.</summary>
public sealed record LatexError(int Position, string Message);

/// <summary>The node read from an equation's LaTeX source, plus any problems found.</summary>
public sealed record LatexParseResult(MathNode Root, IReadOnlyList<LatexError> Errors)
{
    /// <summary>Whether the source reads back without a problem.</summary>
    public bool IsValid => Errors.Count == 0;
}
