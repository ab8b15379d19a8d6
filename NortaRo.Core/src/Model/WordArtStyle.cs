namespace NortaRo.Core.Model;

using System.Linq;

/// <summary>
/// A preset look for a block of WordArt-style headline text in a question or the reader.
/// A block carries an optional <c>style="…key…"</c> attribute that refers to one of these
/// entries, and the reader and exporters render the block as styled text. The colors are
/// stored in Office notation (<c>#RRGGBB</c>) or as the role of the slide theme they belong
/// to (<c>@text</c>, <c>@background</c>, <c>@accent1</c>…<c>@accent6</c>), so a
/// <c>@text</c> color follows whichever theme a later version renders with.
/// </summary>
public sealed record WordArtStyle(
    string Key,
    string Name,
    string Fill,
    string? Outline,
    double OutlineWidth,
    string? Glow,
    double GlowSize,
    bool Shadow);

/// <summary>
/// The table of built-in WordArt presets, mirroring the look categories of Word's
/// WordArt gallery: a shadow, accent fills, white- and color-outlined letters, and glow.
/// All fills are solid; shadow, stroke and glow are the effects.
/// </summary>
public static class WordArtStyles
{
    /// <summary>
    /// Keys are unique so Find has one match, and a block's style attribute stores the key, so
    /// renaming one orphans existing blocks. Entries whose Outline is null carry OutlineWidth 0,
    /// and entries whose Glow is null carry GlowSize 0. Keep that pairing when adding presets.
    /// Order is the order the table is listed in.
    /// </summary>
    public static IReadOnlyList<WordArtStyle> All { get; } =
    [
        new("text-shadow",                     "Fill: Text Color; Shadow",                                       "@text",    null, 0,   null, 0, true),
        new("accent1",                         "Fill: Accent 1",                                                 "@accent1", null, 0,   null, 0, false),
        new("accent2-shadow",                  "Fill: Accent 2; Shadow",                                         "@accent2", null, 0,   null, 0, true),
        new("white-outline-accent1",           "Fill: White; Outline: Accent 1; Shadow",                         "#FFFFFF",  "@accent1",   1.5, null, 0, true),
        new("background-outline-accent1",      "Fill: Background; Outline: Accent 1",                            "@background", "@accent1", 1.5, null, 0, false),
        new("accent2-outline-text",            "Fill: Accent 2; Outline: Text Color",                            "@accent2", "@text",      1,   null, 0, false),
        new("gold-outline",                    "Fill: Gold; Outline: Brown; Shadow",                             "#FFC000", "#7F6000",    1.5, null, 0, true),
        new("accent3-outline-white",           "Fill: Accent 3; Outline: White; Shadow",                         "@accent3", "#FFFFFF",    1,   null, 0, true),
        new("white-glow-accent1",              "Fill: White; Glow: Accent 1",                                    "#FFFFFF",  null,        0,   "@accent1", 8, false),
        new("accent6-glow",                    "Fill: Accent 6; Glow: Accent 6",                                 "@accent6", null,        0,   "@accent6", 6, false),
        new("text-glow-white",                 "Fill: Text Color; Glow: White",                                  "@text",    null,        0,   "#FFFFFF",  6, false),
        new("accent5-outline-glow",            "Fill: Accent 5; Outline: White; Glow: Accent 5",                 "@accent5", "#FFFFFF",    1,   "@accent5", 6, false),
    ];

    /// <summary>Resolves a preset by its key, case-insensitively.</summary>
    public static WordArtStyle? Find(string key) =>
        All.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase));
}
