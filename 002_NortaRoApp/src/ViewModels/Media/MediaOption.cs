namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// One entry of a media tool's option ComboBox: a value and the label shown for it.
/// </summary>
public sealed record MediaOption<T>(T Value, string Label)
{
    /// <summary>
    /// The ComboBox shows ToString when no template is given, so the label appears instead of the
    /// record text.
    /// </summary>
    public override string ToString() => Label;
}
