namespace NortaRo.Core.Text;

/// <summary>A rope issue paired with the checker that reported it, for suggestions and additions.</summary>
public readonly record struct ProofingIssue(int Start, int Length, string Word, SpellChecker Checker);
