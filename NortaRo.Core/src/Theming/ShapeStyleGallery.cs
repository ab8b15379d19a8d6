using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming
{
    /// <summary>Builds the swatches the shape-style and picture-frame pickers offer for a theme.</summary>
    public static class ShapeStyleGallery
    {
        // Catalog group names.
        public const string ThemeGroup = "Theme Styles";
        public const string PresetGroup = "Presets";
        public const string PictureGroup = "Picture Styles";

        /// <summary>
        /// The contrast floor text must reach over every color a fill paints: 4.5:1 is the WCAG
        /// AA minimum for normal text.
        /// </summary>
        public const double MinTextContrast = 4.5;

        /// <summary>
        /// The theme's shape styles followed by per-role outline and light-fill presets, resolved
        /// through the light scheme. Text colors are re-picked where the authored pair falls
        /// below <see cref="MinTextContrast"/>.
        /// </summary>
        public static IReadOnlyList<ShapeStyleSwatch> Build(CourseTheme theme)
        {
            ArgumentNullException.ThrowIfNull(theme);
            var r = new ThemeResolver(theme, ThemeScheme.Light, null);
            var f = theme.Formats;

            var swatches = new List<ShapeStyleSwatch>();

            // ---- Theme styles ----
            foreach (var style in f.ShapeStyles)
            {
                var entry = f.Resolve(style);
                // Only levels 1 to 3 that the theme actually defines pick an effect style, so a
                // level of 0, above 3, or past the end of EffectStyles means no shadow.
                var effect = style.EffectLevel >= 1 && style.EffectLevel <= 3
                    && style.EffectLevel <= f.EffectStyles.Count
                    ? f.EffectStyles[style.EffectLevel - 1] : null;
                // Level 1 keeps the authored fill and only re-picks text; level 2 may also swap
                // the fill for a gradient; any other level keeps the authored pair unchecked.
                var (actualFill, actualText) = style.FillLevel switch
                {
                    1 => (entry.Fill, ReadableOnTint(r, entry.Fill, entry.TextColor, style.ColorRole)),
                    2 => Readable(r, new[]
                        {
                            entry.Fill,
                            GradientPaint.Linear(180.0, "@" + style.ColorRole, "@" + style.ColorRole + "/darker25"),
                            GradientPaint.Linear(180.0, "@" + style.ColorRole + "/lighter40", "@" + style.ColorRole + "/lighter20"),
                        },
                        TextCandidates(entry.TextColor, style.ColorRole)),
                    _ => (entry.Fill, entry.TextColor),
                };
                // The stroke width is zeroed when the style has no stroke, so Make never records a
                // width without a color.
                swatches.Add(Make(r, style.Id, style.Name, ThemeGroup, actualFill,
                    entry.Stroke, entry.Stroke == null ? 0 : entry.StrokeWidth, entry.Dash, actualText,
                    effect?.ShadowBlur ?? 0, effect?.ShadowY ?? 0, (effect?.ShadowAlpha ?? 0) / 100.0));
            }

            // ---- Presets: per-role outline and light fill ----
            foreach (var role in PresetRoles)
            {
                // Outline presets have no fill, so text is judged against the page background and
                // starts from the role color itself before trying its variants.
                var outlineText = ReadableOn(r, "@background", "@" + role,
                    new[] { "@" + role + "/darker25", "@" + role + "/darker50", "@" + role + "/lighter40",
                        "@" + role + "/lighter60", "@" + role + "/darker75", "@text" });
                swatches.Add(Make(r, "outline-" + role, "Outline " + Title(role), PresetGroup,
                    null, "@" + role, 2, StrokeDash.Solid, outlineText, 0, 0, 0));
            }
            foreach (var role in PresetRoles)
            {
                // The light-fill preset paints the role's lightest tint, and its text starts from
                // the full role color before falling back to darker variants.
                var fill = FormatScheme.Ref(role, "lighter80");
                var text = ReadableOnTint(r, fill, "@" + role, role);

                swatches.Add(Make(r, "light-" + role, "Light Fill " + Title(role), PresetGroup,
                    fill, "@" + role, 1, StrokeDash.Solid, text, 6, 2, 0.18));
            }
            return swatches;
        }

        /// <summary>
        /// Text candidates for a re-picked fill, in priority order: the authored text first, the
        /// role's "on" color for an accent role, then neutral fallbacks.
        /// </summary>
        private static string[] TextCandidates(string? preferred, string role) => new[]
        {
            preferred,
            role.StartsWith("accent", StringComparison.Ordinal) ? "@on" + role : null,
            "@light1",
            "@dark1",
            "@text",
            "@background",
            "@dark1/darker50",
        };

        /// <summary>
        /// The text color for a tinted fill: the preferred color if it is readable, else the
        /// role's darker variants and then neutral colors. Null when nothing is preferred.
        /// </summary>
        public static string? ReadableOnTint(ThemeResolver r, string? fill, string? preferred, string role) =>
            preferred is null ? null
                : ReadableOn(r, fill, preferred, new[]
                {
                    "@" + role + "/darker50", "@" + role + "/darker65", "@" + role + "/darker80",
                    "@dark1", "@text", "@light1",
                });

        /// <summary>
        /// The first candidate, preferred foremost, that clears the floor over every color the
        /// fill paints — or, when none does, the one with the highest worst-case contrast,
        /// earlier candidates winning ties. A fill without resolvable colors keeps the preferred text.
        /// </summary>
        public static string? ReadableOn(ThemeResolver r, string? fill, string? preferred,
            IEnumerable<string> alternatives)
        {
            // A fill that does not resolve, or that yields no hex colors, cannot be measured, so
            // the preferred text is kept as is.
            var stops = Stops(r, fill);
            if (stops is null || stops.Count == 0) return preferred;

            // Starting from the preferred text means it is returned if every candidate scores
            // below the -1 start, which Worst never returns.
            string? best = preferred;
            var bestRatio = -1.0;
            foreach (var candidate in new[] { preferred }.Concat(alternatives))
            {
                var worst = Worst(r, candidate, stops);
                if (worst >= MinTextContrast) return candidate;
                // The strict comparison keeps the earlier candidate on a tie.
                if (worst > bestRatio) { best = candidate; bestRatio = worst; }
            }
            return best;
        }

        /// <summary>
        /// The first (fill, text) pair, in the given order, whose text clears the floor over every
        /// color its fill paints; else the pair with the highest worst-case contrast, else the
        /// first fill with the first text.
        /// </summary>
        public static (string Fill, string Text) Readable(ThemeResolver r,
            IReadOnlyList<string> fills, IReadOnlyList<string> texts)
        {
            // Both lists must be non-empty; an empty one throws here. If no fill resolves, this
            // first pair is returned even if it was never measured.
            var best = (Fill: fills[0], Text: texts[0]);
            var bestRatio = -1.0;
            foreach (var fill in fills)
            {
                var stops = Stops(r, fill);
                // A fill that does not resolve is skipped rather than scored, so it can only come
                // back through the first-pair default.
                if (stops is null || stops.Count == 0) continue;
                foreach (var text in texts)
                {
                    // TextCandidates leaves null in slots it does not fill, such as the "on" color
                    // for a non-accent role.
                    if (text is null) continue;
                    var worst = Worst(r, text, stops);
                    if (worst >= MinTextContrast) return (fill, text);
                    if (worst > bestRatio) { best = (fill, text); bestRatio = worst; }
                }
            }
            return best;
        }

        /// <summary>
        /// Every hex color the resolved fill contains, in order; null when the fill does not resolve.
        /// </summary>
        private static List<string>? Stops(ThemeResolver r, string? fill)
        {
            var serialized = r.ResolveFill(fill);
            if (serialized is null) return null;

            // Six or eight hex digits match both opaque and alpha colors, so every stop of a
            // gradient counts, not just the first.
            return Regex.Matches(serialized, "#[0-9A-Fa-f]{6,8}")
                .Select(m => m.Value)
                .ToList();
        }

        /// <summary>
        /// The text color's worst contrast over every stop; 0 when the text does not resolve.
        /// Stops that do not parse count as 21:1.
        /// </summary>
        public static double Worst(ThemeResolver r, string text, IReadOnlyList<string> stops)
        {
            var token = r.ResolveColor(text);
            // Text that cannot be resolved scores 0, below every real ratio, so it is picked only
            // when nothing else measures.
            if (token is null || !ColorValue.TryParse(token, out var tr, out var tg, out var tb, out _)) return 0;
            // A stop that cannot be parsed scores the maximum ratio of 21, so it never becomes the
            // worst case and never blocks a candidate.
            return stops.Min(s => ColorValue.TryParse(s, out var ar, out var ag, out var ab, out _)
                ? ColorMath.ContrastRatio((tr, tg, tb), (ar, ag, ab)) : 21.0);
        }

        /// <summary>Picture-frame picker entries: borders and shadows without a fill.</summary>
        public static IReadOnlyList<ShapeStyleSwatch> PictureFrames(CourseTheme theme)
        {
            ArgumentNullException.ThrowIfNull(theme);
            var r = new ThemeResolver(theme, ThemeScheme.Light, null);
            return new[]
            {
                Make(r, "picture-plain", "No Frame", PictureGroup, null, null, 0,
                    StrokeDash.Solid, null, 0, 0, 0),
                Make(r, "picture-thin", "Thin Border", PictureGroup, null, "@text", 1,
                    StrokeDash.Solid, null, 0, 0, 0),
                Make(r, "picture-accent", "Accent Border", PictureGroup, null, "@accent1", 3,
                    StrokeDash.Solid, null, 0, 0, 0),
                Make(r, "picture-white", "White Frame with Shadow", PictureGroup, null,
                    "#FFFFFF", 6, StrokeDash.Solid, null, 10, 4, 0.35),
                Make(r, "picture-dark", "Dark Frame with Shadow", PictureGroup, null,
                    "@dark1", 6, StrokeDash.Solid, null, 10, 4, 0.35),
                Make(r, "picture-shadow", "Drop Shadow", PictureGroup, null,
                    null, 0, StrokeDash.Solid, null, 8, 5, 0.4),
                Make(r, "picture-soft", "Soft Shadow", PictureGroup, null,
                    null, 0, StrokeDash.Solid, null, 20, 6, 0.25),
            };
        }

        // The roles that get outline and light-fill presets.
        private static readonly string[] PresetRoles =
            { "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "dark1" };

        /// <summary>
        /// Stroke and width are cleared together. For example, width 2 with a null stroke is stored
        /// as no stroke with width 0.
        /// </summary>
        private static ShapeStyleSwatch Make(ThemeResolver r, string id, string name, string group,
            string? fill, string? stroke, double width, StrokeDash dash, string? text,
            double blur, double distance, double opacity)
        {
            var actualFill = r.ResolveFill(fill);
            // A stroke is resolved only when the width is positive, so a zero-width border keeps
            // no color.
            var actualStroke = width > 0 ? r.ResolveColor(stroke) : null;

            // Without a resolvable text color the theme's text color is used, then a fixed dark gray.
            var actualText = r.ResolveColor(text) ?? r.ResolveColor("@text") ?? "#1F2937";

            return new ShapeStyleSwatch(id, name, group, fill, width > 0 ? stroke : null,
                width > 0 && stroke is not null ? width : 0, dash, text,
                blur, distance, opacity, actualFill, actualStroke, actualText);
        }

        /// <summary>
        /// The role name after its prefix is kept as the number, so "accent3" becomes "Accent 3"
        /// and "dark1" becomes "Dark 1". Any other role is returned unchanged.
        /// </summary>
        private static string Title(string role) =>
            role.StartsWith("accent", StringComparison.Ordinal) ? "Accent " + role[6..]
                : role.StartsWith("dark", StringComparison.Ordinal) ? "Dark " + role[4..]
                : role;
    }
}
