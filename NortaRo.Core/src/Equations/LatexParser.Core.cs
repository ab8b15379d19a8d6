/*
 * Turns a LaTeX math string into a tree of math nodes and a list of errors, instead of stopping at
 * the first problem. Parse first cuts the input to MaxLength, then hands it to a recursive-descent
 * Parser. The Parser keeps one cursor into the text, one error list and one nesting counter, and
 * all its methods share them. ParseSequence reads items until it reaches a stop token, which it
 * leaves in place for the caller to check. ParsePrimary and ParseCommand read a single item, and
 * WithScripts attaches scripts and primes to it. The helpers for groups, roots, \left…\right and
 * environments each call back into ParseSequence, and ParseTop reports and skips any stop token
 * that remains at the top level.
 */
using System.Globalization;
using System.Text;

namespace NortaRo.Core.Equations;

/// <summary>
/// Reads a small, well-defined subset of LaTeX math mode into an immutable tree:
/// identifiers, numbers, operators, grouping, fractions, roots, over-/under-
/// scripts, a curated symbol table, LaTeX functions, \text,
/// \mathrm/\mathbf/\mathbb/\mathcal, accents and the begin/end
/// environments pmatrix/bmatrix/vmatrix/Vmatrix/cases/array/align. The
/// parser is total (never throws): unknown commands come back as readable text
/// with a <see cref="LatexError"/>, so one bad span in a document stays local.
/// </summary>
public static class LatexParser
{
    /// <summary>
    /// Longest equation the parser accepts; a longer string is cut and a note
    /// is recorded.
    /// </summary>
    public const int MaxLength = 4000;

    /// <summary>
    /// Deepest brace nesting the parser descends into; deeper input reports an
    /// error instead of recursing without bound.
    /// </summary>
    public const int MaxDepth = 48;

    public static LatexParseResult Parse(string? latex)
    {
        // A null input is parsed as an empty string, so the Parser always receives a string.
        var source = latex ?? string.Empty;
        // The Parser adds to this same list, so the truncation note comes first, followed by the
        // parse errors in the order they were found.
        var errors = new List<LatexError>();
        if (source.Length > MaxLength)
        {
            // The note points at the cut, so a 4005-character input gives one error at 4000 and
            // only the first 4000 characters are parsed.
            errors.Add(new LatexError(MaxLength,
                $"The equation is longer than {MaxLength} characters; the rest is ignored."));
            source = source[..MaxLength];
        }
        var parser = new Parser(source, errors);
        var root = parser.ParseTop();
        return new LatexParseResult(root, errors);
    }

