namespace NortaRo.Core.Theming;

/// <summary>A named set of theme colors the author saved for reuse.</summary>
public sealed record CustomColorSet(string Name, ColorScheme Colors);

/// <summary>A named pair of theme fonts (heading and body) the author saved for reuse.</summary>
public sealed record CustomFontSet(string Name, string Heading, string Body)
{
    /// <summary>A copy of <paramref name="basis"/> with this set's heading (major) and body (minor)
    /// fonts; everything else, sizes included, is kept.</summary>
    public FontScheme ApplyTo(FontScheme basis) => new()
    {
        Major = WithLatin(basis.Major, Heading),
        Minor = WithLatin(basis.Minor, Body),
        BaseSize = basis.BaseSize,
        Ratio = basis.Ratio,
    };

    private static FontSet WithLatin(FontSet font, string latin) => new()
    {
        Latin = latin,
        EastAsian = font.EastAsian,
        Complex = font.Complex,
        Scripts = new Dictionary<string, string>(font.Scripts, StringComparer.OrdinalIgnoreCase),
        Fallbacks = [.. font.Fallbacks],
        Weight = font.Weight,
        // An embedded font belongs to the family it was made from.
        EmbedAssetId = string.Equals(font.Latin, latin, StringComparison.OrdinalIgnoreCase) ? font.EmbedAssetId : null,
    };
}
