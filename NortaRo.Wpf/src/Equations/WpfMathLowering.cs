/*
 * Converts a math node tree into a TeX string for the WPF math renderer by walking it recursively.
 * Write dispatches on the node type and appends to one shared StringBuilder, while nested parts
 * such as fraction halves, root bodies, scripts and matrix cells are lowered separately through
 * Lower and spliced into braces. Symbols and function names become TeX commands only when listed
 * in the two lookup sets; other names and non-ASCII text are wrapped in \text{}, \mathrm{} or a
 * font command. Most emitted tokens end with a space so the next token cannot merge into a command
 * name.
 */
using System.Linq;
using System.Text;
using NortaRo.Core.Equations;

namespace NortaRo.Wpf.Equations;

/// <summary>
/// Lowers the math tree (NortaRo.Core.Equations) to TeX for the WPF math renderer.
/// </summary>
public static class WpfMathLowering
{
    /// <summary>TeX-native commands. Everything else displays as upright \text{}.</summary>
    private static readonly HashSet<string> NativeSymbols = new(StringComparer.Ordinal)
    {
        "pm", "mp", "times", "div", "cdot", "ast", "star", "circ", "bullet", "oplus", "otimes",
        "cup", "cap", "le", "leq", "ge", "geq", "ne", "neq", "approx", "equiv", "sim", "propto",
        "in", "subset", "subseteq", "supset", "perp", "parallel", "mid", "to", "rightarrow",
        "leftarrow", "leftrightarrow", "Rightarrow", "Leftarrow", "Leftrightarrow",
        "forall", "exists", "neg", "infty", "partial", "nabla", "angle", "hbar", "ell",
        "Re", "Im", "aleph", "therefore", "because", "cdots", "ldots",
        "sum", "prod", "int", "oint", "bigcup", "bigcap",
        // Ordering and delimiters
        "lt", "gt", "langle", "rangle", "lfloor", "rfloor", "lceil", "rceil",
    };

    /// <summary>Functions with a native TeX command; anything outside this is set as \mathrm{}.</summary>
    private static readonly HashSet<string> NativeFunctions = new(StringComparer.Ordinal)
    {
        "sin", "cos", "tan", "cot", "sec", "csc", "sinh", "cosh", "tanh", "log", "ln",
        "exp", "lim", "max", "min", "sup", "inf", "det", "gcd", "deg", "dim", "ker", "arg",
    };

    /// <summary>
    /// Used both as the entry point and for every nested sub-tree; trimming drops the trailing
    /// space the last token carries, so nested results sit tightly inside the braces around them.
    /// </summary>
    public static string Lower(MathNode root)
    {
        var sb = new StringBuilder();
        Write(sb, root);
        return sb.ToString().Trim();
    }

    private static void Write(StringBuilder sb, MathNode n)
    {
        // A node type that matches no case appends nothing and disappears from the output.
        switch (n)
        {
            case MathRow r:
                foreach (var child in r.Items) Write(sb, child);
                break;

            case MathIdentifier id:
                // With a command, e.g. Command "alpha", the output is "\alpha "; without one, the
                // text goes through EscapeChar.
                sb.Append(id.Command is { } cmd ? "\\" + cmd + " " : EscapeChar(id.Text));
                break;

            case MathNumber num:
                sb.Append(num.Text).Append(' ');
                break;

            case MathOperator op:
                Operator(sb, op);
                break;

            case MathFunction fn:
                // A listed name gives e.g. "\sin "; any other name, e.g. "sgn", gives
                // "\mathrm{sgn} " so it still renders upright.
                sb.Append(NativeFunctions.Contains(fn.Name) ? "\\" + fn.Name + " " : "\\mathrm{" + fn.Name + "} ");
                break;

            case MathText t:
                sb.Append("\\text{").Append(EscapeText(t.Text)).Append("} ");
                break;

            case MathSpace sp: Space(sb, sp.Em); break;

            case MathFraction frac:
                // HasBar false chooses \binom, which stacks the two parts in parentheses with no
                // fraction rule.
                sb.Append(frac.HasBar ? "\\frac{" : "\\binom{")
                  .Append(Lower(frac.Numerator)).Append("}{").Append(Lower(frac.Denominator)).Append("} ");
                break;

            case MathRoot root:
                // With an index, e.g. a cube root, the output is "\sqrt[3]{body} "; a null index
                // gives the plain square-root form.
                sb.Append(root.Index is null ? "\\sqrt{" : "\\sqrt[" + Lower(root.Index) + "]{")
                  .Append(Lower(root.Body)).Append("} ");
                break;

            case MathScripts sc:
                Scripts(sb, sc);
                break;

            case MathDelimited del:
                // An empty side is turned into "." by Delimiter, so \left and \right stay paired
                // even with only one visible fence.
                sb.Append("\\left").Append(Delimiter(del.Open)).Append(' ').Append(Lower(del.Body))
                  .Append(" \\right").Append(Delimiter(del.Close)).Append(' ');
                break;

            case MathMatrix m:
                Matrix(sb, m);
                break;

            case MathAccent a:
                string accent = a.Kind switch
                {
                    MathAccentKind.Vector => "vec",
                    MathAccentKind.Hat => "hat",
                    MathAccentKind.Bar => "bar",
                    MathAccentKind.Tilde => "tilde",
                    MathAccentKind.Dot => "dot",
                    MathAccentKind.DoubleDot => "ddot",
                    MathAccentKind.Overline => "overline",
                    _ => "underline",
                };
                sb.Append('\\').Append(accent).Append('{').Append(Lower(a.Body)).Append("} ");
                break;

            case MathStyled st:
                Styled(sb, st);
                break;
        }
    }

