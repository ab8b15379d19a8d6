using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// One fill level of the theme's <c>fmtScheme</c>. For the solid kind,
/// <see cref="Transform"/> is an optional suffix of <c>lighter##</c> /
/// <c>darker##</c> / percent, applied to the variant's color role
/// (<c>accent1</c> + <c>lighter80</c>); for <c>Gradient</c> it transforms the
/// first stop and <see cref="Transform2"/> the second over <see cref="Angle"/>.
/// </summary>
public sealed class FillStyleDef
{
    public FillStyleKind Kind { get; set; } = FillStyleKind.Solid;

    public string Transform { get; set; } = "";

    /// <summary>Second gradient stop's transform (gradient kind only).</summary>
    public string Transform2 { get; set; } = "";

    /// <summary>Gradient direction in degrees (gradient kind only).</summary>
    public double Angle { get; set; } = 180;
}

/// <summary>
/// One line level of <c>fmtScheme</c>: <see cref="Width"/> in px (0 hides the
/// shape outline); <see cref="Transform"/> tints the style's color role.
/// </summary>
public sealed class LineStyleDef
{
    public double Width { get; set; } = 1;

    public string Transform { get; set; } = "";

    /// <summary>
    /// Stroke dash pattern (OOXML <c>prstDash</c>).
    /// </summary>
    public StrokeDash Dash { get; set; }
}

/// <summary>
/// One effect level of <c>fmtScheme</c>: a drop shadow (offset + blur + alpha)
/// and corner radius, all px except the alpha which is 0–100 percent black.
/// </summary>
public sealed class EffectStyleDef
{
    public double ShadowY { get; set; }

    public double ShadowBlur { get; set; }

    public double ShadowAlpha { get; set; } = 20;

    public double CornerRadius { get; set; }
}

/// <summary>
/// A quick style: one level on each of the three axes of the theme's
/// <c>fmtScheme</c> plus a color role. Resolving a shape's style reads its three
/// levels and color role from the live scheme instead of from hard-coded bytes,
/// so restyling the fmtScheme restyles every shape.
/// </summary>
public sealed class ShapeStyle
{
    /// <summary><c>subtle-accent1</c> style; also the slide-theme override key.</summary>
    public string Id { get; set; } = "";

    public string Name { get; set; } = "";

    /// <summary>1–3, indexing <see cref="FormatScheme.FillStyles"/>.</summary>
    public int FillLevel { get; set; } = 1;

    /// <summary>1–3, indexing <see cref="FormatScheme.LineStyles"/>.</summary>
    public int LineLevel { get; set; } = 1;

    /// <summary>1–3, indexing <see cref="FormatScheme.EffectStyles"/>; 0 means no effect.</summary>
    public int EffectLevel { get; set; }

    /// <summary>Variant role: accent1–accent6 or dark1.</summary>
    public string ColorRole { get; set; } = "accent1";

    /// <summary>
    /// A role this specific style reads for its label, instead of the text color
    /// picked from its fill.
    /// </summary>
    public string? FontColorRole { get; set; }
}

/// <summary>
/// The axes of a theme's preset workshop: the fill, line, and effect
/// levels of <c>fmtScheme</c>, the background fill styles, and the quick
/// styles that index one fill, one line, and one effect level each.
/// </summary>
public sealed class FormatScheme
{
    public List<FillStyleDef> FillStyles { get; set; } = [];

    public List<LineStyleDef> LineStyles { get; set; } = [];

    public List<EffectStyleDef> EffectStyles { get; set; } = [];

    public List<FillStyleDef> BackgroundStyles { get; set; } = [];

    /// <summary>Quick styles keyed by style id (<c>subtle-accent1</c>…).</summary>
    public List<ShapeStyle> ShapeStyles { get; set; } = [];

    /// <summary>Level names in scheme order: subtle, moderate, intense.</summary>
    public static IReadOnlyList<string> LevelNames { get; } = ["subtle", "moderate", "intense"];

