using System.Globalization;

namespace NortaRo.Core.Responsive;

/// <summary>The convenience ratios for a given column count — one source for the dialog and the Start
/// Anywhere blocks, which otherwise need matching name→weights maps somewhere. "Custom" is whatever the
/// detector cannot name.</summary>
public static class ColumnRatios
{
    public const string Equal = "equal";

    public static IReadOnlyList<string> ForCount(int columns) => columns switch
    {
        2 => new[] { Equal, "1:2", "2:1", "1:3", "3:1" },
        3 => new[] { Equal, "1:2:1", "2:1:1", "1:1:2" },
        _ => new[] { Equal }
    };

    /// <summary>Any N:N:… weights, any length — custom ratios are not limited to the few named ones.
    /// Null when the string is not N positive weights for this count.</summary>
    public static int[]? Weights(string id, int columns)
    {
        // Equal weights go through the same integerizing, so 5 equal columns compare as 3,3,2,2,2
        // rather than as one even value.
        if (id == Equal) return StructureMath.ToUnits(Enumerable.Repeat(1.0, columns).ToArray());
        var parts = id.Split(':');
        // Every part must parse with the invariant culture and be above zero; a wrong count or any
        // bad part returns null rather than a partial ratio.
        if (parts.Length != columns || !parts.All(p => double.TryParse(p, CultureInfo.InvariantCulture, out double v) && v > 0)) return null;
        return StructureMath.ToUnits(parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray());
    }

    /// <summary>The named ratio whose 12ths these weights ARE, for highlighting the current choice — "custom"
    /// when none fits.</summary>
    public static string Detect(IReadOnlyList<double> weights)
    {
        // With fewer than two columns every ratio is the same, so Equal is reported.
        if (weights.Count < 2) return Equal;
        int[] cur;
        // Comparison is by whole 12ths, so weights like 1:2.1 still match the named 1:2.
        try { cur = StructureMath.ToUnits(weights); } catch (ArgumentException) { return "custom"; }   // > 12 columns fit no named ratio
        foreach (var id in ForCount(weights.Count))
        {
            var c = Weights(id, weights.Count);
            if (c != null && c.SequenceEqual(cur)) return id;
        }
        return "custom";
    }

    /// <summary>A human label — specs carry machine ids ("2:1") that name nothing to an author.</summary>
    public static string Label(string id) => id == Equal ? "Equal" : id.Replace(":", " : ");
}
