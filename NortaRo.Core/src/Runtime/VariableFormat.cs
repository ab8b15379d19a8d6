using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// The pure formatter. "3300%", "€ 12.50", "9.07"; numbers are stored unrounded, exactly as computed, and the
/// course rounds when it displays. "Rounded" means rounded half away from zero.
/// Locale data is built in, including each language's own month names; no .NET culture and no ICU library, so
/// a build can never change what the course prints.
/// </summary>
public static partial class VariableFormat
{
    /// <summary>
    /// A non-breaking space keeps grouped digits on one line.
    /// </summary>
    private const string Nbsp = "\u00A0";

    // "n0" .. "n9" grouped digits, "f0" .. "f9" ungrouped digits, "p0" .. "p9" percent,
    // "c", "c0" .. "c9", "c2USD" .. currency, "d" and "D" dates.
    [GeneratedRegex(@"^(?:(n|f|p)(\d)?|c(\d)?([A-Z]{3})?|d|D)$", RegexOptions.CultureInvariant)]
    private static partial Regex FormatRegex();

    [GeneratedRegex(@"^([0-9]{4})-([0-9]{2})-([0-9]{2})(?:[T ].*)?$", RegexOptions.CultureInvariant)]
    private static partial Regex IsoDateRegex();

    /// <summary>True for a number/amount format or one of count / lines for a list; nothing else.</summary>
    public static bool IsValid(string? format) => format != null && (FormatRegex().IsMatch(format) || IsListFormat(format));

    /// <summary>True for the list-only formats that need no number or date reading.</summary>
    public static bool IsListFormat(string? format) => format is "count" or "lines";

    /// <summary>A language's formatting and spelling, from its code (hyphen and underscore both honoured); the
    /// unknown stay English with invariant separators. Language-country falls back to the language alone.</summary>
    public static Culture For(string? language)
    {
        // A null language is treated as empty, and an empty code falls through to English.
        var code = (language ?? string.Empty).Trim().Replace('_', '-');
        if (Cultures.TryGetValue(code, out var found))
        {
            return found;
        }

        var split = code.IndexOf('-');
        // split > 0 skips a code that starts with a hyphen, so it does not look up an empty
        // language.
        if (split > 0 && Cultures.TryGetValue(code[..split], out found))
        {
            return found;
        }

        return Cultures["en"];
    }

    /// <summary>Splits "Name:format" into "Name" and its format; a reference with no format is just the name.</summary>
    public static (string Name, string? Format) Split(string reference)
    {
        var colon = reference.IndexOf(':');
        // Only the first colon splits, so everything after it, colons included, is the format.
        return colon < 0 ? (reference, null) : (reference[..colon], reference[(colon + 1)..]);
    }

    public static string Format(VarValue value, string? format, string? language)
    {
        // Any format that cannot be applied returns this stored text. A bad format never throws
        // and never prints empty.
        var stored = value.ToString();
        if (string.IsNullOrEmpty(format))
        {
            return stored;
        }

        if (value.Type == VariableType.List)
        {
            var items = value.ListValue;
            return format switch
            {
                "count" => items.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "lines" => string.Join("\n", items),
                // A number or amount format formats each item exactly as a number variable with it would (so
                // $m:n2 is every amount at two decimals); anything that reads no number passes through.
                _ => string.Join(", ", items.Select(i => Format(VarValue.FromText(i), format, language))),
            };
        }

        var spec = FormatRegex().Match(format);
        if (!spec.Success)
        {
            return stored;
        }

        var c = For(language);
        if (format is "d" or "D")
        {
            if (ToDate(value) is not { } day)
            {
                return stored;
            }

            return FormatDate(day, format == "D" ? c.LongDate : c.ShortDate, c);
        }

        if (ToNumber(value) is not { } number)
        {
            return stored;
        }

        if (spec.Groups[1].Success)
        {
            var kind = spec.Groups[1].Value;
            // The optional single digit 0..9 is converted to a count; with no digit there are no
            // decimals.
            var decimals = spec.Groups[2].Success ? spec.Groups[2].Value[0] - '0' : 0;
            var plain = Digits(number, decimals, kind != "f", c, out var negative);
            if (kind == "p")
            {
                // The minus sign is added outside the pattern, so -0.5 with "p0" prints -1% in
                // English and never 1-%.
                plain = c.PercentPattern.Replace("n", plain, StringComparison.Ordinal);
            }

            return (negative ? "-" : "") + plain;
        }

        // "c", "c0" .. "c9", each with an optional three-letter code: the code's known symbol, else the code
        // itself; with no code the language's own currency. Two decimals unless a digit says otherwise.
        var code = spec.Groups[4].Success ? spec.Groups[4].Value : null;
        // Codes are upper case by the format pattern, so an ordinal lookup is enough. An unknown
        // code is printed as the code itself.
        var symbol = code == null ? c.Currency : CurrencySymbols.TryGetValue(code, out var known) ? known : code;
        // Amounts default to two decimals when no digit is given.
        var amountDigits = spec.Groups[3].Success ? spec.Groups[3].Value[0] - '0' : 2;
        var cash = Digits(number, amountDigits, true, c, out var loss);
        // The amount is put into the pattern before the symbol. The digits and separators hold no
        // "$", so the second replace only touches the pattern's own placeholder.
        return (loss ? "-" : "") + c.CurrencyPattern.Replace("n", cash, StringComparison.Ordinal).Replace("$", symbol, StringComparison.Ordinal);
    }

