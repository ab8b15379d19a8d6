namespace NortaRo.Core.Responsive;

using NortaRo.Core.Model;
using NortaRo.Core.Theming;

/// <summary>
/// One column of a structure's grid: its share of the content width and,
/// optionally, a width that stays put.
///
/// Weight rather than a percentage, deliberately. A row's weights are
/// dealt out in proportion to the width left after the fixed columns and
/// the gaps are taken off, so a two-column row reads as the layout the
/// designer picked at any content width and survives a resize of the whole
/// slide without anything being renormalised.
/// </summary>
public readonly record struct StructureColumn(double Weight, double FixedWidth = 0)
{
    /// <summary>
    /// Zero or negative counts as no fixed width, so the column shares out by weight.
    /// </summary>
    public bool IsFixed => FixedWidth > 0;
}

/// <summary>
/// A structure preset: the rows and columns in a resolvable form, independent
/// of whether it came from the curated catalogue or the grid picker, plus
/// the choice of where its columns stack as the slide narrows.
///
/// <see cref="Stack"/> is what assembled rows become below
/// <see cref="Breakpoint.Desktop"/>.
/// </summary>
public sealed record StructureSpec(
    string Id,
    string Name,
    IReadOnlyList<IReadOnlyList<StructureColumn>> Rows,
    StackMode Stack)
{
    public int RowCount => Rows.Count;

    /// <summary>
    /// A structure with no rows reports zero columns rather than throwing on Max.
    /// </summary>
    public int MaxColumns => Rows.Count == 0 ? 0 : Rows.Max(r => r.Count);

    /// <summary>
    /// A single row is described by its widest column count, e.g. "3 columns"; several rows only by
    /// row count.
    /// </summary>
    public string Summary => RowCount == 1 ? $"{MaxColumns} column{(MaxColumns == 1 ? "" : "s")}" : $"{RowCount} rows";
}

/// <summary>
/// Structure geometry: the gap between rows, the gap between a row's
/// sibling columns, the padding inside a column and the shortest a column
/// is allowed to end up.
/// </summary>
public sealed record StructureOptions
{
    public double RowGap { get; init; } = 16;

    public double ColumnGap { get; init; } = 16;

    /// <summary>
    /// Padding defaults to zero, unlike the gaps and minimum height.
    /// </summary>
    public double ColumnPadding { get; init; }

    public double ColumnMinHeight { get; init; } = 96;

    /// <summary>
    /// Both gaps from the theme's default gap; the plain defaults when
    /// there is no token scale.
    /// </summary>
    public static StructureOptions FromTokens(TokenScale? t)
        => t == null
            ? new StructureOptions()
            : new StructureOptions { RowGap = t.GapDefault, ColumnGap = t.GapDefault };
}
