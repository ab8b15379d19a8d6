namespace NortaRo.Core.Runtime;

/// <summary>
/// The model of a card-field layout: how many cells share a row, hence how tall the
/// field is, and, for a viewport, which slice of it is visible.
/// </summary>
public readonly record struct CardGrid(int Count, double CardWidth, double CardHeight, double AvailableWidth)
{
    /// <summary>The default upper bound on a block's columns. See: CardGrid.BlockColumns.</summary>
    public const int MaxBlockColumns = 4;

    /// <summary>How many cells share a row: as many whole cards as fit across
    /// <see cref="AvailableWidth"/> (at least one, at most all), all of them when
    /// nothing bounds it.</summary>
    public int PerRow
    {
        get
        {
            // With no cards or no card width, one per row keeps Rows and Position free of division
            // by zero.
            if (Count <= 0 || CardWidth <= 0) return 1;
            // An unbounded or missing width puts every card on a single row.
            if (!double.IsFinite(AvailableWidth) || AvailableWidth <= 0) return Count;
            // The 0.01 tolerance lets rounding noise still count a card as fitting: a width of
            // 299.995 with 100-wide cards gives 3, not 2.
            return Math.Clamp((int)Math.Floor((AvailableWidth + 0.01) / CardWidth), 1, Count);
        }
    }
    /// <summary>How many rows the field stacks.</summary>
    public int Rows => Count > 0 ? (Count + PerRow - 1) / PerRow : 0;
    /// <summary>The field's width: the cards of its widest row.</summary>
    public double Width => Count > 0 ? Math.Min(Count, PerRow) * CardWidth : 0.0;
    /// <summary>The field's overall height: one <see cref="CardHeight"/> per row.</summary>
    public double Height => Rows * CardHeight;
    /// <summary>A cell's place within the field's rectangle, in field-local px.</summary>
    public (double Left, double Top) Position(int index) =>
        (index % PerRow * CardWidth, index / PerRow * CardHeight);
    /// <summary>The cells whose rows fall in [<paramref name="top"/>, <paramref name="bottom"/>]
    /// — field-local, each inclusive. A window's slice of the field; clamped to the
    /// field, and empty ((0,-1)) outside it.</summary>
    public (int First, int Last) VisibleRange(double top, double bottom)
    {
        // The result (0,-1) is an empty inclusive range, so a loop from First to Last does
        // nothing.
        if (Count <= 0 || CardHeight <= 0 || bottom < 0 || top > Height || bottom < top)
            return (0, -1);
        var per = PerRow;
        var firstRow = Math.Max(0, (int)Math.Floor(top / CardHeight));
        var lastRow = Math.Min(Rows - 1, (int)Math.Floor(bottom / CardHeight));
        if (lastRow < firstRow) return (0, -1);
        // The last row may be partial, so the end is clamped to Count - 1: with 10 cards, 4 per
        // row and rows 1 to 2 visible, the range is 4 to 9.
        return (firstRow * per, Math.Min(Count - 1, (lastRow + 1) * per - 1));
    }
    /// <summary>The width of each cell when as many <paramref name="targetWidth"/>-wide
    /// cells as fit (at least one) share <paramref name="availableWidth"/> evenly, floored
    /// to the hundredth. A non-positive or non-finite target gives at least zero; an absent
    /// width keeps the target.
    /// </summary>
    public static double FillWidth(double availableWidth, double targetWidth)
    {
        if (targetWidth <= 0 || !double.IsFinite(targetWidth)) return Math.Max(0.0, targetWidth);
        if (!double.IsFinite(availableWidth) || availableWidth <= 0) return targetWidth;
        // With availableWidth 310 and target 100, 3 fit and each cell becomes 103.33.
        var perRow = Math.Max(1, (int)Math.Floor((availableWidth + 0.01) / targetWidth));
        // Flooring to the hundredth keeps the cells' sum at or below the available width.
        return Math.Floor(availableWidth / perRow * 100) / 100;
    }
    /// <summary>A card width scaled for the picture's <paramref name="aspect"/> (width
    /// over height): an aspect wider than 9:16 scales <paramref name="landscapeWidth"/> by
    /// the square root of 9:16 over the aspect, never below 0.55 of it; an unknown,
    /// non-positive or narrower aspect keeps it.</summary>
    public static double CardWidthForAspect(double landscapeWidth, double aspect) =>
        double.IsFinite(aspect) && aspect > 9.0 / 16.0
            ? Math.Round(landscapeWidth * Math.Max(0.55, Math.Sqrt(9.0 / 16.0 / aspect)))
            : landscapeWidth;
    /// <summary>
    /// How many cells a block shows across: the fewest columns, below
    /// <paramref name="maxColumns"/>, for which the rows number at most twice the
    /// columns; otherwise <paramref name="maxColumns"/>. A single card takes one column.
    /// </summary>
    public static int BlockColumns(int count, int maxColumns = MaxBlockColumns)
    {
        // A maxColumns of zero or less is raised to one, so the result is always at least one.
        maxColumns = Math.Max(1, maxColumns);
        if (count <= 1) return 1;
        for (var columns = 1; columns < maxColumns; columns++)
        {
            // With 10 cards, one column needs 10 rows and two columns need 5 rows, which is more
            // than 4, so three columns (4 rows, within 6) are chosen.
            if ((count + columns - 1) / columns <= 2 * columns) return columns;
        }
        return maxColumns;
    }
    /// <summary>The width the block occupies: its <see cref="BlockColumns"/> cards,
    /// reduced to as many as fit in <paramref name="availableWidth"/> beside the chrome
    /// (at least one), plus its chrome.</summary>
    public static double BlockWidth(
        int count, double cardWidth, double chrome, double availableWidth = double.PositiveInfinity,
        int maxColumns = MaxBlockColumns)
    {
        var columns = BlockColumns(count, maxColumns);
        if (double.IsFinite(availableWidth) && availableWidth > 0 && cardWidth > 0)
        {
            // The fit can only reduce the preferred columns, never increase them.
            columns = Math.Clamp((int)Math.Floor((availableWidth - chrome + 0.01) / cardWidth), 1, columns);
        }
        // Negative card widths or chrome count as zero, so the width is never negative.
        return columns * Math.Max(0.0, cardWidth) + Math.Max(0.0, chrome);
    }
}
