// Stand-in for the WpfMath/XamlMath library: a small TeX math reader for what NortaRo.Wpf's
// lowering writes (groups, scripts, \frac, \binom, \sqrt, \left…\right, \matrix, accents,
// font and text commands, spacing and symbol commands).
using System.Text;

namespace XamlMath;

internal enum SymKind { Ordinary, Identifier, Number, Binary, Relation, Function, Text, Large, Punctuation }

internal abstract record TexNode;
internal sealed record RowNode(IReadOnlyList<TexNode> Items) : TexNode;
internal sealed record SymNode(string Text, SymKind Kind, bool Italic) : TexNode;
internal sealed record FracNode(TexNode Numerator, TexNode Denominator, bool Bar) : TexNode;
internal sealed record RootNode(TexNode Body, TexNode? Index) : TexNode;
internal sealed record ScriptsNode(TexNode Base, TexNode? Sub, TexNode? Sup) : TexNode;
internal sealed record FenceNode(string Open, TexNode Body, string Close) : TexNode;
internal sealed record MatrixNode(IReadOnlyList<IReadOnlyList<TexNode>> Rows) : TexNode;
internal sealed record AccentNode(TexNode Body, string Kind) : TexNode;
internal sealed record SpaceNode(double Em) : TexNode;

internal sealed class TexParser(string text)
{
    private readonly string _s = text ?? string.Empty;
    private int _i;

    private static readonly Dictionary<string, string> Symbols = new(StringComparer.Ordinal)
    {
        ["alpha"] = "α", ["beta"] = "β", ["gamma"] = "γ", ["delta"] = "δ", ["epsilon"] = "ϵ", ["varepsilon"] = "ε",
        ["zeta"] = "ζ", ["eta"] = "η", ["theta"] = "θ", ["vartheta"] = "ϑ", ["iota"] = "ι", ["kappa"] = "κ",
        ["lambda"] = "λ", ["mu"] = "μ", ["nu"] = "ν", ["xi"] = "ξ", ["pi"] = "π", ["varpi"] = "ϖ", ["rho"] = "ρ",
        ["varrho"] = "ϱ", ["sigma"] = "σ", ["varsigma"] = "ς", ["tau"] = "τ", ["upsilon"] = "υ", ["phi"] = "ϕ",
        ["varphi"] = "φ", ["chi"] = "χ", ["psi"] = "ψ", ["omega"] = "ω",
        ["Gamma"] = "Γ", ["Delta"] = "Δ", ["Theta"] = "Θ", ["Lambda"] = "Λ", ["Xi"] = "Ξ", ["Pi"] = "Π",
        ["Sigma"] = "Σ", ["Upsilon"] = "Υ", ["Phi"] = "Φ", ["Psi"] = "Ψ", ["Omega"] = "Ω",
        ["infty"] = "∞", ["partial"] = "∂", ["nabla"] = "∇", ["angle"] = "∠", ["hbar"] = "ℏ", ["ell"] = "ℓ",
        ["Re"] = "ℜ", ["Im"] = "ℑ", ["aleph"] = "ℵ", ["forall"] = "∀", ["exists"] = "∃", ["neg"] = "¬",
        ["cdots"] = "⋯", ["ldots"] = "…", ["prime"] = "′",
    };

    private static readonly Dictionary<string, string> Binaries = new(StringComparer.Ordinal)
    {
        ["pm"] = "±", ["mp"] = "∓", ["times"] = "×", ["div"] = "÷", ["cdot"] = "⋅", ["ast"] = "∗", ["star"] = "⋆",
        ["circ"] = "∘", ["bullet"] = "•", ["oplus"] = "⊕", ["otimes"] = "⊗", ["cup"] = "∪", ["cap"] = "∩",
    };

