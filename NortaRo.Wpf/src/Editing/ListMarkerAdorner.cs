using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Editing;

/// <summary>Draws the bullets and numbers of list paragraphs over a RichTextBox, which paints
/// none of its own. Markers are numbered like the render path does (one counter per list
/// style and level among consecutive list paragraphs) and drawn in the same color and
/// scale, next to the paragraph's first text position.</summary>
public sealed class ListMarkerAdorner : Adorner
{
    private readonly RichTextBox _box;
    private readonly Theme? _theme;
    private bool _queued;

    private ListMarkerAdorner(RichTextBox box, Theme? theme)
        : base(box)
    {
        _box = box;
        _theme = theme;
        // The adorner sits over the text, so it must not take clicks meant for the box.
        IsHitTestVisible = false;
        box.TextChanged += (_, _) => Refresh();
        box.SizeChanged += (_, _) => Refresh();
    }

    /// <summary>Creates the adorner and registers it on the box's layer (null when the
    /// box has no adorner layer yet). It is removed again when the box unloads.</summary>
    public static ListMarkerAdorner? Attach(RichTextBox box, Theme? theme)
    {
        AdornerLayer? layer = AdornerLayer.GetAdornerLayer(box);
        if (layer == null) return null;
        var adorner = new ListMarkerAdorner(box, theme);
        layer.Add(adorner);
        // Removing on unload lets the layer drop this adorner when the box leaves the tree.
        box.Unloaded += (_, _) => layer.Remove(adorner);
        return adorner;
    }

    /// <summary>Repaints now and once more through the dispatcher, so the paragraph's
    /// post-change layout is in place (one queued repaint coalesces each edit burst).</summary>
    public void Refresh()
    {
        InvalidateVisual();
        // Only one dispatcher repaint is pending at a time; further edits before it runs just
        // invalidate directly.
        if (_queued) return;
        _queued = true;
        // Render priority runs after layout, when character rects reflect the edit.
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
        {
            _queued = false;
            InvalidateVisual();
        }));
    }

    /// <summary>Each list marker the renderer would number, with its text, its ink box in box
    /// coordinates and its paragraph. Paragraphs without a laid-out character position are
    /// skipped.</summary>
    public static IReadOnlyList<(string Text, Rect Box, Paragraph Para)> Markers(RichTextBox box,
        Theme? theme = null)
    {
        var markers = new List<(string, Rect, Paragraph)>();
        var counters = new Dictionary<(ListStyle, int), int>();
        ListStyle? prevList = null;
        double dpi = VisualTreeHelper.GetDpi(box).PixelsPerDip;

        foreach (Block block in box.Document.Blocks)
        {
            // Any block that is not a tagged paragraph ends the list run, so numbering restarts
            // after it.
            if (block is not Paragraph para || para.Tag is not TextParagraph p)
            {
                counters.Clear();
                prevList = null;
                continue;
            }

            // A plain paragraph or a switch to a different list style restarts all counters;
            // changing level alone keeps the other levels' counts.
            if (p.List == ListStyle.None || (prevList is { } pl && pl != p.List))
                counters.Clear();
            prevList = p.List;
            if (p.List == ListStyle.None) continue;

            var key = (p.List, p.ListLevel);
            counters[key] = counters.GetValueOrDefault(key) + 1;
            String marker = SlideRenderer.ListMarkerFor(p, counters[key]);
            // Styles with no marker text still advance the counter but draw nothing.
            if (marker.Length == 0) continue;

            Rect first;
            try
            {
                first = para.ContentStart.GetInsertionPosition(LogicalDirection.Forward)
                    .GetCharacterRect(LogicalDirection.Forward);
            }
            catch (InvalidOperationException) { continue; } // not laid out yet — next repaint
            if (first.IsEmpty || double.IsInfinity(first.X)) continue;

            // The render path's glyph size: the largest run size × the list scale.
            double size = MaxSize(para) * SlideRenderer.ListScale(p);
            FormattedText ft = Format(marker, size, para, dpi, theme);
            // Each list level indents 24 more, matching the level offset the margin is compared
            // against.
            double indentLeft = p.IndentLeft + p.ListLevel * 24;
            // Margin beyond the list indent is the room the marker hangs into; it is never
            // negative.
            double popped = Math.Max(0, para.Margin.Left - indentLeft);
            bool rtl = para.FlowDirection == FlowDirection.RightToLeft;
            // The first character rect includes the first-line indent, which is undone here,
            // mirrored for right-to-left paragraphs.
            double textX = rtl ? first.X + para.TextIndent : first.X - para.TextIndent;
            double right = rtl ? textX + popped - ft.Width : textX - popped;
            // Centers the marker on the first line's character height.
            double top = first.Top + (first.Height - ft.Height) / 2; // vertical-align: middle
            markers.Add((marker, new Rect(right, top, ft.Width, ft.Height), para));
        }
        return markers;
    }

    private static double MaxSize(Paragraph para)
    {
        double max = 0;
        foreach (Inline leaf in Leaves(para.Inlines))
        {
            if (leaf is Run run) max = Math.Max(max, run.FontSize);
        }
        // A paragraph without runs falls back to its own font size.
        return max > 0 ? max : para.FontSize;
    }

    /// <summary>Leaf inlines in document order, descending through wrapper Spans.</summary>
    private static IEnumerable<Inline> Leaves(InlineCollection inlines)
    {
        foreach (Inline inline in inlines)
        {
            if (inline is Span span) foreach (Inline nested in Leaves(span.Inlines)) yield return nested;
            else yield return inline;
        }
    }

    private static FormattedText Format(string text, double size, Paragraph para, double dpi,
        Theme? theme)
    {
        Run? run = Leaves(para.Inlines).OfType<Run>().FirstOrDefault();
        FontFamily family = run?.FontFamily ?? para.FontFamily;
        string? listColor = para.Tag is TextParagraph p ? p.ListColor : null;
        // The paragraph's list color wins, then the first run's color, then the paragraph's, then
        // black.
        Brush brush = (listColor != null ? WpfColors.ToBrush(listColor, theme) : null)
            ?? run?.Foreground
            ?? para.Foreground
            ?? Brushes.Black;
        return new FormattedText(text, CultureInfo.CurrentUICulture, para.FlowDirection,
            new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
            Math.Max(1, size), brush, dpi);
    }

    protected override void OnRender(DrawingContext dc)
    {
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach ((String text, Rect box, Paragraph para) in Markers(_box, _theme))
        {
            // Markers only yields tagged paragraphs, so the cast to TextParagraph holds here.
            dc.DrawText(Format(text, MaxSize(para) * SlideRenderer.ListScale((TextParagraph)para.Tag), para, dpi, _theme),
                box.TopLeft);
        }
    }
}
