namespace NortaRo.Core.Model;

/// <summary>
/// A styled span of text within a TextBlock.
/// </summary>
public sealed record TextRun
{
    /// <summary>
    /// Character that represents a new line within <see cref="Text"/>.
    /// </summary>
    public const char LineBreak = '\n';

    /// <summary>Default stroke width of the <see cref="OutlineColor">text outline</see> when unset, in pixels.</summary>
    public const double DefaultOutlineWidth = 1;

    /// <summary>Default radius of the <see cref="GlowColor">halo</see> (blur) when <see cref="GlowSize"/> is unset, in pixels.</summary>
    public const double DefaultGlowSize = 8;

    /// <summary>
    /// May hold LineBreak characters, so one run can span several lines; empty is allowed.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Empty = inherit the owning <see cref="TextBlock"/>'s style.</summary>
    public string? FontFamily { get; set; }

    /// <summary>
    /// Size in logical px; unlike FontFamily and Color this is not nullable, so a run always
    /// carries its own size rather than inheriting the block's.
    /// </summary>
    public double FontSize { get; set; } = 18;

    /// <summary>
    /// Bold, Italic and Underline are plain flags with no inherit state, so a run cannot defer them
    /// to the owning TextBlock.
    /// </summary>
    public bool Bold { get; set; }

    public bool Italic { get; set; }

    public bool Underline { get; set; }

    /// <summary>Hex "#RRGGBB"; empty = inherit.</summary>
    public string? Color { get; set; }

    /// <summary>A hyperlink target for the run (URL or navigation target); empty = no link.</summary>
    public string? Link { get; set; }

    /// <summary>Optional hover tooltip for <see cref="Link"/>. Empty = none.</summary>
    public string? LinkTooltip { get; set; }

    /// <summary>Hyperlink opens in the same browsing context instead of a new tab/window.</summary>
    public bool LinkSameWindow { get; set; }

    /// <summary>Draws a horizontal line through the run's text. Independent of <see cref="Underline"/>.</summary>
    public bool Strikethrough { get; set; }

    /// <summary>
    /// Normal by default; other values shift the run relative to the line's baseline.
    /// </summary>
    public TextBaseline Baseline { get; set; } = TextBaseline.Normal;

    /// <summary>A highlighter stroke behind this run's text, as a hex "#RRGGBB" (empty = none).</summary>
    public string? Highlight { get; set; }

    /// <summary>A soft drop shadow behind this run's glyphs. Default false.</summary>
    public bool Shadow { get; set; }

    /// <summary>The colour of a contrasting <b>outline</b> drawn round this run's glyphs, as a hex "#RRGGBB" string (empty = none). When empty, <see cref="OutlineWidth"/> is ignored.</summary>
    public string? OutlineColor { get; set; }

    /// <summary>Stroke width of <see cref="OutlineColor">the outline</see> in logical px (&lt; 0 or 0 uses <see cref="DefaultOutlineWidth"/>; use <see cref="EffectiveOutlineWidth"/>). Ignored when <see cref="OutlineColor"/> is empty.</summary>
    public double OutlineWidth { get; set; } = DefaultOutlineWidth;

    /// <summary>The colour of a blurred <b>halo / glow</b> drawn round this run's glyphs, as a hex "#RRGGBB" string (empty = no glow). Default null (none).</summary>
    public string? GlowColor { get; set; }

    /// <summary>Blur radius of <see cref="GlowColor">the glow</see> in logical px (&lt; 0 or 0 uses <see cref="DefaultGlowSize"/>; use <see cref="EffectiveGlowSize"/>). Ignored when <see cref="GlowColor"/> is empty.</summary>
    public double GlowSize { get; set; } = DefaultGlowSize;

    /// <summary><see cref="OutlineWidth"/> is not positive (including unset) → <see cref="DefaultOutlineWidth"/>; otherwise that width, capped at 12. (See <see cref="EffectiveGlowSize"/> for the glow's analogue.)</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double EffectiveOutlineWidth =>
        OutlineWidth > 0 ? Math.Min(OutlineWidth, 12) : DefaultOutlineWidth;

    /// <summary><see cref="GlowSize"/> is not positive (including unset) → <see cref="DefaultGlowSize"/>; otherwise that radius, capped at 40. (See <see cref="EffectiveOutlineWidth"/> for the outline's analogue.)</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double EffectiveGlowSize =>
        GlowSize > 0 ? Math.Min(GlowSize, 40) : DefaultGlowSize;

    /// <summary>Extra spacing between characters, in logical px (0 = normal).</summary>
    public double CharacterSpacing { get; set; }

    /// <summary>Render the text in uppercase. Default false.</summary>
    public bool AllCaps { get; set; }

    /// <summary>
    /// BCP-47 language tag of the script in <see cref="Text"/> (e.g. "en", "es", "fr-CA"); empty = inherit the owning <see cref="TextBlock"/>'s language (ultimately the course <see cref="Course.Language"/>).
    /// </summary>
    public string? Language { get; set; }

    /// <summary>
    /// Language tag that suppresses spell-check proofing on a run: "zxx", the IETF code for non-linguistic content, which no dictionary contains.
    /// </summary>
    public const string NoProofing = "zxx";
}