    private static readonly Dictionary<string, string> Relations = new(StringComparer.Ordinal)
    {
        ["le"] = "≤", ["leq"] = "≤", ["ge"] = "≥", ["geq"] = "≥", ["ne"] = "≠", ["neq"] = "≠", ["approx"] = "≈",
        ["equiv"] = "≡", ["sim"] = "∼", ["propto"] = "∝", ["in"] = "∈", ["subset"] = "⊂", ["subseteq"] = "⊆",
        ["supset"] = "⊃", ["perp"] = "⊥", ["parallel"] = "∥", ["mid"] = "∣", ["to"] = "→", ["rightarrow"] = "→",
        ["leftarrow"] = "←", ["leftrightarrow"] = "↔", ["Rightarrow"] = "⇒", ["Leftarrow"] = "⇐",
        ["Leftrightarrow"] = "⇔", ["lt"] = "<", ["gt"] = ">", ["therefore"] = "∴", ["because"] = "∵",
    };

    private static readonly Dictionary<string, string> Large = new(StringComparer.Ordinal)
    {
        ["sum"] = "∑", ["prod"] = "∏", ["int"] = "∫", ["oint"] = "∮", ["bigcup"] = "⋃", ["bigcap"] = "⋂",
    };

    private static readonly Dictionary<string, string> Delimiters = new(StringComparer.Ordinal)
    {
        ["{"] = "{", ["}"] = "}", ["|"] = "‖", ["langle"] = "⟨", ["rangle"] = "⟩", ["lfloor"] = "⌊",
        ["rfloor"] = "⌋", ["lceil"] = "⌈", ["rceil"] = "⌉", ["lbrace"] = "{", ["rbrace"] = "}", ["vert"] = "|", ["Vert"] = "‖",
    };

    private static readonly HashSet<string> Functions = new(StringComparer.Ordinal)
    {
        "sin", "cos", "tan", "cot", "sec", "csc", "sinh", "cosh", "tanh", "log", "ln", "exp", "lim", "max",
        "min", "sup", "inf", "det", "gcd", "deg", "dim", "ker", "arg",
    };

    private static readonly HashSet<string> Accents = new(StringComparer.Ordinal)
    {
        "vec", "hat", "bar", "tilde", "dot", "ddot", "overline", "underline", "widehat", "widetilde",
    };

    public TexNode ParseAll()
    {
        var row = ParseRow();
        SkipSpace();
        if (_i < _s.Length) throw Error("unexpected '" + _s[_i] + "'");
        return row;
    }

    private FormatException Error(string what) => new("TeX: " + what + " at position " + _i + ".");

    private void SkipSpace()
    {
        while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++;
    }

    private bool AtStop()
    {
        SkipSpace();
        if (_i >= _s.Length) return true;
        char c = _s[_i];
        if (c is '}' or '&') return true;
        return LooksAt("\\cr") || LooksAt("\\right");
    }

    private bool LooksAt(string command) =>
        string.CompareOrdinal(_s, _i, command, 0, command.Length) == 0
        && (_i + command.Length >= _s.Length || !char.IsLetter(_s[_i + command.Length]));

    private RowNode ParseRow()
    {
        var items = new List<TexNode>();
        while (!AtStop())
            items.Add(ParseScripts(ParseAtom()));
        return new RowNode(items);
    }

    private TexNode ParseScripts(TexNode nucleus)
    {
        TexNode? sub = null, sup = null;
        while (true)
        {
            SkipSpace();
            if (_i >= _s.Length) break;
            char c = _s[_i];
            if (c == '_') { _i++; sub = ParseArgument(); }
            else if (c == '^') { _i++; sup = ParseArgument(); }
            else if (c == '\'')
            {
                var primes = new StringBuilder();
                while (_i < _s.Length && _s[_i] == '\'') { primes.Append('′'); _i++; }
                sup = sup is null ? new SymNode(primes.ToString(), SymKind.Ordinary, false)
                    : new RowNode([new SymNode(primes.ToString(), SymKind.Ordinary, false), sup]);
            }
            else break;
        }
        return sub is null && sup is null ? nucleus : new ScriptsNode(nucleus, sub, sup);
    }

