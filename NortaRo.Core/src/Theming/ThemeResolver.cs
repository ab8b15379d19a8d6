using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using NortaRo.Core.Accessibility;

namespace NortaRo.Core.Theming;

/// <summary>
/// Resolves a <see cref="CourseTheme"/> against one <see cref="ThemeScheme"/> plus an
/// optional user variant. This is the <em>describe once, render many</em> core: canvas,
/// player, thumbnails, gallery, chrome, PDF, SCORM, print.
/// </summary>
public sealed class ThemeResolver
{
    /// <summary>
    /// Built on first use so that resolving a scheme and deriving semantic roles costs nothing
    /// until a colour is actually asked for.
    /// </summary>
    private readonly Lazy<Dictionary<string, Rgba>> _roles;
    /// <summary>
    /// Caches each '@' reference string to its result, including null for references that fail, so
    /// repeat failures are not reparsed. Entries never expire, so the roles they were built from
    /// must stay fixed for this instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, Rgba?> _cache = new(StringComparer.Ordinal);

    public ThemeResolver(CourseTheme theme, ThemeScheme scheme = ThemeScheme.Light, string? variantId = null)
    {
        Theme = theme ?? throw new ArgumentNullException(nameof(theme));
        Scheme = scheme;
        VariantId = variantId;
        // Scheme and variant are fixed in the constructor, so both the lazy role table and the
        // reference cache stay valid for the instance's whole life.
        _roles = new Lazy<Dictionary<string, Rgba>>(BuildRoles);
    }

    public CourseTheme Theme { get; }
    public ThemeScheme Scheme { get; }
    public string? VariantId { get; }

    // ============================== schemes ==============================

    public (ColorScheme Scheme, ColorMap Map) ActiveScheme() =>
        Scheme switch
        {
            ThemeScheme.Dark => Theme.VariantOf(VariantKind.Dark) is { } d
                ? (d.Colors, d.Map)
                : SemanticPalette.DeriveDark(Theme.Colors),
            ThemeScheme.HighContrast => Theme.VariantOf(VariantKind.HighContrast) is { } h
                ? (h.Colors, h.Map)
                : SemanticPalette.DeriveHighContrast(Theme.Colors),
            _ when VariantId is not null
                && Theme.Variants.FirstOrDefault(v => v.Id == VariantId && v.Kind == VariantKind.Custom) is { } c
                    => (c.Colors, c.Map),
            _ => (Theme.Colors, Theme.Map),
        };

    // ============================== roles ==============================

    private Dictionary<string, Rgba> BuildRoles()
    {
        // Dark and high-contrast use an authored variant when present and otherwise derive from
        // the light colours. A custom variant is only consulted for the remaining schemes.
        var (scheme, map) = ActiveScheme();
        var roles = new Dictionary<string, Rgba>(StringComparer.Ordinal);

        foreach (var slot in ThemeRoles.PaletteSlots)
            roles[slot] = Rgba.TryParse(scheme.GetSlot(slot), out var c) ? c : new Rgba(0, 0, 0);

        // Derived semantic roles are written after the palette slots and overwrite any slot that
        // has the same name.
        foreach (var (role, c) in SemanticPalette.Derive(scheme, map, Scheme == ThemeScheme.HighContrast))
            roles[role] = c;

        return roles;
    }

    public IReadOnlyDictionary<string, Rgba> Roles => _roles.Value;

    /// <summary>
    /// Role names are canonicalised before lookup, so aliases hit the same entry. An unknown role
    /// gives null, not black.
    /// </summary>
    public Rgba? Role(string role) => _roles.Value.TryGetValue(ThemeRoles.Canonical(role), out var c) ? c : null;

    // ============================== value resolution ==============================

    /// <summary>
    /// Resolve any theme-aware color string: a <c>@role</c> reference (with transforms),
    /// a literal token, or a literal hex. Unknown roles do not resolve (callers fall
    /// back rather than inverting their meaning).
    /// </summary>
    public bool TryResolve(string? value, out Rgba color)
    {
        color = default;
        if (string.IsNullOrWhiteSpace(value)) return false;
        // Anything not starting with '@' is parsed as a literal and never enters the cache.
        if (value[0] != '@') return Rgba.TryParse(value, out color);

        // The static lambda plus state argument avoids a closure allocation per call. Under a race
        // ResolveRef may run twice for one key, which is harmless because it has no side effects.
        if (_cache.GetOrAdd(value, static (text, r) => r.ResolveRef(text), this) is { } c)
        {
            color = c;
            return true;
        }

        return false;
    }

