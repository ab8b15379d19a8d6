using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Rendering;
using Inline = System.Windows.Documents.Inline;
using TextAlignment = System.Windows.TextAlignment;

namespace NortaRo.Wpf.Editing;

/// <summary>
/// Converts model rich text to and from a WPF <see cref="FlowDocument"/> for the
/// WYSIWYG text editor.
/// </summary>
public static class RichTextFlow
{
    /// <summary>The neutral language marking un-tagged runs.</summary>
    public static readonly XmlLanguage CourseLanguage = XmlLanguage.GetLanguage("und");
    /// <summary>
    /// Layout constants shared with <see cref="SlideRenderer"/>: no document padding
    /// (the text is positioned by layout, not by the frame), hyphenation as the text
    /// specifies, and the theme's text color as the inherited foreground.
    /// <paramref name="rightToLeft"/> overrides the direction used for WYSIWYG
    /// editing; otherwise the model's reading direction is used.
    /// </summary>
    public static FlowDocument ToFlowDocument(RichText text, double fontScale, Theme theme, bool? rightToLeft = null, bool? naturalLineHeight = false)
    {
        // An explicit naturalLineHeight wins; otherwise the renderer decides.
        bool fixedLineSlot = naturalLineHeight ?? SlideRenderer.IsSingleTextBlock(text);
        var doc = new FlowDocument
        {
            PagePadding = new Thickness(0),
            IsHyphenationEnabled = text.Hyphenate,
            FontFamily = new FontFamily(theme.BodyFont),
            Foreground = WpfColors.ToBrush("@text", theme) ?? System.Windows.Media.Brushes.Black,
            FlowDirection = (rightToLeft ?? text.ReadingDirection == TextReadingDirection.RightToLeft)
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight,
            Language = CourseLanguage,
        };
        // An empty text box still shows one (zero-length) paragraph so it can be edited.
        foreach (var p in text.Paragraphs.DefaultIfEmpty(new TextParagraph()))
        {
            // The paragraph keeps its model metadata with the runs stripped; FromFlowDocument
            // reads it back from Tag, and the runs are rebuilt from the inlines.
            var para = new Paragraph { Tag = p.WithRuns([]) };
            doc.Blocks.Add(para);
            // Added to the document before styling so that a right-to-left direction it inherits
            // is already in effect when alignment and margins are chosen.
            ApplyParagraphLook(para, p, fontScale, fixedLineSlot);
            foreach (var run in p.Runs)
            {
                // WPF LineBreak elements stand for '\n' inside model runs.
                var parts = run.Text.Split('\n');
                for (var i = 0; i < parts.Length; i++)
                {
                    if (i > 0)
                    {
                        para.Inlines.Add(new LineBreak());
                    }
                    // An empty piece between separators is only a position next to a break, so it
                    // gets no run. "a\n\nb" splits into "a", "", "b" and becomes a, break, break,
                    // b.
                    if (parts[i].Length == 0 && parts.Length > 1)
                    {
                        continue;
                    }
                    // AllCaps is dropped so the editor shows and edits the stored casing. Because
                    // Tag keeps the original run, the flag comes back on the return trip.
                    var wpf = SlideRenderer.ToRun(
                        run with { Text = parts[i], AllCaps = false }, fontScale, theme);
                    // Keep the model run for side-property lookup after round-trip.
                    wpf.Tag = run;
                    para.Inlines.Add(HyperlinkSpec.Of(run) is { } link
                        ? NewHyperlink(wpf, link, run.Underline)
                        : wpf);
                }
            }
        }
        return doc;
    }

    /// <summary>
    /// WPF language for a language tag; null when the tag is missing, empty, or
    /// one the runtime cannot construct.
    /// </summary>
    public static XmlLanguage? ToXmlLanguage(string? language)
    {
        if (string.IsNullOrWhiteSpace(language)) return null;
        try { return XmlLanguage.GetLanguage(language.Trim()); }
        catch (ArgumentException) { return null; }
    }

