using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// Named font-family tokens. Slides and text runs reference these instead of a
/// literal face name so a single change to the theme's <see cref="FontScheme"/>
/// restyles every shape and run.
/// </summary>
public static class FontTokens
{
    public const string Major = "+major";
    public const string Minor = "+minor";

    /// <summary>
    /// Matching is case-insensitive, so "+MAJOR" counts as a token, the same rule FontScheme.SetFor
    /// applies.
    /// </summary>
    public static bool IsToken(string? family) =>
        string.Equals(family, Major, StringComparison.OrdinalIgnoreCase)
        || string.Equals(family, Minor, StringComparison.OrdinalIgnoreCase);
}
