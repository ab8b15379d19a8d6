/*
 * Turns pasted Markdown or clipboard HTML into a RichText made of TextParagraph objects that hold
 * formatted TextRun pieces. The Markdown path parses with Markdig and walks the block tree
 * recursively through Block, Inlines and AddRun. The HTML path scans tags with a regex and keeps a
 * stack of open tags, each entry holding the formatting it replaced; it emits runs through Text
 * and ends paragraphs through Flush. Both paths collect output in a Ctx, split newline-bearing
 * runs into extra paragraphs in Add, and finish with Ctx.Result. Input is cut to MaxChars, and new
 * work is skipped once MaxParagraphs paragraphs exist.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using NortaRo.Core.Model;
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace NortaRo.Core.Text;

using TableCell = Markdig.Extensions.Tables.TableCell;

/// <summary>
/// Converts clipboard HTML (Word, Docs, browsers) or Markdown into a formatted, native RichText.
/// </summary>
public static class RichTextImport
{
    /// <summary>
    /// Input longer than this is truncated by Limit, and LooksLikeMarkdown rejects it outright.
    /// </summary>
    public const int MaxChars = 300_000;
    /// <summary>
    /// Checked before each Markdown block and each HTML text chunk, so a block that is already
    /// being processed can still push the count past it.
    /// </summary>
    private const int MaxParagraphs = 5_000;

    /// <summary>
    /// Returns true for text of 3 to MaxChars characters if a line starts, after up to three
    /// spaces, with a heading, bullet, numbered item, quote or code fence, or if the text contains
    /// **bold**, [label](http link) or an _underscored_ word. For example, "# Title" matches, but
    /// "a - b" does not, because the dash is not at the start of a line.
    /// </summary>
    public static bool LooksLikeMarkdown(string text)
    {
        if (text.Length is <= 2 or > MaxChars) return false;
        // A pathological input hits the one-second timeout and throws RegexMatchTimeoutException,
        // which is not caught here.
        return System.Text.RegularExpressions.Regex.IsMatch(text,
            @"(^|\n)\s{0,3}(#{1,6}\s+\S|[-*+]\s+\S|\d+[.)]\s+\S|>\s*\S|```)|\*\*[^*\n]+\*\*|\[[^\]\n]+\]\(https?://[^)\s]+\)|(^|\s)_[^_\n]+_(\s|$)",
            System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds(1));
    }

    // ================= Markdown =================

    static readonly MarkdownPipeline Pipeline =
        // Raw HTML is disabled so imported markup can never become live content.
        new MarkdownPipelineBuilder().UseEmphasisExtras().UsePipeTables().UseAutoLinks().DisableHtml().Build();

    /// <summary>Markdown text -> formatted rich text. Never returns empty paragraph list.</summary>
    public static RichText FromMarkdown(string markdown, double baseSize = 18, string? color = null)
    {
        markdown = Limit(markdown);
        MarkdownDocument doc;
        // If Markdig throws ArgumentException, the first 20,000 characters are returned as
        // sanitized plain text, with newlines kept.
        try { doc = Markdig.Markdown.Parse(markdown, Pipeline); }
        catch (ArgumentException) { return RichText.FromPlain(Sanitize(markdown.Length > 20_000 ? markdown[..20_000] : markdown, true), baseSize, false, color); }

        // Top-level blocks start at list level 0 with no list context.
        var c = new Ctx(baseSize, color);
        foreach (var block in doc)
            Block(block, c, 0, null);
        return c.Result();
    }

    /// <summary>
    /// Indexed by heading level minus one, so with the default base size of 18 an h1 is 36 and an
    /// h6 is 18.9.
    /// </summary>
    static readonly double[] HeadingScale = { 2.0, 1.6, 1.35, 1.2, 1.1, 1.05 };
    const string CodeFont = "Consolas";

    /// <summary>
    /// Shared accumulator for both import paths. It holds the output paragraphs plus the base size
    /// and color that every run inherits.
    /// </summary>
    sealed class Ctx(double size, string? color)
    {
        public readonly List<TextParagraph> Paragraphs = new();
        public readonly double Size = size;
        public readonly string? Color = color;

        public RichText Result()
        {
            // Trailing paragraphs whose runs all have empty text are dropped. A single empty run
            // is then added if nothing is left, so callers never receive an empty paragraph list.
            while (Paragraphs.Count > 0 && Paragraphs[^1].Runs.All(r => r.Text.Length == 0))
                Paragraphs.RemoveAt(Paragraphs.Count - 1);
            if (Paragraphs.Count == 0) Paragraphs.Add(new TextParagraph { Runs = { new TextRun { Text = "", FontSize = Size, Color = Color } } });
            return new RichText { Paragraphs = Paragraphs };
        }
    }

    /// <summary>
    /// level is the list nesting depth. list carries the style and start number that paragraphs
    /// inside a list item take on.
    /// </summary>
    static void Block(Block b, Ctx c, int level, (ListStyle style, int start)? list)
    {
        if (c.Paragraphs.Count >= MaxParagraphs) return;
        switch (b)
        {
            case HeadingBlock h:
            {
                // Headings are bold with 8 units of space before them. Clamp keeps the scale index
                // within 0..5.
                var p = New(c); p.SpaceBefore = 8;
                Inlines(h.Inline, p, c, new Fmt(Bold: true, Size: c.Size * HeadingScale[Math.Clamp(h.Level - 1, 0, 5)]));
                Add(c, p);
                break;
            }
            case ParagraphBlock pa:
            {
                var p = New(c);
                // Every paragraph directly inside a list item becomes a list paragraph with a
                // hanging indent; at level 1, for example, IndentLeft is 48 and the first line
                // sits 20 to the left of it.
                if (list is { } l) { p.List = l.style; p.ListLevel = level; p.IndentLeft = 24 * (level + 1); p.FirstLineIndent = -20; p.ListStart = l.start; }
                Inlines(pa.Inline, p, c, new Fmt(Size: c.Size));
                Add(c, p);
                break;
            }
            case ListBlock lb:
            {
                var style = lb.IsOrdered ? ListStyle.Number : ListStyle.Bullet;
                // OrderedStart is text, so "3" gives 3, while bullets or unparsable values start
                // at 1.
                int start = int.TryParse(lb.OrderedStart, out var n) ? n : 1;
                bool first = true;
                foreach (var item in lb.OfType<ListItemBlock>())
                {
                    foreach (var child in item)
                        Block(child, c, level + (child is ListBlock ? 1 : 0), (style, first ? start : 1));
                    first = false;
                }
                break;
            }
            case QuoteBlock q:
                // Each child is rendered normally and then restyled by QuoteChild.
                foreach (var child in q) QuoteChild(child, c);
                break;
            case FencedCodeBlock or CodeBlock:
            {
                // Take(Count) is needed because the backing Lines array can hold more slots than
                // Count. Each source line becomes its own paragraph.
                var lines = ((LeafBlock)b).Lines.Lines.Take(((LeafBlock)b).Lines.Count).Select(l => l.Slice.ToString());
                foreach (var code in lines)
                {
                    var p = New(c);
                    // Code lines use the code font at 0.9 of the base size with a fixed highlight.
                    p.Runs.Add(new TextRun { Text = code, FontFamily = CodeFont, FontSize = c.Size * 0.9, Color = c.Color, Highlight = "#F1F3F4" });
                    Add(c, p);
                }
                break;
            }
            case Table t:
            {
                foreach (var row in t.OfType<TableRow>())
                {
                    var p = New(c);
                    // Tables are flattened to one paragraph per row: each cell's paragraph text is
                    // joined by spaces, and cells are joined by "  |  ", so cells "a" and "b" give
                    // "a  |  b".
                    var cells = row.OfType<TableCell>().Select(cell => string.Join(" ", cell.OfType<ParagraphBlock>().Select(pp => PlainOf(pp.Inline)))).ToList();
                    p.Runs.Add(new TextRun { Text = string.Join("  |  ", cells), FontSize = c.Size, Bold = row.IsHeader, Color = c.Color });
                    Add(c, p);
                }
                break;
            }
            // Horizontal rules produce no output.
            case ThematicBreakBlock:
                break;
            // Any other container is walked with the same level and list context.
            case ContainerBlock cb:
                foreach (var child in cb) Block(child, c, level, list);
                break;
        }
    }

    /// <summary>
    /// Renders the child with list context reset, then restyles every paragraph appended since
    /// start. Each gets a left indent of at least 24, and every run becomes italic. Because of
    /// Math.Max, nested quotes do not indent further.
    /// </summary>
    static void QuoteChild(Block child, Ctx c)
    {
        int start = c.Paragraphs.Count;
        Block(child, c, 0, null);
        for (int i = start; i < c.Paragraphs.Count; i++)
        {
            var p = c.Paragraphs[i];
            p.IndentLeft = Math.Max(p.IndentLeft, 24);
            for (int r = 0; r < p.Runs.Count; r++) p.Runs[r] = p.Runs[r] with { Italic = true };
        }
    }

    static TextParagraph New(Ctx c) => new();

    /// <summary>
    /// Ensures the paragraph has at least one run. If any run contains '\n', the paragraph is split
    /// there. For example, a run "ab\ncd" yields one paragraph with "ab" and a copy of the
    /// paragraph properties holding "cd". The copy has its list marker and hanging indent cleared,
    /// so a continuation line keeps its left indent but is not numbered again.
    /// </summary>
    static void Add(Ctx c, TextParagraph p)
    {
        if (p.Runs.Count == 0) p.Runs.Add(new TextRun { Text = "", FontSize = c.Size, Color = c.Color });
        if (!p.Runs.Any(r => r.Text.Contains('\n'))) { c.Paragraphs.Add(p); return; }
        var cur = p.WithRuns(new List<TextRun>());
        foreach (var r in p.Runs)
        {
            var parts = r.Text.Split('\n');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) { c.Paragraphs.Add(cur); cur = p.WithRuns(new List<TextRun>()); cur.List = ListStyle.None; cur.FirstLineIndent = 0; }
                // Empty pieces add no run unless the run contained no newline at all, so a blank
                // line between two breaks leaves a paragraph with no runs.
                if (parts[i].Length > 0 || i == 0 && parts.Length == 1) cur.Runs.Add(r with { Text = parts[i] });
            }
        }
        // Adds the piece after the last newline.
        if (cur.Runs.Count > 0) c.Paragraphs.Add(cur);
    }

    /// <summary>
    /// Immutable formatting state. Nested inlines derive a changed copy with `with`, so the
    /// parent's formatting is untouched when recursion returns.
    /// </summary>
    readonly record struct Fmt(bool Bold = false, bool Italic = false, bool Strike = false, string? Link = null, string? Font = null, double Size = 18, string? Highlight = null, bool Under = false);

    /// <summary>
    /// Walks inline children depth-first, threading the formatting down, and appends runs to p in
    /// document order.
    /// </summary>
    static void Inlines(ContainerInline? container, TextParagraph p, Ctx c, Fmt f)
    {
        if (container is null) return;
        foreach (var inline in container)
        {
            switch (inline)
            {
                case LiteralInline lit:
                    AddRun(p, c, lit.Content.ToString(), f);
                    break;
                case EmphasisInline e:
                {
                    // A '~' delimiter means strikethrough, a doubled delimiter such as ** means
                    // bold, and a single one means italic.
                    var f2 = e.DelimiterChar == '~' ? f with { Strike = true } : e.DelimiterCount >= 2 ? f with { Bold = true } : f with { Italic = true };
                    Inlines(e, p, c, f2);
                    break;
                }
                case CodeInline code:
                    AddRun(p, c, code.Content, f with { Font = CodeFont, Size = f.Size * 0.9, Highlight = "#F1F3F4" });
                    break;
                // Images become "[alt text]" as plain text. This case must come before the general
                // LinkInline case, which would otherwise match images too.
                case LinkInline { IsImage: true } img:
                    AddRun(p, c, $"[{PlainOf(img)}]", f);
                    break;
                case LinkInline link:
                    // The link text keeps its inner formatting. An unsafe URL makes Link null, so
                    // the text imports without a link.
                    Inlines(link, p, c, f with { Link = SafeUrl(link.Url) });
                    break;
                case AutolinkInline auto:
                    AddRun(p, c, auto.Url, f with { Link = SafeUrl(auto.Url) });
                    break;
                case LineBreakInline br:
                    // A hard break becomes "\n", which Add later turns into a new paragraph; a
                    // soft break becomes a space.
                    AddRun(p, c, br.IsHard ? "\n" : " ", f);
                    break;
                case ContainerInline ci:
                    Inlines(ci, p, c, f);
                    break;
            }
        }
    }

    /// <summary>
    /// Flattens inline content to plain text: line breaks become spaces, and any other inline kind
    /// contributes nothing.
    /// </summary>
    static string PlainOf(ContainerInline? ci)
    {
        if (ci is null) return "";
        var sb = new StringBuilder();
        foreach (var i in ci) sb.Append(i switch { LiteralInline l => l.Content.ToString(), CodeInline k => k.Content, ContainerInline c => PlainOf(c), LineBreakInline => " ", _ => "" });
        return sb.ToString();
    }

    /// <summary>
    /// Text is sanitized with newlines kept, and the size is rounded to one decimal, so 18 × 0.9
    /// gives 16.2. Links are always underlined.
    /// </summary>
    static void AddRun(TextParagraph p, Ctx c, string text, Fmt f)
    {
        if (text.Length == 0) return;
        text = Sanitize(text, true);
        p.Runs.Add(new TextRun { Text = text, Bold = f.Bold, Italic = f.Italic, Strikethrough = f.Strike, Link = f.Link, FontFamily = f.Font, FontSize = Math.Round(f.Size, 1), Color = c.Color, Highlight = f.Highlight, Underline = f.Link != null || f.Under });
    }

    // ---------------- Shared sanitization ----------------

    /// <summary>Only real web/email addresses become links, never script/file/javascript URLs.</summary>
    public static string? SafeUrl(string? url)
    {
        // Accepts only absolute http, https or mailto URIs and returns the normalized AbsoluteUri.
        // "javascript:alert(1)" or a relative "/page" gives null.
        if (string.IsNullOrWhiteSpace(url)) return null;
        url = url.Trim();
        return Uri.TryCreate(url, UriKind.Absolute, out var u)
            && (u.Scheme is "http" or "https" or "mailto") ? u.AbsoluteUri : null;
    }

    static string Limit(string s) => s.Length <= MaxChars ? s : s[..MaxChars];

    /// <summary>
    /// Drops tabs and control characters but keeps '\n' when allowNewline is set, so "\r\n" becomes
    /// "\n".
    /// </summary>
    static string Sanitize(string s, bool allowNewline)
        => new(s.Where(ch => ch != '\t' && (allowNewline && ch == '\n' || !char.IsControl(ch))).ToArray());

    // ================= HTML =================

    static readonly Regex TagRx = new(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:\s+[^<>]*?)?)\s*(/?)>|<!--.*?-->|<!\[CDATA\[.*?\]\]>|<[!?][^>]*>",
        RegexOptions.Compiled | RegexOptions.Singleline, TimeSpan.FromSeconds(2));
    /// <summary>
    /// Matches name=value pairs; the value lands in group 2 if double-quoted, group 3 if
    /// single-quoted, or group 4 if unquoted.
    /// </summary>
    static readonly Regex AttrRx = new(@"([a-zA-Z_:][-a-zA-Z0-9_:.]*)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+))",
        RegexOptions.Compiled, TimeSpan.FromSeconds(1));

    /// <summary>Extract the fragment between Word/Docs clipboard markers, falling back to whole body.</summary>
    public static string ExtractFragment(string cfHtml)
    {
        int s = cfHtml.IndexOf("<!--StartFragment-->", StringComparison.Ordinal);
        int e = cfHtml.IndexOf("<!--EndFragment-->", StringComparison.Ordinal);
        if (s >= 0 && e > s) return cfHtml[(s + "<!--StartFragment-->".Length)..e];
        // Without the markers, the result runs from "<body" onward, or is the whole input if there
        // is no body tag.
        int b = cfHtml.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
        return b < 0 ? cfHtml : cfHtml[b..];
    }

    /// <summary>Clipboard HTML fragment -> formatted text. Inline tags become runs; block tags become paragraphs.</summary>
    public static RichText FromHtml(string html, double baseSize = 18, string? color = null)
    {
        // The fragment is extracted before truncating, so MaxChars applies to the content actually
        // used.
        html = Limit(ExtractFragment(html));
        var c = new Ctx(baseSize, color);
        var cur = new TextParagraph();
        // Each entry pairs an open tag with the formatting active before it, so its closing tag
        // can restore that formatting.
        var stack = new List<(string tag, Fmt prev, string? extra)>();
        var fmt = new Fmt(Size: baseSize);
        // One entry per open list: whether it is ordered, and how many items it has seen so far.
        var lists = new Stack<(bool ordered, int n)>();
        int skipDepth = 0; // inside style/script/iframe etc.
        int pos = 0;
        foreach (Match m in TagRx.Matches(html))
        {
            // Text between the previous tag and this one is emitted with the current formatting.
            if (m.Index > pos) Text(html[pos..m.Index], ref cur, ref c, ref fmt, ref skipDepth);
            pos = m.Index + m.Length;
            // Comments, CDATA and declarations have no tag-name group and are skipped.
            if (!m.Groups[2].Success) continue; // comment / CDATA / doctype
            bool closing = m.Groups[1].Value == "/";
            var tag = m.Groups[2].Value.ToLowerInvariant();
            string attrs = m.Groups[3].Value;

            switch (tag)
            {
                // The content of these elements is ignored by depth counting. A self-closing form
                // such as <svg/> does not raise the depth.
                case "script" or "style" or "iframe" or "object" or "title" or "head" or "math" or "template" or "noscript" or "svg":
                    if (closing) skipDepth = Math.Max(0, skipDepth - 1);
                    else if (m.Groups[4].Value != "/") skipDepth++;
                    continue;
            }
            if (skipDepth > 0) continue;

            if (!closing)
            {
                switch (tag)
                {
                    // The newline run is split into a new paragraph by Add during Flush.
                    case "br": cur.Runs.Add(new TextRun { Text = "\n", FontSize = fmt.Size }); continue;
                    case "p" or "div" or "pre" or "section" or "article" or "tr" or "blockquote" or "table":
                        // Block tags end the current paragraph and are pushed without changing the
                        // formatting.
                        Flush(ref cur, c); Push(tag, null); continue;
                    case "h1" or "h2" or "h3" or "h4" or "h5" or "h6":
                        // tag[1] - '1' maps "h3" to index 2, giving 1.35 times the base size.
                        Flush(ref cur, c); Push(tag, fmt with { Bold = true, Size = baseSize * HeadingScale[tag[1] - '1'] }); continue;
                    case "ul" or "ol":
                        Flush(ref cur, c); lists.Push((tag == "ol", 0)); Push(tag, null); continue;
                    case "li":
                        Flush(ref cur, c);
                        // Pops the innermost list counter, increments it and pushes it back. For
                        // example, the second li in an ol becomes (true, 2) with ListStart 2. An
                        // li outside any list starts a bullet counter.
                        var (ord, n) = lists.Count > 0 ? lists.Pop() : (false, 0);
                        if (lists.Count >= 0) lists.Push((ord, n + 1));
                        cur = new TextParagraph { List = ord ? ListStyle.Number : ListStyle.Bullet, ListLevel = Math.Max(0, lists.Count - 1), IndentLeft = 24 * Math.Max(1, lists.Count), FirstLineIndent = -20, ListStart = n + 1 };
                        Push(tag, null);
                        continue;
                    case "strong" or "b":
                        Push(tag, fmt with { Bold = true }); continue;
                    case "em" or "i" or "cite" or "dfn":
                        Push(tag, fmt with { Italic = true }); continue;
                    case "u" or "ins":
                        Push(tag, fmt with { Under = true }); continue;
                    case "del" or "s" or "strike":
                        Push(tag, fmt with { Strike = true }); continue;
                    case "code" or "tt" or "kbd" or "samp":
                        Push(tag, fmt with { Font = CodeFont, Size = fmt.Size * 0.9 }); continue;
                    case "a":
                        // The href is entity-decoded by Attr and then filtered by SafeUrl.
                        Push(tag, fmt with { Link = SafeUrl(Attr(attrs, "href")) }); continue;
                    case "span" or "font":
                        // Reads only the inline style: font-weight bold or 600–900 (for example
                        // "font-weight:700"), italic, underline and line-through.
                        var css = Attr(attrs, "style") ?? "";
                        var nf = fmt;
                        if (Regex.IsMatch(css, @"font-weight\s*:\s*(bold|[6-9]00)", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))) nf = nf with { Bold = true };
                        if (Regex.IsMatch(css, @"font-style\s*:\s*italic", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))) nf = nf with { Italic = true };
                        if (Regex.IsMatch(css, @"text-decoration[^;]*underline", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))) nf = nf with { Under = true };
                        if (Regex.IsMatch(css, @"text-decoration[^;]*line-through", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))) nf = nf with { Strike = true };
                        Push(tag, nf); continue;
                    default:
                        // Unknown non-self-closing tags are still pushed so that their closing tag
                        // finds a matching entry.
                        if (m.Groups[4].Value != "/") Push(tag, null);
                        continue;
                }
            }
            // closing tag: restore formatting (Word leaves unbalanced tags)
            int at = stack.FindLastIndex(s => s.tag == tag);
            // A closing tag with no matching open entry is ignored. Otherwise every entry above
            // the match is discarded too, so an unclosed inner <b> ends with its enclosing <p>.
            if (at < 0) continue;
            var prev = stack[at].prev;
            stack.RemoveRange(at, stack.Count - at);
            // Closing block tags end the paragraph.
            if (tag is "p" or "div" or "pre" or "section" or "article" or "tr" or "li" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "blockquote" or "table") Flush(ref cur, c);
            if (tag is "ul" or "ol" && lists.Count > 0) lists.Pop();
            // Restores the formatting from before the matched tag opened.
            fmt = prev;
        }
        // Text after the last tag still counts, and the final Flush emits the last paragraph.
        if (pos < html.Length) Text(html[pos..], ref cur, ref c, ref fmt, ref skipDepth);
        Flush(ref cur, c);
        return c.Result();

        // Local helper sharing stack and fmt with FromHtml. It records the current formatting
        // before optionally replacing it.
        void Push(string tag, Fmt? next)
        {
            stack.Add((tag, fmt, null));
            if (next.HasValue) fmt = next.Value;
        }
    }

    /// <summary>
    /// The paragraph is added only if some run has non-whitespace text, so paragraphs holding only
    /// whitespace or line breaks are dropped. cur is always reset.
    /// </summary>
    static void Flush(ref TextParagraph cur, Ctx c)
    {
        if (cur.Runs.Count > 0 && cur.Runs.Any(r => r.Text.Trim().Length > 0)) Add(c, cur);
        cur = new TextParagraph();
    }

    /// <summary>
    /// Decodes entities, sanitizes, and collapses whitespace, including non-breaking spaces, to
    /// single spaces as HTML rendering would. For example, "&amp;amp;\n  x" becomes "&amp; x".
    /// Leading space is trimmed at the start of a paragraph.
    /// </summary>
    static void Text(string raw, ref TextParagraph cur, ref Ctx c, ref Fmt fmt, ref int skipDepth)
    {
        if (skipDepth > 0 || c.Paragraphs.Count >= MaxParagraphs) return;
        var text = WebUtility.HtmlDecode(raw);
        text = Regex.Replace(Sanitize(text, true), "[\\s\u00A0]+", " ");
        if (text.Length == 0) return;
        if (cur.Runs.Count == 0) text = text.TrimStart();
        if (text.Length == 0) return;
        cur.Runs.Add(new TextRun
        {
            Text = text,
            Bold = fmt.Bold, Italic = fmt.Italic, Strikethrough = fmt.Strike,
            Underline = fmt.Link != null || fmt.Under, Link = fmt.Link,
            FontFamily = fmt.Font, FontSize = Math.Round(fmt.Size, 1), Color = c.Color, Highlight = fmt.Highlight
        });
    }

    /// <summary>
    /// Returns the entity-decoded value of the first attribute whose name matches
    /// case-insensitively, or null if there is none.
    /// </summary>
    static string? Attr(string attrs, string name)
    {
        foreach (Match m in AttrRx.Matches(attrs))
            if (m.Groups[1].Value.Equals(name, StringComparison.OrdinalIgnoreCase))
                return WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value);
        return null;
    }

}
