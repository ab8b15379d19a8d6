using System.Text.RegularExpressions;

namespace NortaRo.Core.Text;

/// <summary>
/// A hyperlink destination in the editor's own address format. Well-formed addresses
/// (not labels), so nothing has to guess and nothing can collide with a web URL:
///
///   <c>https://example.com/page</c>    external web address (just the normal URL,
///                                      still opening in the system browser)
///   <c>slide:SlideId</c>               jump to a slide by its id
///   <c>resource:FileName</c>           open a supporting file, carried on export
///   <c>mailto:addr</c>                 email link (also the shape of a bare address)
///
/// Kept here so adding a kind is one enum value and one branch, not something threaded
/// through every place that formats or parses a link.
/// </summary>
public sealed record HyperlinkTarget(LinkKind Kind, string Value)
{
    /// <summary>
    /// Prefixes are matched case-insensitively on parse, so "Slide:" and "SLIDE:" read back as
    /// slide links too.
    /// </summary>
    public const string SlidePrefix = "slide:";
    public const string ResourcePrefix = "resource:";
    public const string MailtoPrefix = "mailto:";
    private static readonly Regex s_email =
        new(@"^[^\s@<>""]+@[^\s@<>""]+\.[^\s@<>""]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// A leading letter, then letters, digits, '+', '.' or '-', then ':'. "javascript:" and "tel:"
    /// match; "example.com/page" has no ':' and does not.
    /// </summary>
    private static readonly Regex s_scheme =
        new(@"^[a-z][a-z0-9+.-]*:", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>The text to store as a run's link, so the marker survives save/load.</summary>
    public string ToLink() => Kind switch
    {
        LinkKind.Slide => SlidePrefix + Value,
        LinkKind.Resource => ResourcePrefix + Value,
        LinkKind.Email => MailtoPrefix + Value,
        _ => Value,
    };

    /// <summary>Recognises a stored link; anything that is not a recognised marker is a
    /// plain web address, which is how links made before this existed keep working.</summary>
    public static HyperlinkTarget? Parse(string? link)
    {
        if (string.IsNullOrWhiteSpace(link))
            return null;
        // Trimmed before the prefix checks, so a leading space cannot make a slide link parse as a
        // web address.
        var l = link.Trim();
        if (l.StartsWith(SlidePrefix, StringComparison.OrdinalIgnoreCase))
            return new HyperlinkTarget(LinkKind.Slide, l[SlidePrefix.Length..]);
        if (l.StartsWith(ResourcePrefix, StringComparison.OrdinalIgnoreCase))
            return new HyperlinkTarget(LinkKind.Resource, l[ResourcePrefix.Length..]);
        if (l.StartsWith(MailtoPrefix, StringComparison.OrdinalIgnoreCase))
            return new HyperlinkTarget(LinkKind.Email, l[MailtoPrefix.Length..]);
        // Anything without a known prefix is Web, so the check order decides the kind. The value
        // after a prefix may be empty.
        return new HyperlinkTarget(LinkKind.Web, l);
    }

    // ---- validation ----

    /// <summary>Builds a target of the requested kind without pretending a bare word is
    /// a web URL. For Web the input must look like a web address (or gets <c>https://</c>
    /// added); an email kind accepts an address with or without the <c>mailto:</c>; a slide
    /// or resource link requires a non-empty identifying name. Returns null when the input
    /// is not good enough, which is how the UI refuses to store a broken link.</summary>
    public static HyperlinkTarget? FromInput(LinkKind kind, string? input)
    {
        var v = (input ?? string.Empty).Trim();
        if (v.Length == 0)
            return null;

        switch (kind)
        {
            case LinkKind.Slide:
            case LinkKind.Resource:
                return new HyperlinkTarget(kind, v);

            case LinkKind.Email:
                if (v.StartsWith(MailtoPrefix, StringComparison.OrdinalIgnoreCase))
                    v = v[MailtoPrefix.Length..];
                // The '?' part (such as "?subject=Hi") stays in the stored value, but only the
                // address before it has to match.
                return s_email.IsMatch(v.Split('?')[0]) ? new HyperlinkTarget(LinkKind.Email, v) : null;

            default: // Web
                if (!s_scheme.IsMatch(v) && !v.StartsWith('/') && !v.StartsWith('.') && !v.StartsWith('#'))
                    v = "https://" + v;
                return IsSafeWeb(v) ? new HyperlinkTarget(LinkKind.Web, v) : null;
        }
    }

    /// <summary>True when a web link may be offered or opened: no control characters,
    /// and either an http/https address with something after the scheme, a <c>tel:</c>
    /// link, or an address without a scheme. Any other scheme is refused.</summary>
    public static bool IsSafeWeb(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;
        var u = url.Trim();
        if (u.Any(char.IsControl))
            return false;
        if (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return u.Length > "https://".Length;
        if (u.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            return true;
        // Reaching here means no http, https or tel prefix. Only text without any scheme passes.
        return !s_scheme.IsMatch(u); // a dangerous or unknown scheme stays refused
    }

    /// <summary>
    /// Checks the stored form. Slide and resource links need only a non-empty value after the
    /// prefix.
    /// </summary>
    public static bool IsSafe(string? link)
    {
        var t = Parse(link);
        if (t is null) return false;
        return t.Kind switch
        {
            LinkKind.Web => IsSafeWeb(t.Value),
            LinkKind.Email => s_email.IsMatch(t.Value.Split('?')[0]),
            _ => t.Value.Length > 0,
        };
    }
}
