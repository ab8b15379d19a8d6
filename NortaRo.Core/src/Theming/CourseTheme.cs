using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// A complete course theme: palette and colour map, fonts, format (effect) scheme, text
/// styles, player chrome, design tokens, colour variants and per-kind object defaults.
/// Themes live in the project's <see cref="ThemeLibrary"/>; masters point at one by id.
/// </summary>
public sealed class CourseTheme
{
    public string Id { get; set; } = Ids.New();
    public string Name { get; set; } = "Theme";
    public string? Author { get; set; }

    /// <summary>Shipped with the program (built-in gallery); edits work on a copy.</summary>
    public bool BuiltIn { get; set; }

    /// <summary>Mirrors the legacy flat <see cref="Project.Theme"/>; kept in sync on edit.</summary>
    public bool LegacyBound { get; set; }

    public ColorScheme Colors { get; set; } = new();
    public ColorMap Map { get; set; } = new();
    public FontScheme Fonts { get; set; } = new();
    public FormatScheme Formats { get; set; } = new();
    public TextStyleSet TextStyles { get; set; } = new();
    public ChromePalette Chrome { get; set; } = new();
    public TokenScale Tokens { get; set; } = new();
    public List<ColorSchemeVariant> Variants { get; set; } = [];

    /// <summary>Per object kind (or "*") property defaults.</summary>
    public Dictionary<string, PropOverrides> Defaults { get; set; } = new(StringComparer.Ordinal);

    /// <summary>The heading (major) font face.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string HeadingFont { get => Fonts.Major.Latin ?? ""; set => Fonts.Major.Latin = value; }

    /// <summary>The body (minor) font face.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string BodyFont { get => Fonts.Minor.Latin ?? ""; set => Fonts.Minor.Latin = value; }

    /// <summary>The first variant of a kind (the authored dark or high-contrast scheme).</summary>
    public ColorSchemeVariant? VariantOf(VariantKind kind) => Variants.FirstOrDefault(v => v.Kind == kind);

    /// <summary>Deep copy; a new id unless <paramref name="keepIds"/>.</summary>
    public CourseTheme Clone(bool keepIds = true) => new()
    {
        Id = keepIds ? Id : Ids.New(),
        Name = Name,
        Author = Author,
        BuiltIn = BuiltIn,
        LegacyBound = LegacyBound,
        Colors = Colors.Clone(),
        Map = Map.Clone(),
        Fonts = Fonts.Clone(),
        Formats = Formats.Clone(),
        TextStyles = TextStyles.Clone(),
        Chrome = Chrome.Clone(),
        Tokens = Tokens.Clone(),
        Variants = Variants.Select(v => v.Clone()).ToList(),
        Defaults = Defaults.ToDictionary(k => k.Key, k => k.Value.Clone(), StringComparer.Ordinal),
    };
}

/// <summary>
/// The twelve palette slots (dark/light 1-2, accents 1-6, hyperlinks) as literal hex, plus
/// optional overrides of derived semantic roles.
/// </summary>
public sealed class ColorScheme
{
    public string Dark1 { get; set; } = "#111827";
    public string Light1 { get; set; } = "#FFFFFF";
    public string Dark2 { get; set; } = "#1F2937";
    public string Light2 { get; set; } = "#F3F4F6";
    public string Accent1 { get; set; } = "#2563EB";
    public string Accent2 { get; set; } = "#F59E0B";
    public string Accent3 { get; set; } = "#10B981";
    public string Accent4 { get; set; } = "#EF4444";
    public string Accent5 { get; set; } = "#8B5CF6";
    public string Accent6 { get; set; } = "#64748B";
    public string Hyperlink { get; set; } = "#2563EB";
    public string? FollowedHyperlink { get; set; }

    /// <summary>Semantic role (e.g. "muted") to a colour that replaces the derived one.</summary>
    public Dictionary<string, string> SemanticOverrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A slot by its palette name (<see cref="ThemeRoles.PaletteSlots"/>); null when unknown or unset.</summary>
    public string? GetSlot(string slot) => ThemeRoles.Canonical(slot) switch
    {
        "dark1" => Dark1,
        "light1" => Light1,
        "dark2" => Dark2,
        "light2" => Light2,
        "accent1" => Accent1,
        "accent2" => Accent2,
        "accent3" => Accent3,
        "accent4" => Accent4,
        "accent5" => Accent5,
        "accent6" => Accent6,
        "hyperlink" => Hyperlink,
        "followedhyperlink" => FollowedHyperlink,
        _ => null,
    };

