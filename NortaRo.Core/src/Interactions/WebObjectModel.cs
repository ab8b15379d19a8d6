using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Interactions;

/// <summary>Sandbox composition and URL rules for the Web slide object, in one place.</summary>
public static class WebObjectModel
{
    /// <summary>The sandbox attribute for the web object. A page only ever gets what is listed here;
    /// an empty string means everything stays denied.</summary>
    public static string SandboxAttribute(WebSandbox s)
    {
        var tokens = new List<string>();
        // Each flag adds only its own tokens; flags not listed add nothing.
        if (s.HasFlag(WebSandbox.Scripts)) tokens.Add("allow-scripts");
        if (s.HasFlag(WebSandbox.SameOrigin)) tokens.Add("allow-same-origin");
        if (s.HasFlag(WebSandbox.Forms)) tokens.Add("allow-forms");
        // Popups adds two tokens so opened windows are not bound by this sandbox.
        if (s.HasFlag(WebSandbox.Popups)) tokens.Add("allow-popups allow-popups-to-escape-sandbox");
        if (s.HasFlag(WebSandbox.Downloads)) tokens.Add("allow-downloads");
        // Native alert/confirm/prompt popups.
        if (s.HasFlag(WebSandbox.Modals)) tokens.Add("allow-modals");
        return string.Join(' ', tokens);
    }

    /// <summary>An absolute http(s) address that also passes the hyperlink safety check.</summary>
    public static bool IsEmbeddableUrl(string? url)
        => Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)
           && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
           && HyperlinkTarget.IsSafeWeb(url);

    /// <summary>Normalizes an author-entered address: trims it, and supplies a missing scheme so typing
    /// "example.com" lands on the site instead of being rejected. Null means the text is not an address
    /// the embed will navigate.</summary>
    public static string? NormalizeUrl(string? input)
    {
        var text = (input ?? string.Empty).Trim();
        if (text.Length == 0) return null;
        // Any colon counts as a scheme, so "localhost:8080" is left as is and then fails the
        // http(s) test.
        if (!text.Contains(':')) text = "https://" + text;
        return IsEmbeddableUrl(text) ? text : null;
    }

    /// <summary>
    /// Only the literal http scheme counts; unparseable or https addresses are not insecure.
    /// </summary>
    public static bool IsInsecure(string? url)
        => url?.TrimStart().StartsWith("http://", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>A short human read of what the object shows.</summary>
    public static string Describe(WebObject w) => w.Source switch
    {
        WebSourceKind.Package => string.IsNullOrEmpty(w.PackageAssetId) ? "No package" : "Local page: " + w.Entry,
        WebSourceKind.Html => string.IsNullOrEmpty(w.HtmlAssetId) ? "No HTML code" : "HTML code",
        _ => Uri.TryCreate(w.Url?.Trim(), UriKind.Absolute, out var uri) ? uri.Host : string.IsNullOrWhiteSpace(w.Url) ? "No address" : w.Url!,
    };
}
