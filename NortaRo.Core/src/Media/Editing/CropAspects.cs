namespace NortaRo.Core.Media.Editing;

/// <summary>The crop box's aspect presets (name, width/height): the one source of truth the video
/// editor's inspector ComboBox and the row's Use-this-aspect matching both read.</summary>
public static class CropAspects
{
    /// <summary>Named aspects; ratio 0 = free (no lock).</summary>
    public static readonly IReadOnlyList<(string Name, double Ratio)> Presets =
    [
        ("Free", 0),
        ("16:9", 16.0 / 9),
        ("4:3", 4.0 / 3),
        ("1:1", 1),
        ("9:16", 9.0 / 16),
        ("3:4", 3.0 / 4),
        ("21:9", 21.0 / 9),
    ];
}
