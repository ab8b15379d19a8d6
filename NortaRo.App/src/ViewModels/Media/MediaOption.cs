namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// One entry of a media tool's option ComboBox: a value and the label shown for it.
/// </summary>
public sealed record MediaOption<T>(T Value, string Label)
{
    /// <summary>One line on what the option does, or null.</summary>
    public string? Note { get; init; }

    public MediaOption(T value, string label, string? plainNote) : this(value, label) => Note = plainNote;

    /// <summary>
    /// The ComboBox shows ToString when no template is given, so the label appears instead of the
    /// record text.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>The fixed option lists the media editors offer.</summary>
public static class MediaOptions
{
    /// <summary>The crop aspects, "Free" first (ratio 0 = no lock).</summary>
    public static IReadOnlyList<MediaOption<double>> Aspects { get; } =
        NortaRo.Core.Media.Editing.CropAspects.Presets.Select(p => new MediaOption<double>(p.Ratio, p.Name)).ToList();
}
