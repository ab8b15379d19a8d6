/*
 * Reads a formula string, turns it into tokens, builds an expression tree from them with a
 * recursive-descent parser, and then walks that tree to compute a VarValue. Variable values come
 * from the caller's lookup callback, and the caller's date stands in for today(). Evaluate and
 * Validate go through the full parse. Variables and RenameVariables only tokenize, so they still
 * work on formulas that tokenize but would not parse. Every syntax error is an ExpressionException
 * carrying a source position; Evaluate turns it into an empty value. The static word set and
 * function list are only read, so calls share no changing state.
 */
using System.Globalization;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Formulas that COMPUTE a variable's value in a rule (*Set variable* ... with
/// Expression) - area, score percentages, an amount with tax, a course code
/// built from parts, days until an expiry date.
///
///   2 * (15 - 9) / 2^3 ^ -1       precedence as in mathematics; ^ on the right
///   %qty% * price * (1 + %rate%)   a named value, in %percent% or bare
///   round(%mark% / %out_of% * 100, 1)
///   if(%qty% > 10, %price% * 0.95, %price%)
///   "GEN-" & %unit% & "-" & period   text built from parts
///   count(%course_codes%)          a list can be counted and one item
///   item(%course_codes%, %pick%)    taken from it
///   daysbetween(today(), %expiry%) > 30    dates are written 2024-09-01
///
/// A reference to a variable that has no value reads as empty. A step with no
/// usable numeric result (a division by zero, the root of a negative number,
/// an overflow) gives 0 rather than an error.
/// </summary>
public static class ValueExpression
{
    /// <summary>Words of the language: not variable names.</summary>
    private static readonly HashSet<string> Words =
        new(StringComparer.OrdinalIgnoreCase)
        { "and", "or", "not", "true", "false" };

    /// <summary>All the supported functions (the names a user can write).</summary>
    public static readonly IReadOnlyList<string> Functions = new[]
    {
        "round", "floor", "ceil", "abs", "sqrt", "min", "max", "mod", "len", "upper",
        "lower", "trim", "left", "right", "mid", "contains", "number", "text", "if",
        "today", "daysbetween", "count", "item",
    };

    /// <summary>Evaluate the formula. A formula that cannot be read gives an
    /// empty value.</summary>
    public static VarValue Evaluate(
        string expression, Func<string, VarValue?> lookup, DateTime? today = null)
    {
        // The whole formula is parsed before anything is evaluated, so a syntax error anywhere
        // gives Empty with no partial work. Only ExpressionException is caught here, so other
        // exceptions, such as one thrown by the lookup, pass through. today is fixed once per
        // call, so every today() in one formula sees the same date.
        try
        {
            var node = Parse(expression);
            return Eval(node, lookup, today ?? DateTime.Today);
        }
        catch (ExpressionException)
        {
            return VarValue.Empty;
        }
    }

    /// <summary>Whether the formula reads (null when it does; otherwise the error).</summary>
    public static ExpressionException? Validate(string expression)
    {
        // Unknown functions and wrong argument counts are rejected while parsing, so Validate
        // reports them too. A reference to a variable that has no value is not a parse error and
        // passes.
        try
        {
            Parse(expression);
            return null;
        }
        catch (ExpressionException e)
        {
            return e;
        }
    }

    /// <summary>The variables a formula refers to, in order, once.</summary>
    public static IReadOnlyList<string> Variables(string expression)
    {
        // Built from tokens rather than the tree, so a formula such as "a +" still reports a. The
        // comparison is the default case-sensitive one, so %Qty% and %qty% are listed separately.
        var found = new List<string>();
        try
        {
            var toks = Tokenize(expression);
            for (var i = 0; i < toks.Count; i++)
            {
                string? name = VarName(toks, i);
                if (name != null && !found.Contains(name))
                {
                    found.Add(name);
                }
            }
        }
        catch (ExpressionException)
        {
            // An unreadable formula has no known references yet.
        }
        return found;
    }

