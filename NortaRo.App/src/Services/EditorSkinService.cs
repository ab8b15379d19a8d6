using System.Windows;
using System.Windows.Media;

namespace NortaRo.App.Services;

/// <summary>
/// The editor's light and dark skins: the shared brushes the panels and windows take by
/// resource key. With Windows high contrast on, the system colours are used instead.
/// </summary>
public static class EditorSkinService
{
    /// <summary>True when Windows runs a high-contrast theme.</summary>
    public static bool IsHighContrast() => SystemParameters.HighContrast;

    /// <summary>Puts the dark (or light) skin's brushes into the application resources.</summary>
    public static void Apply(bool dark)
    {
        if (Application.Current is not { } app) return;
        var hc = IsHighContrast();
        void Set(string key, Color light, Color night, Color system)
        {
            var brush = new SolidColorBrush(hc ? system : dark ? night : light);
            brush.Freeze();
            app.Resources[key] = brush;
        }
        Set("WindowBackgroundBrush", Color.FromRgb(0xF3, 0xF3, 0xF3), Color.FromRgb(0x20, 0x20, 0x20), SystemColors.WindowColor);
        Set("PaneBackgroundBrush", Color.FromRgb(0xFA, 0xFA, 0xFA), Color.FromRgb(0x2B, 0x2B, 0x2B), SystemColors.WindowColor);
        Set("PaneHeaderBrush", Color.FromRgb(0xEE, 0xEE, 0xEE), Color.FromRgb(0x33, 0x33, 0x33), SystemColors.ControlColor);
        Set("PaneBorderBrush", Color.FromRgb(0xD6, 0xD6, 0xD6), Color.FromRgb(0x44, 0x44, 0x44), SystemColors.WindowTextColor);
        Set("CanvasBackgroundBrush", Color.FromRgb(0xE6, 0xE6, 0xE6), Color.FromRgb(0x18, 0x18, 0x18), SystemColors.ControlColor);
        Set("InputBackgroundBrush", Colors.White, Color.FromRgb(0x1E, 0x1E, 0x1E), SystemColors.WindowColor);
        Set("HoverBackgroundBrush", Color.FromRgb(0xE5, 0xF1, 0xFB), Color.FromRgb(0x3A, 0x3A, 0x3A), SystemColors.HighlightColor);
        Set("TextPrimaryBrush", Color.FromRgb(0x1F, 0x1F, 0x1F), Color.FromRgb(0xF0, 0xF0, 0xF0), SystemColors.WindowTextColor);
        Set("TextSecondaryBrush", Color.FromRgb(0x5F, 0x5F, 0x5F), Color.FromRgb(0xB4, 0xB4, 0xB4), SystemColors.GrayTextColor);
        Set("AccentBrush", Color.FromRgb(0x00, 0x67, 0xC0), Color.FromRgb(0x4C, 0xC2, 0xFF), SystemColors.HighlightColor);
        Set("SelectedBorderBrush", Color.FromRgb(0x00, 0x67, 0xC0), Color.FromRgb(0x4C, 0xC2, 0xFF), SystemColors.HighlightColor);
        Set("ThumbnailBorderBrush", Color.FromRgb(0xC8, 0xC8, 0xC8), Color.FromRgb(0x50, 0x50, 0x50), SystemColors.WindowTextColor);
        Set("WarningBrush", Color.FromRgb(0xC4, 0x2B, 0x1C), Color.FromRgb(0xFF, 0x99, 0xA4), SystemColors.HotTrackColor);
    }
}
