using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace NortaRo.Layout;

/// <summary>
/// Generates the theme stylesheet: every theme as CSS variables. Primary on <c>:root</c>; every other theme
/// keyed by <c>data-cf-theme</c> so nested modules and slides resolve per element. Dark/high-contrast
/// schemes are emitted as overrides.
/// </summary>
public static class ThemeCssGenerator
{
    // A transform reference is `@role/transform...`; spaces, quotes and other characters outside the
    // transform charset terminate it (safe to run over the serialised project text).
    private static readonly Regex s_transformRef = new(@"@[A-Za-z][A-Za-z0-9]*(?:/[A-Za-z0-9.()\-,]+)+", RegexOptions.Compiled);

    /// <summary>Every distinct per-element transform referenced anywhere in the project, so the generator
    /// pre-defines a var for each.</summary>
    public static IReadOnlyList<string> CollectTransformRefs(Project project)
    {
        string text = ProjectSerializer.SerializeFragmentCompact(project);
        // An ordinal sorted set removes duplicates and fixes the order, so the generated CSS is
        // identical across runs for the same project.
        var refs = new System.Collections.Generic.SortedSet<string>(StringComparer.Ordinal);
        // Matching runs over the whole serialised project, so references in any property are
        // found. IsRef filters out matches that only look like references, such as text beginning
        // with '@'.
        foreach (Match m in s_transformRef.Matches(text))
        {
            if (ThemeColorRef.IsRef(m.Value))
            {
                refs.Add(m.Value);
            }
        }
        return [.. refs];
    }

    public static string Generate(Project project, ThemeCssOptions? options = null, ResponsiveSettings? responsive = null)
    {
        // Both halves come from one pass, so the media-query text always follows the theme text
        // and overrides rules of equal specificity.
        var (css, mq) = GenerateParts(project, options, responsive);
        return css + mq;
    }

