/*
 * Turns a math node tree into spoken English. Say walks the tree recursively by node type and
 * hands scripts, fences and grids to SayScripts, SayDelimited and SayMatrix, which call back into
 * Say for their parts. Speak then tidies the joined result. Simple operands (an identifier, number
 * or text, possibly wrapped in one-item rows) get short forms like "a over b". Compound operands
 * are closed with "end ..." words so a listener hears where they stop.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Equations;

/// <summary>
/// Speaks a <see cref="MathNode"/> tree:
/// <c>start fraction</c>/<c>end fraction</c> and <c>to the power of</c>/<c>end power</c>,
/// with <c>open</c>/<c>close</c> for fences. Plain math keeps its own words
/// (<c>plus</c>, <c>over</c>).
/// </summary>
public static partial class MathSpeech
{
    /// <summary>The spoken form of the whole tree.</summary>
    public static string Speak(MathNode root) => Tidy(Say(root));

    /// <summary>Parses <paramref name="latex"/> with the shared parser and speaks the result.</summary>
    public static string FromLatex(string latex) => Speak(LatexParser.Parse(latex).Root);

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();

    /// <summary>
    /// Empty pieces such as a MathSpace leave doubled spaces when joined, so runs of whitespace
    /// collapse to one space and the ends are trimmed.
    /// </summary>
    private static string Tidy(string s) => Spaces().Replace(s, " ").Trim();

    /// <summary>
    /// One-item rows are unwrapped recursively, so a row around a row around "x" still counts as
    /// simple.
    /// </summary>
    private static bool IsSimple(MathNode n) =>
        n is MathIdentifier or MathNumber or MathText
        || (n is MathRow { Items.Count: 1 } r && IsSimple(r.Items[0]));

    /// <summary>
    /// A fraction without a bar is read as a binomial ("n choose k"). A root whose index speaks as
    /// "3" becomes "cube root", and any other index gives "&lt;index&gt; root". "end root" is added
    /// only for a compound body. Unlisted node types speak as an empty string.
    /// </summary>
    private static string Say(MathNode n) => n switch
    {
        MathRow r => string.Join(' ', r.Items.Select(Say)),
        MathIdentifier id => id.Speech,
        MathNumber num => num.Text,
        MathOperator op => op.Speech,
        MathFunction f => LatexSymbols.FunctionSpeech.GetValueOrDefault(f.Name, f.Name),
        MathText t => t.Text,
        MathSpace => string.Empty,
        MathFraction { HasBar: false } b => $"{Say(b.Numerator)} choose {Say(b.Denominator)}",
        MathFraction fr => IsSimple(fr.Numerator) && IsSimple(fr.Denominator)
            ? $"{Say(fr.Numerator)} over {Say(fr.Denominator)}"
            : $"start fraction {Say(fr.Numerator)} over {Say(fr.Denominator)} end fraction",
        MathRoot { Index: null } sr => "square root of " + Say(sr.Body)
            + (IsSimple(sr.Body) ? string.Empty : " end root"),
        MathRoot rt => (Say(rt.Index!) == "3" ? "cube root" : Say(rt.Index!) + " root")
            + " of " + Say(rt.Body) + (IsSimple(rt.Body) ? string.Empty : " end root"),
        MathScripts sc => SayScripts(sc),
        MathDelimited d => SayDelimited(d),
        MathMatrix m => SayMatrix(m),
        MathAccent a => a.Kind switch
        {
            MathAccentKind.Vector => "vector " + Say(a.Body),
            MathAccentKind.Hat => Say(a.Body) + " hat",
            MathAccentKind.Bar or MathAccentKind.Overline => Say(a.Body) + " bar",
            MathAccentKind.Tilde => Say(a.Body) + " tilde",
            MathAccentKind.Dot => Say(a.Body) + " dot",
            MathAccentKind.DoubleDot => Say(a.Body) + " double dot",
            _ => Say(a.Body) + " underlined",
        },
        // "double-struck" only glosses a single character.
        MathStyled st => st.Font == MathFont.Blackboard && Say(st.Body) is { Length: 1 } s
            ? "double-struck " + s
            : (st.Font == MathFont.Bold ? "bold " : string.Empty) + Say(st.Body),
        _ => string.Empty,
    };

    private static string SayScripts(MathScripts sc)
    {
        // Every later phrase is appended after the spoken base.
        var b = Say(sc.Base);
        // A large operator's or a limit function's scripts are limits, not a
        // power: "sum from ... to ... of", function limits read "as ...".
        var takesLimits = sc.Base is MathOperator { Kind: MathOperatorKind.Large }
            or MathFunction { TakesLimits: true };
        if (takesLimits)
        {
            var sb = new StringBuilder(b);
            // Operator scripts read "from sub to sup" and end with "of"; limit functions read "as
            // sub" and take no trailing "of".
            if (sc.Sub is not null) sb.Append(sc.Base is MathFunction ? " as " + Say(sc.Sub) : " from " + Say(sc.Sub));
            if (sc.Sup is not null) sb.Append($" to {Say(sc.Sup)}");
            // Concatenating the StringBuilder with a string calls its ToString.
            return sb + (sc.Base is MathOperator ? " of" : string.Empty);
        }

        var r = new StringBuilder(b);
        // The subscript comes before the superscript, so x_i^2 reads "x sub i squared".
        if (sc.Sub is not null) r.Append(" sub ").Append(Say(sc.Sub));
        if (sc.Sup is not null)
        {
            var u = Say(sc.Sup);
            // This matches on the spoken text, so any superscript that speaks as "2" reads
            // "squared". A simple superscript n gives "to the n power"; a compound one is closed
            // with "end power".
            r.Append(u switch
            {
                "2" => " squared",
                "3" => " cubed",
                "prime" => " prime",
                _ => IsSimple(sc.Sup) ? " to the " + u + " power"
                    : " to the power of " + u + " end power",
            });
        }
        return r.ToString();
    }

    private static string SayDelimited(MathDelimited d)
    {
        // Each side's fence maps to a word independently. An empty fence says nothing, and any
        // unlisted fence falls to "open bar"/"close bar".
        static string Word(string f, bool open) => f switch
        {
            "(" or ")" => open ? "open parenthesis" : "close parenthesis",
            "[" or "]" => open ? "open bracket" : "close bracket",
            "{" or "}" => open ? "open brace" : "close brace",
            "⟨" or "⟩" => open ? "open angle bracket" : "close angle bracket",
            "⌊" or "⌋" => open ? "open floor" : "close floor",
            "⌈" or "⌉" => open ? "open ceiling" : "close ceiling",
            "" => string.Empty,
            _ => open ? "open bar" : "close bar",
        };

        var body = Say(d.Body);
        // Only a matching pair of single or double bars reads as absolute value or norm;
        // mismatched fences go through Word.
        if (d.Open == "|" && d.Close == "|") return "absolute value of " + body + " end absolute value";
        if (d.Open == "‖" && d.Close == "‖") return "norm of " + body + " end norm";
        return $"{Word(d.Open, true)} {body} {Word(d.Close, false)}";
    }

    private static string SayMatrix(MathMatrix m)
    {
        // Rows may differ in length, so the column count is that of the longest row. An empty Rows
        // list makes Max throw.
        var cols = m.Rows.Max(r => r.Count);
        var b = new StringBuilder();
        // A 2-by-3 grid reads "matrix with 2 rows and 3 columns. ". Cases and aligned grids omit
        // the size.
        b.Append(m.Kind switch
        {
            MatrixKind.Cases => "cases. ",
            MatrixKind.Aligned => "aligned equations. ",
            _ => $"matrix with {m.Rows.Count} row{(m.Rows.Count == 1 ? "" : "s")}"
                 + $" and {cols} column{(cols == 1 ? "" : "s")}. ",
        });
        // Rows are numbered from 1 and their cells joined by commas, e.g. "Row 1: a, b. ".
        for (var i = 0; i < m.Rows.Count; i++)
            b.Append($"Row {i + 1}: ").Append(string.Join(", ",
                m.Rows[i].Select(Say))).Append(". ");
        return b.ToString();
    }
}
