namespace NortaRo.Core.Runtime;

/// <summary>One parsed segment of a word-bank template.</summary>
public sealed record TemplatePart(string Text, string[] Alternatives)
{
	/// <summary>
	/// A segment is a blank exactly when it carries at least one accepted word; plain text has
	/// none.
	/// </summary>
	public bool IsBlank => Alternatives.Length > 0;
}
