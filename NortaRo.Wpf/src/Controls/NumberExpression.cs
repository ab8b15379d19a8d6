using System.Globalization;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Number entry with the same surface as the command bar: arithmetic
/// (<c>100+50*2</c>), unit suffixes (<c>px pt s ms % deg °</c>, mixed freely,
/// <c>2s + 500ms</c>), and size keywords (<c>auto fill hug</c>).
///
/// <c>DataTable.Compute</c> can do the arithmetic but has no notion of units,
/// hence a small recursive-descent parser. A keyword only matches the whole
/// input, so "autoCta" is neither a keyword nor a number.
/// </summary>
public static class NumberExpression
{
    /// <summary>Size keywords a number field also accepts.</summary>
    public static readonly IReadOnlyList<string> Keywords = ["auto", "fill", "hug"];

    /// <summary>
    /// The value in <paramref name="text"/>'s units (<c>pt</c> converted to
    /// <c>px</c>, <c>ms</c> to <c>s</c>), plus the unit that was named (or <c>null</c>).
    /// The caller knows which unit its property wants, so it decides whether to
    /// convert. A keyword comes back as <c>NaN</c> with the keyword as its unit.
    /// </summary>
    public readonly record struct Result(double Value, string? Unit)
    {
        /// <summary><c>fill</c> and the rest, which are not numbers at all.</summary>
        public bool IsKeyword => Unit is not null && Keywords.Contains(Unit);
    }

    public static Result? Evaluate(string? text)
    {
        // Lower-casing lets "PX" and "Auto" match.
        var input = (text ?? string.Empty).Trim().ToLowerInvariant();
        if (input.Length == 0) return null;

        foreach (var k in Keywords)
            if (input == k) return new Result(double.NaN, k);

        // Accept the current culture's decimal separator unless the text
        // already uses '.'.
        var sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // In a comma culture "1,5" becomes "1.5". Text with any '.' is left alone, so "1.000,5"
        // fails at the comma.
        if (sep != "." && !input.Contains('.'))
            input = input.Replace(sep, ".", StringComparison.Ordinal);

        var p = new Parser(input);
        try
        {
            var v = p.Expr();
            p.SkipWs();
            // Leftover input such as "12abc" leaves End false, and the result is null.
            return p.End && double.IsFinite(v) ? new Result(v, p.Unit) : null;
        }
        catch (FormatException) { return null; }
        catch (DivideByZeroException) { return null; }
    }

    /// <summary>Plain number to <c>double</c>, or null.</summary>
    public static double? TryNumber(string? text) =>
        Evaluate(text) is { IsKeyword: false } r && double.IsFinite(r.Value) ? r.Value : null;

    /// <summary>
    /// Expr handles + and -, Term handles * and /, and Factor handles signs, brackets and numbers.
    /// Unit keeps the last unit read, so "2s + 500ms" is 2.5 with unit "s".
    /// </summary>
    private sealed class Parser(string s)
    {
        private int _i;
        public string? Unit;
        public bool End => _i >= s.Length;

        public void SkipWs() { while (_i < s.Length && char.IsWhiteSpace(s[_i])) _i++; }

        private bool Eat(char c)
        {
            SkipWs();
            if (_i < s.Length && s[_i] == c) { _i++; return true; }
            return false;
        }

        public double Expr()
        {
            var v = Term();
            while (true)
            {
                if (Eat('+')) v += Term();
                else if (Eat('-')) v -= Term();
                else break;
            }
            return v;
        }

        private double Term()
        {
            var v = Factor();
            while (true)
            {
                if (Eat('*')) v *= Factor();
                else if (Eat('/'))
                {
                    var d = Factor();
                    // A zero divisor throws, and Evaluate turns that into null.
                    if (d == 0) throw new DivideByZeroException();
                    v /= d;
                }
                else break;
            }
            return v;
        }

        private double Factor()
        {
            SkipWs();
            // Signs recurse, so "--5" is 5.
            if (Eat('-')) return -Factor();
            if (Eat('+')) return Factor();
            if (Eat('('))
            {
                var e = Expr();
                if (!Eat(')')) throw new FormatException();
                // A unit after brackets applies to the whole group: "(1+2)pt" is 4 px.
                return ReadUnit(e);
            }
            var start = _i;
            while (_i < s.Length && (char.IsDigit(s[_i]) || s[_i] == '.')) _i++;
            if (_i == start) throw new FormatException();
            if (!double.TryParse(s.AsSpan(start, _i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                throw new FormatException();
            return ReadUnit(v);
        }

        // Unit suffixes: px, pt (converted to px), %, degrees, s and ms
        // (converted to s). A suffix followed by a letter is not taken.
        private double ReadUnit(double v)
        {
            SkipWs();
            foreach (var unit in UnitSuffixes)
            {
                if (string.CompareOrdinal(s, _i, unit, 0, unit.Length) != 0) continue;
                // "5sec" isn't read as seconds; the leftover letters then fail the End check.
                if (_i + unit.Length < s.Length && char.IsLetter(s[_i + unit.Length])) continue;
                _i += unit.Length;
                switch (unit)
                {
                    // "°" and "deg" both mean degrees.
                    case "deg": Unit = "°"; break;
                    // 500ms becomes 0.5.
                    case "ms": Unit = "s"; return v / 1000.0;
                    // 96 px per 72 pt: 12pt becomes 16 px.
                    case "pt": Unit = "px"; return v * 96.0 / 72.0;
                    default: Unit = unit; break;
                }
                return v;
            }
            return v;
        }
    }

    private static readonly string[] UnitSuffixes = ["px", "%", "°", "deg", "ms", "s", "pt"];
}