    /// <summary>Formats a sizing to at most four decimal places without noise.</summary>
    internal static string Invariant(double v)
    {
        // Up to four decimals are kept and trailing zeros are dropped, so 3.0/18 formats as
        // "0.1667", 1 as "1" and -3.0/18 as "-0.1667".
        return v.ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Each stop is a separate bit, so stops can be combined, as in Amp | RowEnd | End for matrix
    /// cells; PeekStop itself returns one value, and None means the next token is not a stop.
    /// </summary>
    [Flags]
    private enum Stop
    {
        None = 0,
        Brace = 1,
        Amp = 2,
        RowEnd = 4,
        End = 8,
        Right = 16,
        Bracket = 32,
    }

    /// <summary>
    /// Every method moves the shared cursor _i past the text it consumed, so the order of calls is
    /// the order in which the text is read.
    /// </summary>
    private sealed class Parser
    {
        private readonly string _text;
        private readonly List<LatexError> _errors;
        /// <summary>
        /// The cursor ranges from 0 to _text.Length; setting it to the length makes every loop that
        /// checks for the end unwind.
        /// </summary>
        private int _i;
        /// <summary>
        /// Counts the ParseSequence calls that are active; the top-level sequence counts as 1.
        /// </summary>
        private int _depth;

        public Parser(string s, List<LatexError> errors)
        {
            _text = s;
            _errors = errors;
        }

        /// <summary>
        /// With Stop.None the sequence still ends at }, &amp;, \\, \end and \right, so each pass of
        /// the loop reports the stray token, steps past it and appends what follows; for example
        /// "a}b" gives one error and the row [a, b].
        /// </summary>
        public MathNode ParseTop()
        {
            var body = ParseSequence(Stop.None);
            while (_i < _text.Length)
            {
                Error(UnexpectedMessage());
                // Two characters are skipped at a backslash, which passes a whole \\ row break; a
                // single stop character such as } or & takes one step.
                _i += _text[_i] == '\\' ? 2 : 1;
                body = new MathRow([.. body.Items, .. ParseSequence(Stop.None).Items]);
            }
            return body;
        }

        /// <summary>
        /// Called only while the cursor is inside the text; \\ is tested before \end and \right so
        /// that a row break gets its own message.
        /// </summary>
        private string UnexpectedMessage()
        {
            return _text[_i] switch
            {
                '&' => "A column separator & is only allowed inside a matrix or aligned block.",
                ']' => "Unexpected ].",
                '}' => "There is a closing brace } without an opening one.",
                _ when _text.AsSpan(_i).StartsWith("\\\\") => "A line break \\\\ is only allowed inside a matrix or aligned block.",
                _ when _text.AsSpan(_i).StartsWith("\\end") => "\\end without a matching \\begin.",
                _ when _text.AsSpan(_i).StartsWith("\\right") => "\\right without a matching \\left.",
                _ => "Unexpected character.",
            };
        }

        private void Error(string message)
        {
            // Errors raised at the end of the input are clamped to the text length, so the
            // position stays within the string.
            _errors.Add(new LatexError(Math.Min(_i, _text.Length), message));
        }

        /// <summary>
        /// Whitespace has no meaning in math mode here, so "a b" reads the same as "ab"; a %
        /// comment runs to the newline, and the newline itself is then skipped as whitespace.
        /// </summary>
        private void SkipSpace()
        {
            while (_i < _text.Length)
            {
                if (char.IsWhiteSpace(_text[_i]))
                {
                    _i++;
                    continue;
                }
                if (_text[_i] == '%')
                {
                    while (_i < _text.Length && _text[_i] != '\n')
                    {
                        _i++;
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Advances past whitespace and comments as a side effect, but does not consume the stop
        /// token it reports.
        /// </summary>
        private Stop PeekStop()
        {
            SkipSpace();
            if (_i >= _text.Length)
            {
                return Stop.None;
            }
            return _text[_i] switch
            {
                '}' => Stop.Brace,
                '&' => Stop.Amp,
                ']' => Stop.Bracket,
                '\\' when _i + 1 < _text.Length && _text[_i + 1] == '\\' => Stop.RowEnd,
                '\\' when Matches("\\end") => Stop.End,
                '\\' when Matches("\\right") => Stop.Right,
                _ => Stop.None,
            };
        }

        /// <summary>
        /// The letter check keeps longer command names from matching, so "\rightarrow" is not taken
        /// for \right, because an 'a' follows.
        /// </summary>
        private bool Matches(string command)
        {
            return string.CompareOrdinal(_text, _i, command, 0, command.Length) == 0
                   && (_i + command.Length >= _text.Length || !char.IsLetter(_text[_i + command.Length]));
        }

        private MathRow ParseSequence(Stop stops)
        {
            var items = new List<MathNode>();
            // On overflow the cursor jumps to the end of the input so that every enclosing call
            // unwinds without reading more; the decrement keeps the counter balanced. The
            // top-level sequence is depth 1, so the 48th nested group is the first to fail.
            if (++_depth > MaxDepth)
            {
                Error("The equation is nested too deeply.");
                _i = _text.Length;
                _depth--;
                return new MathRow(items);
            }
            // The loop ends at any stop character except a ] that the stops argument does not name,
            // so the caller decides whether the stop is expected; ParseTop and ParseEnvironment
            // report it when it is not.
            while (PeekStop() is var stop
                   && (stop == Stop.None || (stop == Stop.Bracket && (stops & Stop.Bracket) == 0))
                   && _i < _text.Length)
            {
                // A maximal digit run is one number, so "10" and "12.5" read as
                // written instead of as separate one-digit numbers; scripts still
                // attach directly, as in a^2 or 10^{x}.
                if (char.IsAsciiDigit(_text[_i])
                    || _text[_i] == '.' && _i + 1 < _text.Length && char.IsAsciiDigit(_text[_i + 1]))
                {
                    // Numbers also take scripts, so "10^{x}" becomes one script node based on 10.
                    items.Add(WithScripts(ReadNumber()));
                    continue;
                }
                // ParseAtom returns null for absorbed or rejected input, which adds nothing to the
                // row; every path still moves the cursor forward, so the loop cannot stall.
                var node = ParseAtom();
                if (node is not null)
                {
                    items.Add(node);
                }
            }
            _depth--;
            return new MathRow(items);
        }

        /// <summary>
        /// Callers start this at a digit or at a dot followed by a digit, so at least one character
        /// is read: "12.5" gives "12.5", ".5" gives ".5", "12." gives "12" with the dot left as a
        /// point operator, and "1.2.3" gives "1.2" followed by ".3".
        /// </summary>
        private MathNode ReadNumber()
        {
            var start = _i;
            while (_i < _text.Length && char.IsAsciiDigit(_text[_i]))
            {
                _i++;
            }
            if (_i + 1 < _text.Length && _text[_i] == '.' && char.IsAsciiDigit(_text[_i + 1]))
            {
                _i++;
                while (_i < _text.Length && char.IsAsciiDigit(_text[_i]))
                {
                    _i++;
                }
            }
            else if (start == _i && _text[_i] == '.')
            {
                _i++;
                while (_i < _text.Length && char.IsAsciiDigit(_text[_i]))
                {
                    _i++;
                }
            }
            // The digits are kept as source text rather than as a parsed value, so "007" stays
            // "007".
            return new MathNumber(_text[start.._i]);
        }

        private MathNode? ParseAtom()
        {
            // Unlike a script argument, an atom reads whole numbers, because singleToken is false.
            var a = ParsePrimary(singleToken: false);
            return a is not null ? WithScripts(a) : null;
        }

        // Sup/sub and primes attach to the node just read; a second sup or sub
        // is reported and joined to the first.
        private MathNode WithScripts(MathNode baseNode)
        {
            MathNode? sub = null;
            MathNode? sup = null;
            while (true)
            {
                SkipSpace();
                if (_i >= _text.Length)
                {
                    break;
                }
                var c = _text[_i];
                if (c == '^')
                {
                    _i++;
                    var arg = ParseArg();
                    if (sup is not null)
                    {
                        Error("A base can only have one superscript; use braces such as {x^a}^b.");
                    }
                    // A repeated superscript is joined rather than dropped, so "x^a^b" reports one
                    // error and gets the superscript row [a, b].
                    sup = Join(sup, arg);
                }
                else if (c == '_')
                {
                    _i++;
                    var arg = ParseArg();
                    if (sub is not null)
                    {
                        Error("A base can only have one subscript; use braces such as {x_a}_b.");
                    }
                    sub = Join(sub, arg);
                }
                else if (c == '\'')
                {
                    _i++;
                    // Primes count as superscript content, so "f''" gets the superscript row [′,
                    // ′].
                    sup = Join(sup, new MathOperator("′", MathOperatorKind.Ordinary, "prime"));
                }
                else
                {
                    break;
                }
            }
            if (sub is null && sup is null)
            {
                return baseNode;
            }
            // The flag tells the node whether the scripts belong above and below the base as
            // limits rather than at its side.
            return new MathScripts(baseNode, sub, sup, UsesLimits(baseNode));
        }

        /// <summary>
        /// Flattens one level of rows, so Join(row[a], b) gives row[a, b], and Join(null, x) gives
        /// x unchanged.
        /// </summary>
        private static MathNode Join(MathNode? first, MathNode second)
        {
            if (first is null)
            {
                return second;
            }
            var a = first is MathRow ra ? ra.Items : [first];
            var b = second is MathRow rb ? rb.Items : [second];
            return new MathRow([.. a, .. b]);
        }

        private static bool UsesLimits(MathNode b)
        {
            // Only a large operator that has a command name can take limits; one with a null
            // Command does not match the pattern.
            return b is MathFunction { TakesLimits: true }
                   || b is MathOperator { Kind: MathOperatorKind.Large, Command: { } c } && LatexSymbols.TakesLimits(c);
        }

        /// <summary>
        /// A braced argument reads a whole group, and anything else reads one token, following TeX:
        /// "x^12" is x with superscript 1, followed by the number 2.
        /// </summary>
        private MathNode ParseArg()
        {
            SkipSpace();
            if (_i >= _text.Length)
            {
                Error("An argument is missing at the end of the equation.");
                return new MathRow([]);
            }
            if (_text[_i] is '{')
            {
                return ParseGroup();
            }
            // A stop is left unconsumed here, so the enclosing sequence still sees it; "\frac{a}}"
            // reports the missing denominator and leaves the } to the outer level.
            if (_text[_i] is '&' or ']' or '}' || PeekStop() != Stop.None)
            {
                Error("An argument is missing.");
                return new MathRow([]);
            }
            // A token that gives no node, such as an absorbed sizing command, becomes an empty row
            // so the caller still has an argument.
            return ParsePrimary(singleToken: true) ?? new MathRow([]);
        }

        /// <summary>
        /// Called with the cursor on '{'. The body row is returned directly, so braces make no node
        /// of their own: "{ab}" is the row [a, b].
        /// </summary>
        private MathNode ParseGroup()
        {
            var open = _i;
            _i++;
            var body = ParseSequence(Stop.Brace);
            if (_i < _text.Length && _text[_i] == '}')
            {
                _i++;
                return body;
            }
            // The error points at the opening brace. It also fires when the group stops at &, \\
            // or \end, and that token is left for the outer level.
            _errors.Add(new LatexError(open, "This opening brace { is never closed."));
            return body;
        }

        private MathNode? ParsePrimary(bool singleToken)
        {
            SkipSpace();
            if (_i >= _text.Length)
            {
                return null;
            }
            var c = _text[_i];
            switch (c)
            {
                case '{':
                    return ParseGroup();
                case '\\':
                    return ParseCommand();
                case '^':
                case '_':
                    // A script with no base is reported and skipped, and no node is added.
                    Error($"A {c} needs something in front of it.");
                    _i++;
                    return null;
                case '~':
                    _i++;
                    // A tie is kept as a quarter-width space instead of being dropped like
                    // ordinary whitespace.
                    return new MathSpace(0.25);
                case '#':
                case '$':
                    Error($"The character {c} is not supported in an equation.");
                    _i++;
                    return null;
            }
            if (char.IsAsciiDigit(c) || (c == '.' && _i + 1 < _text.Length && char.IsAsciiDigit(_text[_i + 1])))
            {
                // In a script argument only one digit is taken, which matches TeX's single-token
                // rule.
                if (singleToken)
                {
                    _i++;
                    return new MathNumber(c.ToString());
                }
                return ReadNumber();
            }
            _i++;
            // Each letter is its own identifier, so "ab" is two identifiers; char.IsLetter also
            // accepts non-ASCII letters typed directly.
            if (char.IsLetter(c))
            {
                return new MathIdentifier(c.ToString(), c.ToString());
            }
            // The ASCII hyphen and the U+2212 sign give the same minus, and '*' is shown as ∗; any
            // other character becomes an ordinary operator whose speech is the character itself.
            return c switch
            {
                '+' => new MathOperator("+", MathOperatorKind.Binary, "plus"),
                '-' => new MathOperator("−", MathOperatorKind.Binary, "minus"),
                '*' => new MathOperator("∗", MathOperatorKind.Binary, "times"),
                '/' => new MathOperator("/", MathOperatorKind.Ordinary, "slash"),
                '=' => new MathOperator("=", MathOperatorKind.Relation, "equals"),
                '<' => new MathOperator("<", MathOperatorKind.Relation, "less than"),
                '>' => new MathOperator(">", MathOperatorKind.Relation, "greater than"),
                ':' => new MathOperator(":", MathOperatorKind.Relation, "colon"),
                '(' or '[' => new MathOperator(c.ToString(), MathOperatorKind.Open, LatexSymbols.SpeechOfChar(c)),
                ')' or ']' => new MathOperator(c.ToString(), MathOperatorKind.Close, LatexSymbols.SpeechOfChar(c)),
                ',' or ';' => new MathOperator(c.ToString(), MathOperatorKind.Punctuation, LatexSymbols.SpeechOfChar(c)),
                '|' => new MathOperator("|", MathOperatorKind.Ordinary, "bar"),
                '!' => new MathOperator("!", MathOperatorKind.Ordinary, "factorial"),
                '.' => new MathOperator(".", MathOperatorKind.Ordinary, "point"),
                '?' => new MathOperator("?", MathOperatorKind.Ordinary, "question mark"),
                '−' => new MathOperator("−", MathOperatorKind.Binary, "minus"),
                _ => new MathOperator(c.ToString(), MathOperatorKind.Ordinary, c.ToString()),
            };
        }

        /// <summary>
        /// The name is either a run of letters or exactly one non-letter: "\alpha2" gives "alpha",
        /// and "\," gives ",". The start position points at the backslash, for error reporting.
        /// </summary>
        private MathNode? ParseCommand()
        {
            var start = _i;
            _i++;
            if (_i >= _text.Length)
            {
                Error("A backslash at the end of the equation needs a command name.");
                return null;
            }
            string name;
            if (char.IsLetter(_text[_i]))
            {
                var nameStart = _i;
                while (_i < _text.Length && char.IsLetter(_text[_i]))
                {
                    _i++;
                }
                name = _text[nameStart.._i];
            }
            else
            {
                name = _text[_i].ToString();
                _i++;
            }
            return Command(name, start);
        }

        private MathNode? Command(string name, int start)
        {
            switch (name)
            {
                // Widths are fractions of a \quad, which is 1, with 18 parts per quad as in TeX,
                // so \, is 3/18 and \! is a negative 3/18.
                case ",":
                    return new MathSpace(3.0 / 18);
                case ":":
                case ">":
                    return new MathSpace(4.0 / 18);
                case ";":
                    return new MathSpace(5.0 / 18);
                case "!":
                    return new MathSpace(-3.0 / 18);
                case " ":
                    return new MathSpace(6.0 / 18);
                case "quad":
                    return new MathSpace(1);
                case "qquad":
                    return new MathSpace(2);
                case "{":
                    return new MathOperator("{", MathOperatorKind.Ordinary, "open brace");
                case "}":
                    return new MathOperator("}", MathOperatorKind.Ordinary, "close brace");
                case "|":
                    return new MathOperator("‖", MathOperatorKind.Ordinary, "double bar", "Vert");
                case "#":
                case "$":
                case "%":
                case "&":
                case "_":
                    // Escaped special characters become literal ordinary operators with a spoken
                    // name.
                    return new MathOperator(name, MathOperatorKind.Ordinary,
                        name == "%" ? "percent" : name == "$" ? "dollar" : name == "#" ? "number" : name == "&" ? "and" : "underscore");
                case "\\":
                    Error("A line break \\\\ is only allowed inside a matrix or aligned block.");
                    return null;
                // Returning null puts nothing in the row, so "\big(" reads as just "(".
                case "bigg" or "bigl" or "bigr" or "Bigg" or "Bigl" or "Bigr" or "biggl" or "Biggl" or "biggr" or "Biggr" or "limits"
                    or "middle"
                    or "nolimits"
                    or "displaystyle"
                    or "textstyle"
                    or "scriptstyle"
                    or "big"
                    or "Big":
                    // Sizing and style overrides are absorbed.
                    return null;
                case "frac" or "dfrac" or "tfrac":
                    // C# evaluates arguments from left to right, so the numerator is parsed before
                    // the denominator; "\frac12" gives 1 over 2 because each argument is a single
                    // token.
                    return new MathFraction(ParseArg(), ParseArg(), HasBar: true);
                case "binom" or "dbinom" or "tbinom":
                    return new MathFraction(ParseArg(), ParseArg(), HasBar: false);
                case "sqrt":
                    return ParseRoot();
                case "text" or "mbox" or "textrm" or "textnormal":
                    // The argument is read as raw text rather than parsed as math.
                    return new MathText(ParseTextArg());
                case "mathrm":
                    return new MathStyled(ParseArg(), MathFont.Roman);
                case "mathbf" or "textbf" or "boldsymbol" or "bm":
                    return new MathStyled(ParseArg(), MathFont.Bold);
                case "mathbb":
                    return new MathStyled(ParseArg(), MathFont.Blackboard);
                case "mathcal" or "mathscr":
                    return new MathStyled(ParseArg(), MathFont.Calligraphic);
                case "mathit":
                    return new MathStyled(ParseArg(), MathFont.Italic);
                case "operatorname":
                    // The name is only styled in roman type; it does not become a MathFunction, so
                    // it never takes limits.
                    return new MathStyled(ParseArg(), MathFont.Roman);
                case "vec" or "overrightarrow":
                    return new MathAccent(ParseArg(), MathAccentKind.Vector);
                case "hat" or "widehat":
                    return new MathAccent(ParseArg(), MathAccentKind.Hat);
                case "bar":
                    return new MathAccent(ParseArg(), MathAccentKind.Bar);
                case "tilde" or "widetilde":
                    return new MathAccent(ParseArg(), MathAccentKind.Tilde);
                case "dot":
                    return new MathAccent(ParseArg(), MathAccentKind.Dot);
                case "ddot":
                    return new MathAccent(ParseArg(), MathAccentKind.DoubleDot);
                case "overline":
                    return new MathAccent(ParseArg(), MathAccentKind.Overline);
                case "underline":
                    return new MathAccent(ParseArg(), MathAccentKind.Underline);
                case "left":
                    return ParseLeftRight();
                case "begin":
                    return ParseEnvironment();
                case "right":
                    Error("\\right without a matching \\left.");
                    return null;
                case "end":
                    Error("\\end without a matching \\begin.");
                    return null;
            }
            // The table maps a function name to whether it takes limits.
            if (LatexSymbols.Functions.TryGetValue(name, out var takesLimits))
            {
                return new MathFunction(name, takesLimits);
            }
            if (LatexSymbols.Commands.TryGetValue(name, out var symbol))
            {
                // Symbols marked as letters become identifiers; all others become operators with
                // the kind from the table, and both keep the command name.
                return symbol.IsLetter
                    ? new MathIdentifier(symbol.Text, symbol.Speech, name)
                    : new MathOperator(symbol.Text, symbol.Kind, symbol.Speech, name);
            }
            // The error points at the backslash, and the command comes back as literal text so it
            // still shows; any braces after it are then read as an ordinary group.
            _errors.Add(new LatexError(start, $"The command \\{name} is not supported."));
            return new MathText($"\\{name}");
        }

        /// <summary>
        /// Parses an optional [index] and then the radicand: "\sqrt[3]{x}" gives index row [3] and
        /// radicand x.
        /// </summary>
        private MathNode ParseRoot()
        {
            SkipSpace();
            MathNode? index = null;
            if (_i < _text.Length && _text[_i] == '[')
            {
                _i++;
                // Bracket is named here so that ] ends the index instead of being read as a
                // closing operator.
                index = ParseSequence(Stop.Bracket);
                if (_i < _text.Length && _text[_i] == ']')
                {
                    _i++;
                }
                else
                {
                    Error("The root index [ is never closed.");
                }
            }
            return new MathRoot(ParseArg(), index);
        }

        /// <summary>
        /// Copies raw characters up to the matching brace, counting depth. Inner braces are
        /// dropped, escapes such as \% become the character itself, and other letter commands are
        /// skipped whole: "\text{x \textbf{y}}" gives "x y". Unlike in math mode, spaces are kept.
        /// </summary>
        private string ParseTextArg()
        {
            SkipSpace();
            if (_i >= _text.Length || _text[_i] != '{')
            {
                Error("\\text needs its text in braces.");
                return string.Empty;
            }
            var start = _i;
            _i++;
            var sb = new StringBuilder();
            var depth = 1;
            while (_i < _text.Length && depth > 0)
            {
                var c = _text[_i++];
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (c == '\\' && _i < _text.Length)
                {
                    var n = _text[_i];
                    if (n is '{' or '}' or '_' or '&' or '%' or '$' or '#' or '\\')
                    {
                        // A \\ is stored as '\n' and turned into a space at the end, like any
                        // newline typed in the text.
                        sb.Append(n == '\\' ? '\n' : n);
                        _i++;
                        continue;
                    }
                    if (n == ' ')
                    {
                        sb.Append(' ');
                        _i++;
                        continue;
                    }
                    while (_i < _text.Length && char.IsLetter(_text[_i]))
                    {
                        _i++;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            if (depth > 0)
            {
                // The text read so far is still returned, and the error points at the opening
                // brace.
                _errors.Add(new LatexError(start, "This \\text brace { is never closed."));
            }
            return sb.ToString().Replace('\n', ' ');
        }

        /// <summary>
        /// Returns the delimiter's text; "." is TeX's empty delimiter and gives "", a plain
        /// character is returned as it is, "\{" gives "{" and "\|" gives "‖".
        /// </summary>
        private string ReadDelimiter()
        {
            SkipSpace();
            if (_i >= _text.Length)
            {
                Error("A delimiter is missing after \\left or \\right.");
                return string.Empty;
            }
            var c = _text[_i];
            if (c == '.')
            {
                _i++;
                return string.Empty;
            }
            if (c != '\\')
            {
                _i++;
                return c.ToString();
            }
            _i++;
            if (_i >= _text.Length)
            {
                return string.Empty;
            }
            if (!char.IsLetter(_text[_i]))
            {
                return _text[_i++] switch
                {
                    '{' => "{",
                    '}' => "}",
                    '|' => "‖",
                    var other => other.ToString(),
                };
            }
            var start = _i;
            while (_i < _text.Length && char.IsLetter(_text[_i]))
            {
                _i++;
            }
            var name = _text[start.._i];
            switch (name)
            {
                case "lbrace":
                    return "{";
                case "rbrace":
                    return "}";
                case "vert" or "lvert" or "rvert":
                    return "|";
                case "Vert" or "lVert" or "rVert":
                    return "‖";
            }
            // Any symbol-table command of kind Open or Close is also accepted as a delimiter.
            if (LatexSymbols.Commands.TryGetValue(name, out var symbol)
                && symbol.Kind is MathOperatorKind.Open or MathOperatorKind.Close)
            {
                return symbol.Text;
            }
            // The error points at the first letter of the name, and the delimiter becomes empty.
            _errors.Add(new LatexError(start, $"\\{name} is not a delimiter that \\left or \\right can use."));
            return string.Empty;
        }

        /// <summary>
        /// "\left( x \right)" gives a node with "(", ")" and body [x]. If the body stops at
        /// something other than \right, the error is reported and the closing delimiter stays
        /// empty.
        /// </summary>
        private MathNode ParseLeftRight()
        {
            var open = ReadDelimiter();
            var body = ParseSequence(Stop.Right);
            var close = string.Empty;
            if (Matches("\\right"))
            {
                // Skips the \right command so that ReadDelimiter reads its delimiter.
                _i += "\\right".Length;
                close = ReadDelimiter();
            }
            else
            {
                Error("\\left needs a matching \\right.");
            }
            return new MathDelimited(open, close, body);
        }

        /// <summary>
        /// Starts just after \begin. The name selects the outer delimiters and the kind, and the
        /// body is read as a grid of cells.
        /// </summary>
        private MathNode ParseEnvironment()
        {
            var start = _i;
            var name = ReadBracedName();
            var (open, close, kind) = name switch
            {
                "matrix" or "smallmatrix" or "array" => ("", "", MatrixKind.Plain),
                "pmatrix" => ("(", ")", MatrixKind.Plain),
                "bmatrix" => ("[", "]", MatrixKind.Plain),
                "Bmatrix" => ("{", "}", MatrixKind.Plain),
                "vmatrix" => ("|", "|", MatrixKind.Plain),
                "Vmatrix" => ("‖", "‖", MatrixKind.Plain),
                "cases" => ("{", "", MatrixKind.Cases),
                "align*" or "align" or "split" or "aligned" or "gathered" => ("", "", name == "gathered" ? MatrixKind.Plain : MatrixKind.Aligned),
                _ => ("", "", MatrixKind.Plain),
            };
            // Only names that fell to the default arm reach this error, so an unknown environment
            // is reported but still parsed as a plain grid.
            if (kind == MatrixKind.Plain && name is not ("matrix" or "smallmatrix" or "array" or "pmatrix" or "bmatrix" or "Bmatrix" or "vmatrix" or "Vmatrix" or "gathered"))
            {
                _errors.Add(new LatexError(start, $"The environment {name} is not supported."));
            }
            if (name == "array")
            {
                // \begin{array}{ccc}: the column spec is presentation, not math.
                SkipSpace();
                if (_i < _text.Length && _text[_i] == '{')
                {
                    // The column spec is read with the text reader and then discarded.
                    ParseTextArg();
                }
            }
            var rows = new List<IReadOnlyList<MathNode>>();
            var row = new List<MathNode>();
            var closed = false;
            while (true)
            {
                // Each cell is one sequence. & starts the next cell, \\ closes the row, and \end
                // finishes the block; "a & b \\ c & d" gives rows [[a, b], [c, d]].
                row.Add(ParseSequence(Stop.Amp | Stop.RowEnd | Stop.End));
                var stop = PeekStop();
                if (stop == Stop.Amp)
                {
                    _i++;
                    continue;
                }
                if (stop == Stop.RowEnd)
                {
                    _i += 2;
                    rows.Add(row);
                    row = [];
                    continue;
                }
                if (stop == Stop.End)
                {
                    _i += "\\end".Length;
                    var endName = ReadBracedName();
                    // A mismatched name is reported, but the block still counts as closed.
                    if (endName != name)
                    {
                        Error($"\\begin{{{name}}} is closed by \\end{{{endName}}}.");
                    }
                    closed = true;
                }
                else if (_i < _text.Length)
                {
                    Error("Unexpected token inside the environment.");
                }
                break;
            }
            if (!closed && _i >= _text.Length)
            {
                // The error points just after \begin.
                _errors.Add(new LatexError(start, $"\\begin{{{name}}} is never closed with \\end{{{name}}}."));
            }
            // A trailing \\ before \end leaves one empty cell, which is dropped when earlier rows
            // exist, so "a \\ \end{matrix}" has one row.
            if (row.Count > 0 && !(row.Count == 1 && row[0] is MathRow { Items.Count: 0 } && rows.Count > 0))
            {
                rows.Add(row);
            }
            // The matrix always has at least one row, even when nothing was read.
            if (rows.Count == 0)
            {
                rows.Add([new MathRow([])]);
            }
            return new MathMatrix(rows, open, close, kind);
        }

        /// <summary>
        /// Takes everything up to the first '}' with no nesting and trims it, so "{ align* }" gives
        /// "align*".
        /// </summary>
        private string ReadBracedName()
        {
            SkipSpace();
            if (_i >= _text.Length || _text[_i] != '{')
            {
                Error("An environment name in braces is missing after \\begin or \\end.");
                return string.Empty;
            }
            var end = _text.IndexOf('}', _i);
            if (end < 0)
            {
                Error("The environment name is never closed.");
                // With no closing brace, the cursor moves to the end of the input, which ends all
                // enclosing loops.
                _i = _text.Length;
                return string.Empty;
            }
            var name = _text[(_i + 1)..end].Trim();
            _i = end + 1;
            return name;
        }
    }
}