    /// <summary>The generated stylesheet split in two; concatenated they equal <see cref="Generate"/>:
    /// <c>.css</c> = colours, fonts, tokens and text-style classes;
    /// <c>.mediaCss</c> = the @media blocks (dark/high-contrast scheme overrides, forced colours and
    /// responsive tablet/mobile type sizes).</summary>
    public static (string Css, string MediaCss) GenerateParts(Project project, ThemeCssOptions? options = null, ResponsiveSettings? responsive = null)
    {
        var sb = new StringBuilder();                                                        // themes + tokens
        var mq = new StringBuilder();                                                        // @media blocks, appended after themes (order preserved)
        options ??= new ThemeCssOptions();
        responsive ??= project.Responsive;
        var refs = CollectTransformRefs(project);
        var primary = ProjectThemes.Primary(project);

        // Base scheme's tokens (+ primary colours) on :root.
        Rule(sb, ":root", Block(new ThemeResolver(primary, options.Mode == ColorSchemeMode.DarkOnly ? ThemeScheme.Dark : ThemeScheme.Light), refs, full: true));
        // Text styles follow the token block on :root, so their vars and classes come after the
        // vars they build on and win ties of equal specificity.
        if (options.EmitTextStyles)                                                          // text styles after the tokens so their classes win equal specificity
        {
            TextStyles(sb, mq, primary, responsive);
        }
        Rule(sb, ".cf-player.cf-dark", ChromeVars(new ThemeResolver(primary, ThemeScheme.Dark)));   // keep the player UI legible dark

        if (options.Mode == ColorSchemeMode.FollowSystem)
        {
            var dark = Block(new ThemeResolver(primary, ThemeScheme.Dark), refs, full: false);
            mq.Append("@media (prefers-color-scheme: dark) {\n");
            // Dark applies only when the learner has not explicitly chosen light or high contrast via
            // data-cf-scheme; the attribute rule on line 74 covers an explicit dark choice
            // regardless of the OS setting.
            Rule(mq, "  :root:not([data-cf-scheme=\"light\"]):not([data-cf-scheme=\"hc\"])", dark, indent: "  ");
            mq.Append("}\n");
            Rule(sb, ":root[data-cf-scheme=\"dark\"]", dark);
            Rule(sb, ":root[data-cf-scheme=\"light\"]", Block(new ThemeResolver(primary, ThemeScheme.Light), refs, full: false));
        }
        else if (options.Mode == ColorSchemeMode.DarkOnly)
        {
            // A dark-only course still offers the light scheme when it is selected explicitly.
            Rule(sb, ":root[data-cf-scheme=\"light\"]", Block(new ThemeResolver(primary, ThemeScheme.Light), refs, full: false));
        }

        if (options.IncludeHighContrast)
        {
            var hc = Block(new ThemeResolver(primary, ThemeScheme.HighContrast), refs, full: false);
            mq.Append("@media (prefers-contrast: more) {\n");
            // The high-contrast media query yields to any explicit data-cf-scheme choice, light or
            // dark alike, so a learner's pick beats the OS preference.
            Rule(mq, "  :root:not([data-cf-scheme])", hc, indent: "  ");
            mq.Append("}\n");
            Rule(sb, ":root[data-cf-scheme=\"hc\"]", hc);
        }

        if (options.IncludeForcedColors)
        {
            ForcedColors(mq);
        }

        // Per-module theme overrides: key off the module container so everything nested inherits it.
        foreach (var t in UsedThemes(project).Where(t => t.Id != primary.Id))
        {
            // Theme ids are reduced to ASCII letters, digits, '-' and '_' before going into an
            // attribute selector, so a quote or bracket in an id cannot break the selector. Two
            // ids that differ only in stripped characters map to the same selector.
            var safe = SafeId(t.Id);
            var selector = "[data-cf-theme=\"" + safe + "\"]";
            // A module theme gets the full block (fonts and tokens too), not just colours, so
            // nested content resolves every variable against its own theme.
            Rule(sb, selector, Block(new ThemeResolver(t, options.Mode == ColorSchemeMode.DarkOnly ? ThemeScheme.Dark : ThemeScheme.Light), refs, full: true));
            if (options.Mode == ColorSchemeMode.FollowSystem)
            {
                var dark = Block(new ThemeResolver(t, ThemeScheme.Dark), refs, full: false);
                mq.Append("@media (prefers-color-scheme: dark) {\n");
                // The descendant selector places the module's dark override under the root scheme
                // condition, matching the root-level dark rule above it.
                Rule(mq, "  :root:not([data-cf-scheme=\"light\"]) " + selector, dark, indent: "  ");
                mq.Append("}\n");
                Rule(sb, ":root[data-cf-scheme=\"dark\"] " + selector, dark);
            }
            else if (options.Mode == ColorSchemeMode.DarkOnly)
            {
                Rule(sb, ":root[data-cf-scheme=\"light\"] " + selector, Block(new ThemeResolver(t, ThemeScheme.Light), refs, full: false));
            }
            if (options.EmitTextStyles)
            {
                // Scoped text styles emit no responsive rules; the :root --cf-type-scale and
                // per-style breakpoint sizes come only from the primary theme.
                TextStyles(sb, mq, t, responsive, scope: selector);
            }
        }
        return (sb.ToString(), mq.ToString());
    }

    /// <summary>The distinct themes actually applied to the project's slides, in first-use order — so the CSS + fonts stay lean.</summary>
    public static IReadOnlyList<CourseTheme> UsedThemes(Project project)
    {
        var byId = new HashSet<string>();
        var used = new List<CourseTheme>();
        foreach (var slide in project.AllSlides())
        {
            var t = ProjectThemes.ThemeFor(project, slide);
            // HashSet.Add returns false for an id already seen, so each theme is kept once at its
            // first use; a slide with no theme is skipped.
            if (t is not null && byId.Add(t.Id))
            {
                used.Add(t);
            }
        }
        return used;
    }

    /// <summary>Legacy migration path: a v1 project's single theme as the root variable block.</summary>
    public static string LegacyRoot(Theme legacy)
    {
        var r = ThemeResolver.ForLegacy(legacy);
        var sb = new StringBuilder();
        // The full block (colours, fonts, and tokens) so a pre-themes project still renders its extended catalogue.
        Rule(sb, ":root", Block(r, [], full: true));
        return sb.ToString();
    }

