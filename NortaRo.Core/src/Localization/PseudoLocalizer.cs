using System.Text.RegularExpressions;

namespace NortaRo.Core.Localization;

/// <summary>Pseudo-localisation: changes the shape of every bit of text without
/// translating it. The classic accents-and-pads trick, here applied one level
/// up — to a whole slide's markup, not one string at a time, so the
/// markup survives intact: runs, breaks, and the `%Var%`
/// tokens, whose names are identifiers and must not be accented.
///
/// Two defects ship in nearly every localised course without this: text that
/// overflows its box once its language runs longer than the English, and text
/// that still says English because somebody hard-coded it in one place.</summary>
public static partial class PseudoLocalizer
{
    /// <summary>
    /// The pseudo-locale's language code. IsPseudo matches it case-insensitively.
    /// </summary>
    public const string Code = "qps-ploc";

    /// <summary>How much longer than the source. Translated text is rarely shorter
    /// than English, and German runs 30–50% longer — so a course that still fits at
    /// 40% has room to survive its real translations.</summary>
    public const double Expansion = 0.4;

    /// <summary>
    /// From and To are paired by index, so both must list the same letters in the same order and
    /// stay the same length.
    /// </summary>
    private const string From = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string To = "áƀçđéƒĝĥíĵķłɱñóþǫŕšŧúṽŵẋýžÁƁÇĐÉƑĜĤÍĴĶŁṀÑÓÞǪŔŠŦÚṼŴẊÝŽ";

    /// <summary>
    /// Matches a whole %Name% token. The name starts with a letter or underscore and may continue
    /// with word characters or dots. A lone % or a %5% is accented like any other text.
    /// </summary>
    [GeneratedRegex(@"%[A-Za-z_][\w.]*%")]
    private static partial Regex VariableRef();

    public static bool IsPseudo(string? code)
        => string.Equals(code, Code, StringComparison.OrdinalIgnoreCase);

    /// <summary>Accents the letters of one line of markup, leaving the `%Var%`
    /// tokens alone. Braced placeholders such as `{0}` hold no letters, so they
    /// come through unchanged as well.</summary>
    public static string Accent(string plain)
    {
        var sb = new System.Text.StringBuilder(plain.Length);
        var last = 0;
        // Leave named-variable tokens alone.
        foreach (Match m in VariableRef().Matches(plain))
        {
            // Only the text between matched tokens is accented; the tokens themselves are copied
            // through unchanged.
            AccentInto(sb, plain.AsSpan(last, m.Index - last));
            sb.Append(m.Value);
            last = m.Index + m.Length;
        }
        // The text after the last token, or the whole line when no token matches.
        AccentInto(sb, plain.AsSpan(last));
        return sb.ToString();
    }

    private static void AccentInto(System.Text.StringBuilder sb, ReadOnlySpan<char> s)
    {
        foreach (var c in s)
        {
            // Characters not listed in From, such as digits, spaces and existing accents, pass
            // through unchanged.
            var i = From.IndexOf(c);
            sb.Append(i >= 0 ? To[i] : c);
        }
    }

    /// <summary>Accents every text node, pads the words out by
    /// <see cref="Expansion"/> so they occupy the space a translation of them
    /// will, and wraps the lot in brackets. A string that never passed
    /// through here still reads plain English.</summary>
    public static string Transform(string markup)
    {
        var nodes = InlineMarkup.Parse(markup);
        var length = nodes.Where(n => n.Kind == InlineNodeKind.Text).Sum(n => n.Text.Length);
        // Markup with no text, for example breaks only, is returned without brackets or padding. A
        // null input comes back as an empty string.
        if (length == 0) return markup ?? string.Empty;

        // Always at least one tilde. Example: 10 text characters give Ceiling(4.0) - 1 = 3 tildes,
        // and the "[", the space and the "]" add the rest of the expansion.
        var filler = new string('~', Math.Max(1, (int)Math.Ceiling(length * Expansion) - 1));
        var padded = new List<InlineNode> { new(InlineNodeKind.Text, "[") };
        // Only text nodes are accented; span and break nodes keep their ids and positions, so the
        // formatting can be mapped back afterwards.
        padded.AddRange(nodes.Select(n => n.Kind == InlineNodeKind.Text ? n with { Text = Accent(n.Text) } : n));
        padded.Add(new InlineNode(InlineNodeKind.Text, " " + filler + "]"));
        return InlineMarkup.Serialize(padded);
    }
}
