/*
 * Draws a small preview of a flex arrangement: a rounded outline with three filled boxes whose
 * rectangles come from the static Layout method. Layout maps the direction onto main and cross
 * axes. It places the boxes along the main axis by the justify value and across by the align
 * value. For the wrap values it puts two boxes on a first line and one on a second. OnRender reads
 * the four string properties at draw time and passes the element's actual size to Layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// Miniature icon of a container's flow: three unit boxes arranged by the current values, Highlight draws the boxes
/// in the accent color. Render-only; the parent picker is the control.
public class FlexGlyph : FrameworkElement
{
    public string Direction { get; set; } = "Row";
    public string Justify { get; set; } = "Start";
    public string Align { get; set; } = "Start";
    public string Wrap { get; set; } = "NoWrap";
    public bool Highlight { get; set; }

    /// <summary>
    /// The size is fixed at 24 by 16, and hit testing is off so pointer input goes to the element
    /// hosting the glyph.
    /// </summary>
    public FlexGlyph()
    {
        Width = 24;
        Height = 16;
        IsHitTestVisible = false;
    }

    // Flex arithmetic on three unit boxes: a miniature, not the real layout
    public static IReadOnlyList<Rect> Layout(string direction, string justify, string align, string wrap, double w, double h)
    {
        // Any direction other than "Column" counts as a row; unknown justify, align or wrap
        // strings fall back to packing at the start, start alignment and a single line.
        bool row = direction != "Column";
        double main = row ? w : h, cross = row ? h : w;
        double[] sizes = { 5, 7, 4 }, lines = { 6, 9, 4 };
        int n = 3;
        double gap = 1.5;
        bool stacked = wrap == "Wrap" || wrap == "Balanced";
        int lineCount = stacked ? 2 : 1;
        if (lineCount == 2) { sizes = new double[] { 8, 8, 8 }; lines = new double[] { 4, 4, 4 }; }
        if (wrap == "Balanced") sizes = new double[] { 9, 9, 9 };
        var rects = new List<Rect>();
        // A 2-unit margin is kept on every side, and two lines split the cross space less one gap,
        // e.g. a 16-high row glyph gives (16-4-1.5)/2 = 5.25 per line.
        double lineTrack = (cross - 4 - (lineCount - 1) * gap) / lineCount;
        int done = 0;
        for (int li = 0; li < lineCount; li++)
        {
            int perLine = lineCount == 1 ? n : li == 0 ? 2 : 1;
            var indices = Enumerable.Range(done, perLine).ToList();
            done += perLine;
            double sum = indices.Sum(i => sizes[i]);
            // For the default 24 by 16 row with no wrap, free is 24-4-16-3 = 1, so Center starts
            // at 2.5 and End at 3; for a column of the same size it is 16-4-16-3 = -7.
            double free = main - 4 - sum - (perLine - 1) * gap;
            double mg = gap, offset = 2  // main: justify
                ;
            switch (justify)
            {
                case "Center": offset = 2 + free / 2.0; break;
                case "End": offset = 2 + free; break;
                case "SpaceBetween": mg = perLine > 1 ? gap + free / (perLine - 1) : gap; break;
                case "SpaceAround": mg = gap + free / perLine; offset = 2 + free / perLine / 2.0; break;
                case "SpaceEvenly": mg = gap + free / (perLine + 1); offset = 2 + free / (perLine + 1); break;
            }
            // Balanced ignores the justify value and packs from the start with the plain gap.
            if (wrap == "Balanced") { mg = gap; offset = 2; }
            double lineStart = 2 + li * (lineTrack + gap);
            double cursor = offset;
            foreach (int i in indices)
            {
                // Balanced boxes each take half the usable main length (9.25 at width 24), so the
                // single box on the second line is as wide as each box above it.
                double s = wrap == "Balanced" ? (main - 4 - gap) / 2.0 : sizes[i]
                    ;
                double l = Math.Min(lines[i], lineTrack)
                    ;
                double cp = align == "Center" ? lineStart + (lineTrack - l) / 2.0 : align == "End" ? lineStart + lineTrack - l : lineStart  // cross: alignItems
                    ;
                // Because Stretch is neither Center nor End, cp is already lineStart here, so the
                // box fills the whole line track.
                if (align == "Stretch") l = lineTrack;
                rects.Add(row ? new Rect(cursor, cp, s, l) : new Rect(cp, cursor, l, s));
                cursor += s + mg;
            }
        }
        return rects;
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        var outline = new Pen(ControlLook.Get("TextDisabledBrush") as Brush, 1);
        outline.Freeze();
        // The half-unit inset keeps the 1-unit pen inside the element's bounds.
        dc.DrawRoundedRectangle(null, outline, new Rect(0.5, 0.5, w - 1, h - 1), 2, 2);
        Brush boxBrush = Highlight ? ControlLook.Get("AccentBrush") : ControlLook.Get("TextSecondaryBrush");
        foreach (var r in Layout(Direction, Justify, Align, Wrap, w, h))
            dc.DrawRoundedRectangle(boxBrush, null, r, 1, 1);
    }
}