    /// <summary>Writes a slot by its palette name; unknown names are ignored.</summary>
    public void SetSlot(string slot, string? value)
    {
        switch (ThemeRoles.Canonical(slot))
        {
            case "dark1": Dark1 = value!; break;
            case "light1": Light1 = value!; break;
            case "dark2": Dark2 = value!; break;
            case "light2": Light2 = value!; break;
            case "accent1": Accent1 = value!; break;
            case "accent2": Accent2 = value!; break;
            case "accent3": Accent3 = value!; break;
            case "accent4": Accent4 = value!; break;
            case "accent5": Accent5 = value!; break;
            case "accent6": Accent6 = value!; break;
            case "hyperlink": Hyperlink = value!; break;
            case "followedhyperlink": FollowedHyperlink = value; break;
        }
    }

    public ColorScheme Clone()
    {
        var c = (ColorScheme)MemberwiseClone();
        c.SemanticOverrides = new Dictionary<string, string>(SemanticOverrides, StringComparer.OrdinalIgnoreCase);
        return c;
    }
}

/// <summary>
/// Which palette slots play background 1/2 and text 1/2: light themes paint on light1 with
/// dark1 text, dark themes swap them.
/// </summary>
public sealed class ColorMap
{
    public string Background1 { get; set; } = "light1";
    public string Text1 { get; set; } = "dark1";
    public string Background2 { get; set; } = "light2";
    public string Text2 { get; set; } = "dark2";

    /// <summary>The swapped map of a dark theme.</summary>
    public static ColorMap Dark() => new() { Background1 = "dark1", Text1 = "light1", Background2 = "dark2", Text2 = "light2" };

    public ColorMap Clone() => (ColorMap)MemberwiseClone();
}

/// <summary>An alternative palette of a theme (dark, high contrast or a named custom one).</summary>
public sealed class ColorSchemeVariant
{
    public string Id { get; set; } = Ids.New();
    public string Name { get; set; } = "";
    public VariantKind Kind { get; set; }
    public ColorScheme Colors { get; set; } = new();
    public ColorMap Map { get; set; } = new();
    /// <summary>Background style index (see <see cref="DesignPresets.BackgroundStyle"/>); 0 = the theme's.</summary>
    public int BackgroundStyle { get; set; }

    public ColorSchemeVariant Clone() => new()
    {
        Id = Id, Name = Name, Kind = Kind, Colors = Colors.Clone(), Map = Map.Clone(), BackgroundStyle = BackgroundStyle,
    };
}

/// <summary>
/// Player chrome and quiz colours. Each key (<c>chrome-*</c>, <c>quiz-*</c>) defaults to a
/// role reference in <see cref="Defaults"/>; the theme may override it, separately for dark.
/// </summary>
public sealed class ChromePalette
{
    /// <summary>Player chrome keys (used as <c>chrome-KEY</c>).</summary>
    public static IReadOnlyList<string> ChromeKeys { get; } =
        ["bg", "fg", "text", "muted-text", "border", "hover", "accent", "accent-fg", "progress", "focus"];

    /// <summary>Quiz and feedback keys (used as <c>quiz-KEY</c>).</summary>
    public static IReadOnlyList<string> QuizKeys { get; } =
        ["correct", "correct-text", "incorrect", "incorrect-text", "selected", "selected-text", "neutral", "neutral-text"];

    /// <summary>The default of every key: a role reference resolved per scheme.</summary>
    public static IReadOnlyDictionary<string, string> Defaults { get; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["chrome-bg"] = "@surface",
        ["chrome-fg"] = "@text",
        ["chrome-text"] = "@text",
        ["chrome-muted-text"] = "@muted",
        ["chrome-border"] = "@border",
        ["chrome-hover"] = "@surface/darker10",
        ["chrome-accent"] = "@primary",
        ["chrome-accent-fg"] = "@onprimary",
        ["chrome-progress"] = "@primary",
        ["chrome-focus"] = "@hyperlink",
        ["quiz-correct"] = "@success",
        ["quiz-correct-text"] = "@success",
        ["quiz-incorrect"] = "@error",
        ["quiz-incorrect-text"] = "@error",
        ["quiz-selected"] = "@primary",
        ["quiz-selected-text"] = "@primary",
        ["quiz-neutral"] = "@surface",
        ["quiz-neutral-text"] = "@text",
    };