    private Rgba? ResolveRef(string text)
    {
        if (!ThemeColorRef.TryParse(text, out var reference)) return null;
        return Role(reference.Role) is { } base_
            ? ThemeColorMath.Apply(base_, reference.Transforms)
            : null;
    }

    /// <summary>
    /// Resolve a color property value for <em>paint</em>: a <c>@role</c> reference
    /// (with transforms) becomes hex, or null when it does not resolve. Anything else
    /// passes through unchanged.
    /// </summary>
    public string? ResolveColor(string? value)
    {
        // Only '@' references are rewritten. Null, empty and literal values are returned as given,
        // even when they are not valid colours.
        if (value is null || value.Length == 0 || value[0] != '@') return value;
        return TryResolve(value, out var c) ? c.ToHex() : null;
    }

    /// <summary>
    /// Resolve a complete fill/gradient paint spec: the colors of the gradient stops
    /// are resolved; a plain color resolves as in <see cref="ResolveColor"/>.
    /// </summary>
    public string? ResolveFill(string? fill)
    {
        if (fill is null) return null;
        if (NortaRo.Core.Model.GradientPaint.TryParse(fill, out var gradient))
        {
            var stops = gradient.Stops
                .Select(s => s with { Color = ResolveColor(s.Color) ?? "transparent" })
                .ToList();
            return (gradient with { Stops = stops }).Format();
        }

        return ResolveColor(fill);
    }

    /// <summary>
    /// Resolve a <c>@minor-latin</c>-style font reference through the theme fonts.
    /// </summary>
    public string? ResolveFont(string? family) => Theme.Fonts.ResolveFamily(family);

    /// <summary>Registered shape style resolved against this scheme (null when unregistered).</summary>
    public ResolvedShapeStyle? ShapeStyle(string? id)
    {
        var style = Theme.Formats.FindStyle(id);
        return style is null ? null : Theme.Formats.Resolve(style);
    }

    /// <summary>Registered text style resolved against this theme.</summary>
    public ResolvedTextStyle TextStyle(string? id) => Theme.TextStyles.Resolve(id, Theme.Fonts);

    // ============================== chrome ==============================

    private IReadOnlyDictionary<string, string>? _chrome;

    /// <summary>
    /// The player/editor/quiz chrome palette for this scheme — the single source a
    /// shell paints from (browser CSS variables, WinUI resources). Values are concrete
    /// hex; unresolved entries are omitted so each shell keeps its own default (render
    /// must fail soft — a missing chrome slot never blanks the player).
    /// </summary>
    public IReadOnlyDictionary<string, string> Chrome()
    {
        // Built once and then memoised. Two threads may both build it, but the results are equal,
        // so the last write winning is harmless.
        if (_chrome is not null) return _chrome;
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // Falls back to white when the scheme has no background role, for example 4.5:1 inks are
        // then measured against #FFFFFF.
        var canvas = Role("background") ?? new Rgba(255, 255, 255);
        foreach (var key in ChromePalette.ChromeKeys.Select(k => "chrome-" + k)
            .Concat(ChromePalette.QuizKeys.Select(k => "quiz-" + k)))
        {
            var authored = Theme.Chrome.Get(key, Scheme);
            if (authored is null || !TryResolve(authored, out var color)) continue;
            // Authored overrides, and dark overrides in the dark scheme, are taken as written and
            // are not contrast-adjusted.
            var overridden = Theme.Chrome.Overrides.ContainsKey(key)
                || (Scheme == ThemeScheme.Dark && Theme.Chrome.DarkOverrides.ContainsKey(key));
            // Derived *-text inks are enforced against the background canvas; the
            // checks below then measure the enforced ink, not the raw seed.
            if (key.EndsWith("-text", StringComparison.Ordinal) && !overridden)
                color = ThemeColorMath.EnsureContrast(
                    color, canvas, Scheme == ThemeScheme.HighContrast ? 7.0 : 4.5);
            result[key] = color.ToHex();
        }

        // System fill+ink pairs only: each ink is made readable on its fill.
        var contrast = Scheme == ThemeScheme.HighContrast ? 7.0 : 4.5;
        if (result.TryGetValue("chrome-bg", out var bg) && result.TryGetValue("chrome-fg", out var fg))
        {
            // Hover ink is checked against the hover fill, or against chrome-bg when there is no
            // hover fill, at the scheme's ratio (7.0 in high contrast, otherwise 4.5).
            var hoverInk = PlayerColors.ReadableInk(
                result.GetValueOrDefault("chrome-hover") ?? bg, fg, contrast, bg);
            if (hoverInk is not null) result["chrome-hover-fg"] = hoverInk;
        }

        if (result.TryGetValue("chrome-accent", out var accent) && result.TryGetValue("chrome-accent-fg", out var accentFg))
        {
            // Accent ink always targets 4.5, even in high contrast. Its value is compared with the
            // first 7 characters of the authored ink, so that "#RRGGBBAA" matching "#RRGGBB"
            // counts as unchanged and is kept.
            var ink = PlayerColors.ReadableInk(
                accent, accentFg, 4.5, result.GetValueOrDefault("chrome-bg") ?? "#FFFFFF");
            if (ink is not null
                && !string.Equals(ink, accentFg.Length > 7 ? accentFg[..7] : accentFg,
                    StringComparison.OrdinalIgnoreCase))
            {
                result["chrome-accent-fg"] = ink;
            }
        }

        return _chrome = result;
    }

