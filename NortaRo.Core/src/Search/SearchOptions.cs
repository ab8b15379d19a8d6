using System.Text.RegularExpressions;

namespace NortaRo.Core.Search;

/// <summary>
/// A search.
/// </summary>
public sealed record SearchOptions(
    string Query,
    bool MatchCase = false,
    bool WholeWord = false,
    bool SlideText = true,
    bool Notes = true,
    bool AltText = true,
    bool TriggerScripts = true,
    bool VariableNames = false)
{
    /// <summary>Null when there is nothing to match. The timeout is a backstop, not a contract.</summary>
    public Regex? Pattern()
    {
        if (string.IsNullOrEmpty(Query)) return null;
        // Escaping makes the query literal, so "a.b" matches only a dot and not any character.
        var expr = Regex.Escape(Query);
        // Lookarounds are used in place of \b so that a query starting or ending with punctuation
        // still gets letter, digit and underscore boundaries.
        if (WholeWord) expr = @"(?<![\p{L}\p{N}_])" + expr + @"(?![\p{L}\p{N}_])";
        return new Regex(expr, RegexOptions.CultureInvariant | (MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase), TimeSpan.FromSeconds(2));
    }
}
