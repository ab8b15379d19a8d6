using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>
/// The readable form of a theme font row: role rows show "Heading (the theme's font)", and a
/// font FAMILY binding resolves the role to the theme's actual typeface (falling back to Segoe
/// UI). Other string values pass through unchanged as their own direct typeface.
/// </summary>
public sealed class ThemeFontNameConverter : IValueConverter
{
    /// <summary>
    /// Shared across all converter uses; while null, role names show "theme" and family lookups
    /// fall back as below.
    /// </summary>
    public static NortaRo.Core.Model.Theme? Theme { get; set; }

    public static ThemeFontNameConverter Instance { get; } = new();

    /// <summary>
    /// Only the exact tokens "+major" and "+minor" are treated as roles; null becomes an empty
    /// string.
    /// </summary>
    public static string Display(string? family) => family switch
    {
        "+major" => "Heading (" + (Theme?.HeadingFont ?? "theme") + ")",
        "+minor" => "Body (" + (Theme?.BodyFont ?? "theme") + ")",
        _ => family ?? string.Empty
    };

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var family = value as string;
        if (targetType == typeof(FontFamily))
            return new FontFamily(Theme?.ResolveFont(family) ?? family ?? "Segoe UI");
        return Display(family);
    }

    /// <summary>
    /// One-way only: edits made through this binding never write back to the source.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Binding.DoNothing;
}
