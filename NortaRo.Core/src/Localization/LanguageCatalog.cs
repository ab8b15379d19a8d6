using System.Globalization;

namespace NortaRo.Core.Localization;

/// <summary>The .NET culture names as translation languages, English name and native one
/// side by side, and whether each reads right to left. The codes are what publish writes
/// into the output file.</summary>
public static class LanguageCatalog
{
    private static readonly HashSet<string> s_rtl = new(StringComparer.OrdinalIgnoreCase)
    { "ar", "he", "iw", "fa", "ur", "yi", "ps", "sd", "ug", "dv", "ckb", "ku-Arab" };

    /// <summary>Direction from the code: a right-to-left language, or a tag whose first subtag
    /// is one, unless the tag names the Latin script.</summary>
    public static bool IsRightToLeft(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return false;
        var c = code.Trim();
        if (s_rtl.Contains(c)) return true;
        var cut = c.IndexOf('-');
        // For example "ar-EG" is right to left, while "ku-Latn" or "sd-Latn-PK" are not; a leading
        // hyphen gives no first subtag and returns false.
        return cut > 0 && s_rtl.Contains(c[..cut]) && !c.Contains("Latn", StringComparison.OrdinalIgnoreCase);
    }

    public static string DisplayName(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;
        try
        {
            var culture = CultureInfo.GetCultureInfo(code);
            // An invariant or unknown culture falls through to the bare code.
            if (culture.Name.Length > 0 && !culture.EnglishName.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase))
                return culture.EnglishName + " (" + code + ")";
        }
        catch (CultureNotFoundException) { }
        return code;
    }

    private static IReadOnlyList<LanguageChoice>? s_choices;

    /// <summary>Every neutral and specific culture the runtime knows, deduplicated by its
    /// normalized code and sorted by name.</summary>
    public static IReadOnlyList<LanguageChoice> Choices => s_choices ??= CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
        .Where(c => !string.IsNullOrEmpty(c.Name) && Normalize(c.Name) is not null && !c.EnglishName.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase))
        .Select(c => new LanguageChoice(Normalize(c.Name)!, c.EnglishName, c.NativeName, IsRightToLeft(c.Name) || c.TextInfo.IsRightToLeft))
        .DistinctBy(c => c.Code, StringComparer.OrdinalIgnoreCase).OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>Words match against code and both names. Words are matched independently
    /// rather than as a whole phrase; every word must match.</summary>
    public static IEnumerable<LanguageChoice> Search(string query)
    {
        // An empty or blank query has no words, so every choice matches.
        var words = (query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return Choices.Where(c => words.All(w => c.Code.Contains(w, StringComparison.OrdinalIgnoreCase) || c.Name.Contains(w, StringComparison.OrdinalIgnoreCase) || c.NativeName.Contains(w, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Idempotent casing of a language tag: underscores become hyphens, the language
    /// is lower case, a four-letter script title case, a two-letter region upper case, and any
    /// other subtag stays as written. Null for anything that is not at most four subtags of one
    /// to eight ASCII letters or digits, led by a two- or three-letter language.</summary>
    public static string? Normalize(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var parts = code.Trim().Replace('_', '-').Split('-');
        // Every subtag must be one to eight ASCII letters or digits, at most four subtags;
        // "en-US-x" passes, "en--US" does not.
        if (parts.Length > 4 || parts.Any(p => p.Length is < 1 or > 8 || !p.All(char.IsAsciiLetterOrDigit))) return null;
        if (parts[0].Length is < 2 or > 3 || !parts[0].All(char.IsAsciiLetter)) return null;

        var result = new List<string> { parts[0].ToLowerInvariant() };
        for (var i = 1; i < parts.Length; i++)
        {
            var part = parts[i];
            // For example "zh_hant_tw" becomes "zh-Hant-TW"; a three-digit region such as "419" is
            // kept as written.
            result.Add(part.Length == 4 && part.All(char.IsAsciiLetter)
                ? char.ToUpperInvariant(part[0]) + part[1..].ToLowerInvariant()
                : part.Length == 2 ? part.ToUpperInvariant() : part);
        }
        return string.Join('-', result);
    }
}

public sealed record LanguageChoice(string Code, string Name, string NativeName, bool IsRightToLeft)
{
    public string Label => Name + "  -  " + Code;
}
