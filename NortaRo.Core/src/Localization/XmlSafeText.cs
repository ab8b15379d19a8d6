namespace NortaRo.Core.Localization;

using System.Text;

/// <summary>
/// Removes the characters that are illegal in XML 1.0 (and, by extension, in XLIFF and OpenXML).
/// Project content is open text that may contain Word viewer artefacts, stray control characters
/// or lone UTF-16 surrogates; a single one of them makes <c>XDocument.Save</c> and Open XML writers
/// throw and the whole export fail.
/// </summary>
public static class XmlSafeText
{
    /// <summary>Returns the text with the XML-illegal characters removed (the original instance when there are none).</summary>
    public static string Clean(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        // The scan runs first so that clean text, the common case, is returned with no allocation.
        int firstBad = FirstIllegal(text);
        if (firstBad < 0)
        {
            return text;
        }

        // Everything before the first bad index is known to be legal and is copied in one go.
        StringBuilder sb = new(text.Length);
        sb.Append(text, 0, firstBad);
        for (int i = firstBad; i < text.Length; i++)
        {
            char c = text[i];
            // A valid surrogate pair is kept as a whole; a high surrogate with no low surrogate
            // after it is dropped on its own.
            if (char.IsHighSurrogate(c))
            {
                if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append(c).Append(text[i + 1]);
                    i++;
                }

                continue;
            }

            // This is reached only for a low surrogate with no high surrogate before it, since a
            // valid pair was consumed above.
            if (char.IsLowSurrogate(c))
            {
                continue;
            }

            // Vertical tab and form feed are replaced by a space instead of being dropped.
            if (c == '\v' || c == '\f')
            {
                // Spaces here keep words that were divided by a page or tab break apart; for
                // example "a\fb" becomes "a b" and not "ab".
                sb.Append(' ');
                continue;
            }

            if (IsLegal(c))
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>True when the string holds nothing XML 1.0 cannot represent.</summary>
    public static bool IsClean(string? text) => string.IsNullOrEmpty(text) || FirstIllegal(text) < 0;

    private static int FirstIllegal(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsHighSurrogate(c))
            {
                if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    i++;
                    continue;
                }

                return i;
            }

            // A lone low surrogate falls in the range IsLegal accepts, so it has to be tested
            // separately.
            if (char.IsLowSurrogate(c) || !IsLegal(c))
            {
                return i;
            }
        }

        return -1;
    }

    // XML 1.0 Char production: #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD].
    private static bool IsLegal(char c) => c is '\t' or '\n' or '\r'
        || (c >= ' ' && c <= '\uD7FF') || (c >= '\uE000' && c <= '\uFFFD');
}
