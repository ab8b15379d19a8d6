using System.Text.RegularExpressions;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Builds "mailto:" links for buttons: the recipients, subject, and body a
/// learner's mail client opens.
/// </summary>
public static partial class MailtoBuilder
{
    /// <summary>
    /// Exactly one '@' is required, with no whitespace, quotes or the characters that split a list
    /// or begin a mailto query or fragment.
    /// </summary>
    [GeneratedRegex(@"^[^\s<>""'\\@,;?#]+@[^\s<>""'\\@,;?#]+$")]
    private static partial Regex AddressPattern();

    /// <summary>
    /// The addresses in a recipient list, in order: split on semicolons and
    /// commas, trimmed of whitespace, and kept only when they look like an
    /// address.
    /// </summary>
    public static IReadOnlyList<string> Recipients(string? to) =>
        (to ?? string.Empty).Split([';', ','], StringSplitOptions.RemoveEmptyEntries)
            .Select(a => a.Trim())
            .Where(a => AddressPattern().IsMatch(a))
            .ToList();

    /// <summary>
    /// A well-formed mailto link for the recipients (a comma list, as
    /// RFC 6068 writes them), or null when none is a well-formed address.
    /// The subject and body, when non-empty, follow in that order, each
    /// percent-encoded, with line breaks as CRLF.
    /// </summary>
    public static string? Build(string? to, string? subject, string? body)
    {
        var recipients = Recipients(to);
        if (recipients.Count == 0) return null;
        var fields = new List<string>();
        if (!string.IsNullOrEmpty(subject)) fields.Add("subject=" + Encode(subject));
        if (!string.IsNullOrEmpty(body)) fields.Add("body=" + Encode(body));
        // Only '%' needs escaping in an address, since the pattern already rejects '?', '#' and
        // the other delimiters.
        return "mailto:" + string.Join(",", recipients.Select(r => r.Replace("%", "%25", StringComparison.Ordinal)))
            + (fields.Count > 0 ? "?" + string.Join("&", fields) : string.Empty);
    }

    // Percent-encodes all but the unreserved ASCII set, after turning line
    // breaks into CRLF as RFC 6068 asks.
    private static string Encode(string text) =>
        Uri.EscapeDataString(text.Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace("\n", "\r\n", StringComparison.Ordinal));
}
