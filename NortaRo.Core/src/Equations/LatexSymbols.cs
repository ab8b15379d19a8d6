/*
 * Holds the lookup data a LaTeX reader needs, and turns plain letters into styled Unicode. Build
 * runs once, through the Commands initialiser, and fills one table from compact spec strings using
 * two local helpers. Each entry pairs a command name with its glyph, its MathOperatorKind and its
 * spoken words. Functions and FunctionSpeech cover upright function names, TakesLimits names the
 * large operators that set limits under and over, and SpeechOfChar voices single characters.
 * ToStyled maps ASCII letters and digits to mathematical alphanumeric code points, and Letter and
 * the Hole helpers fill the gaps in that alphabet with letterlike-block characters.
 */
namespace NortaRo.Core.Equations;

/// <summary>
/// One LaTeX command: the character it produces, its math class and what a speech engine
/// should say.
/// </summary>
internal sealed record LatexSymbol(string Text, MathOperatorKind Kind, string Speech, bool IsLetter = false);

/// <summary>
/// The LaTeX command table. Kept out of the grammar so adding a symbol is one line.
/// </summary>
internal static class LatexSymbols
{
    /// <summary>
    /// Short aliases for the operator kinds, used as the first argument of each Sym call in Build.
    /// </summary>
    private const MathOperatorKind O = MathOperatorKind.Ordinary, B = MathOperatorKind.Binary,
        R = MathOperatorKind.Relation, L = MathOperatorKind.Large, P = MathOperatorKind.Punctuation,
        Op = MathOperatorKind.Open, Cl = MathOperatorKind.Close;

    /// <summary>True for the commands that set under-over limits in displayed maths.</summary>
    public static bool TakesLimits(string command) => command is
        "sum" or "prod" or "coprod" or "bigcup" or "bigcap" or "bigvee" or "bigoplus" or "bigwedge"
        or "bigotimes";

    /// <summary>LaTeX commands and their symbols.</summary>
    public static readonly System.Collections.Generic.IReadOnlyDictionary<string, LatexSymbol> Commands =
        Build();

    // Functions typeset upright; the flag records whether they take limits in displayed maths.
    public static readonly System.Collections.Generic.IReadOnlyDictionary<string, bool> Functions =
        new System.Collections.Generic.Dictionary<string, bool>
        {
            ["sin"] = false, ["cos"] = false, ["tan"] = false, ["cot"] = false, ["sec"] = false, ["csc"] = false,
            ["arcsin"] = false, ["arccos"] = false, ["arctan"] = false,
            ["sinh"] = false, ["cosh"] = false, ["tanh"] = false, ["coth"] = false,
            ["log"] = false, ["ln"] = false, ["lg"] = false, ["exp"] = false, ["deg"] = false, ["dim"] = false,
            ["ker"] = false, ["arg"] = false, ["hom"] = false,
            ["det"] = true, ["gcd"] = true, ["Pr"] = true, ["lim"] = true, ["limsup"] = true,
            ["liminf"] = true, ["max"] = true, ["min"] = true, ["sup"] = true, ["inf"] = true,
        };

    /// <summary>
    /// Spoken forms for the functions. coth, log, lg and hom are listed in Functions but have no
    /// entry here, so a lookup for them finds nothing.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyDictionary<string, string> FunctionSpeech =
        new System.Collections.Generic.Dictionary<string, string>
        {
            ["sin"] = "sine", ["cos"] = "cosine", ["tan"] = "tangent", ["cot"] = "cotangent",
            ["sec"] = "secant", ["csc"] = "cosecant",
            ["arcsin"] = "arc sine", ["arccos"] = "arc cosine", ["arctan"] = "arc tangent",
            ["sinh"] = "hyperbolic sine", ["cosh"] = "hyperbolic cosine", ["tanh"] = "hyperbolic tangent",
            ["ln"] = "natural log", ["det"] = "determinant", ["gcd"] = "greatest common divisor",
            ["lim"] = "limit", ["limsup"] = "limit superior", ["liminf"] = "limit inferior",
            ["max"] = "maximum", ["min"] = "minimum", ["sup"] = "supremum", ["inf"] = "infimum",
            ["dim"] = "dimension", ["ker"] = "kernel", ["deg"] = "degree", ["exp"] = "exponential",
            ["arg"] = "argument", ["Pr"] = "probability",
        };

