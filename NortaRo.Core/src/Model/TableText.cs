namespace NortaRo.Core.Model;

/// <summary>
/// The grid's RichText crossing the cell boundary for editing: unset run colors and bold take
/// the editor's defaults, and the cell's HAlign doubles as the paragraph default.
/// </summary>
public static class TableText
{
    public static RichText ForDisplay(TableCell cell, string defaultColor, bool defaultBold)
    {
        // A cell without text is shown as empty cell text.
        var rt = cell.Text ?? TableOps.EmptyCellText();
        return new RichText
        {
            VerticalAlign = cell.VAlign,
            Direction = rt.Direction,
            ReadingDirection = rt.ReadingDirection,
            Padding = rt.Padding,
            Paragraphs = rt.Paragraphs.Select(p =>
            {
                // Unset colors take the editor's default and bold is forced on when the default is
                // bold.
                var run = p.WithRuns(p.Runs.Select(r => r with
                {
                    Color = r.Color ?? defaultColor,
                    Bold = r.Bold || defaultBold,
                }).ToList());
                // A Left paragraph alignment is treated as unset and replaced by the cell's
                // HAlign.
                run.Align = p.Align != TextAlign.Left ? p.Align : cell.HAlign;
                return run;
            }).ToList(),
        };
    }

    /// <summary>
    /// The runs are stored BARE — a color equal to the editor's default and redundant bold
    /// collapse back to "unset".
    /// </summary>
    public static RichText FromEditor(RichText edited, string defaultColor, bool defaultBold = false)
    {
        return new RichText
        {
            VerticalAlign = edited.VerticalAlign,
            Direction = edited.Direction,
            ReadingDirection = edited.ReadingDirection,
            Padding = edited.Padding,
            Paragraphs = edited.Paragraphs.Select(p =>
                p.WithRuns(p.Runs.Select(r => r with
                {
                    Color = string.Equals(r.Color, defaultColor, StringComparison.OrdinalIgnoreCase) ? null : r.Color,
                    Bold = !defaultBold && r.Bold,
                }).ToList())).ToList(),
        };
    }
}