    /// <summary>A braced group, or else one token.</summary>
    private TexNode ParseArgument()
    {
        SkipSpace();
        if (_i >= _s.Length) throw Error("missing argument");
        return ParseAtom();
    }

    private TexNode ParseAtom()
    {
        SkipSpace();
        if (_i >= _s.Length) throw Error("missing argument");
        char c = _s[_i];
        if (c == '{')
        {
            _i++;
            var group = ParseRow();
            Expect('}');
            return group;
        }
        if (c == '}') throw Error("unbalanced '}'");
        if (c is '_' or '^') return new RowNode([]);
        if (c == '\\') return ParseCommand();
        _i++;
        if (char.IsLetter(c)) return new SymNode(c.ToString(), SymKind.Identifier, true);
        if (char.IsDigit(c) || c == '.')
        {
            int start = _i - 1;
            while (_i < _s.Length && (char.IsDigit(_s[_i]) || _s[_i] == '.')) _i++;
            return new SymNode(_s[start.._i], SymKind.Number, false);
        }
        return c switch
        {
            '+' or '-' or '*' or '/' => new SymNode(c == '-' ? "−" : c == '*' ? "∗" : c.ToString(), c == '/' ? SymKind.Ordinary : SymKind.Binary, false),
            '=' or '<' or '>' or ':' => new SymNode(c.ToString(), SymKind.Relation, false),
            ',' or ';' => new SymNode(c.ToString(), SymKind.Punctuation, false),
            _ => new SymNode(c.ToString(), SymKind.Ordinary, false),
        };
    }

    private void Expect(char c)
    {
        SkipSpace();
        if (_i >= _s.Length || _s[_i] != c) throw Error("expected '" + c + "'");
        _i++;
    }

    private string ReadName()
    {
        // The backslash is already consumed.
        if (_i >= _s.Length) throw Error("lone backslash");
        int start = _i;
        if (!char.IsLetter(_s[_i])) return _s[_i++].ToString();
        while (_i < _s.Length && char.IsLetter(_s[_i])) _i++;
        return _s[start.._i];
    }

    /// <summary>The raw text of a braced argument, nested braces kept.</summary>
    private string ReadRawGroup()
    {
        Expect('{');
        int depth = 1, start = _i;
        while (_i < _s.Length)
        {
            if (_s[_i] == '\\' && _i + 1 < _s.Length) { _i += 2; continue; }
            if (_s[_i] == '{') depth++;
            else if (_s[_i] == '}' && --depth == 0) break;
            _i++;
        }
        if (_i >= _s.Length) throw Error("unbalanced '{'");
        var raw = _s[start.._i];
        _i++;
        return raw;
    }

    private string ReadDelimiter()
    {
        SkipSpace();
        if (_i >= _s.Length) throw Error("missing delimiter");
        char c = _s[_i++];
        if (c == '.') return string.Empty;
        if (c != '\\') return c.ToString();
        var name = ReadName();
        return Delimiters.TryGetValue(name, out var d) ? d : name;
    }

