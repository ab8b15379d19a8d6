namespace NortaRo.Core.Model;

/// <summary>
/// An object's entrance animation: a visual effect, plus timing.
/// </summary>
/// <param name="Effect">The animation effect.</param>
/// <param name="Direction">Travel direction for directional effects.</param>
/// <param name="Duration">Seconds.</param>
/// <param name="ByParagraph">Animate text paragraph-by-paragraph.</param>
/// <param name="Intensity">Effect intensity.</param>
public sealed record AnimationSpec
{
    /// <summary>
    /// Effect, Direction and Axis start at their enum zero values.
    /// </summary>
    public AnimationEffect Effect { get; set; }
    public AnimationDirection Direction { get; set; }
    /// <summary>
    /// Defaults to half a second, matching the slide transition default.
    /// </summary>
    public double Duration { get; set; } = 0.5;
    public bool ByParagraph { get; set; }
    /// <summary>
    /// Starts at 1.0; this type sets no range on it.
    /// </summary>
    public double Intensity { get; set; } = 1.0;

    /// <summary>Rotation axis.</summary>
    public ModelAxis Axis { get; set; }

    /// <summary>Animation-free default (the common, unanimated case).</summary>
    public static AnimationSpec None { get; } = new();
}
