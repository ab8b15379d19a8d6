namespace NortaRo.Core.Responsive;

using NortaRo.Core.Model;
using NortaRo.Core.Theming;

/// <summary>
/// The structure catalogue and the grid picker.
/// <para>
/// Column weights are in twelfths (so <c>6, 6</c> is two equal columns),
/// and every structure declares how its columns stack as the slide
/// narrows.
/// </para>
/// </summary>
public static class StructurePresets
{
    /// <summary>
    /// Turns each array of weights into a row of flexible columns; no fixed widths are set here.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<StructureColumn>> R(params double[][] rows)
        => rows.Select(r => (IReadOnlyList<StructureColumn>)r.Select(w => new StructureColumn(w)).ToList()).ToList();

    public const string OneColumn = "s-1";
    public const string TwoEqual = "s-2";
    public const string ThreeEqual = "s-3";
    public const string FourEqual = "s-4";
    public const string OneThirdTwoThirds = "s-1-2";
    public const string TwoThirdsOneThird = "s-2-1";
    public const string QuarterThreeQuarters = "s-1-3";
    public const string QuarterHalfQuarter = "s-1-2-1";
    public const string TwoRows = "s-rows-2";
    public const string HeaderTwoColumns = "s-header-2";
    public const string SidebarContent = "s-sidebar";
    public const string Grid2x2 = "s-grid-2x2";
    public const string Cards3x2 = "s-cards-3x2";

    /// <summary>
    /// The picker's limits are 6 by 6, narrower than the 1 to 12 that FromGrid and ParseGrid
    /// accept.
    /// </summary>
    public const int MaxGridColumns = 6;
    public const int MaxGridRows = 6;

    public static IReadOnlyList<StructureSpec> All { get; } =
    [
        new StructureSpec(OneColumn, "1 column", R([12]), StackMode.Mobile),
        new StructureSpec(TwoEqual, "2 equal columns", R([6, 6]), StackMode.Mobile),
        new StructureSpec(ThreeEqual, "3 equal columns", R([4, 4, 4]), StackMode.TabletTwoUp),
        new StructureSpec(FourEqual, "4 equal columns", R([3, 3, 3, 3]), StackMode.TabletTwoUp),
        new StructureSpec(OneThirdTwoThirds, "1/3 + 2/3", R([4, 8]), StackMode.Mobile),
        new StructureSpec(TwoThirdsOneThird, "2/3 + 1/3", R([8, 4]), StackMode.Mobile),
        new StructureSpec(QuarterThreeQuarters, "1/4 + 3/4", R([3, 9]), StackMode.Mobile),
        new StructureSpec(QuarterHalfQuarter, "1/4 + 1/2 + 1/4", R([3, 6, 3]), StackMode.TabletAndMobile),
        new StructureSpec(TwoRows, "2 rows", R([12], [12]), StackMode.Mobile),
        new StructureSpec(HeaderTwoColumns, "Header + 2 columns", R([12], [6, 6]), StackMode.Mobile),
        new StructureSpec(SidebarContent, "Sidebar + content",
            [new List<StructureColumn> { new(1, 280), new(12) }], StackMode.Mobile),
        new StructureSpec(Grid2x2, "2 x 2 grid", R([6, 6], [6, 6]), StackMode.Mobile),
        new StructureSpec(Cards3x2, "3 x 2 cards", R([4, 4, 4], [4, 4, 4]), StackMode.TabletTwoUp),
    ];

    /// <summary>
    /// Returns null for an id not in the catalogue; the comparison is ordinal and case-sensitive.
    /// </summary>
    public static StructureSpec? Find(string id) => All.FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// An equal grid of <paramref name="columns"/> x <paramref name="rows"/> for the
    /// picker's 12x12 space. Weights are twelfths so the column counts that
    /// divide twelve -- the common ones -- come out exact halves, thirds,
    /// quarters and sixths.
    /// </summary>
    public static StructureSpec FromGrid(int columns, int rows)
    {
        if (columns is < 1 or > 12)
            throw new ArgumentOutOfRangeException(nameof(columns), "1 to 12 columns.");
        if (rows is < 1 or > 12)
            throw new ArgumentOutOfRangeException(nameof(rows), "1 to 12 rows.");

        // Each column gets 12 / columns, e.g. 5 columns gives 2.4 each; only counts that divide
        // twelve give whole numbers.
        var weights = Enumerable.Range(0, columns).Select(_ => 12.0 / columns).ToArray();
        var name = rows == 1 ? $"{columns} column{(columns == 1 ? "" : "s")}"
                   : columns == 1 ? $"{rows} rows"
                   : $"{columns} x {rows} grid";
        // Every row shares the same weights array, which R copies into its own columns.
        return new StructureSpec($"grid-{columns}x{rows}", name,
            R(Enumerable.Repeat(weights, rows).ToArray()), DefaultStack(columns));
    }

    /// <summary>
    /// Parses an <c>"NxM"</c> id into the matching grid.
    /// </summary>
    public static StructureSpec? ParseGrid(string? text)
    {
        // Split is on a lower-case x only, so "3X2" and "3 x 2" with surrounding text fail to
        // parse; "3x2" gives 3 columns, 2 rows.
        var p = text?.Split('x');
        if (p == null || p.Length != 2 ||
            !int.TryParse(p[0], out var c) || !int.TryParse(p[1], out var r))
            return null;
        // Out-of-range counts return null here rather than letting FromGrid throw.
        return c is < 1 or > 12 || r is < 1 or > 12 ? null : FromGrid(c, r);
    }

    /// <summary>
    /// One or two columns stack only at mobile; three or more go two-up at tablet first.
    /// </summary>
    public static StackMode DefaultStack(int columns) => columns switch
    {
        < 3 => StackMode.Mobile,
        _ => StackMode.TabletTwoUp,
    };
}
