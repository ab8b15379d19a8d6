/*
 * Converts inline formatting between three forms: the escaped XLIFF-style string with <g id> spans
 * and <br/> breaks, a list of InlineNode values, and an editable view that uses [[n]], [[/n]] and
 * [[br]] tokens. Parse turns the string into nodes and Serialize turns nodes back into the string.
 * ToPlainText, ToTokens, SpanIds and Conform all parse first, while FromTokens builds nodes itself
 * and then serializes them. Parse and FromTokens both track open span ids on a stack and close any
 * spans still open at the end, so the node lists they build always have balanced Open and Close
 * nodes.
 */
namespace NortaRo.Core.Localization;

/// <summary>One node of parsed inline markup.</summary>
public readonly record struct InlineNode(InlineNodeKind Kind, string Text = "", int Id = 0);

/// <summary>
/// Inline markup helpers. The single source of truth is the XLIFF-style serialized string
/// stored on slots; tokenized view and parser are thin adapters.
/// </summary>
public static class InlineMarkup {
    /// <summary>
    /// The '&amp;' is replaced first so that the ampersands added by the later entities are not
    /// escaped a second time. Null or empty input gives an empty string.
    /// </summary>
    public static string Escape(string plain) {
        if (string.IsNullOrEmpty(plain)) return string.Empty;
        return plain
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);
    }

    /// <summary>
    /// The '&amp;amp;' entity is decoded last so that a literal "&amp;amp;lt;" becomes "&amp;lt;"
    /// rather than "&lt;".
    /// </summary>
    public static string Unescape(string text) {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        return text
            .Replace("&lt;", "<", StringComparison.Ordinal)
            .Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&amp;", "&", StringComparison.Ordinal);
    }

    /// <summary>Parse the serialized XLIFF-style markup into nodes. Unknown tags are dropped.</summary>
    public static IReadOnlyList<InlineNode> Parse(string markup) {
        var nodes = new List<InlineNode>();
        if (string.IsNullOrEmpty(markup)) return nodes;
        // Each Open id is pushed here. A closing </g> takes its id from this stack, and a closing
        // tag with nothing open is dropped.
        var openIds = new Stack<int>();
        var text = new System.Text.StringBuilder();
        void FlushText() {
            if (text.Length == 0) return;
            // Text is collected raw and is unescaped only when a tag or the end of the input
            // interrupts it.
            nodes.Add(new InlineNode(InlineNodeKind.Text, Unescape(text.ToString())));
            text.Clear();
        }
        int i = 0;
        while (i < markup.Length) {
            char c = markup[i];
            if (c != '<') { text.Append(c); i++; continue; }
            int tagEnd = markup.IndexOf('>', i + 1);
            // A '<' with no later '>' is kept as literal text, together with the rest of the
            // input.
            if (tagEnd < 0) { text.Append(markup, i, markup.Length - i); break; }
            string tag = markup.Substring(i + 1, tagEnd - i - 1).Trim();
            i = tagEnd + 1;
            // Only "/g" counts as a closing tag. Any other closing tag falls through and is
            // discarded.
            if (tag.StartsWith('/')) {
                if (tag[1..].Trim() == "g" && openIds.Count > 0) { FlushText(); nodes.Add(new InlineNode(InlineNodeKind.Close, Id: openIds.Pop())); }
            } else if (tag == "br/" || tag == "br /" || tag == "br") {
                FlushText(); nodes.Add(new InlineNode(InlineNodeKind.Break));
            } else if (tag.StartsWith("g ", StringComparison.Ordinal) && !tag.EndsWith('/')) {
                int id = ReadId(tag);
                FlushText(); nodes.Add(new InlineNode(InlineNodeKind.Open, Id: id)); openIds.Push(id);
            }
        }
        FlushText();
        while (openIds.Count > 0) nodes.Add(new InlineNode(InlineNodeKind.Close, Id: openIds.Pop()));
        return nodes;
    }

    /// <summary>
    /// Takes the digits that follow "id=" after trimming quotes and spaces. For example, g id="12"
    /// x="y" gives 12. If there is no "id=" or no leading digits, the result is 0.
    /// </summary>
    private static int ReadId(string tag) {
        int q = tag.IndexOf("id=", StringComparison.Ordinal);
        if (q < 0) return 0;
        string rest = tag[(q + 3)..].Trim('"', '\'', ' ');
        string digits = new string(rest.TakeWhile(char.IsAsciiDigit).ToArray());
        return int.TryParse(digits, out int id) ? id : 0;
    }

    /// <summary>Serialize back to the XLIFF-style string (canonical stored form).</summary>
    public static string Serialize(IEnumerable<InlineNode> nodes) {
        var sb = new System.Text.StringBuilder();
        foreach (var n in nodes) {
            switch (n.Kind) {
                // Only text is escaped, and tag nodes are written in canonical form. A Parse then
                // Serialize round trip therefore turns "<br>" into "<br/>" and drops unknown tags.
                case InlineNodeKind.Text: sb.Append(Escape(n.Text)); break;
                case InlineNodeKind.Open: sb.Append("<g id=\"").Append(n.Id).Append("\">"); break;
                case InlineNodeKind.Close: sb.Append("</g>"); break;
                case InlineNodeKind.Break: sb.Append("<br/>"); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>Plain-text projection, used where formatting cannot be preserved.</summary>
    public static string ToPlainText(string markup) {
        var sb = new System.Text.StringBuilder();
        foreach (var n in Parse(markup)) {
            // Open and Close nodes add nothing, and a break becomes a newline.
            if (n.Kind == InlineNodeKind.Text) sb.Append(n.Text);
            else if (n.Kind == InlineNodeKind.Break) sb.Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>Editable token view: [[0]]bold[[/0]] ...</summary>
    public static string ToTokens(string markup) {
        var sb = new System.Text.StringBuilder();
        foreach (var n in Parse(markup)) {
            switch (n.Kind) {
                case InlineNodeKind.Text: sb.Append(n.Text); break;
                case InlineNodeKind.Open: sb.Append("[[").Append(n.Id).Append("]]"); break;
                case InlineNodeKind.Close: sb.Append("[[/").Append(n.Id).Append("]]"); break;
                case InlineNodeKind.Break: sb.Append("[[br]]"); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Build serialized markup from the editable token view. Line breaks in plain text become
    /// spaces; unclosed spans are closed at the end.
    /// </summary>
    public static string FromTokens(string text) {
        var nodes = new List<InlineNode>();
        // Windows line endings are normalized and the whole input is trimmed before scanning.
        string t = (text ?? string.Empty).Replace("\r\n", "\n").Trim();
        var buffer = new System.Text.StringBuilder();
        // Newlines in plain text become spaces, so a line break survives only as a [[br]] token.
        // Text is escaped later, by Serialize.
        void Flush() { if (buffer.Length > 0) { nodes.Add(new InlineNode(InlineNodeKind.Text, buffer.ToString().Replace('\n', ' '))); buffer.Clear(); } }
        var openIds = new Stack<int>();
        int i = 0;
        while (i < t.Length) {
            if (t[i] == '[' && i + 1 < t.Length && t[i + 1] == '[') {
                int end = t.IndexOf("]]", i + 2, StringComparison.Ordinal);
                // A "[[" with no closing "]]" falls through and is kept as text.
                if (end > 0) {
                    string inner = t.Substring(i + 2, end - i - 2).Trim();
                    if (inner == "br") { Flush(); nodes.Add(new InlineNode(InlineNodeKind.Break)); i = end + 2; continue; }
                    // The number after the slash must parse, but the closed id is taken from the
                    // stack. So "[[0]]a[[1]]b[[/0]]" closes span 1. A close token with nothing
                    // open stays as literal text.
                    if (inner.StartsWith('/') && int.TryParse(inner.AsSpan(1), out int cid) && openIds.Count > 0) {
                        Flush(); nodes.Add(new InlineNode(InlineNodeKind.Close, Id: openIds.Pop())); i = end + 2; continue;
                    }
                    if (int.TryParse(inner, out int oid)) {
                        Flush(); nodes.Add(new InlineNode(InlineNodeKind.Open, Id: oid)); openIds.Push(oid); i = end + 2; continue;
                    }
                }
            }
            // Unrecognized tokens such as "[[x]]" are copied into the text one character at a
            // time.
            buffer.Append(t[i]); i++;
        }
        Flush();
        while (openIds.Count > 0) nodes.Add(new InlineNode(InlineNodeKind.Close, Id: openIds.Pop()));
        return Serialize(nodes);
    }

    /// <summary>Span ids referenced as open tags in a markup string, in order of appearance.</summary>
    public static IReadOnlyList<int> SpanIds(string markup) =>
        Parse(markup).Where(n => n.Kind == InlineNodeKind.Open).Select(n => n.Id).ToList();

    /// <summary>
    /// Make translated markup reference only spans that exist in the source markup. Source
    /// spans missing from the result are reported in <paramref name="lostSpans"/>.
    /// </summary>
    public static string Conform(string translated, string source, out IReadOnlyList<int> lostSpans) {
        var valid = SpanIds(source).ToHashSet();
        var result = new List<InlineNode>();
        // This stack mirrors the open spans of the translation, so each Close is kept or dropped
        // together with its matching Open. The result stays balanced, and the text inside a
        // dropped span is kept.
        var keep = new Stack<bool>();
        foreach (var n in Parse(translated)) {
            if (n.Kind == InlineNodeKind.Open) {
                bool k = valid.Contains(n.Id);
                keep.Push(k);
                if (k) result.Add(n);
            } else if (n.Kind == InlineNodeKind.Close) {
                if (keep.Count > 0 && keep.Pop()) result.Add(n);
            } else result.Add(n);
        }
        var present = result.Where(n => n.Kind == InlineNodeKind.Open).Select(n => n.Id).ToHashSet();
        // Example: the source has spans 1 and 2, and the translation opens 1 and 3. Span 3 and its
        // close are removed, and lostSpans is [2]. Lost ids are sorted ascending.
        lostSpans = valid.Where(id => !present.Contains(id)).OrderBy(id => id).ToList();
        return Serialize(result);
    }
}
