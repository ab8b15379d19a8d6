using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// Curated variant presets surfaced in the Generate Theme dialog. Color entries are
/// (name, ColorScheme, ColorMap) triples cloned from the built-in themes, so
/// selecting one can drop it straight onto a theme without re-running the color generator.
/// </summary>
public static class DesignPresets
{
    // ------------------------------------------------------------------
    // Color schemes
    // ------------------------------------------------------------------

    /// <summary>
    /// The named color-scheme presets, one per built-in theme, with cloned colors and map.
    /// </summary>
    public static IReadOnlyList<(string Name, ColorScheme Scheme, ColorMap Map)> ColorSchemes() =>
        BuiltInThemes.All().Select(t => (t.Name, t.Colors.Clone(), t.Map.Clone())).ToList();

    // ------------------------------------------------------------------
    // Effect schemes (Theme → Effects → Style Presets)
    // ------------------------------------------------------------------

    /// <summary>The built-in effect schemes (Standard + 4 palette-agnostic looks).</summary>
    public static IReadOnlyList<(string Name, FormatScheme Scheme)> EffectSchemes()
    {
        // Applies the tweak to a fresh default scheme, so any axis the tweak leaves alone keeps
        // its default levels.
        static FormatScheme Make(Action<FormatScheme> tweak)
        {
            var f = new FormatScheme();
            tweak(f);
            return f;
        }
        return
        [
            ("Standard", new FormatScheme()),
            ("Flat", Make(f =>
            {
                // An empty transform keeps the third level as the plain role color, which makes
                // Resolve pick the role's contrast text color for intense styles.
                f.FillStyles = [new() { Transform = "lighter80" }, new() { Transform = "lighter40" }, new() { Transform = "" }];
                // Zero width makes Resolve emit no stroke at all, while the width and dash are
                // still passed through.
                f.LineStyles = [new() { Width = 0 }, new() { Width = 0 }, new() { Width = 0 }];
                // Default effect levels have zero offset and blur, so Resolve produces no shadow
                // for any of them.
                f.EffectStyles = [new(), new(), new()];
            })),
            ("Soft", Make(f => f.EffectStyles =
            [
                new() { ShadowY = 1, ShadowBlur = 4, ShadowAlpha = 10, CornerRadius = 8 },
                new() { ShadowY = 4, ShadowBlur = 12, ShadowAlpha = 16, CornerRadius = 12 },
                new() { ShadowY = 8, ShadowBlur = 24, ShadowAlpha = 24, CornerRadius = 16 },
            ])),
            ("Outline", Make(f =>
            {
                // The first two levels paint nothing, so subtle and moderate styles show only
                // their outline; the third keeps a plain solid fill.
                f.FillStyles = [new() { Kind = FillStyleKind.None }, new() { Kind = FillStyleKind.None }, new() { Transform = "" }];
                f.LineStyles = [new() { Width = 1 }, new() { Width = 2 }, new() { Width = 3 }];
                f.EffectStyles = [new(), new() { CornerRadius = 4 }, new() { CornerRadius = 8 }];
            })),
            ("Elevated", Make(f =>
            {
                // Elevated drops every outline and relies on the growing shadows and radii alone.
                f.LineStyles = [new() { Width = 0 }, new() { Width = 0 }, new() { Width = 0 }];
                f.EffectStyles =
                [
                    new() { ShadowY = 2, ShadowBlur = 8, ShadowAlpha = 22, CornerRadius = 6 },
                    new() { ShadowY = 8, ShadowBlur = 20, ShadowAlpha = 30, CornerRadius = 8 },
                    new() { ShadowY = 14, ShadowBlur = 36, ShadowAlpha = 38, CornerRadius = 12 },
                ];
            })),
        ];
    }

    /// <summary>CSS background-fill expression for a named Background Style.</summary>
    public static string BackgroundStyle(int style, string role) => style switch
    {
        // Solid
        1 => "@" + role,
        // Subtle
        2 => (role == "text" || role == "primary") ? $"@{role}/darker25" : $"@{role}/darker5",
        // Gradient (default)
        _ => (role == "text" || role == "primary")
            ? GradientPaint.Linear(180.0, "@" + role, "@" + role + "/darker50")
            : GradientPaint.Linear(180.0, "@" + role, "@" + role + "/darker10"),
    };

    // ------------------------------------------------------------------
    // Variant derivation, used by the editor's Dark / High Contrast quick actions.
    // ------------------------------------------------------------------

    public static ColorSchemeVariant DarkVariant(CourseTheme t)
    {
        // Both variants take the colors and map from the palette derivation, so the theme's own
        // map is never reused here.
        var (dk, map) = SemanticPalette.DeriveDark(t.Colors);
        return new ColorSchemeVariant { Id = "dark", Name = "Dark", Kind = VariantKind.Dark, Colors = dk, Map = map };
    }

    public static ColorSchemeVariant HighContrastVariant(CourseTheme t)
    {
        var (hc, map) = SemanticPalette.DeriveHighContrast(t.Colors);
        return new ColorSchemeVariant { Id = "hc", Name = "High Contrast", Kind = VariantKind.HighContrast, Colors = hc, Map = map };
    }

    /// <summary>
    /// Background roles offered by the background-fill picker.
    /// </summary>
    public static IReadOnlyList<string> BackgroundRoles { get; } = ["background", "surface", "primary", "text"];
}