    /// <summary>
    /// The neutral language (xml:lang="und") is not document text and maps to null.
    /// </summary>
    public static string? FromXmlLanguage(XmlLanguage? language)
    {
        var tag = language?.IetfLanguageTag;
        if (string.IsNullOrEmpty(tag) || tag.Equals("und", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return LanguageCatalog.Normalize(tag) ?? tag;
    }
    /// <summary>
    /// The editor keeps the model's left/right semantics; under a right-to-left
    /// paragraph Left and Right are mirrored.
    /// </summary>
    public static TextAlignment ToWpfAlignment(TextAlign a, bool rightToLeft) => (rightToLeft ? TextBidi.Mirror(a) : a) switch
    {
        TextAlign.Right => TextAlignment.Right,
        TextAlign.Center => TextAlignment.Center,
        TextAlign.Justify => TextAlignment.Justify,
        _ => TextAlignment.Left,
    };

    /// <summary>Inverse of <see cref="ToWpfAlignment"/>: back to the model's
    /// direction-relative semantics.</summary>
    public static TextAlign FromWpfAlignment(TextAlignment a, bool rightToLeft)
    {
        var physical = a switch
        {
            TextAlignment.Right => TextAlign.Right,
            TextAlignment.Center => TextAlign.Center,
            TextAlignment.Justify => TextAlign.Justify,
            _ => TextAlign.Left,
        };
        return rightToLeft ? TextBidi.Mirror(physical) : physical;
    }

    public static void ApplyParagraphLook(Paragraph para, TextParagraph p, double fontScale, bool naturalLineHeight = false)
    {
        para.TextAlignment = ToWpfAlignment(p.Align, para.FlowDirection == System.Windows.FlowDirection.RightToLeft);
        // The largest run size sets the line slot. An empty paragraph falls back to 18.
        var paraMax = p.Runs.Count == 0 ? 18 : p.Runs.Max(r => r.FontSize);
        // Natural line height ignores the paragraph's own spacing.
        SetLineStacking(para, naturalLineHeight
            ? double.NaN
            : p.LineHeightPx(paraMax, fontScale));
        // Each list level adds 24. At level 2 with IndentLeft 10, the left indent is 58 before the
        // marker column is added.
        var left = p.IndentLeft + (p.ListLevel * 24);
        if (p.List != ListStyle.None)
        {
            // Reserve a column for the list marker.
            left += ListMarkerColumn(paraMax * fontScale);
        }
        // A plain right-to-left paragraph indents from the right; list paragraphs
        // keep the indent on the left.
        para.Margin = para.FlowDirection == System.Windows.FlowDirection.RightToLeft && p.List == ListStyle.None
            ? new Thickness(0, p.SpaceBefore, left, p.SpaceAfter)
            : new Thickness(left, p.SpaceBefore, 0, p.SpaceAfter);
        para.TextIndent = p.FirstLineIndent;
    }

    /// <summary>A fixed line height makes each line box exactly that height; NaN
    /// selects natural line height.</summary>
    public static void SetLineStacking(Paragraph para, double lineHeight)
    {
        para.LineHeight = lineHeight;
        para.LineStackingStrategy = double.IsNaN(lineHeight)
            ? LineStackingStrategy.MaxHeight
            : LineStackingStrategy.BlockLineHeight;
    }

    /// <summary>
    /// Width reserved for the bullet marker.
    /// </summary>
    public static double ListMarkerColumn(double scaledSize) => Math.Max(18, scaledSize * 1.3);

    /// <summary>Converts the editor document back to model paragraphs/runs. <paramref name="original"/>
    /// supplies the metadata (alignment, list, outline, language) that the WPF
    /// side properties do not carry.</summary>
    public static RichText FromFlowDocument(FlowDocument doc, RichText original, double fontScale, Theme theme)
    {
        var paragraphs = new List<TextParagraph>();
        // When the original has no paragraphs or runs, new paragraphs and runs are seeded from
        // defaults.
        var proto = original.Paragraphs.FirstOrDefault() ?? new TextParagraph();
        var protoRun = proto.Runs.FirstOrDefault() ?? new TextRun();
        var defaultColor = WpfColors.ToColor("@text", theme);
        foreach (var (para, list, depth) in FlatParagraphs(doc.Blocks, null, -1))
        {
            var basePara = para.Tag as TextParagraph ?? proto;
            if (list != null)
            {
                // A list-item paragraph without a list kind of its own takes
                // the kind from the WPF marker.
                basePara = basePara.WithRuns([]);
                // A list kind already on the model paragraph wins over the WPF marker style.
                if (basePara.List == ListStyle.None)
                {
                    basePara.List = list.MarkerStyle is TextMarkerStyle.Decimal
                        or TextMarkerStyle.UpperLatin or TextMarkerStyle.LowerLatin
                        or TextMarkerStyle.UpperRoman or TextMarkerStyle.LowerRoman
                        ? ListStyle.Number
                        : ListStyle.Bullet;
                }
                // Depth starts at -1, so a paragraph directly inside one List gets level 0. Deeper
                // nesting is capped at 8.
                basePara.ListLevel = Math.Clamp(depth, 0, 8);
            }
            var align = FromWpfAlignment(para.TextAlignment, para.FlowDirection == System.Windows.FlowDirection.RightToLeft);

            var current = new List<TextRun>();
            // Flush runs exactly once per WPF paragraph, so the model and the editor always have
            // the same paragraph count.
            void Flush()
            {
                paragraphs.Add(WithAlign(basePara, align).WithRuns(Merge(current)));
                current = [];
            }
            // Runs may sit under Spans and Hyperlinks at any depth.
            foreach (var (inline, link) in FlattenLinks(para.Inlines, null))
            {
                if (inline is LineBreak)
                {
                    // A line break becomes a "\n" run that copies the previous run's formatting,
                    // so Merge can join it to its neighbour. A break at the very start copies the
                    // prototype run.
                    var prev = current.Count > 0 ? current[^1] : protoRun;
                    current.Add(prev with { Text = "\n" });
                    continue;
                }
                if (inline is not Run wr)
                {
                    continue;
                }
                // Runs round-trip with their model run; visible formatting is read
                // back from the WPF properties. Without a model run, the prototype
                // seeds the fields WPF has no slot for.
                var sp = wr.Tag as TextRun ?? protoRun;
                var baseline = wr.BaselineAlignment switch
                {
                    System.Windows.BaselineAlignment.Subscript => TextBaseline.Subscript,
                    System.Windows.BaselineAlignment.Superscript => TextBaseline.Superscript,
                    _ => TextBaseline.Normal,
                };
                // WPF FontSize → model points: undo the reduced-script size and
                // the density scale.
                var modelSize = wr.FontSize / (baseline == TextBaseline.Normal ? 1 : 0.65) / Math.Max(0.01, fontScale);
                var decorations = wr.TextDecorations ?? [];
                var fgBrush = wr.Foreground as SolidColorBrush;
                var fg = fgBrush?.Color;
                var color = sp.Color;
                var defaultFg = link != null ? WpfColors.ToColor("@hyperlink", theme) : defaultColor;
                // Keep the original token while it still resolves to the shown color.
                if (fg is { } c
                    && c != WpfColors.ToColor(sp.Color ?? (link != null ? "@hyperlink" : "@text"), theme))
                {
                    // When the shown colour equals the theme default for the context, the model
                    // stores no explicit colour, so the run keeps following the theme.
                    color = c == defaultFg ? null : WpfColors.FromColor(c);
                }
                var bgBrush = wr.Background as SolidColorBrush;
                // A solid background is read back as the colour shown. A background of another
                // brush kind keeps the model highlight, and no background clears it.
                var highlight = (bgBrush != null ? WpfColors.FromColor(bgBrush.Color) : null)
                    ?? (wr.Background == null ? null : sp.Highlight);
                current.Add(sp with
                {
                    Text = wr.Text,
                    Link = link?.Link,
                    LinkTooltip = link?.Tooltip,
                    LinkSameWindow = link?.SameWindow == true,
                    Bold = wr.FontWeight >= FontWeights.SemiBold,
                    Italic = wr.FontStyle == FontStyles.Italic || wr.FontStyle == FontStyles.Oblique,
                    Underline = decorations.Any(d => d.Location == TextDecorationLocation.Underline),
                    Strikethrough = decorations.Any(d => d.Location == TextDecorationLocation.Strikethrough),
                    Baseline = baseline,
                    FontSize = Math.Round(modelSize, 2),
                    // Only a FontFamily set locally replaces the run's own family.
                    FontFamily = wr.ReadLocalValue(TextElement.FontFamilyProperty) is FontFamily ff ? ff.Source : sp.FontFamily,
                    Color = color,
                    Highlight = highlight,
                    Language = FromXmlLanguage(wr.Language),
                });
            }
            Flush();
        }
        // An empty document still gives one paragraph with one empty run, never zero paragraphs.
        if (paragraphs.Count == 0)
        {
            paragraphs.Add(proto.WithRuns(new List<TextRun> { protoRun with { Text = "" } }));
        }
        return original.WithParagraphs(paragraphs);
    }

    // Flattens sections and lists, keeping the enclosing list and its depth.
    private static IEnumerable<(Paragraph P, System.Windows.Documents.List? L, int Depth)> FlatParagraphs(
        IEnumerable<Block> blocks, System.Windows.Documents.List? list, int depth)
    {
        foreach (var b in blocks)
        {
            switch (b)
            {
                case Paragraph p:
                    yield return (p, list, depth);
                    break;
                case Section s:
                    foreach (var x in FlatParagraphs(s.Blocks, list, depth)) { yield return x; }
                    break;
                case System.Windows.Documents.List l:
                    // Each ListItem's blocks sit one level deeper under this list. A nested List
                    // raises the depth again.
                    foreach (var item in l.ListItems)
                    {
                        foreach (var x in FlatParagraphs(item.Blocks, l, depth + 1)) { yield return x; }
                    }
                    break;
            }
        }
    }

    private static TextParagraph WithAlign(TextParagraph p, TextAlign a)
    {
        var c = p.WithRuns([]);
        c.Align = a;
        return c;
    }

    private static IEnumerable<(Inline Inline, HyperlinkSpec? Link)> FlattenLinks(
        InlineCollection inlines, HyperlinkSpec? link)
    {
        foreach (var i in inlines)
        {
            if (i is Span s)
            {
                // A nested span inherits the enclosing hyperlink unless it is a
                // hyperlink carrying its own link tag.
                var inner = i as Hyperlink is { } h
                    ? h.Tag as HyperlinkSpec ?? link : link;
                foreach (var x in FlattenLinks(s.Inlines, inner)) { yield return x; }
            }
            else
            {
                yield return (i, link);
            }
        }
    }

    /// <summary>
    /// Hyperlink wrapper carrying the link metadata in its Tag.
    /// </summary>
    public static Hyperlink NewHyperlink(Inline content, HyperlinkSpec link, bool underline)
    {
        var h = new Hyperlink(content)
        {
            Tag = link,
            ToolTip = link.Tooltip,
            TextDecorations = underline ? TextDecorations.Underline : null,
            Cursor = System.Windows.Input.Cursors.IBeam,
        };
        return h;
    }

    /// <summary>Removes the hyperlink wrapper, keeping the text.</summary>
    public static void Unwrap(Hyperlink hl)
    {
        var parent = (hl.Parent as Paragraph)?.Inlines ?? (hl.Parent as Span)?.Inlines;
        if (parent == null)
        {
            return;
        }
        // The inlines are copied first because they are moved out of hl while the loop runs.
        // Inserting each one before hl keeps the original order.
        foreach (var inner in hl.Inlines.ToList())
        {
            hl.Inlines.Remove(inner);
            parent.InsertBefore(hl, inner);
        }
        parent.Remove(hl);
    }

    /// <summary>
    /// Adjacent runs that differ only in text are joined. Empty runs are dropped unless one would
    /// be the only run, which keeps an empty paragraph's formatting.
    /// </summary>
    private static List<TextRun> Merge(List<TextRun> runs)
    {
        var result = new List<TextRun>();
        foreach (var r in runs)
        {
            if (result.Count > 0 && (result[^1] with { Text = "" }) == (r with { Text = "" }))
            {
                result[^1] = result[^1] with { Text = result[^1].Text + r.Text };
            }
            else if (r.Text.Length > 0 || result.Count == 0)
            {
                result.Add(r);
            }
        }
        return result;
    }
}