    /// <summary>The reference the tokenizer meant by this token, if any: a %Name%,
    /// or a bare name that is a value (not a function, not a word of the language).</summary>
    private static string? VarName(List<Token> toks, int i)
    {
        Token t = toks[i];
        if (t.Kind == Tok.VarRef)
        {
            return t.Text;
        }
        if (t.Kind != Tok.Name || Words.Contains(t.Text))
        {
            return null;
        }
        // A bare name followed by '(' is a function call and is not a reference. In "round(x, 2)"
        // only x is returned. true and false are in Words and so are excluded above.
        return i + 1 < toks.Count && toks[i + 1].Kind == Tok.LParen ? null : t.Text;
    }

    /// <summary>Rename references through <paramref name="map"/>. A renamed
    /// reference is written %Name% when it was written that way or when the new
    /// name is not a plain name. Unreadable formulas are returned unchanged.</summary>
    public static string RenameVariables(string expression, Func<string, string> map)
    {
        // The output is the original text with only the renamed tokens replaced. Whitespace,
        // quoting and everything else between them is copied verbatim from the source spans
        // recorded in each token.
        List<Token> toks;
        try
        {
            toks = Tokenize(expression);
        }
        catch (ExpressionException)
        {
            return expression; // the author must fix it before it can be *changed* for them
        }
        var sb = new StringBuilder();
        // Index in expression up to which source text has already been appended to sb.
        var copied = 0;
        for (var i = 0; i < toks.Count; i++)
        {
            string? name = VarName(toks, i);
            if (name == null)
            {
                continue;
            }
            string renamed = map(name);
            // Unchanged names are not rewritten; their text is copied verbatim with the next gap
            // or the tail.
            if (renamed == name)
            {
                continue;
            }
            Token t = toks[i];
            sb.Append(expression, copied, t.Start - copied);
            // %qty% mapped to amount stays %amount% because it was written with percent signs. A
            // bare price mapped to 2nd_price becomes %2nd_price%, since a leading digit would
            // otherwise tokenize as a number. A new name equal to a word such as "and" is wrapped
            // too.
            sb.Append(t.Kind == Tok.VarRef || !IsPlainName(renamed) ? "%" + renamed + "%" : renamed);
            copied = t.Start + t.Length;
        }
        // Copies the rest after the last replacement. When nothing was renamed, copied is 0 and
        // the result equals the input.
        sb.Append(expression, copied, expression.Length - copied);
        return sb.ToString();
    }

    /// <summary>
    /// Accepts the same characters the tokenizer takes for a bare Name (a letter or '_' first, then
    /// letters, digits, '.' or '_'), minus the language words.
    /// </summary>
    private static bool IsPlainName(string s)
    {
        return s.Length > 0
            && (char.IsLetter(s[0]) || s[0] == '_')
            && s.All(c => char.IsLetterOrDigit(c) || c is '.' or '_')
            && !Words.Contains(s);
    }

    // ---------------------------------------------------------------- tokens

    private enum Tok
    {
        Number,
        Text,
        Name,
        /// <summary>
        /// Text is the name between the percent signs, without them.
        /// </summary>
        VarRef,
        Op,
        LParen,
        RParen,
        Comma,
        /// <summary>
        /// Added once at the end of every token list, so the parser can always Peek one token
        /// ahead.
        /// </summary>
        End,
    }

    /// <summary>
    /// Text is the meaning of the token: for a text literal it is the content without the quotes.
    /// Start and Length cover the raw source span including quotes or percent signs, which
    /// RenameVariables splices on and errors report.
    /// </summary>
    private readonly record struct Token(Tok Kind, string Text, int Start, int Length);

