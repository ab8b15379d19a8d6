using System.Net;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Helpers for the code of "Embedded HTML" objects: telling a full page from
/// a fragment, wrapping a fragment into a page and back, reading the page
/// title, and describing the code.
/// </summary>
public static partial class HtmlCode
{
    /// <summary>The resource the published course carries the code in.</summary>
    public const string FileName = "html-code.html";

    /// <summary>Sanity cap on the code; a page this size is an accident, not an embed.</summary>
    public const int MaxLength = 2_000_000;

    /// <summary>
    /// Starter code: short and copy-paste-shaped, so an empty object has
    /// something a user wants to throw away and a reader knows the shape.
    /// </summary>
    public const string Starter =
        """
        <style>
          body { font-family: system-ui, sans-serif; margin: 16px; color: #1f2937; }
          .card { padding: 16px 20px; border-radius: 12px; background: #eef2ff; }
        </style>
        <div class="card">
          <h2>Hello!</h2>
          <p>Write or paste HTML here: a fragment like this one, or a whole page from &lt;!doctype html&gt; to &lt;/html&gt;.</p>
        </div>

        """;

    /// <summary>Markers around a fragment wrapped into a page.</summary>
    private const string FragmentStart = "<!-- nortaro:fragment -->";
    private const string FragmentEnd = "<!-- /nortaro:fragment -->";

    /// <summary>
    /// Whether <paramref name="code"/> carries its own page skeleton: it
    /// starts with a doctype or an html element (after comments and BOM),
    /// so it is delivered and loaded verbatim instead of being wrapped.
    /// </summary>
    public static bool IsFullDocument(string? code)
    {
        // Whitespace, a BOM and leading comments do not count, so a page that opens with a comment
        // is still recognised as complete.
        string rest = SkipLeading(code ?? string.Empty);
        return rest.StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase)
            || HtmlOpen().IsMatch(rest);
    }

    /// <summary>
    /// The complete page for the code: verbatim when it is a full document,
    /// wrapped in a minimal skeleton when it is a fragment.
    /// </summary>
    public static string ToDocument(string? code, string? title = null)
    {
        code ??= string.Empty;
        // A full document is returned untouched and gets no title or markers, so ToEditable later
        // returns it whole.
        if (IsFullDocument(code)) return code;
        // The title is HTML-encoded so that characters such as angle brackets in a name cannot
        // break the head markup.
        string heading = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(title) ? "Embedded HTML" : title.Trim());
        var page = new System.Text.StringBuilder();
        page.Append("<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n<meta charset=\"utf-8\">\n")
            .Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n")
            .Append("<title>").Append(heading).Append("</title>\n</head>\n<body>\n")
            .Append(FragmentStart).Append('\n')
            .Append(code.TrimEnd('\r', '\n')).Append('\n')
            .Append(FragmentEnd).Append('\n')
            .Append("</body>\n</html>\n");
        return page.ToString();
    }

    /// <summary>
    /// The code as the editor should show it: the fragment marker pair that
    /// <see cref="ToDocument"/> wraps around a fragment is stripped, and only
    /// the fragment between them is returned.
    /// </summary>
    public static string ToEditable(string? stored)
    {
        stored ??= string.Empty;
        int open = stored.IndexOf(FragmentStart, StringComparison.Ordinal);
        // The last end marker is searched so a fragment that itself contains the end marker text
        // stays whole.
        int close = stored.LastIndexOf(FragmentEnd, StringComparison.Ordinal);
        // Without a properly ordered marker pair the stored code is returned as it is.
        if (open < 0 || close < open) return stored;
        string body = stored[(open + FragmentStart.Length)..close];
        if (body.StartsWith("\r\n", StringComparison.Ordinal)) body = body[2..];
        else if (body.StartsWith('\n')) body = body[1..];
        return body.TrimEnd('\r', '\n') + '\n';
    }

    /// <summary>
    /// The text of the page's &lt;title&gt;, decoded and with whitespace
    /// collapsed, or null when there is none or it is empty.
    /// </summary>
    public static string? FindTitle(string? html)
    {
        if (string.IsNullOrEmpty(html)) return null;
        var match = TitleTag().Match(html);
        if (!match.Success) return null;
        string title = Regex.Replace(WebUtility.HtmlDecode(match.Groups[1].Value), @"\s+", " ").Trim();
        return title.Length == 0 ? null : title;
    }

    /// <summary>
    /// A short human summary of the code for the panel: how a fragment will
    /// apply, how long it is, or that it is empty.
    /// </summary>
    public static string Describe(string? code)
    {
        code ??= string.Empty;
        if (code.Trim().Length == 0) return "Empty";
        // Trailing line breaks are ignored, so code ending in a newline is not counted as one line
        // longer.
        int lines = code.TrimEnd('\r', '\n').Split('\n').Length;
        string kind = IsFullDocument(code) ? "Complete HTML page" : "HTML fragment: wrapped in a page when saved";
        return $"{kind} · {lines} line{(lines == 1 ? "" : "s")}";
    }

    private static string SkipLeading(string s)
    {
        int i = 0;
        if (s.Length > 0 && s[0] == '\ufeff') i = 1;
        while (true)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (!string.CompareOrdinal(s, i, "<!--", 0, 4).Equals(0)) break;
            int end = s.IndexOf("-->", i + 4, StringComparison.Ordinal);
            // An unclosed comment leaves no content, so the code is not treated as a full
            // document.
            if (end < 0) return string.Empty;
            i = end + 3;
        }
        return s[i..];
    }

    /// <summary>
    /// The html tag must be followed by whitespace or '&gt;', so a tag such as &lt;htmlfoo&gt; does
    /// not count as a page.
    /// </summary>
    [GeneratedRegex(@"^<html[\s>]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex HtmlOpen();

    /// <summary>
    /// Lazy matching with Singleline takes the first title, even when it spans lines.
    /// </summary>
    [GeneratedRegex(@"<title[^>]*>(.*?)</title\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant)]
    private static partial Regex TitleTag();
}