    private static void Operator(StringBuilder sb, MathOperator op)
    {
        if (op.Command is { } cmd)
        {
            switch (cmd)
            {
                // notin is composed from \not and \in rather than emitted as its own command.
                case "notin": sb.Append("\\not\\in "); break;
                case "lbrace" or "rbrace": sb.Append(cmd == "lbrace" ? "\\{ " : "\\} "); break;
                // A command outside NativeSymbols falls back to the operator's visible text inside
                // \text{}, not to the command name.
                default: sb.Append(NativeSymbols.Contains(cmd) ? "\\" + cmd + " " : "\\text{" + op.Text + "} "); break;
            }
            return;
        }

        switch (op.Text)
        {
            // Braces are escaped so they display as literal braces
            case "{" or "}": sb.Append('\\').Append(op.Text).Append(' '); break;
            // The Unicode minus sign becomes ASCII "-" so TeX treats it as a binary minus.
            case "−": sb.Append("- "); break;
            case "∗": sb.Append("\\ast "); break;
            // The prime character becomes TeX's ' shorthand.
            case "′": sb.Append("' "); break;
            // These are TeX special characters, so they are placed inside \text{} instead of being
            // emitted bare.
            case "#" or "$" or "%" or "&" or "_": sb.Append("\\text{").Append(op.Text).Append("} "); break;
            // A single ASCII character is emitted as is; longer or non-ASCII text, e.g. "≤"
            // arriving without a command, is wrapped in \text{}.
            default: sb.Append(op.Text.Length == 1 && op.Text[0] < 128 ? op.Text : "\\text{" + op.Text + "}").Append(' '); break;
        }
    }

    /// <summary>Em widths mapped to the nearest native TeX spacing.</summary>
    private static void Space(StringBuilder sb, double em)
    {
        // Arms are tested in order: any negative width gives the negative thin space \!, exactly
        // zero adds nothing, 0.1 em gives \, and 0.25 em gives \:, 0.5 em gives \;, 1.0 em gives
        // three \; and 1.5 em or more gives seven.
        sb.Append(em switch
        {
            < 0 => "\\! ",
            0 => string.Empty,
            < 0.2 => "\\, ",
            < 0.26 => "\\: ",
            < 0.9 => "\\; ",
            < 1.5 => "\\;\\;\\; ",
            _ => "\\;\\;\\;\\;\\;\\;\\; ",
        });
    }

    private static void Scripts(StringBuilder sb, MathScripts sc)
    {
        // Single-token bases are written bare; anything else is braced so the script attaches to
        // the whole group, e.g. a fraction base squared gives "{\frac{a}{b}}^{2}".
        bool simple = sc.Base is MathIdentifier or MathNumber or MathOperator or MathFunction;
        if (simple) Write(sb, sc.Base);
        else sb.Append('{').Append(Lower(sc.Base)).Append('}');

        // The subscript is written before the superscript, so x with i below and 2 above gives "x
        // _{i}^{2} ".
        if (sc.Sub is not null) sb.Append("_{").Append(Lower(sc.Sub)).Append('}');
        // A lone prime superscript is written as ' instead of ^{'}, so f with a prime lowers to "f
        // '".
        if (sc.Sup is MathOperator { Text: "′" }) sb.Append('\'');
        else if (sc.Sup is not null) sb.Append("^{").Append(Lower(sc.Sup)).Append('}');
        sb.Append(' ');
    }