    /// <summary>
    /// The 3 × 7 quick-style gallery: one style per level per color role
    /// (subtle/moderate/intense × accent1…accent6 + dark1). Fill and line use the
    /// level; the effect uses the level below it, so subtle styles have none.
    /// </summary>
    public static List<ShapeStyle> QuickStyles()
    {
        // Role order sets the gallery column order; ids are level name plus role, such as
        // "moderate-accent3".
        string[] roles = ["accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "dark1"];
        var styles = new List<ShapeStyle>();
        for (var level = 1; level <= 3; level++)
        {
            foreach (var role in roles)
            {
                styles.Add(new ShapeStyle
                {
                    Id = LevelNames[level - 1] + "-" + role,
                    Name = char.ToUpperInvariant(LevelNames[level - 1][0]) + LevelNames[level - 1][1..] + " " + RoleTitle(role),
                    FillLevel = level,
                    LineLevel = level,
                    EffectLevel = level - 1,
                    ColorRole = role,
                });
            }
        }
        return styles;
    }

    /// <summary>
    /// Splits on the fixed prefix length: "accent4" becomes "Accent 4", "dark1" becomes "Dark 1";
    /// other roles pass through.
    /// </summary>
    private static string RoleTitle(string role) =>
        role.StartsWith("accent") ? "Accent " + role[6..] : role.StartsWith("dark") ? "Dark " + role[4..] : role;

    /// <summary>
    /// Id matching is ordinal and case-sensitive, unlike the font token lookup; a null id returns
    /// null without searching.
    /// </summary>
    public ShapeStyle? FindStyle(string? id) =>
        id == null ? null : ShapeStyles.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.Ordinal));

    /// <summary>The variant token for a role plus an optional lighter/darker transform.</summary>
    public static string Ref(string role, string transform) =>
        "@" + role + (string.IsNullOrWhiteSpace(transform) ? "" : "/" + transform.Trim('/'));

    /// <summary>
    /// Resolve a style to concrete paints. Levels outside 1–3 or beyond the
    /// scheme's lists resolve to no fill, no line, or no effect.
    /// </summary>
    public ResolvedShapeStyle Resolve(ShapeStyle style)
    {
        // A level must be within 1–3 and within the list, so a short or empty list yields null
        // instead of throwing.
        var fill = style.FillLevel is >= 1 and <= 3 && style.FillLevel <= FillStyles.Count ? FillStyles[style.FillLevel - 1] : null;
        var line = style.LineLevel is >= 1 and <= 3 && style.LineLevel <= LineStyles.Count ? LineStyles[style.LineLevel - 1] : null;
        var effect = style.EffectLevel is >= 1 and <= 3 && style.EffectLevel <= EffectStyles.Count ? EffectStyles[style.EffectLevel - 1] : null;
        var role = style.ColorRole;

        // Any kind other than None and Solid is drawn as a gradient between the two transforms.
        var fillStyle = fill == null || fill.Kind == FillStyleKind.None
            ? null
            : fill.Kind == FillStyleKind.Solid
                ? Ref(role, fill.Transform)
                : GradientPaint.Linear(fill.Angle, Ref(role, fill.Transform), Ref(role, fill.Transform2));
        // A non-positive width suppresses the stroke, but the width itself is still returned
        // below.
        var strokeStyle = line == null || line.Width <= 0 ? null : Ref(role, line.Transform);

        // Alpha is 0–100 and scaled to 0–1; for example offset 4, blur 12, alpha 16 gives "0 4px
        // 12px rgba(0, 0, 0, 0.16)". An alpha-only effect with no blur or offset yields no shadow.
        var shadowCss = effect != null && (effect.ShadowBlur > 0 || effect.ShadowY != 0)
            ? string.Create(CultureInfo.InvariantCulture,
                $"0 {effect.ShadowY:0.##}px {effect.ShadowBlur:0.##}px rgba(0, 0, 0, {effect.ShadowAlpha / 100.0:0.##})")
            : null;

        // Label text: an explicit FontColorRole wins; otherwise a plain solid fill
        // picks the role's contrast color (accents get their "on" color, dark1
        // gets light1), and everything else reads the text color.
        var textColor = style.FontColorRole != null
            ? "@" + style.FontColorRole
            : fill is { Kind: FillStyleKind.Solid, Transform: "" }
                ? role.StartsWith("accent", StringComparison.Ordinal) ? "@on" + role
                : role == "dark1" ? "@light1"
                : "@text"
            : "@text";

        return new ResolvedShapeStyle(fillStyle, strokeStyle, line?.Width ?? 0, line?.Dash ?? StrokeDash.Solid, effect?.CornerRadius ?? 0, shadowCss, textColor);
    }

    /// <summary>
    /// Clones by a JSON round trip, so only serializable properties are copied; enums travel as
    /// strings.
    /// </summary>
    public FormatScheme Clone() =>
        JsonSerializer.Deserialize<FormatScheme>(JsonSerializer.Serialize(this, FormatSchemeJson), FormatSchemeJson)!;

    private static readonly JsonSerializerOptions FormatSchemeJson = new() { Converters = { new JsonStringEnumConverter() } };
}

/// <summary>
/// A resolved quick style: CSS for the rendered preview, paints for the PPTX
/// renderer. Role-refs (<c>@accent1/lighter80</c>, <c>@dark1</c>) are variant
/// tokens both engines substitute.
/// </summary>
public sealed record ResolvedShapeStyle(string? Fill, string? Stroke, double StrokeWidth, StrokeDash Dash, double CornerRadius, string? ShadowCss, string TextColor);