    /// <summary>
    /// Each call below adds one group of commands, and every entry in a group shares one
    /// MathOperatorKind. The filled Dictionary is then exposed only through the IReadOnlyDictionary
    /// field Commands.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, LatexSymbol> Build()
    {
        // Ordinal keys keep case apart, so "rightarrow" (→) and "Rightarrow" (⇒) are separate
        // entries, as are "delta" and "Delta".
        var t = new System.Collections.Generic.Dictionary<string, LatexSymbol>(System.StringComparer.Ordinal);
        // Reads space-separated name:glyph pairs. Every Greek entry is Ordinary, flagged as a
        // letter, and spoken through SpeechOfGreek.
        void Letters(string spec)
        {
            foreach (string entry in spec.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Split(':');
                // The indexer is used instead of Add, so a name given twice keeps its last
                // definition rather than throwing.
                t[p[0]] = new LatexSymbol(p[1], MathOperatorKind.Ordinary, SpeechOfGreek(p[0]), IsLetter: true);
            }
        }
        // Reads semicolon-separated name|glyph|speech triples, all given the kind passed in.
        // TrimEntries drops any whitespace around an entry, and empty entries are skipped.
        void Sym(MathOperatorKind kind, string spec)
        {
            foreach (string entry in spec.Split(';', System.StringSplitOptions.TrimEntries | System.StringSplitOptions.RemoveEmptyEntries))
            {
                // For example, "pm|±|plus or minus" splits into the key pm, the glyph ± and the
                // spoken text "plus or minus".
                string[] p = entry.Split('|');
                // The indexer overwrites, so a later Sym call redefines any name already added.
                t[p[0]] = new LatexSymbol(p[1], kind, p[2]);
            }
        }

        Letters("alpha:α beta:β gamma:γ delta:δ epsilon:ϵ varepsilon:ε zeta:ζ eta:η theta:θ vartheta:ϑ iota:ι kappa:κ "
              + "lambda:λ mu:μ nu:ν xi:ξ omicron:ο pi:π varpi:ϖ rho:ρ varrho:ϱ sigma:σ varsigma:ς tau:τ upsilon:υ "
              + "phi:ϕ varphi:φ chi:χ psi:ψ omega:ω Gamma:Γ Delta:Δ Theta:Θ Lambda:Λ Xi:Ξ Pi:Π Sigma:Σ Upsilon:Υ "
              + "Phi:Φ Psi:Ψ Omega:Ω");

        Sym(B, "pm|±|plus or minus;mp|∓|minus or plus;times|×|times;div|÷|divided by;cdot|⋅|dot;ast|∗|asterisk;"
             + "star|⋆|star;circ|∘|composed with;bullet|∙|bullet;oplus|⊕|circled plus;otimes|⊗|circled times;"
             + "cup|∪|union;cap|∩|intersection;setminus|∖|minus;wedge|∧|and;land|∧|and;vee|∨|or;lor|∨|or");

        Sym(R, "le|≤|less than or equal to;leq|≤|less than or equal to;ge|≥|greater than or equal to;"
             + "geq|≥|greater than or equal to;ne|≠|not equal to;neq|≠|not equal to;approx|≈|approximately equal to;"
             + "equiv|≡|is equivalent to;sim|∼|is similar to;simeq|≃|is asymptotically equal to;cong|≅|is congruent to;"
             + "propto|∝|is proportional to;in|∈|is an element of;notin|∉|is not an element of;ni|∋|contains;"
             + "subset|⊂|is a subset of;subseteq|⊆|is a subset of or equal to;supset|⊃|is a superset of;"
             + "supseteq|⊇|is a superset of or equal to;ll|≪|is much less than;gg|≫|is much greater than;"
             + "perp|⊥|is perpendicular to;parallel|∥|is parallel to;mid|∣|divides;to|→|goes to;rightarrow|→|right arrow;"
             + "leftarrow|←|left arrow;leftrightarrow|↔|left right arrow;Rightarrow|⇒|implies;Leftarrow|⇐|is implied by;"
             + "Leftrightarrow|⇔|if and only if;iff|⟺|if and only if;implies|⟹|implies;mapsto|↦|maps to;"
             + "uparrow|↑|up arrow;downarrow|↓|down arrow;lt|<|less than;gt|>|greater than");

        Sym(O, "infty|∞|infinity;partial|∂|partial;nabla|∇|nabla;forall|∀|for all;exists|∃|there exists;"
             + "nexists|∄|there does not exist;neg|¬|not;lnot|¬|not;emptyset|∅|the empty set;varnothing|∅|the empty set;"
             + "angle|∠|angle;hbar|ℏ|h bar;ell|ℓ|script l;Re|ℜ|real part;Im|ℑ|imaginary part;aleph|ℵ|aleph;"
             + "prime|′|prime;degree|°|degrees;therefore|∴|therefore;because|∵|because;cdots|⋯|dot dot dot;"
             + "ldots|…|dot dot dot;dots|…|dot dot dot;vdots|⋮|vertical dots;ddots|⋱|diagonal dots;triangle|△|triangle;"
             + "top|⊤|top;bot|⊥|bottom");

        // Large operators. int, iint, iiint and oint are not in TakesLimits, so integrals keep
        // their scripts at the side while sum and prod take under-over limits.
        Sym(L, "sum|∑|sum;prod|∏|product;coprod|∐|coproduct;int|∫|integral;iint|∬|double integral;"
             + "iiint|∭|triple integral;oint|∮|contour integral;bigcup|⋃|union;bigcap|⋂|intersection;"
             + "bigoplus|⨁|direct sum;bigotimes|⨂|tensor product;bigvee|⋁|or;bigwedge|⋀|and");

        // The Open and Close kinds make MathMlWriter.Operator write these as non-stretchy mo
        // elements.
        Sym(Op, "lbrace|{|open brace;langle|⟨|left angle bracket;lfloor|⌊|left floor;lceil|⌈|left ceiling;"
             + "lbrack|[|open bracket");
        Sym(Cl, "rbrace|}|close brace;rangle|⟩|right angle bracket;rfloor|⌋|right floor;rceil|⌉|right ceiling;"
             + "rbrack|]|close bracket");
        return t;
    }

