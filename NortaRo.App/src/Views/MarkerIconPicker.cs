using System.Windows;
using System.Windows.Controls;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>The Choose icon… picker of markers and 3D hotspots: the built-in marker glyphs by name.</summary>
public static class MarkerIconPicker
{
    /// <summary>The picked glyph key; null when cancelled.</summary>
    public static string? Pick(string? current, string color)
    {
        if (Application.Current?.MainWindow is not { } owner) return null;
        var keys = MarkerIcons.Glyphs.Keys.ToList();
        var list = new ListBox { ItemsSource = keys.Select(MarkerIcons.Name).ToList() };
        list.SelectedIndex = keys.FindIndex(k => string.Equals(k, current, StringComparison.OrdinalIgnoreCase));
        return DialogShell.Run(owner, "Choose Icon", list, 320, 420, () => list.SelectedIndex >= 0)
            ? keys[list.SelectedIndex] : null;
    }
}
