using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Finds and expands the <c>%Name%</c> references inside text.
/// The engine expands these into display text at view build, and authoring uses the
/// same matches for Rename and for the publish-time checks, so a reference means the
/// same thing in every surface.
///
/// A name is anything between two percent signs that contains no whitespace, which is
/// how the wizard's pickers insert them. <c>%%</c> or text with only one sign is left
/// alone, and a name the engine does not know resolves to nothing.
/// </summary>
public static partial class VariableText
{
    /// <summary>
    /// One or more characters that are neither a percent sign nor whitespace, so %% never matches
    /// and "%a b%" is not a reference.
    /// </summary>
    [GeneratedRegex(@"%([^%\s]+)%", RegexOptions.CultureInvariant)]
    private static partial Regex ReferenceRegex();

    /// <summary>The variable names a string references.</summary>
    public static IEnumerable<string> FindReferences(string? text)
    {
        // Null and empty text both give an empty sequence, so callers never need a null check.
        if (string.IsNullOrEmpty(text))
            return Array.Empty<string>();
        // Each match is split by VariableFormat so a formatted reference such as %Clock:mm%
        // reports the bare name Clock, the same name Rename compares against.
        return ReferenceRegex().Matches(text).Select(m => VariableFormat.Split(m.Groups[1].Value).Name);
    }

    /// <summary>
    /// Expands each reference with the lookup receiving the name AND the format, so a
    /// reference like %Clock:mm% can render in its format.
    /// </summary>
    public static string SubstituteFormatted(string text, Func<string, string?, string?> lookup) =>
        ReferenceRegex().Replace(text, m =>
        {
            var (name, format) = VariableFormat.Split(m.Groups[1].Value);
            // Returning the whole match when the lookup has nothing keeps an unknown reference,
            // signs and format included, in the output.
            return lookup(name, format) ?? m.Value;
        });

    /// <summary>
    /// Replaces each reference with the value the lookup returns, or leaves the
    /// reference exactly as it was when the lookup returns null. Leaving it untouched
    /// is what lets an unresolved name stay visible instead of vanishing.
    /// </summary>
    public static string Substitute(string text, Func<string, string?> lookup) =>
        ReferenceRegex().Replace(text, m => lookup(m.Groups[1].Value) ?? m.Value);

    /// <summary>
    /// Rewrites a reference to a variable that was renamed. Backs the refactor
    /// rule, so a rename taken from the inspector updates every field that names it
    /// instead of leaving those fields to expand to nothing.
    /// </summary>
    public static string Rename(string text, string oldName, string newName) =>
        SubstituteFormatted(text, (n, f) => n == oldName ? "%" + newName + (f == null ? "" : ":" + f) + "%" : null);

    /// <summary>The variable names a run references, across its whole text.</summary>
    public static IEnumerable<string> FindReferences(RichText? text) =>
        text?.Paragraphs.SelectMany(p => p.Runs).SelectMany(r => FindReferences(r.Text))
        ?? Array.Empty<string>();

    /// <summary>
    /// Returns the text with each reference to <paramref name="oldName"/> renamed to
    /// <paramref name="newName"/>, formatting preserved. The same name is renamed in every run
    /// that carries one, because a variable has one name whoever is renaming it.
    /// </summary>
    public static RichText Rename(RichText text, string oldName, string newName)
    {
        // Checking first returns the same instance when nothing would change, so a caller can tell
        // by reference that no rename happened and no new paragraphs are built.
        if (!FindReferences(text).Contains(oldName))
            return text;
        return text.WithParagraphs(text.Paragraphs.Select(
            p => p.WithRuns(p.Runs.Select(r => r with { Text = Rename(r.Text, oldName, newName) }).ToList())));
    }
}