    /// <summary>Authored values by full key (<c>chrome-bg</c>).</summary>
    public Dictionary<string, string> Overrides { get; set; } = new(StringComparer.Ordinal);

    /// <summary>Authored values used in the dark scheme only.</summary>
    public Dictionary<string, string> DarkOverrides { get; set; } = new(StringComparer.Ordinal);

    /// <summary>The authored value of a key for a scheme, else its default; null for unknown keys.</summary>
    public string? Get(string key, ThemeScheme scheme)
    {
        if (scheme == ThemeScheme.Dark && DarkOverrides.TryGetValue(key, out var dark)) return dark;
        if (Overrides.TryGetValue(key, out var value)) return value;
        return Defaults.GetValueOrDefault(key);
    }

    public ChromePalette Clone() => new()
    {
        Overrides = new Dictionary<string, string>(Overrides, StringComparer.Ordinal),
        DarkOverrides = new Dictionary<string, string>(DarkOverrides, StringComparer.Ordinal),
    };
}

/// <summary>Design tokens: spacing, radius, type steps, elevation, content width and motion.</summary>
public sealed class TokenScale
{
    /// <summary><c>$space.N</c> in px.</summary>
    public double[] Space { get; set; } = [0, 4, 8, 12, 16, 24, 32, 48, 64];

    /// <summary><c>$radius.NAME</c> in px.</summary>
    public Dictionary<string, double> Radius { get; set; } = new()
    {
        ["none"] = 0, ["sm"] = 4, ["md"] = 8, ["lg"] = 16, ["full"] = 9999,
    };

    /// <summary><c>$type.NAME</c> as a step of the font scheme's modular scale.</summary>
    public Dictionary<string, int> Type { get; set; } = new()
    {
        ["caption"] = -1, ["body"] = 0, ["lead"] = 1, ["h3"] = 2, ["h2"] = 3, ["h1"] = 4, ["display"] = 5,
    };

    /// <summary>CSS box-shadows by elevation level.</summary>
    public string[] Elevation { get; set; } =
        ["none", "0 1px 2px rgba(0,0,0,.12)", "0 4px 12px rgba(0,0,0,.16)", "0 12px 32px rgba(0,0,0,.22)"];

    /// <summary>Text size multiplier by breakpoint name.</summary>
    public Dictionary<string, double> ScaleByBreakpoint { get; set; } = new(StringComparer.OrdinalIgnoreCase)
    {
        ["desktop"] = 1.0, ["tablet"] = 0.95, ["mobile"] = 0.9,
    };

    public double ContentMaxWidth { get; set; } = 1120;
    public double GapDefault { get; set; } = 16;
    public int DurationFast { get; set; } = 150;
    public int DurationNormal { get; set; } = 300;

    public TokenScale Clone() => new()
    {
        Space = Space.ToArray(),
        Radius = new Dictionary<string, double>(Radius),
        Type = new Dictionary<string, int>(Type),
        Elevation = Elevation.ToArray(),
        ScaleByBreakpoint = new Dictionary<string, double>(ScaleByBreakpoint, StringComparer.OrdinalIgnoreCase),
        ContentMaxWidth = ContentMaxWidth,
        GapDefault = GapDefault,
        DurationFast = DurationFast,
        DurationNormal = DurationNormal,
    };
}

/// <summary>The project's themes; the first is the primary theme.</summary>
public sealed class ThemeLibrary
{
    public List<CourseTheme> Themes { get; set; } = [];

    [System.Text.Json.Serialization.JsonIgnore]
    public CourseTheme? Primary => Themes.Count > 0 ? Themes[0] : null;

    public CourseTheme? Find(string? id) => id is null ? null : Themes.FirstOrDefault(t => t.Id == id);

    /// <summary>Adds a theme, renaming it when its name is taken.</summary>
    public void Add(CourseTheme theme)
    {
        theme.Name = UniqueName(theme.Name);
        Themes.Add(theme);
    }

    /// <summary><paramref name="name"/>, or "name (2)", "name (3)" … when taken (case-insensitive).</summary>
    public string UniqueName(string name)
    {
        bool Taken(string n) => Themes.Any(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase));
        if (!Taken(name)) return name;
        for (var i = 2; ; i++)
            if (!Taken($"{name} ({i})")) return $"{name} ({i})";
    }
}
