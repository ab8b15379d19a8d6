/*
 * Holds a presentation theme: its name, heading and body fonts, and a nine-entry color map, with
 * change notifications generated by ObservableProperty. ResolveFont maps the +major and +minor
 * placeholders onto the two fonts. ResolveColor turns theme references into concrete colors,
 * preferring an attached Resolver; otherwise it reads Colors directly or delegates to
 * ThemeResolver.ForLegacy.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

public sealed partial class Theme : ObservableObject
{
    /// <summary>
    /// These nine names match the keys that ResolveColor reads from Colors when no Resolver is set.
    /// </summary>
    public static IReadOnlyList<string> ColorNames { get; } =
        new[] { "background", "text", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hyperlink" };

    /// <summary>
    /// This is a plain auto-property, so assigning a new ThemeColors raises no PropertyChanged on
    /// Theme. Only edits inside the ThemeColors instance notify.
    /// </summary>
    public ThemeColors Colors { get; set; } = new();

    [ObservableProperty]
    public partial string Name { get; set; } = "Default";

    [ObservableProperty]
    public partial string HeadingFont { get; set; } = "Segoe UI Semibold";

    [ObservableProperty]
    public partial string BodyFont { get; set; } = "Segoe UI";

    /// <summary>
    /// The typed view of <see cref="Colors"/>. When present it owns
    /// color resolution.
    /// </summary>
    [JsonIgnore]
    public Theming.ThemeResolver? Resolver { get; set; }

    /// <summary>
    /// A theme FONT value to a concrete family (`+major` →
    /// the heading face, `+minor` or blank → the body face; anything
    /// else passes through verbatim).
    /// </summary>
    public string ResolveFont(string? family)
    {
        if (string.Equals(family, "+major", StringComparison.OrdinalIgnoreCase))
        {
            return HeadingFont;
        }

        // Null, empty and whitespace-only values also fall back to BodyFont, and anything else,
        // such as "Arial", is returned unchanged. Both placeholder checks ignore case.
        return string.Equals(family, "+minor", StringComparison.OrdinalIgnoreCase)
            ? BodyFont
            : string.IsNullOrWhiteSpace(family) ? BodyFont : family;
    }

    /// <summary>
    /// Resolves a THEME reference ("@accent1", "@dk2/lumMod=75000", …)
    /// to a concrete color. Non-references pass through verbatim.
    /// </summary>
    public string ResolveColor(string value)
    {
        if (!ColorValue.IsThemeRef(value))
        {
            return value;
        }

        // An attached Resolver handles every theme reference, including plain names such as
        // "@accent1"; this method then does not read Colors itself.
        if (Resolver is not null)
        {
            return Resolver.ResolveColor(value);
        }

        // No injected resolver: read this theme's own map literally.
        if (value.IndexOf('/') < 0)
        {
            // value[1..] drops the first character, so "@Accent1" becomes "accent1" after
            // lower-casing. Names outside this list, such as "@dk2", fall through to the ForLegacy
            // call below.
            switch (value[1..].ToLowerInvariant())
            {
                case "background": return Colors.Background;
                case "text": return Colors.Text;
                case "accent1": return Colors.Accent1;
                case "accent2": return Colors.Accent2;
                case "accent3": return Colors.Accent3;
                case "accent4": return Colors.Accent4;
                case "accent5": return Colors.Accent5;
                case "accent6": return Colors.Accent6;
                case "hyperlink": return Colors.Hyperlink;
            }
        }

        // References containing '/' and unlisted names go to a resolver created for this theme on
        // each such call. That resolver is not stored in Resolver.
        return Theming.ThemeResolver.ForLegacy(this).ResolveColor(value);
    }
}

public sealed partial class ThemeColors : ObservableObject
{
    [ObservableProperty]
    public partial string Background { get; set; } = "#FFFFFF";

    [ObservableProperty]
    public partial string Text { get; set; } = "#1F2937";

    [ObservableProperty]
    public partial string Hyperlink { get; set; } = "#2563EB";

    [ObservableProperty]
    public partial string Accent1 { get; set; } = "#2563EB";

    [ObservableProperty]
    public partial string Accent2 { get; set; } = "#F59E0B";

    [ObservableProperty]
    public partial string Accent3 { get; set; } = "#10B981";

    [ObservableProperty]
    public partial string Accent4 { get; set; } = "#EF4444";

    [ObservableProperty]
    public partial string Accent5 { get; set; } = "#8B5CF6";

    [ObservableProperty]
    public partial string Accent6 { get; set; } = "#64748B";
}
