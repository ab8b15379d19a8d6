namespace NortaRo.Core.Localization;

/// <summary>Project-level list of product/acronym/brand names that must not be translated, with the
/// pure checks shared by the editor (inline highlight) and the package audit. Matching is CASE-SENSITIVE
/// and literal: a translation that lowercased "NortaRo" is a real error. Normalization keeps the
/// stored order and dedupes so project files stay stable across saves.</summary>
public static class DoNotTranslateTerms
{
    /// <summary>Hard cap per term/count so a pasted wall of text cannot bloat the project file.</summary>
    public const int MaxTermLength = 200;
    /// <summary>
    /// Terms past this count are dropped silently by Normalize.
    /// </summary>
    public const int MaxTerms = 1000;

    /// <summary>Trim, drop empty, cap length, dedupe case-sensitively, cap count. Keeps original order.</summary>
    public static List<string> Normalize(IEnumerable<string>? terms)
    {
        var result = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Null input and null entries are treated as empty. Over-long terms are skipped, not
        // truncated.
        foreach (string raw in terms ?? [])
        {
            string t = raw?.Trim() ?? "";
            if (t.Length == 0 || t.Length > MaxTermLength) continue;
            if (!seen.Add(t)) continue;
            result.Add(t);
            // The cap counts kept terms, so duplicates and rejected entries do not use up slots.
            if (result.Count >= MaxTerms) break;
        }
        return result;
    }

    /// <summary>Split pasted text on newlines, commas and semicolons and normalize the pieces.</summary>
    public static List<string> Parse(string text)
        => Normalize((text ?? "").Split(['\r', '\n', ',', ';'], StringSplitOptions.RemoveEmptyEntries));

    /// <summary>The list serialized back into the editor text form (comma separated).</summary>
    public static string Format(IEnumerable<string> terms) => string.Join(", ", terms);

    /// <summary>Configured terms found VERBATIM (ordinal) in the plain text, in configured order.</summary>
    public static List<string> Found(string plainText, IEnumerable<string>? terms)
        => plainText is { Length: > 0 } ? Normalize(terms).Where(t => plainText.Contains(t, StringComparison.Ordinal)).ToList() : [];

    /// <summary>Configured terms present in the source text but missing VERBATIM from the translation.</summary>
    public static List<string> Missing(string? sourcePlain, string? targetPlain, IEnumerable<string>? terms)
        => Found(sourcePlain ?? "", terms).Where(t => targetPlain?.Contains(t, StringComparison.Ordinal) != true).ToList();

    /// <summary>Split one text into plain segments and protected (product name) segments in SOURCE order so
    /// the editor can underline the protected spans. Longest term wins at each position (no overlap, no
    /// duplicates); a text without configured terms is a single non-protected segment.</summary>
    public static List<(string Text, bool Protected)> Split(string? text, IReadOnlyCollection<string>? terms)
    {
        var segments = new List<(string Text, bool Protected)>();
        if (string.IsNullOrEmpty(text)) return segments;
        // Longest first, so with "Forge" and "NortaRo" the longer term wins at the same
        // position.
        var ordered = terms is null ? [] : Normalize(terms).OrderByDescending(t => t.Length).ToList();
        if (ordered.Count == 0) { segments.Add((text, false)); return segments; }

        int start = 0; // beginning of the pending plain run
        int i = 0;
        while (i < text.Length)
        {
            string? hit = null;
            foreach (string term in ordered)
            {
                // Tries each term at every position, so the cost grows with text length times term
                // count; the term cap bounds it.
                if (i + term.Length <= text.Length && string.CompareOrdinal(text, i, term, 0, term.Length) == 0)
                { hit = term; break; }
            }
            // No match: advance one character and leave it in the pending plain run.
            if (hit is null) { i++; continue; }
            if (i > start) segments.Add((text[start..i], false));
            segments.Add((hit, true));
            i += hit.Length;
            start = i;
        }
        // Flushes the trailing plain text after the last protected term.
        if (start < text.Length) segments.Add((text[start..], false));
        return segments;
    }
}
