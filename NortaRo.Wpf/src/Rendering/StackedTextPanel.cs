/*
 * Lays out rich text vertically: each text element of each run becomes its own centred TextBlock
 * in a fixed-size slot, and slots stack top to bottom into columns that run left to right. For
 * builds the slots, Add keeps the _cells list and Children in step by index, and Layout turns the
 * slot list into rectangles for a given height. MeasureOverride and ArrangeOverride both call
 * Layout, and ArrangeOverride stores the result so Cells can report each character's box, which
 * stays Rect.Empty until an arrange pass has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Wpf.Rendering;

// One character per slot, packed into columns top→bottom.
public sealed class StackedTextPanel : Panel
{
    /// <summary>
    /// Per-column vertical alignment applied inside Layout, mapped from the text's own setting.
    /// </summary>
    private readonly VerticalAlignment _align;
    /// <summary>
    /// Parallel to Children: entry i describes Children[i], including the placeholder elements used
    /// for breaks.
    /// </summary>
    private readonly List<Cell> _cells = [];
    private Rect[] _arranged = [];
    // Character map in slot order, with the arranged box of each character.
    public IReadOnlyList<LetterCell> Cells =>
        [.. _cells.Select((c, i) => new LetterCell(c.Paragraph, c.Offset, c.Length,
             i < _arranged.Length ? _arranged[i] : Rect.Empty, c.Break))];

    /// <summary>
    /// Height is the slot's vertical advance and ColumnWidth its horizontal size; Break marks a
    /// slot after which the column ends.
    /// </summary>
    private readonly record struct Cell(int Paragraph, double Height, double ColumnWidth,
        bool Break, int Offset, int Length);

    public readonly record struct LetterCell(int Paragraph, int Offset, int Length,
        Rect Box, bool Break);

    private StackedTextPanel(VerticalAlignment align) { _align = align; }

    public static StackedTextPanel For(RichText text, ResolvedProps r, Theme theme)
    {
        var p = new StackedTextPanel(text.VerticalAlign switch
        {
            VerticalTextAlign.Middle => VerticalAlignment.Center,
            VerticalTextAlign.Bottom => VerticalAlignment.Bottom,
            _ => VerticalAlignment.Top,
        })
        { Margin = new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom),
          HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch };
        // A non-positive font scale falls back to 1 so every size stays positive.
        var S = r.FontScale > 0 ? r.FontScale : 1.0;
        for (int pi = 0; pi < text.Paragraphs.Count; pi++)
        {
            var para = text.Paragraphs[pi];
            // Default column width is the largest run font size, or 18 for a paragraph with no
            // runs, times the scale; runs of 12 and 20 at scale 1.5 give 30.
            double colW = Math.Max(1,
                (para.Runs.Count == 0 ? 18 : para.Runs.Max(x => x.FontSize)) * S);
            // Slot width across the column: the exact spacing when set, else the default width
            // times LineHeight, so 30 with LineHeight 1.2 gives 36.
            double step = para.LineSpacingExact is double ex ? Math.Max(1, ex * S) : colW * para.LineHeight;
            bool any = false;
            int pos = 0;
            foreach (var run in para.Runs)
            {
                double fs = Math.Max(1, run.FontSize * S);
                // Tabs become spaces and carriage returns are dropped, so a CRLF yields a single
                // newline element.
                var visual = run.Text.Replace('\t', ' ').Replace("\r", "");
                // Iterating text elements rather than chars keeps surrogate pairs and combining
                // sequences in one slot; pos tracks the offset in the cleaned string.
                var e = System.Globalization.StringInfo.GetTextElementEnumerator(visual);
                while (e.MoveNext())
                {
                    string el = (string)e.Current;
                    // A newline becomes a zero-height slot flagged as a break, so the next
                    // character opens a new column.
                    if (el == "\n") { p.Add(pi, 0, step, true, null, pos, 1); pos++; continue; }
                    var single = run with { Text = el };
                    var inline = SlideRenderer.ToRun(single, S, theme);
                    // Each slot is step wide and fs tall, with line height pinned to fs so the
                    // glyph fills the slot.
                    p.Add(pi, fs, step, false, new TextBlock(inline)
                    {
                        Width = step, TextAlignment = TextAlignment.Center,
                        LineStackingStrategy = LineStackingStrategy.BlockLineHeight, LineHeight = fs,
                        FontFamily = new System.Windows.Media.FontFamily(theme.BodyFont),
                        Foreground = WpfColors.ToBrush("@text", theme) ?? System.Windows.Media.Brushes.Black,
                    }, pos, el.Length);
                    pos += el.Length;
                    any = true;
                }
            }
            // A paragraph with no text elements still takes one break slot, colW tall, so it
            // occupies a column of its own.
            if (!any) p.Add(pi, colW, step, true, null, 0, 0);   // empty paragraph = one line break
        }
        return p;
    }

    private void Add(int paragraph, double height, double colWidth, bool brk,
        UIElement? child, int offset, int length)
    {
        _cells.Add(new Cell(paragraph, height, colWidth, brk, offset, length));
        // A bare FrameworkElement stands in for break slots so child indices keep matching _cells.
        Children.Add(child ?? new FrameworkElement());
    }

    public int ColumnCount(double height) => Layout(height).count;

    private (Rect[] cells, int count, Size ext) Layout(double height)
    {
        var cells = new Rect[_cells.Count];
        var columns = new List<(int s, int e, double w, double h)>();
        double x = 0;
        int start = 0;
        double colH = 0, colW = 0;

        void Close(int end)
        {
            columns.Add((start, end, colW, colH));
            x += colW; start = end; colH = 0; colW = 0;
        }
        for (int i = 0; i < _cells.Count; i++)
        {
            var c = _cells[i];
            bool newPara = i > 0 && c.Paragraph != _cells[i - 1].Paragraph;
            // A column closes before cell i when the paragraph changes, when cell i would overflow
            // the height (0.01 tolerance), or when the previous cell is a break; i > start keeps
            // every column non-empty. With height 100 and 30-tall cells, the fourth would reach
            // 120 and starts a new column at x plus the column's width.
            if (i > start && (newPara || colH + c.Height > height + 0.01 ||
                              _cells[i - 1].Break))
                Close(i);
            cells[i] = new Rect(x, colH, c.ColumnWidth, c.Break ? 0 : c.Height);  // break→zero height
            colH += c.Height;
            colW = Math.Max(colW, c.ColumnWidth);
        }
        if (_cells.Count > start) Close(_cells.Count);

        double contentH = columns.Count == 0 ? 0 : columns.Max(c => c.h);
        // An infinite height, as in an unconstrained measure, aligns columns against the tallest
        // column instead of the offered box.
        double boxH = double.IsInfinity(height) ? contentH : Math.Max(contentH, height);
        foreach (var (s, e, w, h) in columns)
        {
            double dy = _align switch
            {
                VerticalAlignment.Center => (boxH - h) / 2,
                VerticalAlignment.Bottom => boxH - h,
                _ => 0,
            };
            // Each column's cells shift down by the alignment offset; Center with a box 100 tall
            // and a column 60 tall gives 20.
            for (int i = s; i < e; i++) cells[i].Y += Math.Max(0, dy);
        }
        return (cells, columns.Count, new Size(x, contentH));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Children are measured unconstrained; their rectangles come from Layout, not from their
        // desired sizes.
        foreach (UIElement ch in InternalChildren)
            ch.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return Layout(availableSize.Height).ext;
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
        var (cells, _, ext) = Layout(finalSize.Height);
        _arranged = cells;
        for (int i = 0; i < InternalChildren.Count && i < cells.Length; i++)
            InternalChildren[i].Arrange(cells[i]);
        // Width is the sum of the column widths, while the height is whatever was offered.
        return new Size(Math.Max(ext.Width, 0), finalSize.Height);
    }
}
