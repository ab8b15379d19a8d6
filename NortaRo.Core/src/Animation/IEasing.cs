namespace NortaRo.Core.Animation;

/// <summary>
/// A timing function mapping a linear phase t∈[0,1] to an eased progress, so the CSS
/// renderer's <c>animation-timing-function</c> and the preview agree. The CSS-standard
/// cubic-bezier keywords are:
/// ease-in (0.42,0,1,1), ease-out (0,0,0.58,1), ease-in-out (0.42,0,0.58,1).
/// </summary>
public interface IEasing
{
    /// <summary>The CSS <c>animation-timing-function</c> value, e.g. <c>cubic-bezier(0.42,0,1,1)</c>.</summary>
    string Css { get; }

    /// <summary>Progress for a linear phase t∈[0,1] (endpoints pinned to 0 and 1).</summary>
    double Evaluate(double t);
}
