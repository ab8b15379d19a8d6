namespace NortaRo.Core.Theming;

/// <summary>
/// The names a <c>@role</c> reference may use: the palette slots of a
/// <see cref="ColorScheme"/> and the semantic roles derived from them.
/// </summary>
public static class ThemeRoles
{
    /// <summary>The palette slots, as read by <see cref="ColorScheme.GetSlot"/>.</summary>
    public static IReadOnlyList<string> PaletteSlots { get; } =
    [
        "dark1", "light1", "dark2", "light2",
        "accent1", "accent2", "accent3", "accent4", "accent5", "accent6",
        "hyperlink", "followedhyperlink",
    ];

    /// <summary>Roles derived by <see cref="SemanticPalette.Derive"/>.</summary>
    public static IReadOnlyList<string> Semantic { get; } =
    [
        "background", "text", "surface", "onsurface", "muted", "border",
        "primary", "onprimary", "secondary", "onsecondary",
        "success", "onsuccess", "warning", "onwarning", "error", "onerror",
        "onaccent1", "onaccent2", "onaccent3", "onaccent4", "onaccent5", "onaccent6",
    ];

    /// <summary>The v1 flat palette (<see cref="Model.Theme.ColorNames"/>), in its order.</summary>
    public static IReadOnlyList<string> Legacy { get; } = Model.Theme.ColorNames;

    /// <summary>Every named role: palette slots, then semantic roles.</summary>
    public static IReadOnlyList<string> All { get; } = PaletteSlots.Concat(Semantic).Distinct().ToList();

    /// <summary>Fill roles and the role drawn on them: (background, foreground).</summary>
    public static IReadOnlyList<(string, string)> OnPairs { get; } =
    [
        ("surface", "onsurface"), ("primary", "onprimary"), ("secondary", "onsecondary"),
        ("success", "onsuccess"), ("warning", "onwarning"), ("error", "onerror"),
    ];

    private static readonly Dictionary<string, string> s_aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["dk1"] = "dark1", ["lt1"] = "light1", ["dk2"] = "dark2", ["lt2"] = "light2",
        ["tx1"] = "text", ["bg1"] = "background", ["tx2"] = "dark2", ["bg2"] = "surface",
        ["hlink"] = "hyperlink", ["folhlink"] = "followedhyperlink", ["accent"] = "accent1",
        ["link"] = "hyperlink", ["danger"] = "error",
    };

    /// <summary>The lower-case canonical name of a role (aliases such as <c>dk2</c> mapped).</summary>
    public static string Canonical(string role)
    {
        var r = role.Trim().TrimStart('@');
        return s_aliases.TryGetValue(r, out var c) ? c : r.ToLowerInvariant();
    }
}

/// <summary>
/// Derives the semantic roles of a palette, and dark / high-contrast palettes from a light one.
/// </summary>
public static class SemanticPalette
{
    private static readonly Rgba White = new(255, 255, 255), Black = new(0, 0, 0);

    private static Rgba Slot(ColorScheme s, string slot, Rgba fallback) =>
        Rgba.TryParse(s.GetSlot(slot) ?? "", out var c) ? c : fallback;

