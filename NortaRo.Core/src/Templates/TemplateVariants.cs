using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>
/// Applying a <see cref="TemplateVariant"/> and auditing every variant's
/// colour contrast: at least 4.5 : 1, or 7 : 1 in a high-contrast variant.
/// </summary>
public static class TemplateVariants
{
    /// The scheme a variant picks: a named theme variant decides by its kind;
    /// a variant without one is light.
    public static ThemeScheme SchemeOf(CourseTheme theme, TemplateVariant v)
    {
        // A theme variant id that matches none of the theme's variants also falls through to
        // Light.
        if (v.ThemeVariantId == null) return ThemeScheme.Light;
        return theme.Variants.FirstOrDefault(x => x.Id == v.ThemeVariantId)?.Kind switch
        {
            VariantKind.Dark => ThemeScheme.Dark,
            VariantKind.HighContrast => ThemeScheme.HighContrast,
            _ => ThemeScheme.Light,
        };
    }

    /// <summary>
    /// With no template variant, the theme resolves in the light scheme with no theme variant.
    /// </summary>
    public static ThemeResolver ResolverFor(CourseTheme theme, TemplateVariant? v)
        => v == null
            ? new ThemeResolver(theme, ThemeScheme.Light, null)
            : new ThemeResolver(theme, SchemeOf(theme, v), v.ThemeVariantId);

    /// The theme with the variant's colours and map copied into it.
    public static CourseTheme Bake(CourseTheme theme, TemplateVariant? v)
    {
        // Changes the passed theme in place and returns it; callers that need the original must
        // pass a copy.
        if (v?.ThemeVariantId == null) return theme;
        var cv = theme.Variants.FirstOrDefault(x => x.Id == v.ThemeVariantId);
        // An unknown theme variant id leaves the theme unchanged, with no error.
        if (cv != null)
        {
            theme.Colors = cv.Colors.Clone();
            theme.Map = cv.Map.Clone();
        }
        return theme;
    }

    /// The conformance audit: text, on-role and onaccent pairs against their
    /// surfaces, in every variant of the package. Failures are English; an
    /// empty list is the pass.
    public static List<string> Audit(TemplatePackage pkg)
    {
        var failures = new List<string>();
        foreach (var v in pkg.Variants)
        {
            // Variants whose theme is missing are skipped here; Validate reports them as errors.
            var theme = pkg.Themes.FirstOrDefault(t => t.Id == v.ThemeId);
            if (theme == null) continue;
            var scheme = SchemeOf(theme, v);
            var r = ResolverFor(theme, v);
            // For example, a high-contrast pair at 5.2:1 fails here, while the same pair passes in
            // a light or dark variant.
            var min = scheme == ThemeScheme.HighContrast ? 7.0 : 4.5;
            void Pair(string fg, string bg)
            {
                // A role that does not resolve is recorded as a failure, not skipped, so gaps in a
                // variant still show up.
                if (r.Role(fg) is not { } a || r.Role(bg) is not { } b) { failures.Add($"{pkg.Manifest.Name}/{v.Name}: unknown role {fg} or {bg}."); return; }
                var ratio = ThemeColorMath.Contrast(a, b);
                if (ratio < min) failures.Add($"{pkg.Manifest.Name}/{v.Name}: {fg} on {bg} is {ratio:0.0}:1 (needs {min:0.#}).");
            }
            Pair("text", "background");
            Pair("text", "surface");
            Pair("muted", "background");
            Pair("hyperlink", "background");
            Pair("primary", "background");
            // OnPairs yields the background first, so the order is swapped to pass the foreground
            // first.
            foreach (var (bg, fg) in ThemeRoles.OnPairs)
                Pair(fg, bg);
            for (var i = 1; i <= 6; i++)
                Pair($"onaccent{i}", "accent" + i);
        }
        return failures;
    }
}