    /// <summary>Taken as a number: a number as is, text when it reads as one, nothing otherwise (or when it is
    /// not a finite number).</summary>
    public static double? ToNumber(VarValue v)
    {
        if (v.Type == VariableType.Number)
        {
            // NaN and infinities read as no number, so they reach the stored-text fallback.
            return double.IsFinite(v.NumberValue) ? v.NumberValue : null;
        }

        if (v.Type == VariableType.Text && !string.IsNullOrEmpty(v.TextValue)
            && double.TryParse(v.TextValue.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
        {
            return double.IsFinite(n) ? n : null;
        }

        return null;
    }

    /// <summary>Taken as a date: a number as days since 1 January 1970 (fractions drop), text as year-month-day
    /// (a time after it is ignored), whatever else reads none.</summary>
    public static DateOnly? ToDate(VarValue v)
    {
        if (v.Type == VariableType.Number)
        {
            // Floor drops the fraction toward earlier days, so -0.5 is 31 December 1969.
            var whole = double.IsFinite(v.NumberValue) ? Math.Floor(v.NumberValue) : double.NaN;
            // The bounds keep AddDays inside DateOnly's range: 1 January 1970 is day 719162 after
            // 1 January 0001, and 31 December 9999 is day 2932896 after 1970. Anything outside
            // them reads as no date instead of throwing.
            return double.IsFinite(whole) && whole >= -719162 && whole <= 2932896
                ? new DateOnly(1970, 1, 1).AddDays((int)whole)
                : null;
        }

        if (v.Type == VariableType.Text && v.TextValue != null
            && IsoDateRegex().Match(v.TextValue.Trim()) is { Success: true } date)
        {
            var y = int.Parse(date.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            var m = int.Parse(date.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            var d = int.Parse(date.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture);
            // The day is checked against the real month length, so 2023-02-30 reads as no date.
            return y is >= 1 and <= 9999 && m is >= 1 and <= 12 && d >= 1 && d <= DateTime.DaysInMonth(y, m)
                ? new DateOnly(y, m, d)
                : null;
        }

        return null;
    }

    // The number, that many digits after the separator, group separated every three when asked; whole when there
    // are none. Rounding is half away from zero on the exact decimal value.
    private static string Digits(double x, int decimals, bool group, Culture c, out bool negative)
    {
        var abs = Math.Abs(x);
        // Values this large are printed in round-trip form, unrounded and ungrouped, and never go
        // through RoundHalfUp.
        if (abs >= 1e21)
        {
            negative = x < 0; // The round-trip text ("R"), neither rounded nor grouped.
            return abs.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        var rounded = RoundHalfUp(abs, decimals);
        // The sign is kept only when a nonzero digit survives rounding. So -0.004 with "n2" prints
        // 0.00, not -0.00.
        negative = x < 0 && rounded.Any(ch => ch is > '0' and <= '9');
        var cut = rounded.IndexOf('.');
        var whole = cut < 0 ? rounded : rounded[..cut];
        var fraction = cut < 0 ? string.Empty : rounded[(cut + 1)..];

        if (group && whole.Length > 3)
        {
            var builder = new System.Text.StringBuilder();
            for (var i = 0; i < whole.Length; i++)
            {
                // A separator goes before each digit that has a multiple of three digits left
                // after it. For example, 1234567 becomes 1,234,567.
                if (i > 0 && (whole.Length - i) % 3 == 0)
                {
                    builder.Append(c.Group);
                }

                builder.Append(whole[i]);
            }

            whole = builder.ToString();
        }

        return fraction.Length == 0 ? whole : whole + c.Decimal + fraction;
    }

    // Exact decimal rounding half away from zero, read from the fixed-point text written 25 digits beyond the
    // requested point; values of 1e21 or more never reach it.
    private static string RoundHalfUp(double abs, int decimals)
    {
        // Fixed-point text gives the double's own decimal expansion, so rounding works on the
        // value actually stored. For example, 1.005 is stored just below 1.005, so "n2" prints
        // 1.00 and not 1.01.
        var exact = abs.ToString("F" + (decimals + 25).ToString(System.Globalization.CultureInfo.InvariantCulture),
            System.Globalization.CultureInfo.InvariantCulture);
        var point = exact.IndexOf('.');
        // This holds the whole digits plus exactly the requested decimals, with no point. The
        // digit just after them decides the rounding.
        var digits = (exact[..point] + exact.Substring(point + 1, decimals)).ToCharArray();
        // A dropped digit of 5 or more rounds up, carrying through trailing nines. Only the first
        // dropped digit is read.
        if (exact[point + 1 + decimals] >= '5')
        {
            int i;
            for (i = digits.Length - 1; i >= 0; i--)
            {
                if (digits[i] == '9')
                {
                    digits[i] = '0';
                    continue;
                }

                digits[i] += (char)1;
                break;
            }

            // Every digit was a nine, so the carry adds a new leading one. For example, 9.996 at
            // two decimals becomes "999", then "000", then "1000", which prints as 10.00.
            if (i < 0)
            {
                digits = ['1', .. digits];
            }
        }

        var rounded = new string(digits);
        var whole = rounded.Length - decimals;
        // The point is put back "decimals" places from the right, after any carry has lengthened
        // the string.
        return decimals == 0 ? rounded : rounded[..whole] + "." + rounded[whole..];
    }

    // The day written in the language's names and order; quoted text and any other letter group are copied as
    // they stand.
    private static string FormatDate(DateOnly date, string pattern, Culture c)
    {
        var output = new System.Text.StringBuilder();
        var i = 0;
        while (i < pattern.Length)
        {
            var ch = pattern[i];
            if (ch == '\'')
            {
                // An unclosed quote copies the rest of the pattern as literal text.
                var close = pattern.IndexOf('\'', i + 1);
                if (close < 0)
                {
                    close = pattern.Length;
                }

                output.Append(pattern, i + 1, close - i - 1);
                i = close + 1;
                continue;
            }

            int run = 1;
            while (i + run < pattern.Length && pattern[i + run] == ch)
            {
                run++;
            }

            switch (ch)
            {
                case 'M':
                    // "MMM" or longer gives the month name, "MM" a two-digit month, and "M" the
                    // bare number. English names are used when the culture has none.
                    output.Append(run >= 3 ? (c.Months ?? En)[date.Month - 1] : run == 2 ? date.Month.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) : date.Month.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case 'd':
                    output.Append(run >= 2 ? date.Day.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) : date.Day.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case 'y':
                    // A run of y of any length prints a four-digit year.
                    output.Append(date.Year.ToString("D4", System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    // Letters and signs with no meaning here are copied once for each time they
                    // repeat.
                    output.Append(ch, run);
                    break;
            }

            i += run;
        }

        return output.ToString();
    }

    // Month names, January first.
    private static readonly string[] En = ["January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"];
    private static readonly string[] De = ["Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember"];
    private static readonly string[] Fr = ["janvier", "février", "mars", "avril", "mai", "juin", "juillet", "août", "septembre", "octobre", "novembre", "décembre"];
    private static readonly string[] Es = ["enero", "febrero", "marzo", "abril", "mayo", "junio", "julio", "agosto", "septiembre", "octubre", "noviembre", "diciembre"];
    private static readonly string[] It = ["gennaio", "febbraio", "marzo", "aprile", "maggio", "giugno", "luglio", "agosto", "settembre", "ottobre", "novembre", "dicembre"];
    private static readonly string[] Nl = ["januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december"];
    private static readonly string[] Pt = ["janeiro", "fevereiro", "março", "abril", "maio", "junho", "julho", "agosto", "setembro", "outubro", "novembro", "dezembro"];
    private static readonly string[] Sv = ["januari", "februari", "mars", "april", "maj", "juni", "juli", "augusti", "september", "oktober", "november", "december"];

    // How each language writes a number, an amount and a date, keyed by language code (case ignored). Never the
    // runtime's culture, so a build can never change what is printed.
    public static readonly IReadOnlyDictionary<string, Culture> Cultures = new Dictionary<string, Culture>(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = new(".", ",", "$", "$n", "n%", "M/d/yyyy", "MMMM d, yyyy", En),
        ["en-GB"] = new(".", ",", "£", "$n", "n%", "dd/MM/yyyy", "d MMMM yyyy", En),
        ["en-AU"] = new(".", ",", "$", "$n", "n%", "d/MM/yyyy", "d MMMM yyyy", En),
        ["en-IN"] = new(".", ",", "₹", "$n", "n%", "dd/MM/yyyy", "d MMMM yyyy", En),
        ["de"] = new(",", ".", "€", "n $", "n %", "dd.MM.yyyy", "d. MMMM yyyy", De),
        ["de-CH"] = new(".", "’", "CHF", "$ n", "n%", "dd.MM.yyyy", "d. MMMM yyyy", De),
        ["fr"] = new(",", Nbsp, "€", "n $", "n %", "dd/MM/yyyy", "d MMMM yyyy", Fr),
        ["fr-CA"] = new(",", Nbsp, "$", "n $", "n %", "yyyy-MM-dd", "d MMMM yyyy", Fr),
        ["es"] = new(",", ".", "€", "n $", "n %", "dd/MM/yyyy", "d 'de' MMMM 'de' yyyy", Es),
        ["es-MX"] = new(".", ",", "$", "$n", "n %", "dd/MM/yyyy", "d 'de' MMMM 'de' yyyy", Es),
        ["it"] = new(",", ".", "€", "n $", "n%", "dd/MM/yyyy", "d MMMM yyyy", It),
        ["nl"] = new(",", ".", "€", "$ n", "n%", "dd-MM-yyyy", "d MMMM yyyy", Nl),
        ["pt"] = new(",", ".", "R$", "$ n", "n%", "dd/MM/yyyy", "d 'de' MMMM 'de' yyyy", Pt),
        ["pt-PT"] = new(",", Nbsp, "€", "n $", "n%", "dd/MM/yyyy", "d 'de' MMMM 'de' yyyy", Pt),
        ["sv"] = new(",", Nbsp, "kr", "n $", "n %", "yyyy-MM-dd", "d MMMM yyyy", Sv),
        ["ja"] = new(".", ",", "¥", "$n", "n%", "yyyy/MM/dd", "yyyy年M月d日", null),
        ["zh"] = new(".", ",", "¥", "$n", "n%", "yyyy/M/d", "yyyy年M月d日", null),
    };

    /// <summary>
    /// Keys must be upper-case three-letter codes, since only those reach this lookup.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> CurrencySymbols = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["USD"] = "$", ["EUR"] = "€", ["GBP"] = "£", ["JPY"] = "¥", ["CNY"] = "¥", ["INR"] = "₹",
        ["BRL"] = "R$", ["CHF"] = "CHF", ["CAD"] = "$", ["AUD"] = "$", ["MXN"] = "$", ["SEK"] = "kr",
        ["NOK"] = "kr", ["DKK"] = "kr", ["PLN"] = "zł", ["KRW"] = "₩",
    };

    /// <summary>A language's own number, amount, date and month-name pieces. A culture with no month names
    /// (ja, zh) has Months null, and a pattern that asks for a month name then uses English.</summary>
    public sealed record Culture(string Decimal, string Group, string Currency, string CurrencyPattern,
        string PercentPattern, string ShortDate, string LongDate, string[]? Months);
}
