using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Wpf.Controls;

/// <summary>Shared color sections across the app (recent colors, user colors, last
/// palette/format).</summary>
public static class ColorPickerState
{
    private static readonly List<string> s_recent = new();
    private static readonly List<string> s_user = new();

    public static IReadOnlyList<string> Recent => s_recent;
    public static IReadOnlyList<string> UserColors => s_user;

    /// <summary>Source of the "This project" palette — set by the editor host to
    /// return its current colors (text/background/links/borders hex, plus custom
    /// properties). Unset → that row hides.</summary>
    public static System.Func<IEnumerable<string>>? ProjectColorsProvider { get; set; }

    public static ColorPaletteKind Palette { get; set; } = ColorPaletteKind.Theme;
    public static int Format { get; set; } = 1;

    public static void AddRecent(string color)
    {
        // Dropping any case-insensitive match first keeps the list free of duplicates and moves a
        // color that is used again to the front.
        s_recent.RemoveAll(c => string.Equals(c, color, System.StringComparison.OrdinalIgnoreCase));
        s_recent.Insert(0, color);
        // The list holds at most 16 entries, newest first; older ones are cut from the end.
        if (s_recent.Count > 16) s_recent.RemoveRange(16, s_recent.Count - 16);
    }

    public static void AddUserColor(string color)
    {
        // User colors keep the order they were added in and have no cap; a color already present,
        // ignoring case, is skipped.
        if (!s_user.Contains(color, System.StringComparer.OrdinalIgnoreCase)) s_user.Add(color);
    }

    /// <summary>Restores the initial state.</summary>
    public static void Reset()
    {
        s_recent.Clear(); s_user.Clear();
        // These defaults must match the field initializers above.
        Palette = ColorPaletteKind.Theme; Format = 1; ProjectColorsProvider = null;
    }
}
