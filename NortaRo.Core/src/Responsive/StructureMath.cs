namespace NortaRo.Core.Responsive;

/// <summary>The pure arithmetic the column-width conventions need, shared by the dialog and tests. No model,
/// no UI: resize invariants are tested on their own.</summary>
public static class StructureMath
{
    /// <summary>The denominator every integerized width uses.</summary>
    public const int Grid = 12;

    /// <summary>A fraction of the width as whole 12ths, kept between 1 and 11.</summary>
    public static int SnapUnits(double fraction) => Math.Clamp((int)Math.Round(fraction * Grid, MidpointRounding.AwayFromZero), 1, Grid - 1);

    /// <summary>Integerized widths: each column's exact share floored but never below 1, then the units are
    /// reconciled so they SUM to the grid — the leftover goes to the largest remainders, and any overshoot from
    /// flooring to 1 is shaved from the columns that can still give.</summary>
    public static int[] ToUnits(IReadOnlyList<double> weights)
    {
        // Any weight at or below zero counts as 0.0001, so every column still gets at least one
        // unit.
        int n = weights.Count;
        if (n == 0) return Array.Empty<int>();
        if (n > Grid) throw new ArgumentException("At most 12 columns fit the grid.", nameof(weights));
        double sum = weights.Sum(w => Math.Max(w, 0.0001));
        double[] exact = weights.Select(w => Math.Max(w, 0.0001) / sum * Grid).ToArray();
        // Example, weights 1,1,1,1,1: exact is 2.4 each, floors give 2 each (10), and the two
        // leftover units go to the first two largest remainders, giving 3,3,2,2,2.
        int[] units = exact.Select(e => Math.Max(1, (int)Math.Floor(e))).ToArray();
        while (units.Sum() < Grid)   // floors undershoot: the leftover goes to the largest remainder
            units[Enumerable.Range(0, n).OrderByDescending(k => exact[k] - units[k]).First()]++;
        // Overshoot only happens when tiny columns are raised to 1; e.g. 12 columns of which one
        // dominates would floor past 12 and the smallest-remainder columns above 1 lose units.
        while (units.Sum() > Grid)   // the 1-floor overshoot: shave from columns above the floor
            units[Enumerable.Range(0, n).Where(k => units[k] > 1).OrderBy(k => exact[k] - units[k]).First()]--;
        return units;
    }

    /// <summary>A divider drag: the pair's combined units stay in the pair. Pixel deltas arrive as a FRACTION
    /// of the container width (deltaPx ÷ width), and the outcome is clamped so neither column of the pair drops
    /// below one unit.</summary>
    public static int[] ResizeDivider(IReadOnlyList<int> start, int divider, double deltaFraction)
    {
        if (divider < 0 || divider >= start.Count - 1) throw new ArgumentOutOfRangeException(nameof(divider));
        int[] units = start.ToArray();
        int combined = start[divider] + start[divider + 1];
        // The delta is converted to units of the row's total; a drag of 0.25 on 12 units moves 3.
        // The clamp keeps both sides at least 1.
        int left = Math.Clamp(start[divider] + (int)Math.Round(deltaFraction * start.Sum(), MidpointRounding.AwayFromZero), 1, combined - 1);
        units[divider] = left;
        units[divider + 1] = combined - left;
        return units;
    }

    /// <summary>The "≈" percentage preview: integer percentages summing to exactly 100 (largest remainders).
    /// The preview is what the user reads; the units are what we trust.</summary>
    public static int[] Percentages(IReadOnlyList<double> weights)
    {
        double sum = weights.Sum();
        // With no positive weight there is nothing to share, so every column reads 0%.
        if (sum <= 0) return weights.Select(_ => 0).ToArray();
        double[] exact = weights.Select(w => w / sum * 100).ToArray();
        int[] p = exact.Select(e => (int)Math.Floor(e)).ToArray();
        // Floors never exceed the exact shares, so only undershoot needs fixing here; e.g. 1,1,1
        // gives 34,33,33.
        while (p.Sum() < 100)
            p[Enumerable.Range(0, p.Length).OrderByDescending(k => exact[k] - p[k]).First()]++;
        return p;
    }

    /// <summary>"40% | 60%" — the units, displayed honestly.</summary>
    public static string Describe(IReadOnlyList<double> weights) => string.Join(" | ", Percentages(weights).Select(p => $"{p}%"));
}
