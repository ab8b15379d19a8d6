using System.Globalization;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// Named font set. <see cref="Latin"/> is the display name referenced on slides by
/// the <c>+major</c> / <c>+minor</c> tokens; the script slots let 东亚 / CJK runs
/// resolve to the right face; <see cref="Fallbacks"/> is the trailing family chain,
/// where CSS generic families are written bare.
/// </summary>
public sealed class FontSet
{
    public string? Latin { get; set; }
    public string? EastAsian { get; set; }
    public string? Complex { get; set; }
    public Dictionary<string, string> Scripts { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<string> Fallbacks { get; set; } = [];
    public int Weight { get; set; }
    public string? EmbedAssetId { get; set; }

    /// <summary>
    /// The full ordered family stack for this set as CSS: quoted family
    /// names, then bare generics.
    /// </summary>
    public string CssStack()
    {
        // Latin is assumed set; a null Latin fails inside Quote when it iterates the characters,
        // rather than being skipped like the other slots.
        var parts = new List<string> { Quote(Latin!) };
        if (!string.IsNullOrWhiteSpace(EastAsian)) parts.Add(Quote(EastAsian));
        if (!string.IsNullOrWhiteSpace(Complex)) parts.Add(Quote(Complex));
        // Blank fallback entries are dropped so the stack never has an empty quoted family.
        parts.AddRange(Fallbacks.Where(f => !string.IsNullOrWhiteSpace(f)).Select(GenericOrQuote));
        return string.Join(", ", parts);
    }

    /// <summary>CSS stack preferring the script-specific family for a BCP 47 language.</summary>
    public string CssStackFor(string lang)
    {
        // Lookup is case-insensitive because Scripts uses OrdinalIgnoreCase; a blank mapped family
        // falls back to the plain stack.
        if (!Scripts.TryGetValue(lang, out var script) || string.IsNullOrWhiteSpace(script))
            return CssStack();
        // The script family is prepended, so "ja" mapped to a Japanese face yields that face, then
        // Latin, the other slots and fallbacks.
        return Quote(script) + ", " + CssStack();
    }

    /// <summary>
    /// Scripts and Fallbacks get new collections so edits to the clone don't reach the source set.
    /// </summary>
    public FontSet Clone() => new()
    {
        Latin = Latin,
        EastAsian = EastAsian,
        Complex = Complex,
        Scripts = new Dictionary<string, string>(Scripts),
        Fallbacks = Fallbacks.ToList(),
        Weight = Weight,
        EmbedAssetId = EmbedAssetId,
    };

    /// <summary>
    /// Generics must stay unquoted to keep their generic meaning; "Serif " becomes serif, while
    /// "Arial" becomes "\"Arial\"".
    /// </summary>
    private static string GenericOrQuote(string f) =>
        s_generic.Contains(f.Trim()) ? f.Trim().ToLowerInvariant() : Quote(f);

    private static readonly HashSet<string> s_generic = new(StringComparer.OrdinalIgnoreCase)
    {
        "serif", "sans-serif", "monospace", "cursive", "fantasy",
        "system-ui", "ui-serif", "ui-sans-serif", "ui-monospace", "math", "emoji",
    };

    /// <summary>CSS <c>font-family</c> value: always double-quoted (so spaces are
    /// legal), with embedded quotes, backslashes, newlines and <c>; { } &lt; &gt;</c>
    /// stripped so the value cannot escape the string.</summary>
    public static string Quote(string family)
    {
        var sb = new StringBuilder("\"");
        foreach (var ch in family)
        {
            // Stripping instead of escaping keeps the output a single closed CSS string; the
            // family text may lose those characters.
            if (ch is '"' or '\\' or '\n' or '\r' or ';' or '{' or '}' or '<' or '>')
                continue;
            sb.Append(ch);
        }
        return sb.Append('"').ToString();
    }
}

/// <summary>
/// The two font sets a theme carries — <see cref="Major"/> is the Heading/Display
/// face, <see cref="Minor"/> the Body face — plus the type scale. Slides reference
/// the sets through the <c>+major</c> / <c>+minor</c> tokens and the renderer
/// resolves each family by script.
/// </summary>
public sealed class FontScheme
{
    /// <summary>Heading / Display family.</summary>
    public FontSet Major { get; set; } = new() { Latin = "Segoe UI Semibold" };

    /// <summary>Body family.</summary>
    public FontSet Minor { get; set; } = new() { Latin = "Segoe UI" };

    /// <summary>Base font size in px used for the modular type scale.</summary>
    public double BaseSize { get; set; } = 16;

    /// <summary>Modular type scale ratio (1.2 = minor third).</summary>
    public double Ratio { get; set; } = 1.2;

    /// <summary>Resolves a <c>+major</c> / <c>+minor</c> token to its set; returns
    /// <c>null</c> for a literal family name (or a null/empty value).</summary>
    public FontSet? SetFor(string? family)
    {
        // Null compares unequal to both tokens, so null and literals both fall through to null.
        if (string.Equals(family, FontTokens.Major, StringComparison.OrdinalIgnoreCase)) return Major;
        if (string.Equals(family, FontTokens.Minor, StringComparison.OrdinalIgnoreCase)) return Minor;
        return null;
    }

    /// <summary>
    /// The Latin face an OOXML/CSS consumer should write for a font value: tokens
    /// resolve to the set's display name; literals pass through.
    /// </summary>
    public string? ResolveFamily(string? family)
    {
        // An empty value resolves to the body face, matching CssStack's empty case.
        if (string.IsNullOrWhiteSpace(family))
            return Minor.Latin;
        return SetFor(family)?.Latin ?? family;
    }

    /// <summary>CSS stack for a font value — either a literal family name or a
    /// <c>+major</c> / <c>+minor</c> token. A literal is quoted and followed by
    /// <c>sans-serif</c>; an empty value uses the body stack.</summary>
    public string CssStack(string? family)
    {
        // Tokens take the set's full stack; only literals get the sans-serif fallback.
        if (SetFor(family)?.CssStack() is { } stack)
            return stack;
        if (!string.IsNullOrWhiteSpace(family))
            return FontSet.Quote(family) + ", sans-serif";
        return Minor.CssStack();
    }

    /// <summary>Pixel size for a modular type-scale step: <c>BaseSize × Ratio^step</c>.</summary>
    public double SizeForStep(int step) => Math.Round(BaseSize * Math.Pow(Ratio, step), 1, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Nested sets are deep-cloned through FontSet.Clone.
    /// </summary>
    public FontScheme Clone() => new()
    {
        Major = Major.Clone(),
        Minor = Minor.Clone(),
        BaseSize = BaseSize,
        Ratio = Ratio,
    };

    /// <summary>
    /// Invariant culture keeps a dot decimal separator in CSS; up to four decimals, trailing zeros
    /// dropped, so 1.5 prints as "1.5".
    /// </summary>
    internal static string Num(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>
    /// Languages mapped in both sets appear once, compared case-insensitively.
    /// </summary>
    public IEnumerable<string> Languages => Major.Scripts.Keys.Concat(Minor.Scripts.Keys).Distinct(StringComparer.OrdinalIgnoreCase);
}