    /// <summary>A CSS value for a generated file — a plain colour verbatim, a theme reference as its
    /// custom-properties var (incl. per-element transforms).</summary>
    public static string ColorToCss(string value)
    {
        if (!ColorValue.IsThemeRef(value))
        {
            return value;
        }
        // A reference with '/' carries a transform and uses the var pre-defined by Block from
        // CollectTransformRefs; it resolves only if that reference was collected.
        if (value.Contains('/'))
        {
            return "var(" + ThemeColorRef.CssVariableFor(value) + ")";   // transform reference -> its pre-defined var
        }
        // Drops the leading '@' and lowercases the rest, so "@Accent1" gives
        // var(--cf-color-accent1).
        return "var(--cf-color-" + value[1..].ToLowerInvariant() + ")";  // @primary -> var(--cf-color-primary)
    }

    /// <summary>Web @font-face rules for embedded font assets; needs each asset's served URL. Only the
    /// themes the course actually uses are covered.</summary>
    public static string FontFaces(Project project, Func<string, string?> assetUrl)
    {
        var sb = new StringBuilder();
        var emitted = new HashSet<string>();
        // The primary is prepended because it styles :root even when no slide applies it;
        // DistinctBy keeps it from appearing twice when it is also used.
        foreach (var theme in UsedThemes(project).Prepend(ProjectThemes.Primary(project)).DistinctBy(t => t.Id))
        {
            foreach (var f in new[] { theme.Fonts.Major, theme.Fonts.Minor })
            {
                if (f.EmbedAssetId is not { } id)
                {
                    continue;
                }
                var url = assetUrl(id);
                // The key is family plus asset, so the same file shared by heading and body or
                // across themes yields one rule. A font whose asset has no URL is skipped
                // silently.
                if (url is null || !emitted.Add(f.Latin + "|" + id))
                {
                    continue;
                }
                // Quotes are stripped from the URL so it cannot close the url("...") string early.
                sb.Append("@font-face { font-family: ").Append(FontSet.Quote(f.Latin))
                  .Append("; src: url(\"").Append(url.Replace("\"", "")).Append("\"); font-weight: ")
                  .Append(f.Weight.ToString(CultureInfo.InvariantCulture)).Append("; font-display: swap; }\n");
            }
        }
        return sb.ToString();
    }

    /// <summary>Advisory build-report warnings for web-unsafe fonts in the themes actually applied.</summary>
    public static IEnumerable<string> FontWarnings(Project project)
    {
        foreach (var theme in UsedThemes(project).Prepend(ProjectThemes.Primary(project)).DistinctBy(t => t.Id))
        {
            foreach (var (slot, f) in new (string, FontSet)[] { ("heading", theme.Fonts.Major), ("body", theme.Fonts.Minor) })
            {
                // Embedded fonts never warn; the safe-font check ignores case, so "arial" matches
                // "Arial".
                if (f.EmbedAssetId is null && !s_safeFonts.Contains(f.Latin))
                {
                    yield return $"Theme '{theme.Name}': the {slot} font '{f.Latin}' is not embedded and may be missing on learners' devices.";
                }
            }
        }
    }

    // --- internals ---

