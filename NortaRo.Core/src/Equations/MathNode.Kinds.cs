namespace NortaRo.Core.Equations;

/// <summary>
/// A single atom in the parsed expression tree. Every node is a record; the
/// whole tree is therefore compare-by-value.
/// </summary>
public abstract partial record MathNode;

/// <summary>An identifier such as 'x' or 'Θ'.</summary>
public sealed record MathIdentifier(string Text, string Speech, string? Command = null) : MathNode;

/// <summary>
/// Text is kept as written, so "1.0" and "1" are different nodes under record equality.
/// </summary>
public sealed record MathNumber(string Text) : MathNode;

/// <summary>
/// Kind classifies an operator token; Addition is a kind of its own, separate from Binary.
/// </summary>
public enum MathOperatorKind
{
    Addition,
    Binary,
    Relation,
    Punctuation,
    Fence,
    Accent,
    Large,
    Ordinary,
    Close,
    Open,
    Inner,
}

/// <summary>
/// A single operator token, e.g. '+', '≤', '∑', with its spoken form.
/// </summary>
public sealed record MathOperator(
    string Text,
    MathOperatorKind Kind,
    string Speech,
    string? Command = null) : MathNode;

/// <summary>
/// A named function operator (sin, cos, log, …). Carries whether it takes limits.
/// </summary>
public sealed record MathFunction(string Name, bool TakesLimits = false) : MathNode;

/// <summary>Natural language text inside a formula.</summary>
public sealed record MathText(string Text) : MathNode;

/// <summary>Horizontal whitespace, in em.</summary>
public sealed record MathSpace(double Em) : MathNode;

/// <summary>
/// Record equality compares Numerator and Denominator by value, so two fractions differing only in
/// HasBar are unequal; a bar-less fraction is stacked without a rule.
/// </summary>
public sealed record MathFraction(MathNode Numerator, MathNode Denominator, bool HasBar = true) : MathNode;

/// <summary>
/// A root with its body and index.
/// </summary>
public sealed record MathRoot(MathNode Body, MathNode Index) : MathNode;

/// <summary>
/// A base carrying a subscript and/or superscript, and whether the scripts
/// are placed as limits.
/// </summary>
public sealed record MathScripts(MathNode Base, MathNode? Sub, MathNode? Sup, bool Limits) : MathNode;

/// <summary>'⟨' ... '⟩' and friends; the body enclosed by an open/close pair.</summary>
public sealed record MathDelimited(string Open, string Close, MathNode Body) : MathNode;
