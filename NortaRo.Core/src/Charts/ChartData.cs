using System.Globalization;

namespace NortaRo.Core.Charts;

/// <summary>Rectangular chart data: column categories (x labels) and one or more named value series.
/// Immutable — edits return new values.</summary>
public sealed record ChartData
{
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();

    public IReadOnlyList<ChartSeries> Series { get; init; } = Array.Empty<ChartSeries>();

    public static ChartData Sample { get; } = new()
    {
        Categories = ["Q1", "Q2", "Q3", "Q4"],
        Series =
        [
            new() { Name = "2025", Values = [42, 55, 61, 70] },
            new() { Name = "2026", Values = [48, 52, 68, 81] },
        ],
    };

    /// <summary>Scatter sample: numeric x values as plain category text, one series of y values.</summary>
    public static ChartData ScatterSample { get; } = new()
    {
        Categories = ["1", "2", "3", "4", "5", "6"],
        Series = [new() { Name = "Score", Values = [52, 58, 61, 70, 74, 83] }],
    };

    /// <summary>Pie sample: one series, one slice per category.</summary>
    public static ChartData PieSample { get; } = new()
    {
        Categories = ["Video", "Reading", "Practice", "Quiz"],
        Series = [new() { Name = "Time spent", Values = [35, 25, 30, 10] }],
    };

    /// <summary>Themed accent-cycle token for the series at <paramref name="index"/>.</summary>
    public static string Accent(int index) => $"@accent{((index % 6) + 6) % 6 + 1}";

    /// <summary>The series' explicit color when set, else its themed cycle token — never a
    /// concrete color, so swapping themes recolors unstyled series.</summary>
    public string SeriesColor(int index) =>
        index >= 0 && index < Series.Count && Series[index].Color is { Length: > 0 } c ? c : Accent(index);

    /// <summary>
    /// Transposes: series names become categories and each category becomes a series; missing
    /// values read as 0 through ValueAt, and series colors are dropped.
    /// </summary>
    public ChartData SwitchRowColumn() => new()
    {
        Categories = Series.Select(s => s.Name).ToList(),
        Series = Categories.Select((name, c) => new ChartSeries { Name = name, Values = Series.Select(s => s.ValueAt(c)).ToList() }).ToList(),
    };

    /// <summary>The grid for the attached spreadsheet: row 0 = corner + series names, then one
    /// row per category.</summary>
    public string[][] ToGrid()
    {
        var rows = new List<string[]> { new List<string> { string.Empty }.Concat(Series.Select(s => s.Name)).ToArray() };
        for (var c = 0; c < Categories.Count; c++)
            rows.Add(new List<string> { Categories[c] }.Concat(Series.Select(s =>
                c < s.Values.Count ? s.Values[c].ToString(CultureInfo.InvariantCulture) : string.Empty)).ToArray());
        return rows.ToArray();
    }

    /// <summary>Headers row 0 + first column; one series per further column
    /// (series 0 ← column 1); existing series keep their color. Empty series names → "Series N".</summary>
    public static ChartData FromGrid(IReadOnlyList<IReadOnlyList<string>> grid, ChartData? previous = null)
    {
        // Out-of-range or null cells read as empty so ragged rows never throw.
        string Cell(int r, int c) => r < grid.Count && c < grid[r].Count ? (grid[r][c] ?? string.Empty).Trim() : string.Empty;
        var rowCount = grid.Count;
        // Trim empty trailing rows, then empty trailing columns within the kept rows; at least one
        // row and column always remain.
        var colCount = grid.Count == 0 ? 0 : grid.Max(r => r.Count);
        while (rowCount > 1 && Enumerable.Range(0, grid[rowCount - 1].Count).All(c => Cell(rowCount - 1, c).Length == 0)) rowCount--;
        while (colCount > 1 && Enumerable.Range(0, rowCount).All(r => Cell(r, colCount - 1).Length == 0)) colCount--;

        // Row 0 is the header, so a one-row grid yields no categories and empty-valued series.
        var categories = Enumerable.Range(1, Math.Max(0, rowCount - 1)).Select(r => Cell(r, 0)).ToList();
        var series = new List<ChartSeries>();
        for (var c = 1; c < colCount; c++)
        {
            // Column c maps to series c-1, so a blank header names it "Series 1" for column 1.
            var name = Cell(0, c);
            series.Add(new ChartSeries
            {
                Name = name.Length > 0 ? name : $"Series {c}",
                Values = Enumerable.Range(1, categories.Count).Select(r => ParseNumber(Cell(r, c))).ToList(),
                Color = previous is not null && c - 1 < previous.Series.Count ? previous.Series[c - 1].Color : null,
            });
        }
        return new ChartData { Categories = categories, Series = series };
    }

    /// <summary>Paste/load path: accepts Excel's tab grid or CSV (',' or ';'), detects the separator,
    /// and skips completely empty trailing rows/columns.</summary>
    public static ChartData FromDelimited(string text, ChartData? previous = null)
    {
        var lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        // Tab wins if any line has one, then ';', else ','. Quoted fields are not handled, so a
        // comma inside quotes splits the cell.
        var sep = lines.Any(l => l.Contains('\t')) ? '\t' : (lines.Any(l => l.Contains(';')) ? ';' : ',');
        return FromGrid(lines.Select(l => (IReadOnlyList<string>)l.Split(sep)).ToList(), previous);
    }

    /// <summary>Value cell parse: invariant number, optional trailing %, then the current culture
    /// (comma decimal). Empty/unparsable → 0 (an empty column never crashes the chart).</summary>
    public static double ParseNumber(string? text)
    {
        // Only a trailing '%' is dropped and the number is not divided: "45%" becomes 45.
        var t = (text ?? string.Empty).Trim().TrimEnd('%');
        // Invariant first so "1.5" never becomes 15 under a culture where '.' groups thousands;
        // infinities fall through and end up as 0.
        if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d)) return d;
        return double.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d) && double.IsFinite(d) ? d : 0;
    }

    /// <summary>Edit one value; out-of-range indices leave the data unchanged, and a short series
    /// is padded with 0 up to the edited category.</summary>
    public ChartData WithValue(int series, int category, double value)
    {
        if (series < 0 || series >= Series.Count || category < 0 || category >= Categories.Count) return this;
        var s = Series[series];
        // Length grows to cover the edited index, e.g. values [1,2] editing category 3 gives
        // [1,2,0,v].
        var values = Enumerable.Range(0, Math.Max(s.Values.Count, category + 1))
            .Select(i => i == category ? value : s.ValueAt(i)).ToList();
        return this with { Series = Series.Select((x, i) => i == series ? x with { Values = values } : x).ToList() };
    }
}

public sealed record ChartSeries
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<double> Values { get; init; } = Array.Empty<double>();

    public string? Color { get; init; }

    /// <summary>Value at a category; missing or non-finite (bad import) read as 0, never NaN.</summary>
    public double ValueAt(int category) => (uint)category < (uint)Values.Count && double.IsFinite(Values[category])
        ? Values[category] : 0;
}
