using NortaRo.Core.Model;

namespace NortaRo.Wpf.Editing;

/// <summary>The format a toolbar or dialog action carries from the UI to the
/// caret or selection. A null member leaves that property alone. A non-empty
/// string member sets it, and an empty one clears it. <see cref="Clear"/>
/// resets the format members first.</summary>
public sealed record RunFormat
{
    /// <summary>The absolute font sizes, in points, that stepped size changes
    /// walk along.</summary>
    public static IReadOnlyList<double> SizeLadder { get; } =
        [8, 9, 10, 10.5, 11, 12, 14, 16, 18, 20, 24, 28, 32, 36, 40, 44, 48, 54, 60, 66, 72, 80, 88, 96, 120, 144, 200, 300, 400];

    /// <summary>The next ladder size one direction from <paramref name="size"/>
    /// (1 up, -1 down). Past the ends it steps 4 pt up (at most 400) or 1 pt
    /// down (at least 4).</summary>
    public static double StepSize(double size, int direction) => direction > 0
        ? SizeLadder.FirstOrDefault(s => s > size + 0.01, Math.Min(400d, size + 4))
        : SizeLadder.LastOrDefault(s => s < size - 0.01, Math.Max(4d, size - 1));

    /// <summary>This format's new size given <paramref name="size"/>: explicit
    /// points if set; else a ladder step; else a plain point delta. The result
    /// is clamped to 4–400.</summary>
    public double NewSize(double size) => Math.Clamp(
        FontSize ?? (FontSizeStep is > 0 or < 0 ? StepSize(size, FontSizeStep!.Value) : size + (FontSizeDelta ?? 0)),
        4, 400);

    /// <summary>
    /// The bool members set the property to the given value when non-null. A null value keeps the
    /// run's own value, and Clear resets them to false.
    /// </summary>
    public bool? Bold { get; init; }
    public bool? Italic { get; init; }
    public bool? Underline { get; init; }
    public bool? Strikethrough { get; init; }
    /// <summary>
    /// A non-null value replaces the run's baseline. Clear resets it to Normal first.
    /// </summary>
    public TextBaseline? Baseline { get; init; }
    public string? FontFamily { get; init; }
    /// <summary>
    /// An absolute size in points. When set it takes priority over FontSizeStep and FontSizeDelta,
    /// and it is still clamped to 4–400.
    /// </summary>
    public double? FontSize { get; init; }
    /// <summary>A signed size change added to the current size. It is used
    /// only when neither an absolute size nor a ladder step is set.</summary>
    public double? FontSizeDelta { get; init; }
    /// <summary>One step along <see cref="SizeLadder"/>: +1 goes to the next
    /// bigger ladder size and -1 to the next smaller one.</summary>
    public int? FontSizeStep { get; init; }
    public string? Color { get; init; }
    /// <summary>
    /// Behaves like Color: null keeps the run's value, "" removes it, and any other string replaces
    /// it.
    /// </summary>
    public string? Highlight { get; init; }
    public bool? Shadow { get; init; }
    /// <summary>Overrides the outline colour and width for the selection.</summary>
    public string? OutlineColor { get; init; }
    /// <summary>
    /// Clamped to 0–12 on apply. A null value keeps the run's width but still clamps it, so a
    /// stored 15 becomes 12.
    /// </summary>
    public double? OutlineWidth { get; init; }
    /// <summary>Overrides the glow colour and size for the selection.</summary>
    public string? GlowColor { get; init; }
    /// <summary>
    /// Clamped to 0–40 on apply, the same way as OutlineWidth.
    /// </summary>
    public double? GlowSize { get; init; }
    /// <summary>
    /// A null value keeps the run's spacing. Clear resets it to 0.
    /// </summary>
    public double? CharacterSpacing { get; init; }
    /// <summary>Selection-level uppercase override.</summary>
    public bool? AllCaps { get; init; }
    /// <summary>Overrides the run's language hint. An empty value clears it.</summary>
    public string? Language { get; init; }
    /// <summary>Resets the run's formatting before the rest of the format
    /// lands.</summary>
    public bool Clear { get; init; }

    /// <summary>Applies a letter-case transform to each touched run's text
    /// before the rest of the format lands.</summary>
    public Func<string, string>? Case { get; init; }

    /// <summary>Captures every format member of a run. Missing string members
    /// become empty strings, so applying the result clears them again.</summary>
    public static RunFormat From(TextRun r) => new()
    {
        Bold = r.Bold, Italic = r.Italic, Underline = r.Underline,
        Strikethrough = r.Strikethrough, Baseline = r.Baseline,
        FontFamily = r.FontFamily ?? "", FontSize = r.FontSize,
        Color = r.Color ?? "", Highlight = r.Highlight ?? "",
        Shadow = r.Shadow,
        OutlineColor = r.OutlineColor ?? "", OutlineWidth = r.OutlineWidth,
        GlowColor = r.GlowColor ?? "", GlowSize = r.GlowSize,
        CharacterSpacing = r.CharacterSpacing, AllCaps = r.AllCaps,
    };

    /// <summary>Applies the format to a run, leaving unspecified members as they
    /// are.</summary>
    public TextRun Apply(TextRun r)
    {
        // Clear runs before the member overrides below, so a format with Clear and Bold = true
        // leaves the run bold and the rest reset. FontFamily, FontSize and Language are not reset
        // here.
        if (Clear)
        {
            r = r with
            {
                Bold = false, Italic = false, Underline = false, Strikethrough = false,
                Baseline = TextBaseline.Normal, Color = null, Highlight = null,
                Shadow = false, OutlineColor = null, OutlineWidth = 0, GlowColor = null,
                GlowSize = 0, CharacterSpacing = 0, AllCaps = false,
            };
        }
        // This runs for every run even when the format sets no size. NewSize then clamps the run's
        // size into 4–400, so a run outside that range changes size on any apply.
        return r with
        {
            Bold = Bold ?? r.Bold,
            Italic = Italic ?? r.Italic,
            Underline = Underline ?? r.Underline,
            Strikethrough = Strikethrough ?? r.Strikethrough,
            Baseline = Baseline ?? r.Baseline,
            FontFamily = FontFamily is { } ff ? (ff.Length == 0 ? null : ff) : r.FontFamily,
            FontSize = NewSize(r.FontSize),
            Color = Color is { } c ? (c.Length == 0 ? null : c) : r.Color,
            Highlight = Highlight is { } h ? (h.Length == 0 ? null : h) : r.Highlight,
            Shadow = Shadow ?? r.Shadow,
            OutlineColor = OutlineColor is { } oc ? (oc.Length == 0 ? null : oc) : r.OutlineColor,
            OutlineWidth = Math.Clamp(OutlineWidth ?? r.OutlineWidth, 0, 12),
            GlowColor = GlowColor is { } gc ? (gc.Length == 0 ? null : gc) : r.GlowColor,
            GlowSize = Math.Clamp(GlowSize ?? r.GlowSize, 0, 40),
            CharacterSpacing = CharacterSpacing ?? r.CharacterSpacing,
            AllCaps = AllCaps ?? r.AllCaps,
            Language = Language is { } lang ? (lang.Length == 0 ? null : lang) : r.Language,
            Text = Case is { } cs ? cs(r.Text) : r.Text,
        };
    }
}