    /// <summary>The variable block for one scheme, in emission order. <paramref name="full"/> adds the font + token variables (for the base <c>:root</c> block); the per-scheme overrides re-emit only colours + chrome.</summary>
    private static List<(string Var, string Value)> Block(ThemeResolver r, IReadOnlyList<string> refs, bool full)
    {
        var vars = new List<(string, string)>();
        foreach (var role in ThemeRoles.Legacy)                                              // the v1 palette (order preserved)
        {
            vars.Add(("--cf-color-" + role, Hex(r, role)));
        }
        foreach (var role in ThemeRoles.All)                                                 // the full named catalogue — colour swatches reference these
        {
            vars.Add(("--cf-c-" + role, Hex(r, role)));
            // Legacy roles already got a --cf-color- var in the loop above; this guard stops a
            // second declaration for them.
            if (!ThemeRoles.Legacy.Contains(role))
            {
                vars.Add(("--cf-color-" + role, Hex(r, role)));                              // also addressable as a colour
            }
        }
        foreach (var transformRef in refs)                                                   // each used @role/transform, resolved for this scheme
        {
            // A transform that does not resolve under this scheme emits no var, so a use of it
            // falls back to the property's initial value.
            var resolved = r.ResolveColor(transformRef);
            if (resolved is not null)
            {
                vars.Add((ThemeColorRef.CssVariableFor(transformRef), resolved));
            }
        }
        vars.AddRange(ChromeVars(r));
        if (full)
        {
            var f = r.Theme.Fonts;
            vars.Add(("--cf-font-body", f.Minor.CssStack()));
            vars.Add(("--cf-font-heading", f.Major.CssStack()));
            vars.Add(("--cf-font-body-weight", f.Minor.Weight.ToString(CultureInfo.InvariantCulture)));
            vars.Add(("--cf-font-heading-weight", f.Major.Weight.ToString(CultureInfo.InvariantCulture)));
            var t = r.Theme.Tokens;
            for (var i = 0; i < t.Space.Length; i++)
            {
                vars.Add(("--cf-space-" + i, Px(t.Space[i])));
            }
            // Radius and type entries are ordered by value, smallest first, so their output order
            // does not depend on dictionary order.
            foreach (var (name, val) in t.Radius.OrderBy(k => k.Value))
            {
                vars.Add(("--cf-radius-" + Slug(name), Px(val)));
            }
            foreach (var (name, step) in t.Type.OrderBy(k => k.Value))
            {
                vars.Add(("--cf-type-" + Slug(name), Px(f.SizeForStep(step))));
            }
            for (var i = 0; i < t.Elevation.Length; i++)
            {
                vars.Add(("--cf-elevation-" + i, t.Elevation[i]));
            }
            vars.Add(("--cf-content-max", Px(t.ContentMaxWidth)));
            vars.Add(("--cf-gap", Px(t.GapDefault)));
            vars.Add(("--cf-dur-fast", t.DurationFast + "ms"));
            vars.Add(("--cf-dur-normal", t.DurationNormal + "ms"));

            // Format tokens: the first three line/effect/fill styles, numbered 1..3.
            var fmt = r.Theme.Formats;
            // Line and effect styles are paired by index, so the count is capped by the shorter
            // list as well as by 3; extra entries in the longer list are ignored.
            for (var i = 0; i < 3 && i < fmt.LineStyles.Count && i < fmt.EffectStyles.Count; i++)
            {
                vars.Add(("--cf-fx-line-" + (i + 1), Px(fmt.LineStyles[i].Width)));
                var fx = fmt.EffectStyles[i];
                // A shadow is written only when it has blur or vertical offset. ShadowAlpha is a
                // percentage: 40 becomes 0.4 in the rgba.
                vars.Add(("--cf-fx-shadow-" + (i + 1), fx.ShadowBlur > 0 || fx.ShadowY != 0
                    ? FormattableString.Invariant($"0 {fx.ShadowY:0.##}px {fx.ShadowBlur:0.##}px rgba(0, 0, 0, {fx.ShadowAlpha / 100.0:0.##})")
                    : "none"));
                vars.Add(("--cf-fx-radius-" + (i + 1), Px(fx.CornerRadius)));
            }
            for (var i = 0; i < 3 && i < fmt.FillStyles.Count; i++)
            {
                vars.Add(("--cf-fx-fill-" + (i + 1), FillCss(r, fmt.FillStyles[i])));
            }
        }
        return vars;

        // A fill's CSS paint: none, a single primary-based colour, or a gradient between two primary transforms.
        string FillCss(ThemeResolver rr, FillStyleDef d)
        {
            // An unresolved transform yields "transparent" rather than a broken gradient stop.
            string C(string transform) => rr.ResolveColor(FormatScheme.Ref("primary", transform)) ?? "transparent";
            return d.Kind switch
            {
                FillStyleKind.None => "none",
                FillStyleKind.Solid => C(d.Transform),
                _ => FormattableString.Invariant($"linear-gradient({d.Angle:0.##}deg, {C(d.Transform)}, {C(d.Transform2)})"),
            };
        }
    }

    /// <summary>The chrome vars for one scheme, prefixed with <c>--cf-</c>.</summary>
    private static List<(string Var, string Value)> ChromeVars(ThemeResolver r) =>
        r.Chrome().Select(kv => ("--cf-" + kv.Key, kv.Value)).ToList();

