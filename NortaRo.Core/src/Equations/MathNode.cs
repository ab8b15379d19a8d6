namespace NortaRo.Core.Equations;

/// <summary>
/// Base of the equation tree; MathMlWriter.Node writes nothing for a subtype it does not match.
/// </summary>
public abstract partial record MathNode;

/// <summary>A horizontal run of nodes; the body of a group, a table cell, a fraction part.</summary>
public sealed record MathRow(System.Collections.Generic.IReadOnlyList<MathNode> Items) : MathNode;
