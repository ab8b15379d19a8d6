using System.Globalization;
using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Charts;

/// <summary>Display formatting for chart values — static text, never evaluated.</summary>
public sealed record ChartValueFormat(int? Decimals = null, bool Thousands = false, string? Prefix = null, string? Suffix = null)
{
    public bool IsGeneral => Decimals is null && !Thousands && string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Suffix);

    /// <summary>Decimals (clamped 0-4; null keeps ChartFormat.Number), thousands separators,
    /// and an optional prefix/suffix.</summary>
    public string Format(double v)
    {
        if (IsGeneral) return ChartFormat.Number(v);
        var decimals = Decimals is { } d ? Math.Clamp(d, 0, 4) : -1;
        var magnitude = Math.Abs(v);
        // Rounds the magnitude half away from zero, e.g. 2.345 with 2 decimals gives 2.35 (subject
        // to binary representation).
        var core = decimals < 0 ? ChartFormat.Number(magnitude)
            : (Math.Floor(magnitude * Math.Pow(10, decimals) + 0.5) / Math.Pow(10, decimals)).ToString("F" + decimals, CultureInfo.InvariantCulture);
        // The sign is added only when a nonzero digit survives, so -0.001 with 2 decimals shows
        // "0.00", not "-0.00".
        var negative = v < 0 && core.Any(c => c is >= '1' and <= '9');
        if (Thousands)
        {
            var dot = core.IndexOf('.');
            var head = dot < 0 ? core : core[..dot];
            // Inserts commas every three digits from the right of the integer part, e.g.
            // "1234567.5" becomes "1,234,567.5".
            for (var k = head.Length - 3; k > 0; k -= 3) head = head[..k] + "," + head[k..];
            core = dot < 0 ? head : head + core[dot..];
        }
        // Sign goes before the prefix, e.g. "-$1,200".
        return (negative ? "-" : "") + Prefix + core + Suffix;
    }
}

/// <summary>Shared chart text helpers: type names, scatter x values and number text.</summary>
public static class ChartFormat
{
    private const string ScatterPattern = @"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$";

    public static string TypeName(ChartType type) => type switch
    {
        ChartType.StackedColumn => "Stacked column",
        ChartType.StackedBar => "Stacked bar",
        _ => type.ToString(),
    };

    /// <summary>The numeric category value when the whole string parses as one, otherwise the
    /// 1-based category position.</summary>
    public static double ScatterX(string? category, int index)
    {
        // The regex pins the accepted text to a plain invariant number; without it TryParse would
        // still accept forms such as "Infinity" or "NaN".
        if (category is null || !Regex.IsMatch(category, ScatterPattern)
            || !double.TryParse(category, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !double.IsFinite(x))
            return index + 1;
        return x;
    }

    /// <summary>Axis/legend/tooltip number text: round to two fractional digits, minimal form,
    /// invariant separator. Negative-zero rounding ("-0.004") renders "0".</summary>
    public static string Number(double v)
    {
        var r = Math.Round(v, 2, MidpointRounding.AwayFromZero);
        // Adding 0 to -0 gives +0 here, so the "0.##" format never prints "-0".
        if (r == 0) r = 0;
        return r.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
