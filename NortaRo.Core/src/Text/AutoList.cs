using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Text;

/// <summary>
/// One auto-list typing decision: the markers to apply once the typed marker has been
/// committed into the paragraph.
/// </summary>
public readonly record struct AutoListMatch(
    ListStyle Style, int Start, ListNumberFormat? Format, string? Symbol);

/// <summary>
/// Word's <em>MarkerAutoFormat</em> for copy: typing a marker then Space starts a real
/// list. The single definition of what a marker means, shared by every copy surface.
/// </summary>
public static class AutoList
{
    /// <summary>The en dash used as the list symbol for a typed <c>-</c> marker.</summary>
    public const string DashSymbol = "–";

    /// <summary>
    /// The marker a typed run spells, when it is one:
    /// <c>* - &gt; 1. 2) 1) a. (b) i. A) I)</c>. Pure — no mutation — so the live
    /// posting path and the document scan share one definition.
    /// </summary>
    public static AutoListMatch? Detect(string typed)
    {
        switch (typed)
        {
            case "*":
                return new AutoListMatch(ListStyle.Bullet, 1, null, null);
            case "-":
                return new AutoListMatch(ListStyle.Bullet, 1, null, DashSymbol);
            case ">":
                return new AutoListMatch(ListStyle.Arrow, 1, null, null);
        }

        // After the three single-character bullets, numbered markers need 2 to 6 characters, for
        // example "1." up to "(9999)".
        if (typed.Length is < 2 or > 6) return null;

        string body;
        ListNumberFormat format;
        // The "(x)" form is tested first, because it also ends in ')' and would otherwise be read
        // as "x)" with a stray '('.
        if (typed[0] == '(' && typed[^1] == ')') { body = typed[1..^1]; format = ListNumberFormat.Parentheses; }
        else if (typed[^1] == ')') { body = typed[..^1]; format = ListNumberFormat.Parenthesis; }
        else if (typed[^1] == '.') { body = typed[..^1]; format = ListNumberFormat.Period; }
        else return null;
        if (body.Length == 0) return null;

        if (body.All(char.IsAsciiDigit))
        {
            // Digits that overflow int, or exceed 9999, are rejected instead of being clamped.
            if (!int.TryParse(body, out int number) || number is < 0 or > 9999) return null;
            return new AutoListMatch(ListStyle.Number, number, format, null);
        }

        // Roman numerals (i. ii. I)) before the single letters; of the one-letter
        // numerals only i/I counts as Roman, the rest are letters.
        if (Roman(body) is { } value && (body.Length > 1 || body == "i" || body == "I"))
            return new AutoListMatch(char.IsUpper(body[0]) ? ListStyle.UpperRoman : ListStyle.LowerRoman, value, format, null);

        if (body.Length == 1 && char.IsAsciiLetter(body[0]))
            return new AutoListMatch(
                char.IsUpper(body[0]) ? ListStyle.UpperAlpha : ListStyle.LowerAlpha,
                char.ToLowerInvariant(body[0]) - 'a' + 1, format, null);

        return null;
    }

    public static TextParagraph Apply(TextParagraph p, AutoListMatch m)
    {
        p.List = m.Style;
        // A typed "0." gives Start 0 from Detect. The paragraph clamps it to 1.
        p.ListStart = Math.Max(1, m.Start);
        p.ListNumberFormat = m.Format;
        p.ListSymbol = m.Symbol;
        return p;
    }

    private static int? Roman(string s)
    {
        // Mixed case such as "Iv" is rejected. Each numeral must be all lower case or all upper
        // case.
        if (!s.All(c => "ivxlcdm".Contains(c)) && !s.All(c => "IVXLCDM".Contains(c))) return null;

        static int Value(char c) => char.ToLowerInvariant(c) switch
        {
            'i' => 1, 'v' => 5, 'x' => 10, 'l' => 50, 'c' => 100, 'd' => 500, _ => 1000,
        };

        var lower = s.ToLowerInvariant();
        int total = 0;
        for (int i = 0; i < lower.Length; i++)
        {
            int v = Value(lower[i]);
            // Subtractive rule: a symbol is subtracted when the next symbol is larger, for example
            // "xiv" gives 10 - 1 + 5 = 14.
            total += i + 1 < lower.Length && Value(lower[i + 1]) > v ? -v : v;
        }

        // Canonical forms only.
        return total is > 0 and < 4000 && ToRoman(total) == lower ? total : null;
    }

    private static string ToRoman(int n)
    {
        int[] values = [1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1];
        string[] symbols = ["m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i"];
        var sb = new StringBuilder();
        for (int i = 0; i < values.Length; i++)
            while (n >= values[i]) { sb.Append(symbols[i]); n -= values[i]; }
        return sb.ToString();
    }
}