    /// <summary>Forced-colours (Windows high contrast): system colour keywords for the chrome + colours, so the OS palette wins.</summary>
    private static void ForcedColors(StringBuilder sb)
    {
        sb.Append("@media (forced-colors: active) {\n  :root {\n");
        foreach (var (var, value) in new (string, string)[]
        {
            ("--cf-color-background", "Canvas"), ("--cf-color-text", "CanvasText"), ("--cf-color-hyperlink", "LinkText"),
            ("--cf-chrome-bg", "Canvas"), ("--cf-chrome-fg", "CanvasText"), ("--cf-chrome-border", "CanvasText"),
            ("--cf-chrome-hover", "Highlight"), ("--cf-chrome-hover-fg", "HighlightText"), ("--cf-chrome-accent", "Highlight"),
            ("--cf-chrome-accent-fg", "HighlightText"), ("--cf-chrome-sidebar-bg", "Canvas"), ("--cf-chrome-seek-track", "GrayText"),
            ("--cf-chrome-seek-fill", "Highlight"), ("--cf-chrome-focus-ring", "Highlight"),
        })
        {
            sb.Append("    ").Append(var).Append(": ").Append(value).Append(";\n");
        }
        sb.Append("  }\n}\n");
    }

    /// <summary>Text styles: per-style <c>--cf-text-*</c> vars (on <c>:root</c>, or under
    /// <paramref name="scope"/> for a module's theme override) and <c>.cf-ts-&lt;id&gt;</c> classes using
    /// them — font, size, weight, italic, line height, letter spacing, colour, case, space before/after.
    /// Only without a scope, the responsive tablet/mobile type scale and per-style size overrides are
    /// appended to <paramref name="mq"/>.</summary>
    private static void TextStyles(StringBuilder sb, StringBuilder mq, CourseTheme theme, ResponsiveSettings resp, string? scope = null)
    {
        var fs = theme.Fonts;
        var ts = theme.TextStyles;
        var tokens = theme.Tokens;
        var prefix = scope is null ? "" : scope + " ";
        var vars = new List<(string, string)>();
        foreach (var style in ts.Styles)
        {
            var id = Slug(style.Id);
            var r = ts.Resolve(style.Id, fs);
            vars.Add(("--cf-text-" + id + "-font", FontCss(fs, r.Font)));
            vars.Add(("--cf-text-" + id + "-size", Px(r.SizePx)));
            vars.Add(("--cf-text-" + id + "-weight", r.Weight.ToString(CultureInfo.InvariantCulture)));
            vars.Add(("--cf-text-" + id + "-lh", r.LineHeight.ToString("0.###", CultureInfo.InvariantCulture)));
            vars.Add(("--cf-text-" + id + "-ls", r.LetterSpacing.ToString("0.###", CultureInfo.InvariantCulture) + "em"));
            vars.Add(("--cf-text-" + id + "-color", ColorToCss(r.Color)));
        }
        // The vars go on the module selector, so a module's text styles shadow the :root ones for
        // everything inside it.
        if (scope is not null)                                                                 // module override scope: expose these text styles' values for the scope's descendants
        {
            Rule(sb, scope, vars);
        }
        else
        {
            Rule(sb, ":root", vars);                                                           // the global scope: a module's scoped vars inherit from here
        }
        sb.Append("/* text styles */\n");
        foreach (var style in ts.Styles)
        {
            var id = Slug(style.Id);
            var r = ts.Resolve(style.Id, fs);
            // Size is the style var times --cf-type-scale, which defaults to 1 when no breakpoint
            // rule sets it. For example, 20px at a tablet scale of 0.9 gives 18px.
            sb.Append(prefix).Append(".cf-ts-").Append(id).Append(" { font-family: var(--cf-text-").Append(id).Append("-font); font-size: calc(var(--cf-text-").Append(id).Append("-size) * var(--cf-type-scale, 1)); font-weight: var(--cf-text-").Append(id)
              .Append("-weight); font-style: ").Append(r.Italic ? "italic" : "normal").Append("; line-height: var(--cf-text-").Append(id).Append("-lh); letter-spacing: var(--cf-text-").Append(id).Append("-ls); color: var(--cf-text-").Append(id).Append("-color); margin: ")
              .Append(Px(r.SpaceBefore)).Append(" 0 ").Append(Px(r.SpaceAfter)).Append(';');
            // Title, or any case besides Upper and Lower, maps to capitalize.
            if (r.Case != TextCase.None)
            {
                sb.Append(" text-transform: ").Append(r.Case == TextCase.Upper ? "uppercase" : r.Case == TextCase.Lower ? "lowercase" : "capitalize").Append(';');
            }
            sb.Append(" }\n");
        }
        if (scope is null)
        {
            // Responsive: one theme-wide multiplier per breakpoint, then per-style overrides
            // — appended into the media-query half.
            mq.Append("@media (max-width: ").Append(CssGenerator.Num(resp.DesktopMinWidth - 0.02)).Append("px) { :root { --cf-type-scale: ").Append(tokens.ScaleByBreakpoint.GetValueOrDefault("tablet", 1.0).ToString("0.###", CultureInfo.InvariantCulture)).Append("; } }\n");
            mq.Append("@media (max-width: ").Append(CssGenerator.Num(resp.TabletMinWidth - 0.02)).Append("px) { :root { --cf-type-scale: ").Append(tokens.ScaleByBreakpoint.GetValueOrDefault("mobile", 1.0).ToString("0.###", CultureInfo.InvariantCulture)).Append("; } }\n");
            foreach (var style in ts.Styles.Where(s => s.SizeByBreakpoint is not null))
            {
                var cls = Slug(style.Id);
                var r = ts.Resolve(style.Id, fs);
                // Each breakpoint's cap is the minimum width of the next larger breakpoint, using
                // the same 0.02px offset as the scale rules above.
                foreach (var (bp, cap) in new (string, double)[] { ("tablet", resp.DesktopMinWidth), ("mobile", resp.TabletMinWidth) })
                {
                    if (ts.SizeMultiplier(style.Id, bp) is { } mult)
                    {
                        // Per-style overrides set an absolute px size, replacing the scale calc
                        // for that class at that width. For example, 24px with a multiplier of
                        // 0.75 gives 18px.
                        mq.Append("@media (max-width: ").Append(CssGenerator.Num(cap - 0.02)).Append("px) { .cf-ts-").Append(cls).Append(" { font-size: ").Append(Px(r.SizePx * mult)).Append("; } }\n");
                    }
                }
            }
        }
    }