    /// <summary>
    /// Scans left to right, emitting one token per iteration and skipping whitespace. It throws
    /// with the start position on an unclosed text, a bad or unclosed %name%, or an unknown
    /// character.
    /// </summary>
    private static List<Token> Tokenize(string s)
    {
        var toks = new List<Token>();
        var i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }
            var start = i;
            // A number starts with a digit, or with '.' directly followed by a digit. So ".5" is a
            // number, but a lone '.' falls through to the unexpected-character error.
            if (char.IsDigit(c) || c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]))
            {
                while (i < s.Length && char.IsDigit(s[i]))
                {
                    i++;
                }
                if (i < s.Length && s[i] == '.')
                {
                    i++;
                    while (i < s.Length && char.IsDigit(s[i]))
                    {
                        i++;
                    }
                }
                // An exponent is taken only when digits follow. For "2e" the scan rewinds to 'e',
                // giving number 2 and then a bare name "e".
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                {
                    var save = i;
                    i++;
                    if (i < s.Length && (s[i] == '+' || s[i] == '-'))
                    {
                        i++;
                    }
                    if (i < s.Length && char.IsDigit(s[i]))
                    {
                        while (i < s.Length && char.IsDigit(s[i]))
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i = save;
                    }
                }
                // The raw text is stored; Primary converts it with an invariant-culture parse.
                toks.Add(new Token(Tok.Number, s[start..i], start, i - start));
                continue;
            }
            // Inside a text literal a doubled quote stands for one quote, so "say ""hi""" holds:
            // say "hi".
            if (c == '"')
            {
                var text = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length)
                    {
                        throw new ExpressionException("A text is missing its closing quote.", start);
                    }
                    if (s[i] == '"')
                    {
                        if (i + 1 < s.Length && s[i + 1] == '"')
                        {
                            text.Append('"');
                            i += 2;
                            continue;
                        }
                        i++;
                        break;
                    }
                    text.Append(s[i++]);
                }
                toks.Add(new Token(Tok.Text, text.ToString(), start, i - start));
                continue;
            }
            if (c == '%')
            {
                // The name is everything up to the next '%' and must be non-empty with no
                // whitespace. So %unit-price% is one reference even though '-' is otherwise an
                // operator.
                var end = s.IndexOf('%', i + 1);
                if (end < 0)
                {
                    throw new ExpressionException("A %name% is missing its closing %.", start);
                }
                var name = s[(i + 1)..end];
                if (name.Length == 0 || name.Any(char.IsWhiteSpace))
                {
                    throw new ExpressionException("A %name% must hold a variable name.", start);
                }
                i = end + 1;
                toks.Add(new Token(Tok.VarRef, name, start, i - start));
                continue;
            }
            // Names may hold digits, '_' and '.' after the first character, as in order.total.
            // Keywords and function names also come out as Name; the parser tells them apart.
            if (char.IsLetter(c) || c == '_')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.'))
                {
                    i++;
                }
                toks.Add(new Token(Tok.Name, s[start..i], start, i - start));
                continue;
            }
            switch (c)
            {
                case '(':
                    toks.Add(new Token(Tok.LParen, "(", i++, 1));
                    continue;
                case ')':
                    toks.Add(new Token(Tok.RParen, ")", i++, 1));
                    continue;
                case ',':
                    toks.Add(new Token(Tok.Comma, ",", i++, 1));
                    continue;
            }
            // Two-character operators are tried first, so "<=" is not split into "<" and "=". A
            // lone '|' is in neither list and is rejected below.
            var two = i + 1 < s.Length ? s.Substring(i, 2) : string.Empty;
            if (two is "<=" or ">=" or "<>" or "!=" or "==" or "&&" or "||")
            {
                toks.Add(new Token(Tok.Op, two, i, 2));
                i += 2;
            }
            else if ("+-*/^&=<>!".Contains(c))
            {
                toks.Add(new Token(Tok.Op, c.ToString(), i++, 1));
            }
            else
            {
                throw new ExpressionException($"Unexpected character '{c}'.", i);
            }
        }
        // Positioned at the end with zero length, so an "ends too early" error points just past
        // the last character.
        toks.Add(new Token(Tok.End, string.Empty, s.Length, 0));
        return toks;
    }

    /// <summary>Argument counts (least, most) per function.</summary>
    private static (int Min, int Max) Arity(string f) => f switch
    {
        "today" => (0, 0),
        "round" => (1, 2),
        "floor" or "ceil" or "abs" or "sqrt" or "len" or "upper" or "lower" or "trim" or "number" or "text" or "count" => (1, 1),
        "min" or "max" => (1, int.MaxValue),
        "mod" or "item" or "left" or "right" or "contains" or "daysbetween" => (2, 2),
        "mid" or "if" => (3, 3),
        _ => (0, int.MaxValue),
    };

    // ------------------------------------------------------- tree and parser

    /// <summary>The expression tree, parsed once (tokenise + recursive descent).
    /// Evaluating walks the tree.</summary>
    private abstract record Node(int Pos);

    /// <summary>
    /// Holds the already converted value, so evaluating a literal does no parsing.
    /// </summary>
    private sealed record Lit(VarValue Value, int Pos) : Node(Pos);

    /// <summary>
    /// Used for both %name% and bare-name references.
    /// </summary>
    private sealed record Var(string Name, int Pos) : Node(Pos);

    /// <summary>
    /// Op is "-", "+" or "not"; the parser maps "!" to "not".
    /// </summary>
    private sealed record Unary(string Op, Node A, int Pos) : Node(Pos);

    /// <summary>
    /// Op is normalised by the parser: "==" becomes "=", "!=" becomes "&lt;&gt;", and "&amp;&amp;"
    /// / "||" become "and" / "or".
    /// </summary>
    private sealed record Binary(string Op, Node A, Node B, int Pos) : Node(Pos);

    /// <summary>
    /// Name is lower-cased, and the argument count has already been checked against Arity, so Eval
    /// can index Args directly.
    /// </summary>
    private sealed record Call(string Name, IReadOnlyList<Node> Args, int Pos) : Node(Pos);

    /// <summary>
    /// A null formula is treated as empty text, which the parser rejects as "The formula is empty."
    /// </summary>
    private static Node Parse(string expression)
    {
        return new Parser(Tokenize(expression ?? string.Empty)).ParseAll();
    }

    /// <summary>A number result; a non-finite one (overflow, say) holds 0.</summary>
    private static VarValue Num(double d) => VarValue.FromNumber(double.IsFinite(d) ? d : 0);

    /// <summary>
    /// Recursive walk of the tree. All operands are evaluated eagerly except the right side of
    /// and/or and the unchosen branch of if().
    /// </summary>
    private static VarValue Eval(Node n, Func<string, VarValue?> lookup, DateTime today)
    {
        switch (n)
        {
            case Lit lit:
                return lit.Value;
            case Var v:
                // The name is passed as written, case included; any case folding is up to the
                // lookup.
                return lookup(v.Name) ?? VarValue.Empty;
            case Unary u:
                {
                    // The parser only builds "-", "+" and "not", so any other op here is logical
                    // not.
                    VarValue a = Eval(u.A, lookup, today);
                    return u.Op switch
                    {
                        "-" => Num(-a.AsNumber()),
                        "+" => Num(a.AsNumber()),
                        _ => VarValue.FromBool(!a.AsBool()),
                    };
                }
            case Binary b:
                {
                    // Short-circuits: the right side is evaluated only when needed, and the result
                    // is always a bool whatever the operand types.
                    if (b.Op == "and")
                    {
                        return VarValue.FromBool(
                            Eval(b.A, lookup, today).AsBool()
                            && Eval(b.B, lookup, today).AsBool());
                    }
                    if (b.Op == "or")
                    {
                        return VarValue.FromBool(
                            Eval(b.A, lookup, today).AsBool()
                            || Eval(b.B, lookup, today).AsBool());
                    }
                    // Both sides are converted to numbers for every operator, but only the
                    // arithmetic arms use nx and ny. For '^', 10^400 overflows to infinity and
                    // (-8)^(1/3) is NaN; Num turns both into 0.
                    VarValue x = Eval(b.A, lookup, today);
                    VarValue y = Eval(b.B, lookup, today);
                    var nx = x.AsNumber();
                    var ny = y.AsNumber();
                    return b.Op switch
                    {
                        // '&' joins the two values' text.
                        "&" => VarValue.FromText(x.ToString() + y.ToString()),
                        "+" => Num(nx + ny),
                        "-" => Num(nx - ny),
                        "*" => Num(nx * ny),
                        "/" => Num(ny == 0 ? 0 : nx / ny),
                        "^" => Num(Math.Pow(nx, ny)),
                        "=" => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.Equal, y)),
                        "<>" => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.NotEqual, y)),
                        "<" => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.LessThan, y)),
                        "<=" => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.LessOrEqual, y)),
                        ">" => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.GreaterThan, y)),
                        _ => VarValue.FromBool(ConditionEvaluator.Compare(x, CompareOperator.GreaterOrEqual, y)),
                    };
                }
            // Only the chosen branch is evaluated, so the other branch makes no lookup calls.
            case Call c when c.Name == "if":
                return Eval(c.Args[0], lookup, today).AsBool()
                    ? Eval(c.Args[1], lookup, today)
                    : Eval(c.Args[2], lookup, today);
            case Call c:
                {
                    var args = c.Args.Select(a => Eval(a, lookup, today)).ToList();
                    double N(int i) => args[i].AsNumber();
                    string T(int i) => args[i].ToString();
                    int I(int i) => (int)Math.Clamp(Math.Truncate(N(i)), -1_000_000, 1_000_000);
                    // left and right clamp the count to 0..length, so left("abc", 5) is "abc" and
                    // right("abc", -1) is "". mid takes a 1-based start and clamps the length to
                    // what remains: mid("abcdef", 3, 2) is "cd", and mid("abc", 3, 10) is "c".
                    // contains ignores case. item hands the raw second value to
                    // ConditionEvaluator.ItemAt, and a missing item gives empty text.
                    return c.Name switch
                    {
                        "round" => Num(Math.Round(
                            N(0),
                            args.Count > 1 ? Math.Clamp(I(1), 0, 10) : 0,
                            MidpointRounding.AwayFromZero)),
                        "floor" => Num(Math.Floor(N(0))),
                        "ceil" => Num(Math.Ceiling(N(0))),
                        "abs" => Num(Math.Abs(N(0))),
                        // A negative number has no real root; it gives 0 rather than NaN.
                        "sqrt" => Num(N(0) < 0 ? 0 : Math.Sqrt(N(0))),
                        "min" => Num(args.Min(a => a.AsNumber())),
                        "max" => Num(args.Max(a => a.AsNumber())),
                        "mod" => Num(N(1) == 0 ? 0 : N(0) - N(1) * Math.Floor(N(0) / N(1))),
                        "len" => Num(T(0).Length),
                        "upper" => VarValue.FromText(T(0).ToUpperInvariant()),
                        "lower" => VarValue.FromText(T(0).ToLowerInvariant()),
                        "trim" => VarValue.FromText(T(0).Trim()),
                        "left" => VarValue.FromText(T(0)[..Math.Clamp(I(1), 0, T(0).Length)]),
                        "right" => VarValue.FromText(
                            T(0)[^Math.Clamp(I(1), 0, T(0).Length)..]),
                        "mid" => VarValue.FromText(T(0)
                            .Substring(Math.Clamp(I(1) - 1, 0, T(0).Length), Math.Clamp(I(2), 0, T(0).Length - Math.Clamp(I(1) - 1, 0, T(0).Length)))),
                        "contains" => VarValue.FromBool(
                            T(0).Contains(T(1), StringComparison.OrdinalIgnoreCase)),
                        "number" => Num(args[0].AsNumber()),
                        // The number of items in a list value.
                        "count" => Num(args[0].AsList().Count),
                        // One item of a list value.
                        "item" => VarValue.FromText(
                            ConditionEvaluator.ItemAt(args[0].AsList(), args[1]) ?? string.Empty),
                        "text" => VarValue.FromText(T(0)),
                        "today" => VarValue.FromText(today.ToString(
                            "yyyy-MM-dd", CultureInfo.InvariantCulture))
                    ,
                        "daysbetween" =>
                        ParseDate(T(0)) is { } d1 && ParseDate(T(1)) is { } d2
                            ? Num((d2 - d1).TotalDays)
                            : Num(0),

                        _ => VarValue.Empty
                    };
                }
            // Reached only by a Node kind not matched above.
            default:
                return VarValue.Empty;
        }
    }

    /// <summary>
    /// Trims the text and reads only its first 10 characters, so "2024-09-01T08:30" gives
    /// 2024-09-01. The match is exact yyyy-MM-dd and invariant, the same format today() writes.
    /// Null or unmatched text gives null, which makes daysbetween give 0. Dates come out at
    /// midnight, so daysbetween("2024-09-01", "2024-09-11") is 10, and it is negative when the
    /// first date is later.
    /// </summary>
    public static DateTime? ParseDate(string text)
    {
        var t = (text ?? string.Empty).Trim();
        if (t.Length >= 10)
        {
            t = t[..10];
        }
        return DateTime.TryParseExact(
            t, "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d)
            ? d
            : null;
    }

    /// <summary>Recursive-descent parser over the tokens.</summary>
    private sealed class Parser
    {
        /// <summary>
        /// The token list from Tokenize; it always ends with an End token.
        /// </summary>
        private List<Token> _toks;

        /// <summary>
        /// Cursor into _toks; only Next moves it.
        /// </summary>
        private int _i;

        public Parser(List<Token> toks)
        {
            _toks = toks;
        }

        private Token Peek => _toks[_i];

        private Token Next()
        {
            return _toks[_i++];
        }

        /// <summary>
        /// Matches only Op tokens, so a text literal "+" never counts as an operator.
        /// </summary>
        private bool IsOp(params string[] ops)
        {
            return Peek.Kind == Tok.Op && ops.Contains(Peek.Text);
        }

        /// <summary>
        /// Keywords match in any case, so AND and Or work.
        /// </summary>
        private bool IsWord(string w)
        {
            return Peek.Kind == Tok.Name && string.Equals(Peek.Text, w, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Or is the lowest level, so the chain from Or down to Primary sets precedence from
        /// loosest to tightest. Leftover tokens mean extra input: "1 2" fails with Unexpected '2'.
        /// </summary>
        public Node ParseAll()
        {
            if (Peek.Kind == Tok.End)
            {
                throw new ExpressionException("The formula is empty.", 0);
            }
            var node = Or();
            if (Peek.Kind != Tok.End)
            {
                throw new ExpressionException("Unexpected '" + Peek.Text + "'.", Peek.Start);
            }
            return node;
        }

        private Node Or()
        {
            var left = And();
            while (IsWord("or") || IsOp("||"))
            {
                Token t = Next();
                left = new Binary("or", left, And(), t.Start);
            }
            return left;
        }

        private Node And()
        {
            var left = Cmp();
            while (IsWord("and") || IsOp("&&"))
            {
                Token t = Next();
                left = new Binary("and", left, Cmp(), t.Start);
            }
            return left;
        }

        /// <summary>
        /// At most one comparison per level. In "1 &lt; 2 &lt; 3" the second '&lt;' is left over,
        /// and ParseAll rejects it.
        /// </summary>
        private Node Cmp()
        {
            Node left = Concat();
            if (IsOp("=", "==", "<>", "!=", "<", "<=", ">", ">="))
            {
                Token t = Next();
                var op = t.Text switch { "==" => "=", "!=" => "<>", _ => t.Text };
                left = new Binary(op, left, Concat(), t.Start);
            }
            return left;
        }

        /// <summary>
        /// Joining binds looser than arithmetic, so "a" &amp; 1 + 2 is "a" &amp; (1 + 2).
        /// </summary>
        private Node Concat()
        {
            var left = Add();
            while (IsOp("&"))
            {
                Token t = Next();
                left = new Binary("&", left, Add(), t.Start);
            }
            return left;
        }

        /// <summary>
        /// Left-associative: 10 - 3 - 2 is (10 - 3) - 2 = 5.
        /// </summary>
        private Node Add()
        {
            Node left = Mul();
            while (IsOp("+", "-"))
            {
                Token t = Next();
                left = new Binary(t.Text, left, Mul(), t.Start);
            }
            return left;
        }

        private Node Mul()
        {
            Node left = UnaryNode();
            while (IsOp("*", "/"))
            {
                Token t = Next();
                left = new Binary(t.Text, left, UnaryNode(), t.Start);
            }
            return left;
        }

        /// <summary>
        /// Prefix operators sit above Pow, so -2^2 is -(2^2) = -4. They sit below comparison, so
        /// "not a = b" is (not a) = b.
        /// </summary>
        private Node UnaryNode()
        {
            if (IsOp("-", "+"))
            {
                Token t = Next();
                return new Unary(t.Text, UnaryNode(), t.Start);
            }
            if (IsWord("not") || IsOp("!"))
            {
                Token t = Next();
                return new Unary("not", UnaryNode(), t.Start);
            }
            return Pow();
        }

        private Node Pow()
        {
            Node @base = Primary();
            if (IsOp("^"))
            {
                Token t = Next();
                // The exponent is parsed with UnaryNode, which allows 2^-1 and makes 2^3^2 =
                // 2^(3^2) = 512.
                return new Binary("^", @base, UnaryNode(), t.Start); // right-assoc
            }
            return @base;
        }

        /// <summary>
        /// Consumes exactly one token, then builds a literal, a reference, a parenthesised
        /// subexpression or a call.
        /// </summary>
        private Node Primary()
        {
            Token t = Next();
            switch (t.Kind)
            {
                case Tok.Number:
                    return new Lit(
                        VarValue.FromNumber(double.Parse(
                            t.Text, NumberStyles.Float, CultureInfo.InvariantCulture)),
                        t.Start);
                case Tok.Text:
                    return new Lit(VarValue.FromText(t.Text), t.Start);
                case Tok.VarRef:
                    return new Var(t.Text, t.Start);
                case Tok.LParen:
                    {
                        // Parentheses restart at the lowest level, so any expression may appear
                        // inside.
                        var inner = Or();
                        if (Peek.Kind != Tok.RParen)
                        {
                            throw new ExpressionException("A ')' is missing.", Peek.Start);
                        }
                        Next();
                        return inner;
                    }
                case Tok.Name:
                    if (string.Equals(t.Text, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return new Lit(VarValue.FromBool(true), t.Start);
                    }
                    if (string.Equals(t.Text, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return new Lit(VarValue.FromBool(false), t.Start);
                    }
                    // Only "and", "or" and "not" can reach this check. Such a word here, as in
                    // "and 1", breaks out to the Unexpected error below.
                    if (!Words.Contains(t.Text))
                    {
                        // A name not followed by '(' is a reference even if it is a function name,
                        // so a lone len reads a variable called len.
                        if (Peek.Kind != Tok.LParen)
                        {
                            return new Var(t.Text, t.Start); // a bare name reads one variable
                        }
                        Next();
                        // Function names are matched in any case: ROUND(x) is stored as round.
                        var fname = t.Text.ToLowerInvariant();
                        if (!Functions.Contains(fname))
                        {
                            throw new ExpressionException("Unknown function '" + t.Text + "'.", t.Start);
                        }
                        var args = new List<Node>();
                        // An empty argument list is allowed here, as for today(). A stray comma
                        // such as f(,) fails inside Or with Unexpected ','.
                        if (Peek.Kind != Tok.RParen)
                        {
                            args.Add(Or());
                            while (Peek.Kind == Tok.Comma)
                            {
                                Next();
                                args.Add(Or());
                            }
                        }
                        if (Peek.Kind != Tok.RParen)
                        {
                            throw new ExpressionException("A ')' is missing.", Peek.Start);
                        }
                        Next();
                        (var min, var max) = Arity(fname);
                        // Checked at parse time, giving messages such as "mid() takes 3 value(s)."
                        // or "min() takes 1 or more value(s)."
                        if (args.Count < min || args.Count > max)
                        {
                            throw new ExpressionException(
                                fname + "() takes " + (min == max
                                    ? min.ToString(CultureInfo.InvariantCulture)
                                    : max == int.MaxValue
                                        ? $"{min} or more"
                                        : $"{min} to {max}") + " value(s).",
                                t.Start);
                        }
                        return new Call(fname, args, t.Start);
                    }
                    break;
            }
            // Reaching End means the input ran out, as in "1 +", which gives "The formula ends too
            // early."
            var unexpected =
                t.Kind == Tok.End ? "The formula ends too early." : "Unexpected '" + t.Text + "'.";
            throw new ExpressionException(unexpected, t.Start);
        }
    }
}