    /// <summary>
    /// Variant letters speak their base name, so varphi and phi both say "phi". Every other name,
    /// capitals included, is spoken exactly as written, e.g. "Gamma".
    /// </summary>
    private static string SpeechOfGreek(string name) => name switch
    {
        "varepsilon" => "epsilon", "vartheta" => "theta", "varpi" => "pi", "varrho" => "rho", "varsigma" => "sigma",
        "varphi" => "phi", // lambda, kappa and the rest say their own name
        _ => name,
    };

    /// <summary>
    /// Words for single ASCII characters. A character not listed is spoken as itself, so 'x' gives
    /// "x" while '.' gives "point".
    /// </summary>
    public static string SpeechOfChar(char c) => c switch
    {
        '+' => "plus", '-' => "minus", '=' => "equals", '<' => "less than", '>' => "greater than", '*' => "times",
        '/' => "slash", '!' => "factorial", ',' => "comma", ';' => "semicolon", ':' => "colon", '.' => "point",
        '|' => "bar", '\'' => "prime", '(' => "open parenthesis", ')' => "close parenthesis", '[' => "open bracket",
        ']' => "close bracket", '?' => "question mark",
        _ => c.ToString(),
    };

    /// <summary>
    /// Replaces the mathematical alphabet with its real Unicode bold, blackboard or
    /// calligraphic glyphs, so a style change survives plain-text extraction.
    /// </summary>
    public static string ToStyled(string text, MathFont font)
    {
        // Roman and italic runs come back unchanged.
        if (font is MathFont.Roman or MathFont.Italic)
            return text;
        var b = new System.Text.StringBuilder();
        // Enumerating runes keeps a surrogate pair together, so a character outside the ASCII
        // ranges below passes through whole via r.ToString().
        foreach (System.Text.Rune r in text.EnumerateRunes())
        {
            int cp = r.Value;
            // Letters are mapped for every font that reaches here, but digits only for Bold and
            // Blackboard, so a Calligraphic digit is left unchanged. For example, a Bold '3'
            // becomes code point 0x1D7CE + 3, and a Blackboard 'C' becomes Letter(Blackboard, 2,
            // upper: true).
            b.Append((cp, font) switch
            {
                ( >= 'A' and <= 'Z', _) => Letter(font, cp - 'A', upper: true),
                ( >= 'a' and <= 'z', _) => Letter(font, cp - 'a', upper: false),
                ( >= '0' and <= '9', MathFont.Bold) => char.ConvertFromUtf32(0x1D7CE + (cp - '0')),
                ( >= '0' and <= '9', MathFont.Blackboard) => char.ConvertFromUtf32(0x1D7D8 + (cp - '0')),
                _ => r.ToString(),
            });
        }
        // The styled letters lie above U+FFFF, so each one adds two UTF-16 chars and the result is
        // longer than the input.
        return b.ToString();
    }

    // Some blackboard and script letters predate the mathematical alphabet and live in the
    // letterlike symbols block instead.
    private static string Letter(MathFont font, int index, bool upper) => font switch
    {
        MathFont.Blackboard => BlackboardHoles(index, upper)
            ?? char.ConvertFromUtf32((upper ? 0x1D538 : 0x1D552) + index),
        MathFont.Calligraphic => ScriptHoles(index, upper)
            ?? char.ConvertFromUtf32((upper ? 0x1D49C : 0x1D4B6) + index),
        _ => char.ConvertFromUtf32((upper ? 0x1D400 : 0x1D41A) + index),
    };

    /// <summary>
    /// Only capital blackboard letters have holes here; lowercase ones always come from the
    /// computed code point.
    /// </summary>
    private static string? BlackboardHoles(int i, bool upper) => upper
        ? Hole(i, 'A', "Cℂ", "Hℍ", "Nℕ", "Pℙ", "Qℚ", "Rℝ", "Zℤ")
        : null;

    /// <summary>
    /// Script holes exist in both cases. For example, lowercase g has index 6 and becomes ℊ instead
    /// of the computed code point.
    /// </summary>
    private static string? ScriptHoles(int i, bool upper) => upper
        ? Hole(i, 'A', "Bℬ", "Eℰ", "Fℱ", "Hℋ", "Iℐ", "Lℒ", "Mℳ", "Rℛ")
        : Hole(i, 'a', "eℯ", "gℊ", "oℴ");

    /// <summary>
    /// Each hole string pairs an ASCII letter with its replacement. The letter's offset from first
    /// is compared with the index, so "Cℂ" matches i = 2 and returns ℂ. Null tells Letter to fall
    /// back to the base code point plus the index.
    /// </summary>
    private static string? Hole(int i, char first, params string[] holes)
    {
        foreach (string h in holes)
            if (h[0] - first == i)
                return h[1].ToString();
        return null;
    }
}