    private TexNode ParseCommand()
    {
        _i++;
        var name = ReadName();
        switch (name)
        {
            case "frac":
            case "binom":
            {
                var num = ParseArgument();
                var den = ParseArgument();
                var frac = new FracNode(num, den, name == "frac");
                return name == "binom" ? new FenceNode("(", frac, ")") : frac;
            }
            case "sqrt":
            {
                SkipSpace();
                TexNode? index = null;
                if (_i < _s.Length && _s[_i] == '[')
                {
                    _i++;
                    var items = new List<TexNode>();
                    while (true)
                    {
                        SkipSpace();
                        if (_i >= _s.Length) throw Error("unclosed '['");
                        if (_s[_i] == ']') { _i++; break; }
                        items.Add(ParseScripts(ParseAtom()));
                    }
                    index = new RowNode(items);
                }
                return new RootNode(ParseArgument(), index);
            }
            case "left":
            {
                var open = ReadDelimiter();
                var body = ParseRow();
                SkipSpace();
                if (!LooksAt("\\right")) throw Error("\\left without \\right");
                _i += "\\right".Length;
                return new FenceNode(open, body, ReadDelimiter());
            }
            case "right":
                throw Error("\\right without \\left");
            case "matrix":
            {
                Expect('{');
                var rows = new List<IReadOnlyList<TexNode>>();
                var cells = new List<TexNode>();
                while (true)
                {
                    cells.Add(ParseRow());
                    SkipSpace();
                    if (_i >= _s.Length) throw Error("unclosed \\matrix");
                    if (_s[_i] == '&') { _i++; continue; }
                    if (LooksAt("\\cr")) { _i += 3; rows.Add(cells); cells = []; continue; }
                    if (_s[_i] == '}') { _i++; break; }
                    throw Error("unexpected '" + _s[_i] + "' in \\matrix");
                }
                if (cells.Count > 1 || cells[0] is RowNode { Items.Count: > 0 }) rows.Add(cells);
                return new MatrixNode(rows);
            }
            case "text":
            case "mbox":
                return new SymNode(Unescape(ReadRawGroup()), SymKind.Text, false);
            case "mathrm":
            case "mathit":
            case "mathcal":
            case "mathbf":
            case "mathsf":
                return new SymNode(Unescape(ReadRawGroup()), SymKind.Text, name is "mathit" or "mathcal");
            case "not":
            {
                SkipSpace();
                if (LooksAt("\\in")) { _i += 3; return new SymNode("∉", SymKind.Relation, false); }
                var next = ParseAtom();
                return next is SymNode s ? s with { Text = s.Text + "\u0338" } : next;
            }
            case ",": return new SpaceNode(3.0 / 18);
            case ":": return new SpaceNode(4.0 / 18);
            case ";": return new SpaceNode(5.0 / 18);
            case "!": return new SpaceNode(-3.0 / 18);
            case " ": return new SpaceNode(0.25);
            case "quad": return new SpaceNode(1);
            case "qquad": return new SpaceNode(2);
            case "{": return new SymNode("{", SymKind.Ordinary, false);
            case "}": return new SymNode("}", SymKind.Ordinary, false);
            case "|": return new SymNode("‖", SymKind.Ordinary, false);
            case "\\": return new SpaceNode(0);
        }
        if (Accents.Contains(name)) return new AccentNode(ParseArgument(), name);
        if (Functions.Contains(name)) return new SymNode(name, SymKind.Function, false);
        if (Large.TryGetValue(name, out var big)) return new SymNode(big, SymKind.Large, false);
        if (Binaries.TryGetValue(name, out var bin)) return new SymNode(bin, SymKind.Binary, false);
        if (Relations.TryGetValue(name, out var rel)) return new SymNode(rel, SymKind.Relation, false);
        if (Delimiters.TryGetValue(name, out var del)) return new SymNode(del, SymKind.Ordinary, false);
        if (Symbols.TryGetValue(name, out var sym))
            return new SymNode(sym, SymKind.Identifier, sym.Length == 1 && char.IsLower(sym[0]) && sym[0] is >= 'α' and <= 'ω');
        // An unknown command shows its own name, upright.
        return new SymNode(name, SymKind.Text, false);
    }

    private static string Unescape(string raw)
    {
        var sb = new StringBuilder(raw.Length);
        for (int i = 0; i < raw.Length; i++)
        {
            if (raw[i] == '\\' && i + 1 < raw.Length && !char.IsLetter(raw[i + 1])) { sb.Append(raw[++i]); continue; }
            if (raw[i] is '{' or '}') continue;
            sb.Append(raw[i]);
        }
        return sb.ToString();
    }
}