    private static void Matrix(StringBuilder sb, MathMatrix m)
    {
        // Cells are lowered one by one, joined with & within a row, and rows are separated by \cr;
        // e.g. rows [a, b] and [c, d] give "\matrix{a & b \cr c & d} ".
        var rows = new StringBuilder("\\matrix{");
        for (int r = 0; r < m.Rows.Count; r++)
        {
            if (r > 0) rows.Append(" \\cr ");
            rows.Append(string.Join(" & ", m.Rows[r].Select(Lower)));
        }
        rows.Append("} ");

        // If only one side has a delimiter, Delimiter turns the empty side into "." so \left and
        // \right still pair up.
        if (m.Open.Length == 0 && m.Close.Length == 0) { sb.Append(rows); return; }
        sb.Append("\\left").Append(Delimiter(m.Open)).Append(' ').Append(rows)
          .Append("\\right").Append(Delimiter(m.Close)).Append(' ');
    }

    /// <summary>Plain-text bodies are wrapped in the font's command; bold and sans runs that map to
    /// non-BMP characters fall back to \mathrm{}. A structural body is lowered without a style.</summary>
    private static void Styled(StringBuilder sb, MathStyled s)
    {
        // text is non-null only when the body consists of character-like nodes, which decides
        // whether a font command can wrap it.
        string? text = PlainText(s.Body);
        switch (s.Font)
        {
            case MathFont.Roman: sb.Append(text is null ? Lower(s.Body) : "\\mathrm{" + text + "}").Append(' '); break;
            case MathFont.Italic: sb.Append(text is null ? Lower(s.Body) : "\\mathit{" + text + "}").Append(' '); break;
            case MathFont.Calligraphic when text is not null: sb.Append($"\\mathcal{{{text}}} "); break;
            case MathFont.Bold or MathFont.Sans when text is not null:
                // The styled result is tested with char.IsSurrogate on each character; if none is
                // a surrogate, the styled characters are emitted literally inside \text{}, with
                // backslashes and braces removed.
                string bold = NortaRo.Core.Equations.MathAlphabets.Style(text, s.Font);
                sb.Append(bold.Any(char.IsSurrogate) ? "\\mathrm{" + text + "} " : "\\text{" + EscapeText(bold) + "} ");
                break;
            default: sb.Append(Lower(s.Body)).Append(' '); break;
        }
    }

    /// <summary>Plain-text value of a character-like node (possibly nested in a row); null if structural.</summary>
    private static string? PlainText(MathNode n) => n switch
    {
        MathIdentifier id => id.Text,
        MathNumber num => num.Text,
        MathText t => t.Text,
        MathFunction f => f.Name,
        MathRow row when row.Items.All(i => PlainText(i) is not null) => string.Concat(row.Items.Select(PlainText)),
        _ => null,
    };

    /// <summary>
    /// Maps Unicode fences to TeX commands; an empty string becomes ".", the invisible delimiter,
    /// and any unlisted string, e.g. "(" or "|", passes through unchanged.
    /// </summary>
    private static string Delimiter(string d) => d switch
    {
        "" => ".",
        "{" => "\\{",
        "}" => "\\}",
        "‖" => "\\|",
        "⟨" => "\\langle",
        "⟩" => "\\rangle",
        "⌊" => "\\lfloor",
        "⌋" => "\\rfloor",
        "⌈" => "\\lceil",
        "⌉" => "\\rceil",
        _ => d,
    };

    /// <summary>A single ASCII character is emitted as is; anything else goes into \text{}.</summary>
    private static string EscapeChar(string text) => text.Length == 1 && text[0] < 128 ? text + " " : "\\text{" + EscapeText(text) + "} ";

    /// <summary>Strips backslashes and braces.</summary>
    private static string EscapeText(string text) => new string(text.Where(c => c is not '\\' and not '{' and not '}').ToArray());
}