    /// <summary>A family's CSS font stack from the theme's font scheme.</summary>
    private static string FontCss(FontScheme f, string family) => f.CssStack(family);

    /// <summary>A role's hex colour; black when the role doesn't resolve.</summary>
    private static string Hex(ThemeResolver r, string role) => (r.Role(role) ?? new Rgba(0, 0, 0)).ToHex();

    private static void Rule(StringBuilder sb, string selector, List<(string Var, string Value)> vars, string indent = "")
    {
        // Empty variable lists emit no rule at all, not an empty selector block.
        if (vars.Count == 0)
        {
            return;
        }
        sb.Append(selector).Append(" {\n");
        foreach (var (var, value) in vars)
        {
            sb.Append(indent).Append("  ").Append(var).Append(": ").Append(value).Append(";\n");
        }
        sb.Append(indent).Append("}\n");
    }

    /// <summary>CSS pixel value — invariant decimals (never locale separators).</summary>
    private static string Px(double v) => v.ToString("0.###", CultureInfo.InvariantCulture) + "px";

    private static string Slug(string s)
    {
        var sb = new StringBuilder();
        foreach (var c in s.ToLowerInvariant())
        {
            // Every character other than an ASCII letter, digit or '-' becomes '-', so "Body Text"
            // becomes "body-text"; distinct ids can end up with the same slug.
            sb.Append(char.IsAsciiLetterOrDigit(c) || c is '-' ? c : '-');
        }
        return sb.ToString();
    }

    private static string SafeId(string id) => new(id.Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_').ToArray());

    /// <summary>Fonts commonly available on learners' devices — referencing them by name is safe.</summary>
    private static readonly HashSet<string> s_safeFonts = new(StringComparer.OrdinalIgnoreCase)
    {
        "Segoe UI", "Segoe UI Semibold", "Arial", "Helvetica", "Georgia", "Times New Roman", "Verdana",
        "Trebuchet MS", "Tahoma", "Calibri", "Cambria", "Consolas", "Courier New", "system-ui", "sans-serif", "serif", "monospace",
    };
}
