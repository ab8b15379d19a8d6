using NortaRo.Core.Shapes.Icons;

namespace NortaRo.Core.Model;

/// <summary>
/// The icon set a marker ships with. An unknown key falls back to the icon library,
/// and failing that loads as Info.
/// </summary>
public static class MarkerIcons
{
    /// <summary>
    /// A null key renders as info. An unresolved key ends as the info glyph, never null.
    /// </summary>
    public static string PathData(string? key)
    {
        key ??= "info";
        if (Glyphs.TryGetValue(key, out var marker))
            return marker;
        // A slide authored before the picker carried the ordinary icon's id ("pin", "arrow"):
        // render that icon rather than silently falling back to Glyphs["info"].
        if (Legacy.TryGetValue(key, out var legacy))
            key = legacy;

        // Not a known marker glyph: an id the icon library holds.
        return IconLibrary.Default.Find(key)?.PathData ?? Glyphs["info"];
    }

    /// <summary>
    /// A built-in glyph is shown with its key capitalised, e.g. "expand" becomes "Expand"; an
    /// unknown key is returned as is. Throws on an empty key.
    /// </summary>
    public static string Name(string key)
        => Glyphs.ContainsKey(key)
            ? char.ToUpperInvariant(key[0]) + key[1..]
            : IconLibrary.Default.Find(Legacy.GetValueOrDefault(key, key))?.Name ?? key;

    /// <summary>
    /// Matching ignores case, so "Info" and "info" find the same glyph.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Glyphs { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["info"] = "M12 10.5L12 17.5M12 6.6L12 6.7",
        ["question"] = "M8.8 9C8.8 7.2 10.2 5.8 12 5.8C13.8 5.8 15.2 7.2 15.2 9C15.2 10.6 14.1 11.2 13.1 11.9C12.4 12.4 12 12.9 12 13.9L12 14.4M12 18L12 18.1",
        ["plus"] = "M12 6L12 18M6 12L18 12",
        ["expand"] = "M14.5 4.5L19.5 4.5L19.5 9.5M19.5 4.5L14 10M9.5 19.5L4.5 19.5L4.5 14.5M4.5 19.5L10 14M4.5 9.5L4.5 4.5L9.5 4.5M4.5 4.5L10 10M19.5 14.5L19.5 19.5L14.5 19.5M19.5 19.5L14 14",
        ["warning"] = "M12 6L12 13.5M12 17.5L12 17.6"
    };

    // Pre-picker project files stored the ordinary icon's own id.
    static readonly Dictionary<string, string> Legacy = new(StringComparer.OrdinalIgnoreCase)
    {
        ["pin"] = "map-pin", ["check"] = "check", ["flag"] = "flag", ["star"] = "star",
        ["arrow"] = "arrow-right"
    };

    /// <summary>
    /// Picker order. Marker glyph keys come first, then icon-library ids, including the legacy
    /// targets.
    /// </summary>
    public static IReadOnlyList<string> Featured { get; } =
        ["info", "question", "plus", "expand", "warning", "map-pin", "star", "eye", "lightbulb",
        "search", "message-circle", "bookmark", "play", "volume-2", "camera", "image", "link", "zap", "flag", "heart",
        "check", "arrow-right"];
}