    // ============================== legacy masters ==============================

    private static readonly ConditionalWeakTable<Model.Theme, LegacyEntry> s_legacy = new();

    private sealed record LegacyEntry(string Signature, ThemeResolver Resolver);

    /// <summary>
    /// Lift a legacy master through the typed catalog under the shared concurrency
    /// contract (weak identity cache + field signature).
    /// </summary>
    public static ThemeResolver ForLegacy(Model.Theme legacy)
    {
        var colors = legacy.Colors;
        // The signature catches in-place edits to a legacy theme object. The weak table keys by
        // object identity, so a changed field must force a rebuild.
        var signature = string.Join('|',
            colors.Background, colors.Text, colors.Accent1, colors.Accent2, colors.Accent3,
            colors.Accent4, colors.Accent5, colors.Accent6, colors.Hyperlink,
            legacy.HeadingFont, legacy.BodyFont);

        // A stale signature falls through and replaces the entry. Because the table is weak, the
        // resolver dies together with its theme object.
        if (s_legacy.TryGetValue(legacy, out var cached) && cached.Signature == signature)
            return cached.Resolver;

        var resolver = new ThemeResolver(LegacyThemeAdapter.ToCourseTheme(legacy));
        s_legacy.AddOrUpdate(legacy, new LegacyEntry(signature, resolver));
        return resolver;
    }
}

/// <summary>
/// Resolution seam: the canvas consumes this once for a slide and every element
/// resolves against the result (editor ↔ player ↔ handout ↔ thumbnail parity).
/// </summary>
public static class ThemeView
{
    /// <summary>The slide's effective theme, built for the slide's effective scheme.
    /// The authored <paramref name="project"/> theme is not mutated.</summary>
    public static Model.Theme ForSlide(
        Model.Project project,
        Model.Slide slide,
        CourseTheme? previewOverride = null,
        ThemeScheme scheme = ThemeScheme.Light)
    {
        var ct = previewOverride ?? ProjectThemes.ThemeFor(project, slide);
        // The first legacy-bound theme IS the embedded master: light scheme,
        // no preview → reuse the project's own theme object.
        if (previewOverride is null && scheme == ThemeScheme.Light
            && ct.LegacyBound && project.ThemeLibrary.Themes.Count > 0
            && ReferenceEquals(ct, project.ThemeLibrary.Themes[0]))
        {
            // Returns the project's own object, not a copy. Callers must not mutate it, or the
            // authored theme changes.
            return project.Theme;
        }

        return Build(ct, scheme);
    }

    public static Model.Theme Build(CourseTheme ct, ThemeScheme scheme = ThemeScheme.Light)
    {
        var resolver = new ThemeResolver(ct, scheme);
        string C(string role, string fallback) => resolver.ResolveColor("@" + role) ?? fallback;

        var t = new Model.Theme
        {
            Name = ct.Name,
            HeadingFont = ct.Fonts.Major.Latin,
            BodyFont = ct.Fonts.Minor.Latin,
            Resolver = resolver,
        };
        var c = t.Colors;
        // Background and text fall back to fixed white/black. Accents and hyperlink keep the
        // defaults of the new Model.Theme when a role does not resolve.
        c.Background = C("background", "#FFFFFF");
        c.Text = C("text", "#000000");
        c.Accent1 = C("accent1", c.Accent1);
        c.Accent2 = C("accent2", c.Accent2);
        c.Accent3 = C("accent3", c.Accent3);
        c.Accent4 = C("accent4", c.Accent4);
        c.Accent5 = C("accent5", c.Accent5);
        c.Accent6 = C("accent6", c.Accent6);
        c.Hyperlink = C("hyperlink", c.Hyperlink);
        return t;
    }

    /// <summary>Carried resolver or a cached ad-hoc one for a
    /// hand-built legacy theme literal.</summary>
    public static ThemeResolver ResolverOf(Model.Theme theme) => theme.Resolver ?? ThemeResolver.ForLegacy(theme);
}