    /// <summary>
    /// The semantic roles of <paramref name="scheme"/> under <paramref name="map"/>; text roles
    /// are kept readable (4.5:1, or 7:1 in high contrast). Authored overrides win.
    /// </summary>
    public static IEnumerable<(string Role, Rgba Color)> Derive(ColorScheme scheme, ColorMap map, bool highContrast)
    {
        var min = highContrast ? 7.0 : 4.5;
        var bg = Slot(scheme, map.Background1, White);
        var text = ThemeColorMath.EnsureContrast(Slot(scheme, map.Text1, Black), bg, min);
        var surface = Slot(scheme, map.Background2, bg);
        var primary = Slot(scheme, "accent1", new Rgba(37, 99, 235));
        var secondary = Slot(scheme, "accent2", primary);
        var success = ThemeColorMath.EnsureContrast(new Rgba(21, 128, 61), bg, 3.0);
        var warning = ThemeColorMath.EnsureContrast(new Rgba(180, 83, 9), bg, 3.0);
        var error = ThemeColorMath.EnsureContrast(new Rgba(185, 28, 28), bg, 3.0);

        var roles = new Dictionary<string, Rgba>(StringComparer.Ordinal)
        {
            ["background"] = bg,
            ["text"] = text,
            ["surface"] = surface,
            ["onsurface"] = ThemeColorMath.EnsureContrast(text, surface, min),
            ["muted"] = ThemeColorMath.EnsureContrast(ThemeColorMath.Mix(text, bg, 0.35), bg, min),
            ["border"] = ThemeColorMath.Mix(text, bg, highContrast ? 0 : 0.75),
            ["primary"] = primary,
            ["onprimary"] = ThemeColorMath.On(primary, [White, Black], min),
            ["secondary"] = secondary,
            ["onsecondary"] = ThemeColorMath.On(secondary, [White, Black], min),
            ["success"] = success,
            ["onsuccess"] = ThemeColorMath.On(success, [White], min),
            ["warning"] = warning,
            ["onwarning"] = ThemeColorMath.On(warning, [White], min),
            ["error"] = error,
            ["onerror"] = ThemeColorMath.On(error, [White], min),
            ["hyperlink"] = ThemeColorMath.EnsureContrast(Slot(scheme, "hyperlink", primary), bg, min),
        };
        for (var i = 1; i <= 6; i++)
            roles["onaccent" + i] = ThemeColorMath.On(Slot(scheme, "accent" + i, primary), [White, Black], min);

        foreach (var (role, value) in scheme.SemanticOverrides)
            if (Rgba.TryParse(value, out var c)) roles[ThemeRoles.Canonical(role)] = c;

        return roles.Select(kv => (kv.Key, kv.Value));
    }

    /// <summary>A dark palette from a light one: deep background, light text, accents lifted to stay readable.</summary>
    public static (ColorScheme Colors, ColorMap Map) DeriveDark(ColorScheme light)
    {
        var dark = light.Clone();
        var baseDark = Slot(light, "dark1", Black);
        var bg = ThemeColorMath.Mix(baseDark, Black, 0.45);
        var surface = ThemeColorMath.Mix(bg, White, 0.08);
        var text = Slot(light, "light1", White);
        if (ThemeColorMath.Contrast(text, bg) < 7) text = new Rgba(249, 250, 251);
        dark.Dark1 = bg.ToHex();
        dark.Dark2 = surface.ToHex();
        dark.Light1 = text.ToHex();
        dark.Light2 = ThemeColorMath.Mix(text, bg, 0.2).ToHex();
        for (var i = 1; i <= 6; i++)
            dark.SetSlot("accent" + i, ThemeColorMath.EnsureContrast(Slot(light, "accent" + i, White), bg, 3.0).ToHex());
        dark.Hyperlink = ThemeColorMath.EnsureContrast(Slot(light, "hyperlink", White), bg, 4.5).ToHex();
        if (light.FollowedHyperlink is { } f && Rgba.TryParse(f, out var fc))
            dark.FollowedHyperlink = ThemeColorMath.EnsureContrast(fc, bg, 4.5).ToHex();
        return (dark, ColorMap.Dark());
    }

    /// <summary>A high-contrast palette: black on white, accents darkened to 7:1.</summary>
    public static (ColorScheme Colors, ColorMap Map) DeriveHighContrast(ColorScheme light)
    {
        var hc = light.Clone();
        hc.Dark1 = "#000000";
        hc.Light1 = "#FFFFFF";
        hc.Dark2 = "#000000";
        hc.Light2 = "#FFFFFF";
        for (var i = 1; i <= 6; i++)
            hc.SetSlot("accent" + i, ThemeColorMath.EnsureContrast(Slot(light, "accent" + i, Black), White, 7.0).ToHex());
        hc.Hyperlink = ThemeColorMath.EnsureContrast(Slot(light, "hyperlink", Black), White, 7.0).ToHex();
        hc.FollowedHyperlink = null;
        hc.SemanticOverrides.Clear();
        return (hc, new ColorMap());
    }
}
